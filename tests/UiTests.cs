/*
 * Tests the viewer's buttons and screen layout. It covers the menu and thumbnail strip, link pins
 * and the link buttons used without a pin prefab, and the logo URL on each platform. It also
 * covers escape steps and quitting during downloads, the standalone fullscreen and quit buttons,
 * and DPI scaling with relayout after rotation. Each test starts a Viewer and drives it with taps,
 * holds, drags and key presses.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class UiTests
{
	[Fact]
	public void MenuTogglesAndAThumbnailOpensItsCube()
	{
		using (var v = new Viewer())
		{
			v.Shown("Gate");
			v.Tap(v.Buttons.menuButton);
			Assert.False(v.Buttons.Hidden);
			v.Frames(30);
			// The third thumbnail is expected to open Tower and hide the menu again.
			v.Tap(v.Buttons.Buttons[2]);
			v.Shown("Tower");
			Assert.Equal(Viewer.Expected(121, 503), v.Faces());
			Assert.True(v.Buttons.Hidden);

			// The menu key shows the buttons, a long hold hides them, and a tap near the top edge
			// shows them again.
			Input.PressKey("menu");
			v.Frames(2);
			Assert.False(v.Buttons.Hidden);
			v.Hold(640, 500, v.Pdm.TouchHoldSecs + 0.5f);
			Assert.True(v.Buttons.Hidden);
			v.Frames(30);
			v.Tap(640, 10);
			Assert.False(v.Buttons.Hidden);
		}
	}

	[Fact]
	public void StripDragsAndSpringsBackWithinItsBounds()
	{
		using (var v = new Viewer(o => o.Width = 300))
		{
			v.Shown("Gate");
			v.Tap(v.Buttons.menuButton);
			v.Frames(30);
			Transform strip = v.Buttons.butDrag.transform;
			v.Drag(250, 100, 50, 100);
			Assert.True(strip.localPosition.x < -0.6f);
			Input.ReleaseTouches();
			v.Frames(40);
			// The expected rest position is the screen width less the DPI-scaled width of three
			// 133-pixel buttons plus 5, as a fraction of the 300-pixel screen.
			float min = (300 - DPITester.DPIScale(3 * 133 + 5)) / 300;
			Assert.InRange(strip.localPosition.x, min - 0.01f, min + 0.01f);
			Assert.False(v.Buttons.Hidden);
		}
	}

	[Fact]
	public void TappingALinkPinOpensTheLinkedCube()
	{
		using (var v = new Viewer())
		{
			v.Shown("Gate");
			v.Tap(v.Link("Tower"));
			v.Shown("Tower");
			Assert.Equal(Viewer.Expected(121, 503), v.Faces());
			Assert.DoesNotContain(Engine.Objects(), g => g.name == "Link(Clone)_Tower" && g.activeSelf);
			Assert.NotNull(v.Link("Gate"));
		}
	}

	[Fact]
	public void WithoutAPinPrefabTheLinkButtonsOpenTheLinkedCube()
	{
		using (var v = new Viewer())
		{
			v.Until(() => Scene.Manager != null);
			Scene.Manager.linkPrefabObject = null;
			v.Shown("Gate");
			// Without a pin prefab, each link is drawn as a GUI button whose text is the linked
			// cube's name.
			Assert.Equal(2, GUI.drawn.Count(d => d.Contains("link_button")));
			Assert.Contains(GUI.drawn, d => d.Contains("link_button") && d.EndsWith(" Tower"));
			// The Tower link lies straight ahead: the middle of the screen.
			v.Tap(640, 360);
			v.Shown("Tower");
			Assert.Equal(Viewer.Expected(121, 503), v.Faces());
		}
	}

	[Fact]
	public void LogoTapOpensTheProjectUrl()
	{
		using (var v = new Viewer())
		{
			v.Shown("Gate");
			v.Tap(v.Pdm.logoObject);
			Assert.True(v.Logged("OpenURL: http://example.com/tour?a=1&b='x'"));
		}
		using (var v = new Viewer(o => o.Platform = RuntimePlatform.WindowsWebPlayer))
		{
			v.Shown("Gate");
			v.Tap(v.Pdm.logoObject);
			// In the web player the URL goes through window.open, with its single quotes escaped.
			Assert.True(v.Logged("ExternalEval: window.open('http://example.com/tour?a=1&b=\\'x\\'','_blank')"));
		}
		using (var v = new Viewer(o => o.Uri = "cubeviewer://open?rid=122"))
		{
			v.Shown("Pier");
			Assert.False(v.Pdm.logoObject.activeSelf);
			// Taps where the logo would sit; project 122 has no logo, so no URL opens.
			v.Tap(1235, 45);
			Assert.False(v.Logged("OpenURL"));
		}
	}

	[Fact]
	public void EscapeStepsBackThenFadesOutAndQuits()
	{
		using (var v = new Viewer())
		{
			v.Shown("Gate");
			v.Tap(v.Buttons.menuButton);
			v.Frames(30);
			v.Tap(v.Buttons.listButton);
			v.Until(() => v.Pdm._viewMode == cubeViewerMode.cvm_cacheList);
			Input.PressKey("escape");
			v.Frames(3);
			v.Until(() => v.Pdm._viewMode == cubeViewerMode.cvm_view);
			v.Tap(v.Buttons.menuButton);
			Assert.False(v.Buttons.Hidden);
			// The first escape left the list. This one hides the menu, and the next starts a fade
			// that requests quit only after more frames.
			Input.PressKey("escape");
			v.Frames(2);
			Assert.True(v.Buttons.Hidden);
			Assert.False(Application.quitRequested);
			Input.PressKey("escape");
			v.Frames(2);
			Assert.False(Application.quitRequested);
			v.Until(() => Application.quitRequested);
			// The fade ends with the ambient light at black.
			Assert.Equal(0, RenderSettings.ambientLight.r);
		}
	}

	[Fact]
	public void QuittingWhileThumbnailsLoadStopsTheirDownloadsCleanly()
	{
		using (var v = new Viewer())
		{
			v.Until(() => Scene.Manager != null && v.Buttons.Buttons != null && v.Buttons.Buttons.Any(b => b));
			Input.PressKey("escape");
			v.Until(() => Application.quitRequested);
			// Gives the pending thumbnail downloads time to finish or fail before more frames run
			// after the quit.
			System.Threading.Thread.Sleep(500);
			v.Frames(5);
			Assert.Null(v.Buttons.Buttons);
			Assert.False(v.Logged("Exception"));
		}
	}

	[Fact]
	public void StandaloneTogglesFullscreenAndQuitsFromItsButtons()
	{
		using (var v = new Viewer(o => o.Platform = RuntimePlatform.WindowsPlayer))
		{
			v.Shown("Gate");
			Input.PressKey("f");
			v.Frames(3);
			Assert.True(Screen.fullScreen);
			Assert.Equal(1920, Screen.width);
			// At the bottom right, the button 48 pixels from the edge leaves fullscreen and the
			// one 22 pixels from the edge quits.
			v.Tap(Screen.width - 48, Screen.height - 22);
			Assert.False(Screen.fullScreen);
			Assert.Equal(1280, Screen.width);
			Input.PressKey("f");
			v.Frames(3);
			v.Tap(Screen.width - 22, Screen.height - 22);
			Assert.True(Application.quitRequested);
		}
		using (var v = new Viewer(o => { o.Platform = RuntimePlatform.WindowsPlayer; o.FullScreen = true; o.Width = 1920; o.Height = 1080; }))
		{
			v.Shown("Gate");
			Assert.True(Screen.fullScreen);
			Assert.Equal(1920, Screen.width);
		}
		using (var v = new Viewer())
		{
			v.Until(() => Scene.Manager != null);
			// On the default platform neither the standalone interface nor the fullscreen helper
			// is created.
			Assert.DoesNotContain(Engine.Objects(), g => g.GetComponent<cv_interfejs>() || g.GetComponent<fullscreener>());
		}
	}

	[Fact]
	public void SizesFollowTheDpiAndARotationRelaysTheLayout()
	{
		float[] Sizes(Viewer v)
		{
			Input.SetTouches(new Vector2(640, 500));
			v.Frames(20);
			Input.ReleaseTouches();
			return new[] {
				v.Link("Tower").GetComponent<pin_script>().image.pixelInset.width,
				v.Buttons.menuButton.GetComponent<pin_script>().image.pixelInset.width,
				v.Pdm.titleObject.transform.localScale.y,
				Engine.Objects().Single(g => g.name == "TouchMarker").GetComponent<Renderer>().material.GetVector("_Scale").x };
		}
		float[] high, low;
		using (var v = new Viewer(o => o.Dpi = 320)) { v.Shown("Gate"); v.Frames(2); high = Sizes(v); }
		using (var v = new Viewer(o => o.Dpi = 160)) { v.Shown("Gate"); v.Frames(2); low = Sizes(v); }
		// The expected ratio between 320 and 160 dpi is 320/180 ≈ 1.778, not 320/160 = 2.
		for (int i = 0; i < high.Length; i++) Assert.True(System.Math.Abs(320f / 180f - high[i] / low[i]) < 0.001f, i + ": " + high[i] + " / " + low[i]);

		using (var v = new Viewer())
		{
			v.Shown("Gate");
			GUITexture logo = v.Pdm.logoObject.GetComponent<GUITexture>();
			Assert.Equal(1280 - logo.pixelInset.width - 5, logo.pixelInset.x, 0);
			Screen.width = 720; Screen.height = 1280;
			v.Frames(1);
			// Swapping width and height is reported as a rotation exactly once.
			Assert.True(orientationChecker.orientationUpdate());
			v.Frames(2);
			Assert.False(orientationChecker.orientationUpdate());
			// After the relayout the logo is again 5 pixels from the right edge of the new
			// 720-pixel width.
			Assert.Equal(720 - logo.pixelInset.width - 5, logo.pixelInset.x, 0);
		}
	}
}
