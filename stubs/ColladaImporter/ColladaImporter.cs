// Replacement for the outside COLLADA importer used by FileImport.cs; written for this project.
// Reads the meshes of a COLLADA 1.4 (.dae) text into an "ImportedColladaScene" GameObject with one
// child per geometry, each with a MeshFilter and a MeshRenderer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

public static class ColladaImporter
{
	private const string ROOT_NAME = "ImportedColladaScene";
	private const string DEFAULT_SHADER = "Standard";
	private const int MAX_NODE_DEPTH = 64;
	private static readonly char[] SEPARATORS = { ' ', '\t', '\r', '\n' };

	/// <summary>
	/// Builds the scene of daeText. The root gets the given rotation, scale and position.
	/// convertAxes turns COLLADA's right-handed axes with the file's up_axis into Unity's left-handed
	/// Y-up ones: Z_UP (x, y, z) becomes (-x, z, -y), and Y_UP becomes (-x, y, z). For a Z_UP file
	/// with x east and y north this puts north at -z and east at -x, the compass PlaneData measures
	/// dip directions with (0 towards -z, 270 towards +x). Triangle winding is reversed with the mirror so faces keep their front side.
	/// Positions are always scaled by the file's unit to metres. shaderName picks the shader of the
	/// new materials; empty means "Standard". Only instanced geometries of the scene are built, with
	/// their node transforms baked into the vertices; a file without a scene gets every geometry.
	/// </summary>
	public static GameObject Import(string daeText, Quaternion rotation, Vector3 scale, Vector3 position, bool convertAxes, string shaderName)
	{
		XmlDocument doc = new XmlDocument();
		// A null resolver stops external entities and DTDs from being fetched while parsing.
		doc.XmlResolver = null;
		doc.LoadXml(daeText);
		XmlElement collada = doc.DocumentElement;

		// COLLADA urls are "#id" and ids are unique in the document.
		Dictionary<string, XmlElement> ids = new Dictionary<string, XmlElement>();
		foreach (XmlNode n in doc.SelectNodes("//*[@id]")) {
			XmlElement e = (XmlElement)n;
			string id = e.GetAttribute("id");
			if (!ids.ContainsKey(id)) {
				ids[id] = e;
			}
		}

		double[] toUnity = AxesMatrix(Child(collada, "asset"), convertAxes);

		// Every geometry placed in the scene, with the node transform it is placed with.
		List<KeyValuePair<XmlElement, double[]>> instances = new List<KeyValuePair<XmlElement, double[]>>();
		XmlElement visualScene = FindVisualScene(collada, ids);
		if (visualScene != null) {
			foreach (XmlElement node in Children(visualScene, "node")) {
				VisitNode(node, Identity(), ids, instances, 0);
			}
		}
		if (instances.Count == 0) {
			XmlElement library = Child(collada, "library_geometries");
			if (library != null) {
				foreach (XmlElement geometry in Children(library, "geometry")) {
					instances.Add(new KeyValuePair<XmlElement, double[]>(geometry, Identity()));
				}
			}
		}

		Shader shader = null;
		if (!string.IsNullOrEmpty(shaderName)) {
			shader = Shader.Find(shaderName);
		}
		if (shader == null) {
			shader = Shader.Find(DEFAULT_SHADER);
		}

		GameObject root = new GameObject(ROOT_NAME);
		Dictionary<XmlElement, RawMesh> parsed = new Dictionary<XmlElement, RawMesh>();
		foreach (KeyValuePair<XmlElement, double[]> instance in instances) {
			XmlElement geometry = instance.Key;
			RawMesh raw;
			if (!parsed.TryGetValue(geometry, out raw)) {
				raw = ReadGeometry(geometry, ids);
				parsed[geometry] = raw;
			}
			// An empty mesh would still add bounds at the origin to the model, so it is left out.
			if (raw == null || raw.triangles.Count == 0) {
				continue;
			}

			string name = geometry.GetAttribute("name");
			if (string.IsNullOrEmpty(name)) {
				name = geometry.GetAttribute("id");
			}
			if (string.IsNullOrEmpty(name)) {
				name = "geometry";
			}

			GameObject child = new GameObject(name);
			child.transform.SetParent(root.transform, false);
			MeshFilter mf = child.AddComponent<MeshFilter>();
			mf.mesh = BuildMesh(raw, Multiply(toUnity, instance.Value), name);
			MeshRenderer mr = child.AddComponent<MeshRenderer>();
			mr.material = new Material(shader);
		}

		root.transform.position = position;
		root.transform.rotation = rotation;
		root.transform.localScale = scale;
		return root;
	}

	/// <summary>
	/// Mesh data as read from the file, still in COLLADA's axes. Each vertex is one distinct
	/// combination of position, normal and texcoord indices of a primitive.
	/// </summary>
	private class RawMesh
	{
		public List<double> positions = new List<double>();
		public List<double> normals = new List<double>();
		public List<float> uvs = new List<float>();
		public List<int> triangles = new List<int>();
		public bool hasNormals = true;
		public bool hasUVs = false;
	}

	/// <summary>A float_array read through its accessor: item i is values[offset + i·stride ...].</summary>
	private class Source
	{
		public double[] values;
		public int offset;
		public int stride = 1;

		public double Get(int index, int component)
		{
			return values[offset + index * stride + component];
		}
	}

	/// <summary>Where one primitive takes a position, a normal or a texcoord from.</summary>
	private class Channel
	{
		public Source source;
		// Which index of each corner's group of indices it reads. A channel given by <vertices>
		// reads the VERTEX index.
		public int offset;
	}

	// ---- scene ----

	private static XmlElement FindVisualScene(XmlElement collada, Dictionary<string, XmlElement> ids)
	{
		XmlElement scene = Child(collada, "scene");
		if (scene != null) {
			XmlElement instance = Child(scene, "instance_visual_scene");
			if (instance != null) {
				XmlElement target = Resolve(instance.GetAttribute("url"), ids);
				if (target != null) {
					return target;
				}
			}
		}
		XmlElement library = Child(collada, "library_visual_scenes");
		return library != null ? Child(library, "visual_scene") : null;
	}

	private static void VisitNode(XmlElement node, double[] parent, Dictionary<string, XmlElement> ids, List<KeyValuePair<XmlElement, double[]>> instances, int depth)
	{
		// instance_node may refer back to an ancestor; the depth limit stops such a loop.
		if (depth > MAX_NODE_DEPTH) {
			return;
		}
		double[] world = Multiply(parent, NodeTransform(node));
		foreach (XmlNode n in node.ChildNodes) {
			XmlElement e = n as XmlElement;
			if (e == null) {
				continue;
			}
			if (e.LocalName == "instance_geometry") {
				XmlElement geometry = Resolve(e.GetAttribute("url"), ids);
				if (geometry != null && geometry.LocalName == "geometry") {
					instances.Add(new KeyValuePair<XmlElement, double[]>(geometry, world));
				}
			} else if (e.LocalName == "node") {
				VisitNode(e, world, ids, instances, depth + 1);
			} else if (e.LocalName == "instance_node") {
				XmlElement target = Resolve(e.GetAttribute("url"), ids);
				if (target != null && target.LocalName == "node") {
					VisitNode(target, world, ids, instances, depth + 1);
				}
			}
		}
	}

	/// <summary>The node's matrix, translate, rotate and scale elements, applied in file order.</summary>
	private static double[] NodeTransform(XmlElement node)
	{
		double[] m = Identity();
		foreach (XmlNode n in node.ChildNodes) {
			XmlElement e = n as XmlElement;
			if (e == null) {
				continue;
			}
			double[] v;
			switch (e.LocalName) {
				case "matrix":
					// Written row by row, like this class's own matrices.
					v = ParseDoubles(e.InnerText);
					if (v.Length >= 16) {
						double[] t = new double[16];
						Array.Copy(v, t, 16);
						m = Multiply(m, t);
					}
					break;
				case "translate":
					v = ParseDoubles(e.InnerText);
					if (v.Length >= 3) {
						double[] t = Identity();
						t[3] = v[0];
						t[7] = v[1];
						t[11] = v[2];
						m = Multiply(m, t);
					}
					break;
				case "scale":
					v = ParseDoubles(e.InnerText);
					if (v.Length >= 3) {
						double[] t = Identity();
						t[0] = v[0];
						t[5] = v[1];
						t[10] = v[2];
						m = Multiply(m, t);
					}
					break;
				case "rotate":
					v = ParseDoubles(e.InnerText);
					if (v.Length >= 4) {
						m = Multiply(m, AxisAngle(v[0], v[1], v[2], v[3] * Math.PI / 180.0));
					}
					break;
			}
		}
		return m;
	}

	/// <summary>
	/// From the file's axes and unit to Unity's: the unit scale, then the up axis turned to +y, then
	/// x negated for the change of handedness.
	/// </summary>
	private static double[] AxesMatrix(XmlElement asset, bool convertAxes)
	{
		double meter = 1.0;
		string upAxis = "Y_UP";
		if (asset != null) {
			XmlElement unit = Child(asset, "unit");
			if (unit != null && unit.HasAttribute("meter")) {
				double parsed;
				if (double.TryParse(unit.GetAttribute("meter"), NumberStyles.Float, CultureInfo.InvariantCulture, out parsed) && parsed > 0.0) {
					meter = parsed;
				}
			}
			XmlElement up = Child(asset, "up_axis");
			if (up != null) {
				upAxis = up.InnerText.Trim();
			}
		}

		double[] m = Identity();
		m[0] = meter;
		m[5] = meter;
		m[10] = meter;
		if (!convertAxes) {
			return m;
		}

		double[] turn = Identity();
		if (upAxis == "Z_UP") {
			// (x, y, z) -> (x, z, -y)
			turn[5] = 0.0; turn[6] = 1.0;
			turn[9] = -1.0; turn[10] = 0.0;
		} else if (upAxis == "X_UP") {
			// (x, y, z) -> (-y, x, z)
			turn[0] = 0.0; turn[1] = -1.0;
			turn[4] = 1.0; turn[5] = 0.0;
		}
		double[] mirror = Identity();
		mirror[0] = -1.0;
		return Multiply(mirror, Multiply(turn, m));
	}

	// ---- geometry ----

	/// <summary>Reads every triangles, polylist and polygons element of a geometry's mesh.</summary>
	private static RawMesh ReadGeometry(XmlElement geometry, Dictionary<string, XmlElement> ids)
	{
		XmlElement mesh = Child(geometry, "mesh");
		if (mesh == null) {
			return null;
		}
		Dictionary<XmlElement, Source> sources = new Dictionary<XmlElement, Source>();
		RawMesh raw = new RawMesh();
		int primitives = 0;
		foreach (XmlNode n in mesh.ChildNodes) {
			XmlElement e = n as XmlElement;
			if (e == null) {
				continue;
			}
			if (e.LocalName == "triangles" || e.LocalName == "polylist" || e.LocalName == "polygons") {
				ReadPrimitive(e, raw, ids, sources);
				primitives++;
			}
		}
		if (primitives == 0) {
			raw.hasNormals = false;
		}
		return raw;
	}

	private static void ReadPrimitive(XmlElement primitive, RawMesh raw, Dictionary<string, XmlElement> ids, Dictionary<XmlElement, Source> sources)
	{
		Channel position = null;
		Channel normal = null;
		Channel texcoord = null;
		int texcoordSet = int.MaxValue;
		Channel vertexNormal = null;
		Channel vertexTexcoord = null;
		int maxOffset = 0;

		foreach (XmlElement input in Children(primitive, "input")) {
			int offset = ParseInt(input.GetAttribute("offset"), 0);
			maxOffset = Math.Max(maxOffset, offset);
			string semantic = input.GetAttribute("semantic");
			XmlElement target = Resolve(input.GetAttribute("source"), ids);
			if (target == null) {
				continue;
			}
			if (semantic == "VERTEX") {
				// <vertices> gives the position, and may give a normal or texcoord per vertex.
				foreach (XmlElement vInput in Children(target, "input")) {
					Channel c = MakeChannel(Resolve(vInput.GetAttribute("source"), ids), offset, sources);
					if (c == null) {
						continue;
					}
					string vSemantic = vInput.GetAttribute("semantic");
					if (vSemantic == "POSITION") {
						position = c;
					} else if (vSemantic == "NORMAL" && vertexNormal == null) {
						vertexNormal = c;
					} else if (vSemantic == "TEXCOORD" && vertexTexcoord == null) {
						vertexTexcoord = c;
					}
				}
			} else if (semantic == "NORMAL") {
				if (normal == null) {
					normal = MakeChannel(target, offset, sources);
				}
			} else if (semantic == "TEXCOORD") {
				// The lowest set is used; without set attributes, the first one.
				int set = ParseInt(input.GetAttribute("set"), int.MaxValue - 1);
				if (set < texcoordSet) {
					Channel c = MakeChannel(target, offset, sources);
					if (c != null) {
						texcoord = c;
						texcoordSet = set;
					}
				}
			}
		}
		if (normal == null) {
			normal = vertexNormal;
		}
		if (texcoord == null) {
			texcoord = vertexTexcoord;
		}
		if (position == null) {
			return;
		}
		int stride = maxOffset + 1;

		if (normal == null) {
			raw.hasNormals = false;
		}
		if (texcoord != null) {
			raw.hasUVs = true;
		}

		// Corners that share all their indices share a vertex. The table is per primitive, since
		// another primitive may index other sources.
		Dictionary<ValueTuple<int, int, int>, int> vertexOf = new Dictionary<ValueTuple<int, int, int>, int>();
		if (primitive.LocalName == "triangles") {
			XmlElement pElement = Child(primitive, "p");
			if (pElement != null) {
				int[] p = ParseInts(pElement.InnerText);
				int corners = p.Length / stride;
				for (int c = 0; c + 2 < corners; c += 3) {
					AddPolygon(raw, p, c, 3, stride, position, normal, texcoord, vertexOf);
				}
			}
		} else if (primitive.LocalName == "polylist") {
			XmlElement pElement = Child(primitive, "p");
			XmlElement vcountElement = Child(primitive, "vcount");
			if (pElement != null && vcountElement != null) {
				int[] p = ParseInts(pElement.InnerText);
				int[] vcount = ParseInts(vcountElement.InnerText);
				int start = 0;
				foreach (int count in vcount) {
					if ((start + count) * stride > p.Length) {
						break;
					}
					AddPolygon(raw, p, start, count, stride, position, normal, texcoord, vertexOf);
					start += count;
				}
			}
		} else {
			// <polygons>: one <p> per polygon; holes (<ph>) are ignored.
			foreach (XmlElement pElement in Children(primitive, "p")) {
				int[] p = ParseInts(pElement.InnerText);
				AddPolygon(raw, p, 0, p.Length / stride, stride, position, normal, texcoord, vertexOf);
			}
		}
	}

	/// <summary>
	/// Adds the polygon whose count corners start at corner first of p, as a fan from its first
	/// corner: (0, 1, 2), (0, 2, 3), ... in the file's winding.
	/// </summary>
	private static void AddPolygon(RawMesh raw, int[] p, int first, int count, int stride, Channel position, Channel normal, Channel texcoord, Dictionary<ValueTuple<int, int, int>, int> vertexOf)
	{
		if (count < 3) {
			return;
		}
		int v0 = AddVertex(raw, p, first * stride, position, normal, texcoord, vertexOf);
		int previous = AddVertex(raw, p, (first + 1) * stride, position, normal, texcoord, vertexOf);
		for (int k = 2; k < count; k++) {
			int current = AddVertex(raw, p, (first + k) * stride, position, normal, texcoord, vertexOf);
			raw.triangles.Add(v0);
			raw.triangles.Add(previous);
			raw.triangles.Add(current);
			previous = current;
		}
	}

	private static int AddVertex(RawMesh raw, int[] p, int corner, Channel position, Channel normal, Channel texcoord, Dictionary<ValueTuple<int, int, int>, int> vertexOf)
	{
		int pi = p[corner + position.offset];
		int ni = normal != null ? p[corner + normal.offset] : 0;
		int ti = texcoord != null ? p[corner + texcoord.offset] : 0;
		ValueTuple<int, int, int> key = new ValueTuple<int, int, int>(pi, ni, ti);
		int index;
		if (vertexOf.TryGetValue(key, out index)) {
			return index;
		}

		index = raw.positions.Count / 3;
		raw.positions.Add(position.source.Get(pi, 0));
		raw.positions.Add(position.source.Get(pi, 1));
		raw.positions.Add(position.source.Get(pi, 2));
		if (normal != null) {
			raw.normals.Add(normal.source.Get(ni, 0));
			raw.normals.Add(normal.source.Get(ni, 1));
			raw.normals.Add(normal.source.Get(ni, 2));
		} else {
			raw.normals.Add(0.0);
			raw.normals.Add(0.0);
			raw.normals.Add(0.0);
		}
		if (texcoord != null) {
			raw.uvs.Add((float)texcoord.source.Get(ti, 0));
			raw.uvs.Add((float)texcoord.source.Get(ti, 1));
		} else {
			raw.uvs.Add(0f);
			raw.uvs.Add(0f);
		}
		vertexOf[key] = index;
		return index;
	}

	private static Channel MakeChannel(XmlElement sourceElement, int offset, Dictionary<XmlElement, Source> sources)
	{
		Source s = ReadSource(sourceElement, sources);
		if (s == null) {
			return null;
		}
		Channel c = new Channel();
		c.source = s;
		c.offset = offset;
		return c;
	}

	/// <summary>A &lt;source&gt; with its float_array and technique_common accessor, read once.</summary>
	private static Source ReadSource(XmlElement element, Dictionary<XmlElement, Source> sources)
	{
		if (element == null || element.LocalName != "source") {
			return null;
		}
		Source s;
		if (sources.TryGetValue(element, out s)) {
			return s;
		}
		XmlElement array = Child(element, "float_array");
		if (array == null) {
			return null;
		}
		s = new Source();
		s.values = ParseDoubles(array.InnerText);
		XmlElement technique = Child(element, "technique_common");
		XmlElement accessor = technique != null ? Child(technique, "accessor") : null;
		if (accessor != null) {
			s.stride = Math.Max(1, ParseInt(accessor.GetAttribute("stride"), 1));
			s.offset = ParseInt(accessor.GetAttribute("offset"), 0);
		}
		sources[element] = s;
		return s;
	}

	/// <summary>
	/// The Unity mesh of one placed geometry: positions through m, normals through its cofactor
	/// matrix (the inverse transpose up to scale), and the winding reversed when m mirrors.
	/// </summary>
	private static Mesh BuildMesh(RawMesh raw, double[] m, string name)
	{
		int count = raw.positions.Count / 3;
		Vector3[] vertices = new Vector3[count];
		Vector3[] normals = raw.hasNormals ? new Vector3[count] : null;
		Vector2[] uv = raw.hasUVs ? new Vector2[count] : null;

		double det = m[0] * (m[5] * m[10] - m[6] * m[9])
			- m[1] * (m[4] * m[10] - m[6] * m[8])
			+ m[2] * (m[4] * m[9] - m[5] * m[8]);
		double sign = det < 0.0 ? -1.0 : 1.0;
		double[] cof = {
			m[5] * m[10] - m[6] * m[9], m[6] * m[8] - m[4] * m[10], m[4] * m[9] - m[5] * m[8],
			m[2] * m[9] - m[1] * m[10], m[0] * m[10] - m[2] * m[8], m[1] * m[8] - m[0] * m[9],
			m[1] * m[6] - m[2] * m[5], m[2] * m[4] - m[0] * m[6], m[0] * m[5] - m[1] * m[4]
		};

		for (int i = 0; i < count; i++) {
			double x = raw.positions[3 * i];
			double y = raw.positions[3 * i + 1];
			double z = raw.positions[3 * i + 2];
			vertices[i] = new Vector3(
				(float)(m[0] * x + m[1] * y + m[2] * z + m[3]),
				(float)(m[4] * x + m[5] * y + m[6] * z + m[7]),
				(float)(m[8] * x + m[9] * y + m[10] * z + m[11]));
			if (normals != null) {
				double nx = raw.normals[3 * i];
				double ny = raw.normals[3 * i + 1];
				double nz = raw.normals[3 * i + 2];
				double tx = sign * (cof[0] * nx + cof[1] * ny + cof[2] * nz);
				double ty = sign * (cof[3] * nx + cof[4] * ny + cof[5] * nz);
				double tz = sign * (cof[6] * nx + cof[7] * ny + cof[8] * nz);
				double length = Math.Sqrt(tx * tx + ty * ty + tz * tz);
				if (length > 0.0) {
					tx /= length;
					ty /= length;
					tz /= length;
				}
				normals[i] = new Vector3((float)tx, (float)ty, (float)tz);
			}
			if (uv != null) {
				uv[i] = new Vector2(raw.uvs[2 * i], raw.uvs[2 * i + 1]);
			}
		}

		int[] triangles = raw.triangles.ToArray();
		if (det < 0.0) {
			for (int t = 0; t + 2 < triangles.Length; t += 3) {
				int swap = triangles[t + 1];
				triangles[t + 1] = triangles[t + 2];
				triangles[t + 2] = swap;
			}
		}

		Mesh mesh = new Mesh();
		mesh.name = name;
		mesh.vertices = vertices;
		if (normals != null) {
			mesh.normals = normals;
		}
		if (uv != null) {
			mesh.uv = uv;
		}
		mesh.triangles = triangles;
		if (normals == null) {
			mesh.RecalculateNormals();
		}
		mesh.RecalculateBounds();
		return mesh;
	}

	// ---- small helpers ----

	private static XmlElement Child(XmlNode parent, string localName)
	{
		foreach (XmlNode n in parent.ChildNodes) {
			if (n.NodeType == XmlNodeType.Element && n.LocalName == localName) {
				return (XmlElement)n;
			}
		}
		return null;
	}

	private static List<XmlElement> Children(XmlNode parent, string localName)
	{
		List<XmlElement> found = new List<XmlElement>();
		foreach (XmlNode n in parent.ChildNodes) {
			if (n.NodeType == XmlNodeType.Element && n.LocalName == localName) {
				found.Add((XmlElement)n);
			}
		}
		return found;
	}

	private static XmlElement Resolve(string url, Dictionary<string, XmlElement> ids)
	{
		if (string.IsNullOrEmpty(url)) {
			return null;
		}
		XmlElement e;
		return ids.TryGetValue(url.StartsWith("#") ? url.Substring(1) : url, out e) ? e : null;
	}

	private static double[] ParseDoubles(string text)
	{
		string[] parts = text.Split(SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
		double[] values = new double[parts.Length];
		for (int i = 0; i < parts.Length; i++) {
			values[i] = double.Parse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture);
		}
		return values;
	}

	private static int[] ParseInts(string text)
	{
		string[] parts = text.Split(SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
		int[] values = new int[parts.Length];
		for (int i = 0; i < parts.Length; i++) {
			values[i] = int.Parse(parts[i], NumberStyles.Integer, CultureInfo.InvariantCulture);
		}
		return values;
	}

	private static int ParseInt(string text, int fallback)
	{
		int value;
		return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : fallback;
	}

	// 4×4 matrices are double[16], row by row; a point p becomes M·p.

	private static double[] Identity()
	{
		return new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
	}

	private static double[] Multiply(double[] a, double[] b)
	{
		double[] r = new double[16];
		for (int row = 0; row < 4; row++) {
			for (int col = 0; col < 4; col++) {
				double sum = 0.0;
				for (int k = 0; k < 4; k++) {
					sum += a[row * 4 + k] * b[k * 4 + col];
				}
				r[row * 4 + col] = sum;
			}
		}
		return r;
	}

	/// <summary>Rotation by angle (radians) about the axis, counter-clockwise looking down the axis.</summary>
	private static double[] AxisAngle(double x, double y, double z, double angle)
	{
		double length = Math.Sqrt(x * x + y * y + z * z);
		if (length == 0.0) {
			return Identity();
		}
		x /= length;
		y /= length;
		z /= length;
		double c = Math.Cos(angle);
		double s = Math.Sin(angle);
		double t = 1.0 - c;
		return new double[] {
			t * x * x + c,     t * x * y - s * z, t * x * z + s * y, 0,
			t * x * y + s * z, t * y * y + c,     t * y * z - s * x, 0,
			t * x * z - s * y, t * y * z + s * x, t * z * z + c,     0,
			0, 0, 0, 1
		};
	}
}
