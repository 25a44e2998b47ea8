// The example host: starts the starter scene as the device would, then runs frames in real time (60 a
// second) and reads the user's input, one command a line, from standard input (see README).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;

public static class Program
{
	/// <summary>
	/// Game time, not wall time, before which no input line is taken; the wait command sets it
	/// while frames keep running.
	/// </summary>
	static float waitUntil;

	public static int Main(string[] args)
	{
		Options o = new Options();
		// Options with a value read it through args[++i], so the loop skips that value; an unknown
		// option ends the program with exit code 2 before the scene starts.
		for (int i = 0; i < args.Length; i++)
		{
			switch (args[i])
			{
				case "--server": o.Server = args[++i]; break;
				case "--data": o.Data = args[++i]; break;
				case "--uri": o.Uri = args[++i]; break;
				case "--platform": o.Platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), args[++i]); break;
				case "--vr": o.Vr = true; break;
				case "--sbs": o.SideBySide = true; break;
				case "--fullscreen": o.FullScreen = true; break;
				// Numbers are parsed with the invariant culture, so a decimal point works whatever
				// the machine's locale.
				case "--dpi": o.Dpi = F(args[++i]); break;
				case "--screen":
					// The size comes as WIDTHxHEIGHT, e.g. 1920x1080 gives Width 1920 and Height
					// 1080.
					string[] wh = args[++i].Split('x');
					o.Width = int.Parse(wh[0]); o.Height = int.Parse(wh[1]);
					break;
				default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
			}
		}
		Scene.Start(o);
		var lines = new BlockingCollection<string>();
		// Console.ReadLine blocks, so a background thread feeds lines into a queue and the frame
		// loop never waits on input; CompleteAdding at end of input tells the loop that no more
		// lines will come.
		new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();
		Stopwatch clock = Stopwatch.StartNew();
		const float dt = 1f / 60f;
		long frame = 0;
		while (!Application.quitRequested)
		{
			// At most one command is taken per frame, and none until the wait time has passed.
			if (Time.time >= waitUntil)
			{
				string line;
				// Once input has ended and every queued line is used, the loop stops and the
				// program returns 0.
				if (lines.TryTake(out line)) Command(line);
				else if (lines.IsCompleted) break;
			}
			// Each frame advances game time by a fixed 1/60 s, whatever real time it took.
			Engine.Frame(dt);
			frame++;
			// Milliseconds the loop is ahead of the real clock: frame 60 is due at 1000 ms, so
			// with 990 ms elapsed it sleeps 10; when behind it does not sleep, and frames run back
			// to back to catch up.
			int ahead = (int)(frame * dt * 1000 - clock.ElapsedMilliseconds);
			if (ahead > 0) Thread.Sleep(ahead);
		}
		return 0;
	}

	static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

	/// <summary>One input command: touch, up, key, wheel, gyro, camera, rotate, wait, dump, clipboard, jsontest.</summary>
	public static void Command(string line)
	{
		// Words are split on spaces with empty ones dropped, so repeated spaces don't count.
		string[] a = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (a.Length == 0) return;
		switch (a[0])
		{
			case "touch":
				// Arguments are read as x y pairs: touch 100 200 300 400 has five words, 5 / 2 = 2
				// points, (100,200) and (300,400).
				var points = new Vector2[a.Length / 2];
				for (int i = 0; i < points.Length; i++) points[i] = new Vector2(F(a[1 + 2 * i]), F(a[2 + 2 * i]));
				Input.SetTouches(points);
				break;
			case "up": Input.ReleaseTouches(); break;
			case "key": Input.PressKey(a[1]); break;
			case "wheel": Input.Scroll(F(a[1])); break;
			case "gyro": Input.gyro.attitude = new Quaternion(F(a[1]), F(a[2]), F(a[3]), F(a[4])); break;
			case "camera":
				Texture2D t = null;
				// The path is the rest of the trimmed line after the seven characters of "camera
				// ", so it may hold spaces; the word none clears the camera frame instead.
				if (a[1] != "none") { t = new Texture2D(1, 1); t.LoadImage(System.IO.File.ReadAllBytes(line.Trim().Substring(7))); }
				WebCamTexture.frame = t;
				break;
			case "rotate":
				// Swaps width and height, as turning the device would.
				int w = Screen.width; Screen.width = Screen.height; Screen.height = w;
				break;
			case "wait": waitUntil = Time.time + F(a[1]); break;
			case "dump": Console.Write(Dump()); break;
			case "clipboard":
				// Everything after the word clipboard becomes the clipboard text, which is then
				// read back through ClipboardHelper and printed.
				GUIUtility.clipboard = line.Trim().Substring(9).Trim();
				Console.WriteLine("clipboard: " + ClipboardHelper.GetClipBoardString());
				break;
			case "jsontest": json.test(); break;
			default: Console.WriteLine("unknown command: " + a[0]); break;
		}
	}

	/// <summary>
	/// Full hierarchy path built by recursion up the parents, e.g. Manager/Buttons/ButDrag.
	/// </summary>
	static string Path(Transform t) { return t.parent == null ? t.name : Path(t.parent) + "/" + t.name; }

	/// <summary>The colour of a texture's centre pixel, as RRGGBB.</summary>
	public static string Rgb(Texture2D t)
	{
		Color c = t.GetPixel(t.width / 2, t.height / 2);
		// Each channel in 0..1 is scaled to 0..255 and rounded by adding 0.5 before truncating: r
		// 1, g 0.5, b 0 gives 255, 128, 0, printed FF8000.
		return ((int)(c.r * 255 + 0.5f)).ToString("X2") + ((int)(c.g * 255 + 0.5f)).ToString("X2") + ((int)(c.b * 255 + 0.5f)).ToString("X2");
	}

	static string Hex(Texture tex)
	{
		Texture2D t = tex as Texture2D;
		// A missing texture, or one that is not a Texture2D, prints none; otherwise it prints size
		// and centre colour, e.g. 8x8 #FFFFFF.
		return t == null ? "none" : t.width + "x" + t.height + " #" + Rgb(t);
	}

	/// <summary>What the screen would show: texts, GUI textures, the cube's faces, camera, stereo and VR state.</summary>
	public static string Dump()
	{
		var s = new StringBuilder();
		s.AppendLine("--- dump at " + Time.time.ToString("F2", CultureInfo.InvariantCulture) + "s, screen " + Screen.width + "x" + Screen.height + " dpi " + Screen.dpi + (Screen.fullScreen ? " fullscreen" : ""));
		ProjectDownloadManager pdm = Scene.Manager;
		// Unity's bool test on Object: false while the manager is null or destroyed, as it is
		// before cubev_scene is built.
		if (pdm)
		{
			cubeButtons cb = pdm.buttonsManager.GetComponent<cubeButtons>();
			s.AppendLine("mode " + pdm._viewMode + ", menu " + (cb.Hidden ? "hidden" : "shown") + ", project " + pdm.resourceID + " \"" + pdm.projectName + "\", ambient " + RenderSettings.ambientLight.r.ToString("F2", CultureInfo.InvariantCulture));
			Renderer r = pdm.displayObject.GetComponent<Renderer>();
			for (int i = 0; i < r.materials.Length; i++) s.AppendLine("cube material " + i + ": " + Hex(r.materials[i].mainTexture));
		}
		Camera cam = Camera.main;
		if (cam)
		{
			s.AppendLine("camera rotation " + cam.transform.eulerAngles + " fov " + cam.fieldOfView.ToString("F1", CultureInfo.InvariantCulture) + " gyro " + (MouseOrbit.useGyroOnly ? "on" : "off"));
			AnaglyphizerJ an = cam.GetComponent<AnaglyphizerJ>();
			if (an) s.AppendLine("stereo " + (an.anaglyph_active ? "on" : "off") + " (" + an.stereoMode + "), scene copies " + (an.sceneItems == null ? 0 : an.sceneItems.Length));
			// The stereo eyes are child cameras of the main camera; children without a Camera are
			// skipped.
			foreach (Transform eye in Enumerable.Range(0, cam.transform.childCount).Select(cam.transform.GetChild))
			{
				Camera e = eye.GetComponent<Camera>();
				if (e) s.AppendLine("eye " + eye.name + " depth " + e.depth + " position " + eye.position.ToString() + " projection[0,2] " + e.projectionMatrix[0, 2].ToString("F4", CultureInfo.InvariantCulture));
			}
			GvrHead head = cam.GetComponent<GvrHead>();
			// Printed only when a GvrViewer exists; Scene adds one only with --vr.
			if (GvrViewer.HasInstance()) s.AppendLine("vr mode " + (GvrViewer.Instance.VRModeEnabled ? "on" : "off") + ", distortion " + (GvrViewer.Instance.DistortionCorrectionEnabled ? "on" : "off") + ", head tracking " + (head && head.trackRotation ? "on" : "off"));
		}
		foreach (GameObject g in Engine.Objects())
		{
			// Objects inactive in the hierarchy are left out, so hidden menus and markers don't
			// show.
			if (!g.activeInHierarchy) continue;
			GUIText text = g.GetComponent<GUIText>();
			if (text && !string.IsNullOrEmpty(text.text)) s.AppendLine("text " + Path(g.transform) + " at " + g.transform.position + " " + text.anchor + ": \"" + text.text + "\"");
			GUITexture tex = g.GetComponent<GUITexture>();
			// Images whose screen rectangle has no width are left out.
			if (tex && tex.ScreenRect.width > 0) s.AppendLine("image " + Path(g.transform) + " " + tex.ScreenRect + " " + Hex(tex.texture));
			pin3d_script p3 = g.GetComponent<pin3d_script>();
			if (p3) s.AppendLine("pin3d " + g.name + " at " + g.transform.position + (p3.checkOver() ? " (looked at)" : ""));
			screenspace mark = g.GetComponent<screenspace>();
			if (mark && mark._vis) s.AppendLine("marker " + g.name + " progress " + mark.GetComponent<Renderer>().material.GetFloat("_Progress").ToString("F2", CultureInfo.InvariantCulture));
		}
		// GUI.drawn holds what OnGUI drew in the last frame; Engine.Frame clears it just before
		// calling OnGUI.
		foreach (string d in GUI.drawn) s.AppendLine("gui " + d);
		return s.ToString();
	}
}
