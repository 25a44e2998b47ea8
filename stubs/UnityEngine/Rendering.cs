// Stand-in for Unity's rendering side (UnityEngine): cameras, textures, materials, GUI elements and the
// immediate-mode GUI. Nothing is drawn: every value the scripts set or read back is kept and computed.
using System;
using System.Collections.Generic;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, DXT5 = 12 }
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp }

	public class Camera : Behaviour
	{
		public float fieldOfView = 60;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000;
		public float depth;
		public int cullingMask = -1;
		public RenderTexture targetTexture;
		/// <summary>
		/// Here this is a plain field that scripts set. It is not derived from fieldOfView or the
		/// clip planes, and WorldToScreenPoint and ScreenPointToRay ignore it. Unity computes it
		/// from the camera unless a script overrides it.
		/// </summary>
		public Matrix4x4 projectionMatrix;
		public Color backgroundColor;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public bool useOcclusionCulling = true;
		public static Camera current;

		public static Camera main
		{
			get
			{
				// A camera that is disabled still counts here if its object is active and tagged
				// MainCamera. Unity's Camera.main returns only an enabled camera with that tag.
				foreach (GameObject g in Engine.Live())
					if (g.tag == "MainCamera" && g.activeInHierarchy && g.GetComponent<Camera>()) return g.GetComponent<Camera>();
				return null;
			}
		}

		float PixelWidth { get { return targetTexture ? targetTexture.width : Screen.width; } }
		float PixelHeight { get { return targetTexture ? targetTexture.height : Screen.height; } }
		public float aspect { get { return PixelWidth / PixelHeight; } }

		public void CopyFrom(Camera other)
		{
			fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane;
			depth = other.depth; cullingMask = other.cullingMask; targetTexture = other.targetTexture;
			backgroundColor = other.backgroundColor; clearFlags = other.clearFlags;
			transform.position = other.transform.position; transform.rotation = other.transform.rotation;
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			float sx = l.x / (l.z * t * aspect), sy = l.y / (l.z * t);
			return new Vector3((sx + 1) * 0.5f * PixelWidth, (sy + 1) * 0.5f * PixelHeight, l.z);
		}

		public Ray ScreenPointToRay(Vector3 s)
		{
			float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			Vector3 d = new Vector3((s.x / PixelWidth * 2 - 1) * t * aspect, (s.y / PixelHeight * 2 - 1) * t, 1);
			return new Ray(transform.position, transform.rotation * d);
		}
	}

	public class GUILayer : Behaviour { }

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
		public TextureWrapMode wrapMode;
		public FilterMode filterMode;
		public int anisoLevel;
	}

	public class Texture2D : Texture
	{
		internal Color32[] pixels;
		public TextureFormat format = TextureFormat.RGBA32;
		/// <summary>
		/// Fixed at one level in this stub. In Unity, a Texture2D made with new Texture2D(width,
		/// height) has a full mip chain. GetPixels(mip) here point-samples every 2^mip-th base
		/// pixel instead.
		/// </summary>
		public int mipmapCount { get { return 1; } }

		public Texture2D(int width, int height) { Size(width, height); }
		void Size(int w, int h) { width = w; height = h; pixels = new Color32[w * h]; }
		internal override Object Copy() { var t = (Texture2D)base.Copy(); t.pixels = (Color32[])pixels.Clone(); return t; }

		public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }
		public Color[] GetPixels() { return GetPixels(0); }
		public Color[] GetPixels(int mip)
		{
			int w = Math.Max(1, width >> mip), h = Math.Max(1, height >> mip);
			var r = new Color[w * h];
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
				{
					Color32 c = pixels[(y << mip) * width + (x << mip)];
					r[y * w + x] = new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
				}
			return r;
		}
		/// <summary>
		/// Copies only as many colours as both arrays hold and ignores the rest. Unity throws when
		/// the array length does not match the texture's pixel count.
		/// </summary>
		public void SetPixels(Color[] colors)
		{
			for (int i = 0; i < pixels.Length && i < colors.Length; i++)
			{
				Color c = colors[i];
				pixels[i] = new Color32(B(c.r), B(c.g), B(c.b), B(c.a));
			}
		}
		static byte B(float f) { return (byte)Mathf.Clamp(Mathf.FloorToInt(f * 255f + 0.5f), 0, 255); }
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public Color GetPixel(int x, int y) { Color32 c = pixels[y * width + x]; return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f); }

		public byte[] EncodeToPNG()
		{
			var data = new byte[width * height * 4];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					Color32 c = pixels[(height - 1 - y) * width + x];
					int o = (y * width + x) * 4;
					data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b; data[o + 3] = c.a;
				}
			using (var ms = new System.IO.MemoryStream())
			{
				new ImageWriter().WritePng(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
				return ms.ToArray();
			}
		}

		public bool LoadImage(byte[] data)
		{
			ImageResult img;
			try { img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
			catch (Exception) { return false; }
			Size(img.Width, img.Height);
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					int o = ((height - 1 - y) * width + x) * 4;
					pixels[y * width + x] = new Color32(img.Data[o], img.Data[o + 1], img.Data[o + 2], img.Data[o + 3]);
				}
			format = img.SourceComp == StbImageSharp.ColorComponents.RedGreenBlueAlpha ? TextureFormat.RGBA32 : TextureFormat.RGB24;
			return true;
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
		public void Release() { }
	}

	/// <summary>Nothing is drawn, so a blit copies nothing.</summary>
	public static class Graphics { public static void Blit(Texture source, RenderTexture dest) { } }

	/// <summary>The camera: its frames are the picture the host names in WebCamTexture.frame (blank when none).</summary>
	public class WebCamTexture : Texture
	{
		public static Texture2D frame;
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		Texture2D Current { get { return frame ?? new Texture2D(64, 64); } }
		public new int width { get { return Current.width; } }
		public new int height { get { return Current.height; } }
		public Color32[] GetPixels32() { return Current.GetPixels32(); }
	}

	public class Material : Object
	{
		Dictionary<string, object> props = new Dictionary<string, object>();
		public Material() { }
		public Material(Material source) { props = new Dictionary<string, object>(source.props); }
		internal override Object Copy() { return new Material(this) { name = name }; }
		/// <summary>
		/// Always one pass, and SetPass always succeeds, whatever the material holds. In Unity both
		/// depend on the material's shader.
		/// </summary>
		public int passCount { get { return 1; } }
		public bool SetPass(int pass) { return true; }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public void SetTexture(string name, Texture t) { props[name] = t; }
		public Texture GetTexture(string name) { return props.TryGetValue(name, out object v) ? v as Texture : null; }
		public void SetFloat(string name, float v) { props[name] = v; }
		public float GetFloat(string name) { return props.TryGetValue(name, out object v) && v is float f ? f : 0; }
		/// <summary>
		/// True only once a value has been set under the name. Unity answers from the properties
		/// the shader declares, so an unset shader property still counts there.
		/// </summary>
		public bool HasProperty(string name) { return props.ContainsKey(name); }
		public void SetVector(string name, Vector4 v) { props[name] = v; }
		public Vector4 GetVector(string name) { return props.TryGetValue(name, out object v) && v is Vector4 f ? f : default(Vector4); }
		public void SetColor(string name, Color c) { props[name] = c; }
		public Color GetColor(string name) { return props.TryGetValue(name, out object v) && v is Color c ? c : Color.white; }
	}

	public class Renderer : Component
	{
		public Material[] materials = new Material[0];
		/// <summary>
		/// The getter hands back materials[0] itself and creates a fresh Material only when the
		/// array is empty. Unity's Renderer.material gives the renderer its own copy of the shared
		/// material.
		/// </summary>
		public Material material
		{
			get { if (materials.Length == 0) materials = new[] { new Material() }; return materials[0]; }
			set { if (materials.Length == 0) materials = new Material[1]; materials[0] = value; }
		}
	}

	public class Collider : Component { }
	public class Rigidbody : Component { public bool freezeRotation; }
	public struct RaycastHit { public Collider collider; }
	public static class Physics
	{
		// No colliders exist in the stand-in, so a ray hits nothing.
		public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) { hit = default(RaycastHit); return false; }
	}

	public class GUIElement : Behaviour
	{
		public virtual bool HitTest(Vector3 screenPosition) { return false; }
	}

	public class GUITexture : GUIElement
	{
		public Texture texture;
		public Rect pixelInset;
		public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);

		/// <summary>The element's screen rect: its position times the screen plus pixelInset; a local scale adds
		/// that fraction of the screen, centred on the position.</summary>
		public Rect ScreenRect
		{
			get
			{
				Vector3 p = transform.position, s = transform.localScale;
				return new Rect(p.x * Screen.width - s.x * Screen.width * 0.5f + pixelInset.x, p.y * Screen.height - s.y * Screen.height * 0.5f + pixelInset.y,
					s.x * Screen.width + pixelInset.width, s.y * Screen.height + pixelInset.height);
			}
		}
		public override bool HitTest(Vector3 s) { return enabled && gameObject.activeInHierarchy && ScreenRect.Contains(s); }
	}

	public class GUIText : GUIElement
	{
		public string text;
		public TextAnchor anchor;
		public Material material;
		// No glyph layout in the stand-in, so text is never hit.
		public override bool HitTest(Vector3 s) { return false; }
	}

	public class TextMesh : Component
	{
		public string text;
		public Color color = Color.white;
	}

	public class Font : Object { }
	public class AudioClip : Object { }
	/// <summary>
	/// Only logs "sound: " and the clip's name; Unity plays the clip.
	/// </summary>
	public class AudioSource : Behaviour { public void PlayOneShot(AudioClip clip) { Debug.Log("sound: " + clip.name); } }

	public class GUIStyle { public TextAnchor alignment; public Font font; }
	public class GUISkin : Object
	{
		public Font font;
		public GUIStyle button = new GUIStyle();
	}

	public class GUIContent
	{
		public string text = "", tooltip = "";
		public Texture image;
		public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
		public GUIContent(Texture image, string tooltip) { this.image = image; this.tooltip = tooltip; }
		public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
	}

	/// <summary>Immediate-mode GUI: a button is pressed when a tap ends inside its rect (GUI y from the top).</summary>
	public static class GUI
	{
		static GUISkin skinValue;
		public static string tooltip = "";
		/// <summary>The buttons and boxes drawn in the last OnGUI pass, for the host's dump.</summary>
		public static readonly List<string> drawn = new List<string>();
		public static GUISkin skin { get { return skinValue ?? (skinValue = new GUISkin()); } set { skinValue = value; } }

		public static bool Button(Rect r, GUIContent content) { return Button(r, content, "button"); }
		public static bool Button(Rect r, GUIContent content, string style)
		{
			drawn.Add("button " + style + " " + r + " " + content.text);
			Vector2 m = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
			if (r.Contains(m)) tooltip = content.tooltip;
			return Input.GetMouseButtonUp(0) && r.Contains(m);
		}
		public static void Box(Rect r, string text) { drawn.Add("box " + r + " " + text); }
		public static void DrawTextureWithTexCoords(Rect r, Texture t, Rect uv) { drawn.Add("texture " + r); }
	}

	public class GUIUtility
	{
		public static string clipboard = ""; // set by the host: the system clipboard
		static string systemCopyBuffer { get { return clipboard; } set { clipboard = value; } }
	}

	public static class GL
	{
		public const int QUADS = 7;
		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void LoadOrtho() { }
		public static void Begin(int mode) { }
		public static void End() { }
		public static void TexCoord2(float x, float y) { }
		public static void Vertex3(float x, float y, float z) { }
	}

	public static class RenderSettings { public static Color ambientLight = Color.black; }
	/// <summary>
	/// Returns an operation that is already done with progress 1, where Unity unloads assets over
	/// later frames.
	/// </summary>
	public static class Resources { public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true, progress = 1 }; } }
}
