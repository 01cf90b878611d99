/*
 * Drives a three-state heading toggle over a run of sample rows in a shared parent list and over
 * nested subheadings. StartItUp wires the heading's Toggle to SetAllChildren and subscribes to
 * each subheading's OnAdd, OnToggle and OnRemove, so row changes bubble up through AddButton,
 * ToggleButton and RemoveButton. Each handler recounts the rows below the heading, sets the toggle
 * to off, on or a mixed look, then raises its own event for the heading above. Turning the toggle
 * by hand pushes the value down to every subheading or row.
 */
using UnityEngine;
using UnityEngine.UI;


public class SampleHeadingToggleController : MonoBehaviour
{
    /// <summary>
    /// Child headings whose events this heading listens to; a non-empty array makes SetAllChildren
    /// recurse into them instead of setting rows.
    /// </summary>
    public SampleHeadingToggleController[] subHeadings;
    /// <summary>
    /// Row that ends this heading's range. CountNumberOn falls back to nextHeading and then to the
    /// end of the parent, while SetAllChildren falls back straight to the end of the parent.
    /// </summary>
    public SampleHeadingToggleController next;
    public SampleHeadingToggleController nextHeading;
    /// <summary>
    /// Both counts are overwritten by CountNumberOn on every update, so the increments in the
    /// handlers do not carry over.
    /// </summary>
    public int _numChildrenOn;
    public int _numChildren;    
    public Toggle headingToggle;
    /// <summary>
    /// True only around the mixed-state isOn change, so the toggle's listener skips SetAllChildren
    /// and leaves the rows as they are.
    /// </summary>
    private bool manualOverride;
    public bool isInitialised;
    public CircleOfBestFitBehaviour bestFitCircleController;


    // public events that get called when stuff toggles.
    public delegate void ToggleAction(bool isOn);
    public event ToggleAction OnAdd;
    public event ToggleAction OnToggle;
    public event ToggleAction OnRemove;


    // Start is called before the first frame update
    void Start()
    {
    }

    void Awake()
    {
    }

    public void StartItUp()
    {
        // Guard so the listener and event subscriptions are added once, even when StartItUp runs
        // on every activation.
        if (!isInitialised)
        {
            headingToggle = GetComponentInChildren<Toggle>();
            headingToggle.onValueChanged.AddListener((a) => {SetAllChildren(headingToggle.isOn);});

            foreach (var sub in subHeadings)
            {
                sub.OnAdd += AddButton;
                sub.OnToggle += ToggleButton;
                sub.OnRemove += RemoveButton;
            }

            isInitialised = true;
        }
    }




    // adds button on toggles
    public void AddButton(bool isOn)
    {
        _numChildren++;
        _numChildrenOn += isOn ? 1 : 0;
        UpdateToggleBackground();

        // just checking it isn't null
        if (OnAdd != null)
        {
            OnAdd(isOn);
        }
    }

    // toggles button on toggles
    public void ToggleButton(bool isOn)
    {
        _numChildrenOn += isOn ? 1 : -1;
        UpdateToggleBackground();

        // just checking it isn't null
        if (OnToggle != null)
        {
            OnToggle(isOn);
        }
    }

    // removes button on toggles
    public void RemoveButton(bool isOn)
    {
        _numChildren--;
        _numChildrenOn -= isOn ? 1 : 0;
        UpdateToggleBackground();

        // just checking it isn't null
        if (OnRemove != null)
        {
            OnRemove(isOn);
        }
    }








    private void UpdateToggleBackground()
    {
        CountNumberOn();
        if (headingToggle == null)
        {
            headingToggle = gameObject.GetComponentInChildren<Toggle>();
        }

        if (_numChildrenOn == 0)                     // if there is 0 on, off colour.
        {

            // While RayCaster.isChanging is true, headings named PlanarFeatures, LinearFeatures or
            // MultiLineFeatures keep their current toggle state.
            if (!RayCaster.isChanging || (gameObject.name!="PlanarFeatures" && gameObject.name!="LinearFeatures" && gameObject.name!="MultiLineFeatures"))
            {
                headingToggle.transform.GetChild(0).GetChild(1).gameObject.SetActive(false);
                // A change of isOn fires onValueChanged, which calls SetAllChildren(false); the
                // counted rows are already off.
                headingToggle.isOn = false;
            }
            return;
        }
        if (_numChildrenOn == _numChildren)         // if equal to numOn, on colour
        {
            if (!RayCaster.isChanging || (gameObject.name!="PlanarFeatures" && gameObject.name!="LinearFeatures" && gameObject.name!="MultiLineFeatures"))
            {
                headingToggle.transform.GetChild(0).GetChild(1).gameObject.SetActive(false);
                headingToggle.transform.GetChild(0).GetChild(0).gameObject.SetActive(true);
                headingToggle.isOn = true;
            }

            return;
        }
        if (_numChildrenOn > 0 && _numChildrenOn < _numChildren)    // its somewhere in the middle
        {
            manualOverride = true;
            headingToggle.isOn = false;
            manualOverride = false;
            headingToggle.transform.GetChild(0).GetChild(1).gameObject.SetActive(true);
            headingToggle.transform.GetChild(0).GetChild(0).gameObject.SetActive(false);
            
        }
    }

    private void OnEnable()
    {
    }

    public void SetAllChildren(bool on)
    {
        if (manualOverride)
        {
            return;
        }
        if (subHeadings.Length>0)
        {
            // Setting each subheading's isOn and recursing pushes the value down to leaf headings,
            // which set the rows themselves.
            foreach (var h in subHeadings)
            {
                if (h != null)
                {
                    if (h.headingToggle != null)
                    {
                        h.headingToggle.isOn = on;
                        h.SetAllChildren(on);
                    }
                    
                }
            }

            return;
        }
        else
        {
            int endIndex;
            if (next!=null)
            {
                endIndex = next.transform.GetSiblingIndex();
            }
            else
            {
                endIndex = transform.parent.childCount;
            }
            if (next!=null)
            {
                // Leaf heading: rows from just below it up to the next marker get their
                // onOffToggle set, and rows without a SampleButton are skipped.
                for (int i=transform.GetSiblingIndex()+1; i<next.transform.GetSiblingIndex(); i++)
                {
                    GameObject o = transform.parent.GetChild(i).gameObject;
                    SampleButton button = o.GetComponent<SampleButton>();
                    if (button != null)
                    {
                        if (button.onOffToggle != null)
                        {
                            button.onOffToggle.isOn = on;
                        }
                    }
                }
            }
            else
            {
                for (int i=transform.GetSiblingIndex()+1; i<endIndex; i++)
                {
                    GameObject o = transform.parent.GetChild(i).gameObject;
                    SampleButton button = o.GetComponent<SampleButton>();
                    if (button != null)
                    {
                        if (button.onOffToggle != null)
                        {
                            button.onOffToggle.isOn = on;
                        }
                    }
                }
            }
        }
    }
    // Update is called once per frame
    void Update()
    {
        
    }

    private void CountNumberOn()
    {
        int numChildren = 0;
        int numChildrenOn = 0;

        int endIndex = 0;
        if (next!=null)
        {
            endIndex = next.gameObject.transform.GetSiblingIndex();
        }
        else if (nextHeading!=null)
        {
            endIndex = nextHeading.gameObject.transform.GetSiblingIndex();
        }
        else 
        {
            endIndex = gameObject.transform.parent.childCount;
        }
        
        // The scan starts at the heading's own row and counts only rows named
        // SampleElement(Clone), so markers in the range are skipped. With the heading at 3, the
        // end at 7 and rows 4 to 6, two of them on, the counts become 3 and 2, which is the mixed
        // state.
        for (int i=transform.GetSiblingIndex(); i<endIndex; i++)
        {
            GameObject o = transform.parent.GetChild(i).gameObject;
            if (o.name == "SampleElement(Clone)")
            {
                numChildren++;
                // Counted rows must keep their Toggle at this fixed path, the first child's first
                // child.
                bool isOn = o.transform.GetChild(0).GetChild(0).GetComponent<Toggle>().isOn;
                
                if (isOn)
                {
                    numChildrenOn++;
                }
            }
        }
        _numChildren = numChildren;
        _numChildrenOn = numChildrenOn;


    }
}
