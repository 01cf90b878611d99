/*
 * Drives the player through Session with typed actions, then checks the PlaneData samples that
 * result, their list buttons and their stereonet poles. The actions are choosing a probe or
 * feature from a dropdown, double-clicking or shift-clicking on the model, and pressing list
 * buttons and keys. Each test imports a site through Imported and follows every placement with
 * "wait 10" so the sample has frames to appear. Before acting on the list, a test moves the mouse
 * to 1200 700, off the 3D view. Every test ends by asserting that the player logged no exceptions.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The point, multiple and neighbour probes, and the sample list.
public class SamplingTests
{
	/// <summary>
	/// Builds a fresh session that owns its temporary folder, so callers dispose it with using. It
	/// imports the east-dipping square, or the ridge with its crest along x = 0 when ridge is true.
	/// </summary>
	static Session Imported(bool ridge = false)
	{
		var s = new Session();
		s.Import(s.Site(shape: ridge ? "ridge" : "east"));
		return s;
	}

	static SampleButton Button(PlaneData pd) => pd.sb;

	// The heading a sample's button stands under: the nearest heading above it in the list.
	static string HeadingOf(SampleButton sb)
	{
		Transform list = sb.transform.parent;
		// The walk starts at the button's own index and goes up, so the nearest heading wins: a
		// sample under S0 reports S0, not the PlanarFeatures heading further up.
		for (int i = sb.transform.GetSiblingIndex(); i >= 0; i--)
			if (list.GetChild(i).GetComponent<SampleHeadingToggleController>() != null) return list.GetChild(i).name;
		// Null when no heading sits above the button.
		return null;
	}

	/// <summary>
	/// The pole's anchoredPosition is in the stereonet's own UI units, relative to its anchor, not
	/// in screen pixels.
	/// </summary>
	static Vector2 Pole(SampleButton sb) => sb.stereoNetPointInstance.GetComponent<StereoNetPointBehaviour>().point.GetComponent<RectTransform>().anchoredPosition;

	static GameObject PoleObject(SampleButton sb) => sb.stereoNetPointInstance.GetComponent<StereoNetPointBehaviour>().point;

	[Fact]
	public void PointProbeMeasuresTheSurfaceUnderEachFeaturesHeading()
	{
		using Session s = Imported();
		// Three samples on the uniform slope with feature choices 0, 7 and 3; the last is placed
		// with a shift-click rather than a double-click, so both gestures are covered.
		s.Do("choose PointPlaneDropdown 0", "doubleclick " + Session.OnModel(0.2f, 0.2f), "wait 10",
			"choose PointPlaneDropdown 7", "doubleclick " + Session.OnModel(0.1f, -0.4f), "wait 10",
			"choose PointPlaneDropdown 3", "click " + Session.OnModel(-0.3f, 0.1f) + " shift", "wait 10");
		// The screen is captured before the mouse leaves the model, while the status text still
		// shows the last reading.
		string screen = s.Screen();
		s.Do("move " + Session.OnModel(0.9f, 0.9f));

		PlaneData[] samples = Session.Samples();
		// Both sides are sorted, so only the set of headings is compared, not the order of the
		// samples.
		Assert.Equal(new[] { "S0", "OtherPlanar", "Fault" }.OrderBy(x => x), samples.Select(p => HeadingOf(Button(p))).OrderBy(x => x));
		foreach (PlaneData pd in samples)
		{
			// Precision 0 rounds both values to whole degrees before comparing.
			Assert.Equal(30f, pd.GetDip(), 0);
			Assert.Equal(90f, pd.GetDipDirection(), 0);
			// The pole of a plane dipping 30 towards 090 plunges 60 towards 270: 27.45 west of the centre.
			Assert.Equal(-27.45f, Pole(Button(pd)).x, 1);
			// The trend of 270 lies on the net's east-west axis, so the pole has no vertical
			// offset.
			Assert.Equal(0f, Pole(Button(pd)).y, 1);
		}
		PlaneData fault = samples.Single(p => p.GetFeatureType() == FeatureType.FAULT);
		Assert.True(new Color(0.8f, 0.8f, 0f, 0.5f) == fault.GetComponentInChildren<MeshRenderer>().material.color);
		// The button text takes the fault colour's red and green times 0.8, fully opaque: 0.8 ×
		// 0.8 = 0.64.
		Assert.True(new Color(0.64f, 0.64f, 0f, 1f) == Button(fault).typeText.color);
		Assert.Contains("StatusText: Dip: 30 DipDirection: 90", screen);
		Assert.Equal(0, s.Player.Exceptions);
	}

	[Fact]
	public void MultipleProbeAveragesNineRaysAsFarApartAsTheSpreadSlider()
	{
		using Session s = Imported(ridge: true);
		s.Do("choose ProbeDropdown 1", "doubleclick " + Session.OnModel(0.3f, 0f), "wait 10");
		// Opens settings and sets the multiple probe's spread slider to 20, then confirms that
		// RayCaster.spread holds the slider value.
		s.Do("press MenuButton", "press Settings", "slide MultipleSpread 20", "press ResumeFromSettings");
		Assert.Equal(20f, s.Find("Managers").GetComponent<RayCaster>().spread);
		// Placed at the same pixel as the first sample, so only the spread differs between the
		// two.
		s.Do("doubleclick " + Session.OnModel(0.3f, 0f), "wait 10");

		PlaneData[] samples = Session.Samples();
		// Five rays apart, every ray falls on the east half; twenty apart, they straddle the crest.
		Assert.Equal(30f, samples[0].GetDip(), 0);
		Assert.Equal(90f, samples[0].GetDipDirection(), 0);
		// Normals dipping 30 west and 30 east partly cancel in the average, so the dip falls well
		// below 30; the bound of 15 allows for rays not splitting evenly.
		Assert.True(samples[1].GetDip() < 15f, "dip " + samples[1].GetDip());
		Assert.Equal(Probe.MULTIPLE, samples[1].GetProbeType());
		Assert.Equal(0, s.Player.Exceptions);
	}

	[Fact]
	public void NeighbourProbeTakesTheFaceUnderTheMouse()
	{
		using Session s = Imported(ridge: true);
		// OnModel(-0.5, 0) lands half-way onto the west side of the crest, whose face dips 30
		// towards 270.
		s.Do("choose ProbeDropdown 2", "doubleclick " + Session.OnModel(-0.5f, 0f), "wait 10");

		// Single also asserts that exactly one sample was made.
		PlaneData pd = Session.Samples().Single();
		Assert.Equal(Probe.NEIGHBOUR, pd.GetProbeType());
		Assert.Equal(30f, pd.GetDip(), 0);
		Assert.Equal(270f, pd.GetDipDirection(), 0);
		Assert.Equal(0, s.Player.Exceptions);

		// Where the model's file gives its vertices normals, the probe follows them, not the face.
		using Session level = new Session();
		level.Import(level.Site(upNormals: true));
		level.Do("choose ProbeDropdown 2", "doubleclick " + Session.OnModel(0.5f, 0f), "wait 10");
		// The geometry is the east slope, yet the dip reads 0, which can only come from the
		// up-pointing vertex normals.
		Assert.Equal(0f, Session.Samples().Single().GetDip(), 0);
	}

	[Fact]
	public void SelectingByButtonMarkerOrPoleHighlightsEnlargesThePoleAndMovesTheCamera()
	{
		using Session s = Imported(ridge: true);
		string a = Session.OnModel(0.2f, 0.1f), b = Session.OnModel(-0.2f, -0.1f);
		// The two samples lie on opposite sides of the crest; the mouse then leaves the model so
		// neither marker is highlighted when the plain colour is read.
		s.Do("doubleclick " + a, "wait 10", "doubleclick " + b, "wait 10", "move 1200 700");
		PlaneData[] samples = Session.Samples();
		Color plain = samples[0].GetComponentInChildren<MeshRenderer>().material.color;

		s.Do("move " + a);
		// Hovering a marker adds 0.2 to every channel of its colour, alpha included.
		Assert.True(plain + new Color(0.2f, 0.2f, 0.2f, 0.2f) == samples[0].GetComponentInChildren<MeshRenderer>().material.color);
		s.Do("move 1200 700", "press SampleElement(Clone)#1");
		Assert.True(samples[0].sb.GetComponent<Toggle>().isOn);
		// A selected sample's pole is drawn at 1.65 times its normal scale, and the camera targets
		// the sample's position.
		Assert.Equal(1.65f, PoleObject(samples[0].sb).transform.localScale.x, 3);
		CameraControls camera = s.Find("CameraRig").GetComponent<CameraControls>();
		Assert.Equal(samples[0].transform.position, camera.lerpTarget);

		// At maps through the current view of Camera.main, so the camera move must finish first or
		// the click would land on the wrong pixel.
		s.Do("wait 60");
		s.Do("click " + Session.At(samples[1].transform.position));
		Assert.True(samples[1].sb.GetComponent<Toggle>().isOn);
		// Selecting another sample returns the first pole to scale 1.
		Assert.Equal(1f, PoleObject(samples[0].sb).transform.localScale.x, 3);

		// The pole is a UI object, so its position is passed straight to Pixel without a camera
		// projection.
		s.Do("click " + Session.Pixel(PoleObject(samples[0].sb).transform.position));
		Assert.True(samples[0].sb.GetComponent<Toggle>().isOn);
		// Only one sample is selected at a time.
		Assert.False(samples[1].sb.GetComponent<Toggle>().isOn);
		Assert.Equal(0, s.Player.Exceptions);
	}

	[Fact]
	public void ArrowKeysMoveTheSelectionDownAndUp()
	{
		using Session s = Imported();
		s.Do("doubleclick " + Session.OnModel(0.5f, 0.5f), "wait 10", "doubleclick " + Session.OnModel(-0.5f, -0.5f), "wait 10");
		// Named before the key presses, so the checks follow the objects and not positions in a
		// re-read list.
		SampleButton first = Session.Samples()[0].sb, second = Session.Samples()[1].sb;
		// The arrows act while the mouse is off the 3D view.
		s.Do("move 1200 700", "press SampleElement(Clone)#1", "key DownArrow");
		Assert.True(second.GetComponent<Toggle>().isOn);
		s.Do("key UpArrow");
		Assert.True(first.GetComponent<Toggle>().isOn);
		Assert.Equal(0, s.Player.Exceptions);
	}

	[Fact]
	public void DeleteButtonAndBackspaceRemoveTheSelectedSampleAndHideTheEmptiedHeadings()
	{
		using Session s = Imported();
		// No "# " heading line appears on the screen while there are no samples.
		Assert.DoesNotContain("\n# ", s.Screen());
		s.Do("doubleclick " + Session.OnModel(0.5f, 0.5f), "wait 10", "move 1200 700");
		PlaneData s0 = Session.Samples()[0];
		Assert.Contains("\n# PlanarFeatures [on]\n# S0 [on]\n  - ", s.Screen());
		// Turning a heading off deactivates the samples under it.
		s.Do("toggle S0 off");
		Assert.False(s0.gameObject.activeSelf);
		s.Do("toggle S0 on", "choose PointPlaneDropdown 3", "doubleclick " + Session.OnModel(-0.5f, -0.5f), "wait 10", "move 1200 700");
		PlaneData fault = Session.Samples()[1];
		// The pole is held apart from the sample so its destruction can be checked as well.
		GameObject faultPole = fault.sb.stereoNetPointInstance;

		// "wait 1" lets Unity finish destroying the objects; after destruction, Unity's == reports
		// them equal to null.
		s.Do("press SampleElement(Clone)#2", "press DeleteButton", "wait 1");
		Assert.True(fault == null && faultPole == null);
		// The Fault heading hides with its only sample; S0 and PlanarFeatures stay because the S0
		// sample remains.
		Assert.True(s.Find("S0").activeSelf && s.Find("PlanarFeatures").activeSelf && !s.Find("Fault").activeSelf);

		// Its neighbour is selected; the last planar sample takes the planar heading and its own
		// feature's heading with it.
		Assert.True(s0.sb.GetComponent<Toggle>().isOn);
		s.Do("key Backspace", "wait 1");
		Assert.True(s0 == null);
		Assert.Empty(Session.Samples());
		Assert.False(s.Find("S0").activeSelf || s.Find("PlanarFeatures").activeSelf);
		Assert.Equal(0, s.Player.Exceptions);
	}

	[Fact]
	public void TogglesShowAndHideSamplesPolesAndCircles()
	{
		using Session s = Imported();
		s.Do("doubleclick " + Session.OnModel(0.5f, 0.5f), "wait 10", "doubleclick " + Session.OnModel(-0.5f, -0.5f), "wait 10", "move 1200 700");
		PlaneData a = Session.Samples()[0], b = Session.Samples()[1];
		Toggle all = s.Find("ShowAllToggle").GetComponent<Toggle>();

		s.Do("toggle SampleElement(Clone)#1/Toggles/OnOffToggle off");
		Assert.False(a.gameObject.activeSelf);
		Assert.False(a.sb.stereoNetPointInstance.activeSelf);
		// One of S0's two samples is hidden, so the heading shows its mixed mark.
		Assert.True(Mixed(s.Find("S0")));

		s.Do("toggle S0 on");
		Assert.True(a.gameObject.activeSelf);
		Assert.True(all.isOn);
		// The master toggle hides every sample and clears the PlanarFeatures heading's toggle.
		s.Do("toggle ShowAllToggle off");
		Assert.False(a.gameObject.activeSelf || b.gameObject.activeSelf);
		Assert.False(s.Find("PlanarFeatures").GetComponent<Toggle>().isOn);
		s.Do("toggle ShowAllToggle on", "toggle SampleElement(Clone)#2/Toggles/GreatCircleToggle on");
		StereoNetPointBehaviour net = b.sb.stereoNetPointInstance.GetComponent<StereoNetPointBehaviour>();
		// A sample's great circle takes the place of its pole rather than being drawn beside it.
		Assert.True(net.greatCircle.activeSelf && !net.point.activeSelf);
		// The great circle is drawn as 18 child segments.
		Assert.Equal(18, net.greatCircle.transform.childCount);

		s.Do("toggle GreatCirclesToggle on");
		// The master great-circles toggle switches every sample's own toggle on.
		Assert.True(a.sb.greatCircleToggle.isOn && b.sb.greatCircleToggle.isOn);

		// A lineation has no great circle: made while all are circles, it leaves the count alone.
		s.Do("choose ProbeDropdown 3", "doubleclick " + Session.OnModel(0.2f, 0f), "wait 10", "doubleclick " + Session.OnModel(0.7f, 0f), "wait 10",
			"move 1200 700", "toggle SampleElement(Clone)#1/Toggles/GreatCircleToggle off");
		Assert.False(s.Find("GreatCirclesToggle").GetComponent<Toggle>().isOn);
		Assert.Equal(0, s.Player.Exceptions);
	}

	/// <summary>
	/// Reads the active state of the second child under the first child of the first Toggle found,
	/// which these tests use as the mixed-state mark.
	/// </summary>
	static bool Mixed(GameObject toggleOrHeading) =>
		toggleOrHeading.GetComponentInChildren<Toggle>().transform.GetChild(0).GetChild(1).gameObject.activeSelf;

	[Fact]
	public void ChangeGivesTheSelectedSampleTheChosenFeature()
	{
		using Session s = Imported();
		// The sample is selected first, because Change acts on the selected sample using the
		// current PointPlaneDropdown choice.
		s.Do("doubleclick " + Session.OnModel(0.5f, 0.5f), "wait 10", "move 1200 700", "press SampleElement(Clone)#1",
			"choose PointPlaneDropdown 4", "press ChangeButton");

		PlaneData pd = Session.Samples().Single();
		Assert.Equal(FeatureType.JOINT, pd.GetFeatureType());
		Assert.Equal("Joint", pd.sb.nameText.text);
		// The list name and the heading both follow the new feature, so the button has moved to
		// the Joint group.
		Assert.Equal("Joint", HeadingOf(pd.sb));
		Assert.Equal(0, s.Player.Exceptions);
	}

	[Fact]
	public void HeadingsCountTheirSamplesAndNewSamplesGoLastInTheirGroup()
	{
		using Session s = Imported();
		// Samples are made in the order S0, Fault, S0, so the second S0 sample is added after a
		// sample of another group.
		s.Do("doubleclick " + Session.OnModel(0.5f, 0.5f), "wait 10", "choose PointPlaneDropdown 3", "doubleclick " + Session.OnModel(-0.5f, 0.5f), "wait 10",
			"choose PointPlaneDropdown 0", "doubleclick " + Session.OnModel(0.5f, -0.5f), "wait 10", "move 1200 700");
		PlaneData[] p = Session.Samples();
		Transform list = s.Find("ListOfSamples").transform;
		int s0 = s.Find("S0").transform.GetSiblingIndex(), fault = s.Find("Fault").transform.GetSiblingIndex();
		// Both S0 samples sit directly under the S0 heading in creation order, and the fault sits
		// under its own heading.
		Assert.Equal(new[] { s0 + 1, s0 + 2, fault + 1 }, new[] { p[0], p[2], p[1] }.Select(x => x.sb.transform.GetSiblingIndex()));
		// The next heading after the two S0 samples is S1, so no sample was put after it.
		Assert.Equal("S1", list.GetChild(s0 + 3).name);
		SampleHeadingToggleController planar = s.Find("PlanarFeatures").GetComponent<SampleHeadingToggleController>();
		SampleHeadingToggleController s0Heading = s.Find("S0").GetComponent<SampleHeadingToggleController>();
		// PlanarFeatures counts all three samples, the fault included; S0 counts its two.
		Assert.Equal((3, 3, 2, 2), (planar._numChildren, planar._numChildrenOn, s0Heading._numChildren, s0Heading._numChildrenOn));

		// A hidden sample leaves the master toggle mixed; deleting it puts the toggle back on.
		s.Do("toggle SampleElement(Clone)#1/Toggles/OnOffToggle off");
		// Hiding one S0 sample lowers the on-count of both headings by one and leaves the totals
		// unchanged.
		Assert.Equal((3, 2, 2, 1), (planar._numChildren, planar._numChildrenOn, s0Heading._numChildren, s0Heading._numChildrenOn));
		Toggle all = s.Find("ShowAllToggle").GetComponent<Toggle>();
		Assert.True(!all.isOn && Mixed(all.gameObject));
		s.Do("press SampleElement(Clone)#1", "press DeleteButton", "wait 1");
		// With the hidden sample gone, every remaining sample is on, so the master toggle is on
		// and no longer mixed.
		Assert.True(all.isOn && !Mixed(all.gameObject));
		Assert.Equal(0, s.Player.Exceptions);
	}
}
