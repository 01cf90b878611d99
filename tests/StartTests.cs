/*
 * Starts the player in a fresh folder and checks the start menu, importing the test site, the menu
 * and Escape, a project whose model file is gone, and quitting with and without a model. Each
 * check reads either scene objects found by name or the text of Session.Screen. One test imports
 * the same slope plainly and in inches under moved and turned nodes, and compares the readings.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The start, importing a model, quitting.
public class StartTests
{
	[Fact]
	public void StartsOnTheMenuWithLoadPreviousOnlyWhenTempIsThere()
	{
		using (var s = new Session())
		{
			string screen = s.Screen();
			Assert.Contains("DefaultButtons/Import/Text: Import", screen);
			Assert.DoesNotContain("StatusPanel", screen);
			// With no temp.gvx in the folder, Load previous cannot be pressed.
			Assert.False(s.Find("LoadPrevious").GetComponent<Button>().interactable);
			Assert.Equal(0, s.Player.Exceptions);
		}
		string folder = Session.NewFolder();
		// Any temp.gvx present at start enables the button, even one without samples.
		File.WriteAllText(Path.Combine(folder, "temp.gvx"), "<GeoVis3DData />");
		using (var s = new Session(folder))
			Assert.True(s.Find("LoadPrevious").GetComponent<Button>().interactable);
		Session.Delete(folder);
	}

	[Fact]
	public void ImportedModelIsScaledCentredAndOnTheModelLayer()
	{
		using var s = new Session();
		s.Import(s.Site());

		GameObject model = s.Find("ImportedColladaScene");
		Bounds b = model.GetComponentInChildren<MeshRenderer>().bounds;
		// The imported model is scaled so that its bounding box diagonal is 6 units, whatever its
		// size in the file.
		Assert.Equal(6f, b.size.magnitude, 3);
		Assert.True(b.center.magnitude < 1e-3f);
		Assert.Equal(LayerMask.NameToLayer("Model"), model.GetComponentInChildren<MeshCollider>().gameObject.layer);
		GPSCoords gps = s.Find("Model").GetComponent<GPSCoords>();
		Assert.Equal(151.2, gps.longitude);
		Assert.Equal(-33.9, gps.latitude);
		// The output folder is named after the imported .kmz.
		Assert.True(Directory.Exists(Path.Combine(s.Folder, "output", "site")));

		string screen = s.Screen();
		Assert.Contains("Banner/MenuButton", screen);
		Assert.Contains("RightPanel/ProbeDropdown/Label: Point", screen);
		Assert.DoesNotContain("InitialView", screen);

		s.Do("move " + Session.At(Vector3.zero));
		// Hovering the model's centre reads the east slope live, before any sample is made.
		Assert.Contains("LiveStatusText: Hover | Dip: 30 DipDirection: 90", s.Screen());
		Assert.Equal(0, s.Player.Exceptions);
	}

	// A point and a ruler at the same pixels read the same on the surface stored plainly and in inches under nested, moved and turned nodes.
	[Fact]
	public void NodeTransformsAndUnitsPlaceTheModelAsStoredPlainly()
	{
		string[] Measure(bool inches)
		{
			using var s = new Session();
			s.Import(s.Site(inches: inches));
			s.Do("click " + Session.OnModel(0.5f, 0.5f) + " shift", "wait 10", "choose ProbeDropdown 8",
				"click " + Session.OnModel(-0.8f, 0f) + " shift", "wait 10", "click " + Session.OnModel(0.8f, 0f) + " shift", "wait 10");
			// A ruler's reading is its label text; a point's is its rounded dip and direction.
			return Session.Samples().Select(p => p.GetProbeType() == Probe.RULER ? p.annotationLabel.text : Mathf.Round(p.GetDip()) + " " + Mathf.Round(p.GetDipDirection())).ToArray();
		}
		string[] plain = Measure(false);
		Assert.Equal("30 90", plain[0]);
		// The inch model must give the same readings, so the unit and both node transforms are
		// undone on import.
		Assert.Equal(plain, Measure(true));
	}

	[Fact]
	public void MenuOpensAndClosesWithTheMenuButtonAndEscape()
	{
		using var s = new Session();
		s.Import(s.Site());
		GameObject menu = s.Find("InitialView");

		s.Do("press MenuButton");
		Assert.True(menu.activeSelf);
		// Load previous is hidden in the menu once a model is loaded.
		Assert.False(s.Find("LoadPrevious").activeSelf);
		s.Do("key Escape");
		Assert.False(menu.activeSelf);
		s.Do("key Escape");
		Assert.True(menu.activeSelf);
		s.Do("press Resume");
		Assert.False(menu.activeSelf);
		Assert.Equal(0, s.Player.Exceptions);
	}

	[Fact]
	public void ProjectNamingAMissingModelOffersToFindIt()
	{
		using var s = new Session();
		string kmz = s.Site();
		string gvx = Path.Combine(s.Folder, "p.gvx");
		// relFilePath false makes the stored path be read as a full path.
		File.WriteAllText(gvx, "<GeoVis3DData><Meta><filePath>" + Path.Combine(s.Folder, "gone.kmz")
			+ "</filePath><relFilePath>false</relFilePath></Meta><Samples /></GeoVis3DData>");

		s.Do("press Load", "type FileName " + gvx, "press OK");
		Assert.Contains("MissingPanel/Message: Missing .kmz file " + Path.Combine(s.Folder, "gone.kmz"), s.Screen());
		s.Do("press FindModel", "type FileName " + kmz, "press OK", "wait 3");
		Assert.NotNull(s.Find("ImportedColladaScene"));
		Assert.False(s.Find("MissingPanel").activeSelf);
		Assert.Equal(0, s.Player.Exceptions);
	}

	[Fact]
	public void QuitIsAtOnceWithoutAModelAndAsksWithOne()
	{
		using (var s = new Session())
		{
			s.Do("press Quit");
			// Without a model there is nothing to lose, so Quit ends the player at once.
			Assert.True(s.Player.Quitted);
		}
		using (var s = new Session())
		{
			s.Import(s.Site());
			s.Do("press MenuButton", "press Quit");
			Assert.False(s.Player.Quitted);
			Assert.Contains("QuitButtons/SaveAndQuit/Text: Save and quit", s.Screen());
			s.Do("press CancelQuit");
			// Cancelling the quit also closes the menu.
			Assert.False(s.Find("InitialView").activeSelf);
			s.Do("press MenuButton", "press Quit", "press QuitNow");
			Assert.True(s.Player.Quitted);
			Assert.Equal(0, s.Player.Exceptions);
		}
	}
}
