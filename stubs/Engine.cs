// Stand-in for Unity's player loop and scene loading: builds scenes and prefabs from the plain lists in src/Assets
// (see README), calls Awake/OnEnable/Start/FixedUpdate/Update/LateUpdate/OnGUI/OnDisable/OnDestroy in Unity's order,
// runs coroutines and Invoke, and destroys objects at the end of the frame. One frame is 1/60 s.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<(Object obj, float at)> doomed = new List<(Object, float)>();
		static string pendingScene, dataPath;
		internal static string activeScene = "";
		internal static float levelStart;
		public static readonly List<string> errors = new List<string>();

		public static string DataPath
		{
			get
			{
				if (dataPath != null) return dataPath;
				string env = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
				if (!string.IsNullOrEmpty(env)) return dataPath = env;
				foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
					for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
						if (Directory.Exists(Path.Combine(d.FullName, "src", "Assets", "Scenes"))) return dataPath = Path.Combine(d.FullName, "src", "Assets");
				throw new DirectoryNotFoundException("src/Assets not found; set UNITY_DATA_PATH");
			}
		}

		/// Drops every object and the stand-in's state, as a fresh start of the player.
		public static void Reset()
		{
			foreach (GameObject g in objects.Where(g => g.transform.parent == null).ToList()) DestroyNow(g);
			objects.Clear(); doomed.Clear(); errors.Clear(); pendingScene = null; activeScene = "";
			Screen.width = 1920; Screen.height = 1080;
			Time.timeScale = 1f; Time.time = Time.unscaledTime = 0f; Time.frameCount = 0; levelStart = 0f;
			Input.down.Clear(); Input.held.Clear(); Input.up.Clear();
			Application.openedUrls.Clear(); Application.quitRequested = false; Application.isPlaying = true;
			Debug.unityLogger.logEnabled = true; Debug.messages.Clear();
			PlayerPrefs.Forget(); Resources.Clear();
			AdsSdk.Ads.initialized = AdsSdk.Ads.nonPersonalized = AdsSdk.Ads.bannerShown = false; AdsSdk.Ads.rewardedShown = 0;
		}

		/// The player's command line, as Unity's player reads it: -screen-width <n> and -screen-height <n> set the screen size.
		public static void CommandLine(string[] args)
		{
			for (int i = 0; i + 1 < args.Length; i++)
			{
				if (args[i] == "-screen-width") Screen.width = int.Parse(args[i + 1]);
				if (args[i] == "-screen-height") Screen.height = int.Parse(args[i + 1]);
			}
		}

		public static void LoadScene(string name) { pendingScene = name; LoadPending(); }
		internal static void RequestScene(string name) => pendingScene = name;
		public static string PendingScene => pendingScene;
		public static IEnumerable<string> SceneNames => Directory.GetFiles(Path.Combine(DataPath, "Scenes"), "*.txt").Select(Path.GetFileNameWithoutExtension)
			.OrderBy(n => n == "main_menu" ? 0 : 1).ThenBy(n => n, StringComparer.Ordinal);

		static void LoadPending()
		{
			string name = pendingScene;
			pendingScene = null;
			string file = Directory.GetFiles(Path.Combine(DataPath, "Scenes"), "*.txt").FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
			if (file == null) { errors.Add("LoadScene: no scene " + name); return; }
			foreach (GameObject g in objects.Where(g => g.transform.parent == null && !g.keep && !g.destroyed).ToList()) DestroyNow(g);
			activeScene = Path.GetFileNameWithoutExtension(file);
			levelStart = Time.time;
			SceneFile.Build(File.ReadAllLines(file), false);
		}

		public static void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }

		public static void Frame()
		{
			foreach (var d in doomed.Where(d => d.at <= Time.time).ToList()) { doomed.Remove(d); DestroyNow(d.obj); } // asked between frames (input), gone before the next frame as in Unity
			Time.frameCount++;
			Time.time += Time.deltaTime;
			// Unscaled time grows by a fixed 1/60 s each frame in this stub, whatever real time
			// passes, while Unity measures the real time between frames.
			Time.unscaledTime += 1f / 60f;
			foreach (MonoBehaviour m in Live()) if (!m.started && Runs(m)) { m.started = true; Call(m, "Start"); }
			// This stub calls FixedUpdate exactly once per frame, right after Start; Unity calls
			// it as many times per frame as fixed timesteps have elapsed, which may be none or
			// several.
			foreach (MonoBehaviour m in Live()) if (m.started && Runs(m)) Call(m, "FixedUpdate");
			Routines(c => c.wait is WaitForFixedUpdate);
			foreach (MonoBehaviour m in Live()) if (m.started && Runs(m)) Call(m, "Update");
			Routines(c => c.since < Time.frameCount && !(c.wait is WaitForFixedUpdate) && Ready(c));
			foreach (MonoBehaviour m in Components(false).OfType<MonoBehaviour>().ToList())
				foreach (var inv in m.invokes.Where(i => i.at <= Time.time).ToList())
				{
					m.invokes.Remove(inv);
					if (inv.repeat >= 0) m.invokes.Add((inv.name, inv.at + Math.Max(inv.repeat, 1f / 60f), inv.repeat));
					Call(m, inv.name);
				}
			foreach (MonoBehaviour m in Live()) if (m.started && Runs(m)) Call(m, "LateUpdate");
			foreach (MonoBehaviour m in Live()) if (m.started && Runs(m)) Call(m, "OnGUI");
			foreach (var d in doomed.Where(d => d.at <= Time.time).ToList()) { doomed.Remove(d); DestroyNow(d.obj); }
			if (pendingScene != null) LoadPending();
			// This stub clears held keys along with pressed and released ones after every frame,
			// so a key counts as held for one frame only; in Unity a key stays held until it is
			// let go.
			Input.down.Clear(); Input.up.Clear(); Input.held.Clear();
		}

		static bool Ready(Coroutine c)
		{
			switch (c.wait)
			{
				case WaitForSeconds w: return Time.time >= c.until;
				case Coroutine other: return other.done;
				default: return true;
			}
		}

		// a message goes only to a behaviour still enabled on an active object when its turn comes in the frame
		static bool Runs(MonoBehaviour m) => m.enabled && !m.destroyed && m.gameObject.activeInHierarchy;

		static List<MonoBehaviour> Live() => Components(false).OfType<MonoBehaviour>().Where(m => m.enabled && m.awoken).ToList();

		internal static IEnumerable<Component> Components(bool includeInactive) =>
			objects.ToList().Where(g => !g.destroyed && (includeInactive || g.activeInHierarchy)).SelectMany(g => g.components.ToList()).Where(c => !c.destroyed);

		static void Routines(Func<Coroutine, bool> due)
		{
			foreach (MonoBehaviour m in Components(false).OfType<MonoBehaviour>().ToList())
			{
				m.routines.RemoveAll(c => c.done);
				foreach (Coroutine c in m.routines.ToList()) if (!c.done && due(c)) Step(c);
			}
		}

		internal static Coroutine Run(MonoBehaviour m, IEnumerator e, string method)
		{
			Coroutine c = new Coroutine { owner = m, method = method };
			if (e == null) { c.done = true; return c; }
			c.stack.Push(e);
			m.routines.Add(c);
			Step(c);
			return c;
		}

		static void Step(Coroutine c)
		{
			while (!c.done)
			{
				IEnumerator top = c.stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Error(c.owner, c.method ?? "coroutine", e); c.done = true; return; }
				if (!moved)
				{
					c.stack.Pop();
					if (c.stack.Count == 0) c.done = true;
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
				c.wait = y;
				c.since = Time.frameCount;
				if (y is WaitForSeconds w) c.until = Time.time + w.seconds;
				return;
			}
		}

		internal static MethodInfo Method(Type t, string name)
		{
			for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name);
				if (m != null) return m;
			}
			return null;
		}

		/// Calls a message (Awake, Update, a method by name ...) as Unity does: private too, an IEnumerator result runs as a coroutine, errors are logged.
		public static object Call(MonoBehaviour m, string name, params object[] args)
		{
			MethodInfo mi = Method(m.GetType(), name);
			if (mi == null) return null;
			ParameterInfo[] ps = mi.GetParameters();
			object[] a = ps.Select((p, i) => args != null && i < args.Length ? Convert(args[i], p.ParameterType) : p.HasDefaultValue ? p.DefaultValue : null).ToArray();
			try
			{
				object r = mi.Invoke(m, a);
				if (r is IEnumerator e && name != "GetEnumerator") return Run(m, e, name);
				return r;
			}
			catch (TargetInvocationException e) { Error(m, name, e.InnerException); return null; }
		}

		static object Convert(object v, Type t)
		{
			if (v == null || t.IsInstanceOfType(v)) return v;
			string s = v.ToString();
			if (t.IsEnum) return Enum.Parse(t, s);
			return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
		}

		static void Error(MonoBehaviour m, string method, Exception e)
		{
			string at = e.StackTrace?.Split('\n').FirstOrDefault()?.Trim() ?? "";
			errors.Add($"{m?.GetType().Name}.{method}: {e.GetType().Name}: {e.Message} {at}");
		}

		internal static void Wake(MonoBehaviour m)
		{
			if (!Application.isPlaying && !m.GetType().IsDefined(typeof(ExecuteInEditMode), false)) return;
			if (!m.awoken) { m.awoken = true; Call(m, "Awake"); }
			if (m.enabled && !m.destroyed && m.gameObject.activeInHierarchy) Call(m, "OnEnable");
		}

		internal static void ActiveChanged(GameObject g, bool nowActive)
		{
			if (g.asset) return;
			foreach (MonoBehaviour m in g.components.OfType<MonoBehaviour>().ToList())
			{
				if (nowActive) Wake(m);
				else
				{
					if (m.enabled && m.awoken) Call(m, "OnDisable");
					m.StopAllCoroutines();
				}
			}
			foreach (Transform c in g.transform.children.ToList()) if (c.gameObject.active) ActiveChanged(c.gameObject, nowActive);
		}

		internal static GameObject RootOf(Object o) => (o as GameObject ?? (o as Component)?.gameObject)?.transform.root.gameObject;

		internal static void Destroy(Object o, float t)
		{
			if (o is null) return;
			doomed.Add((o, Time.time + t));
		}

		internal static void DestroyNow(Object o)
		{
			if (o is null || o.destroyed) return;
			if (o is GameObject g)
			{
				foreach (Transform c in g.transform.children.ToList()) DestroyNow(c.gameObject);
				bool was = g.activeInHierarchy && !g.asset;
				foreach (Component c in g.components.ToList())
				{
					if (c is MonoBehaviour m && m.awoken && !g.asset)
					{
						if (was && m.enabled) Call(m, "OnDisable");
						Call(m, "OnDestroy");
						m.StopAllCoroutines();
					}
					c.destroyed = true;
				}
				g.transform._parent?.children.Remove(g.transform);
				g.destroyed = true;
				objects.Remove(g);
			}
			else if (o is Component c && !(c is Transform))
			{
				if (c is MonoBehaviour m && m.awoken)
				{
					if (m.enabled && c.gameObject.activeInHierarchy) Call(m, "OnDisable");
					Call(m, "OnDestroy");
					m.StopAllCoroutines();
				}
				c.destroyed = true;
				c.gameObject.components.Remove(c);
			}
			else o.destroyed = true;
		}

		/// Objects by name or path ("a/b" matches the end of the path, "/a/b" from the root).
		public static IEnumerable<GameObject> FindAll(string path, bool includeInactive)
		{
			string[] parts = path.TrimStart('/').Split('/');
			return objects.ToList().Where(g => !g.destroyed && (includeInactive || g.activeInHierarchy) && Matches(g, parts, path.StartsWith("/")));
		}

		static bool Matches(GameObject g, string[] parts, bool rooted)
		{
			Transform t = g.transform;
			for (int i = parts.Length - 1; i >= 0; i--, t = t.parent)
				if (t == null || t.name != parts[i]) return false;
			return !rooted || t == null;
		}

		public static GameObject Find(string path) => FindAll(path, true).FirstOrDefault();

		public static IDictionary<string, object> Prefs => PlayerPrefs.All;

		public static void Key(KeyCode k) { Input.down.Add(k); Input.held.Add(k); Input.up.Add(k); }

		/// A tap (Mouse0 pressed and let go in one frame) on an object where it is on screen, through the camera that shows it: of the
		/// cameras whose view holds it, the one drawn last (highest depth).
		public static void Tap(GameObject g)
		{
			var view = Object.FindObjectsOfType<Camera>().Where(c => c.enabled).Select(c => (c, s: c.WorldToScreenPoint(g.transform.position)))
				.Where(v => v.s.z > 0f && v.s.z < v.c.farClipPlane && v.s.x >= 0f && v.s.x <= Screen.width && v.s.y >= 0f && v.s.y <= Screen.height)
				.OrderByDescending(v => v.c.depth).FirstOrDefault();
			Input.mousePosition = view.c != null ? view.s : throw new ArgumentException(g.name + " is in no camera's view");
			Key(KeyCode.Mouse0);
		}

		internal static Object Clone(Object original, Vector3? pos, Quaternion? rot, Transform parent)
		{
			GameObject src = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<Object, Object>();
			GameObject copy = CloneTree(src, map);
			copy.name = src.name + "(Clone)";
			if (parent != null) copy.transform.SetParent(parent, pos.HasValue);
			if (pos.HasValue) { copy.transform.position = pos.Value; copy.transform.rotation = rot.Value; }
			foreach (Component c in map.Values.OfType<Component>()) Remap(c, map);
			if (copy.activeInHierarchy) ActiveChanged(copy, true);
			return original is GameObject ? copy : map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject g = new GameObject(src.name, false, src.transform.GetType()) { active = src.active, tag = src.tag, layer = src.layer };
			map[src] = g;
			map[src.transform] = g.transform;
			g.transform.localPosition = src.transform.localPosition;
			g.transform.localRotation = src.transform.localRotation;
			g.transform.localScale = src.transform.localScale;
			foreach (Component c in src.components.Where(c => !(c is Transform) && !c.destroyed))
			{
				Component k = (Component)c.Shallow();
				k.go = g;
				k.destroyed = false;
				if (k is MonoBehaviour m) { m.awoken = m.started = false; m.routines = new List<Coroutine>(); m.invokes = new List<(string, float, float)>(); }
				g.components.Add(k);
				map[c] = k;
			}
			foreach (Transform child in src.transform.children) CloneTree(child.gameObject, map).transform.SetParent(g.transform, false);
			return g;
		}

		/// Like Unity's inspector, a component's serialized fields are never null: strings "", arrays and lists empty,
		/// [Serializable] classes made (one level deep).
		internal static void Serialized(object o, int depth = 0)
		{
			for (Type t = o.GetType(); t != null && !core.Contains(t); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.GetValue(o) != null || f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					Type ft = f.FieldType;
					if (ft == typeof(string)) f.SetValue(o, "");
					else if (ft.IsArray) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), new int[ft.GetArrayRank()]));
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(o, Activator.CreateInstance(ft));
					else if (depth < 2 && ft.IsClass && !typeof(Object).IsAssignableFrom(ft) && ft.IsDefined(typeof(SerializableAttribute), false) && ft.GetConstructor(Type.EmptyTypes) != null)
					{
						object v = Activator.CreateInstance(ft);
						Serialized(v, depth + 1);
						f.SetValue(o, v);
					}
				}
		}

		static readonly Type[] core = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform) };

		static void Remap(Component c, Dictionary<Object, Object> map)
		{
			for (Type t = c.GetType(); t != null && !core.Contains(t); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object v = f.GetValue(c);
					if (v is Object o && map.TryGetValue(o, out Object n)) f.SetValue(c, n);
					else if (v != null && IsEvent(v.GetType()) && v.GetType().GetConstructor(Type.EmptyTypes) != null) f.SetValue(c, Activator.CreateInstance(v.GetType()));
					else if (v is Array a) f.SetValue(c, CopyList(a, map));
					else if (v is IList l && v.GetType().IsGenericType) f.SetValue(c, CopyList(l, map));
				}
		}

		static bool IsEvent(Type t) { for (; t != null; t = t.BaseType) if (t.Namespace == "UnityEngine.Events") return true; return false; }

		static object CopyList(IList l, Dictionary<Object, Object> map)
		{
			IList copy = l is Array a ? (IList)a.Clone() : (IList)Activator.CreateInstance(l.GetType());
			for (int i = 0; i < l.Count; i++)
			{
				object v = l[i] is Object o && map.TryGetValue(o, out Object n) ? n : l[i];
				if (copy is Array) copy[i] = v; else copy.Add(v);
			}
			return copy;
		}
	}

	/// Reads the plain object lists that stand for scenes and prefabs (README: "Scenes").
	static class SceneFile
	{
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

		internal static Type TypeOf(string name)
		{
			if (types.TryGetValue(name, out Type t)) return t;
			if (types.Count == 0) try { Assembly.Load("Game"); } catch (IOException) { } // the game's scripts, as Unity loads Assembly-CSharp
			t = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null); } })
				.FirstOrDefault(x => (x.Name == name || x.FullName == name) && typeof(Component).IsAssignableFrom(x));
			return types[name] = t ?? throw new ArgumentException("no component type " + name);
		}

		internal static GameObject Build(string[] lines, bool asset)
		{
			var byPath = new Dictionary<string, GameObject>();
			var sets = new List<(GameObject g, string comp, string field, string value)>();
			GameObject root = null;
			foreach (string raw in lines)
			{
				string line = raw.Trim();
				if (line.Length == 0 || line.StartsWith("#")) continue;
				bool inactive = line.StartsWith("-");
				if (inactive) line = line.Substring(1).Trim();
				int colon = line.IndexOf(':');
				string head = colon < 0 ? line : line.Substring(0, colon), rest = colon < 0 ? "" : line.Substring(colon + 1);
				string tag = null, layer = null;
				var words = head.Split(' ').ToList();
				foreach (string w in words.ToList())
				{
					if (w.StartsWith("tag=")) { tag = w.Substring(4); words.Remove(w); }
					else if (w.StartsWith("layer=")) { layer = w.Substring(6); words.Remove(w); }
				}
				string path = string.Join(" ", words).Trim();
				int slash = path.LastIndexOf('/');
				string name = slash < 0 ? path : path.Substring(slash + 1);
				var items = rest.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
				var comps = items.Where(s => !s.Contains('=')).Select(TypeOf).ToList();
				GameObject g = new GameObject(name, asset, comps.Where(x => typeof(Transform).IsAssignableFrom(x)).DefaultIfEmpty(typeof(Transform)).First());
				g.active = !inactive;
				if (tag != null) g.tag = tag;
				if (layer != null) g.layer = LayerMask.NameToLayer(layer);
				if (slash >= 0) g.transform.SetParent(byPath[path.Substring(0, slash)].transform, false);
				byPath[path] = g;
				root = root ?? g;
				foreach (Type ct in comps.Where(x => !typeof(Transform).IsAssignableFrom(x)))
				{
					Component c = (Component)Activator.CreateInstance(ct);
					c.go = g;
					Engine.Serialized(c);
					g.components.Add(c);
				}
				foreach (string s in items.Where(s => s.Contains('=')))
				{
					int eq = s.IndexOf('='), dot = s.IndexOf('.');
					sets.Add((g, s.Substring(0, dot), s.Substring(dot + 1, eq - dot - 1), s.Substring(eq + 1)));
				}
			}
			foreach (var s in sets)
			{
				Component c = s.g.GetComponent(TypeOf(s.comp));
				Type ft = c.GetType().GetField(s.field)?.FieldType ?? c.GetType().GetProperty(s.field).PropertyType;
				object v = Parse(s.value, ft, byPath);
				if (c.GetType().GetField(s.field) is FieldInfo f) f.SetValue(c, v); else c.GetType().GetProperty(s.field).SetValue(c, v);
			}
			if (!asset && !Application.isPlaying) // the editor validates each script of the scene as it loads it, before Awake
				foreach (MonoBehaviour m in byPath.Values.SelectMany(g => g.components).OfType<MonoBehaviour>().ToList()) Engine.Call(m, "OnValidate");
			if (!asset)
				foreach (GameObject g in byPath.Values.Where(g => g.transform.parent == null && g.active).ToList())
					Engine.ActiveChanged(g, true);
			return root;
		}

		static object Parse(string v, Type t, Dictionary<string, GameObject> byPath)
		{
			if (t == typeof(string)) return v;
			if (t == typeof(GameObject)) return byPath.TryGetValue(v, out GameObject g) ? g : Resources.Load<GameObject>(v);
			if (typeof(Component).IsAssignableFrom(t)) return byPath.TryGetValue(v, out GameObject o) ? o.GetComponent(t) : Resources.Load(v, t);
			if (t.IsEnum) return Enum.Parse(t, v);
			if (t == typeof(Color)) { ColorUtility.TryParseHtmlString(v, out Color c); return c; }
			if (t == typeof(Vector3) || t == typeof(Vector2))
			{
				float[] n = v.Split(';').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
				return t == typeof(Vector3) ? (object)new Vector3(n[0], n[1], n.Length > 2 ? n[2] : 0f) : new Vector2(n[0], n[1]);
			}
			if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
			{
				Type e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				var items = v.Split('|').Select(x => Parse(x, e, byPath)).ToList();
				IList list = t.IsArray ? Array.CreateInstance(e, items.Count) : (IList)Activator.CreateInstance(t);
				for (int i = 0; i < items.Count; i++) if (t.IsArray) list[i] = items[i]; else list.Add(items[i]);
				return list;
			}
			if (typeof(Object).IsAssignableFrom(t)) return Resources.Load(v, t);
			if (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false))
			{
				// a [Serializable] item: its public fields in order, separated by ';'
				object item = Activator.CreateInstance(t);
				string[] parts = v.Split(';');
				FieldInfo[] fields = t.GetFields();
				for (int i = 0; i < parts.Length && i < fields.Length; i++) fields[i].SetValue(item, Parse(parts[i], fields[i].FieldType, byPath));
				return item;
			}
			return System.Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
		/// <summary>
		/// This stub takes the build index from the scene files, sorted with main_menu first and
		/// then by name; Unity uses the order of the build settings.
		/// </summary>
		public int buildIndex => Engine.SceneNames.ToList().IndexOf(name);
		/// <summary>
		/// This stub makes the path from the name alone under Assets/Scenes, while Unity gives the
		/// real path of the scene asset.
		/// </summary>
		public string path => "Assets/Scenes/" + name + ".unity";
		public bool IsValid() => !string.IsNullOrEmpty(name);
		/// <summary>
		/// This stub reports every valid scene as loaded; in Unity a valid scene can also be
		/// unloaded.
		/// </summary>
		public bool isLoaded => IsValid();
	}

	public enum LoadSceneMode { Single, Additive }

	public static class SceneManager
	{
		public static int sceneCountInBuildSettings => Engine.SceneNames.Count();
		public static Scene GetActiveScene() => new Scene { name = Engine.activeScene };
		/// <summary>
		/// This stub ignores the mode. Every load replaces the root objects not marked to keep at
		/// the end of the frame, unlike Unity, where Additive keeps the scenes already loaded.
		/// </summary>
		public static void LoadScene(string name, LoadSceneMode mode = LoadSceneMode.Single) => Engine.RequestScene(name);
		/// <summary>
		/// The index selects from the same sorted list of scene files as buildIndex, not from
		/// Unity's build settings.
		/// </summary>
		public static void LoadScene(int index, LoadSceneMode mode = LoadSceneMode.Single) => Engine.RequestScene(Engine.SceneNames.ElementAt(index));
		/// <summary>
		/// This stub ignores the scene argument and only clears the keep mark on the object's root,
		/// so the next load removes it; Unity moves the object into the given scene.
		/// </summary>
		public static void MoveGameObjectToScene(GameObject g, Scene s) => Engine.RootOf(g).keep = false;
	}

	public static class SceneUtility
	{
		/// <summary>
		/// As with Scene.path, this stub builds the path from the sorted scene names, not from the
		/// build settings.
		/// </summary>
		public static string GetScenePathByBuildIndex(int i) => "Assets/Scenes/" + Engine.SceneNames.ElementAt(i) + ".unity";
	}
}
