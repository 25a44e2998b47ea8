/*
 * Tests start-up and downloading. The starter shows load progress before the scene manager exists.
 * The default project, a launch URI and an alternative file server each open the expected cube. An
 * unknown project only logs the error, and a silent server does not stall frames. A face that
 * fails once is retried, and the faces and previews are cached in the background.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void StarterLoadsTheViewerWhichOpensTheDefaultProject()
	{
		using (var v = new Viewer())
		{
			var progress = Engine.Objects().Single(g => g.name == "LoadProgress").GetComponent<Renderer>().material;
			v.Frames(2);
			// Two frames in, the loader is mid-way and the viewer scene has not been created yet.
			Assert.InRange(progress.GetFloat("_Progress"), 0.1f, 0.9f);
			Assert.Null(Scene.Manager);
			v.Shown("Gate");
			Assert.True(v.Logged("connection ok"));
			Assert.Equal(Viewer.Expected(121, 502), v.Faces());
			// Counts the thumbnail buttons that exist, leaving out destroyed ones.
			Assert.Equal(3, v.Buttons.Buttons.Count(b => b));
			Assert.True(v.Pdm.logoObject.activeSelf);
			Assert.Equal(Viewer.Colour("logo121.png"), Program.Rgb((Texture2D)v.Pdm.logoObject.GetComponent<GUITexture>().texture));
			Assert.True(File.Exists(v.File("projects_list.bj")));
			Assert.Contains("\"Old Town\"", File.ReadAllText(v.File("projects/proj_121.txt")));
			Assert.True(File.Exists(v.File("images/p121_c502_f0.png")));
		}
	}

	[Fact]
	public void LaunchUriOpensItsProjectWithFilesFromTheAlternativeServer()
	{
		string afs = "file://" + Viewer.SampleData + "/";
		using (var v = new Viewer(o => { o.Uri = "cubeviewer://open?erid=122&afs=" + afs; }))
		{
			v.Shown("Pier");
			Assert.Equal("Harbour", v.Pdm.projectName);
			Assert.Equal(Viewer.Expected(122, 601), v.Faces());
			Assert.False(v.Pdm.logoObject.activeSelf);
			Assert.True(v.Logged("found params: erid=122&afs="));
			// The file server is the "afs" value with "Files/" appended.
			Assert.Equal(afs + "Files/", v.Pdm.GetFileServer());
		}
	}

	[Fact]
	public void UnknownProjectLogsTheServersErrorAndShowsNothing()
	{
		using (var v = new Viewer(o => o.Uri = "cubeviewer://open?rid=999"))
		{
			v.Until(() => v.Logged("no such resource: 999"));
			v.Frames(40);
			Assert.Empty(v.Pdm.projectName);
			Assert.True(string.IsNullOrEmpty(v.Title));
			Assert.Empty(v.Buttons.Buttons);
			Assert.False(v.Logged("Exception"));
		}
	}

	[Fact]
	public void TheServerCheckDoesNotHoldUpTheFrames()
	{
		// Port 0 gives a free port. The listener accepts connections but never replies, so the
		// server check can only wait.
		var silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		silent.Start();
		using (var v = new Viewer(o => o.Server = "http://127.0.0.1:" + ((System.Net.IPEndPoint)silent.LocalEndpoint).Port + "/3dv/"))
		{
			v.Until(() => Scene.Manager != null);
			var clock = System.Diagnostics.Stopwatch.StartNew();
			v.Frames(5);
			// Five frames must run within 3 seconds while that check is still pending, so the
			// check must not block frame updates.
			Assert.True(clock.ElapsedMilliseconds < 3000, clock.ElapsedMilliseconds + " ms");
			Assert.True(v.Logged("checking server connection"));
			Assert.False(v.Logged("init done"));
		}
		silent.Stop();
	}

	[Fact]
	public void AFaceThatFailsOnceIsRetriedAndFailedDownloadsAreNotCached()
	{
		string files;
		using (ContentServer server = Viewer.CopyServer(out files))
		using (var v = new Viewer(o => o.Server = server.Url))
		{
			string face = Path.Combine(files, "p121_c502_f3.png"), kept = face + ".kept";
			// The face is hidden until the first 404 is logged, then put back, so the retry
			// succeeds.
			File.Move(face, kept);
			// This preview stays missing, and its failed download must leave no file in the cache.
			File.Delete(Path.Combine(files, "p121_c503_f0.png"));
			v.Until(() => v.Logged("404 Not Found"));
			File.Move(kept, face);
			v.Shown("Gate");
			Assert.Equal(Viewer.Expected(121, 502), v.Faces());
			var rest = Directory.GetFiles(files, "p121_*").Select(Path.GetFileName).ToArray();
			v.Until(() => rest.All(f => File.Exists(v.File("images/" + f))));
			v.Frames(20);
			Assert.False(File.Exists(v.File("images/p121_c503_f0.png")));
		}
		Directory.Delete(Path.GetDirectoryName(files), true);
	}

	[Fact]
	public void CachesEveryFaceAndPreviewInTheBackground()
	{
		using (var v = new Viewer())
		{
			var all = Directory.GetFiles(Path.Combine(Viewer.SampleData, "Files"), "p121_*").Select(Path.GetFileName).ToArray();
			// All 21 sample files of project 121 must end up in the cache, not just the faces that
			// were shown.
			Assert.Equal(21, all.Length);
			v.Until(() => all.All(f => File.Exists(v.File("images/" + f))));
		}
	}
}
