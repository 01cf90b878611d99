/*
 * Runs the settings panel. Start wires the UI toggles, sliders and buttons to handlers, then
 * restores the stereo-net choice, pole size and spread from PlayerPrefs, and that restore goes
 * through the same handlers via the controls' change events. Rebinding camera keys works as a
 * small state machine: the change button clears keyCodes, then OnGUI (and Update, for Left Shift)
 * feed each pressed key to SetCameraControls until every controlsString action has a key, and the
 * keys then go to CameraControls in that order. The stereo net and instructions toggles work as a
 * pair: each switches the other off and refuses to be switched off directly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SettingsMenu : MonoBehaviour {

	public GameObject initialView;
	public RayCaster rayCaster;

	public GameObject defaultButtons, settingsButtons;

	public GameObject stereoNet, instructions;

	public Button resumeFromStartButton, resumeFromModelButton, openSettings;
	public Toggle displayStereoNetToggle, displayInstructionsToggle;

	public Slider stereoNetPoleSizeSlider;

	public GameObject listOfSamples;

	public Slider multipleSpreadSlider;

	public Button changeCameraControlsButton;
	public Text keyControlsText;
	public Button revertToDefaultControlsButton;
	private bool settingCameraControls = false;
	/// <summary>
	/// Keys chosen so far in a rebind, indexed like controlsString; only the first keysSet entries
	/// are valid, and a new array is made each time a rebind starts.
	/// </summary>
	private KeyCode[] keyCodes;
	private int keysSet;
	/// <summary>
	/// The current prompt, which error messages revert to two seconds later through
	/// SetKeyControlText.
	/// </summary>
	private string message;
	public Text instructionsText;

	public CameraControls cameraController;

	/// <summary>
	/// Stays true except while one display handler switches the other toggle off; the false value
	/// lets that switch-off through instead of forcing the toggle back on.
	/// </summary>
	private bool toggledInGame;

	/// <summary>
	/// Pole scale last applied to the sample buttons; SetStereoNetPoleSize divides by it to get a
	/// relative factor.
	/// </summary>
	private float currentPoleScale;
	private float currentMultipleSpread;

	/// <summary>
	/// Set to false once a full custom rebind completes; decides which status text ExitMenu and
	/// CloseSettingsAndReturnToMain show.
	/// </summary>
	private bool defaultCameraControls = true;
	private readonly string[] controlsString = new string[] { "rotate up", "rotate down", "rotate left", "rotate right",
		"rotate clockwise", "rotate anticlockwise", "zoom in", "zoom out", "pan left", "pan right", "pan up", "pan down"};
	private bool macBuild;
	/// <summary>
	/// Modifier key that may not be bound; with macBuild set to true in Start, this is Left
	/// Command.
	/// </summary>
	private KeyCode commandControl;

	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start () {
		macBuild = true;
		commandControl = macBuild ? KeyCode.LeftCommand : KeyCode.LeftControl;

		toggledInGame = true;

		displayStereoNetToggle.onValueChanged.AddListener(delegate { DisplayStereoNet(displayStereoNetToggle.isOn); });
		displayInstructionsToggle.onValueChanged.AddListener(delegate { DisplayInstructions(displayInstructionsToggle.isOn); });
		stereoNetPoleSizeSlider.onValueChanged.AddListener(delegate { SetStereoNetPoleSize(stereoNetPoleSizeSlider.value); });
		multipleSpreadSlider.onValueChanged.AddListener(delegate { SetMultipleSpread(multipleSpreadSlider.value); });

		// Set before the saved pole size is restored below, so the restored slider value is
		// applied as a factor relative to 1.0.
		currentPoleScale = 1.0f;


		changeCameraControlsButton.onClick.AddListener(delegate {
			settingCameraControls = true;
			keyCodes = new KeyCode[controlsString.Length];
			keysSet = 0;
			SetCameraControls (KeyCode.LeftShift, true); });


		revertToDefaultControlsButton.onClick.AddListener(delegate { RevertToDefaultControls(); });

		resumeFromStartButton.onClick.AddListener(delegate { CloseSettingsAndReturnToMain(); });
		resumeFromModelButton.onClick.AddListener(delegate { ExitMenu(); });

		openSettings.onClick.AddListener(delegate { OpenSettingsMenu(); });

		// Assigning isOn fires the listeners above when the value changes, so a saved 0 turns
		// instructions on and, through DisplayInstructions, turns the stereo net off.
		if (PlayerPrefs.HasKey ("stereoNetOn")) {
			if (PlayerPrefs.GetInt ("stereoNetOn") == 1)
				displayStereoNetToggle.isOn = true;
			else
				displayInstructionsToggle.isOn = true;
		}

		if (PlayerPrefs.HasKey ("stereoNetPoleSize"))
			stereoNetPoleSizeSlider.value = PlayerPrefs.GetFloat ("stereoNetPoleSize");

		if (PlayerPrefs.HasKey ("multipleSpread"))
			multipleSpreadSlider.value = PlayerPrefs.GetFloat ("multipleSpread");
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update () {
		// While capturing, Left Shift is routed here to SetCameraControls, which always rejects it
		// and keeps capture running.
		if (Input.GetKeyDown(KeyCode.LeftShift))
			if (settingCameraControls)
				SetCameraControls (KeyCode.LeftShift, false);
	}

	/// <summary>
	/// Sets the size of the stereo net pole.
	/// </summary>
	/// <param name="scale">New pole scale.</param>
	public void SetStereoNetPoleSize(float scale) {
		SampleButton[] stereoNetDisplayers = listOfSamples.GetComponentsInChildren<SampleButton> ();

		// Pole sizes change by ratio: going from 1.0 to 1.5 passes 1.5, then going from 1.5 to
		// 0.75 passes 0.5.
		float poleScale = scale / currentPoleScale;

		foreach (SampleButton poleDisplay in stereoNetDisplayers)
			poleDisplay.ChangeStereoNetSize (poleScale, true);

		currentPoleScale = scale;

		PlayerPrefs.SetFloat ("stereoNetPoleSize", scale);
	}


	public void SetMultipleSpread(float spread) {
		
		rayCaster.spread = spread;
		currentMultipleSpread = spread;

		PlayerPrefs.SetFloat ("multipleSpread", spread);
	}

	/// <summary>
	/// Raises the GUI event.
	/// </summary>
	void OnGUI() {
		Event e = Event.current;

		if (e.isKey && settingCameraControls) {
			// Input.GetKeyDown limits capture to the frame in which the key went down. Capture is
			// switched off here, and SetCameraControls switches it back on while actions remain
			// unbound.
			if (Input.GetKeyDown(e.keyCode)) {
				settingCameraControls = false;
				SetCameraControls (e.keyCode, false);
			}
		}
	}

	/// <summary>
	/// Sets the camera controls.
	/// </summary>
	/// <param name="key">Key.</param>
	private void SetCameraControls(KeyCode key, bool justStarted) {

		if (!justStarted) {

			// Cancels a pending SetKeyControlText so an older message cannot overwrite the text
			// set below.
			StopAllCoroutines ();

			// Keypad plus is allowed only for the seventh action (keysSet 6, zoom in) and keypad
			// minus only for the eighth (keysSet 7, zoom out); after the error, the prompt held in
			// message returns in two seconds.
			if (key == KeyCode.LeftShift || key == KeyCode.Backspace || key == KeyCode.LeftShift || key == commandControl || (keysSet != 6 && key == KeyCode.KeypadPlus) || (keysSet != 7 && key == KeyCode.KeypadMinus)) {
				keyControlsText.text = "Error: that key cannot be chosen for camera controls";
				StartCoroutine (SetKeyControlText (message));
			} else {
				bool used = false;
				// Only the first keysSet entries are compared, so a key already bound to an
				// earlier action in this rebind is rejected.
				for (int i = 0; i < keysSet; i++) {
					if (key == keyCodes [i]) {
						keyControlsText.text = "Error: that key is already in use";
						StartCoroutine (SetKeyControlText (message));
						used = true;
					}
				}

				if (!used) {
					keyCodes [keysSet] = key;
					keysSet++;

					// message keeps the new prompt so that later error texts revert to it.
					if (keysSet < controlsString.Length)
						message = keyControlsText.text = "Please press key for " + controlsString [keysSet];
					else {
					
						// Arguments follow controlsString order: rotate up, down, left, right,
						// clockwise, anticlockwise, zoom in, zoom out, pan left, right, up, down.
						cameraController.SetKeyControls (keyCodes [0], keyCodes [1], keyCodes [2], keyCodes [3], keyCodes [4], keyCodes [5], keyCodes [6], keyCodes [7], keyCodes [8], keyCodes [9], keyCodes [10], keyCodes [11]);
						SetInstructionsText (keyCodes);
						keyControlsText.text = "Success! Key controls have been changed";
						defaultCameraControls = false;
						StartCoroutine (SetKeyControlText ("Camera key controls currently set to custom"));

					}
				}
			}

			// Restores capture after OnGUI cleared it, including after a rejected key; once all
			// twelve keys are set, capture stays off.
			if (keysSet < controlsString.Length)
				settingCameraControls = true;

		} else {
			message = keyControlsText.text = "Please press key for " + controlsString [0];
			settingCameraControls = true;
		} 
	}


	/// <summary>
	/// Shows s after two seconds, unless StopAllCoroutines cancels it first, as SetCameraControls
	/// and RevertToDefaultControls do.
	/// </summary>
	private IEnumerator SetKeyControlText(string s) {
		yield return new WaitForSeconds (2f);
		keyControlsText.text = s;
	}

	private void RevertToDefaultControls() {
		// A text still pending from SetKeyControlText would overwrite the one set here.
		StopAllCoroutines ();
		// instructionsText is not rewritten here; the default instructions come back when ExitMenu
		// or CloseSettingsAndReturnToMain calls SetDefaultControlsMessage.
		cameraController.SetToDefaultKeyControls ();
		keyControlsText.text = "Camera key controls currently set to default";
		settingCameraControls = false;
		defaultCameraControls = true;
	}

	public void OpenSettingsMenu() {
		defaultButtons.SetActive (false);
		settingsButtons.SetActive (true);
	}

	public void SetInstructionsText(KeyCode[] kCode) {
		// An array of any other length leaves the instructions unchanged.
		if (kCode.Length == controlsString.Length) {
			string[] keys = new string[controlsString.Length];

			for (int i = 0; i < controlsString.Length; i++) {
				
				// Keypad and main-row digits map to the same label, so the text does not show
				// which one is bound; unlisted keys fall back to the KeyCode name, such as W.
				switch (kCode [i]) {
				case KeyCode.Keypad0:
					keys [i] = "0";
					break;
				case KeyCode.Keypad1:
					keys [i] = "1";
					break;
				case KeyCode.Keypad2:
					keys [i] = "2";
					break;
				case KeyCode.Keypad3:
					keys [i] = "3";
					break;
				case KeyCode.Keypad4:
					keys [i] = "4";
					break;
				case KeyCode.Keypad5:
					keys [i] = "5";
					break;
				case KeyCode.Keypad6:
					keys [i] = "6";
					break;
				case KeyCode.Keypad7:
					keys [i] = "7";
					break;
				case KeyCode.Keypad8:
					keys [i] = "8";
					break;
				case KeyCode.Keypad9:
					keys [i] = "9";
					break;
				case KeyCode.KeypadPeriod:
					keys [i] = ".";
					break;
				case KeyCode.KeypadDivide:
					keys [i] = "/";
					break;
				case KeyCode.KeypadMultiply:
					keys [i] = "*";
					break;
				case KeyCode.KeypadMinus:
					keys [i] = "-";
					break;
				case KeyCode.KeypadPlus:
					keys [i] = "+";
					break;
				case KeyCode.KeypadEnter:
					keys [i] = "enter";
					break;
				case KeyCode.KeypadEquals:
					keys [i] = "=";
					break;
				case KeyCode.UpArrow:
					keys [i] = "up";
					break;
				case KeyCode.DownArrow:
					keys [i] = "down";
					break;
				case KeyCode.RightArrow:
					keys [i] = "right";
					break;
				case KeyCode.LeftArrow:
					keys [i] = "left";
					break;
				case KeyCode.Alpha0:
					keys [i] = "0";
					break;
				case KeyCode.Alpha1:
					keys [i] = "1";
					break;
				case KeyCode.Alpha2:
					keys [i] = "2";
					break;
				case KeyCode.Alpha3:
					keys [i] = "3";
					break;
				case KeyCode.Alpha4:
					keys [i] = "4";
					break;
				case KeyCode.Alpha5:
					keys [i] = "5";
					break;
				case KeyCode.Alpha6:
					keys [i] = "6";
					break;
				case KeyCode.Alpha7:
					keys [i] = "7";
					break;
				case KeyCode.Alpha8:
					keys [i] = "8";
					break;
				case KeyCode.Alpha9:
					keys [i] = "9";
					break;
				case KeyCode.Comma:
					keys [i] = ",";
					break;
				case KeyCode.Minus:
					keys [i] = "-";
					break;
				case KeyCode.Period:
					keys [i] = ".";
					break;
				case KeyCode.Slash:
					keys [i] = "/";
					break;
				case KeyCode.Semicolon:
					keys [i] = ";";
					break;
				case KeyCode.Equals:
					keys [i] = "+";
					break;
				case KeyCode.Backslash:
					keys [i] = "\\";
					break;
				default:
					keys [i] = kCode [i].ToString();
					break;
				}					

			}


			// Pan keys are listed as up, left, down, right (indices 10, 8, 11, 9), not in capture
			// order.
			instructionsText.text = "To rotate the camera, click and drag mouse or use " + keys[0] + ", " + keys[1] + ", " + keys[2] + ", " + keys[3] + ", " + keys[4] + " and " + keys[5] + ".\n" +
				"To pan the camera, right click and drag mouse or use " + keys[10] + ", " + keys[8] + ", " + keys[11] + " and " + keys[9] + ".\n" +
				"To zoom, use the mouse scrollwheel or " + keys[6] + " and " + keys[7] + ".";

			
		}
	}

	public void DisplayStereoNet(bool isOn) {
		// Switching this toggle off directly is undone by turning it back on; when
		// DisplayInstructions switches it off, toggledInGame is false and this branch is skipped.
		if (!isOn && toggledInGame)
			displayStereoNetToggle.isOn = true;
		else if (isOn) {
			stereoNet.SetActive (true);
			instructions.SetActive (false);
			// Cleared before switching instructions off so DisplayInstructions lets the change
			// through; that call and the last line of this method set it back to true.
			toggledInGame = false;
			displayInstructionsToggle.isOn = false;
			PlayerPrefs.SetInt ("stereoNetOn", 1);
		}

		toggledInGame = true;
	}

	public void DisplayInstructions(bool isOn) {
		if (!isOn && toggledInGame)
			displayInstructionsToggle.isOn = true;
		else if (isOn) {
			stereoNet.SetActive (false);
			instructions.SetActive (true);
			toggledInGame = false;
			displayStereoNetToggle.isOn = false;
			PlayerPrefs.SetInt ("stereoNetOn", 0);
		}

		toggledInGame = true;
	}

	public void ExitMenu() {
		initialView.gameObject.SetActive (false);
		// Static flag on RayCaster, set again on both resume paths.
		RayCaster.readyToSample = true;
		settingCameraControls = false;
		// A rebind left unfinished here is dropped; the next press of the change button starts
		// over with a new key array.
		if (defaultCameraControls)
			SetDefaultControlsMessage ();
		else
			keyControlsText.text = "Camera key controls currently set to custom";
	}

	public void CloseSettingsAndReturnToMain() {
		defaultButtons.SetActive (true);
		settingsButtons.SetActive (false);
		RayCaster.readyToSample = true;
		settingCameraControls = false;
		if (defaultCameraControls)
			SetDefaultControlsMessage ();
		else
			keyControlsText.text = "Camera key controls currently set to custom";
	}


	/// <summary>
	/// Matches the status-text part of the resume methods, without touching instructionsText or
	/// defaultCameraControls.
	/// </summary>
	public void SetKCMessage(){
		settingCameraControls = false;
		if (defaultCameraControls)
			keyControlsText.text = "Camera key controls currently set to default";
		else
			keyControlsText.text = "Camera key controls currently set to custom";
	}

	/// <summary>
	/// Only the texts and flags are reset here; the camera's key bindings are left as they are.
	/// </summary>
	public void SetDefaultControlsMessage(){
		defaultCameraControls = true;
		settingCameraControls = false;
		keyControlsText.text = "Camera key controls currently set to default";
		instructionsText.text = "To rotate the camera, click and drag mouse or use W, S, A, D, Q and E.\n" +
		"To pan the camera, right click and drag mouse or use arrow keys.\n" +
		"To zoom, use the mouse scrollwheel or + and -.";
	}

	public void SetCustomControlsMessage(){
		defaultCameraControls = false;
		keyControlsText.text = "Camera key controls currently set to custom";
	}

}
