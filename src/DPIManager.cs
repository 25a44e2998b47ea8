/// <summary>
/// Each frame writes its override value into DPITester.overrideDPI when enabled, and 0 otherwise.
/// </summary>
[System.Serializable]
public class DPIManager  :UnityEngine.MonoBehaviour{

	public bool doOverride = false;
	public float overVal = 233;

	public virtual void Start () {
		Update();
	}
	public virtual void Update () {
		if (doOverride) {
			DPITester.overrideDPI = overVal;
		} else {
			DPITester.overrideDPI = 0;
		}
	}
}
