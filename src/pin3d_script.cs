/*
 * Tints and labels a world-space pin, and reads hover and click state from a VRInteractiveItem on
 * the same object.
 */
using UnityEngine;
using VRStandardAssets.Utils;

[System.Serializable]
public class pin3d_script : MonoBehaviour
{
	
	public GameObject	image;
	public TextMesh		text;
	
	
	public void Start ()
	{
		Debug.developerConsoleVisible = true;
	}
	
	
	public void Update ()
	{
	}
	
	public void SetColor(Color _col)
	{
		if (image)
			image.GetComponent<Renderer>().material.color = _col * 2;
		if (text)
			text.color = _col * 2;
	}
	
	public void SetText(string _text)
	{
		if (text)
			text.text = _text;
	}
	
	public bool checkClick()
	{
		if (GetComponent<VRInteractiveItem>())
		{
			var _clicked = GetComponent<VRInteractiveItem>().wasClicked;
			// The flag is cleared after it is read, so each click is reported by only one
			// checkClick call.
			GetComponent<VRInteractiveItem>().wasClicked = false;
			return _clicked;
		}
		return false;
	}
	
	public bool checkOver()
	{
		return GetComponent<VRInteractiveItem>() && GetComponent<VRInteractiveItem>().m_IsOver;
	}
}
