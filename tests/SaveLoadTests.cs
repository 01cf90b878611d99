/*
 * Builds samples through the UI, saves a .gvx project, then opens a new Session on the same folder
 * as the next start of the program and compares what comes back. Describe turns each sample into
 * one sorted string, so comparisons do not depend on list order. SavedSamples rounds the decimals
 * in a saved file's Samples element to four places, so two saves compare as text. The export test
 * reads the CSV and DXF files the player writes into the session folder.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using UnityEngine;
using Xunit;

// Save, load, load previous, and export.
public class SaveLoadTests
{
	// Every kind of sample on the ridge: points of three probes, a lineation, a plane of best fit,
	// a multi-line, a label, a ruler, a hotspot and a best fit circle; one hidden, one as a circle.
	static void MakeEveryKind(Session s)
	{
		// The hotspot's image is written into the folder first, so the file dialog can be given
		// its path.
		string png = Path.Combine(s.Folder, "photo.png");
		File.WriteAllBytes(png, Session.Png);
		s.Do("doubleclick " + Session.OnModel(0.5f, 0.5f), "wait 10",
			"choose ProbeDropdown 1", "choose PointPlaneDropdown 3", "doubleclick " + Session.OnModel(-0.5f, 0.5f), "wait 10",
			"choose ProbeDropdown 2", "doubleclick " + Session.OnModel(-0.5f, -0.5f), "wait 10",
			"choose ProbeDropdown 3", "doubleclick " + Session.OnModel(0.2f, 0.2f), "wait 10", "doubleclick " + Session.OnModel(0.7f, 0.2f), "wait 10",
			"choose ProbeDropdown 4", "doubleclick " + Session.OnModel(0.3f, -0.3f), "wait 10", "doubleclick " + Session.OnModel(0.6f, -0.3f), "wait 10",
			"doubleclick " + Session.OnModel(0.5f, -0.7f), "wait 10", "press FinishPBF",
			"choose ProbeDropdown 5", "doubleclick " + Session.OnModel(-0.8f, 0.8f), "wait 10", "doubleclick " + Session.OnModel(-0.6f, 0.6f), "wait 10",
			"doubleclick " + Session.OnModel(-0.8f, 0.4f), "wait 10", "press FinishMultiLine",
			"choose ProbeDropdown 6", "doubleclick " + Session.OnModel(0f, 0.8f), "wait 5", "type LabelText fold hinge", "press PanelOK",
			"choose ProbeDropdown 8", "doubleclick " + Session.OnModel(-0.8f, -0.8f), "wait 10", "doubleclick " + Session.OnModel(-0.2f, -0.8f), "wait 10",
			"choose ProbeDropdown 9", "doubleclick " + Session.OnModel(0.8f, -0.8f), "wait 5", "press ChooseFile", "type FileName " + png, "press OK", "press PanelOK",
			"move 1200 700", "toggle SampleElement(Clone)#3/Toggles/GreatCircleToggle on", "toggle SampleElement(Clone)#2/Toggles/OnOffToggle off",
			"choose ProbeDropdown 7", "press CreateBFC", "press ContinueBFC", "press DifferentSampleTypes/Continue", "wait 2", "choose ProbeDropdown 0");
	}

	// What a sample is, as the list and the scene show it.
	static string[] Describe() => Session.Samples().Select(p => string.Join(" ", p.GetProbeType(),
		Mathf.Round(p.GetDip()), Mathf.Round(p.GetDipDirection()), p.sb.onOffToggle.isOn, p.sb.greatCircleToggle.isOn,
		p.annotationLabel != null ? p.annotationLabel.text : "", p.GetUrl(), p.sb.typeText.text.Trim(), p.sb.nameText.text,
		// The file keeps a colour without its alpha.
		p.transform.position.ToString("F3"), ((Vector3)(Vector4)p.colour).ToString("F3"))).OrderBy(x => x).ToArray();

	// The saved samples, with numbers to four places (a transform's round trip moves the last digits).
	static string SavedSamples(string gvx) => Regex.Replace(XDocument.Load(gvx).Root.Element("Samples").ToString(), @"-?\d+\.\d+",
		m => float.Parse(m.Value, CultureInfo.InvariantCulture).ToString("F4", CultureInfo.InvariantCulture));

	[Fact]
	public void SaveThenLoadRebuildsEverySampleOfEveryKind()
	{
		string[] before;
		// The folder comes from NewFolder, so neither session owns it and it survives between the
		// two starts until the explicit Delete at the end.
		string folder = Session.NewFolder(), gvx;
		using (var s = new Session(folder))
		{
			s.Import(s.Site("site", "ridge"));
			MakeEveryKind(s);
			before = Describe();
			// Ten samples, one for each kind that MakeEveryKind makes.
			Assert.Equal(10, before.Length);
			gvx = Path.Combine(folder, "projects", "site.gvx");
			// The projects subfolder has to exist before the save dialog writes into it.
			Directory.CreateDirectory(Path.GetDirectoryName(gvx));
			s.Do("press MenuButton", "press Save", "type FileName " + gvx, "press OK");
			Assert.Contains("Banner/ProjectName: " + gvx, s.Screen());
			Assert.Equal(0, s.Player.Exceptions);
		}
		XDocument saved = XDocument.Load(gvx);
		// The model path is saved relative, as two parent steps ahead of site.kmz, using the
		// platform's separator.
		Assert.Equal(".." + Path.DirectorySeparatorChar + ".." + Path.DirectorySeparatorChar + "site.kmz", saved.Root.Element("Meta").Element("filePath").Value);
		Assert.Equal(10, saved.Root.Element("Samples").Elements("sample").Count());

		using (var s = new Session(folder))
		{
			// Loading from the start menu re-imports the model through that relative path; "wait
			// 5" gives the model and samples time to be rebuilt.
			s.Do("press Load", "type FileName " + gvx, "press OK", "wait 5");
			Assert.NotNull(s.Find("ImportedColladaScene"));
			Assert.Equal(before, Describe());
			// The best fit circle, made from four samples, is rebuilt with them.
			Assert.Equal(4, CircleOfBestFitBehaviour.activeSamples.Count);
			string again = Path.Combine(folder, "projects", "again.gvx");
			// A bare file name is saved into the projects folder of the loaded project, beside
			// site.gvx.
			s.Do("press MenuButton", "press Save", "type FileName again", "press OK");
			Assert.Equal(SavedSamples(gvx), SavedSamples(again));
			Assert.Equal(0, s.Player.Exceptions);
		}
		Session.Delete(folder);
	}

	// Under a culture that writes numbers with a comma, in a folder whose paths run past 70 characters.
	[Fact]
	public void ACommaCultureAndLongPathsSaveAndLoadAlike()
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		// The culture is restored in finally, so a failure does not leave later tests running
		// under de-DE.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			using var s = new Session();
			string folder = Path.Combine(s.Folder, "surveys of the northern escarpment", "second season");
			Directory.CreateDirectory(folder);
			// The site is written into the long subfolder, so the model and the project sit side
			// by side.
			s.Import(s.Site(Path.Combine("surveys of the northern escarpment", "second season", "site")));
			s.Do("doubleclick " + Session.OnModel(0.5f, 0.5f), "wait 10", "move 1200 700",
				"press MenuButton", "press Save", "type FileName " + Path.Combine(folder, "site.gvx"), "press OK");
			// The banner shortens the long path to its last two parts behind "\...\".
			Assert.Contains("Banner/ProjectName: \\...\\second season\\site.gvx", s.Screen());

			s.Do("press MenuButton", "press Load", "type FileName " + Path.Combine(folder, "site.gvx"), "press OK", "wait 5");
			Assert.Contains("Banner/ProjectName: \\...\\second season\\site.kmz", s.Screen());
			// The first four fields are probe, dip, dip direction and on state; reading 30 and 90
			// shows the numbers survived the comma culture.
			Assert.Equal("POINT 30 90 True", string.Join(" ", Describe().Single().Split(' ').Take(4)));
			Assert.Equal(0, s.Player.Exceptions);
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void QuittingWithSamplesWritesTempAndLoadPreviousReadsIt()
	{
		string folder = Session.NewFolder();
		using (var s = new Session(folder))
		{
			s.Import(s.Site());
			// The quit action with a sample present writes temp.gvx into the data folder.
			s.Do("doubleclick " + Session.OnModel(0.5f, 0.5f), "wait 10", "quit");
		}
		string temp = Path.Combine(folder, "temp.gvx");
		// Unlike a named save, temp.gvx stores the model's full path.
		Assert.Equal(Path.Combine(folder, "site.kmz"), XDocument.Load(temp).Root.Element("Meta").Element("filePath").Value);

		using (var s = new Session(folder))
		{
			s.Do("press LoadPrevious", "wait 5");
			Assert.Equal("POINT 30 90 True", string.Join(" ", Describe().Single().Split(' ').Take(4)));
			Assert.Equal(0, s.Player.Exceptions);
		}
		Session.Delete(folder);
	}

	[Fact]
	public void ExportWritesEverySampleAsCsvAndDxfInTheModelsUnitsAndAxes()
	{
		using var s = new Session();
		string png = Path.Combine(s.Folder, "photo.png");
		File.WriteAllBytes(png, Session.Png);
		s.Import(s.Site());
		// Makes a fault point, a text label and a hotspot, then saves the project as "site" so the
		// CSV export can take that name.
		s.Do("choose PointPlaneDropdown 3", "doubleclick " + Session.OnModel(0.5f, 0f), "wait 10", "choose ProbeDropdown 6", "doubleclick " + Session.OnModel(-0.5f, 0f), "wait 5",
			"type LabelText fold hinge", "press PanelOK", "choose ProbeDropdown 9", "doubleclick " + Session.OnModel(0f, 0.5f), "wait 5",
			"press ChooseFile", "type FileName " + png, "press OK", "press PanelOK", "move 1200 700", "press MenuButton", "press Save", "type FileName site", "press OK");

		// CSV export needs only OK and writes site.csv; the DXF export is given the name "points".
		s.Do("press ExportButton", "press ExportCSV", "press OK", "press ExportButton", "press ExportDXF", "type FileName points", "press OK");

		string[] csv = File.ReadAllLines(Path.Combine(s.Folder, "site.csv"));
		Assert.Equal("Probe,Feature,Dip/Plunge,DipDirection/Trend,X,Y,Z,Text", csv[0]);
		// Half-way east on the slope: in model.dae's axes 5 m east, on the centre line, 2.887 m down.
		string[] point = csv[1].Split(',');
		Assert.Equal(new[] { "Point", "Fault" }, point.Take(2));
		float[] values = point.Skip(2).Take(5).Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
		// 5 m east times tan 30° gives 2.887 m down; the tolerance of 0.2 allows for where on the
		// surface the ray lands.
		Assert.Equal(new[] { 30f, 90f, 5f, 0f, -2.887f }, values, (a, b) => System.Math.Abs(a - b) < 0.2f);
		// A label has no dip or direction, so those two fields are empty.
		Assert.Equal(new[] { "Label", "Text label", "", "" }, csv[2].Split(',').Take(4));
		Assert.EndsWith(",fold hinge", csv[2]);
		Assert.StartsWith("Hotspot,Hotspot,,,", csv[3]);

		string dxf = File.ReadAllText(Path.Combine(s.Folder, "points.dxf"));
		// The first DXF entity uses the feature as its layer and exactly the CSV's coordinate
		// strings.
		Assert.StartsWith("0\nSECTION\n2\nENTITIES\n0\nPOINT\n8\nFault\n10\n" + point[4] + "\n20\n" + point[5] + "\n30\n" + point[6] + "\n", dxf);
		Assert.Contains("0\nPOINT\n8\nHotspot\n", dxf);
		// One POINT entity per sample, three in all.
		Assert.Equal(3, dxf.Split("\nPOINT\n").Length - 1);
		Assert.EndsWith("0\nENDSEC\n0\nEOF\n", dxf);
		Assert.Equal(0, s.Player.Exceptions);
	}
}
