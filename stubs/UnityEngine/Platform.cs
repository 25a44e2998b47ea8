// Stand-in for Unity's platform side (UnityEngine): Application, Screen, Input, Time, Debug, WWW and the
// Android launch intent. The host (example/) sets what the device would: platform, screen, touches, keys,
// gyro, the launch URI; WWW really fetches over HTTP (HttpClient) or from file:// URLs, in the background.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, WindowsWebPlayer = 5, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum KeyCode { None = 0, Escape = 27, F = 102, K = 107, L = 108, O = 111, P = 112, Menu = 319 }
	public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }
	public struct Resolution { public int width, height; }
	public static class SystemInfo { public static bool supportsGyroscope = true; }

	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		/// <summary>
		/// realtimeSinceStartup moves only by the host's steps in Advance, unlike Unity, where it
		/// follows the real clock.
		/// </summary>
		public static float realtimeSinceStartup { get; private set; }
		public static int frameCount { get; private set; }
		internal static void Advance(float dt) { deltaTime = dt; time += dt; realtimeSinceStartup += dt; frameCount++; }
		internal static void Reset() { time = deltaTime = realtimeSinceStartup = 0; frameCount = 0; }
	}

	public static class Debug
	{
		public static bool developerConsoleVisible;
		/// <summary>Every line logged since the last Engine.Reset, for the host and tests.</summary>
		public static readonly List<string> log = new List<string>();
		static void Write(string s) { lock (log) log.Add(s); Console.WriteLine(s); }
		public static void Log(object message) { Write(Convert.ToString(message)); }
		public static void LogWarning(object message) { Write("Warning: " + message); }
		public static void LogError(object message) { Write("Error: " + message); }
		public static void LogException(Exception e) { Write("Exception: " + e); }
	}

	public static class Application
	{
		public static RuntimePlatform platform = RuntimePlatform.Android;
		public static string persistentDataPath = ".";
		public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		/// <summary>Set by Quit; the host ends its loop on it.</summary>
		public static bool quitRequested;
		/// <summary>
		/// This is fixed at false here, unlike Unity, which reports true when running in the
		/// editor.
		/// </summary>
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static bool isWebPlayer { get { return platform == RuntimePlatform.WindowsWebPlayer || platform == RuntimePlatform.OSXWebPlayer; } }
		public static void Quit() { quitRequested = true; Debug.Log("Application.Quit"); }
		/// <summary>
		/// OpenURL only logs the address here; Unity opens it.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
		public static void ExternalEval(string script) { Debug.Log("ExternalEval: " + script); }
		public static AsyncOperation LoadLevelAsync(string name)
		{
			if (!Engine.scenes.ContainsKey(name)) throw new ArgumentException("scene not registered: " + name);
			return Engine.pendingLoad = new AsyncOperation { scene = name };
		}
		internal static void Reset() { quitRequested = false; platform = RuntimePlatform.Android; internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork; }
	}

	public static class Screen
	{
		public static int width = 1280, height = 720;
		public static float dpi = 160;
		public static bool fullScreen;
		public static int sleepTimeout;
		public static ScreenOrientation orientation = ScreenOrientation.AutoRotation;
		public static Resolution currentResolution = new Resolution { width = 1920, height = 1080 };
		/// <summary>
		/// Width and height change at once here, while Unity applies a new resolution only when the
		/// current frame ends.
		/// </summary>
		public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; Debug.Log("SetResolution " + w + "x" + h + (full ? " fullscreen" : " windowed")); }
		internal static void Reset() { width = 1280; height = 720; dpi = 160; fullScreen = false; orientation = ScreenOrientation.AutoRotation; }
	}

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public Vector2 deltaPosition;
		public TouchPhase phase;
	}

	public class Gyroscope
	{
		public bool enabled;
		public Quaternion attitude = Quaternion.identity;
	}

	/// <summary>Touches, mouse, keys, wheel and gyro as the host sets them between frames.</summary>
	public static class Input
	{
		static Touch[] touches = new Touch[0];
		static Vector3 mouse, lastMouse;
		static bool mouseDown, mouseUp;
		static float wheel;
		static HashSet<string> keys = new HashSet<string>(), keysUp = new HashSet<string>();
		public static Gyroscope gyro = new Gyroscope();

		public static int touchCount { get { return touches.Length; } }
		public static Touch GetTouch(int i) { return touches[i]; }
		public static Vector3 mousePosition { get { return mouse; } }

		/// <summary>Host: the fingers now down, in screen pixels (y from the bottom).</summary>
		public static void SetTouches(params Vector2[] positions)
		{
			if (positions.Length == 0) { ReleaseTouches(); return; }
			var t = new Touch[positions.Length];
			for (int i = 0; i < t.Length; i++)
			{
				bool had = i < touches.Length;
				t[i] = new Touch { fingerId = i, position = positions[i], phase = had ? TouchPhase.Moved : TouchPhase.Began, deltaPosition = had ? positions[i] - touches[i].position : new Vector2() };
			}
			if (touches.Length == 0) mouseDown = true;
			touches = t;
			mouse = positions[0];
		}
		public static void ReleaseTouches() { if (touches.Length > 0) mouseUp = true; touches = new Touch[0]; }
		public static void PressKey(string name) { keys.Add(name.ToLowerInvariant()); }
		public static void Scroll(float amount) { wheel = amount; }

		public static bool GetMouseButton(int b) { return b == 0 && touches.Length > 0; }
		public static bool GetMouseButtonDown(int b) { return b == 0 && mouseDown; }
		public static bool GetMouseButtonUp(int b) { return b == 0 && mouseUp; }
		public static bool GetKey(string name) { return keys.Contains(name.ToLowerInvariant()); }
		public static bool GetKey(KeyCode k) { return GetKey(k.ToString()); }
		/// <summary>
		/// A pressed key lasts one frame: EndFrame moves it to keysUp, so it reads as held and
		/// newly down for that frame only and as released on the next. In Unity, GetKey stays true
		/// for as long as the key is held.
		/// </summary>
		public static bool GetKeyDown(string name) { return GetKey(name); }
		public static bool GetKeyDown(KeyCode k) { return GetKey(k); }
		public static bool GetKeyUp(string name) { return keysUp.Contains(name.ToLowerInvariant()); }
		public static bool GetKeyUp(KeyCode k) { return GetKeyUp(k.ToString()); }
		public static float GetAxis(string axis)
		{
			switch (axis)
			{
				case "Mouse X": return (mouse.x - lastMouse.x) * 0.1f;
				case "Mouse Y": return (mouse.y - lastMouse.y) * 0.1f;
				case "Mouse Z": return wheel;
			}
			// Unknown axis names give 0 here, unlike Unity, which throws for an axis that is not
			// set up.
			return 0;
		}

		internal static void EndFrame()
		{
			mouseDown = mouseUp = false; wheel = 0; lastMouse = mouse;
			keysUp = keys; keys = new HashSet<string>();
			for (int i = 0; i < touches.Length; i++) { touches[i].phase = TouchPhase.Stationary; touches[i].deltaPosition = new Vector2(); }
		}
		internal static void Reset() { touches = new Touch[0]; mouse = lastMouse = Vector3.zero; mouseDown = mouseUp = false; wheel = 0; keys.Clear(); keysUp.Clear(); gyro = new Gyroscope(); }
	}

	/// <summary>A download: http(s) through HttpClient, file:// from disk, in the background. As in Unity, an HTTP error keeps its body.</summary>
	public class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		readonly Task task;
		byte[] data = new byte[0];
		string err;
		public string url { get; private set; }

		public WWW(string url)
		{
			this.url = url;
			task = Task.Run(() => Fetch(url));
		}

		void Fetch(string u)
		{
			try
			{
				if (u.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
				{
					string path = "/" + Uri.UnescapeDataString(u.Substring(5)).TrimStart('/');
					data = System.IO.File.ReadAllBytes(path);
					return;
				}
				using (HttpResponseMessage r = client.GetAsync(u).GetAwaiter().GetResult())
				{
					data = r.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
					if (!r.IsSuccessStatusCode) err = (int)r.StatusCode + " " + r.ReasonPhrase;
				}
			}
			catch (Exception e) { err = (e.InnerException ?? e).Message; data = new byte[0]; }
		}

		public bool isDone { get { return task.IsCompleted; } }
		/// <summary>
		/// Progress is only ever 0 or 1 here; Unity reports the fraction downloaded.
		/// </summary>
		public float progress { get { return isDone ? 1 : 0; } }
		public string error { get { task.Wait(); return err; } }
		public byte[] bytes { get { task.Wait(); return data; } }
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
		public Texture2D texture
		{
			get
			{
				var t = new Texture2D(8, 8);
				if (!t.LoadImage(bytes)) t = new Texture2D(8, 8);
				return t;
			}
		}
		public Texture2D textureNonReadable { get { return texture; } }
		/// <summary>
		/// Dispose does nothing here, so the background fetch keeps running; Unity's Dispose
		/// releases the download.
		/// </summary>
		public void Dispose() { }
	}

	/// <summary>The Android launch intent: its data is the URI the host names in launchData.</summary>
	public class AndroidJavaObject
	{
		public static string launchData;
		internal string kind;
		internal AndroidJavaObject(string kind) { this.kind = kind; }
		public T Call<T>(string method)
		{
			object r = null;
			if (kind == "activity" && method == "getIntent") r = new AndroidJavaObject("intent");
			else if (kind == "intent" && method == "getData") r = launchData == null ? null : new AndroidJavaObject("uri");
			else if (kind == "uri" && method == "toString") r = launchData;
			else throw new Exception("no such java method: " + method);
			return (T)r;
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
			if (Application.platform != RuntimePlatform.Android) throw new Exception("AndroidJavaClass is only available on Android");
		}
		public T GetStatic<T>(string field)
		{
			if (kind == "com.unity3d.player.UnityPlayer" && field == "currentActivity") return (T)(object)new AndroidJavaObject("activity");
			throw new Exception("no such java field: " + field);
		}
	}
}
