using UnityEngine;

[System.Serializable]
public class resLink {
	// Target indicies
	public int from = -1;
	public int to = -1;
	public Vector3 pos = new Vector3(0,0,0);
	public GameObject dispObject = null; // Can be null if it doesn't exist in the current editor frame
	public string toName = null; // Only set this if the target is not an editable object
}
