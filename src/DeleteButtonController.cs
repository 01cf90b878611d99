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
    private Button b;
    private Image i;

    // Use this for initialization
    void Start() {
        b = GetComponent<Button>();
        b.onClick.AddListener(DeleteSample);
        i = GetComponent<Image>();
    }

    // Update is called once per frame
    void Update() {
        CheckIfAnySelected();
		// Checking b.enabled keeps Backspace from deleting when no toggle is selected.
		if(b.enabled && Input.GetKeyDown(KeyCode.Backspace) && !fileDialog.activeInHierarchy && CameraControls.keyControlsEnabled){
			DeleteSample();
		}
    }

    void CheckIfAnySelected() {
        if (tg.AnyTogglesOn()) {
            i.enabled = true;
            b.enabled = true;
        } else {            
            i.enabled = false; 
            b.enabled = false;           
        }
    }
    
    void DeleteSample() {
        // activeSample is static and must be non-null here.
        activeSample.Delete(true);
    }

}
