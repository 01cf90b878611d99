/*
 * Checks the line and plane probes on shaped sites: lineation, plane of best fit with its fitness
 * rating, undo and finish, rotating and moving a selected plane, multi-line styling, and the
 * ruler. Most tests place points by double-clicking on the model through Session. Fit instead
 * instantiates node prefabs under the PlaneOfBestFit object and calls CalculateAndGenerate
 * directly, so exact node positions can be tested. Nodes counts a holder's children, which follows
 * nodes being placed, undone and cleared when a sample is finished.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Lineation, plane of best fit with rotate and move, multi-line, ruler.
public class LinesAndPlanesTests
{
	/// <summary>
	/// shape picks the site geometry, such as north, east or fold.
	/// </summary>
	static Session Imported(string shape)
	{
		var s = new Session();
		s.Import(s.Site(shape: shape));
		return s;
	}

	static int Nodes(Session s, string holder) => s.Find(holder).transform.childCount;

	[Fact]
	public void LineationRunsFromTheHigherPointToTheLower()
	{
		using Session s = Imported("east");
		// The first click, at 0.8 east, is the lower point on this east-dipping face, yet the
		// trend comes out near 90, down the slope, so click order does not set the direction.
		s.Do("choose ProbeDropdown 3", "choose LineationDropdown 2",
			"doubleclick " + Session.OnModel(0.8f, 0f), "wait 10", "doubleclick " + Session.OnModel(-0.8f, 0f), "wait 10");

		PlaneData pd = Session.Samples().Single();
		Assert.Equal((Probe.LINEATION, FeatureType.STRETCHING), (pd.GetProbeType(), pd.GetFeatureType()));
		Assert.InRange(pd.GetDip(), 28f, 32f);
		Assert.InRange(pd.GetDipDirection(), 87f, 93f);
		Assert.Equal("Stretching", pd.sb.nameText.text);
		// A lineation has no great circle, so its toggle is hidden.
		Assert.False(pd.sb.greatCircleToggle.gameObject.activeSelf);
		// No lineation nodes remain once the second click makes the sample.
		Assert.Equal(0, Nodes(s, "LineationNodes"));
		Assert.Equal(0, s.Player.Exceptions);
	}

	// The height is fitted over both horizontal axes: a face dipping east fits as exactly as one dipping north.
	[Theory]
	[InlineData("north", 0f)]
	[InlineData("east", 90f)]
	public void PlaneOfBestFitFitsTheNodesAndUndoesTheLastOne(string shape, float dipDirection)
	{
		using Session s = Imported(shape);
		Text fitness = s.Find("FitnessText").GetComponent<Text>();
		s.Do("choose ProbeDropdown 4", "choose PointPlaneDropdown 1");
		foreach (var (e, n) in new[] { (0.5f, 0.5f), (-0.5f, 0.5f), (-0.5f, -0.5f), (0.4f, -0.6f) })
			s.Do("doubleclick " + Session.OnModel(e, n), "wait 10");
		Assert.Equal(4, Nodes(s, "PlaneOfBestFitNodes"));
		// Four points on one planar face rate Good.
		Assert.Equal("Good", fitness.text);

		// cmd+z removes the newest node.
		s.Do("key cmd+z", "wait 1");
		Assert.Equal(3, Nodes(s, "PlaneOfBestFitNodes"));
		// A click with cmd held removes one more node, leaving two.
		s.Do("click " + Session.OnModel(0f, 0f) + " cmd", "wait 1");
		Assert.Equal(2, Nodes(s, "PlaneOfBestFitNodes"));
		// With two nodes the finish panel stays hidden; FinishPBF is pressed only after a third
		// node is added.
		Assert.False(s.Find("FinishPBFPanel").activeSelf);
		s.Do("doubleclick " + Session.OnModel(0.2f, -0.7f), "wait 10", "press FinishPBF", "wait 1");

		PlaneData pd = Session.Samples().Single();
		Assert.Equal((Probe.BESTFITPLANE, FeatureType.S1), (pd.GetProbeType(), pd.GetFeatureType()));
		Assert.Equal(30f, pd.GetDip(), 0);
		// The modulo turns 360 into 0, so a north dip direction compares equal to 0.
		Assert.Equal(dipDirection, pd.GetDipDirection() % 360f, 0);
		Assert.Equal(0, Nodes(s, "PlaneOfBestFitNodes"));
		Assert.Equal(0, s.Player.Exceptions);
	}

	[Fact]
	public void ScatteredNodesAreAPoorFitAndAnotherProbeClearsThem()
	{
		using Session s = Imported("fold");
		s.Do("choose ProbeDropdown 4");
		foreach (var (e, n) in new[] { (0.5f, 0.6f), (-0.5f, 0.6f), (-0.5f, -0.6f), (0.5f, -0.6f), (0f, 0f) })
			s.Do("doubleclick " + Session.OnModel(e, n), "wait 10");
		// Five points on the fold, four corners and the centre, rate Poor.
		Assert.Equal("Poor", s.Find("FitnessText").GetComponent<Text>().text);

		s.Do("choose ProbeDropdown 0", "wait 1");
		// Switching probe discards the pending nodes.
		Assert.Equal(0, Nodes(s, "PlaneOfBestFitNodes"));
		Assert.Equal(0, s.Player.Exceptions);
	}

	[Fact]
	public void RotateAndMoveButtonsTurnTheSelectedPlaneAndItsPoleFollows()
	{
		using Session s = Imported("north");
		// A point sample and a lineation besides the plane, with every sample shown as a circle.
		s.Do("doubleclick " + Session.OnModel(0.8f, 0.8f), "wait 10", "choose ProbeDropdown 3", "doubleclick " + Session.OnModel(0.8f, 0.6f), "wait 10",
			"doubleclick " + Session.OnModel(0.8f, -0.6f), "wait 10", "choose ProbeDropdown 4");
		foreach (var (e, n) in new[] { (0.5f, 0.5f), (-0.5f, 0.5f), (-0.5f, -0.5f) })
			s.Do("doubleclick " + Session.OnModel(e, n), "wait 10");
		// In this list, element 2 is the plane, element 1 the point and element 3 the lineation,
		// as the later toggles and selections show.
		s.Do("press FinishPBF", "move 1200 700", "toggle GreatCirclesToggle on", "press SampleElement(Clone)#2", "press RotateSelected");
		PlaneData pd = Session.Samples().Single(p => p.GetProbeType() == Probe.BESTFITPLANE);
		Vector2 pole = Pole(pd);
		GameObject axis = s.Find("RotateAxis");
		Assert.True(axis.activeSelf);
		// The rotation axis marker is placed on the plane's first child.
		Assert.Equal(pd.transform.GetChild(0).position, axis.transform.position);

		// Two degrees a second about the east-west axis: 150 frames are 10 degrees.
		s.Do("press RotateX+ 150");
		// The plane starts at 30 degrees, like the north fit above, so ten degrees more takes it
		// to 40, and the list's dip text follows.
		Assert.Equal(40f, pd.sb.GetDip(), 0);
		Assert.Equal("40", pd.sb.dipText.text);
		// The pole on the stereonet moves with the rotation.
		Assert.NotEqual(pole, Pole(pd));
		Vector3 before = pd.transform.position;
		s.Do("press MoveY+ 30");
		// Thirty frames of MoveY+ lift the plane 0.01 units.
		Assert.Equal(0.01f, pd.transform.position.y - before.y, 3);

		// The plane's circle was counted once: the point's circle going off leaves not all as circles.
		s.Do("toggle SampleElement(Clone)#1/Toggles/GreatCircleToggle off");
		Assert.False(s.Find("GreatCirclesToggle").GetComponent<Toggle>().isOn);
		// Releasing a button with the lineation selected leaves it as it was.
		PlaneData line = Session.Samples().Single(p => p.GetProbeType() == Probe.LINEATION);
		float plunge = line.sb.GetDip();
		s.Do("press SampleElement(Clone)#3", "press RotateX+ 5");
		// The comparison is exact, so the plunge must not change at all.
		Assert.Equal(plunge, line.sb.GetDip());
		Assert.Equal(0, s.Player.Exceptions);
	}

	// Nodes placed as the probe places them, then fitted.
	static void Fit(PlaneOfBestFit fit, params Vector3[] nodes)
	{
		foreach (Vector3 n in nodes)
			Object.Instantiate(fit.rayCastController.planeOfBestFitNodePrefab, n, Quaternion.identity).transform.parent = fit.transform;
		fit.CalculateAndGenerate();
	}

	[Fact]
	public void NodesNearALineRateMixedAndNodesOnAWallFitAnUprightPlane()
	{
		using Session s = Imported("east");
		s.Do("choose ProbeDropdown 4");
		PlaneOfBestFit fit = s.Find("PlaneOfBestFitNodes").GetComponent<PlaneOfBestFit>();
		// Level nodes 2 m apart, the third 0.1 m off their line: 0.067 m from the best line is 0.47
		// of a tenth of the half-diagonal.
		Fit(fit, new Vector3(-1f, 0f, 0f), new Vector3(1f, 0f, 0f), new Vector3(0f, 0f, 0.1f));
		Assert.Equal("Mixed", s.Find("FitnessText").GetComponent<Text>().text);

		// Switching probe away and back clears the three earlier nodes, so the next fit uses only
		// the new ones.
		s.Do("choose ProbeDropdown 0", "choose ProbeDropdown 4", "wait 1");
		Fit(fit, new Vector3(0f, 0f, -1f), new Vector3(0f, 0f, 1f), new Vector3(0f, 1f, 0f));
		// Nodes in the plane x = 0 give a normal along x, which is a vertical plane.
		Assert.Equal(1f, Mathf.Abs(fit.p.normal.x), 3);
		s.Do("press FinishPBF");
		// Finishing that fit gives a dip of 90.
		Assert.Equal(90f, Session.Samples().Single().GetDip(), 0);
		Assert.Equal(0, s.Player.Exceptions);
	}

	static Vector2 Pole(PlaneData pd) =>
		pd.sb.stereoNetPointInstance.GetComponent<StereoNetPointBehaviour>().point.GetComponent<RectTransform>().anchoredPosition;

	[Fact]
	public void MultiLineTakesTheDropdownsStyleUndoesAndFinishes()
	{
		using Session s = Imported("east");
		Transform nodes = s.Find("MultiLineNodes").transform;
		s.Do("choose ProbeDropdown 5", "choose MultilineDropdown 4");
		foreach (float e in new[] { -0.6f, 0f, 0.6f })
			s.Do("doubleclick " + Session.OnModel(e, 0.3f), "wait 10");
		// Three clicks leave two children in the holder, and undo then removes one.
		Assert.Equal(2, nodes.childCount);
		// Entry 4 gives a scale of 2.5 and the colour blue.
		Assert.Equal(2.5f, nodes.GetChild(0).localScale.x);
		Assert.True(Color.blue == nodes.GetChild(0).GetComponentInChildren<MeshRenderer>().material.color);

		s.Do("key cmd+z", "wait 1");
		Assert.Equal(1, nodes.childCount);
		s.Do("choose MultilineDropdown 0");
		// Choosing entry 0 restyles the pending child to scale 1 straight away.
		Assert.Equal(1f, nodes.GetChild(0).localScale.x);
		s.Do("doubleclick " + Session.OnModel(0.6f, -0.3f), "wait 10", "press FinishMultiLine", "wait 1");

		PlaneData pd = Session.Samples().Single();
		Assert.Equal(Probe.MULTILINE, pd.GetProbeType());
		Assert.Equal(2, pd.transform.childCount);
		Assert.All(pd.GetComponentsInChildren<MeshRenderer>(), r => Assert.Equal(LayerMask.NameToLayer("RayCasts"), r.gameObject.layer));
		// The finished multi-line has its two children, and the holder is left empty.
		Assert.Equal(0, nodes.childCount);

		s.Do("move 1200 700", "press SampleElement(Clone)#1", "choose MultilineDropdown 8", "press ChangeButton");
		// lossyScale includes the parents' scale; entry 8 gives 4.5 and the third colour in cols.
		Assert.Equal(4.5f, pd.transform.GetChild(1).lossyScale.x, 3);
		Assert.True(MultiLineController.cols[2] == pd.GetComponentInChildren<MeshRenderer>().material.color);
		Assert.Equal(0, s.Player.Exceptions);
	}

	[Fact]
	public void RulerShowsTheLiveDistanceThenMakesASampleWithIt()
	{
		using Session s = Imported("east");
		// 16 m apart east-west on a slope of 30 degrees: 18.48 m.
		string a = Session.OnModel(-0.8f, 0f), b = Session.OnModel(0.8f, 0f);
		s.Do("choose ProbeDropdown 8", "doubleclick " + a, "wait 10", "move " + b);
		Assert.StartsWith("Current measurement:\n  ", s.Find("CurrentMeasurementText").GetComponent<Text>().text);
		// The live text ends in a value such as 18.48m, which is taken as the last space-separated
		// word.
		Assert.InRange(Metres(s.Find("CurrentMeasurementText").GetComponent<Text>().text.Split(' ').Last()), 18.2f, 18.8f);
		s.Do("doubleclick " + b, "wait 10");

		PlaneData pd = Session.Samples().Single();
		Assert.Equal(Probe.RULER, pd.GetProbeType());
		Assert.InRange(Metres(pd.annotationLabel.text), 18.2f, 18.8f);
		// Making the sample resets the live text.
		Assert.Equal("Current measurement:\n  Start location not set", s.Find("CurrentMeasurementText").GetComponent<Text>().text);
		Assert.Equal(0, s.Player.Exceptions);
	}

	/// <summary>
	/// Parsing with the current culture assumes the label was written in that culture's number
	/// format.
	/// </summary>
	static float Metres(string label) => float.Parse(label.TrimEnd('m'), CultureInfo.CurrentCulture);
}
