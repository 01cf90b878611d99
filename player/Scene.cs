/*
 * Creates every object of a session in one pass. It builds the camera rig and gizmo, the
 * controllers, the manager components, the overlay canvas with its panels and dialogs, and the
 * prefabs, then assigns the scripts' fields to them. Objects are made before the wiring that
 * refers to them, and each prefab before the prefabs and fields that take it, so the order of
 * Build follows those dependencies. Panels that start hidden are deactivated once their children
 * exist. The helpers build each UI piece with the child layout the scripts index into, at
 * bottom-left anchored positions in reference units.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Builds the scene the scripts expect, as the Unity editor's scene and prefabs hold it: the
/// objects their fields, GetComponent calls, child indices and names look for, wired together.
/// The UI sits in a screen overlay canvas with a 640×360 reference resolution (scale 2 on the
/// 1280×720 screen); UIOverlay's children are anchored bottom left, in reference units, so that
/// RayCaster.isMouseOverGUI and the 3D view rectangle in CameraControls (0, 40, 470, 275) hold.
/// </summary>
public static class Scene
{
	/// <summary>
	/// Layer index given to the shapes the scripts pick with rays: marker shapes, plane of best fit
	/// nodes and the ruler's vector.
	/// </summary>
	public const int RayCasts = 8;

	/// <summary>
	/// Options of ProbeDropdown in value order: value 0 is "Point", 4 is "Plane of best fit" and 9
	/// is "Hotspot".
	/// </summary>
	static readonly string[] probes = { "Point", "Multiple", "Neighbour", "Lineation", "Plane of best fit", "Multi-line", "Text label", "Best fit circle", "Ruler", "Hotspot" };
	/// <summary>
	/// Options of PointPlaneDropdown in value order; "Other" is value 7.
	/// </summary>
	static readonly string[] planar = { "S0", "S1", "S?", "Fault", "Joint", "Vein", "Fold axial plane", "Other" };
	/// <summary>
	/// Options of LineationDropdown in value order; "Slickenline" is value 7.
	/// </summary>
	static readonly string[] linear = { "Intersection", "Fold axis", "Stretching", "L1", "L2", "L3", "Mineral", "Slickenline", "Slickenfibre", "Other" };
	/// <summary>
	/// Seven colours, each expanded below into three thickness options.
	/// </summary>
	static readonly string[] lineColours = { "Red", "Blue", "Spring green", "Orange", "Magenta", "Cyan", "Yellow" };
	// TextLabelColourDropdown's value v picks CreateSamplePanelBehaviour.cols[v + 22].
	static readonly string[] labelColours = { "Flamingo", "Blueberry", "Sage", "Tangerine", "Pink", "Peacock", "Cocoa" };
	/// <summary>
	/// Options of TextLabelSizeDropdown; the value is the index, so value 2 is "48".
	/// </summary>
	static readonly string[] labelSizes = { "24", "36", "48", "72", "144" };

	public static void Build()
	{
		// The 3D side: camera rig, axis gizmo, controllers and the samples' container.
		GameObject rig = Obj("CameraRig", null);
		// CameraControls sits on the rig, and the camera is a child four units behind it, so the
		// camera starts at (0, 0, −14) in world space.
		CameraControls cameraControls = rig.AddComponent<CameraControls>();
		GameObject mainCamera = Obj("Main Camera", rig.transform);
		mainCamera.tag = "MainCamera";
		mainCamera.transform.localPosition = new Vector3(0f, 0f, -4f);
		Camera camera = mainCamera.AddComponent<Camera>();
		rig.transform.position = new Vector3(0f, 0f, -10f);

		GameObject gizmo = Obj("AxisGizmo", null);
		// AxisXYZ follows the main camera. The North box, one unit long along +Z, is the gizmo's
		// child.
		gizmo.AddComponent<AxisXYZ>().target = mainCamera.transform;
		GameObject north = MeshObject("North", gizmo.transform, Box(0.1f, 0.02f, 1f), 0, false);
		north.AddComponent<AxisPointNorth>();
		GameObject axisCamera = Obj("AxisCamera", null);
		// The axis camera has depth 1, above the main camera, and copies it through CopyCamera.
		// PostRenderAxis is given both the gizmo and the main camera.
		axisCamera.AddComponent<Camera>().depth = 1;
		axisCamera.AddComponent<CopyCamera>().target = camera;
		PostRenderAxis postRender = axisCamera.AddComponent<PostRenderAxis>();
		postRender.axis = gizmo;
		postRender.otherCamera = mainCamera;

		GameObject cylinder = MeshObject("Cylinder", null, Box(0.1f, 0.1f, 0.1f), 0, false);
		cylinder.AddComponent<GetCylinderPoints>();

		// GPSCoords sits on an object named Model, and FileImport and Export are both given this
		// one instance.
		GPSCoords gps = Obj("Model", null).AddComponent<GPSCoords>();
		GameObject samples = Obj("Samples", null);
		SampleOrder sampleOrder = samples.AddComponent<SampleOrder>();
		sampleOrder.samples = new List<GameObject>();
		// The samples container starts inactive, with an empty list in SampleOrder.
		samples.SetActive(false);
		LineationController lineationController = Obj("LineationNodes", null).AddComponent<LineationController>();
		PlaneOfBestFit planeOfBestFit = Obj("PlaneOfBestFitNodes", null).AddComponent<PlaneOfBestFit>();
		MultiLineController multiLineController = Obj("MultiLineNodes", null).AddComponent<MultiLineController>();
		RulerController rulerController = Obj("RulerNodes", null).AddComponent<RulerController>();

		GameObject managers = Obj("Managers", null);
		RayCaster rayCaster = managers.AddComponent<RayCaster>();
		// RayCaster starts disabled. Its spread of 5 equals the initial value of the
		// MultipleSpread slider built further down.
		rayCaster.enabled = false;
		rayCaster.spread = 5f;
		FileImport fileImport = managers.AddComponent<FileImport>();
		LoadSaveController loadSave = managers.AddComponent<LoadSaveController>();
		QuitButton quit = managers.AddComponent<QuitButton>();
		OpenMenu openMenu = managers.AddComponent<OpenMenu>();
		managers.AddComponent<GlobalReferences>();
		managers.AddComponent<PlatformCheck>();
		// Both legacy shaders are looked up once and handed to FileImport.
		Shader diffuse = Shader.Find("Legacy Shaders/Diffuse"), transparent = Shader.Find("Legacy Shaders/Transparent/Diffuse");
		fileImport.legacyDiffuseShader = diffuse;
		fileImport.legacyTransparentShader = transparent;
		fileImport.gps = gps;
		fileImport.idealScale = 6f;

		// This is the scene's only EventSystem; Player sends its pointer events to
		// EventSystem.current.
		new GameObject("EventSystem").AddComponent<EventSystem>();

		// The overlay canvas.
		GameObject canvas = new GameObject("Canvas", typeof(RectTransform));
		canvas.AddComponent<Canvas>();
		CanvasScaler scaler = canvas.AddComponent<CanvasScaler>();
		// The canvas is 640×360 reference units, scaled by 2 and centred at (640, 360), so its
		// bottom left is the screen's bottom left. A reference point (x, y) lands at screen pixel
		// (2x, 2y).
		scaler.referenceResolution = new Vector2(640f, 360f);
		RectTransform canvasRect = (RectTransform)canvas.transform;
		canvasRect.sizeDelta = new Vector2(640f, 360f);
		canvasRect.localScale = new Vector3(2f, 2f, 1f);
		canvasRect.position = new Vector3(640f, 360f, 0f);
		GameObject overlay = new GameObject("UIOverlay", typeof(RectTransform));
		overlay.transform.SetParent(canvas.transform, false);
		RectTransform overlayRect = (RectTransform)overlay.transform;
		// UIOverlay stretches over the whole canvas, so the bottom-left positions of its children
		// are canvas coordinates.
		overlayRect.anchorMin = Vector2.zero;
		overlayRect.anchorMax = Vector2.one;
		overlayRect.sizeDelta = Vector2.zero;
		Transform ui = overlay.transform;

		// Status panel and banner.
		GameObject statusPanel = Panel("StatusPanel", ui, 0, 0, 470, 40).gameObject;
		// The status panel spans reference 0..470 by 0..40, which is screen 0..940 by 0..80, under
		// the 3D view. It and the banner both start hidden.
		Text statusText = Label("StatusText", statusPanel.transform, "", 5, 20, 220, 18);
		Text liveStatusText = Label("LiveStatusText", statusPanel.transform, "", 240, 2, 220, 36);
		statusPanel.SetActive(false);
		GameObject banner = Panel("Banner", ui, 0, 315, 470, 45).gameObject;
		Text bannerFileName = Label("ProjectName", banner.transform, "", 5, 15, 380, 16);
		banner.AddComponent<ChangeProjectText>();
		// The menu button calls OpenMenu.MenuButton, the same handler as the menu's Resume button.
		Button menuButton = Btn("MenuButton", banner.transform, "Menu", openMenu.MenuButton, 400, 15);
		banner.SetActive(false);

		// The right panel: probe choice and its panels, stereonet, sample list.
		GameObject rightPanel = Panel("RightPanel", ui, 470, 0, 170, 360).gameObject;
		// The right panel fills reference x 470..640 at full height, the strip to the right of the
		// 3D view.
		Transform right = rightPanel.transform;
		Dropdown probeDropdown = Drop("ProbeDropdown", right, probes, 5, 340);
		ProbeType probeType = probeDropdown.gameObject.AddComponent<ProbeType>();
		// All the probe option panels and both instruction labels share one slot at (5, 320); only
		// the point and plane panel starts shown.
		GameObject pointPlanePanel = Panel("PointPlaneDropdownPanel", right, 5, 320, 160, 18).gameObject;
		Dropdown pointPlaneDropdown = Drop("PointPlaneDropdown", pointPlanePanel.transform, planar, 0, 0);
		GameObject lineationPanel = Panel("LineationDropdownPanel", right, 5, 320, 160, 18).gameObject;
		Dropdown lineationDropdown = Drop("LineationDropdown", lineationPanel.transform, linear, 0, 0);
		lineationPanel.SetActive(false);
		GameObject multilinePanel = Panel("MultilineDropdownPanel", right, 5, 320, 160, 18).gameObject;
		// Options run colour by colour with thickness 1 to 3, so index = colour × 3 + thickness −
		// 1. "Orange 2" is 3 × 3 + 1 = 10, and there are 21 options in all.
		var multilineOptions = new List<string>();
		foreach (string colour in lineColours)
			for (int thickness = 1; thickness <= 3; thickness++) multilineOptions.Add(colour + " " + thickness);
		Dropdown multilineDropdown = Drop("MultilineDropdown", multilinePanel.transform, multilineOptions.ToArray(), 0, 0);
		// Finish calls MultiLineController.DrawLine and starts hidden inside its panel.
		GameObject finishMultiLine = Btn("FinishMultiLine", multilinePanel.transform, "Finish", multiLineController.DrawLine, 100, 0).gameObject;
		finishMultiLine.SetActive(false);
		multilinePanel.SetActive(false);
		GameObject textLabelPanel = Panel("TextLabelDropdownPanel", right, 5, 320, 160, 18).gameObject;
		Dropdown labelColourDropdown = Drop("TextLabelColourDropdown", textLabelPanel.transform, labelColours, 0, 0);
		Dropdown labelSizeDropdown = Drop("TextLabelSizeDropdown", textLabelPanel.transform, labelSizes, 80, 0);
		textLabelPanel.SetActive(false);
		GameObject rulerInstructions = Label("RulerInstructions", right, "Click the start, then the end of the ruler", 5, 320, 160, 18).gameObject;
		rulerInstructions.SetActive(false);
		GameObject hotspotInstructions = Label("HotspotInstructions", right, "Click the model to place a hotspot", 5, 320, 160, 18).gameObject;
		hotspotInstructions.SetActive(false);
		// CurrentMeasurement and FinishPBFPanel share the slot at (5, 295); EditTextLabelPanel,
		// ChangeSamplePanel and CreateBFCPanel share (5, 275).
		GameObject currentMeasurement = Panel("CurrentMeasurement", right, 5, 295, 160, 24).gameObject;
		Text currentMeasurementText = Label("CurrentMeasurementText", currentMeasurement.transform, "", 0, 0, 160, 24);
		currentMeasurement.SetActive(false);
		GameObject finishPbf = Panel("FinishPBFPanel", right, 5, 295, 160, 24).gameObject;
		Text fitnessText = Label("FitnessText", finishPbf.transform, "", 0, 6, 60, 12);
		Btn("FinishPBF", finishPbf.transform, "Finish", planeOfBestFit.FinishPBF, 70, 6);
		finishPbf.SetActive(false);
		GameObject editPanel = Panel("EditTextLabelPanel", right, 5, 275, 160, 18).gameObject;
		Button editButton = Btn("EditButton", editPanel.transform, "Edit", rayCaster.EditSampleButton, 0, 0);
		editButton.interactable = false;
		editPanel.SetActive(false);
		GameObject changePanel = Panel("ChangeSamplePanel", right, 5, 275, 160, 18).gameObject;
		Button changeButton = Btn("ChangeButton", changePanel.transform, "Change", rayCaster.ChangeSampleButton, 0, 0);
		changeButton.interactable = false;
		// Rotate selected (usable while a plane of best fit is selected) shows the rotate and move
		// buttons, each turning or moving the plane while it is held.
		GameObject rotatePanel = Panel("RotatePBFPanel", right, 5, 255, 160, 18).gameObject;
		// The button has no click handler of its own and starts not interactable; its only
		// listener is the persistent one added next.
		Button rotateButton = Btn("RotateSelected", rotatePanel.transform, "Rotate selected", null, 0, 0, 80, 18);
		rotateButton.interactable = false;
		GameObject rotateControls = Panel("RotateControls", ui, 120, 40, 160, 40).gameObject;
		// Persistent listeners carry a bool argument: Rotate selected shows RotateControls, and
		// Done hides it again.
		rotateButton.onClick.AddPersistentListener(rotateControls.SetActive, true);
		Btn("Done", rotateControls.transform, "Done", null, 50, 0, 60, 10).onClick.AddPersistentListener(rotateControls.SetActive, false);
		string[] axes = { "Z", "Y", "X" };
		// Twelve buttons: i 0..5 rotate on the row at y 28 and i 6..11 move on the row at y 16.
		// Even i is +, odd i is −, and (i / 2) % 3 picks Z, Y or X. For example, i = 8 gives
		// "MoveY+" at x 52, with xyz 1.
		for (int i = 0; i < 12; i++)
		{
			bool rotating = i < 6;
			int direction = i % 2 == 0 ? 1 : -1;
			string name = (rotating ? "Rotate" : "Move") + axes[(i / 2) % 3] + (direction > 0 ? "+" : "-");
			Button b = Btn(name, rotateControls.transform, name, null, (i % 6) * 26, rotating ? 28 : 16, 24, 10);
			RotateButtonPressed pressed = b.gameObject.AddComponent<RotateButtonPressed>();
			pressed.rotating = rotating;
			pressed.direction = direction;
			pressed.xyz = (i / 2) % 3;
			pressed.rayCaster = rayCaster;
		}
		// The rotate axis is a thin box outside the UI. It is hidden and handed to RotateBFP.
		GameObject rotateAxis = MeshObject("RotateAxis", null, Box(0.02f, 0.5f, 0.02f), 0, false);
		rotateAxis.SetActive(false);
		RotateBFP rotateBfp = rotateControls.AddComponent<RotateBFP>();
		rotateBfp.axis = rotateAxis;
		rotateBfp.rayCaster = rayCaster;
		rotateControls.SetActive(false);
		rotatePanel.SetActive(false);
		GameObject createBfcPanel = Panel("CreateBFCPanel", right, 5, 275, 160, 18).gameObject;
		// CreateBFC has no handler here; ProbeType is given it below.
		Button createBfc = Btn("CreateBFC", createBfcPanel.transform, "Create", null, 0, 0);
		createBfcPanel.SetActive(false);

		GameObject stereoNet = Panel("StereoNet", right, 10, 100, 150, 150).gameObject;
		// The stereonet's ToggleGroup allows nothing to be selected. GlobalReferences.NetBG is a
		// static assigned after Player has restored the statics, so each session points it at its
		// own net.
		stereoNet.AddComponent<ToggleGroup>().allowSwitchOff = true;
		GlobalReferences.NetBG = stereoNet;
		Image camPoint = Image("StereoNetCamPoint", stereoNet.transform, 0, 0, 4, 4);
		// The camera point is centred in the net, so a 4×4 point in the 150×150 panel spans 73..77
		// on each axis.
		Centre(camPoint.rectTransform);
		GameObject instructions = Panel("Instructions", right, 10, 100, 150, 150).gameObject;
		Text instructionsText = Label("InstructionsText", instructions.transform, "To rotate the camera, click and drag mouse or use W, S, A, D, Q and E.\n" +
			"To pan the camera, right click and drag mouse or use arrow keys.\nTo zoom, use the mouse scrollwheel or + and -.", 0, 0, 150, 150);
		// The instructions use the stereonet's rect and start hidden.
		instructions.SetActive(false);
		// Three labels in a row under the net, which CameraControls is given below.
		Text poleToPlane = Label("PoleToPlaneText", right, "", 5, 86, 60, 12);
		Text dipText = Label("DipText", right, "", 65, 86, 45, 12);
		Text dirText = Label("DirText", right, "", 110, 86, 45, 12);

		GameObject masters = Panel("MasterToggles", right, 5, 72, 160, 12).gameObject;
		ToggleController toggleController = masters.AddComponent<ToggleController>();
		// Both master toggles start locked, with show-all on and great circles off. RayCaster
		// reaches them through the ToggleController.
		toggleController.onOffToggle = Tgl("ShowAllToggle", masters.transform, true, 0, 0);
		toggleController.onOffToggle.interactable = false;
		toggleController.greatCirclesToggle = Tgl("GreatCirclesToggle", masters.transform, false, 40, 0);
		toggleController.greatCirclesToggle.interactable = false;
		toggleController.raycastController = rayCaster;
		Button delete = Btn("DeleteButton", masters.transform, "Delete", null, 100, 0, 50, 12);
		// DeleteButtonController shares the list's ToggleGroup and is later given the file dialog.
		DeleteButtonController deleteController = delete.gameObject.AddComponent<DeleteButtonController>();

		// The list sits at the bottom of the panel, 170×70. Its ToggleGroup allows switching off,
		// so no entry needs to be selected.
		GameObject list = Panel("ListOfSamples", right, 0, 0, 170, 70).gameObject;
		ToggleGroup listGroup = list.AddComponent<ToggleGroup>();
		listGroup.allowSwitchOff = true;
		deleteController.tg = listGroup;
		SampleButtonIndexChooser chooser = list.AddComponent<SampleButtonIndexChooser>();
		OrderController order = list.AddComponent<OrderController>();
		SampleHeadingToggleController[] headings = Headings(list.transform);
		// The right panel stands behind the menu from the start: a project loaded from the menu
		// fills the list while the model is still loading.
		AssignHeadings(chooser, order, headings);

		// Warnings of the best fit circle.
		GameObject bfcBox = Rect("BestFitCircle", ui, 0, 0, 0, 0).gameObject;
		// A zero-sized holder for the circle controller; its dialogs are built next.
		CircleOfBestFitBehaviour circle = bfcBox.AddComponent<CircleOfBestFitBehaviour>();
		GameObject bfcWarning = Panel("BFCircleWarningDialog", ui, 120, 150, 220, 60).gameObject;
		Label("Text", bfcWarning.transform, "Every shown point or plane sample goes into the circle.", 5, 30, 210, 24);
		Button continueBfc = Btn("ContinueBFC", bfcWarning.transform, "Continue", null, 10, 5);
		Button abortBfc = Btn("AbortBFC", bfcWarning.transform, "Abort", null, 120, 5);
		bfcWarning.SetActive(false);
		GameObject validity = Panel("ValidityWarningDialog", ui, 120, 150, 220, 60).gameObject;
		// The validity dialog holds three stacked warnings. Each adds its Continue and Cancel
		// buttons to the controller's lists, and two of them pass their Text back through out into
		// the controller's fields.
		circle.notEnoughActiveSamples = Warning("NotEnoughActiveSamples", validity.transform, "At least two samples must be shown.", circle, out _);
		circle.differentSampleTypes = Warning("DifferentSampleTypes", validity.transform, "Points and lineations are mixed.", circle, out circle.sampleTypesWarningText);
		circle.differentFeatureTypes = Warning("DifferentFeatureTypes", validity.transform, "More than one feature type is shown.", circle, out circle.featureTypesWarningText);
		validity.SetActive(false);
		GameObject deletion = Panel("DeletionWarningDialog", ui, 120, 150, 220, 60).gameObject;
		Label("Text", deletion.transform, "This sample is part of the best fit circle.", 5, 30, 210, 24);
		// The deletion dialog's buttons go to the controller's own fields, not to the lists.
		circle.continueDeleteButton = Btn("ContinueDelete", deletion.transform, "Continue", null, 10, 5);
		circle.cancelDeleteButton = Btn("CancelDelete", deletion.transform, "Cancel", null, 120, 5);
		deletion.SetActive(false);
		circle.listOfSamples = list;
		circle.raycastController = rayCaster;
		circle.toggleController = toggleController;
		circle.warningDialog = bfcWarning;
		circle.validityWarningDialog = validity;
		circle.deletionWarningDialog = deletion;

		// Hotspot viewers.
		HotspotPanelScript imagePanel = HotspotPanel("HotspotPanel", ui);
		// The image viewer gets PanelZoom on its image, the text viewer keeps its text under a
		// Content holder, and the audio viewer has an AudioSource that LoadSaveController is also
		// given.
		imagePanel.panelImage = Image("Image", imagePanel.transform, 10, 10, 200, 140);
		imagePanel.panelImage.gameObject.AddComponent<PanelZoom>();
		HotspotPanelScript textPanel = HotspotPanel("HotspotTextPanel", ui);
		RectTransform content = Rect("Content", textPanel.transform, 10, 10, 200, 140);
		content.gameObject.AddComponent<HotspotTextScript>();
		textPanel.panelText = Label("Text", content, "", 0, 0, 200, 140);
		HotspotPanelScript audioPanel = HotspotPanel("HotspotAudioPanel", ui);
		audioPanel.audioText = Label("AudioText", audioPanel.transform, "", 10, 80, 200, 14);
		audioPanel.gameObject.AddComponent<AudioSource>();
		var viewers = new List<HotspotPanelScript> { imagePanel, textPanel, audioPanel };
		foreach (HotspotPanelScript h in viewers)
		{
			// Each viewer can be dragged and gets the other two in otherPanels. All three share
			// one rect and start hidden.
			Drags(h.gameObject, h.BeginDrag, h.OnDrag);
			h.otherPanels = viewers.FindAll(o => o != h);
			h.gameObject.SetActive(false);
		}

		// The export panel, opened from the banner.
		GameObject exportPanel = Panel("ExportPanel", ui, 160, 150, 160, 60).gameObject;
		PanelControl exportControl = exportPanel.AddComponent<PanelControl>();
		Export export = exportPanel.AddComponent<Export>();
		exportControl.exportControl = export;
		Label("Title", exportPanel.transform, "Export samples", 5, 42, 150, 14);
		Btn("ExportCSV", exportPanel.transform, "CSV", exportControl.ExportCSV, 5, 20);
		Btn("ExportDXF", exportPanel.transform, "DXF", exportControl.ExportDXF, 80, 20);
		Btn("CloseExport", exportPanel.transform, "Close", exportControl.HidePanel, 40, 2);
		Drags(exportPanel, exportControl.BeginDrag, exportControl.OnDrag);
		exportPanel.SetActive(false);
		// The Export button sits on the banner but is made here, because its handler belongs to
		// the export panel's PanelControl.
		Btn("ExportButton", banner.transform, "Export", exportControl.ShowPanel, 335, 15);
		export.samplesContainer = samples;
		export.gps = gps;

		// The menu: initial view with its button groups, and the settings.
		GameObject initialView = Panel("InitialView", ui, 0, 0, 640, 360).gameObject;
		// InitialView covers the whole 640×360 overlay and is the screen shown at start. The
		// loading text inside it starts hidden.
		Transform view = initialView.transform;
		Label("Title", view, "Outcrop", 260, 320, 120, 24);
		Text loadText = Label("LoadText", view, "", 200, 180, 240, 48);
		loadText.gameObject.SetActive(false);
		Button credits = Btn("CreditsButton", view, "Credits", null, 10, 10);
		Button partners = Btn("PartnersButton", view, "Partners", null, 80, 10);
		Text drives = Label("DrivesText", view, "", 540, 10, 90, 60);
		// GetLogicalDrivesDebug is given the same label it sits on.
		drives.gameObject.AddComponent<GetLogicalDrivesDebug>().drivesText = drives;
		// DefaultButtons, QuitButtons and SettingsButtons share ButtonGroup's rect, and only
		// DefaultButtons starts active.
		GameObject buttonGroup = Rect("ButtonGroup", view, 220, 60, 200, 240).gameObject;
		Transform group = buttonGroup.transform;
		GameObject defaultButtons = Rect("DefaultButtons", group, 0, 0, 200, 240).gameObject;
		Btn("Import", defaultButtons.transform, "Import", fileImport.OpenFileDialog, 70, 210);
		Btn("Load", defaultButtons.transform, "Load", loadSave.OpenLoadDialog, 70, 190);
		GameObject loadPrevious = Btn("LoadPrevious", defaultButtons.transform, "Load previous", loadSave.LoadPreviousFile, 70, 170).gameObject;
		Button settingsButton = Btn("Settings", defaultButtons.transform, "Settings", null, 70, 150);
		Button save = Btn("Save", defaultButtons.transform, "Save", loadSave.OpenSaveDialog, 70, 130);
		// Save and Resume stay active but draw nothing and are disabled. ShowScreen leaves out
		// their captions because those Text components are disabled.
		Hidden(save);
		Button resume = Btn("Resume", defaultButtons.transform, "Resume", openMenu.MenuButton, 70, 110);
		Hidden(resume);
		Btn("Quit", defaultButtons.transform, "Quit", quit.MaybeQuit, 70, 90);
		GameObject quitButtons = Rect("QuitButtons", group, 0, 0, 200, 240).gameObject;
		Btn("SaveAndQuit", quitButtons.transform, "Save and quit", quit.SaveAndQuit, 70, 210);
		Btn("QuitNow", quitButtons.transform, "Quit", quit.Quit, 70, 190);
		Btn("CancelQuit", quitButtons.transform, "Cancel", quit.CancelQuit, 70, 170);
		quitButtons.SetActive(false);

		GameObject settingsButtons = Rect("SettingsButtons", group, 0, 0, 200, 240).gameObject;
		SettingsMenu settings = managers.AddComponent<SettingsMenu>();
		Transform s = settingsButtons.transform;
		// The settings rows from the top are: display toggles, pole size and spread sliders,
		// sensitivity toggles, then the sensitivity sliders. The key sliders share the spots of
		// the mouse sliders and start hidden.
		settings.displayStereoNetToggle = Tgl("DisplayStereoNet", s, true, 0, 225);
		settings.displayInstructionsToggle = Tgl("DisplayInstructions", s, false, 100, 225);
		settings.stereoNetPoleSizeSlider = Sld("PoleSize", s, 0.5f, 3f, 1f, 0, 205);
		settings.multipleSpreadSlider = Sld("MultipleSpread", s, 1f, 20f, 5f, 100, 205);
		cameraControls.mouseSensitivityToggle = Tgl("MouseSensitivityToggle", s, true, 0, 185);
		cameraControls.keySensitivityToggle = Tgl("KeySensitivityToggle", s, false, 100, 185);
		cameraControls.mouseNavigationSensitivity = Sld("MouseNavigationSensitivity", s, 1f, 11f, 6f, 0, 165);
		cameraControls.mouseZoomSensitivity = Sld("MouseZoomSensitivity", s, 1f, 11f, 6f, 100, 165);
		cameraControls.keyNavigationSensitivity = Sld("KeyNavigationSensitivity", s, 1f, 11f, 6f, 0, 165);
		cameraControls.keyZoomSensitivity = Sld("KeyZoomSensitivity", s, 1f, 11f, 6f, 100, 165);
		cameraControls.keyNavigationSensitivity.gameObject.SetActive(false);
		cameraControls.keyZoomSensitivity.gameObject.SetActive(false);
		settings.changeCameraControlsButton = Btn("ChangeCameraControls", s, "Change camera controls", null, 0, 140, 120, 14);
		settings.revertToDefaultControlsButton = Btn("DefaultControls", s, "Back to defaults", null, 125, 140, 75, 14);
		settings.keyControlsText = Label("KeyControlsText", s, "Camera key controls currently set to default", 0, 120, 200, 16);
		// Back and Resume share the spot at (70, 20), and Resume starts hidden.
		settings.resumeFromStartButton = Btn("BackToMenu", s, "Back", null, 70, 20);
		settings.resumeFromModelButton = Btn("ResumeFromSettings", s, "Resume", null, 70, 20);
		settings.resumeFromModelButton.gameObject.SetActive(false);
		settingsButtons.SetActive(false);
		settings.openSettings = settingsButton;
		settings.initialView = initialView;
		settings.rayCaster = rayCaster;
		settings.defaultButtons = defaultButtons;
		settings.settingsButtons = settingsButtons;
		settings.stereoNet = stereoNet;
		settings.instructions = instructions;
		settings.listOfSamples = list;
		settings.instructionsText = instructionsText;
		settings.cameraController = cameraControls;

		// The file dialog and the missing-model panel.
		GameObject dialog = Panel("FileDialog", ui, 120, 40, 400, 280).gameObject;
		// The file dialog is shared by FileImport, LoadSaveController, QuitButton, Export,
		// RayCaster, CameraControls and the delete button.
		FileChooser fileChooser = dialog.AddComponent<FileChooser>();
		fileChooser.titleText = Label("Title", dialog.transform, "", 5, 262, 390, 14);
		fileChooser.directoryText = Label("Directory", dialog.transform, "", 5, 246, 390, 14);
		fileChooser.fileInput = Field("FileName", dialog.transform, 5, 22, 390, 14);
		Btn("OK", dialog.transform, "OK", fileChooser.OK, 260, 3);
		Btn("Cancel", dialog.transform, "Cancel", fileChooser.Cancel, 330, 3);
		dialog.SetActive(false);
		GameObject missing = Panel("MissingPanel", ui, 160, 150, 320, 60).gameObject;
		Label("Message", missing.transform, "", 5, 30, 310, 24);
		// FindModel gets no handler here.
		Btn("FindModel", missing.transform, "Find the model", null, 120, 5, 80, 14);
		missing.SetActive(false);
		deleteController.fileDialog = dialog;

		// The prefabs the scripts instantiate.
		GameObject circleSegment = Prefab(CircleSegment("CircleSegment"));
		// Prefabs are built in dependency order: the circle segment first, then the stereonet
		// prefabs that take it, then SampleElement, which takes those, then every marker, which
		// takes SampleElement.
		GameObject netPoint = Prefab(StereoNetPrefab("StereoNetPoint", true, circleSegment, toggleController));
		GameObject netPlane = Prefab(StereoNetPrefab("StereoNetPlane", true, circleSegment, toggleController));
		GameObject netLine = Prefab(StereoNetPrefab("StereoNetLine", false, circleSegment, toggleController));
		// A multi-line's piece: child 0 the shape, one unit long along +Z, scaled to its length; it
		// goes on the RayCasts layer when the line is finished (MultiLineController.DrawLine).
		GameObject lineSegment = Prefab(Obj("LineSegment", null));
		MeshObject("Shape", lineSegment.transform, Box(0.004f, 0.004f, 1f), 0, true);
		GameObject sampleElement = Prefab(SampleElement(netPoint, netPlane, netLine, stereoNet));
		// Plane of best fit nodes are boxes on the RayCasts layer with no collider.
		GameObject node = Prefab(MeshObject("Node", null, Box(0.04f, 0.04f, 0.04f), RayCasts, false));
		node.AddComponent<DummyPBFNodeScript>();
		// Point and hotspot markers are small quads, the plane of best fit point is a unit quad,
		// and the lineation is a thin box one unit long along +Z.
		GameObject point = Prefab(Marker("RayCastPoint", sampleElement, Quad(0.15f, 0.15f)));
		GameObject pbfPoint = Prefab(Marker("PlaneOfBestFitPoint", sampleElement, Quad(1f, 1f)));
		GameObject lineation = Prefab(Marker("Lineation", sampleElement, Box(0.02f, 0.02f, 1f)));
		GameObject hotspot = Prefab(Marker("Hotspot", sampleElement, Quad(0.1f, 0.1f)));
		GameObject bestFitCircle = Prefab(Marker("BestFitCircle", sampleElement, null));
		// Finished lines' segments sit under it with twenty times the drawing thickness
		// (MultiLineController's maxThickness against minThickness).
		GameObject multiLine = Prefab(Marker("MultiLine", sampleElement, null));
		multiLine.transform.localScale = new Vector3(0.05f, 0.05f, 0.05f);
		GameObject textAnnotation = Prefab(TextAnnotation(sampleElement));
		GameObject ruler = Prefab(Ruler(sampleElement));
		// The plane quad has neither a collider nor the RayCasts layer.
		GameObject quad = Prefab(MeshObject("PlaneOfBestFitQuad", null, Quad(1f, 1f), 0, false));
		GameObject createSample = Prefab(Obj("CreateSample", null));
		createSample.AddComponent<CreateSampleBehaviour>();
		// The text label panel and the hotspot panel both come from SamplePanel.
		GameObject labelPanel = Prefab(SamplePanel("CreateSamplePanel", false));
		GameObject hotspotPanel = Prefab(SamplePanel("CreateHotspotPanel", true));

		// Wiring, as the scene's inspector holds it.
		cameraControls.cam = mainCamera;
		cameraControls.lerpValue = 0.1f;
		// The mouse speeds start at CameraControls' own default values.
		cameraControls.mouseRotationSpeed = cameraControls.defaultRotationSpeed;
		cameraControls.mouseTranslationSpeed = cameraControls.defaultTranslationSpeed;
		cameraControls.mouseZoomSpeed = cameraControls.defaultZoomSpeed;
		cameraControls.UIOverlay = overlay;
		cameraControls.fileDialog = dialog;
		cameraControls.initialView = initialView;
		cameraControls.HotspotPanel = imagePanel.gameObject;
		cameraControls.panels = new GameObject[0];
		cameraControls.stereoNetContainer = stereoNet;
		cameraControls.stereoNetCamPoint = camPoint.gameObject;
		cameraControls.poleToPlaneText = poleToPlane;
		cameraControls.dipText = dipText;
		cameraControls.dirText = dirText;
		cameraControls.settingsController = settings;
		cameraControls.canvasScaler = scaler;

		// RayCaster is given every marker prefab, the controllers, all five option dropdowns and
		// the panels it shows. pointTexture is a fresh 2×2 texture.
		rayCaster.rayCastPointPrefab = point;
		rayCaster.pbfPointPrefab = pbfPoint;
		rayCaster.ListOfSamples = list;
		rayCaster.textAnnotationPrefab = textAnnotation;
		rayCaster.planeOfBestFitNodePrefab = node;
		rayCaster.lineationPrefab = lineation;
		rayCaster.multiLinePrefab = multiLine;
		rayCaster.bestFitCirclePrefab = bestFitCircle;
		rayCaster.rulerPrefab = ruler;
		rayCaster.hotspotPrefab = hotspot;
		rayCaster.lineationController = lineationController;
		rayCaster.planeOfBestFitController = planeOfBestFit;
		rayCaster.multiLineController = multiLineController;
		rayCaster.toggleController = toggleController;
		rayCaster.rulerController = rulerController;
		rayCaster.stereoNetContainer = stereoNet;
		rayCaster.UIOverlay = overlay;
		rayCaster.sampleOrder = sampleOrder;
		rayCaster.PointPlaneDropdown = pointPlaneDropdown;
		rayCaster.LineationDropdown = lineationDropdown;
		rayCaster.MultilineDropdown = multilineDropdown;
		rayCaster.TextLabelColourDropdown = labelColourDropdown;
		rayCaster.TextlabelSizeDropdown = labelSizeDropdown;
		rayCaster.createSamplePrefab = createSample;
		rayCaster.createSamplePanelPrefab = labelPanel;
		rayCaster.createHotspotPanelPrefab = hotspotPanel;
		rayCaster.fileChooser = fileChooser;
		rayCaster.statusText = statusText;
		rayCaster.fileDialog = dialog;
		rayCaster.initialView = initialView;
		rayCaster.HotspotPanel = imagePanel.gameObject;
		rayCaster.HotspotTextPanel = textPanel.gameObject;
		rayCaster.HotspotAudioPanel = audioPanel.gameObject;
		rayCaster.liveStatusText = liveStatusText;
		rayCaster.canvasScaler = scaler;
		rayCaster.editTextButton = editButton;
		rayCaster.changeSelectedButton = changeButton;
		rayCaster.rotateSelectedButton = rotateButton;
		rayCaster.pointTexture = new Texture2D(2, 2);
		rayCaster.probeDropdown = probeDropdown;

		// Each node controller gets the RayCaster back and the prefab it places. The ruler
		// controller and RayCaster share one ruler prefab.
		lineationController.rayCastController = rayCaster;
		lineationController.lineationPointPrefab = lineation;
		planeOfBestFit.quadPrefab = quad;
		planeOfBestFit.rayCastController = rayCaster;
		planeOfBestFit.finishPBFpanel = finishPbf;
		planeOfBestFit.pbfPointPrefab = pbfPoint;
		planeOfBestFit.fitnessText = fitnessText;
		multiLineController.rayCastController = rayCaster;
		multiLineController.multiLinePointPrefab = multiLine;
		multiLineController.tempLineSegmentPrefab = lineSegment;
		multiLineController.finishMultiLinePanel = finishMultiLine;
		rulerController.measurementText = currentMeasurementText;
		rulerController.rayCastController = rayCaster;
		rulerController.rulerVectorPrefab = ruler;

		// ProbeType is given every panel a probe choice shows or hides. CreateBFCPanel is passed
		// both as FinishBestFitCircleMenu and as CreateBFCPanel.
		probeType.PointPlaneDropdownPanel = pointPlanePanel;
		probeType.LineationDropdownPanel = lineationPanel;
		probeType.MultilineDropdownPanel = multilinePanel;
		probeType.TextLabelDropdownPanel = textLabelPanel;
		probeType.RulerInstructions = rulerInstructions;
		probeType.HotspotInstructions = hotspotInstructions;
		probeType.CurrentMeasurement = currentMeasurement;
		probeType.currentMeasurementText = currentMeasurementText;
		probeType.FinishBestFitCircleMenu = createBfcPanel;
		probeType.EditTextLabelPanel = editPanel;
		probeType.ChangeSamplePanel = changePanel;
		probeType.RotatePBFPanel = rotatePanel;
		probeType.CreateBFCPanel = createBfcPanel;
		probeType.rayCaster = rayCaster;
		probeType.BFCircleWarningDialog = bfcWarning;
		probeType.rulerController = rulerController;
		probeType.AbortBestFitCircleButton = abortBfc;
		probeType.ContinueBFCButton = continueBfc;
		probeType.CreateBFCButton = createBfc;
		probeType.bestFitCircleController = circle;
		probeType.sampleList = list;

		// The transparency slider sits on the banner with range 0..1, starting at 1, and is
		// referenced only by FileImport's field.
		fileImport.transparencySlider = Sld("TransparencySlider", banner.transform, 0f, 1f, 1f, 250, 15);
		fileImport.bestFitCircleController = circle;
		fileImport.cameraController = cameraControls;
		fileImport.rulerController = rulerController;
		fileImport.loadText = loadText;
		fileImport.statusPanel = statusPanel;
		fileImport.banner = banner;
		fileImport.initialView = initialView;
		fileImport.defaultButtons = defaultButtons;
		fileImport.loadPrevButton = loadPrevious;
		fileImport.quitButtons = quitButtons;
		fileImport.settingsButtons = settingsButtons;
		fileImport.resumeButton = resume.gameObject;
		fileImport.saveButton = save.gameObject;
		fileImport.rightPanel = rightPanel;
		fileImport.rc = rayCaster;
		fileImport.resumeFromGame = settings.resumeFromModelButton;
		fileImport.resumeFromMenu = settings.resumeFromStartButton;
		fileImport.samplesContainer = samples;
		fileImport.missingPanel = missing;
		fileImport.fileChooser = fileChooser;
		fileImport.buttonGroup = buttonGroup;
		fileImport.UIOverlay = overlay;
		fileImport.probeDropdown = probeDropdown;
		fileImport.settingsController = settings;
		fileImport.CreditsButton = credits;
		fileImport.PartnersButton = partners;

		loadSave.fileChooser = fileChooser;
		loadSave.samplesContainer = samples;
		loadSave.initialView = initialView;
		loadSave.rayCaster = rayCaster;
		loadSave.importController = fileImport;
		loadSave.lineSegmentPrefab = lineSegment;
		loadSave.multiLinePointPrefab = multiLine;
		loadSave.textAnnotationPrefab = textAnnotation;
		loadSave.hotspotPrefab = hotspot;
		loadSave.bannerFileName = bannerFileName;
		loadSave.bestFitCircleController = circle;
		loadSave.probeDropdown = probeDropdown;
		loadSave.sbic = chooser;
		// theAudioFile is the audio viewer's AudioSource.
		loadSave.theAudioFile = audioPanel.GetComponent<AudioSource>();

		quit.quitButtons = quitButtons;
		quit.defaultButtons = defaultButtons;
		quit.initialView = initialView;
		quit.fileChooser = fileChooser;
		quit.loadSaveController = loadSave;

		openMenu.fileImport = fileImport;
		openMenu.settingsController = settings;
		openMenu.initialView = initialView;
		openMenu.defaultButtons = defaultButtons;
		openMenu.loadPrevButton = loadPrevious;
		openMenu.quitButtons = quitButtons;
		openMenu.settingsButtons = settingsButtons;
		openMenu.resumeButton = resume.gameObject;

		export.fileChooser = fileChooser;
		// Close buttons come last, one per viewer at (160, 2), and each calls its own viewer's
		// CloseButtonPressed.
		foreach (HotspotPanelScript h in viewers) Btn("Close", h.transform, "Close", h.CloseButtonPressed, 160, 2, 50, 12);
	}

	static GameObject Obj(string name, Transform parent)
	{
		GameObject g = new GameObject(name);
		// Without a parent the object stays a root.
		if (parent != null) g.transform.SetParent(parent, false);
		return g;
	}

	static GameObject Prefab(GameObject g)
	{
		g.MakePrefab();
		return g;
	}

	// A UI object anchored at its parent's bottom left, placed and sized in reference units.
	static RectTransform Rect(string name, Transform parent, float x, float y, float w, float h)
	{
		GameObject g = new GameObject(name, typeof(RectTransform));
		if (parent != null) g.transform.SetParent(parent, false);
		RectTransform r = (RectTransform)g.transform;
		// Zero anchors and pivot make anchoredPosition the bottom-left corner in the parent's
		// space. For example, (470, 0) with size (170, 360) covers 470..640 by 0..360.
		r.anchorMin = r.anchorMax = r.pivot = Vector2.zero;
		r.anchoredPosition = new Vector2(x, y);
		r.sizeDelta = new Vector2(w, h);
		return r;
	}

	static void Centre(RectTransform r)
	{
		// Anchors and pivot at the middle with a zero position put the object at its parent's
		// centre, whatever the parent's size.
		r.anchorMin = r.anchorMax = r.pivot = new Vector2(0.5f, 0.5f);
		r.anchoredPosition = Vector2.zero;
	}

	static Image Image(string name, Transform parent, float x, float y, float w, float h) =>
		Rect(name, parent, x, y, w, h).gameObject.AddComponent<Image>();

	/// <summary>
	/// A panel is an Image under another name.
	/// </summary>
	static Image Panel(string name, Transform parent, float x, float y, float w, float h) => Image(name, parent, x, y, w, h);

	static Text Label(string name, Transform parent, string text, float x, float y, float w, float h)
	{
		Text t = Rect(name, parent, x, y, w, h).gameObject.AddComponent<Text>();
		t.text = text;
		return t;
	}

	/// <summary>
	/// The caption is child 0, named Text, and ignores raycasts so that clicks reach the button.
	/// The default size is 60×12.
	/// </summary>
	static Button Btn(string name, Transform parent, string caption, UnityAction onClick, float x, float y, float w = 60, float h = 12)
	{
		Image image = Image(name, parent, x, y, w, h);
		Button b = image.gameObject.AddComponent<Button>();
		Label("Text", image.transform, caption, 0, 0, w, h).raycastTarget = false;
		// Without a handler the button is built with no listener; several of those are wired by
		// the scripts given them.
		if (onClick != null) b.onClick.AddPersistentListener(onClick);
		return b;
	}

	// A toggle as the scripts read it: child 0 the background, whose child 0 is the check mark
	// and child 1 the "mixed" mark.
	static Toggle Tgl(string name, Transform parent, bool isOn, float x, float y) => ToggleOn(Rect(name, parent, x, y, 12, 12), isOn);

	// A toggle on the object itself: child 0 its background, with the check mark and the mixed mark.
	static Toggle ToggleOn(RectTransform r, bool isOn)
	{
		Toggle t = r.gameObject.AddComponent<Toggle>();
		Image background = Image("Background", r, 0, 0, 12, 12);
		Image check = Image("Checkmark", background.transform, 0, 0, 12, 12);
		Image("Mixed", background.transform, 0, 0, 12, 12).gameObject.SetActive(false);
		check.raycastTarget = false;
		// Setting the state without notify keeps construction from firing listeners.
		t.SetIsOnWithoutNotify(isOn);
		return t;
	}

	static Dropdown Drop(string name, Transform parent, string[] options, float x, float y)
	{
		// Dropdowns are 80×14. Options keep their array order, so the value is the array index.
		Image image = Image(name, parent, x, y, 80, 14);
		Dropdown d = image.gameObject.AddComponent<Dropdown>();
		d.captionText = Label("Label", image.transform, "", 0, 0, 80, 14);
		var list = new List<Dropdown.OptionData>();
		foreach (string o in options) list.Add(new Dropdown.OptionData(o));
		d.options = list;
		return d;
	}

	static Slider Sld(string name, Transform parent, float min, float max, float value, float x, float y)
	{
		// Sliders are 90×12, and SetValueWithoutNotify keeps the initial value from firing
		// onValueChanged.
		Slider s = Rect(name, parent, x, y, 90, 12).gameObject.AddComponent<Slider>();
		s.minValue = min;
		s.maxValue = max;
		s.SetValueWithoutNotify(value);
		return s;
	}

	static InputField Field(string name, Transform parent, float x, float y, float w, float h)
	{
		Image image = Image(name, parent, x, y, w, h);
		InputField f = image.gameObject.AddComponent<InputField>();
		// The field shows its text through a child label the size of the field.
		f.textComponent = Label("Text", image.transform, "", 0, 0, w, h);
		return f;
	}

	static void Hidden(Button b)
	{
		// Relies on the layout Btn builds: the Image on the object itself and the caption as child
		// 0.
		b.GetComponent<Image>().enabled = false;
		b.enabled = false;
		b.transform.GetChild(0).GetComponent<Text>().enabled = false;
	}

	static GameObject Warning(string name, Transform parent, string message, CircleOfBestFitBehaviour circle, out Text text)
	{
		// Each warning fills the dialog's 220×60 rect and starts hidden. The controller's
		// continueButtons and cancelButtons lists must already exist.
		GameObject g = Rect(name, parent, 0, 0, 220, 60).gameObject;
		text = Label("Text", g.transform, message, 5, 30, 210, 24);
		circle.continueButtons.Add(Btn("Continue", g.transform, "Continue", null, 10, 5));
		circle.cancelButtons.Add(Btn("Cancel", g.transform, "Cancel", null, 120, 5));
		g.SetActive(false);
		return g;
	}

	// A drag on the panel moves it, through the scripts' BeginDrag and OnDrag, as the editor's
	// event trigger wires them.
	static void Drags(GameObject panel, UnityAction begin, UnityAction drag)
	{
		EventTrigger trigger = panel.AddComponent<EventTrigger>();
		foreach (var (id, call) in new[] { (EventTriggerType.BeginDrag, begin), (EventTriggerType.Drag, drag) })
		{
			var entry = new EventTrigger.Entry { eventID = id };
			// The trigger's event data is dropped because the scripts' handlers take no arguments.
			entry.callback.AddListener(_ => call());
			trigger.triggers.Add(entry);
		}
	}

	static HotspotPanelScript HotspotPanel(string name, Transform parent)
	{
		// Every hotspot panel opens at (110, 60), 220×180, titled with its object name.
		Image panel = Panel(name, parent, 110, 60, 220, 180);
		HotspotPanelScript h = panel.gameObject.AddComponent<HotspotPanelScript>();
		Label("Title", panel.transform, name, 5, 166, 150, 12);
		return h;
	}

	// The headings' fields in SampleButtonIndexChooser and OrderController, in the order OrderController
	// gives them; each heading object is named after its field, the multi-line one "MultiLineFeatures".
	static readonly string[] headingFields = { "PlanarFeatures", "S0", "S1", "SQuestion", "Fault", "Joint", "Vein", "FoldAxialPlane", "OtherPlanar",
		"LinearFeatures", "Intersection", "FoldAxis", "Stretching", "L1", "L2", "L3", "Mineral", "Slickenline", "Slickenfibre", "OtherLineation",
		"MultiLine", "TextLabel", "Ruler", "Hotspot", "BFC" };

	// The list's headings, each a toggle, hidden until their first sample.
	static SampleHeadingToggleController[] Headings(Transform list)
	{
		// Only the multi-line heading's object name differs from its field name.
		string[] names = headingFields.Select(f => f == "MultiLine" ? "MultiLineFeatures" : f).ToArray();
		string[] titles = { "Planar features", "S0", "S1", "S?", "Fault", "Joint", "Vein", "Fold axial plane", "Other",
			"Linear features", "Intersection", "Fold axis", "Stretching", "L1", "L2", "L3", "Mineral", "Slickenline", "Slickenfibre", "Other",
			"Multi-line", "Text label", "Ruler", "Hotspot", "Best fit circle" };
		var headings = new SampleHeadingToggleController[names.Length];
		for (int i = 0; i < names.Length; i++)
		{
			// Each heading is a 170×12 row that is itself the toggle. The 12-unit check box comes
			// first and the title starts at x 14.
			RectTransform r = Rect(names[i], list, 0, 0, 170, 12);
			headings[i] = r.gameObject.AddComponent<SampleHeadingToggleController>();
			ToggleOn(r, true);
			Label("Title", r, titles[i], 14, 0, 150, 12);
			r.gameObject.SetActive(false);
		}
		for (int i = 0; i < names.Length; i++)
		{
			headings[i].next = i + 1 < names.Length ? headings[i + 1] : null;
			headings[i].subHeadings = new SampleHeadingToggleController[0];
		}
		// Headings first chain through next in array order, and then the two group headings are
		// rewired. Planar features (0) skips to Linear features (9), with S0..Other (1..8) as its
		// sub-headings. Linear features skips to Multi-line (20), with 10..19 below it. Every
		// other heading has no sub-headings.
		headings[0].next = headings[9];
		headings[0].subHeadings = headings[1..9];
		headings[9].next = headings[20];
		headings[9].subHeadings = headings[10..20];
		return headings;
	}

	static void AssignHeadings(SampleButtonIndexChooser chooser, OrderController order, SampleHeadingToggleController[] h)
	{
		string[] fields = headingFields;
		for (int i = 0; i < fields.Length; i++)
		{
			// Fields are set by name. For "S0", the chooser gets S0 (the Transform) and S0Heading
			// (the GameObject), and OrderController gets its S0. A name missing from either type
			// makes GetField return null, and SetValue then throws.
			typeof(SampleButtonIndexChooser).GetField(fields[i]).SetValue(chooser, h[i].transform);
			typeof(SampleButtonIndexChooser).GetField(fields[i] + "Heading").SetValue(chooser, h[i].gameObject);
			typeof(OrderController).GetField(fields[i]).SetValue(order, h[i].transform);
		}
	}

	// A sample's entry in the list: child 0 holds the on/off and great circle toggles.
	static GameObject SampleElement(GameObject netPoint, GameObject netPlane, GameObject netLine, GameObject stereoNet)
	{
		// The element is a root Image that is itself the select toggle. Its Toggles child holds
		// on/off at x 0 and the great circle toggle at x 13, and the texts follow at x 26, 86, 126
		// and 146.
		Image image = Image("SampleElement", null, 0, 0, 170, 12);
		Toggle select = image.gameObject.AddComponent<Toggle>();
		SampleButton sb = image.gameObject.AddComponent<SampleButton>();
		RectTransform toggles = Rect("Toggles", image.transform, 0, 0, 26, 12);
		sb.onOffToggle = Tgl("OnOffToggle", toggles, true, 0, 0);
		sb.greatCircleToggle = Tgl("GreatCircleToggle", toggles, false, 13, 0);
		sb.typeText = Label("TypeText", image.transform, "", 26, 0, 60, 12);
		sb.nameText = Label("NameText", image.transform, "", 86, 0, 40, 12);
		sb.dipText = Label("DipText", image.transform, "", 126, 0, 20, 12);
		sb.dipDirectionText = Label("DipDirectionText", image.transform, "", 146, 0, 24, 12);
		sb.stereoNetPointPrefab = netPoint;
		sb.stereoNetPlanePrefab = netPlane;
		sb.stereoNetLinePrefab = netLine;
		sb.stereoNetContainer = stereoNet;
		return image.gameObject;
	}

	static GameObject StereoNetPrefab(string name, bool withCircle, GameObject segment, ToggleController toggles)
	{
		// A zero-sized root is centred in the net, and the 6×6 point with its Toggle sits at its
		// centre. The line prefab gets no GreatCircle child.
		GameObject root = new GameObject(name, typeof(RectTransform));
		Centre((RectTransform)root.transform);
		((RectTransform)root.transform).sizeDelta = Vector2.zero;
		StereoNetPointBehaviour net = root.AddComponent<StereoNetPointBehaviour>();
		Image point = Image("Point", root.transform, 0, 0, 6, 6);
		Centre(point.rectTransform);
		Toggle t = point.gameObject.AddComponent<Toggle>();
		net.point = point.gameObject;
		if (withCircle)
		{
			RectTransform circle = Rect("GreatCircle", root.transform, 0, 0, 0, 0);
			Centre(circle);
			net.greatCircle = circle.gameObject;
		}
		net.lineSegmentPrefab = segment;
		net.toggleController = toggles;
		return root;
	}

	// A stereonet great circle's piece: one unit long from its pivot, stretched by its x scale.
	static GameObject CircleSegment(string name)
	{
		Image image = Image(name, null, 0, 0, 1, 1);
		RectTransform r = image.rectTransform;
		// The segment is anchored at its parent's centre, with its pivot at the middle of its left
		// edge, and it takes no raycasts.
		r.anchorMin = r.anchorMax = new Vector2(0.5f, 0.5f);
		r.pivot = new Vector2(0f, 0.5f);
		image.raycastTarget = false;
		return image.gameObject;
	}

	static GameObject Marker(string name, GameObject sampleElement, Mesh mesh)
	{
		GameObject root = new GameObject(name);
		// Every marker carries PlaneData pointing at the sample element prefab. Without a mesh
		// there is no Shape child.
		root.AddComponent<PlaneData>().SampleElementPrefab = sampleElement;
		// The shape stands a little off the surface, along the marker's −Z (the surface normal).
		if (mesh != null) MeshObject("Shape", root.transform, mesh, RayCasts, true).transform.localPosition = new Vector3(0f, 0f, -0.01f);
		return root;
	}

	static GameObject TextAnnotation(GameObject sampleElement)
	{
		GameObject root = Marker("TextAnnotationMarker", sampleElement, Quad(0.1f, 0.1f));
		root.AddComponent<TextAnnotationMarker>();
		GameObject canvas = new GameObject("Canvas", typeof(RectTransform));
		canvas.transform.SetParent(root.transform, false);
		// A world-space canvas holds the 200×40 label that PlaneData is given as annotationLabel.
		canvas.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
		root.GetComponent<PlaneData>().annotationLabel = Label("Label", canvas.transform, "", 0, 0, 200, 40);
		return root;
	}

	static GameObject Ruler(GameObject sampleElement)
	{
		GameObject root = Marker("Ruler", sampleElement, null);
		PlaneData pd = root.GetComponent<PlaneData>();
		// The vector is a 1-unit box along +Z on the RayCasts layer with a collider. The
		// measurement is a world-space canvas with RulerBillboard and a 100×20 label.
		pd.rulerVectorGraphic = MeshObject("Vector", root.transform, Box(0.01f, 0.01f, 1f), RayCasts, true);
		GameObject measurement = new GameObject("Measurement", typeof(RectTransform));
		measurement.transform.SetParent(root.transform, false);
		measurement.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
		measurement.AddComponent<RulerBillboard>();
		pd.rulerMeasurementGraphic = measurement;
		pd.annotationLabel = Label("Label", measurement.transform, "", 0, 0, 100, 20);
		return root;
	}

	// The label or hotspot panel; buttons[23] is OK (it closes the panel), buttons[24] chooses a file.
	static GameObject SamplePanel(string name, bool hotspot)
	{
		Image panel = Panel(name, null, 120, 120, 230, 90);
		CreateSamplePanelBehaviour csp = panel.gameObject.AddComponent<CreateSamplePanelBehaviour>();
		// Slots other than 23 and 24 stay null. The hotspot panel has no labelText, and the text
		// label panel has neither ImageText nor a button in slot 24.
		csp.buttons = new Button[25];
		if (hotspot)
		{
			Label("Title", panel.transform, "Hotspot", 5, 72, 220, 14);
			csp.ImageText = Label("ImageText", panel.transform, "<No file selected>", 5, 50, 220, 14);
			csp.buttons[24] = Btn("ChooseFile", panel.transform, "Choose file", null, 5, 28, 80, 14);
		}
		else
		{
			Label("Title", panel.transform, "Text label", 5, 72, 220, 14);
			csp.labelText = Field("LabelText", panel.transform, 5, 40, 220, 16);
		}
		csp.buttons[23] = Btn("PanelOK", panel.transform, "OK", null, 160, 5, 60, 14);
		// The OK button carries RockAttributeController.
		csp.buttons[23].gameObject.AddComponent<RockAttributeController>();
		return panel.gameObject;
	}

	public static GameObject MeshObject(string name, Transform parent, Mesh mesh, int layer, bool collider)
	{
		// The layer is set first; every object then gets its own Standard material and, when asked
		// for, a MeshCollider.
		GameObject g = Obj(name, parent);
		g.layer = layer;
		g.AddComponent<MeshFilter>().mesh = mesh;
		g.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
		if (collider) g.AddComponent<MeshCollider>();
		return g;
	}

	// A w×h quad in the XY plane, facing −Z as Unity's built-in quad.
	static Mesh Quad(float w, float h)
	{
		Mesh m = new Mesh();
		// Corners run bottom left, top left, top right, bottom right around the origin; for
		// example, Quad(0.15, 0.15) spans ±0.075 on x and y.
		m.vertices = new[] { new Vector3(-w / 2, -h / 2, 0), new Vector3(-w / 2, h / 2, 0), new Vector3(w / 2, h / 2, 0), new Vector3(w / 2, -h / 2, 0) };
		m.triangles = new[] { 0, 1, 2, 0, 2, 3 };
		m.RecalculateNormals();
		return m;
	}

	// A box from z = 0 to z = d, centred on the z axis.
	static Mesh Box(float w, float h, float d)
	{
		Mesh m = new Mesh();
		var v = new List<Vector3>();
		// Bits 0, 1 and 2 of i choose the x, y and z side; for example, i = 5 gives (w/2, −h/2,
		// d).
		for (int i = 0; i < 8; i++) v.Add(new Vector3((i & 1) == 0 ? -w / 2 : w / 2, (i & 2) == 0 ? -h / 2 : h / 2, (i & 4) == 0 ? 0 : d));
		m.vertices = v.ToArray();
		m.triangles = new[] { 0, 2, 3, 0, 3, 1, 4, 5, 7, 4, 7, 6, 0, 1, 5, 0, 5, 4, 2, 6, 7, 2, 7, 3, 0, 4, 6, 0, 6, 2, 1, 3, 7, 1, 7, 5 };
		m.RecalculateNormals();
		return m;
	}
}
