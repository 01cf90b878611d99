/*
 * Opens or closes the main menu from one button, toggling whether sampling is allowed.
 */
using UnityEngine;

public class OpenMenu : MonoBehaviour {
	public FileImport fileImport;
	public SettingsMenu settingsController;
	public GameObject initialView;
	public GameObject defaultButtons;
	public GameObject loadPrevButton;
	public GameObject quitButtons;
	public GameObject settingsButtons;
	public GameObject resumeButton;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public void MenuButton(){
		// If the menu is open and the imported UI exists, it closes and sampling resumes. Before
		// an import, the settings controller takes over and returns to main.
		if(initialView.gameObject.activeInHierarchy == true){
			if(fileImport.UIInitialised == true){
				initialView.gameObject.SetActive(false);
				RayCaster.readyToSample = true;
				settingsController.SetKCMessage();
			} else {
				settingsController.CloseSettingsAndReturnToMain();
			}

		} else {
			// When opening, child 4 of defaultButtons is forced active. The load, quit and
			// settings panels are hidden, so only the default buttons and resume show.
			defaultButtons.SetActive (true);

			if(defaultButtons.transform.GetChild (4).gameObject.active != true){
				defaultButtons.transform.GetChild (4).gameObject.SetActive(true);
			}
			

			loadPrevButton.SetActive(false);
			quitButtons.SetActive (false);
			settingsButtons.SetActive (false);
			initialView.gameObject.SetActive(true);
			resumeButton.SetActive(true);
			RayCaster.readyToSample = false;
		}

	}
}
