using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One start of the player in a data folder of its own, with the actions a user types and what
/// the screen shows. Site makes a small .kmz: a 20 m square dipping 30° to the east.
/// </summary>
public sealed class Session : IDisposable
{
	public readonly string Folder;
	public readonly StringWriter Output = new StringWriter();
	public readonly Player Player;
	readonly bool ownFolder;

	// A start in a new data folder, or in the folder of an earlier start (the next start of the program).
	public Session(string folder = null)
	{
		ownFolder = folder == null;
		Folder = folder ?? NewFolder();
		Player = new Player(Folder, Output);
	}

	public static string NewFolder()
	{
		string folder = Path.Combine(Path.GetTempPath(), "outcrop-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		return folder;
	}

	public void Do(params string[] actions)
	{
		foreach (string a in actions) Player.Do(a);
	}

	public string Screen()
	{
		int start = Output.GetStringBuilder().Length;
		Player.Do("screen");
		return Output.ToString().Substring(start);
	}

	public void Import(string kmz) => Do("press Import", "type FileName " + kmz, "press OK", "wait 3");

	public GameObject Find(string name) => Player.Find(name);

	// Where a point of the scene is on the screen, for a click.
	public static string At(Vector3 world) => Pixel(Camera.main.WorldToScreenPoint(world));

	// A UI object's position is already in screen pixels.
	public static string Pixel(Vector3 p) => Mathf.Round(p.x) + " " + Mathf.Round(p.y);

	// The screen point over the model at a fraction of its half-width east and half-length north
	// of its centre (from -1 to 1), found by a ray from above.
	public static string OnModel(float east, float north)
	{
		Bounds b = GameObject.Find("ImportedColladaScene").GetComponentInChildren<MeshRenderer>().bounds;
		var above = new Vector3(b.center.x - east * b.extents.x, 100f, b.center.z - north * b.extents.z);
		Physics.Raycast(new Ray(above, Vector3.down), out RaycastHit hit, 200f, 1 << LayerMask.NameToLayer("Model"));
		return At(hit.point);
	}

	public static PlaneData[] Samples() => GameObject.Find("Samples").GetComponentsInChildren<PlaneData>(true);

	// A 20 m square over x and y from -10 to 10 (east, north), as a 3×3 grid: "east" dips 30° east,
	// "north" 30° north; "ridge" dips 30° west and east either side of a crest along x = 0, "fold"
	// 30° south and north either side of a crest along y = 0. In inches, the vertices are stored moved
	// and turned back, under nodes that move them by (100, 200, 0) and turn them a quarter about z.
	// With upNormals the file gives every vertex a normal straight up.
	public string Site(string name = "site", string shape = "east", bool inches = false, bool upNormals = false)
	{
		float t = Mathf.Tan(30f * Mathf.Deg2Rad);
		var positions = new StringBuilder();
		var triangles = new StringBuilder();
		for (int j = 0; j < 3; j++)
			for (int i = 0; i < 3; i++)
			{
				float x = 10 * i - 10, y = 10 * j - 10;
				float z = -t * (shape == "east" ? x : shape == "north" ? y : shape == "ridge" ? Mathf.Abs(x) : Mathf.Abs(y));
				if (inches) (x, y, z) = (y / 0.0254f - 200f, 100f - x / 0.0254f, z / 0.0254f);
				positions.Append(FormattableString.Invariant($"{x} {y} {z} "));
				int v = 3 * j + i;
				if (i < 2 && j < 2) triangles.Append($"{v} {v + 1} {v + 4} {v} {v + 4} {v + 3} ");
			}
		string dae = "<?xml version=\"1.0\"?><COLLADA xmlns=\"http://www.collada.org/2005/11/COLLADASchema\" version=\"1.4.1\">"
			+ "<asset><unit meter=\"" + (inches ? "0.0254" : "1") + "\"/><up_axis>Z_UP</up_axis></asset><library_geometries><geometry id=\"g\" name=\"slope\"><mesh>"
			+ Source("p", positions.ToString()) + (upNormals ? Source("nm", string.Concat(System.Linq.Enumerable.Repeat("0 0 1 ", 9))) : "")
			+ "<vertices id=\"v\"><input semantic=\"POSITION\" source=\"#p\"/>" + (upNormals ? "<input semantic=\"NORMAL\" source=\"#nm\"/>" : "") + "</vertices>"
			+ "<triangles count=\"8\"><input semantic=\"VERTEX\" source=\"#v\" offset=\"0\"/><p>" + triangles + "</p></triangles></mesh></geometry></library_geometries>"
			+ "<library_visual_scenes><visual_scene id=\"s\"><node id=\"n\">" + (inches ? "<translate>100 200 0</translate><node><matrix>0 -1 0 0 1 0 0 0 0 0 1 0 0 0 0 1</matrix><instance_geometry url=\"#g\"/></node>" : "<instance_geometry url=\"#g\"/>") + "</node></visual_scene></library_visual_scenes>"
			+ "<scene><instance_visual_scene url=\"#s\"/></scene></COLLADA>";
		string kml = "<?xml version=\"1.0\"?><kml xmlns=\"http://earth.google.com/kml/2.1\"><Placemark><Model><altitudeMode>relativeToGround</altitudeMode>"
			+ "<Location><longitude>151.2</longitude><latitude>-33.9</latitude><altitude>12.5</altitude></Location></Model></Placemark></kml>";
		string path = Path.Combine(Folder, name + ".kmz");
		File.Delete(path);
		using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
		{
			Entry(zip, "model.dae", Encoding.UTF8.GetBytes(dae));
			Entry(zip, "doc.kml", Encoding.UTF8.GetBytes(kml));
			Entry(zip, "model.jpg", Png);
		}
		return path;
	}

	// A COLLADA source of nine points, x y z each.
	static string Source(string id, string values) => "<source id=\"" + id + "\"><float_array id=\"" + id + "a\" count=\"27\">" + values + "</float_array><technique_common>"
		+ "<accessor source=\"#" + id + "a\" count=\"9\" stride=\"3\"><param name=\"X\" type=\"float\"/><param name=\"Y\" type=\"float\"/>"
		+ "<param name=\"Z\" type=\"float\"/></accessor></technique_common></source>";

	static void Entry(ZipArchive zip, string name, byte[] data)
	{
		using Stream s = zip.CreateEntry(name).Open();
		s.Write(data, 0, data.Length);
	}

	// A 1×1 grey PNG.
	public static readonly byte[] Png = Convert.FromBase64String(
		"iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGNoaGgAAAMEAYFL09IQAAAAAElFTkSuQmCC");

	public void Dispose()
	{
		if (ownFolder) Delete(Folder);
	}

	public static void Delete(string folder)
	{
		try { Directory.Delete(folder, true); } catch (IOException) { }
	}
}
