using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Controls the bare-bones behaviour for panels like Help and Export.
/// </summary>
public class PanelControl : MonoBehaviour
{
    private Vector3 difference; //distance between panel coordinates and mouse coordinates.

    public bool isShown = false; //has the panel already been shown?

    public Export exportControl; //reference to the Export class attached to the same gameObject.

    private void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Called when the user wants to save a CSV file. Also hides the panel (it will stay hidden if it has already been shown).
    /// </summary>
    public void ExportCSV()
    {
        exportControl.ExportFile("csv");
        HidePanel();
       
    }
    
    /// <summary>
    /// Called when the user wants to save a DXF file. Also hides the panel (it will stay hidden if it has already been shown).
    /// </summary>
    public void ExportDXF()
    {
        exportControl.ExportFile("dxf");
        HidePanel();
    }
    
    /// <summary>
    /// Alert the panel that it should be hidden.
    /// </summary>
    public void HidePanel()
    {
        // The hide runs one frame later in a coroutine, so sampling and key controls stay off
        // during the frame of the button press. The panel must be active for the coroutine to
        // start.
        StartCoroutine(WaitOneFrame());
    }

    /// <summary>
    /// Show the panel to the user. Disable RayCasting and key controls while the export panel is open.
    /// </summary>
    public void ShowPanel()
    {
        isShown = true;
        gameObject.SetActive(true);
        // These stay off until WaitOneFrame turns them back on.
        RayCaster.readyToSample = false;
        CameraControls.keyControlsEnabled = false;
        CameraControls.canCreateSamples = false;
    }

    /// <summary>
    /// Called when the top bar of the panel is clicked. Calculates the offset between the panel coords and the mouse coords.
    /// </summary>
    public void BeginDrag()
    {
        // The grab offset stops the panel from jumping to the cursor. Panel at (400,300) and mouse
        // at (420,310) give (20,10); moving the mouse to (500,310) puts the panel at (480,300).
        difference = Input.mousePosition - this.transform.position;
    }

    /// <summary>
    /// Called when the dragging is continued from the initial click. The difference (the offset calculated above) is applied.
    /// </summary>
    public void OnDrag()
    {
        transform.position = Input.mousePosition - difference;
    }

    /// <summary>
    /// Used in the HidePanel method. Waits till the end of the frame to hide the panel.
    /// </summary>
    /// <returns></returns>
    private IEnumerator WaitOneFrame()
    {
        // Return for Wait for a single frame
        yield return 0;
        // Deactivating stops this coroutine at its next yield, so the flags below are still
        // restored in this step.
        isShown = false;
        gameObject.SetActive(false);
        RayCaster.readyToSample = true;
        CameraControls.keyControlsEnabled = true;
        CameraControls.canCreateSamples = true;
        
        yield return 0;
    }

}
