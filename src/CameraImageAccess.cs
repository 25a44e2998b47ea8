using UnityEngine;
using ZXing;

/// <summary>
/// The QR reader: reads the frames of a WebCamTexture and decodes QR codes in them with ZXing.Net.
/// HasSomething is true while the last frame held a code, GetText gives its text; Suicide stops the camera.
/// </summary>
[System.Serializable]
public class CameraImageAccess : MonoBehaviour
{
	private WebCamTexture camTexture;
	private BarcodeReaderGeneric reader;
	private string lastText;
	private bool found;

	public void Start ()
	{
		reader = new BarcodeReaderGeneric();
		reader.Options.PossibleFormats = new System.Collections.Generic.List<BarcodeFormat> { BarcodeFormat.QR_CODE };
		reader.Options.TryHarder = true;
		camTexture = new WebCamTexture();
		camTexture.Play();
	}

	public void Update ()
	{
		if (camTexture == null || !camTexture.isPlaying)
			return;
		int w = camTexture.width;
		int h = camTexture.height;
		Color32[] pixels = camTexture.GetPixels32();
		// Frames come bottom row first; the decoder wants the top row first.
		byte[] rgb = new byte[w * h * 3];
		for (int y = 0; y < h; y++)
			for (int x = 0; x < w; x++) {
				Color32 c = pixels[(h - 1 - y) * w + x];
				int o = (y * w + x) * 3;
				rgb[o] = c.r;
				rgb[o + 1] = c.g;
				rgb[o + 2] = c.b;
			}
		Result result = reader.Decode(new RGBLuminanceSource(rgb, w, h, RGBLuminanceSource.BitmapFormat.RGB24));
		found = result != null;
		if (found)
			lastText = result.Text;
	}

	public void Suicide ()
	{
		if (camTexture != null)
			camTexture.Stop();
	}

	public bool HasSomething ()
	{
		return found;
	}

	public string GetText ()
	{
		return lastText;
	}
}
