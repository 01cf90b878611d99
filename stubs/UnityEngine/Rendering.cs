// Part of a plain stand-in for the Unity engine, written for this project: meshes, renderers, materials,
// shaders, textures, sprites, GL and GUI drawing. Nothing is drawn; members keep the values set on them.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.Rendering
{
	public enum BlendMode { Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5, OneMinusSrcColor = 6, DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10 }
	public enum CullMode { Off = 0, Front = 1, Back = 2 }
}

namespace UnityEngine
{
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

	public class Mesh : Object
	{
		Vector3[] verts = new Vector3[0];
		Vector3[] norms = new Vector3[0];
		Vector2[] uvs = new Vector2[0];
		int[] tris = new int[0];
		Bounds localBounds;
		[NonSerialized] internal int version;

		public Mesh() { name = ""; }

		// The getters return copies, as Unity's do.
		public Vector3[] vertices { get => (Vector3[])verts.Clone(); set { verts = Copy(value); version++; RecalculateBounds(); } }
		/// <summary>
		/// Any length is kept; Unity rejects normals or uv arrays whose length differs from the
		/// vertex count.
		/// </summary>
		public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = Copy(value); }
		public Vector2[] uv { get => (Vector2[])uvs.Clone(); set => uvs = Copy(value); }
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
		public Bounds bounds { get => localBounds; set => localBounds = value; }

		internal Vector3[] VerticesNoCopy => verts;
		internal int[] TrianglesNoCopy => tris;

		static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();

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
			// Hands out the shared mesh itself; Unity's first get duplicates an assigned shared
			// mesh, so edits through it leave other users alone.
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

		// The first get makes this renderer its own copies of the shared materials, as Unity does.
		public Material material
		{
			get { Instance(); return sharedMaterial; }
			set => sharedMaterial = value;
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
			// Any name yields a shader; Unity's Find gives null for one it cannot find.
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

		Material() { }
		public Material(Shader shader) { this.shader = shader; name = ""; }
		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			foreach (var p in source.properties) properties[p.Key] = p.Value;
		}

		T Get<T>(string key, T fallback) => properties.TryGetValue(key, out object v) && v is T t ? t : fallback;

		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

		public void SetColor(string key, Color c) => properties[key] = c;
		public Color GetColor(string key) => Get(key, key == "_Color" ? Color.white : new Color(0, 0, 0, 0));
		public void SetInt(string key, int i) => properties[key] = i;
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
	}

	public class Texture2D : Texture
	{
		Texture2D() { }
		public Texture2D(int width, int height) { w = width; h = height; name = ""; }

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
				return true;
			}
			catch (Exception) { return false; }
		}
	}

	public class Sprite : Object
	{
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
		/// <summary>
		/// The texture, rect, pivot and pixels per unit are dropped; Unity's sprite keeps them.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
			new Sprite { name = "" };
	}

	public static class GL
	{
		public const int LINES = 1;
		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void MultMatrix(Matrix4x4 m) { }
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Color(Color c) { }
		public static void Vertex3(float x, float y, float z) { }
	}

	public static class GUI
	{
		public static void DrawTexture(Rect position, Texture image) { }
	}
}
