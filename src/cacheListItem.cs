/*
 * Holds one project list entry: its id, file, name, spawned GameObject and selected flag. Toggling
 * selection tilts the object to 3 degrees about y, Clear destroys the object, and clicks are
 * passed to its pin_script.
 */
using UnityEngine;

[System.Serializable]
public class cacheListItem {
	public GameObject listItemObj;
	public int ID = -1;
	public string project_file;
	public string project_name;
	public bool selected = false;

	public virtual void Clear()
	{
		if(listItemObj)
		{
			Object.Destroy(listItemObj);
			listItemObj = null;
		}
	}

	public virtual void ToggleSelected()
	{
		selected = !selected;
		if(listItemObj)
		{
			int angle = selected ? 3 : 0;
			Quaternion lilr = listItemObj.transform.localRotation;
			var lileuler = lilr.eulerAngles;
			lileuler.y = angle;
			lilr.eulerAngles = lileuler;
			listItemObj.transform.localRotation = lilr;
		}
	}

	public virtual bool CheckClick(Vector3 _pos)
	{
		if(listItemObj)
		{
			var lPin = listItemObj.GetComponent<pin_script>();
			return lPin.checkClick(_pos);
		}
		return false;
	}
}
