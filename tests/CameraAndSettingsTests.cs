/*
 * Checks camera navigation, the settings menu, save-and-quit and a few scene components by
 * scripting input through a Session and reading back transforms, UI text and slider values.
 * Imported opens a session on an optional folder and imports a site. Tests that pass the same
 * folder to a second Session check that the settings written by the first are read again at start,
 * and then delete the folder. The plunge in the status text measures turning in degrees: the view
 * starts at plunge 90, since one 30-degree turn reads 60.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Navigating, the settings, quitting with a save, the small components.
public class CameraAndSettingsTests
{
	/// <summary>
	/// A null folder leaves the choice of folder to Session; passing a folder lets a later Session
	/// start from the same saved settings.
	/// </summary>
	static Session Imported(string folder = null)
	{
		var s = new Session(folder);
		s.Import(s.Site());
		s.Do("move 500 400");
		return s;
	}

	static Text Text(Session s, string name) => s.Find(name).GetComponent<Text>();

	[Fact]
	public void KeysRotatePanAndZoomTheViewAndTheStatusFollows()
	{
		using Session s = Imported();
		Transform rig = s.Find("CameraRig").transform, cam = Camera.main.transform;
		// This is the rig's position right after import, which the pan checks below measure
		// against.
		Assert.Equal(new Vector3(4.2f, 28.5f, 9f), rig.position);
		Vector2 icon = s.Find("StereoNetCamPoint").GetComponent<RectTransform>().anchoredPosition;

		// 25 degrees a second times the key sensitivity (6): 6 frames turn the view 30 degrees.
		s.Do("key W 6");
		Assert.Equal("View\nPlunge: 60 Trend: 180", Text(s, "StatusText").text);
		// The camera's icon on the stereonet moves as soon as the view turns.
		Assert.NotEqual(icon, s.Find("StereoNetCamPoint").GetComponent<RectTransform>().anchoredPosition);
		Vector3 at = rig.position;
		s.Do("key LeftArrow 10");
		// Ten frames of the left arrow must pan the rig more than one unit; the direction is not
		// checked.
		Assert.True((rig.position - at).magnitude > 1f);
		float z = cam.localPosition.z;
		s.Do("key Equals 10");
		// step is the forward distance that ten frames of Equals move the camera.
		float step = cam.localPosition.z - z;
		Assert.True(step > 0.5f);
		s.Do("key Space+Minus 10");
		// With Space held, Minus zooms back at one tenth of the Equals speed. For example, if
		// Equals moved the camera 5 units, ten frames of Space+Minus take it 0.5 back, leaving it
		// 4.5 ahead of z.
		Assert.Equal(-step / 10f, cam.localPosition.z - z - step, 3);
		Assert.Equal(0, s.Player.Exceptions);
	}

	[Fact]
	public void MouseDragsRotateAndPanAndTheWheelZooms()
	{
		using Session s = Imported();
		Transform rig = s.Find("CameraRig").transform, cam = Camera.main.transform;
		Quaternion turned = rig.rotation;
		s.Do("drag left 400 300 450 300");
		Assert.NotEqual(turned, rig.rotation);

		// A right drag and a left drag with ctrl held must both pan the rig without rotating it.
		foreach (string drag in new[] { "drag right 400 300 450 300", "drag left 400 300 450 300 ctrl" })
		{
			Vector3 at = rig.position;
			turned = rig.rotation;
			s.Do(drag);
			// Quaternion == allows a small tolerance, so tiny rounding during the pan does not
			// count as a turn.
			Assert.True(rig.rotation == turned, drag);
			Assert.True((rig.position - at).magnitude > 0.1f, drag);
		}
		float z = cam.localPosition.z;
		s.Do("scroll 1");
		Assert.True(cam.localPosition.z > z);
		Assert.Equal(0, s.Player.Exceptions);
	}

	[Fact]
	public void HoveringTheStereonetGivesThePlaneOfThatPole()
	{
		using Session s = Imported();
		var corners = new Vector3[4];
		s.Find("StereoNet").GetComponent<RectTransform>().GetWorldCorners(corners);
		// GetWorldCorners fills the array bottom-left, top-left, top-right, bottom-right, so
		// corners 0 and 2 are opposite and their midpoint is the net's centre.
		Vector3 centre = (corners[0] + corners[2]) / 2;
		// Half the width is the net's radius. The pole for a 60-degree plunge lands about 0.366 of
		// that radius east of the centre.
		float radius = (corners[2].x - corners[0].x) / 2;
		// A pole plunging 60 degrees east, at R·sqrt(1 - sin 60) from the centre, is a plane dipping 30 west.
		s.Do("move " + Session.Pixel(centre + new Vector3(radius * Mathf.Sqrt(1f - Mathf.Sin(60f * Mathf.Deg2Rad)), 0f, 0f)));
		Assert.Equal(("Pole-to-plane", "Dip: 30", "Dir: 270"), (Text(s, "PoleToPlaneText").text, Text(s, "DipText").text, Text(s, "DirText").text));
		s.Do("move 500 400");
		// Moving the pointer off the net clears the readout.
		Assert.Equal("", Text(s, "PoleToPlaneText").text);
		Assert.Equal(0, s.Player.Exceptions);
	}

	[Fact]
	public void SensitivitiesFollowTheirCurveAndComeBackAtTheNextStart()
	{
		string folder = Session.NewFolder();
		using (Session s = Imported(folder))
		{
			CameraControls controls = s.Find("CameraRig").GetComponent<CameraControls>();
			s.Do("press MenuButton", "press Settings", "slide MouseNavigationSensitivity 3");
			// At slider value 3 the rotation speed is 200.
			Assert.Equal(200f, controls.mouseRotationSpeed, 2);
			s.Do("slide MouseNavigationSensitivity 9");
			// At 9 the expected speed is 99 / 6 × 400 − 4000 = 16.5 × 400 − 4000 = 2600.
			Assert.Equal(9f * 11f / 6f * 400f - 4000f, controls.mouseRotationSpeed, 1);
			s.Do("toggle KeySensitivityToggle on");
			// Turning key sensitivity on hides the mouse slider and turns the mouse toggle off, so
			// only one sensitivity mode is active at a time.
			Assert.False(s.Find("MouseNavigationSensitivity").activeSelf);
			Assert.False(s.Find("MouseSensitivityToggle").GetComponent<Toggle>().isOn);
			s.Do("slide KeyNavigationSensitivity 2", "press ResumeFromSettings", "key W 9");
			// At key sensitivity 2, nine frames turn 15 degrees, where six frames at the default 6
			// turn 30, so the plunge goes from 90 to 75.
			Assert.Equal("View\nPlunge: 75 Trend: 180", Text(s, "StatusText").text);
		}
		using (var s = new Session(folder))
		{
			// A fresh Session on the same folder reads both slider values back.
			Assert.Equal(9f, s.Find("MouseNavigationSensitivity").GetComponent<Slider>().value);
			Assert.Equal(2f, s.Find("KeyNavigationSensitivity").GetComponent<Slider>().value);
		}
		Session.Delete(folder);
	}

	[Fact]
	public void StereonetOrInstructionsPoleSizeAndSpreadAreKeptForTheNextStart()
	{
		string folder = Session.NewFolder();
		using (Session s = Imported(folder))
		{
			s.Do("doubleclick " + Session.OnModel(0.5f, 0.5f), "wait 10", "move 1200 700", "press MenuButton", "press Settings",
				"toggle DisplayInstructions on");
			// Showing the instructions hides the stereonet and unticks its toggle.
			Assert.False(s.Find("StereoNet").activeSelf);
			Assert.True(s.Find("Instructions").activeSelf);
			Assert.False(s.Find("DisplayStereoNet").GetComponent<Toggle>().isOn);
			s.Do("toggle DisplayInstructions off");
			// Toggling DisplayInstructions off is expected to leave it on: the two display toggles
			// act as a pair in which one always stays chosen.
			Assert.True(s.Find("DisplayInstructions").GetComponent<Toggle>().isOn);
			s.Do("slide PoleSize 2", "slide MultipleSpread 12");
			// Pole size 2 rescales the existing sample's stereonet point straight away.
			Assert.Equal(2f, Session.Samples()[0].sb.stereoNetPointInstance.GetComponent<StereoNetPointBehaviour>().point.transform.localScale.x, 3);
		}
		using (var s = new Session(folder))
		{
			Assert.True(s.Find("DisplayInstructions").GetComponent<Toggle>().isOn);
			Assert.False(s.Find("StereoNet").activeSelf);
			Assert.StartsWith("To rotate the camera, click and drag mouse or use W, S, A, D, Q and E.", Text(s, "InstructionsText").text);
			Assert.Equal(2f, s.Find("PoleSize").GetComponent<Slider>().value);
			// The spread slider's value ends up on the RayCaster component of Managers.
			Assert.Equal(12f, s.Find("Managers").GetComponent<RayCaster>().spread);
		}
		Session.Delete(folder);
	}

	[Fact]
	public void CameraKeysAreRebound_RefusingShiftAndRepeats_AndKeptForTheNextStart()
	{
		string folder = Session.NewFolder();
		// The twelve keys are entered in prompt order, starting with rotate up, and the
		// instructions name the first six.
		string[] keys = { "I", "K", "J", "L", "U", "O", "P", "Semicolon", "F", "H", "T", "G" };
		using (Session s = Imported(folder))
		{
			s.Do("press MenuButton", "press Settings", "press ChangeCameraControls");
			Assert.Equal("Please press key for rotate up", Text(s, "KeyControlsText").text);
			// A shift key is refused with an error, and the prompt stays on rotate up.
			s.Do("key LeftShift");
			Assert.Equal("Error: that key cannot be chosen for camera controls", Text(s, "KeyControlsText").text);
			s.Do("key I", "key I");
			Assert.Equal("Error: that key is already in use", Text(s, "KeyControlsText").text);
			// After 70 frames the error gives way to the next prompt.
			s.Do("wait 70");
			Assert.Equal("Please press key for rotate down", Text(s, "KeyControlsText").text);
			foreach (string k in keys.Skip(1)) s.Do("key " + k);
			Assert.Equal("Success! Key controls have been changed", Text(s, "KeyControlsText").text);
			Assert.StartsWith("To rotate the camera, click and drag mouse or use I, K, J, L, U and O.", Text(s, "InstructionsText").text);
			s.Do("press ResumeFromSettings", "move 500 400", "key I 6");
			Assert.Equal("View\nPlunge: 60 Trend: 180", Text(s, "StatusText").text);
			// Once the keys are rebound, W no longer turns the view, so the plunge stays at 60.
			s.Do("key W 6");
			Assert.Equal("View\nPlunge: 60 Trend: 180", Text(s, "StatusText").text);
		}
		using (Session s = Imported(folder))
		{
			// The custom binding survives into a new session on the same folder.
			s.Do("key I 6");
			Assert.Equal("View\nPlunge: 60 Trend: 180", Text(s, "StatusText").text);
			s.Do("press MenuButton", "press Settings", "press ResumeFromSettings");
			Assert.StartsWith("To rotate the camera, click and drag mouse or use I, K, J, L, U and O.", Text(s, "InstructionsText").text);
			Assert.Equal("Camera key controls currently set to custom", Text(s, "KeyControlsText").text);
			s.Do("press MenuButton", "press Settings", "press DefaultControls", "press ResumeFromSettings", "move 500 400", "key W 6");
			// Default controls bring W back: from plunge 60 after I, six frames of W reach 30.
			Assert.Equal("View\nPlunge: 30 Trend: 180", Text(s, "StatusText").text);
			Assert.Equal(0, s.Player.Exceptions);
		}
		Session.Delete(folder);
	}

	[Fact]
	public void SaveAndQuitSavesThroughTheChooserAndCancelGoesBack()
	{
		using Session s = Imported();
		s.Do("doubleclick " + Session.OnModel(0.5f, 0.5f), "wait 10", "press MenuButton", "press Quit", "press SaveAndQuit");
		// Quitting is blocked while the save chooser is open.
		Assert.False(s.Find("QuitNow").GetComponent<Button>().interactable);
		s.Do("press Cancel");
		// Cancel returns to the quit menu's default buttons without quitting.
		Assert.False(s.Player.Quitted);
		Assert.True(s.Find("QuitNow").GetComponent<Button>().interactable);
		Assert.True(s.Find("DefaultButtons").activeSelf);

		s.Do("press MenuButton", "press Quit", "press SaveAndQuit", "type FileName site", "press OK");
		Assert.True(s.Player.Quitted);
		// The name typed as site is saved with the .gvx extension in the session folder.
		Assert.True(File.Exists(Path.Combine(s.Folder, "site.gvx")));
		Assert.Equal(0, s.Player.Exceptions);
	}

	[Fact]
	public void TheSmallComponentsDoTheirPartInTheScene()
	{
		using var s = new Session();
		MeshRenderer north = s.Find("North").GetComponent<MeshRenderer>();
		// The north marker stays hidden until a site is imported.
		Assert.False(north.enabled);
		Image delete = s.Find("DeleteButton").GetComponent<Image>();

		s.Import(s.Site());
		Assert.True(north.enabled);
		// The delete button's image shows only once a sample is selected.
		Assert.False(delete.enabled);
		// Probe 8 places a ruler between the two points, and W then turns the view, so the checks
		// below run against a moved camera.
		s.Do("choose ProbeDropdown 8", "doubleclick " + Session.OnModel(-0.5f, 0f), "wait 10", "doubleclick " + Session.OnModel(0.5f, 0f), "wait 10",
			"move 1200 700", "press SampleElement(Clone)#1", "key W 10");
		Assert.True(delete.enabled);
		Camera main = Camera.main, axisCamera = s.Find("AxisCamera").GetComponent<Camera>();
		// The ruler's measurement graphic turns with the main camera.
		Assert.True(Session.Samples()[0].rulerMeasurementGraphic.transform.rotation == main.transform.rotation);
		Assert.Equal(main.transform.position, axisCamera.transform.position);
		Transform gizmo = s.Find("AxisGizmo").transform;
		// The gizmo keeps world orientation while sitting at viewport point 0.72, 0.79 and depth
		// 30 of the axis camera, which shares the main camera's position.
		Assert.True(Quaternion.identity == gizmo.rotation);
		Assert.True((axisCamera.ViewportToWorldPoint(new Vector3(0.72f, 0.79f, 30f)) - gizmo.position).magnitude < 1e-3f);
		Assert.Equal(0, s.Player.Exceptions);
	}
}
