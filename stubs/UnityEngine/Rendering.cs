// Stand-in for Unity's rendering types (UnityEngine, a host program not rebuilt here): plain data, no pixels are drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material shared;
		internal Renderer() { }
		/// <summary>
		/// Outside this assembly these flags can only be set, while Unity also lets scripts read
		/// them. The stub only stores them and draws nothing.
		/// </summary>
		public bool enabled { internal get; set; } = true;
		public bool castShadows { internal get; set; } = true;
		public bool receiveShadows { internal get; set; } = true;
		public Material sharedMaterial { get { return shared; } set { shared = value; } }
		public Material material
		{
			get
			{
				if (shared != null && shared.owner != this)
					shared = new Material(shared) { name = shared.name + " (Instance)", owner = this };
				return shared;
			}
			set { shared = value; }
		}
		public Bounds bounds
		{
			get
			{
				MeshFilter f = GetComponent<MeshFilter>();
				Vector3[] v = f != null && f.sharedMesh != null ? f.sharedMesh.vertices : null;
				if (v == null || v.Length == 0)
				{
					Vector3 s = transform.lossyScale;
					return new Bounds(transform.position, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
				}
				Bounds b = new Bounds(transform.TransformPoint(v[0]), Vector3.zero);
				foreach (Vector3 p in v)
					b.Encapsulate(transform.TransformPoint(p));
				return b;
			}
		}
	}

	public class MeshRenderer : Renderer { internal MeshRenderer() { } }

	public class TrailRenderer : Renderer
	{
		internal TrailRenderer() { }
		internal float time = 5f, still;
		Vector3 last;
		public bool autodestruct { internal get; set; }
		internal override void EngineTick(float dt)
		{
			Vector3 p = transform.position;
			still = p == last ? still + dt : 0f;
			last = p;
			if (autodestruct && still >= time)
				Destroy(gameObject);
		}
	}

	public class MeshFilter : Component
	{
		internal MeshFilter() { }
		public Mesh sharedMesh { get; set; }
		public Mesh mesh { internal get { return sharedMesh; } set { sharedMesh = value; } }
	}

	public class Mesh : Object
	{
		public Mesh() { }
		public Vector3[] vertices { internal get; set; }
		public int[] triangles { internal get; set; }
		public Vector3[] normals { internal get; set; }
		public Vector4[] tangents { internal get; set; }
		public Vector2[] uv { internal get; set; }
		public Vector2[] uv2 { internal get; set; }
		public Color[] colors { internal get; set; }
		public Color32[] colors32 { internal get; set; }
		public void Clear() { vertices = normals = null; triangles = null; tangents = null; uv = uv2 = null; colors = null; colors32 = null; }
		/// <summary>
		/// Empty here, unlike Unity, which reorders the mesh data for the GPU. The arrays are left
		/// exactly as set.
		/// </summary>
		public void Optimize() { }
		public void RecalculateNormals()
		{
			if (vertices == null) return;
			Vector3[] n = new Vector3[vertices.Length];
			for (int i = 0; triangles != null && i + 2 < triangles.Length; i += 3)
			{
				int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
				Vector3 f = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
				n[a] += f; n[b] += f; n[c] += f;
			}
			for (int i = 0; i < n.Length; i++)
				n[i] = n[i].normalized;
			normals = n;
		}
	}

	public class Material : Object
	{
		internal Dictionary<string, Color> colors = new Dictionary<string, Color>();
		internal Dictionary<string, float> floats = new Dictionary<string, float>();
		internal Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
		internal Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		internal Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>(), scales = new Dictionary<string, Vector2>();
		internal Renderer owner;
		public Material(Shader shader) { this.shader = shader; }
		/// <summary>
		/// Unity builds the shader from the given source text. This stub only takes the text
		/// between the first two double quotes as a shader name and looks that name up through
		/// UnityHost.Assets.
		/// </summary>
		public Material(string contents)
		{
			int a = contents.IndexOf('"'), b = a < 0 ? -1 : contents.IndexOf('"', a + 1);
			shader = UnityHost.Assets.Shader(b > a ? contents.Substring(a + 1, b - a - 1) : "");
			name = shader.name;
		}
		public Material(Material source)
		{
			name = source.name; shader = source.shader; renderQueue = source.renderQueue;
			colors = new Dictionary<string, Color>(source.colors);
			floats = new Dictionary<string, float>(source.floats);
			vectors = new Dictionary<string, Vector4>(source.vectors);
			textures = new Dictionary<string, Texture>(source.textures);
			offsets = new Dictionary<string, Vector2>(source.offsets);
			scales = new Dictionary<string, Vector2>(source.scales);
		}
		internal override Object CloneAsset() { Material m = (Material)base.CloneAsset(); m.owner = null; return m; }
		public Shader shader { get; set; }
		public int renderQueue { internal get; set; } = 2000;
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { Texture t; textures.TryGetValue("_MainTex", out t); return t; } set { textures["_MainTex"] = value; } }
		public Color GetColor(string name) { Color c; return colors.TryGetValue(name, out c) ? c : name == "_Color" ? Color.white : default(Color); }
		public void SetColor(string name, Color value) { colors[name] = value; }
		public float GetFloat(string name) { float f; floats.TryGetValue(name, out f); return f; }
		public void SetFloat(string name, float value) { floats[name] = value; }
		public void SetVector(string name, Vector4 value) { vectors[name] = value; }
		public void SetTextureOffset(string name, Vector2 offset) { offsets[name] = offset; }
		public void SetTextureScale(string name, Vector2 scale) { scales[name] = scale; }
		/// <summary>
		/// Always returns true without activating any pass, where Unity's SetPass readies the
		/// material for immediate-mode drawing.
		/// </summary>
		public bool SetPass(int pass) { return true; }
		public bool HasProperty(string name)
		{
			return name == "_Color" || name == "_MainTex" || colors.ContainsKey(name) || floats.ContainsKey(name) || vectors.ContainsKey(name) || textures.ContainsKey(name);
		}
	}

	public class Shader : Object
	{
		internal static Dictionary<string, float> globalFloats = new Dictionary<string, float>();
		internal static Dictionary<string, Vector4> globalVectors = new Dictionary<string, Vector4>();
		internal static Dictionary<string, Matrix4x4> globalMatrices = new Dictionary<string, Matrix4x4>();
		internal Shader() { }
		public static void SetGlobalFloat(string name, float value) { globalFloats[name] = value; }
		public static void SetGlobalVector(string name, Vector4 value) { globalVectors[name] = value; }
		public static void SetGlobalMatrix(string name, Matrix4x4 value) { globalMatrices[name] = value; }
	}

	public class Texture : Object
	{
		internal Texture() { }
		public int width { get; internal set; }
		public int height { get; internal set; }
	}

	public class Texture2D : Texture
	{
		internal Color[] pixels;
		public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }
		public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color; }
		internal Color GetPixel(int x, int y) { return pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }
		/// <summary>
		/// Does nothing, unlike Unity, which uploads the set pixels to the GPU. Here SetPixel
		/// already writes straight into the array that GetPixel reads.
		/// </summary>
		public void Apply() { }
		// Not in the surface read off src/: the missing Utilities.ScaleTexture needs a pixel read (see README).
		public Color GetPixelBilinear(float u, float v)
		{
			float x = u * width - .5f, y = v * height - .5f;
			int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
			float fx = x - x0, fy = y - y0;
			Color bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx), top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
			return Color.Lerp(bottom, top, fy);
		}
	}

	public class MovieTexture : Texture
	{
		internal float duration, position, since;
		bool playing;
		internal MovieTexture() { }
		/// <summary>
		/// Unity's MovieTexture decodes video; this stub keeps only a clock. While playing, each
		/// call adds the real time since the previous call to position. Once position reaches
		/// duration, playback stops and position goes back to zero.
		/// </summary>
		void Advance()
		{
			float now = Time.realtimeSinceStartup;
			if (playing) position += now - since;
			since = now;
			if (playing && position >= duration) { playing = false; position = 0f; }
		}
		public bool isPlaying { get { Advance(); return playing; } }
		public void Play() { Advance(); playing = true; }
		public void Pause() { Advance(); playing = false; }
	}

	public class Font : Object { internal Font() { } }

	public class TextAsset : Object
	{
		internal TextAsset() { }
		public string text { get; internal set; }
	}

	public class Light : Behaviour
	{
		internal Light() { }
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
		public float spotAngle { get; set; } = 30f;
	}

	public class Camera : Behaviour
	{
		internal Camera() { }
		Matrix4x4? projection;
		internal static Camera rendering;
		internal float farClipPlane = 1000f;
		public static Camera main
		{
			get
			{
				foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
				{
					Camera c = go.GetComponent<Camera>();
					if (c != null && c.enabled) return c;
				}
				return null;
			}
		}
		public static Camera current { get { return rendering != null ? rendering : main; } }
		public float fieldOfView { get; internal set; } = 60f;
		public float nearClipPlane { get; internal set; } = 0.3f;
		public float aspect { get { return (float)Screen.width / Screen.height; } }
		public float pixelHeight { get { return Screen.height; } }
		public Color backgroundColor { internal get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
		public Matrix4x4 projectionMatrix
		{
			get { return projection ?? Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane); }
			set { projection = value; }
		}
		public Ray ScreenPointToRay(Vector3 position)
		{
			double[,] inv = Invert(projectionMatrix);
			float x = 2f * position.x / Screen.width - 1f, y = 2f * position.y / Screen.height - 1f;
			Vector3 a = Unproject(inv, x, y, -1f), b = Unproject(inv, x, y, 1f);
			return new Ray(a, (b - a).normalized);
		}
		Vector3 Unproject(double[,] m, float x, float y, float z)
		{
			double[] v = new double[4];
			for (int r = 0; r < 4; r++)
				v[r] = m[r, 0] * x + m[r, 1] * y + m[r, 2] * z + m[r, 3];
			Vector3 view = new Vector3((float)(v[0] / v[3]), (float)(v[1] / v[3]), (float)(-v[2] / v[3]));
			return transform.position + transform.rotation * view;
		}
		static double[,] Invert(Matrix4x4 p)
		{
			double[,] a = { { p.m00, p.m01, p.m02, p.m03, 1, 0, 0, 0 }, { p.m10, p.m11, p.m12, p.m13, 0, 1, 0, 0 },
				{ p.m20, p.m21, p.m22, p.m23, 0, 0, 1, 0 }, { p.m30, p.m31, p.m32, p.m33, 0, 0, 0, 1 } };
			for (int c = 0; c < 4; c++)
			{
				int piv = c;
				for (int r = c + 1; r < 4; r++)
					if (Math.Abs(a[r, c]) > Math.Abs(a[piv, c])) piv = r;
				for (int k = 0; k < 8; k++) { double t = a[c, k]; a[c, k] = a[piv, k]; a[piv, k] = t; }
				double d = a[c, c];
				for (int k = 0; k < 8; k++) a[c, k] /= d;
				for (int r = 0; r < 4; r++)
				{
					if (r == c) continue;
					double f = a[r, c];
					for (int k = 0; k < 8; k++) a[r, k] -= f * a[c, k];
				}
			}
			double[,] inv = new double[4, 4];
			for (int r = 0; r < 4; r++)
				for (int c = 0; c < 4; c++) inv[r, c] = a[r, c + 4];
			return inv;
		}
	}

	public static class GL
	{
		public const int LINES = 1;
		/// <summary>
		/// Every GL call is empty here, while Unity's issue immediate-mode drawing commands.
		/// Nothing is drawn or recorded.
		/// </summary>
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Vertex(Vector3 v) { }
		public static void Vertex3(float x, float y, float z) { }
		public static void Color(Color c) { }
		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void MultMatrix(Matrix4x4 m) { }
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { internal get; set; }
		/// <summary>
		/// Empty, unlike Unity, which draws the gizmo in the scene view.
		/// </summary>
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}

	public static class RenderSettings
	{
		public static Color fogColor { internal get; set; } = Color.white;
	}

	public class TextMesh : Component
	{
		internal TextMesh() { }
		public string text { internal get; set; } = "";
	}

	public class GUITexture : Behaviour
	{
		internal GUITexture() { }
		public Color color { get; set; } = new Color(0.5f, 0.5f, 0.5f, 0.5f);
		public Texture texture { internal get; set; }
	}
}

namespace UnityHost
{
	using UnityEngine;

	public static class Render
	{
		public static float GlobalFloat(string name) { float f; Shader.globalFloats.TryGetValue(name, out f); return f; }
		public static Vector4 GlobalVector(string name) { Vector4 v; Shader.globalVectors.TryGetValue(name, out v); return v; }
		public static Matrix4x4 GlobalMatrix(string name) { Matrix4x4 m; Shader.globalMatrices.TryGetValue(name, out m); return m; }
		// Engine-wide render/audio/GUI state back to its start (for Host.Reset).
		public static void Clear()
		{
			Shader.globalFloats.Clear(); Shader.globalVectors.Clear(); Shader.globalMatrices.Clear();
			RenderSettings.fogColor = Color.white; Gizmos.color = Color.white; AudioListener.volume = 1f; GUI.Clear();
		}
	}
}
