/*
 * Tests the offline project list built from cached data. CachedBoth prepares a data folder once
 * per run: one viewer opens the default project, and a second opens project 122, each waiting
 * until the images folder holds the expected number of files. Every test then works on its own
 * fresh copy of that folder, with the server pointed at NoServer so the viewer falls back to the
 * cache. Items and Item find the list entries through the label text of their pin_script.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class CacheTests
{
	/// <summary>
	/// Keeps the prepared folder for the whole run. Tests only ever touch copies, so a deletion in
	/// one test cannot reach another.
	/// </summary>
	static string cached;

	/// <summary>A data folder in which projects 121 and 122 were opened, copied afresh for each test.</summary>
	static string CachedBoth()
	{
		if (cached == null)
		{
			string dir = Path.Combine(Path.GetTempPath(), "cv-cache-" + System.Guid.NewGuid().ToString("N"));
			// The default project fills the folder with 22 images.
			using (var v = new Viewer(null, dir)) v.Until(() => Directory.Exists(v.File("images")) && Directory.GetFiles(v.File("images")).Length == 22);
			// Project 122 brings the total to 36, so it adds 14 images, the count left after
			// project 121 is trashed.
			using (var v = new Viewer(o => o.Uri = "cubeviewer://open?rid=122", dir)) v.Until(() => Directory.GetFiles(v.File("images")).Length == 36);
			cached = dir;
		}
		string copy = Path.Combine(Path.GetTempPath(), "cv-test-" + System.Guid.NewGuid().ToString("N"));
		// Copies the folder so this test's changes stay private.
		Viewer.CopyTree(cached, copy);
		return copy;
	}

	const string NoServer = "http://127.0.0.1:9/3dv/";

	static GameObject[] Items()
	{
		return Engine.Objects().Where(g => g.name == "ListItem(Clone)").ToArray();
	}

	static GameObject Item(string name)
	{
		return Items().Single(g => g.GetComponent<pin_script>().text.text == name);
	}

	[Fact]
	public void OfflineListOpensACachedProject()
	{
		using (var v = new Viewer(o => o.Server = NoServer, CachedBoth()))
		{
			// The list mode comes only after the failed server check has been logged.
			v.Until(() => v.Logged("no network or server found!") && v.Pdm._viewMode == cubeViewerMode.cvm_cacheList);
			Assert.True(v.Buttons.Hidden);
			v.Frames(20);
			Assert.True(v.Buttons.offlineIcon.activeSelf);
			Assert.Equal(new[] { "Old Town", "Harbour" }, Items().Select(g => g.GetComponent<pin_script>().text.text));
			// The list thumbnail must carry the colour of project 122's cached preview file.
			Assert.Equal(Viewer.Colour("p122_c601_prev.png"), Program.Rgb((Texture2D)Item("Harbour").GetComponent<pin_script>().image.texture));
			v.Tap(Item("Harbour"));
			v.Shown("Pier");
			Assert.Equal("Harbour", v.Pdm.projectName);
			Assert.Equal(Viewer.Expected(122, 601), v.Faces());
		}
	}

	[Fact]
	public void ListDragScrollsWithinItsBounds()
	{
		using (var v = new Viewer(o => { o.Server = NoServer; o.Height = 60; }, CachedBoth()))
		{
			v.Until(() => Items().Length == 2);
			v.Frames(20);
			Transform list = v.Pdm.cacheListButtonDrager.transform;
			v.Drag(100, 10, 100, 58);
			Assert.True(list.localPosition.y > 0.7f);
			Input.ReleaseTouches();
			v.Frames(40);
			// The list's position is measured in screen heights. With a screen 60 pixels high, the
			// list springs back to the part of _clMaxDrag that overflows the screen, divided by
			// 60.
			float max = (v.Pdm._clMaxDrag - 60) / 60;
			Assert.InRange(list.localPosition.y, max - 0.01f, max + 0.01f);
		}
	}

	[Fact]
	public void TrashDeletesTheSelectedProjectAndItsImagesOnly()
	{
		using (var v = new Viewer(o => o.Server = NoServer, CachedBoth()))
		{
			v.Until(() => Items().Length == 2);
			v.Frames(20);
			Rect r = Item("Old Town").GetComponent<pin_script>().bkg.ScreenRect;
			// Holding at the item's centre for longer than TouchHoldSecs selects it and shows the
			// trash button.
			v.Hold(r.x + r.width / 2, r.y + r.height / 2, v.Pdm.TouchHoldSecs + 0.5f);
			Assert.True(v.Pdm._trashButton.activeSelf);
			v.Tap(v.Pdm._trashButton);
			Assert.False(v.Pdm._trashButton.activeSelf);
			Assert.False(File.Exists(v.File("projects/proj_121.txt")));
			Assert.True(File.Exists(v.File("projects/proj_122.txt")));
			string[] images = Directory.GetFiles(v.File("images")).Select(Path.GetFileName).ToArray();
			// 36 cached images less project 121's 22 leaves project 122's 14.
			Assert.Equal(14, images.Length);
			Assert.All(images, f => Assert.StartsWith("p122_", f));
			// The saved project list must also lose the deleted project, not just the files on
			// disk.
			json list = v.Pdm.LoadProjectsJSON();
			Assert.Equal(1, list.length());
			Assert.Equal("Harbour", list._get("122")._get("name").toString());
			v.Frames(2);
			Assert.Equal("Harbour", Items().Single().GetComponent<pin_script>().text.text);
		}
	}
}
