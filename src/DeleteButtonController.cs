using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows and enables the delete button only while a toggle in tg is on. Backspace also deletes,
/// unless the file dialog is open or key controls are off.
/// </summary>
public class DeleteButtonController : MonoBehaviour {
    public static SampleButton activeSample;
    public GameObject fileDialog;
    public ToggleGroup tg;    
    private Button button;
    private Image image;

    // Use this for initialization
    void Start() {
        button = GetComponent<Button>();
        button.onClick.AddListener(DeleteSample);
        image = GetComponent<Image>();
    }

    // Update is called once per frame
    void Update() {
        CheckIfAnySelected();
		// Checking button.enabled keeps Backspace from deleting when no toggle is selected.
		if(button.enabled && Input.GetKeyDown(KeyCode.Backspace) && !fileDialog.activeInHierarchy && CameraControls.keyControlsEnabled){
			DeleteSample();
		}
    }

    void CheckIfAnySelected() {
        if (tg.AnyTogglesOn()) {
            image.enabled = true;
            button.enabled = true;
        } else {            
            image.enabled = false; 
            button.enabled = false;           
        }
    }
    
    void DeleteSample() {
        // activeSample is static and must be non-null here.
        activeSample.Delete(true);
    }

}
