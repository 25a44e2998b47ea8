using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Test helper: the in-process content server, a fresh data folder and the example's scenes,
/// stepped with a fixed frame delta.</summary>
public class Viewer : IDisposable
{
	public const float Dt = 0.05f;
	public static readonly string Repo = FindRepo();
	public static readonly string SampleData = Path.Combine(Repo, "stubs", "ContentServer", "data");
	static ContentServer server;
	public readonly Options Options;
	readonly bool ownsData;

	static string FindRepo()
	{
		string d = AppContext.BaseDirectory;
		while (!Directory.Exists(Path.Combine(d, "stubs", "ContentServer", "data"))) d = Path.GetDirectoryName(d);
		return d;
	}

	public static string ServerUrl
	{
		get
		{
			if (server == null) server = new ContentServer(FreePort(), SampleData);
			return server.Url;
		}
	}

	static int FreePort()
	{
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
	}

	/// <summary>A content server of the test's own over a fresh copy of the sample data; files is the copy's Files folder.</summary>
	public static ContentServer CopyServer(out string files)
	{
		string dir = Path.Combine(Path.GetTempPath(), "cv-data-" + Guid.NewGuid().ToString("N"));
		files = Path.Combine(dir, "Files");
		CopyTree(SampleData, dir);
		return new ContentServer(FreePort(), dir);
	}

	/// <summary>Copies every file under one folder to the same place under another.</summary>
	public static void CopyTree(string from, string to)
	{
		foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
		{
			string target = Path.Combine(to, Path.GetRelativePath(from, f));
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			System.IO.File.Copy(f, target);
		}
	}

	public Viewer(Action<Options> set = null, string data = null)
	{
		Options = new Options { Server = ServerUrl, Data = data ?? Path.Combine(Path.GetTempPath(), "cv-test-" + Guid.NewGuid().ToString("N")) };
		ownsData = data == null || Path.GetFileName(data).StartsWith("cv-test-");
		if (set != null) set(Options);
		Scene.Manager = null;
		Scene.Start(Options);
	}

	public ProjectDownloadManager Pdm { get { return Scene.Manager; } }
	public cubeButtons Buttons { get { return Pdm.buttonsManager.GetComponent<cubeButtons>(); } }
	public string Title { get { return Pdm.titleObject.GetComponent<GUIText>().text; } }
	public string File(string rel) { return Path.Combine(Options.Data, rel); }

	public void Frames(int n) { for (int i = 0; i < n; i++) Engine.Frame(Dt); }

	/// <summary>Steps frames until the condition holds; downloads run in the background meanwhile.</summary>
	public void Until(Func<bool> condition, float seconds = 30)
	{
		DateTime end = DateTime.Now.AddSeconds(seconds);
		while (!condition())
		{
			Assert.True(DateTime.Now < end, "timed out waiting");
			Engine.Frame(Dt);
			System.Threading.Thread.Sleep(1);
		}
	}

	/// <summary>Runs until the scene is loaded and the named cube is shown with the screen fully lit.</summary>
	public void Shown(string title)
	{
		Until(() => Scene.Manager != null && Title == title && RenderSettings.ambientLight.r >= 1);
	}

	public void Tap(float x, float y)
	{
		Input.SetTouches(new Vector2(x, y));
		Frames(2);
		Input.ReleaseTouches();
		Frames(2);
	}

	/// <summary>Taps the middle of an object's picture (its GUITexture, or its pin's image).</summary>
	public void Tap(GameObject target)
	{
		GUITexture t = target.GetComponent<GUITexture>() ?? target.GetComponent<pin_script>().image;
		Rect r = t.ScreenRect;
		Tap(r.x + r.width / 2, r.y + r.height / 2);
	}

	public GameObject Link(string name) { return Engine.Objects().Single(g => g.name == "Link(Clone)_" + name && g.activeSelf); }

	/// <summary>Puts a finger down, moves it and keeps it there for a while (still down).</summary>
	public void Drag(float x0, float y0, float x1, float y1)
	{
		Input.SetTouches(new Vector2(x0, y0));
		Frames(2);
		Input.SetTouches(new Vector2(x1, y1));
		Frames(40);
	}

	public void Hold(float x, float y, float seconds)
	{
		Input.SetTouches(new Vector2(x, y));
		Frames((int)(seconds / Dt) + 2);
		Input.ReleaseTouches();
		Frames(2);
	}

	/// <summary>The centre colour of each of the cube's six materials, as RRGGBB.</summary>
	public string[] Faces()
	{
		return Pdm.displayObject.GetComponent<Renderer>().materials.Select(m => Program.Rgb((Texture2D)m.mainTexture)).ToArray();
	}


	/// <summary>The colour of a sample image of the content server.</summary>
	public static string Colour(string file)
	{
		var t = new Texture2D(1, 1);
		t.LoadImage(System.IO.File.ReadAllBytes(Path.Combine(SampleData, "Files", file)));
		return Program.Rgb(t);
	}

	/// <summary>Material 0..5 hold face_5, face_4, face_2, face_0, face_3, face_1.</summary>
	public static string[] Expected(int project, int cube)
	{
		return new[] { 5, 4, 2, 0, 3, 1 }.Select(f => Colour("p" + project + "_c" + cube + "_f" + f + ".png")).ToArray();
	}

	public bool Logged(string text) { lock (Debug.log) return Debug.log.Any(l => l.Contains(text)); }

	public void Dispose()
	{
		Input.ReleaseTouches();
		if (ownsData) try { Directory.Delete(Options.Data, true); } catch (Exception) { }
	}
}
