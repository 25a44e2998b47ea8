/*
 * Tests how the view turns. Dragging orbits the camera, pinching and the wheel change the field of
 * view, and gyro mode follows the device's attitude. Stereo mode builds two shifted eye cameras
 * with a side-by-side layout, staring at a pin opens its cube, and the Cardboard mode opens linked
 * cubes by gaze and tap. Near compares rotations, and ShowMenu opens the menu and lets it settle
 * before a button is tapped.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class LookTests
{
	/// <summary>A device held upright, facing the way the view starts (the gyro's frame is turned 90 degrees).</summary>
	static readonly Quaternion Upright = new Quaternion(-0.70710678f, 0, 0, -0.70710678f);

	/// <summary>
	/// q and -q are the same rotation, so Near compares them by the absolute dot product. A value
	/// above 0.9999 allows about 1.6 degrees, since 2·acos(0.9999) ≈ 0.028 rad.
	/// </summary>
	static void Near(Quaternion expected, Quaternion actual)
	{
		float dot = System.Math.Abs(expected.x * actual.x + expected.y * actual.y + expected.z * actual.z + expected.w * actual.w);
		Assert.True(dot > 0.9999f, "expected " + expected.eulerAngles + " got " + actual.eulerAngles);
	}

	static void ShowMenu(Viewer v)
	{
		v.Tap(v.Buttons.menuButton);
		v.Frames(30);
	}

	[Fact]
	public void DragTurnsPinchAndWheelZoomGyroLooks()
	{
		using (var v = new Viewer())
		{
			v.Shown("Gate");
			Transform cam = Camera.main.transform;
			// The drag speed at a 60-degree field of view: t = 35/65 ≈ 0.538, so mult ≈ 0.35 +
			// 0.25·0.538 ≈ 0.485.
			float mult = Mathf.Lerp(0.35f, 0.6f, (60 - 25) / 65f);
			v.Drag(600, 300, 728, 372);
			Input.ReleaseTouches();
			v.Frames(40);
			// The orbit turns by the drag's share of the screen times the speed; the camera looks at it.
			Near(Quaternion.Euler(0.1f * 120 * mult, 180 - 0.1f * 250 * mult, 0), cam.rotation);

			// The two touches start 280 pixels apart and spread to 320; after this pinch the field
			// of view is expected to settle at 40.
			Input.SetTouches(new Vector2(500, 360), new Vector2(780, 360));
			v.Frames(2);
			Input.SetTouches(new Vector2(480, 360), new Vector2(800, 360));
			v.Frames(40);
			Input.ReleaseTouches();
			Assert.Equal(40f, Camera.main.fieldOfView, 1);
			// One wheel step back is expected to widen the view to 90.
			Input.Scroll(-1);
			v.Frames(40);
			Assert.Equal(90f, Camera.main.fieldOfView, 1);

			// The yaw is taken before gyro mode starts, because the expected gyro rotation is
			// built from it.
			float yaw = cam.eulerAngles.y;
			Input.gyro.attitude = Upright;
			ShowMenu(v);
			v.Tap(v.Buttons.gyroButton);
			Assert.True(MouseOrbit.useGyroOnly);
			Assert.Equal(1, v.Buttons.gyroButton.GetComponent<pin_script>().currentImage);
			Quaternion turned = Quaternion.Euler(0, 30, 0) * Upright;
			Input.gyro.attitude = turned;
			v.Frames(60);
			// The expected view is a 90-degree pitch and the yaw less gyroNorthOffset, times the
			// attitude with its z and w negated.
			Near(Quaternion.Euler(90, yaw - MouseOrbit.gyroNorthOffset, 0) * new Quaternion(turned.x, turned.y, -turned.z, -turned.w), cam.rotation);

			// The device tilted up a little: leaving gyro mode keeps the view.
			Input.gyro.attitude = Quaternion.Euler(10, 0, 0) * Upright;
			v.Frames(60);
			Quaternion tilted = cam.rotation;
			// Tilting up gives a small negative pitch, which eulerAngles reports as 340 to 359.
			Assert.InRange(cam.eulerAngles.x, 340, 359);
			ShowMenu(v);
			v.Tap(v.Buttons.gyroButton);
			Assert.False(MouseOrbit.useGyroOnly);
			v.Frames(60);
			Near(tilted, cam.rotation);
		}
	}

	/// <summary>
	/// Picks the main camera's child with the given name and returns its Camera.
	/// </summary>
	static Camera Eye(string name) { Transform c = Camera.main.transform; return Enumerable.Range(0, c.childCount).Select(c.GetChild).Single(t => t.name == name).GetComponent<Camera>(); }

	[Fact]
	public void StereoToggleBuildsShiftedEyesAndTheSideBySideLayout()
	{
		using (var v = new Viewer(o => o.SideBySide = true))
		{
			v.Shown("Gate");
			AnaglyphizerJ stereo = Camera.main.GetComponent<AnaglyphizerJ>();
			GameObject copy = stereo.sceneItems.Single();
			Assert.False(copy.activeSelf);
			// The copy is expected to be 5 - 0.32666665 wide and hidden until stereo starts.
			Assert.Equal(5 - 0.32666665f, copy.transform.localScale.x, 4);
			Assert.Equal(1 / 15f, copy.GetComponent<Renderer>().materials[3].GetFloat("_Cutoff"), 4);
			Assert.False(v.Pdm.displayObject.GetComponent<Renderer>().materials[3].HasProperty("_Cutoff"));
			float logoX = v.Pdm.logoObject.GetComponent<GUITexture>().pixelInset.x;
			System.Action toggle = () => { ShowMenu(v); v.Tap(v.Buttons.vrButton); v.Frames(40); };

			toggle();
			Assert.True(stereo.anaglyph_active);
			Assert.True(copy.activeSelf);
			Assert.Equal(90f, Camera.main.fieldOfView, 1);
			// 32 is 1 << 5, so the main camera now draws only layer 5.
			Assert.Equal(32, Camera.main.cullingMask);
			Camera left = Eye("leftEye"), right = Eye("rightEye");
			Assert.Equal(Camera.main.depth - 2, left.depth);
			Assert.Equal(Camera.main.depth - 1, right.depth);
			Assert.Equal(1280, left.targetTexture.width);
			// The expected horizontal lens shift of each eye: the eye distance scaled by the near
			// plane 0.3 over the focal distance, divided by aspect · 0.3 · tan(45°). tan(45°) is
			// the half-angle of a 90-degree view. The left eye gets +shift and the right eye
			// −shift.
			float shift = S3DV.eyeDistance * (0.3f / S3DV.focalDistance) / (Camera.main.aspect * 0.3f * Mathf.Tan(45 * Mathf.Deg2Rad));
			Assert.Equal(shift, left.projectionMatrix[0, 2], 4);
			Assert.Equal(-shift, right.projectionMatrix[0, 2], 4);
			// In side-by-side mode the logo's inset x halves and the title centres; the second
			// toggle restores both.
			Assert.Equal(logoX / 2, v.Pdm.logoObject.GetComponent<GUITexture>().pixelInset.x, 3);
			Assert.Equal(TextAnchor.UpperCenter, v.Pdm.titleObject.GetComponent<GUIText>().anchor);
			Assert.Equal(0.5f, v.Pdm.titleObject.transform.localPosition.x);

			toggle();
			Assert.False(stereo.anaglyph_active);
			Assert.False(copy.activeSelf);
			Assert.Equal(60f, Camera.main.fieldOfView, 1);
			Assert.Equal(logoX, v.Pdm.logoObject.GetComponent<GUITexture>().pixelInset.x, 3);
			Assert.Equal(TextAnchor.UpperLeft, v.Pdm.titleObject.GetComponent<GUIText>().anchor);
		}
	}

	[Fact]
	public void StaringAtAPinInStereoOpensItsCube()
	{
		using (var v = new Viewer())
		{
			v.Shown("Gate");
			Input.gyro.attitude = Upright;
			ShowMenu(v);
			v.Tap(v.Buttons.vrButton);
			v.Frames(60);
			Assert.True(Camera.main.GetComponent<AnaglyphizerJ>().anaglyph_active);
			// With stereo on and the device upright, the stare marker shows and its progress
			// fills. The Gate cube stays until the progress completes.
			screenspace stare = v.Pdm.stare_marker.GetComponent<screenspace>();
			Assert.True(stare._vis);
			Assert.InRange(stare.GetComponent<Renderer>().material.GetFloat("_Progress"), 0.1f, 0.9f);
			Assert.Equal("Gate", v.Title);
			v.Shown("Tower");
			Assert.Equal(Viewer.Expected(121, 503), v.Faces());
		}
	}

	[Fact]
	public void CardboardToggleGazeAndTapOpenLinkedCubes()
	{
		using (var v = new Viewer(o => o.Vr = true))
		{
			v.Shown("Gate");
			Assert.Contains(Engine.Objects(), g => g.name == "Link3D(Clone)_Tower" && g.activeSelf);
			GvrHead head = Camera.main.GetComponent<GvrHead>();
			ShowMenu(v);
			v.Tap(v.Buttons.vrButton);
			Assert.True(GvrViewer.Instance.VRModeEnabled);
			Assert.True(head.trackRotation);
			Assert.True(v.Buttons.Hidden);
			Assert.True(v.Pdm.vrCursor.activeSelf);
			Assert.Equal(1, v.Buttons.vrButton.GetComponent<pin_script>().currentImage);
			Assert.Equal(1, v.Buttons.gyroButton.GetComponent<pin_script>().currentImage);
			// A long hold in VR mode is expected to switch off distortion correction.
			v.Hold(300, 300, v.Pdm.TouchHoldSecs + 0.5f);
			Assert.False(GvrViewer.Instance.DistortionCorrectionEnabled);

			v.Shown("Tower");
			Assert.Equal(Viewer.Expected(121, 503), v.Faces());
			// A tap at the screen centre follows the link straight ahead back to Gate.
			v.Tap(640, 360);
			v.Shown("Gate");
		}
	}
}
