/// <summary>
/// Holds the shared stereo eye separation and focal distance that AnaglyphizerJ reads and changes.
/// </summary>
[System.Serializable]
public class S3DV
{
	[System.NonSerialized]
	public static float eyeDistance = 0.03f;
	[System.NonSerialized]
	public static float focalDistance = 2;
}
