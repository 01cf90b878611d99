// Replacement for the outside COLLADA importer used by FileImport.cs; written for this project.
// Reads the meshes that the scene's nodes place in a COLLADA 1.4 (.dae) text into an
// "ImportedColladaScene" GameObject with one child per placed geometry, each with a MeshFilter and a
// MeshRenderer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using UnityEngine;
using Matrix = System.Numerics.Matrix4x4;

public static class ColladaImporter
{
	private static readonly char[] SEPARATORS = { ' ', '\t', '\r', '\n' };

	/// <summary>A float_array read through its accessor: item i starts at values[offset + i·stride].</summary>
	private class Source
	{
		public float[] values;
		public int offset;
		public int stride = 1;

		public float Get(int index, int component)
		{
			return values[offset + index * stride + component];
		}
	}

	/// <summary>
	/// Builds one child per instance_geometry (triangles and polylist only) of the nodes of the
	/// visual scene that the file's scene names, under a root with the given rotation, scale and
	/// position. Each geometry is placed by its nodes' transforms composed down the tree (instance_node
	/// included), then scaled to metres by the asset's unit. convertAxes then turns COLLADA's
	/// right-handed axes into Unity's left-handed Y-up ones: Z_UP (x, y, z) becomes (-x, z, -y), any
	/// other up axis (-x, y, z). For a Z_UP file with x east and y north this puts north at -z and east
	/// at -x, the compass PlaneData measures dip directions with. A mirror, of the axes or of a node,
	/// reverses the triangle winding so faces keep their front side. The last argument is ignored.
	/// </summary>
	public static GameObject Import(string daeText, Quaternion rotation, Vector3 scale, Vector3 position, bool convertAxes, string shaderName)
	{
		XmlDocument doc = new XmlDocument();
		// A null resolver stops external entities and DTDs from being fetched while parsing.
		doc.XmlResolver = null;
		doc.LoadXml(daeText);

		// COLLADA urls are "#id".
		Dictionary<string, XmlElement> ids = new Dictionary<string, XmlElement>();
		foreach (XmlNode n in doc.SelectNodes("//*[@id]")) {
			ids[((XmlElement)n).GetAttribute("id")] = (XmlElement)n;
		}
		XmlElement asset = Children(doc.DocumentElement, "asset").FirstOrDefault();
		XmlElement upAxis = asset != null ? Children(asset, "up_axis").FirstOrDefault() : null;
		bool zUp = upAxis != null && upAxis.InnerText.Trim() == "Z_UP";
		XmlElement unit = asset != null ? Children(asset, "unit").FirstOrDefault() : null;
		float meter = unit != null && unit.HasAttribute("meter") ? float.Parse(unit.GetAttribute("meter"), CultureInfo.InvariantCulture) : 1f;

		GameObject root = new GameObject("ImportedColladaScene");
		foreach (XmlElement scene in Children(doc.DocumentElement, "scene")) {
			foreach (XmlElement instance in Children(scene, "instance_visual_scene")) {
				foreach (XmlElement node in Children(Resolve(instance.GetAttribute("url"), ids), "node")) {
					AddNode(node, Matrix.CreateScale(meter), root, ids, convertAxes, zUp);
				}
			}
		}

		root.transform.position = position;
		root.transform.rotation = rotation;
		root.transform.localScale = scale;
		return root;
	}

	/// <summary>
	/// Adds the geometries that a node and its child nodes place. System.Numerics matrices act on
	/// row vectors, so a COLLADA matrix is read transposed and each transform in a node is applied
	/// before the ones written ahead of it.
	/// </summary>
	private static void AddNode(XmlElement node, Matrix parent, GameObject root, Dictionary<string, XmlElement> ids, bool convertAxes, bool zUp)
	{
		Matrix local = Matrix.Identity;
		foreach (XmlElement t in Children(node, null)) {
			float[] f = t.LocalName == "matrix" || t.LocalName == "translate" || t.LocalName == "rotate" || t.LocalName == "scale" ? ParseFloats(t.InnerText) : null;
			if (t.LocalName == "matrix") {
				local = Matrix.Transpose(new Matrix(f[0], f[1], f[2], f[3], f[4], f[5], f[6], f[7], f[8], f[9], f[10], f[11], f[12], f[13], f[14], f[15])) * local;
			} else if (t.LocalName == "translate") {
				local = Matrix.CreateTranslation(f[0], f[1], f[2]) * local;
			} else if (t.LocalName == "rotate") {
				local = Matrix.CreateFromAxisAngle(System.Numerics.Vector3.Normalize(new System.Numerics.Vector3(f[0], f[1], f[2])), f[3] * Mathf.Deg2Rad) * local;
			} else if (t.LocalName == "scale") {
				local = Matrix.CreateScale(f[0], f[1], f[2]) * local;
			}
		}
		Matrix world = local * parent;
		foreach (XmlElement instance in Children(node, "instance_geometry")) {
			AddGeometry(Resolve(instance.GetAttribute("url"), ids), world, root, ids, convertAxes, zUp);
		}
		foreach (XmlElement child in Children(node, "node")) {
			AddNode(child, world, root, ids, convertAxes, zUp);
		}
		foreach (XmlElement instance in Children(node, "instance_node")) {
			AddNode(Resolve(instance.GetAttribute("url"), ids), world, root, ids, convertAxes, zUp);
		}
	}

	private static void AddGeometry(XmlElement geometry, Matrix world, GameObject root, Dictionary<string, XmlElement> ids, bool convertAxes, bool zUp)
	{
		List<Vector3> vertices = new List<Vector3>();
		List<Vector3> normals = new List<Vector3>();
		List<Vector2> uv = new List<Vector2>();
		bool hasNormals = true;
		bool hasUVs = false;
		foreach (XmlElement mesh in Children(geometry, "mesh")) {
			foreach (XmlElement primitive in Children(mesh, null)) {
				if (primitive.LocalName == "triangles" || primitive.LocalName == "polylist") {
					ReadPrimitive(primitive, ids, vertices, normals, uv, ref hasNormals, ref hasUVs);
				}
			}
		}
		// An empty mesh would still add bounds at the origin to the model, so it is left out.
		if (vertices.Count == 0) {
			return;
		}

		Matrix.Invert(world, out Matrix inverse);
		Matrix normalMatrix = Matrix.Transpose(inverse);
		for (int i = 0; i < vertices.Count; i++) {
			vertices[i] = ToUnity(Transform(vertices[i], world, false), convertAxes, zUp);
			normals[i] = ToUnity(Transform(normals[i], normalMatrix, true), convertAxes, zUp);
		}
		bool flip = convertAxes != world.GetDeterminant() < 0f;
		int[] triangles = new int[vertices.Count];
		for (int t = 0; t < triangles.Length; t += 3) {
			// Every corner has its own vertex; a mirror reverses the winding.
			triangles[t] = t;
			triangles[t + 1] = flip ? t + 2 : t + 1;
			triangles[t + 2] = flip ? t + 1 : t + 2;
		}

		Mesh m = new Mesh();
		m.vertices = vertices.ToArray();
		if (hasUVs) {
			m.uv = uv.ToArray();
		}
		m.triangles = triangles;
		if (hasNormals) {
			m.normals = normals.ToArray();
		} else {
			m.RecalculateNormals();
		}
		m.RecalculateBounds();

		string name = geometry.GetAttribute("name");
		GameObject child = new GameObject(name.Length > 0 ? name : geometry.GetAttribute("id"));
		child.transform.SetParent(root.transform, false);
		child.AddComponent<MeshFilter>().mesh = m;
		child.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
	}

	/// <summary>A point, or a normal (turned and made unit length again), through a node's matrix.</summary>
	private static Vector3 Transform(Vector3 v, Matrix m, bool normal)
	{
		System.Numerics.Vector3 n = new System.Numerics.Vector3(v.x, v.y, v.z);
		n = normal ? System.Numerics.Vector3.Normalize(System.Numerics.Vector3.TransformNormal(n, m)) : System.Numerics.Vector3.Transform(n, m);
		return new Vector3(n.X, n.Y, n.Z);
	}

	/// <summary>
	/// Adds the corners of a triangles or polylist element, polygons split as fans from their first
	/// corner, in the file's axes and winding.
	/// </summary>
	private static void ReadPrimitive(XmlElement primitive, Dictionary<string, XmlElement> ids, List<Vector3> vertices, List<Vector3> normals, List<Vector2> uv, ref bool hasNormals, ref bool hasUVs)
	{
		Source position = null, normal = null, texcoord = null;
		int positionOffset = 0, normalOffset = 0, texcoordOffset = 0, stride = 1;
		foreach (XmlElement input in Children(primitive, "input")) {
			int offset;
			int.TryParse(input.GetAttribute("offset"), NumberStyles.Integer, CultureInfo.InvariantCulture, out offset);
			stride = Math.Max(stride, offset + 1);
			XmlElement target = Resolve(input.GetAttribute("source"), ids);
			// <vertices> gives the position, and may give a normal or texcoord per vertex.
			List<XmlElement> inputs = input.GetAttribute("semantic") == "VERTEX" && target != null ? Children(target, "input") : new List<XmlElement> { input };
			foreach (XmlElement i in inputs) {
				Source s = ReadSource(Resolve(i.GetAttribute("source"), ids));
				string semantic = i.GetAttribute("semantic");
				if (s != null && semantic == "POSITION") {
					position = s;
					positionOffset = offset;
				} else if (s != null && semantic == "NORMAL" && normal == null) {
					normal = s;
					normalOffset = offset;
				} else if (s != null && semantic == "TEXCOORD" && texcoord == null) {
					texcoord = s;
					texcoordOffset = offset;
				}
			}
		}
		XmlElement pElement = Children(primitive, "p").FirstOrDefault();
		if (position == null || pElement == null) {
			return;
		}
		hasNormals &= normal != null;
		hasUVs |= texcoord != null;

		int[] p = ParseInts(pElement.InnerText);
		int corners = p.Length / stride;
		// A triangles element is a polylist whose polygons all have 3 corners.
		XmlElement vcountElement = Children(primitive, "vcount").FirstOrDefault();
		int[] vcount = vcountElement != null ? ParseInts(vcountElement.InnerText) : Enumerable.Repeat(3, corners / 3).ToArray();
		int first = 0;
		foreach (int count in vcount) {
			for (int k = 2; k < count; k++) {
				foreach (int corner in new int[] { first, first + k - 1, first + k }) {
					int c = corner * stride;
					int pi = p[c + positionOffset];
					vertices.Add(new Vector3(position.Get(pi, 0), position.Get(pi, 1), position.Get(pi, 2)));
					int ni = p[c + normalOffset];
					normals.Add(normal != null ? new Vector3(normal.Get(ni, 0), normal.Get(ni, 1), normal.Get(ni, 2)) : Vector3.zero);
					int ti = p[c + texcoordOffset];
					uv.Add(texcoord != null ? new Vector2(texcoord.Get(ti, 0), texcoord.Get(ti, 1)) : Vector2.zero);
				}
			}
			first += count;
		}
	}

	/// <summary>From the file's axes to Unity's; normals turn the same way, the change being a rotation and a mirror.</summary>
	private static Vector3 ToUnity(Vector3 v, bool convertAxes, bool zUp)
	{
		if (!convertAxes) {
			return v;
		}
		return zUp ? new Vector3(-v.x, v.z, -v.y) : new Vector3(-v.x, v.y, v.z);
	}

	/// <summary>A &lt;source&gt; with its float_array and technique_common accessor.</summary>
	private static Source ReadSource(XmlElement element)
	{
		XmlElement array = element != null ? Children(element, "float_array").FirstOrDefault() : null;
		if (array == null) {
			return null;
		}
		Source s = new Source();
		s.values = ParseFloats(array.InnerText);
		foreach (XmlElement accessor in Descendants(element, "accessor")) {
			int.TryParse(accessor.GetAttribute("stride"), NumberStyles.Integer, CultureInfo.InvariantCulture, out s.stride);
			int.TryParse(accessor.GetAttribute("offset"), NumberStyles.Integer, CultureInfo.InvariantCulture, out s.offset);
			s.stride = Math.Max(1, s.stride);
		}
		return s;
	}

	// ---- small helpers ----

	/// <summary>The child elements with that local name; all of them when localName is null.</summary>
	private static List<XmlElement> Children(XmlNode parent, string localName)
	{
		List<XmlElement> found = new List<XmlElement>();
		foreach (XmlNode n in parent.ChildNodes) {
			if (n.NodeType == XmlNodeType.Element && (localName == null || n.LocalName == localName)) {
				found.Add((XmlElement)n);
			}
		}
		return found;
	}

	private static IEnumerable<XmlElement> Descendants(XmlElement parent, string localName)
	{
		foreach (XmlNode n in parent.GetElementsByTagName("*")) {
			if (n.LocalName == localName) {
				yield return (XmlElement)n;
			}
		}
	}

	private static XmlElement Resolve(string url, Dictionary<string, XmlElement> ids)
	{
		XmlElement e;
		return ids.TryGetValue(url.StartsWith("#") ? url.Substring(1) : url, out e) ? e : null;
	}

	private static float[] ParseFloats(string text)
	{
		string[] parts = text.Split(SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
		return Array.ConvertAll(parts, t => float.Parse(t, NumberStyles.Float, CultureInfo.InvariantCulture));
	}

	private static int[] ParseInts(string text)
	{
		string[] parts = text.Split(SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
		return Array.ConvertAll(parts, t => int.Parse(t, NumberStyles.Integer, CultureInfo.InvariantCulture));
	}
}
