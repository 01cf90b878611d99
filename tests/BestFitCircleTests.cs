/*
 * Drives the app through scripted sessions to check the circle of best fit. Ridge imports the
 * ridge site and places three point samples, and Circle finds the one circle sample if there is
 * one. Each test chooses probe 7 and presses CreateBFC, then ContinueBFC or AbortBFC, and asserts
 * on the dialogs, the circle's orientation and the samples' toggles. The static
 * CircleOfBestFitBehaviour.activeSamples list records which samples built the current circle, so
 * it is checked after a build and after a rebuild.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The best fit circle, its checks and its samples' deletion.
public class BestFitCircleTests
{
	// Two samples on the ridge's west face and one on its east face: their poles lie on the vertical
	// east-west great circle, whose pole is the ridge's north-south crest.
	static Session Ridge(params string[] before)
	{
		var s = new Session();
		s.Import(s.Site(shape: "ridge"));
		// The extra commands run after the import and before the three samples are placed, so a
		// dropdown choice here, such as PointPlaneDropdown 3, applies to all three samples.
		s.Do(before);
		s.Do("doubleclick " + Session.OnModel(-0.5f, 0.4f), "wait 10", "doubleclick " + Session.OnModel(-0.5f, -0.4f), "wait 10",
			"doubleclick " + Session.OnModel(0.5f, 0f), "wait 10", "move 1200 700");
		return s;
	}

	/// <summary>
	/// SingleOrDefault gives null when no circle exists and throws if two do, so these tests expect
	/// at most one circle at a time.
	/// </summary>
	static PlaneData Circle() => Session.Samples().SingleOrDefault(p => p.GetProbeType() == Probe.BESTFITCIRCLE);

	[Fact]
	public void CircleRunsThroughTheShownPolesAndLocksItsSamples()
	{
		using Session s = Ridge();
		PlaneData[] planes = Session.Samples();
		s.Do("choose ProbeDropdown 7", "press CreateBFC");
		// CreateBFC only opens the warning, yet the samples are locked at once, before ContinueBFC
		// builds anything.
		Assert.True(s.Find("BFCircleWarningDialog").activeSelf);
		Assert.All(planes, p => Assert.False(p.sb.onOffToggle.interactable));
		s.Do("press ContinueBFC", "wait 2");

		PlaneData circle = Circle();
		Assert.Equal(90f, circle.GetDip(), 0);
		// A dip direction whose sine is zero is either 0 or 180 degrees, so this check accepts the
		// vertical east-west plane whichever way it is said to face.
		Assert.Equal(0f, Mathf.Sin(circle.GetDipDirection() * Mathf.Deg2Rad), 2);
		// When each sample's forward axis is at right angles to the circle's forward axis, every
		// pole lies on the circle, as the ridge geometry predicts.
		Assert.All(planes, p => Assert.Equal(0f, Vector3.Dot(p.transform.forward, circle.transform.forward), 2));
		Assert.True(circle.colour.r == circle.colour.g && circle.colour.g == circle.colour.b, "the circle is grey");
		StereoNetPointBehaviour net = circle.sb.stereoNetPointInstance.GetComponent<StereoNetPointBehaviour>();
		Assert.True(net.greatCircle.activeSelf && circle.sb.greatCircleToggle.isOn && !circle.sb.greatCircleToggle.interactable);
		// The list holds the samples' behaviours in the order the samples were placed.
		Assert.Equal(planes.Select(p => p.sb), CircleOfBestFitBehaviour.activeSamples);

		// While the fourth list element is pressed, the samples stay on and locked; pressing the
		// first element instead makes their toggles interactable again.
		s.Do("press SampleElement(Clone)#4");
		Assert.All(planes, p => Assert.True(p.sb.onOffToggle.isOn && !p.sb.onOffToggle.interactable));
		s.Do("press SampleElement(Clone)#1");
		Assert.All(planes, p => Assert.True(p.sb.onOffToggle.interactable));
		Assert.Equal(0, s.Player.Exceptions);
	}

	[Fact]
	public void ChecksWarnAndContinueBuildsTheCircleAnyway()
	{
		using (Session s = Ridge("choose PointPlaneDropdown 3"))
		{
			s.Do("toggle SampleElement(Clone)#1/Toggles/OnOffToggle off", "toggle SampleElement(Clone)#2/Toggles/OnOffToggle off",
				"choose ProbeDropdown 7", "press CreateBFC", "press ContinueBFC");
			// Turning two of the three samples off leaves one active sample, and that is reported
			// as not enough.
			Assert.True(s.Find("NotEnoughActiveSamples").activeSelf);
			s.Do("press NotEnoughActiveSamples/Cancel");
			// Cancel closes the check without the validity warning and without making a circle.
			Assert.False(s.Find("ValidityWarningDialog").activeSelf);
			Assert.Null(Circle());
		}
		using (Session s = Ridge())
		{
			s.Do("choose PointPlaneDropdown 3", "doubleclick " + Session.OnModel(0.5f, 0.5f), "wait 10", "move 1200 700",
				"choose ProbeDropdown 7", "press CreateBFC", "press ContinueBFC");
			// A fourth point on the east side with a different feature type triggers the
			// mixed-type dialog.
			Assert.True(s.Find("DifferentFeatureTypes").activeSelf);
			// The dialog puts each feature type found on its own line after a leading newline: S0
			// for the ridge samples and Fault for the added point.
			Assert.Equal("\nS0\nFault", s.Find("DifferentFeatureTypes/Text").GetComponent<Text>().text);
			s.Do("press DifferentFeatureTypes/Continue", "wait 2");
			Assert.NotNull(Circle());
			Assert.False(s.Find("ValidityWarningDialog").activeSelf);

			// Deleting the circle's only Fault is only warned of, so its heading stays.
			s.Do("choose ProbeDropdown 0", "press SampleElement(Clone)#4", "press DeleteButton");
			Assert.True(s.Find("DeletionWarningDialog").activeSelf);
			Assert.True(s.Find("Fault").activeSelf);
			// The heading still counts its one Fault sample, so the warning alone has not deleted
			// it.
			Assert.Equal(1, s.Find("Fault").GetComponent<SampleHeadingToggleController>()._numChildren);
		}
		using (Session s = Ridge())
		{
			// Cancel forgets the mixed samples: with the Fault hidden, the next try is a plain circle.
			s.Do("choose PointPlaneDropdown 3", "doubleclick " + Session.OnModel(0.5f, 0.5f), "wait 10", "move 1200 700",
				"choose ProbeDropdown 7", "press CreateBFC", "press ContinueBFC", "press DifferentFeatureTypes/Cancel",
				"toggle SampleElement(Clone)#4/Toggles/OnOffToggle off", "press CreateBFC", "press ContinueBFC", "wait 2");
			Assert.False(s.Find("ValidityWarningDialog").activeSelf);
			Assert.NotNull(Circle());
			// Only the Fault point is looked up here, and it must still be off after the circle is
			// built.
			Assert.False(Session.Samples().Single(p => p.GetProbeType() == Probe.POINT && p.GetFeatureType() == FeatureType.FAULT).sb.onOffToggle.isOn);
		}
		using (Session s = new Session())
		{
			s.Import(s.Site());
			// An import with no samples still reaches the not-enough check without throwing.
			s.Do("choose ProbeDropdown 7", "press CreateBFC", "press ContinueBFC");
			Assert.True(s.Find("NotEnoughActiveSamples").activeSelf);
			Assert.Equal(0, s.Player.Exceptions);
		}
		using (Session s = Ridge())
		{
			// Probe 3 with two clicks adds a lineation, so the active samples mix lineations with
			// points and the sample-type check fires.
			s.Do("choose ProbeDropdown 3", "doubleclick " + Session.OnModel(0.2f, 0.5f), "wait 10", "doubleclick " + Session.OnModel(0.6f, 0.5f), "wait 10",
				"move 1200 700", "choose ProbeDropdown 7", "press CreateBFC", "press ContinueBFC");
			Assert.True(s.Find("DifferentSampleTypes").activeSelf);
			Assert.Equal(0, s.Player.Exceptions);
		}
	}

	[Fact]
	public void AbortClosesTheWarningAndUnlocksTheSamples()
	{
		using Session s = Ridge();
		s.Do("choose ProbeDropdown 7", "press CreateBFC", "press AbortBFC");
		Assert.False(s.Find("BFCircleWarningDialog").activeSelf);
		// Abort closes the warning and also resets the probe dropdown to the sample entry.
		Assert.Equal(ProbeType.sampleTypeIndex, s.Find("ProbeDropdown").GetComponent<Dropdown>().value);
		Assert.All(Session.Samples(), p => Assert.True(p.sb.onOffToggle.interactable));
		Assert.Null(Circle());

		// Picking another probe while the warning is open unlocks them as well.
		s.Do("press CreateBFC", "choose ProbeDropdown 0");
		Assert.False(s.Find("BFCircleWarningDialog").activeSelf);
		Assert.All(Session.Samples(), p => Assert.True(p.sb.onOffToggle.interactable));
		Assert.Equal(0, s.Player.Exceptions);
	}

	[Fact]
	public void DeletingASampleOfTheCircleAsksFirstThenRebuildsOrRemovesIt()
	{
		using Session s = Ridge();
		s.Do("choose ProbeDropdown 7", "press CreateBFC", "press ContinueBFC", "wait 2", "choose ProbeDropdown 0");
		PlaneData first = Circle();

		s.Do("press SampleElement(Clone)#1", "press DeleteButton");
		Assert.True(s.Find("DeletionWarningDialog").activeSelf);
		s.Do("press CancelDelete");
		// Cancelling leaves all four samples: the three points and the circle.
		Assert.Equal(4, Session.Samples().Length);

		// After Continue, the deleted point is gone and a circle is rebuilt from the two points
		// left, so the count stays at three: two points and one new circle.
		s.Do("press DeleteButton", "press ContinueDelete", "wait 3");
		Assert.Equal(3, Session.Samples().Length);
		// Unity's overloaded == reports a destroyed object as null while the reference itself
		// remains. Assert.Null would therefore not see that the old circle was destroyed.
		Assert.True(first == null);
		Assert.Equal(2, CircleOfBestFitBehaviour.activeSamples.Count);
		Assert.NotNull(Circle());

		// The next sample is selected; deleting it leaves one sample, too few for a circle.
		s.Do("press DeleteButton", "press ContinueDelete", "wait 3");
		// With one point left, no circle is rebuilt and the old one is removed, leaving a single
		// sample.
		Assert.Null(Circle());
		Assert.Single(Session.Samples());
		Assert.Equal(0, s.Player.Exceptions);
	}
}
