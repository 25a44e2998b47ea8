// The host's part: the Unity scenes are not in this repository, so this builds in code the objects the
// starter scene and `cubev_scene` would hold, wired as the Inspector would, and registers the viewer scene.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using VRStandardAssets.Utils;

/// <summary>
/// Host settings from the command line; the values written here apply when a flag is not given.
/// </summary>
public class Options
{
	public string Server = "http://127.0.0.1:8080/3dv/";
	public string Data = "cubeviewer-data";
	public string Uri;
	public RuntimePlatform Platform = RuntimePlatform.Android;
	public bool Vr;
	public bool SideBySide;
	public int Width = 1280, Height = 720;
	public float Dpi = 160;
	public bool FullScreen;
}

public static class Scene
{
	/// <summary>
	/// Each writable static field of the scripts' assembly, with the value it held at the first
	/// Start.
	/// </summary>
	static Dictionary<FieldInfo, object> initialStatics;
	public static ProjectDownloadManager Manager;

	/// <summary>Sets the device up as the options say, registers cubev_scene and builds the starter scene.</summary>
	public static void Start(Options o)
	{
		// Statics are restored and the engine emptied first, so a second Start in the same process
		// begins as a fresh launch.
		ResetStatics();
		Engine.Reset();
		Application.platform = o.Platform;
		// A relative data folder is resolved against the current directory and created if it does
		// not exist yet.
		Application.persistentDataPath = System.IO.Path.GetFullPath(o.Data);
		System.IO.Directory.CreateDirectory(Application.persistentDataPath);
		Screen.width = o.Width; Screen.height = o.Height; Screen.dpi = o.Dpi; Screen.fullScreen = o.FullScreen;
		AndroidJavaObject.launchData = o.Uri;
		// The viewer is built only when something loads cubev_scene, and the closure keeps these
		// options for that moment.
		Engine.RegisterScene("cubev_scene", () => BuildViewer(o));
		GameObject starter = new GameObject("Starter");
		// The starter scene is one object: starter_script with a centred LoadProgress marker as
		// its progress object.
		Add<starter_script>(starter).progress_obj = Marker("LoadProgress", starter.transform, EScreenAlign.esaMiddle);
	}

	/// <summary>Puts the scripts' static fields back to their first values, as a fresh start of the app.</summary>
	static void ResetStatics()
	{
		// The snapshot is taken once, on the first call, so every later reset goes back to the
		// values from before any scene ran.
		if (initialStatics == null)
		{
			initialStatics = new Dictionary<FieldInfo, object>();
			// Only types in ProjectDownloadManager's assembly are scanned; constants and readonly
			// fields are left out.
			foreach (Type t in typeof(ProjectDownloadManager).Assembly.GetTypes())
				foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
					if (!f.IsLiteral && !f.IsInitOnly) initialStatics[f] = f.GetValue(null);
		}
		// Values are restored as stored, so a reference-type static gets back the same object it
		// held at the snapshot, not a new one.
		foreach (var kv in initialStatics) kv.Key.SetValue(null, kv.Value);
	}

	/// <summary>Adds a component with its serialized fields as Unity leaves them: arrays empty, strings "".</summary>
	public static T Add<T>(GameObject go) where T : Component
	{
		// Only public fields still null after AddComponent, and so after any Awake it ran, are
		// filled: an array gets a length-0 array of its element type (a string[] gets new
		// string[0]), a string gets "", and other references stay null.
		T c = go.AddComponent<T>();
		foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public))
		{
			if (f.GetValue(c) != null) continue;
			if (f.FieldType.IsArray) f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
			else if (f.FieldType == typeof(string)) f.SetValue(c, "");
		}
		return c;
	}

	static GameObject Make(string name, Transform parent, float x = 0, float y = 0)
	{
		GameObject go = new GameObject(name);
		// The parent is set before the position, so x and y are local to the parent; z is always
		// 0.
		if (parent != null) go.transform.parent = parent;
		go.transform.localPosition = new Vector3(x, y, 0);
		return go;
	}

	static GUITexture Tex(GameObject go, Rect inset)
	{
		// The x and y scale are zeroed so that, as GUITexture works in Unity, the image's size
		// comes from its pixel inset alone; each image gets its own blank 8x8 texture.
		go.transform.localScale = new Vector3(0, 0, 1);
		GUITexture t = Add<GUITexture>(go);
		t.pixelInset = inset;
		t.texture = new Texture2D(8, 8);
		return t;
	}

	static GameObject Marker(string name, Transform parent, EScreenAlign align)
	{
		GameObject go = Make(name, parent);
		// The Renderer is added before screenspace, so it is already there if screenspace looks
		// for it in Awake, which AddComponent runs at once.
		Add<Renderer>(go);
		Add<screenspace>(go).Align = align;
		return go;
	}

	/// <summary>A pin: pin_script with an image (GUITexture) and a label (GUIText), optionally a background.</summary>
	static GameObject Pin(string name, Transform parent, bool background = false, bool alternate = false)
	{
		// Children are named image, text and, when asked for, background, each placed under the
		// pin.
		GameObject go = Make(name, parent);
		pin_script pin = Add<pin_script>(go);
		pin.image = Tex(Make("image", go.transform), new Rect());
		GameObject label = Make("text", go.transform);
		pin.text = Add<GUIText>(label);
		if (background) pin.bkg = Tex(Make("background", go.transform), new Rect());
		// Only pins made with alternate set, the gyro and VR buttons, get an alternateImage.
		if (alternate) pin.alternateImage = new Texture2D(8, 8);
		return go;
	}

	static void BuildViewer(Options o)
	{
		// Desktop players count as standalone and get the windowed interface at the end.
		bool standalone = o.Platform == RuntimePlatform.WindowsPlayer || o.Platform == RuntimePlatform.OSXPlayer || o.Platform == RuntimePlatform.LinuxPlayer;

		GameObject pivot = Make("CubeCenter", null);
		// The camera stands at the cube's centre and looks at this target, which orbits in front of it
		// (a negative distance): the camera's pose is the orbit's rotation, as MouseOrbit.ToggleGyro takes it.
		GameObject orbiter = Make("CameraTarget", null);
		// Turned 180 degrees about y before MouseOrbit is added.
		orbiter.transform.rotation = Quaternion.Euler(0, 180, 0);
		MouseOrbit orbit = Add<MouseOrbit>(orbiter);
		orbit.target = pivot.transform;
		orbit.distance = -1;

		GameObject cam = Make("Main Camera", null);
		// Tagged MainCamera so that Camera.main, which Dump reads, finds it.
		cam.tag = "MainCamera";
		Add<Camera>(cam);
		Add<SmoothLookAt>(cam).target = orbiter.transform;
		AnaglyphizerJ anaglyph = Add<AnaglyphizerJ>(cam);
		anaglyph.anaglyphMat = new Material();
		anaglyph.sidebysideMat = new Material();
		anaglyph.emulateStereo = true;
		// --sbs picks side-by-side stereo; otherwise anaglyph is used.
		anaglyph.stereoMode = o.SideBySide ? EStereoMode.smSBS : EStereoMode.smAnaglyph;
		// With --vr the camera gets a GvrHead whose rotation tracking starts off.
		if (o.Vr) Add<GvrHead>(cam).trackRotation = false;

		GameObject display = Make("Display", null);
		GameObject cubeMono = Make("CubeMono", display.transform);
		GameObject cubeStereo = Make("CubeStereo", display.transform);
		// Both cubes get six materials, one per face, named e.g. CubeMono_face0; the stereo cube
		// starts inactive and the mono cube is the displayed object.
		foreach (GameObject cube in new[] { cubeMono, cubeStereo })
		{
			Renderer r = Add<Renderer>(cube);
			r.materials = new Material[6];
			for (int i = 0; i < 6; i++) r.materials[i] = new Material { name = cube.name + "_face" + i };
		}
		cubeStereo.SetActive(false);

		GameObject manager = Make("Manager", null);
		// Every component added here is awoken at once on the active Manager, before the fields
		// below are set; only Start, in the next Engine.Frame, runs with them filled.
		ProjectDownloadManager pdm = Add<ProjectDownloadManager>(manager);
		Add<dbl_click_manager>(manager);
		Add<DPIManager>(manager);
		Add<orientationChecker>(manager);
		Add<AudioSource>(manager);
		// Kept so that Dump can find the manager.
		Manager = pdm;
		pdm.serverURL = o.Server;
		pdm.dimmerSpeed = 3;
		pdm.display_container = display;
		pdm.displayObject = cubeMono;
		pdm.CubeMono = cubeMono;
		pdm.CubeStereo = cubeStereo;
		pdm.anaglyph_manager = anaglyph;
		pdm.linkTexture = new Texture2D(8, 8);
		pdm.progressBarTexture = new Texture2D(8, 8);
		pdm.ScanSound = new AudioClip { name = "scan" };

		GameObject panel = Make("Buttons", manager.transform);
		Add<GUITexture>(panel).texture = new Texture2D(8, 8);
		cubeButtons buttons = Add<cubeButtons>(panel);
		// The panel's drag child comes first; TopMenu, at local (0, 1), holds the seven top pins.
		buttons.butDrag = Make("ButDrag", panel.transform);
		GameObject top = Make("TopMenu", manager.transform, 0, 1);
		buttons.topmenuDrag = top;
		buttons.listButton = Pin("ListButton", top.transform);
		buttons.qrButton = Pin("QRButton", top.transform);
		buttons.gyroButton = Pin("GyroButton", top.transform, false, true);
		buttons.vrButton = Pin("VRButton", top.transform, false, true);
		buttons.shutdownButton = Pin("ExitButton", top.transform);
		buttons.menuButton = Pin("MenuButton", top.transform);
		buttons.offlineIcon = Pin("OfflineIcon", top.transform);
		// Prefabs are taken out of the scene's object list, so only their Instantiate copies run
		// scripts.
		buttons.butPrefab = Engine.MakePrefab(Pin("Thumbnail", null));
		// The orbit reaches the gyro button through its pin_script.
		orbit.gyroButtonScript = buttons.gyroButton.GetComponent<pin_script>();
		pdm.buttonsManager = panel;

		GameObject title = Make("Title", manager.transform, 0.01f, 0.99f);
		Add<GUIText>(title).anchor = TextAnchor.UpperLeft;
		Add<textScaler>(title);
		pdm.titleObject = title;
		pdm.logoObject = Make("Logo", manager.transform);
		Tex(pdm.logoObject, new Rect());
		pdm.mainMessage = Add<GUIText>(Make("Message", manager.transform, 0.5f, 0.5f));

		// The cache list starts hidden, at local (-1, 1), with its content at (0.5, 0) under it.
		GameObject list = Make("CacheList", manager.transform, -1, 1);
		GameObject content = Make("ListContent", list.transform, 0.5f, 0);
		pdm.cacheListMenu = list;
		pdm.clBKG = Tex(Make("ListBackground", content.transform), new Rect());
		pdm.cacheListButtonDrager = Make("ListDrager", content.transform);
		list.SetActive(false);
		pdm._trashButton = Make("TrashButton", manager.transform, 1, 0);
		// The trash icon sits at (1, 0) with a 64x64 inset starting 69 px left of that point, so
		// its right edge ends 5 px short of it: -69 + 64 = -5.
		Tex(pdm._trashButton, new Rect(-69, 5, 64, 64));
		pdm._trashButton.SetActive(false);
		pdm.listItemPrefab = Engine.MakePrefab(Pin("ListItem", null, true));
		// List items are pins with a background, laid out horizontally.
		pdm.listItemPrefab.GetComponent<pin_script>()._layout = ELayout.Horizontal;

		pdm.touch_marker = Marker("TouchMarker", manager.transform, EScreenAlign.esaMiddle);
		pdm.touch_marker.GetComponent<screenspace>().followFinger = true;
		pdm.stare_marker = Marker("StareMarker", manager.transform, EScreenAlign.esaMiddle);
		pdm.ProgressObj = Marker("Progress", manager.transform, EScreenAlign.esaBottomLeft);
		pdm.stereo_cursor = Marker("StereoCursor", manager.transform, EScreenAlign.esaMiddle).GetComponent<screenspace>();
		// One screenspace cursor is shared by the manager and the anaglyph component.
		anaglyph.stereo_cursor = pdm.stereo_cursor;
		pdm.writerIco = Make("WriterIcon", manager.transform);
		pdm.writerIco.SetActive(false);
		pdm.vrCursor = Make("VRCursor", manager.transform);
		pdm.vrCursor.SetActive(false);

		pdm.linkPrefabObject = Engine.MakePrefab(Pin("Link", null));
		// Link pins have their image inset moved 8 px down.
		pdm.linkPrefabObject.GetComponent<pin_script>().image.pixelInset = new Rect(0, -8, 0, 0);
		GameObject qr = new GameObject("QRReader");
		Add<CameraImageAccess>(qr);
		// The QR reader is also a prefab, so CameraImageAccess starts a webcam only in the copies
		// that are made.
		pdm.QRC_prefab = Engine.MakePrefab(qr);

		// VR only: a GvrViewer object and a 3D link prefab with an image renderer, a TextMesh
		// label and a VRInteractiveItem.
		if (o.Vr)
		{
			Add<GvrViewer>(Make("GvrViewer", null));
			GameObject pin3d = Make("Link3D", null);
			pin3d_script p3 = Add<pin3d_script>(pin3d);
			Add<VRInteractiveItem>(pin3d);
			p3.image = Make("image", pin3d.transform);
			Add<Renderer>(p3.image);
			p3.text = Add<TextMesh>(Make("text", pin3d.transform));
			pdm.linkVRPrefab = Engine.MakePrefab(pin3d);
		}

		// Desktop players also get cv_interfejs with its skin, font and two icons, plus
		// fullscreener.
		if (standalone)
		{
			GameObject ui = Make("Interface", null);
			cv_interfejs cv = Add<cv_interfejs>(ui);
			cv.newSkin = new GUISkin();
			cv.font = new Font();
			cv.ico_fscr = new Texture2D(8, 8);
			cv.ico_open = new Texture2D(8, 8);
			Add<fullscreener>(ui);
		}
	}
}
