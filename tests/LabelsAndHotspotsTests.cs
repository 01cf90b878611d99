/*
 * Places text labels and hotspots through the sample panel and checks what each one shows.
 * Imported loads a plain site. Hotspot chooses probe 9, double-clicks on the model, picks a file
 * in the chooser, confirms and returns the newest sample. Selecting a hotspot's list element opens
 * the image, text or audio panel according to the file's extension. The tests also cover panel
 * dragging and zooming, files without a usual extension, missing files, and a save and reload.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Text labels and hotspots, with their panels.
public class LabelsAndHotspotsTests
{
	static Session Imported()
	{
		var s = new Session();
		s.Import(s.Site());
		return s;
	}

	[Fact]
	public void TextLabelTakesTheTypedTextColourAndSizeAndEditReopensIt()
	{
		using Session s = Imported();
		s.Do("choose ProbeDropdown 6", "choose TextLabelColourDropdown 1", "choose TextLabelSizeDropdown 3",
			"doubleclick " + Session.OnModel(0f, 0f), "wait 5");
		// While the label panel is open both camera control flags are off; they come back once
		// PanelOK closes the panel.
		Assert.False(CameraControls.keyControlsEnabled || CameraControls.mouseControlsEnabled);
		// A double click while the panel is open places nothing, then or later.
		s.Do("doubleclick " + Session.OnModel(0.5f, 0f), "type LabelText fold hinge");
		PlaneData pd = Session.Samples().Single();
		Assert.Equal("fold hinge", pd.annotationLabel.text);
		// Size entry 3 gives a font size of 72, and colour entry 1 gives translucent blue.
		Assert.Equal(72, pd.annotationLabel.fontSize);
		// Unity's Color == compares within a small tolerance, which suits the 0.6 alpha.
		Assert.True(new Color(0f, 0f, 1f, 0.6f) == pd.annotationLabel.color);
		s.Do("choose TextLabelSizeDropdown 4", "press PanelOK", "wait 1");
		// Changing the size dropdown before PanelOK updates the open label, here to 144 for entry
		// 4.
		Assert.Equal(144, pd.annotationLabel.fontSize);
		Assert.Null(s.Find("CreateSamplePanel(Clone)"));
		Assert.Single(Session.Samples());
		Assert.True(RayCaster.readyToSample && CameraControls.keyControlsEnabled && CameraControls.mouseControlsEnabled);
		// The list element's text is padded, so it is trimmed before comparing.
		Assert.Equal("fold hinge", pd.sb.typeText.text.Trim());

		s.Do("move 1200 700", "press SampleElement(Clone)#1", "press EditButton", "wait 1");
		// Edit fills the input field with the label's current text.
		Assert.Equal("fold hinge", s.Find("LabelText").GetComponent<InputField>().text);
		s.Do("type LabelText fold axis", "press PanelOK", "wait 1");
		Assert.Equal("fold axis", pd.annotationLabel.text);
		// Editing the text keeps the size chosen before.
		Assert.Equal(144, pd.annotationLabel.fontSize);
		Assert.Equal(0, s.Player.Exceptions);
	}

	// Places a hotspot and attaches the file through the chooser.
	static PlaneData Hotspot(Session s, string file, float east)
	{
		s.Do("choose ProbeDropdown 9", "doubleclick " + Session.OnModel(east, 0f), "wait 5", "press ChooseFile",
			"type FileName " + file, "press OK", "press PanelOK", "wait 1");
		// Last relies on the new hotspot being the most recent sample.
		return Session.Samples().Last();
	}

	[Fact]
	public void SelectingAHotspotShowsItsPictureTextOrSound()
	{
		using Session s = Imported();
		string png = Path.Combine(s.Folder, "outcrop photo.png"), txt = Path.Combine(s.Folder, "notes.txt"), wav = Path.Combine(s.Folder, "wind.wav");
		File.WriteAllBytes(png, Session.Png);
		File.WriteAllText(txt, "line one\nline two\n");
		File.WriteAllBytes(wav, new byte[] { 82, 73, 70, 70 });
		PlaneData picture = Hotspot(s, png, -0.5f), text = Hotspot(s, txt, 0f), sound = Hotspot(s, wav, 0.5f);
		// Each hotspot's list name is its file name without the extension.
		Assert.Equal(new[] { "outcrop photo", "notes", "wind" }, new[] { picture, text, sound }.Select(p => p.sb.typeText.text.Trim()));

		s.Do("move 1200 700", "press SampleElement(Clone)#1");
		HotspotPanelScript imagePanel = s.Find("HotspotPanel").GetComponent<HotspotPanelScript>();
		Assert.True(imagePanel.gameObject.activeSelf);
		// The image panel's picture is expected to measure 1 by 1 for Session.Png.
		Assert.Equal(new Vector2(1f, 1f), imagePanel.panelImage.rectTransform.sizeDelta);
		s.Do("press SampleElement(Clone)#2");
		// Selecting the text hotspot hides the image panel.
		Assert.False(imagePanel.gameObject.activeSelf);
		// The text panel shows the file's text with one more newline added at the end.
		Assert.Equal("line one\nline two\n\n", s.Find("HotspotTextPanel").GetComponent<HotspotPanelScript>().panelText.text);
		s.Do("press SampleElement(Clone)#3", "wait 1");
		GameObject audioPanel = s.Find("HotspotAudioPanel");
		Assert.Equal("wind", audioPanel.GetComponent<HotspotPanelScript>().audioText.text);
		// The audio clip keeps the file name with its extension, while the panel's label drops the
		// extension.
		Assert.Equal("wind.wav", audioPanel.GetComponent<AudioSource>().clip.name);

		s.Do("press HotspotAudioPanel/Close");
		Assert.False(audioPanel.activeSelf);
		// Closing the audio panel also unticks the sound hotspot's list toggle and gives key
		// control back to the camera.
		Assert.False(sound.sb.GetComponent<Toggle>().isOn);
		Assert.True(CameraControls.keyControlsEnabled);
		Assert.Equal(0, s.Player.Exceptions);
	}

	[Fact]
	public void HotspotPanelsDragZoomAndScroll()
	{
		using Session s = Imported();
		string png = Path.Combine(s.Folder, "p.png"), txt = Path.Combine(s.Folder, "t.txt");
		File.WriteAllBytes(png, Session.Png);
		File.WriteAllText(txt, "text");
		Hotspot(s, png, -0.5f);
		Hotspot(s, txt, 0.5f);
		s.Do("move 1200 700", "press SampleElement(Clone)#1");
		GameObject panel = s.Find("HotspotPanel");
		Transform image = panel.GetComponent<HotspotPanelScript>().panelImage.transform;

		Vector3 before = panel.transform.position;
		s.Do("drag left " + Session.Pixel(before + new Vector3(20, 20, 0)) + " " + Session.Pixel(before + new Vector3(120, 70, 0)));
		// The drag spans 100 by 50 pixels, and the panel is expected to move 90 by 45, nine tenths
		// of the drag.
		Assert.Equal(before + new Vector3(90, 45, 0), panel.transform.position);
		s.Do("scroll 1");
		// One scroll step doubles the image scale from 1 to 2.
		Assert.Equal(2f, image.localScale.x, 3);
		s.Do("key Minus 60");
		// Sixty frames of Minus are expected to end at exactly 0.1.
		Assert.Equal(0.1f, image.localScale.x, 3);

		s.Do("press SampleElement(Clone)#2");
		Transform content = s.Find("HotspotTextPanel").GetComponent<HotspotPanelScript>().panelText.transform.parent;
		float y = content.position.y;
		s.Do("key DownArrow 30");
		// Thirty frames of the down arrow must raise the text's content by more than 150 units.
		Assert.True(content.position.y > y + 150f);
		Assert.Equal(0, s.Player.Exceptions);
	}

	// The extension names the kind in any case, and a file may have none or a short one.
	[Fact]
	public void HotspotFilesAreKnownByTheirExtensionInAnyCaseAndReload()
	{
		using Session s = Imported();
		// The first file sits in a folder whose name has a dot but has no extension itself, the
		// second has an upper-case extension and the third a two-letter one. All three must still
		// be named notes or NOTES.
		string plain = Path.Combine(s.Folder, "v1.2", "notes"), upper = Path.Combine(s.Folder, "NOTES.TXT"), shortOne = Path.Combine(s.Folder, "notes.md");
		Directory.CreateDirectory(Path.GetDirectoryName(plain));
		foreach (string f in new[] { plain, upper, shortOne }) File.WriteAllText(f, "a line\n");
		Hotspot(s, plain, -0.5f);
		Hotspot(s, upper, 0f);
		Hotspot(s, shortOne, 0.5f);
		string[] names = { "notes", "NOTES", "notes" };
		Assert.Equal(names, Session.Samples().Select(p => p.sb.typeText.text.Trim()));
		s.Do("move 1200 700", "press SampleElement(Clone)#2");
		// The upper-case .TXT file opens in the text panel just as a lower-case one would.
		Assert.Equal("a line\n\n", s.Find("HotspotTextPanel").GetComponent<HotspotPanelScript>().panelText.text);

		s.Do("press HotspotTextPanel/Close", "press MenuButton", "press Save", "type FileName spots", "press OK",
			"press MenuButton", "press Load", "type FileName spots.gvx", "press OK", "wait 5");
		// After saving and loading spots.gvx, the same three names come back in the same order.
		Assert.Equal(names, Session.Samples().Select(p => p.sb.typeText.text.Trim()));
		Assert.Equal(0, s.Player.Exceptions);
	}

	[Fact]
	public void AMissingFileOrCancelLeavesAPlainHotspot()
	{
		using Session s = Imported();
		PlaneData missing = Hotspot(s, Path.Combine(s.Folder, "gone.png"), -0.5f);
		// Choosing a file that does not exist leaves the default Hotspot name.
		Assert.Equal("Hotspot", missing.sb.typeText.text.Trim());
		s.Do("choose ProbeDropdown 9", "doubleclick " + Session.OnModel(0.5f, 0f), "wait 5", "press ChooseFile", "press Cancel");
		// Cancelling the chooser shows the no-file text and closes the dialog.
		Assert.Equal("<No file selected>", s.Find("ImageText").GetComponent<Text>().text);
		Assert.False(s.Find("FileDialog").activeSelf);
		s.Do("press PanelOK", "wait 1");
		Assert.Equal("Hotspot", Session.Samples().Last().sb.typeText.text.Trim());
		Assert.Equal(0, s.Player.Exceptions);
	}
}
