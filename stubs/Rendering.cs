// Stand-in for Unity's rendering, UI layout, physics and audio types: plain records with no effect, but cameras project points and rays and Physics.Raycast tests box colliders
// (RectTransform, Canvas, CanvasGroup, Camera, Light, Renderer, Material, Shader, textures, GUI, LayerMask, Physics, AudioSource ...).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace UnityEngine
{
	public class RectTransform : Transform
	{
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta = new Vector2(100f, 100f);
		// a root canvas fills the screen in canvas units
		Vector2 ParentSize()
		{
			if (parent is RectTransform p) { Rect r = p.rect; return new Vector2(r.width, r.height); }
			Canvas c = GetComponent<Canvas>();
			float s = c != null ? c.scaleFactor : 1f;
			return new Vector2(Screen.width / s, Screen.height / s);
		}
		Vector2 AnchorPoint()
		{
			if (!(parent is RectTransform p)) return new Vector2(0f, 0f);
			Rect r = p.rect;
			return new Vector2(r.x + r.width * Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x), r.y + r.height * Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y));
		}
		public Rect rect
		{
			get
			{
				Vector2 p = ParentSize();
				if (!(parent is RectTransform) && GetComponent<Canvas>() != null) return new Rect(-pivot.x * p.x, -pivot.y * p.y, p.x, p.y);
				float w = p.x * (anchorMax.x - anchorMin.x) + sizeDelta.x, h = p.y * (anchorMax.y - anchorMin.y) + sizeDelta.y;
				return new Rect(-pivot.x * w, -pivot.y * h, w, h);
			}
		}
		public Vector2 anchoredPosition
		{
			get { Vector2 a = AnchorPoint(); return new Vector2(localPosition.x - a.x, localPosition.y - a.y); }
			set { Vector2 a = AnchorPoint(); localPosition = new Vector3(value.x + a.x, value.y + a.y, localPosition.z); }
		}
	}

	public class Canvas : Behaviour
	{
		public Rect pixelRect => new Rect(0f, 0f, Screen.width, Screen.height);
		// a CanvasScaler beside it drives the factor, as in Unity
		public float scaleFactor { get { CanvasScaler s = GetComponent<CanvasScaler>(); return s != null && s.enabled ? s.ScaleFactor() : 1f; } }
	}

	public class CanvasGroup : Behaviour
	{
		float _alpha = 1f;
		public float alpha { get => _alpha; set => _alpha = Mathf.Clamp01(value); }
		public bool interactable = true, blocksRaycasts = true;
	}

	[Flags] public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f, orthographicSize = 5f, depth, farClipPlane = 1000f;
		public bool orthographic;
		public RenderTexture targetTexture;
		public DepthTextureMode depthTextureMode;
		public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.activeInHierarchy && c.CompareTag("MainCamera"));
		public float aspect => targetTexture != null && targetTexture.height > 0 ? targetTexture.width / (float)targetTexture.height : Screen.width / (float)Screen.height;
		/// <summary>
		/// The body is empty, so nothing is drawn into targetTexture or the screen, whereas Unity's
		/// Render draws the camera's view at once.
		/// </summary>
		public void Render() { }
		// a world point in screen pixels (z: its depth in front of the camera), and the ray from the camera through a screen point
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float h = orthographic ? orthographicSize : l.z * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector3(Screen.width * 0.5f * (1f + l.x / (h * aspect)), Screen.height * 0.5f * (1f + l.y / h), l.z);
		}
		public Ray ScreenPointToRay(Vector3 pos)
		{
			float x = (2f * pos.x / Screen.width - 1f) * aspect, y = 2f * pos.y / Screen.height - 1f, t = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			if (orthographic) return new Ray(transform.position + transform.rotation * new Vector3(x * orthographicSize, y * orthographicSize, 0f), transform.forward);
			return new Ray(transform.position, transform.rotation * new Vector3(x * t, y * t, 1f));
		}
	}

	public class Light : Behaviour
	{
		public float intensity = 1f;
		public Color color = new Color(1f, 1f, 1f, 1f);
	}

	public class Renderer : Component
	{
		Material[] mats;
		Dictionary<int, object> block = new Dictionary<int, object>();
		public bool enabled = true;
		public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
		/// <summary>
		/// True whenever the renderer is enabled and its object active, unlike Unity, where it
		/// holds only while some camera actually sees the renderer.
		/// </summary>
		public bool isVisible => enabled && gameObject.activeInHierarchy;
		// a renderer of a level object always has a material; a bare one gets Unity's default
		Material[] Mats => mats ?? (mats = new[] { new Material { name = "Default-Material" } });
		public Material[] sharedMaterials { get => (Material[])Mats.Clone(); set => mats = (Material[])value.Clone(); }
		public Material sharedMaterial
		{
			get => Mats.Length > 0 ? Mats[0] : null;
			set { Material[] m = Mats.Length > 0 ? (Material[])Mats.Clone() : new Material[1]; m[0] = value; mats = m; }
		}
		// like Unity: first use gives this renderer its own copy of the shared one
		Material Own(Material m)
		{
			if (m == null || m.owner == this) return m;
			return new Material(m) { name = m.name + " (Instance)", owner = this };
		}
		public Material material
		{
			get { Material m = Own(sharedMaterial); if (m != sharedMaterial) sharedMaterial = m; return m; }
			set => sharedMaterial = value;
		}
		public Material[] materials
		{
			get { mats = Mats.Select(Own).ToArray(); return (Material[])mats.Clone(); }
			set => sharedMaterials = value;
		}
		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			block = new Dictionary<int, object>(properties.values);
		}
		public void GetPropertyBlock(MaterialPropertyBlock dest)
		{
			dest.values.Clear();
			foreach (var p in block) dest.values[p.Key] = p.Value;
		}
	}

	public class MeshRenderer : Renderer { }
	public class SpriteRenderer : Renderer { }

	public class Shader : Object
	{
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		public static int PropertyToID(string name)
		{
			if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
			return id;
		}
	}

	public class Material : Object
	{
		internal Renderer owner;
		readonly Dictionary<int, object> props = new Dictionary<int, object>();
		readonly HashSet<string> keywords = new HashSet<string>(), passesOff = new HashSet<string>();
		public Material() { }
		public Material(Material source)
		{
			name = source.name;
			foreach (var p in source.props) props[p.Key] = p.Value;
			keywords.UnionWith(source.keywords);
			passesOff.UnionWith(source.passesOff);
		}
		T Get<T>(int id, T def) => props.TryGetValue(id, out object v) && v is T t ? t : def;
		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
		public void SetColor(int id, Color value) => props[id] = value;
		public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
		public Color GetColor(int id) => Get(id, new Color(0f, 0f, 0f, 0f));
		public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
		public void SetFloat(int id, float value) => props[id] = value;
		public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
		public float GetFloat(int id) => Get(id, 0f);
		public void SetTexture(string name, Texture value) => props[Shader.PropertyToID(name)] = value;
		public Texture GetTexture(string name) => Get<Texture>(Shader.PropertyToID(name), null);
		// scale and offset kept under <name>_ST, as Unity's shaders read them
		(Vector2 scale, Vector2 offset) ST(string name) => Get(Shader.PropertyToID(name + "_ST"), (new Vector2(1f, 1f), new Vector2(0f, 0f)));
		public void SetTextureScale(string name, Vector2 value) => props[Shader.PropertyToID(name + "_ST")] = (value, ST(name).offset);
		public void SetTextureOffset(string name, Vector2 value) => props[Shader.PropertyToID(name + "_ST")] = (ST(name).scale, value);
		public Vector2 GetTextureScale(string name) => ST(name).scale;
		public void EnableKeyword(string keyword) => keywords.Add(keyword);
		public void DisableKeyword(string keyword) => keywords.Remove(keyword);
		public void SetShaderPassEnabled(string passName, bool enabled) { if (enabled) passesOff.Remove(passName); else passesOff.Add(passName); }
		public bool GetShaderPassEnabled(string passName) => !passesOff.Contains(passName);
	}

	public class MaterialPropertyBlock
	{
		internal readonly Dictionary<int, object> values = new Dictionary<int, object>();
		public void SetColor(int id, Color value) => values[id] = value;
		public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
		public Color GetColor(int id) => values.TryGetValue(id, out object v) && v is Color c ? c : new Color(0f, 0f, 0f, 0f);
		public void SetTexture(string name, Texture value) => values[Shader.PropertyToID(name)] = value;
		public void SetFloat(int id, float value) => values[id] = value;
		public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
		public Texture GetTexture(string name) => values.TryGetValue(Shader.PropertyToID(name), out object v) ? v as Texture : null;
	}

	public class Texture : Object
	{
		public int width, height;
	}

	public class Texture2D : Texture
	{
		public Texture2D() { }
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		/// <summary>
		/// Both bodies are empty, so no pixels are copied from RenderTexture.active and nothing is
		/// applied, unlike Unity; the texture keeps only its size.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void Apply() { }
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;
		public RenderTexture() { }
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
	}

	public class Sprite : Object
	{
		public Texture2D texture;
		/// <summary>
		/// Keeps only the texture and its name; rect and pivot are ignored, whereas a Unity sprite
		/// takes its area and pivot from them.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, name = texture.name };
	}

	public class AudioClip : Object { }

	public static class RenderSettings
	{
		public static Color ambientLight, fogColor;
		public static float fogStartDistance = 0f, fogEndDistance = 300f;
	}

	public enum ShadowQuality { Disable, HardOnly, All }
	public enum ShadowResolution { Low, Medium, High, VeryHigh }

	public static class QualitySettings
	{
		public static int antiAliasing;
		public static ShadowQuality shadows = ShadowQuality.All;
		public static ShadowResolution shadowResolution = ShadowResolution.Medium;
	}

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public class GUIStyleState { public Color textColor = new Color(0f, 0f, 0f, 1f); }

	public class GUIStyle
	{
		public TextAnchor alignment;
		public int fontSize;
		public GUIStyleState normal = new GUIStyleState();
	}

	public static class GUI
	{
		// what OnGUI drew this frame, for the host to show
		public static readonly List<string> labels = new List<string>();
		public static int labelsFrame = -1;
		/// <summary>
		/// Nothing is drawn here, and position and style are ignored; only the text is recorded,
		/// unlike Unity, which draws the label.
		/// </summary>
		public static void Label(Rect position, string text, GUIStyle style)
		{
			if (labelsFrame != Time.frameCount) { labels.Clear(); labelsFrame = Time.frameCount; }
			labels.Add(text);
		}
	}

	public struct LayerMask
	{
		static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null };
		public int value;
		public static implicit operator int(LayerMask m) => m.value;
		public static implicit operator LayerMask(int v) => new LayerMask { value = v };
		// names the game asks for beyond Unity's built-in ones take the user layers 8, 9, ... in order
		public static int NameToLayer(string layerName)
		{
			int i = names.IndexOf(layerName);
			if (i < 0) { names.Add(layerName); i = names.Count - 1; }
			return i;
		}
		public static int GetMask(params string[] layerNames)
		{
			int m = 0;
			foreach (string n in layerNames) m |= 1 << NameToLayer(n);
			return m;
		}
	}

	public struct Ray
	{
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
	}

	public struct RaycastHit
	{
		public Collider collider;
		public Vector3 point;
	}

	public static class Physics
	{
		// the nearest enabled box collider (size and centre, in its object's transform) of an active object in layerMask that the ray enters
		// within maxDistance; as in Unity a box that holds the ray's origin is not hit
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = default;
			float best = maxDistance;
			foreach (BoxCollider b in Object.FindObjectsOfType<BoxCollider>())
			{
				if (!b.enabled || (layerMask & (1 << b.gameObject.layer)) == 0) continue;
				Vector3 o = b.transform.InverseTransformPoint(ray.origin) - b.center, d = b.transform.InverseTransformPoint(ray.origin + ray.direction) - b.center - o;
				float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, half = { b.size.x * 0.5f, b.size.y * 0.5f, b.size.z * 0.5f };
				float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
				for (int i = 0; i < 3; i++)
				{
					if (ds[i] == 0f) { if (Math.Abs(os[i]) > half[i]) exit = -1f; continue; }
					float t1 = (-half[i] - os[i]) / ds[i], t2 = (half[i] - os[i]) / ds[i];
					enter = Math.Max(enter, Math.Min(t1, t2));
					exit = Math.Min(exit, Math.Max(t1, t2));
				}
				if (enter < 0f || enter > exit || enter > best) continue;
				best = enter;
				hitInfo = new RaycastHit { collider = b, point = ray.origin + ray.direction * enter };
			}
			return hitInfo.collider != null;
		}
	}

	public class Collider : Component
	{
		public bool enabled = true, isTrigger;
		public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
	}

	public class BoxCollider : Collider
	{
		public Vector3 size = new Vector3(1f, 1f, 1f), center;
	}

	/// <summary>
	/// No physics step runs in this stub: useGravity and isKinematic are only stored and nothing
	/// moves the body, unlike Unity.
	/// </summary>
	public class Rigidbody : Component
	{
		public bool useGravity = true, isKinematic;
		public Vector3 position { get => transform.position; set => transform.position = value; }
		public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
	}

	public class AudioSource : Behaviour
	{
		// every Play / PlayOneShot of every source, in order
		public static readonly List<(AudioSource source, AudioClip clip)> played = new List<(AudioSource, AudioClip)>();
		public AudioClip clip;
		public float volume = 1f, pitch = 1f;
		public bool loop, mute, ignoreListenerPause;
		public float spatialBlend, maxDistance = 500f;
		public bool isPlaying { get; private set; }
		/// <summary>
		/// No sound is made, and isPlaying stays true until Stop or Pause, whereas in Unity it
		/// turns false by itself once a non-looping clip ends.
		/// </summary>
		public void Play() { if (clip == null) return; isPlaying = true; played.Add((this, clip)); }
		public void Stop() => isPlaying = false;
		public void Pause() => isPlaying = false;
		public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { if (clip != null) played.Add((this, clip)); }
	}

	public class AudioListener : Behaviour
	{
		public static float volume = 1f;
		public static bool pause;
	}
}
