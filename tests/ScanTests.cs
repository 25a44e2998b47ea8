/*
 * Tests QR scanning. Qr draws a code as the webcam picture that WebCamTexture.frame supplies.
 * StartScan opens the menu, starts scanning with a blank camera and waits for scan mode. A code
 * with a request parameter opens that project and ends the scan; any other code keeps scanning
 * until escape returns to the view.
 */
using UnityEngine;
using Xunit;
using ZXing;

public class ScanTests
{
	/// <summary>A webcam picture of a QR code: black modules on white, 4 pixels each.</summary>
	static Texture2D Qr(string text)
	{
		var m = new ZXing.QrCode.QRCodeWriter().encode(text, BarcodeFormat.QR_CODE, 0, 0);
		// The border is 4 blank modules on each side at 4 pixels per module. A 21-module code
		// gives (21 + 8) · 4 = 116 pixels.
		int size = (m.Width + 8) * 4;
		var t = new Texture2D(size, size);
		var px = new Color[size * size];
		for (int y = 0; y < size; y++)
			for (int x = 0; x < size; x++)
			{
				// mx and my move the pixel into module coordinates past the border. my counts from
				// the top because texture row 0 is the bottom of the picture.
				int mx = x / 4 - 4, my = m.Height - 1 - (y / 4 - 4);
				bool dark = mx >= 0 && mx < m.Width && my >= 0 && my < m.Height && m[mx, my];
				px[y * size + x] = dark ? Color.black : Color.white;
			}
		t.SetPixels(px);
		return t;
	}

	static void StartScan(Viewer v)
	{
		v.Shown("Gate");
		v.Tap(v.Buttons.menuButton);
		v.Frames(30);
		// The camera shows a blank picture until the test supplies a code.
		WebCamTexture.frame = null;
		v.Tap(v.Buttons.qrButton);
		v.Until(() => v.Pdm._viewMode == cubeViewerMode.cvm_scan);
		Assert.False(v.Pdm.display_container.activeSelf);
		v.Frames(3);
	}

	[Fact]
	public void ScannedCodeOpensItsProject()
	{
		using (var v = new Viewer())
		{
			StartScan(v);
			GameObject reader = v.Pdm.QRReader;
			Assert.NotNull(reader.GetComponent<CameraImageAccess>());
			WebCamTexture.frame = Qr("cubeviewer://open?request=122");
			v.Shown("Pier");
			Assert.Equal(122, v.Pdm.resourceID);
			Assert.Equal(Viewer.Expected(122, 601), v.Faces());
			Assert.True(v.Logged("sound: scan"));
			Assert.True(v.Pdm.display_container.activeSelf);
			// The reader object was destroyed, so it tests false, and PDM drops its reference.
			Assert.False(reader);
			Assert.Null(v.Pdm.QRReader);
		}
	}

	[Fact]
	public void CodeWithoutRequestKeepsScanningAndEscapeReturns()
	{
		using (var v = new Viewer())
		{
			StartScan(v);
			WebCamTexture.frame = Qr("cubeviewer://open?rid=122");
			v.Frames(20);
			// The parameters are logged, but "rid" is not a request, so the mode and project stay
			// unchanged.
			Assert.True(v.Logged("found params: rid=122"));
			Assert.Equal(cubeViewerMode.cvm_scan, v.Pdm._viewMode);
			Assert.Equal(121, v.Pdm.resourceID);
			Input.PressKey("escape");
			v.Frames(2);
			v.Until(() => v.Pdm._viewMode == cubeViewerMode.cvm_view);
			Assert.Null(v.Pdm.QRReader);
			Assert.Equal("Gate", v.Title);
		}
	}
}
