/*
 * Tracks which probe tool is active and switches the UI panels to match. ProbeUtil converts Probe
 * values to and from strings: an unknown name becomes POINT and an unlisted value becomes "Other".
 * ProbeType listens to a Dropdown whose index follows the Probe enum order, and stores the choice
 * in the static probe that other components read. It also runs the best fit circle confirmation.
 * CreateBFC locks every sample toggle and shows a warning, then ContinueBFC or AbortBFC unlocks
 * them and either enables circle updates or returns the dropdown to sampleTypeIndex.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ValueChanged and sampleTypeIndex rely on this order for dropdown indices, so reordering the
/// members changes which entry selects which tool.
/// </summary>
public enum Probe { POINT, MULTIPLE, NEIGHBOUR, LINEATION, BESTFITPLANE, MULTILINE, TEXTLABEL, BESTFITCIRCLE, RULER, HOTSPOT }

public class ProbeUtil
{
    public static Probe ToProbe(string s)
    {
        switch (s)
        {
            case "POINT": return Probe.POINT;
            case "MULTIPLE": return Probe.MULTIPLE;
            case "NEIGHBOUR": return Probe.NEIGHBOUR;
            case "LINEATION": return Probe.LINEATION;
            case "BESTFITPLANE": return Probe.BESTFITPLANE;
            case "MULTILINE": return Probe.MULTILINE;
            case "TEXTLABEL": return Probe.TEXTLABEL;
            case "BESTFITCIRCLE": return Probe.BESTFITCIRCLE;
            case "RULER": return Probe.RULER;
            case "HOTSPOT": return Probe.HOTSPOT;
            default: return Probe.POINT;
        }
    }

    public static string ToString(Probe p)
    {
        switch (p)
        {
            case Probe.POINT: return "Point";
            case Probe.MULTIPLE: return "Multiple";
            case Probe.NEIGHBOUR: return "Neighbour";
            case Probe.LINEATION: return "Lineation";
            case Probe.BESTFITPLANE: return "Plane";
            case Probe.MULTILINE: return "Multi-line";
            case Probe.TEXTLABEL: return "Label";
            case Probe.BESTFITCIRCLE: return "Best fit circle";
            case Probe.RULER: return "Ruler";
            case Probe.HOTSPOT: return "Hotspot";
            default: return "Other";
        }
    }
}

public class ProbeType : MonoBehaviour {

    /// <summary>
    /// Shared current tool. PlaneOfBestFit.Update, for one, clears its work when this is not
    /// BESTFITPLANE.
    /// </summary>
    public static Probe probe;
    public GameObject PointPlaneDropdownPanel;
    public GameObject LineationDropdownPanel;
    public GameObject MultilineDropdownPanel;
    public GameObject TextLabelDropdownPanel;
    public GameObject RulerInstructions;
    public GameObject HotspotInstructions; 
    public GameObject CurrentMeasurement;
    public Text currentMeasurementText;
    public GameObject FinishBestFitCircleMenu;
    public GameObject EditTextLabelPanel;
    public GameObject ChangeSamplePanel;
    public GameObject RotatePBFPanel;
    public GameObject CreateBFCPanel;
    public RayCaster rayCaster;
    public GameObject BFCircleWarningDialog;
    public RulerController rulerController;
    public Button AbortBestFitCircleButton;
    public Button ContinueBFCButton;
    public Button CreateBFCButton;

    /// <summary>
    /// Set only by ContinueBFC, and cleared by AbortBFC and by every dropdown change.
    /// </summary>
    public static bool canUpdateCircle;

    /// <summary>
    /// Dropdown index of the last committed tool; AbortBFC restores the dropdown to it.
    /// </summary>
    public static int sampleTypeIndex;

    // Use this for initialization
    void Start ()
    {
        Dropdown dropdown = GetComponent<Dropdown>();
        // Every change of the dropdown value, whether made by the user or by AbortBFC, runs
        // ValueChanged.
        dropdown.onValueChanged.AddListener(ValueChanged);

        AbortBestFitCircleButton.onClick.AddListener(() => { AbortBFC(); });
        ContinueBFCButton.onClick.AddListener(() => { ContinueBFC(); });
        CreateBFCButton.onClick.AddListener(() => { CreateBFC(); });
    }

    public CircleOfBestFitBehaviour bestFitCircleController;
    public static SampleButton currentBFCSampleButton;
    public GameObject sampleList;
    void CreateBFC()
    {
        bestFitCircleController.selectCircle();
        // The dialog stays open until ContinueBFC or AbortBFC, and until then no sample can be
        // toggled.
        BFCircleWarningDialog.SetActive(true);
        if (currentBFCSampleButton != null)
        {
            currentBFCSampleButton.onOffToggle.interactable = false;
        }
        SampleButton[] allSampleButtons = sampleList.GetComponentsInChildren<SampleButton>();
        foreach (SampleButton sb in allSampleButtons)
        {
            sb.onOffToggle.interactable = false;
        }
    }

    void ContinueBFC()
    {
        canUpdateCircle = true;
        BFCircleWarningDialog.SetActive(false);
        bestFitCircleController.Init();
        SampleButton[] allSampleButtons = sampleList.GetComponentsInChildren<SampleButton>();
        foreach (SampleButton sb in allSampleButtons)
        {
            sb.onOffToggle.interactable = true;
        }
        bestFitCircleController.SetInteractable(false);
        // Casting the enum gives 7, the dropdown index of the circle tool, so a later AbortBFC
        // returns to it.
        sampleTypeIndex = (int)Probe.BESTFITCIRCLE;
    }

    void AbortBFC()
    {
        canUpdateCircle = false;
        BFCircleWarningDialog.SetActive(false);
        // Setting the value fires ValueChanged when it differs, which hides the panels again and
        // shows the restored tool's panel.
        GetComponent<Dropdown>().value = sampleTypeIndex;
        SampleButton[] allSampleButtons = sampleList.GetComponentsInChildren<SampleButton>();
        foreach (SampleButton sb in allSampleButtons)
        {
            sb.onOffToggle.interactable = true;
        }
    }

    void ValueChanged(int index)
    {
        // Every panel is hidden first, so the switch below shows only the ones for the chosen
        // tool.
        PointPlaneDropdownPanel.SetActive(false);
        LineationDropdownPanel.SetActive(false);
        MultilineDropdownPanel.SetActive(false);
        TextLabelDropdownPanel.SetActive(false);
        RulerInstructions.SetActive(false);
        HotspotInstructions.SetActive(false);
        EditTextLabelPanel.SetActive(false);
        ChangeSamplePanel.SetActive(false);
        RotatePBFPanel.SetActive(false);
        CreateBFCPanel.SetActive(false);

        CurrentMeasurement.SetActive(false);

        // if we have a circle that's still being selected, make it unselected
        if (!SampleButton.currentSampleIsBFC)   // if the user clicked on a circle to create another...
        {
            bestFitCircleController.deselectCircle();
        }
        // Any change of probe cancels a pending circle and resets the ruler. A pending circle had
        // locked every sample toggle, so they are unlocked as AbortBFC does.
        if (BFCircleWarningDialog.activeSelf)
        {
            foreach (SampleButton sb in sampleList.GetComponentsInChildren<SampleButton>())
            {
                sb.onOffToggle.interactable = true;
            }
        }
        BFCircleWarningDialog.SetActive(false);
        canUpdateCircle = false;
        if (currentBFCSampleButton != null)
        {
            currentBFCSampleButton.onOffToggle.interactable = true;
        }
        rulerController.Reset();

        // Indices 0 to 9 match the Probe order. Any other index leaves probe and sampleTypeIndex
        // unchanged, with all panels hidden.
        switch (index)
        {
            case 0:
                probe = Probe.POINT;
                PointPlaneDropdownPanel.SetActive(true);
                ChangeSamplePanel.SetActive(true);
                sampleTypeIndex = 0;
                break;
            case 1:
                probe = Probe.MULTIPLE;
                PointPlaneDropdownPanel.SetActive(true);
                ChangeSamplePanel.SetActive(true);
                sampleTypeIndex = 1;
                break;
            case 2:
                probe = Probe.NEIGHBOUR;
                PointPlaneDropdownPanel.SetActive(true);
                ChangeSamplePanel.SetActive(true);
                sampleTypeIndex = 2;
                break;
            case 3:
                probe = Probe.LINEATION;
                LineationDropdownPanel.SetActive(true);
                ChangeSamplePanel.SetActive(true);
                sampleTypeIndex = 3;
                break;
            case 4:
                probe = Probe.BESTFITPLANE;
                PointPlaneDropdownPanel.SetActive(true);
                ChangeSamplePanel.SetActive(true);
                RotatePBFPanel.SetActive(true);
                sampleTypeIndex = 4;
                break;
            case 5:
                probe = Probe.MULTILINE;
                MultilineDropdownPanel.SetActive(true);
                ChangeSamplePanel.SetActive(true);
                sampleTypeIndex = 5;
                break;
            case 6:
                probe = Probe.TEXTLABEL;
                TextLabelDropdownPanel.SetActive(true);
                EditTextLabelPanel.SetActive(true);
                sampleTypeIndex = 6;
                break;
            case 7:
                probe = Probe.BESTFITCIRCLE;
                CreateBFCPanel.SetActive(true);
                sampleTypeIndex = 7;
                break;
            case 8:
                probe = Probe.RULER;
                RulerInstructions.SetActive(true);

                CurrentMeasurement.SetActive(true);
                // A fresh ruler has no start point, since rulerController was reset above.
                currentMeasurementText.text = "Current measurement:\n  Start location not set";

                sampleTypeIndex = 8;
                break;
            case 9:
                probe = Probe.HOTSPOT;
                HotspotInstructions.SetActive(true);
                sampleTypeIndex = 9;
                break;
        }

        // Only allow editing if selected sample exists and is of the current probe type and is being shown
        if (rayCaster.sbSelected != null)
        {
            // The change button is enabled only if the selected sample was made with this tool and
            // its toggle is on. With no selection, the button keeps its state.
            if (rayCaster.sbSelected.planeData.p == probe &&
                rayCaster.sbSelected.GetComponent<Toggle>().isOn)
            {
                rayCaster.changeSelectedButton.interactable = true;
            }
            else
            {
                rayCaster.changeSelectedButton.interactable = false;
            }
        }
    }
}
