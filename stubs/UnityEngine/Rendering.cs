// Part of a plain stand-in for the Unity engine, written for this project: meshes, renderers, materials,
// shaders, textures, sprites, GL and GUI drawing. Nothing is drawn; members keep the values set on them.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.Rendering
{
	public enum BlendMode { Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5, OneMinusSrcColor = 6, DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10 }
	public enum CullMode { Off = 0, Front = 1, Back = 2 }
	public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
}

namespace UnityEngine
{
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
	public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, BGRA32 = 14 }

	public class Mesh : Object
	{
		Vector3[] verts = new Vector3[0];
		Vector3[] norms = new Vector3[0];
		Vector2[] uvs = new Vector2[0];
		Color[] cols = new Color[0];
		int[] tris = new int[0];
		Bounds localBounds;
		[NonSerialized] internal int version;

		public Mesh() { name = ""; }

		// The getters return copies, as Unity's do.
		public Vector3[] vertices { get => (Vector3[])verts.Clone(); set { verts = Copy(value); version++; RecalculateBounds(); } }
		public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = Copy(value); }
		public Vector2[] uv { get => (Vector2[])uvs.Clone(); set => uvs = Copy(value); }
		public Color[] colors { get => (Color[])cols.Clone(); set => cols = Copy(value); }
		public int[] triangles
		{
			get => (int[])tris.Clone();
			set
			{
				foreach (int i in value ?? new int[0])
					if (i < 0 || i >= verts.Length) { Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices."); return; }
				tris = Copy(value);
				version++;
				RecalculateBounds();
			}
		}
		public Rendering.IndexFormat indexFormat = Rendering.IndexFormat.UInt16;
		public int vertexCount => verts.Length;
		public int subMeshCount => 1;
		public Bounds bounds { get => localBounds; set => localBounds = value; }

		internal Vector3[] VerticesNoCopy => verts;
		internal int[] TrianglesNoCopy => tris;
		internal Vector2[] UvNoCopy => uvs;

		static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();

		public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
		public void SetNormals(List<Vector3> n) => normals = n.ToArray();
		public void SetUVs(int channel, List<Vector2> u) { if (channel == 0) uv = u.ToArray(); }
		public void SetTriangles(int[] t, int submesh) => triangles = t;
		public void SetTriangles(List<int> t, int submesh) => triangles = t.ToArray();
		public int[] GetTriangles(int submesh) => triangles;
		public void MarkDynamic() { }
		public void UploadMeshData(bool markNoLongerReadable) { }

		public void Clear() => Clear(true);
		public void Clear(bool keepVertexLayout)
		{
			verts = new Vector3[0]; norms = new Vector3[0]; uvs = new Vector2[0]; cols = new Color[0]; tris = new int[0];
			localBounds = new Bounds();
			version++;
		}

		public void RecalculateBounds()
		{
			if (verts.Length == 0) { localBounds = new Bounds(); return; }
			Vector3 min = verts[0], max = verts[0];
			foreach (Vector3 v in verts) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
			var b = new Bounds();
			b.SetMinMax(min, max);
			localBounds = b;
		}

		// Each vertex gets the normalised sum of the face normals of the triangles using it (area-weighted).
		public void RecalculateNormals()
		{
			var n = new Vector3[verts.Length];
			for (int t = 0; t + 2 < tris.Length; t += 3)
			{
				Vector3 a = verts[tris[t]], b = verts[tris[t + 1]], c = verts[tris[t + 2]];
				Vector3 face = Vector3.Cross(b - a, c - a);
				n[tris[t]] += face; n[tris[t + 1]] += face; n[tris[t + 2]] += face;
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			norms = n;
		}
	}

	public class MeshFilter : Component
	{
		Mesh meshValue;

		public Mesh sharedMesh { get => meshValue; set => meshValue = value; }
		public Mesh mesh
		{
			get { if (meshValue == null) meshValue = new Mesh(); return meshValue; }
			set => meshValue = value;
		}
	}

	public class Renderer : Component
	{
		Material[] shared = new Material[0];
		[NonSerialized] bool instanced;
		bool enabledValue = true;

		public bool enabled { get => enabledValue; set => enabledValue = value; }

		public Material sharedMaterial
		{
			get => shared.Length > 0 ? shared[0] : null;
			set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; instanced = false; }
		}
		public Material[] sharedMaterials { get => (Material[])shared.Clone(); set { shared = value == null ? new Material[0] : (Material[])value.Clone(); instanced = false; } }

		// The first get makes this renderer its own copies of the shared materials, as Unity does.
		public Material material
		{
			get { Instance(); return sharedMaterial; }
			set => sharedMaterial = value;
		}
		public Material[] materials
		{
			get { Instance(); return sharedMaterials; }
			set => sharedMaterials = value;
		}

		void Instance()
		{
			if (instanced) return;
			if (shared.Length == 0) shared = new Material[1];
			for (int i = 0; i < shared.Length; i++)
				shared[i] = shared[i] == null ? new Material(Shader.Find("Standard")) { name = "Default-Material (Instance)" } : new Material(shared[i]) { name = shared[i].name + " (Instance)" };
			instanced = true;
		}

		// World-space box around the MeshFilter mesh's local bounds.
		public Bounds bounds
		{
			get
			{
				MeshFilter mf = GetComponent<MeshFilter>();
				Matrix4x4 m = transform.localToWorldMatrix;
				if (mf == null || mf.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
				Bounds local = mf.sharedMesh.bounds;
				Vector3 c = m.MultiplyPoint3x4(local.center), e = local.extents;
				Vector3 ax = m.MultiplyVector(new Vector3(e.x, 0, 0)), ay = m.MultiplyVector(new Vector3(0, e.y, 0)), az = m.MultiplyVector(new Vector3(0, 0, e.z));
				var ext = new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x), Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y), Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
				return new Bounds(c, ext * 2f);
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

		// The same Shader object for the same name.
		public static Shader Find(string name)
		{
			if (found.TryGetValue(name, out Shader s) && s != null) return s;
			s = new Shader { name = name };
			found[name] = s;
			return s;
		}
	}

	public class Material : Object
	{
		Dictionary<string, object> properties = new Dictionary<string, object>();
		public Shader shader;
		public int renderQueue = 2000;

		Material() { }
		public Material(Shader shader) { this.shader = shader; name = ""; }
		public Material(Material source)
		{
			shader = source.shader;
			renderQueue = source.renderQueue;
			name = source.name;
			foreach (var p in source.properties) properties[p.Key] = p.Value;
		}

		T Get<T>(string key, T fallback) => properties.TryGetValue(key, out object v) && v is T t ? t : fallback;

		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

		public bool HasProperty(string key) => properties.ContainsKey(key);
		public void SetColor(string key, Color c) => properties[key] = c;
		public Color GetColor(string key) => Get(key, key == "_Color" ? Color.white : new Color(0, 0, 0, 0));
		public void SetFloat(string key, float f) => properties[key] = f;
		public float GetFloat(string key) => Get(key, Get<int>(key, 0));
		public void SetInt(string key, int i) => properties[key] = i;
		public int GetInt(string key) => Get(key, (int)Get<float>(key, 0));
		public void SetTexture(string key, Texture t) => properties[key] = t;
		public Texture GetTexture(string key) { Texture t = Get<Texture>(key, null); return t == null ? null : t; }
		public bool SetPass(int pass) => true;
	}

	public class Texture : Object
	{
		protected int w, h;
		public virtual int width { get => w; set => w = value; }
		public virtual int height { get => h; set => h = value; }
		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
		public int anisoLevel = 1;
	}

	public class Texture2D : Texture
	{
		public TextureFormat format = TextureFormat.RGBA32;

		Texture2D() { }
		public Texture2D(int width, int height) { w = width; h = height; name = ""; }
		public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { this.format = format; }

		// Reads the PNG or JPEG header for the size; the pixels themselves are never needed here.
		public bool LoadImage(byte[] data) => LoadImage(data, false);
		public bool LoadImage(byte[] data, bool markNonReadable)
		{
			if (data == null || data.Length == 0) return false;
			try
			{
				StbImageSharp.ImageInfo? info = StbImageSharp.ImageInfo.FromStream(new MemoryStream(data));
				if (info == null) return false;
				w = info.Value.Width;
				h = info.Value.Height;
				format = info.Value.ColorComponents == StbImageSharp.ColorComponents.RedGreenBlue ? TextureFormat.RGB24 : TextureFormat.RGBA32;
				return true;
			}
			catch (Exception) { return false; }
		}

		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; }

		// pivot is given normalised (0..1) and kept as Unity reports it, in pixels from the rect's corner.
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
			new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = "" };
	}

	public static class GL
	{
		public const int TRIANGLES = 4, TRIANGLE_STRIP = 5, QUADS = 7, LINES = 1, LINE_STRIP = 2;
		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void MultMatrix(Matrix4x4 m) { }
		public static void LoadOrtho() { }
		public static void LoadIdentity() { }
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Color(Color c) { }
		public static void Vertex3(float x, float y, float z) { }
		public static void Vertex(Vector3 v) { }
	}

	public enum ScaleMode { StretchToFill = 0, ScaleAndCrop = 1, ScaleToFit = 2 }

	public static class GUI
	{
		public static Color color = Color.white;
		public static void DrawTexture(Rect position, Texture image) { }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
	}
}
