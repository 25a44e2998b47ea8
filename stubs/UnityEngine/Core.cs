// Stand-in for Unity's object model and player loop (UnityEngine): Object with the fake null after Destroy,
// GameObject, Component, Transform, MonoBehaviour messages and coroutines. Nothing is drawn; the host
// (example/) builds the scenes in code and steps frames with Engine.Frame(dt).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		public virtual string name { get; set; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object o) { return o is Object ob ? this == ob : (o == null && IsNull(this)); }
		public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

		/// <summary>
		/// Destruction happens at once here, including removal from the parent's children, and no
		/// OnDestroy is sent; Unity delays it to the end of the frame and calls OnDestroy. A
		/// Transform is only flagged here, whereas Unity refuses to destroy one.
		/// </summary>
		public static void Destroy(Object obj)
		{
			if (IsNull(obj)) return;
			if (obj is GameObject go) go.DestroyTree();
			else if (obj is Component c && !(c is Transform)) { c.gameObject.components.Remove(c); c.destroyed = true; }
			else obj.destroyed = true;
		}

		/// <summary>
		/// A shallow copy: a cloned component shares lists and arrays of non-Object elements with
		/// the original, whereas Unity's Instantiate gives the copy its own copies of serialized
		/// ones.
		/// </summary>
		internal virtual Object Copy() { return (Object)MemberwiseClone(); }

		public static Object Instantiate(Object original)
		{
			if (original is GameObject go) return go.CloneTree();
			if (original is Component c) return c.gameObject.CloneTree().GetComponent(c.GetType());
			return original.Copy();
		}
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object o = Instantiate(original);
			Transform t = o is GameObject g ? g.transform : ((Component)o).transform;
			t.position = position;
			t.rotation = rotation;
			return o;
		}
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		/// <summary>
		/// Gives only the name; Unity adds the type in brackets, e.g. Cube
		/// (UnityEngine.GameObject).
		/// </summary>
		public override string ToString() { return name; }
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfValue = true;
		internal bool isPrefab;
		public string tag = "Untagged";
		public int layer;
		public Transform transform { get; private set; }
		public GameObject gameObject { get { return this; } }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			transform = new Transform();
			transform.gameObject = this;
			this.components.Add(transform);
			Engine.objects.Add(this);
			foreach (Type t in components) AddComponent(t);
		}

		public bool activeSelf { get { return activeSelfValue; } }
		public bool activeInHierarchy { get { return activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		/// <summary>
		/// Awake is sent to the whole tree each time it goes from inactive to active, and no
		/// OnEnable or OnDisable is sent; Unity calls Awake once per object.
		/// </summary>
		public void SetActive(bool value)
		{
			bool was = activeInHierarchy;
			activeSelfValue = value;
			if (!was && activeInHierarchy) Engine.SendTree(this, "Awake", false);
		}

		/// <summary>
		/// Only Awake is called, not OnEnable, and RequireComponent is ignored, so required
		/// components are not added as Unity adds them.
		/// </summary>
		public Component AddComponent(Type t)
		{
			Component c = (Component)Activator.CreateInstance(t);
			c.gameObject = this;
			components.Add(c);
			if (activeInHierarchy) Engine.Call(c, "Awake", null, false);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component GetComponent(Type t)
		{
			foreach (Component c in components) if (t.IsInstanceOfType(c) && !c.destroyed) return c;
			return null;
		}
		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

		public void BroadcastMessage(string method, object value = null) { Engine.SendTree(this, method, true, value); }

		internal void DestroyTree()
		{
			destroyed = true;
			foreach (Component c in components) c.destroyed = true;
			foreach (Transform ch in transform.children.ToArray()) ch.gameObject.DestroyTree();
			if (transform.parent != null) transform.parent.children.Remove(transform);
			Engine.objects.Remove(this);
		}

		internal GameObject CloneTree()
		{
			var map = new Dictionary<Object, Object>();
			GameObject copy = CloneNode(map, null);
			copy.name = name + "(Clone)";
			foreach (Object o in map.Values) if (o is Component c) Remap(c, map);
			foreach (Object o in map.Values)
				if (o is GameObject g && g.activeInHierarchy) foreach (Component c in g.components.ToArray()) Engine.Call(c, "Awake", null, false);
			return copy;
		}

		GameObject CloneNode(Dictionary<Object, Object> map, Transform parent)
		{
			GameObject g = new GameObject(name);
			g.tag = tag; g.layer = layer; g.activeSelfValue = activeSelfValue;
			map[this] = g;
			map[transform] = g.transform;
			g.transform.localPosition = transform.localPosition;
			g.transform.localRotation = transform.localRotation;
			g.transform.localScale = transform.localScale;
			if (parent != null) { g.transform.parentValue = parent; parent.children.Add(g.transform); }
			foreach (Component c in components)
			{
				if (c is Transform) continue;
				Component cc = (Component)c.Copy();
				cc.gameObject = g;
				g.components.Add(cc);
				map[c] = cc;
			}
			foreach (Transform ch in transform.children) ch.gameObject.CloneNode(map, g.transform);
			return g;
		}

		static void Remap(Component c, Dictionary<Object, Object> map)
		{
			for (Type t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object v = f.GetValue(c);
					if (v is Object o && map.TryGetValue(o, out Object n)) f.SetValue(c, n);
					else if (v is Array a && typeof(Object).IsAssignableFrom(a.GetType().GetElementType()))
					{
						Array na = (Array)a.Clone();
						for (int i = 0; i < na.Length; i++)
							if (na.GetValue(i) is Object e && map.TryGetValue(e, out Object ne)) na.SetValue(ne, i);
						f.SetValue(c, na);
					}
				}
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public string tag { get { return gameObject.tag; } }
		public Component GetComponent(Type t) { return gameObject.GetComponent(t); }
		public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
		public void BroadcastMessage(string method, object value = null) { gameObject.BroadcastMessage(method, value); }
	}

	public class Behaviour : Component
	{
		/// <summary>
		/// A plain field: switching it sends no OnEnable or OnDisable, unlike Unity.
		/// </summary>
		public bool enabled = true;
	}

	public class Transform : Component
	{
		Vector3 lp;
		Quaternion lr = Quaternion.identity;
		Vector3 ls = Vector3.one;
		internal Transform parentValue;
		internal readonly List<Transform> children = new List<Transform>();

		internal override Object Copy() { throw new InvalidOperationException("a Transform is copied with its GameObject"); }

		public Vector3 localPosition { get { return lp; } set { lp = value; } }
		public Quaternion localRotation { get { return lr; } set { lr = value; } }
		public Vector3 localScale { get { return ls; } set { ls = value; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int i) { return children[i]; }

		public Transform parent
		{
			get { return parentValue; }
			set
			{
				Vector3 p = position; Quaternion r = rotation;
				if (parentValue != null) parentValue.children.Remove(this);
				parentValue = value;
				if (value != null) value.children.Add(this);
				position = p; rotation = r;
			}
		}

		public Vector3 position
		{
			get { return parentValue == null ? lp : parentValue.TransformPoint(lp); }
			set { lp = parentValue == null ? value : parentValue.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return parentValue == null ? lr : parentValue.rotation * lr; }
			set { lr = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale { get { return parentValue == null ? ls : Vector3.Scale(parentValue.lossyScale, ls); } }

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 q = Quaternion.Inverse(rotation) * (p - position), s = lossyScale;
			return new Vector3(q.x / s.x, q.y / s.y, q.z / s.z);
		}
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public void LookAt(Vector3 target) { rotation = Quaternion.LookRotation(target - position); }
		public void LookAt(Transform target) { LookAt(target.position); }
	}

	public class Coroutine
	{
		internal IEnumerator routine;
		internal MonoBehaviour owner;
		internal object waitFor;
		internal float resumeAt;
		internal bool done;
	}

	public class YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }
	/// <summary>
	/// Treated like yield null and resumed in the next frame's coroutine pass, whereas Unity
	/// resumes it at the end of the same frame.
	/// </summary>
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
		internal string scene;
	}

	public class AddComponentMenu : Attribute { public AddComponentMenu(string menu) { } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute { public RequireComponent(Type t) { } }

	public class MonoBehaviour : Behaviour
	{
		internal bool started;

		/// <summary>
		/// Starts even on an inactive object, and its coroutines go on while the object is
		/// deactivated, stopping only when the owner is destroyed; Unity refuses to start one on an
		/// inactive object and stops them on deactivation.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var co = new Coroutine { routine = routine, owner = this };
			Engine.Step(co);
			if (!co.done) Engine.coroutines.Add(co);
			return co;
		}
		public Coroutine StartCoroutine_Auto(IEnumerator routine) { return StartCoroutine(routine); }
		public static void print(object message) { Debug.Log(message); }
	}

	/// <summary>The player loop and scene list the host drives; not part of Unity's API.</summary>
	public static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly Dictionary<(Type, string), MethodInfo[]> methods = new Dictionary<(Type, string), MethodInfo[]>();
		internal static AsyncOperation pendingLoad;

		public static void RegisterScene(string name, Action build) { scenes[name] = build; }

		/// <summary>Takes an object tree out of the scene, as a prefab asset: it does not run, its copies do.</summary>
		public static GameObject MakePrefab(GameObject go)
		{
			go.isPrefab = true;
			objects.Remove(go);
			foreach (Transform ch in go.transform.children) MakePrefab(ch.gameObject);
			return go;
		}

		public static void Reset()
		{
			foreach (GameObject g in objects.ToArray()) g.destroyed = true;
			objects.Clear(); coroutines.Clear(); scenes.Clear(); pendingLoad = null;
			Time.Reset(); Input.Reset(); Application.Reset(); Screen.Reset(); Camera.current = null;
			lock (Debug.log) Debug.log.Clear();
			RenderSettings.ambientLight = Color.black; GUI.skin = null; GUIUtility.clipboard = "";
			WebCamTexture.frame = null; AndroidJavaObject.launchData = null;
			GvrViewer.Instance = null;
		}

		internal static List<GameObject> Live() { return objects.FindAll(g => !g.destroyed); }
		/// <summary>The scene's live objects, in creation order.</summary>
		public static List<GameObject> Objects() { return Live(); }

		static List<MonoBehaviour> Running()
		{
			var list = new List<MonoBehaviour>();
			foreach (GameObject g in Live())
				if (g.activeInHierarchy)
					foreach (Component c in g.components.ToArray())
						if (c is MonoBehaviour m && m.enabled && !m.destroyed) list.Add(m);
			return list;
		}

		public static void Frame(float dt)
		{
			Time.Advance(dt);
			foreach (MonoBehaviour m in Running()) if (!m.started && !m.destroyed && m.enabled && m.gameObject.activeInHierarchy) { m.started = true; Call(m, "Start", null, false); }
			foreach (MonoBehaviour m in Running()) if (m.started) Call(m, "Update", null, false);
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done || co.owner.destroyed) { co.done = true; continue; }
				if (Ready(co)) Step(co);
			}
			coroutines.RemoveAll(c => c.done);
			foreach (MonoBehaviour m in Running()) if (m.started) Call(m, "LateUpdate", null, false);
			GUI.drawn.Clear();
			foreach (MonoBehaviour m in Running()) if (m.started) Call(m, "OnGUI", null, false);
			if (pendingLoad != null) LoadStep();
			Input.EndFrame();
		}

		internal static void LoadStep()
		{
			AsyncOperation op = pendingLoad;
			if (op.progress < 0.9f) { op.progress = Mathf.Min(0.9f, op.progress + 0.3f); return; }
			pendingLoad = null;
			LoadScene(op.scene);
			op.progress = 1; op.isDone = true;
		}

		internal static void LoadScene(string scene)
		{
			foreach (GameObject g in Live()) if (g.transform.parent == null && !g.destroyed) g.DestroyTree();
			scenes[scene]();
		}

		static bool Ready(Coroutine co)
		{
			object w = co.waitFor;
			if (w is WaitForSeconds) return Time.time >= co.resumeAt;
			if (w is WWW www) return www.isDone;
			if (w is AsyncOperation op) return op.isDone;
			if (w is Coroutine c) return c.done;
			return true;
		}

		internal static void Step(Coroutine co)
		{
			bool more;
			try { more = co.routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); more = false; }
			if (more)
			{
				co.waitFor = co.routine.Current;
				if (co.waitFor is WaitForSeconds s) co.resumeAt = Time.time + s.seconds;
			}
			else co.done = true;
		}

		internal static void SendTree(GameObject g, string method, bool withArg, object value = null)
		{
			foreach (Component c in g.components.ToArray()) Call(c, method, value, withArg);
			foreach (Transform ch in g.transform.children.ToArray()) SendTree(ch.gameObject, method, withArg, value);
		}

		/// <summary>Calls a message method by reflection; one taking no parameter is called too when given an argument.</summary>
		internal static void Call(Component c, string method, object value, bool withArg)
		{
			if (!(c is MonoBehaviour) || c.destroyed) return;
			MethodInfo[] found;
			var key = (c.GetType(), method);
			if (!methods.TryGetValue(key, out found))
			{
				var list = new List<MethodInfo>();
				for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (mi.Name == method && mi.GetParameters().Length <= 1 && !list.Exists(x => x.GetBaseDefinition() == mi.GetBaseDefinition())) list.Add(mi);
				methods[key] = found = list.ToArray();
			}
			if (found.Length == 0) return;
			MethodInfo m = Array.Find(found, x => x.GetParameters().Length == 1) ?? found[0];
			if (!withArg) m = Array.Find(found, x => x.GetParameters().Length == 0);
			if (m == null) return;
			object[] args = m.GetParameters().Length == 1 ? new object[] { value } : null;
			object r;
			try { r = m.Invoke(c, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return; }
			if (r is IEnumerator e2 && c is MonoBehaviour mb) mb.StartCoroutine(e2);
		}
	}
}
