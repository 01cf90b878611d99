/*
 * Shows or hides one hotspot panel and lets the mouse drag it. Showing first hides any shown panel
 * in otherPanels. While shown, it switches off sampling, zoom, key controls and sample creation
 * through static flags on RayCaster and CameraControls. Hiding switches them back on.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class HotspotPanelScript : MonoBehaviour {
	public Image panelImage;
	public Text panelText;
	public Text audioText;
	public SampleButton sampleButton;
	public bool isShown;
	public List<HotspotPanelScript> otherPanels = new List<HotspotPanelScript>();
	public float dragOffset;
	bool canDrag;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void CloseButtonPressed(){
		HidePanel ();
		// Closing also clears the linked sample's toggle, when there is one.
		if(sampleButton!=null){
			sampleButton.GetComponent<Toggle> ().isOn = false;
		}
	}

	public void HidePanel(){
		isShown = false;
		gameObject.SetActive (false);
		RayCaster.readyToSample = true;
		CameraControls.canZoom = true;
		CameraControls.keyControlsEnabled = true;
		CameraControls.canCreateSamples = true;
	}

	public void ShowPanel(){
		foreach (HotspotPanelScript panel in otherPanels) {
			if(panel.isShown == true){
				panel.HidePanel();
			}
		}

		isShown = true;
		gameObject.SetActive (true);
		RayCaster.readyToSample = false;
		CameraControls.canZoom = false;
		CameraControls.keyControlsEnabled = false;
		CameraControls.canCreateSamples = false;
	}

	Vector3 difference;

	public void BeginDrag(){
			// Stores the offset from cursor to panel, so OnDrag keeps the grab point under the
			// cursor instead of snapping the panel to it.
			difference = Input.mousePosition - transform.position;
	}

	public void OnDrag(){
			transform.position = Input.mousePosition - difference;
	}

}
