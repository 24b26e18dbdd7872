// Stand-in for Unity's core: Object, GameObject, Component, Transform, MonoBehaviour with its lifecycle and coroutines,
// Time, Input, Application, Screen, PlayerPrefs, Resources, Debug, JsonUtility and the attributes the game uses.
// Engine is the stand-in's own loop that a host or a test drives frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		string _name = "";
		static int nextId;
		readonly int id = ++nextId;
		public virtual string name { get => _name; set => _name = value; }
		public int GetInstanceID() => id;
		public override string ToString() => name;
		public override bool Equals(object o) => o is Object other ? this == other : o == null && destroyed;
		public override int GetHashCode() => id;
		public static bool operator ==(Object a, Object b)
		{
			bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
		internal Object Shallow() => (Object)MemberwiseClone();

		public static void Destroy(Object o, float t = 0f) => Engine.Destroy(o, t);
		public static void DestroyImmediate(Object o) => Engine.DestroyNow(o);
		public static void DestroyObject(Object o) => Engine.Destroy(o, 0f);
		public static void DontDestroyOnLoad(Object o) => Engine.RootOf(o).keep = true;
		public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, null, null);
		public static Object Instantiate(Object original) => Engine.Clone(original, null, null, null);
		public static Object Instantiate(Object original, Transform parent) => Engine.Clone(original, null, null, parent);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Engine.Clone(original, position, rotation, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Engine.Clone(original, position, rotation, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Engine.Clone(original, position, rotation, parent);
		public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object => Engine.Components(false).OfType<T>().ToArray();
	}

	public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool active = true, asset, keep;
		public Transform transform { get; internal set; }
		public string tag = "Untagged";
		public int layer;
		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false, typeof(Transform)) { }
		public GameObject(string name, params Type[] types) : this(name, false, types) { }
		internal GameObject(string name, bool asAsset, params Type[] types)
		{
			this.name = name;
			asset = asAsset;
			Type t = types.FirstOrDefault(x => typeof(Transform).IsAssignableFrom(x)) ?? typeof(Transform);
			transform = (Transform)Activator.CreateInstance(t);
			transform.go = this;
			components.Add(transform);
			if (!asset) Engine.objects.Add(this);
			foreach (Type x in types.Where(x => !typeof(Transform).IsAssignableFrom(x))) AddComponent(x);
		}
		public GameObject gameObject => this;
		public bool activeSelf => active;
		public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		public bool CompareTag(string t) => tag == t;
		/// <summary>
		/// Every object reports the active scene, even one kept by DontDestroyOnLoad; Unity gives
		/// the scene the object actually lies in.
		/// </summary>
		public SceneManagement.Scene scene => SceneManagement.SceneManager.GetActiveScene();
		public void SetActive(bool value)
		{
			if (active == value) return;
			bool was = activeInHierarchy;
			active = value;
			if (was != activeInHierarchy) Engine.ActiveChanged(this, !was);
		}
		public Component AddComponent(Type t)
		{
			Component c = (Component)Activator.CreateInstance(t);
			c.go = this;
			Engine.Serialized(c);
			components.Add(c);
			if (!asset && activeInHierarchy && c is MonoBehaviour m) Engine.Wake(m);
			return c;
		}
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component GetComponent(Type t) => components.FirstOrDefault(c => t.IsInstanceOfType(c) && !c.destroyed);
		public Component GetComponent(string type) => components.FirstOrDefault(c => c.GetType().Name == type && !c.destroyed);
		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
		public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			void walk(Transform t)
			{
				if (!includeInactive && !t.gameObject.activeInHierarchy && !t.gameObject.asset) return;
				list.AddRange(t.gameObject.GetComponents<T>());
				foreach (Transform c in t.children) walk(c);
			}
			walk(transform);
			return list.ToArray();
		}
		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				T c = t.gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default;
		}
		public static GameObject Find(string path) => Engine.FindAll(path, false).FirstOrDefault();
		/// <summary>
		/// A tag that was never defined gives an empty array here, unlike Unity, which throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.objects.Where(g => !g.destroyed && g.activeInHierarchy && g.tag == tag).ToArray();
		/// <summary>
		/// Only a MeshRenderer is added, or a plain Component when that type is absent; Unity's
		/// primitive also gets a MeshFilter and a collider.
		/// </summary>
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject g = new GameObject(type.ToString());
			g.AddComponent(Type.GetType("UnityEngine.MeshRenderer") ?? typeof(Component));
			return g;
		}
	}

	public class Component : Object
	{
		internal GameObject go;
		public GameObject gameObject => go;
		public Transform transform => go?.transform;
		public override string name { get => go.name; set => go.name = value; }
		public string tag { get => go.tag; set => go.tag = value; }
		public bool CompareTag(string t) => go.tag == t;
		public Component GetComponent(Type t) => go.GetComponent(t);
		public T GetComponent<T>() => go.GetComponent<T>();
		public T[] GetComponents<T>() => go.GetComponents<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform _parent;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition = Vector3.zero;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = new Vector3(1f, 1f, 1f);
		public Transform parent { get => _parent; set => SetParent(value); }
		public Transform root => _parent == null ? this : _parent.root;
		public int childCount => children.Count;
		public Transform GetChild(int i) => children[i];
		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
		public int GetSiblingIndex() => _parent == null ? 0 : _parent.children.IndexOf(this);
		public void SetSiblingIndex(int i)
		{
			if (_parent == null) return;
			_parent.children.Remove(this);
			_parent.children.Insert(Math.Max(0, Math.Min(i, _parent.children.Count)), this);
		}
		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			Vector3 pos = position; Quaternion rot = rotation;
			bool was = gameObject.activeInHierarchy;
			_parent?.children.Remove(this);
			_parent = p;
			p?.children.Add(this);
			if (worldPositionStays) { position = pos; rotation = rot; }
			if (was != gameObject.activeInHierarchy) Engine.ActiveChanged(gameObject, !was);
		}
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				t = t.children.FirstOrDefault(c => c.name == part && !c.destroyed);
				if (t == null) return null;
			}
			return t;
		}
		Vector3 lossy => _parent == null ? localScale : Vector3.Scale(_parent.lossy, localScale);
		public Vector3 position
		{
			get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
			set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
		}
		public Quaternion rotation
		{
			get => _parent == null ? localRotation : _parent.rotation * localRotation;
			set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 right => rotation * Vector3.right;
		public Vector3 up => rotation * Vector3.up;
		public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
		public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossy, p);
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 s = lossy, d = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(s.x == 0 ? 0 : d.x / s.x, s.y == 0 ? 0 : d.y / s.y, s.z == 0 ? 0 : d.z / s.z);
		}
		public void LookAt(Vector3 p) { if (p != position) rotation = Quaternion.LookRotation(p - position); }
	}

	public class Behaviour : Component
	{
		bool _enabled = true;
		public bool enabled
		{
			get => _enabled;
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				if (this is MonoBehaviour m && go != null && go.activeInHierarchy && !go.asset && m.awoken) Engine.Call(m, value ? "OnEnable" : "OnDisable");
			}
		}
		public bool isActiveAndEnabled => _enabled && go.activeInHierarchy;
	}

	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float s) { seconds = s; } }
	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal string method;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal float until;
		internal int since;
		internal bool done;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;
		internal List<Coroutine> routines = new List<Coroutine>();
		internal List<(string name, float at, float repeat)> invokes = new List<(string, float, float)>();
		public Coroutine StartCoroutine(IEnumerator e) => Engine.Run(this, e, null);
		public Coroutine StartCoroutine(string method, object value = null)
		{
			MethodInfo m = Engine.Method(GetType(), method);
			return Engine.Run(this, (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }), method);
		}
		public void StopCoroutine(string method) { foreach (Coroutine c in routines.Where(c => c.method == method)) c.done = true; }
		public void StopCoroutine(Coroutine c) { if (c != null) c.done = true; }
		public void StopCoroutine(IEnumerator e) { foreach (Coroutine c in routines.Where(c => c.stack.Contains(e))) c.done = true; }
		public void StopAllCoroutines() { foreach (Coroutine c in routines) c.done = true; }
		public void Invoke(string method, float time) => invokes.Add((method, Time.time + time, -1f));
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = true)] public class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.All, AllowMultiple = true)] public class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.All, AllowMultiple = true)] public class ExecuteInEditMode : Attribute { }

	public static class Time
	{
		public static float timeScale = 1f;
		/// <summary>
		/// Unity's default fixed step is 0.02 s, or 50 steps a second; this stub starts at 1/60.
		/// </summary>
		public static float fixedDeltaTime = 1f / 60f;
		/// <summary>
		/// Each frame counts as exactly 1/60 s, so deltaTime is timeScale/60 (0.5/60 at half
		/// speed); Unity measures the real time a frame took.
		/// </summary>
		public static float unscaledDeltaTime => 1f / 60f;
		public static float deltaTime => timeScale / 60f;
		public static float time { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public enum KeyCode
	{
		None, Backspace, Tab, Return, Escape, Space, Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow, DownArrow, RightArrow, LeftArrow, LeftShift, RightShift, LeftControl, RightControl, F1, F2, F3, Mouse0, Mouse1
	}

	public static class Input
	{
		internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), held = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		public static Vector3 mousePosition;
		public static bool GetMouseButtonDown(int b) => down.Contains(KeyCode.Mouse0 + b);
		public static bool GetMouseButton(int b) => held.Contains(KeyCode.Mouse0 + b);
		public static bool GetMouseButtonUp(int b) => up.Contains(KeyCode.Mouse0 + b);
		/// <summary>
		/// Every axis reads 0 and any name is accepted; Unity reads the input devices and throws
		/// for an axis it doesn't define.
		/// </summary>
		public static float GetAxis(string axis) => 0f;
		public static bool GetKeyDown(KeyCode k) => down.Contains(k);
		public static bool GetKey(KeyCode k) => held.Contains(k);
		public static bool GetKeyUp(KeyCode k) => up.Contains(k);
	}


	public enum SystemLanguage { English, Russian, Chinese, ChineseSimplified, Unknown }

	public static class Application
	{
		public static readonly List<string> openedUrls = new List<string>();
		public static bool quitRequested;
		public static bool isPlaying = true;
		public static int targetFrameRate = -1;
		public static SystemLanguage systemLanguage = SystemLanguage.English;
		public static string dataPath => Engine.DataPath;
		public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
		/// <summary>
		/// Taken from the UNITY_PERSISTENT_DATA_PATH variable, or else a TrainGame folder in the
		/// temp directory, and created on each read; Unity uses its own per-company and per-product
		/// folder.
		/// </summary>
		public static string persistentDataPath
		{
			get
			{
				string p = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(p)) p = Path.Combine(Path.GetTempPath(), "TrainGame");
				Directory.CreateDirectory(p);
				return p;
			}
		}
		/// <summary>
		/// Quit and OpenURL only record the request for a test to check; Unity closes the player or
		/// opens the link.
		/// </summary>
		public static void Quit() => quitRequested = true;
		public static void OpenURL(string url) => openedUrls.Add(url);
	}

	public static class SleepTimeout { public const int NeverSleep = -1, SystemSetting = -2; }
	public struct RefreshRate { public double value; }
	public struct Resolution { public int width, height; public RefreshRate refreshRateRatio; public int refreshRate => (int)refreshRateRatio.value; }
	public static class Screen
	{
		/// <summary>
		/// Fixed at 1920 by 1080 and 60 Hz unless a test sets them; Unity reports the real screen.
		/// </summary>
		public static int width = 1920, height = 1080;
		public static int sleepTimeout = SleepTimeout.SystemSetting;
		public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRateRatio = new RefreshRate { value = 60 } };
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, object> prefs;
		static string file => Path.Combine(Application.persistentDataPath, "playerprefs.json");
		internal static Dictionary<string, object> All
		{
			get
			{
				if (prefs == null)
					prefs = File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(file)) : new Dictionary<string, object>();
				return prefs;
			}
		}
		internal static void Forget() => prefs = null;
		/// <summary>
		/// Every Set writes the whole table to playerprefs.json at once, while Unity keeps changes
		/// in memory until Save or quit; JSON gives whole numbers back as long and fractions as
		/// double, which GetInt and GetFloat accept.
		/// </summary>
		static void Set(string key, object value) { All[key] = value; Save(); }
		public static void SetInt(string key, int value) => Set(key, value);
		public static void SetFloat(string key, float value) => Set(key, value);
		public static void SetString(string key, string value) => Set(key, value);
		public static int GetInt(string key, int def = 0) => All.TryGetValue(key, out object v) && (v is long || v is int) ? Convert.ToInt32(v) : def;
		public static float GetFloat(string key, float def = 0f) => All.TryGetValue(key, out object v) && (v is double || v is float) ? Convert.ToSingle(v) : def;
		public static string GetString(string key, string def = "") => All.TryGetValue(key, out object v) && v is string s ? s : def;
		public static bool HasKey(string key) => All.ContainsKey(key);
		public static void Save() => File.WriteAllText(file, JsonConvert.SerializeObject(All, Formatting.Indented));
	}

	public class TextAsset : Object
	{
		public string text { get; internal set; } = "";
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static string Root => Path.Combine(Engine.DataPath, "Resources");
		internal static string FindFile(string path)
		{
			path = path.TrimEnd('/');  // Unity's paths take '/' only
			string dir = Path.Combine(Root, Path.GetDirectoryName(path) ?? "");
			if (!Directory.Exists(dir)) return null;
			string name = Path.GetFileName(path);
			return Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == name).OrderBy(f => f).FirstOrDefault();
		}
		static Object LoadFile(string file, Type type)
		{
			string ext = Path.GetExtension(file).ToLowerInvariant(), key = file + "|" + type?.Name;
			if (cache.TryGetValue(key, out Object o) && o) return o;
			if (ext == ".prefab")
			{
				if (type != null && !type.IsAssignableFrom(typeof(GameObject)) && !typeof(Component).IsAssignableFrom(type)) return null;
				GameObject g = SceneFile.Build(File.ReadAllLines(file), true);
				o = type != null && typeof(Component).IsAssignableFrom(type) ? g.GetComponent(type) : g;
			}
			else if (ext == ".txt" || ext == ".json" || ext == ".bytes" || ext == ".csv")
			{
				if (type != null && !type.IsAssignableFrom(typeof(TextAsset))) return null;
				o = new TextAsset { text = File.ReadAllText(file) };
			}
			else
			{
				// Other files give a new, empty object of the asked type, or of Material,
				// AudioClip or Texture2D by extension, carrying only the file's name; Unity loads
				// the asset's real data.
				Type t = type == null || type == typeof(Object) ? Type.GetType(ext == ".mat" ? "UnityEngine.Material" : ext == ".wav" || ext == ".ogg" || ext == ".mp3" ? "UnityEngine.AudioClip" : "UnityEngine.Texture2D") : type;
				if (t.IsAbstract || typeof(Component).IsAssignableFrom(t) || t == typeof(GameObject) || t == typeof(TextAsset)) return null;
				o = (Object)Activator.CreateInstance(t);
			}
			o.name = Path.GetFileNameWithoutExtension(file);
			cache[key] = o;
			return o;
		}
		public static Object Load(string path) => Load(path, null);
		public static Object Load(string path, Type type)
		{
			string f = FindFile(path);
			return f == null ? null : LoadFile(f, type);
		}
		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
		public static T[] LoadAll<T>(string path) where T : Object
		{
			string dir = Path.Combine(Root, path.TrimEnd('/'));
			if (!Directory.Exists(dir)) return new T[0];
			return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f).Select(f => LoadFile(f, typeof(T)) as T).Where(o => o != null).ToArray();
		}
		public static T[] FindObjectsOfTypeAll<T>() where T : Object => Engine.Components(true).OfType<T>().ToArray();
		internal static void Clear() => cache.Clear();
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }
	public class Logger { public bool logEnabled = true; }
	public static class Debug
	{
		public static readonly Logger unityLogger = new Logger();
		public static readonly List<string> messages = new List<string>();
		public static void Log(object m) { if (unityLogger.logEnabled) messages.Add(m?.ToString()); }
		/// <summary>
		/// Warnings and errors go into the same list as plain messages, with no log type kept;
		/// Unity marks each with its LogType.
		/// </summary>
		public static void LogWarning(object m) => Log(m);
		public static void LogError(object m) => Log(m);
	}

	public static class JsonUtility
	{
		/// <summary>
		/// Newtonsoft.Json also reads and writes public properties and dictionaries, which Unity's
		/// JsonUtility skips, so results can differ from Unity's.
		/// </summary>
		public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
		public static string ToJson(object o) => JsonConvert.SerializeObject(o);
	}
}
