// Stand-in for Unity (UnityEngine): cameras, lights, renderers, meshes, materials and shaders. Nothing is drawn; what is set on them is kept.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	// Projects with a plain pinhole model from the camera's transform, fieldOfView (or orthographicSize) and the Screen size.
	public class Camera : Behaviour
	{
		public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));
		public float fieldOfView { get; set; } = 60f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public bool allowHDR { get; set; } = true;
		public RenderTexture targetTexture { get; set; }
		public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
		public int pixelWidth => (int)(Screen.width * rect.width);
		public int pixelHeight => (int)(Screen.height * rect.height);
		public float aspect => pixelHeight == 0 ? 1 : (float)pixelWidth / pixelHeight;
		public void Render() { }

		// half extents of the view at distance z
		Vector2 Half(float z)
		{
			float h = orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector2(h * aspect, h);
		}
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			var p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			var half = Half(p.z);
			return new Vector3(half.x == 0 ? 0.5f : 0.5f + 0.5f * p.x / half.x, half.y == 0 ? 0.5f : 0.5f + 0.5f * p.y / half.y, p.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			var half = Half(position.z);
			var p = new Vector3((position.x - 0.5f) * 2 * half.x, (position.y - 0.5f) * 2 * half.y, position.z);
			return transform.position + transform.rotation * p;
		}
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			var v = WorldToViewportPoint(position);
			return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
		public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
		public Ray ScreenPointToRay(Vector3 position)
		{
			var near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			return new Ray(orthographic ? near : transform.position, orthographic ? transform.rotation * Vector3.forward : near - transform.position);
		}
	}

	public class Light : Behaviour
	{
		public float intensity { get; set; } = 1f;
		public int cullingMask { get; set; } = -1;
	}

	public class Renderer : Component
	{
		// nothing is drawn here: the world bounds are the renderer's position
		public Bounds bounds => new Bounds(transform.position, Vector3.zero);
		[SerializeField] Material[] shared = new Material[0];
		public Material sharedMaterial { get => shared.Length > 0 ? shared[0] : null; set => shared = new[] { value }; }
		public Material[] sharedMaterials { get => (Material[])shared.Clone(); set => shared = (Material[])value.Clone(); }
		// the first read makes the renderer's own copies, as Unity does
		bool own;
		public Material material { get => materials.FirstOrDefault(); set { shared = new[] { value }; own = true; } }
		public Material[] materials
		{
			get
			{
				if (!own) { shared = shared.Select(m => m == null ? null : new Material(m)).ToArray(); own = true; }
				return (Material[])shared.Clone();
			}
			set { shared = (Material[])value.Clone(); own = true; }
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		readonly Dictionary<int, float> weights = new Dictionary<int, float>();
		public Mesh sharedMesh { get; set; }
		public Transform[] bones { get; set; } = new Transform[0];
		public Transform rootBone { get; set; }
		public float GetBlendShapeWeight(int index) => weights.TryGetValue(index, out var w) ? w : 0f;
		public void SetBlendShapeWeight(int index, float value) { weights[index] = value; }
	}

	public class LineRenderer : Renderer
	{
		Vector3[] points = new Vector3[0];
		public int positionCount { get => points.Length; set => System.Array.Resize(ref points, value); }
		public void SetPosition(int index, Vector3 position) { points[index] = position; }
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
	}

	public class Mesh : Object
	{
		internal readonly List<string> blendShapes = new List<string>();
		public int blendShapeCount => blendShapes.Count;
		public string GetBlendShapeName(int shapeIndex) => blendShapes[shapeIndex];
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		static readonly Dictionary<int, object> globals = new Dictionary<int, object>();
		public static Shader Find(string name) => new Shader { name = name };
		public static int PropertyToID(string name)
		{
			if (!ids.TryGetValue(name, out var id))
				ids[name] = id = ids.Count + 1;
			return id;
		}
		public static void SetGlobalInt(string name, int value) { globals[PropertyToID(name)] = value; }
	}

	// Keeps the property values set on it; a property never set answers the type's default.
	public class Material : Object
	{
		readonly Dictionary<int, object> values = new Dictionary<int, object>();
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			renderQueue = source.renderQueue;
			values = new Dictionary<int, object>(source.values);
		}
		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;
		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		T Get<T>(int id) => values.TryGetValue(id, out var v) && v is T t ? t : default;
		public bool HasProperty(int id) => values.ContainsKey(id);
		public void SetFloat(string name, float value) { values[Shader.PropertyToID(name)] = value; }
		public void SetFloat(int id, float value) { values[id] = value; }
		public float GetFloat(string name) => Get<float>(Shader.PropertyToID(name));
		public float GetFloat(int id) => Get<float>(id);
		public void SetInt(string name, int value) { values[Shader.PropertyToID(name)] = (float)value; }
		public void SetColor(string name, Color value) { values[Shader.PropertyToID(name)] = value; }
		public void SetColor(int id, Color value) { values[id] = value; }
		public Color GetColor(string name) => Get<Color>(Shader.PropertyToID(name));
		public Color GetColor(int id) => Get<Color>(id);
		public void SetTexture(string name, Texture value) { values[Shader.PropertyToID(name)] = value; }
		public Texture GetTexture(string name) => Get<Texture>(Shader.PropertyToID(name));
		public void SetTextureScale(string name, Vector2 value) { values[Shader.PropertyToID(name + "_ST.scale")] = value; }
		public Vector2 GetTextureScale(string name) => values.TryGetValue(Shader.PropertyToID(name + "_ST.scale"), out var v) ? (Vector2)v : Vector2.one;
		public void SetTextureOffset(string name, Vector2 value) { values[Shader.PropertyToID(name + "_ST.offset")] = value; }
		public Vector2 GetTextureOffset(string name) => Get<Vector2>(Shader.PropertyToID(name + "_ST.offset"));
	}

	public class Projector : Behaviour
	{
		public Material material { get; set; }
		public float orthographicSize { get; set; } = 10f;
		public float aspectRatio { get; set; } = 1f;
		public float farClipPlane { get; set; } = 100f;
	}

	public class Terrain : Behaviour { }

	public class WindZone : Component
	{
		public float windMain { get; set; } = 1f;
		public float windTurbulence { get; set; } = 1f;
		public float windPulseFrequency { get; set; } = 0.01f;
	}
}
