/*
 * Starts loading the scene "cubev_scene" asynchronously and feeds the load progress to a
 * screenspace display each frame.
 */
using UnityEngine;

[System.Serializable]
public class starter_script : MonoBehaviour
{
	public AsyncOperation async;
	public GameObject	progress_obj;
	
	public void Start ()
	{
		async = Application.LoadLevelAsync ("cubev_scene");
	}
	
	public void Update ()
	{
		if (async != null)
		if (progress_obj)
		progress_obj.GetComponent<screenspace>().SetProgress ( async.progress );
	}
}
