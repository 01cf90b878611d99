/*
 * Manages one row in the sample list and links its scene marker (rayCastPoint, carrying PlaneData)
 * to a stereonet marker that it instantiates and to heading rows under the same parent. SetValues
 * computes the stereonet position and the great-circle points, and Init then reads them, so
 * SetValues has to run first; if there are no great-circle points, Init skips the circle.
 * Selection goes from the Toggle through ValueChanged (camera move, highlight, enlarged stereonet
 * point) and then SelectThis (hotspot panels and RayCaster button states). Delete and DeleteBFC
 * reverse the counts that Init added in ToggleController and in the heading controllers. The
 * static fields prevSample, changingCameraView, currentSampleIsBFC and overGUI are shared by every
 * button.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;

public class SampleButton : MonoBehaviour {
	/// <summary>
	/// SelectThis uses this separator to cut a file name out of an audio hotspot URL; a path that
	/// uses backslashes gets no match.
	/// </summary>
	public static string SLASH = "/";
    /// <summary>
    /// Delete and SelectNext subtract this from the parent's child count to find where the
    /// selectable range of siblings ends.
    /// </summary>
    private const int headingsCount = 22; //KEEP COUNT CORRECT OR ELSE -----> PICKINGS BUGS OUT (enter sample (const?))

    /// <summary>
    /// Scene-side marker for this sample. Its PlaneData supplies the probe type, and it is
    /// highlighted on selection, removed from SampleOrder and destroyed together with this button.
    /// </summary>
    public GameObject rayCastPoint;
    public GameObject stereoNetPointPrefab;
    public GameObject stereoNetPlanePrefab;
    public GameObject stereoNetLinePrefab;
    public GameObject stereoNetContainer;
    /// <summary>
    /// Set only by EditTextLabel, which creates the panel.
    /// </summary>
    private GameObject samplePanelInstance;
    public Toggle onOffToggle;
    public PlaneData planeData;

    public Toggle greatCircleToggle;

    /// <summary>
    /// Update reads this, and arrow-key navigation only works while it is true.
    /// </summary>
    public static bool overGUI;  //there must be a better way of doing this

    /// <summary>
    /// SelectThis sets this last. A text hotspot compares against it to decide whether an already
    /// open panel must be re-laid out for a new sample.
    /// </summary>
    public static SampleButton prevSample;

    /// <summary>
    /// Reads the singleton again on every access, so it always reflects the current instance.
    /// </summary>
    CircleOfBestFitBehaviour bestFitCircleController {
        get { return CircleOfBestFitBehaviour.instance; }
    }

    ToggleController toggleController {
        get { return ToggleController.instance; }
    }

    private float radius;
    private float timeBetweenDoubleClick = 0.4f;
    private float previousClickTime;
    private bool doubleClicked;


    /// <summary>
    /// Created in Init from the plane, line or point prefab depending on the probe. Its
    /// StereoNetPointBehaviour holds the point and the great-circle container.
    /// </summary>
    public GameObject stereoNetPointInstance;

    public Text dipText;
    public Text dipDirectionText;
    public Text typeText;
    public Text nameText;
    public string textLabel; //text for text annotation sample buttons

    private FeatureType _type;
    private Probe _p;

    public Color defaultColour;

    public string hotspotURL;

    public Probe probeType;

    public GameObject HotspotPanel;

    /// <summary>
    /// Set when the selection is moved in code, and cleared by Update at the end of every frame. A
    /// button that a key press selected this frame therefore does not react to that same key press.
    /// </summary>
    public bool justTurnedOn;

    /// <summary>
    /// Records whether the stereonet point is currently enlarged, so selecting again does not
    /// multiply its scale a second time.
    /// </summary>
    private bool big;
    public static bool currentSampleIsBFC;

    public Vector2 stereoNetPointPos;
    /// <summary>
    /// Holds 19 projected points, one per 10 degrees from 0 to 180, filled by SetValues. Init and
    /// RecalculateStereonetPoint join them into 18 segments.
    /// </summary>
    private Vector2[] greatCircleStereoNetSamplePos;

    /// <summary>
    /// Delete clears this so that the selection that follows a deletion does not move the camera or
    /// run SelectThis. ValueChanged and Start set it back to true.
    /// </summary>
    private static bool changingCameraView;

    /// <summary>
    /// This object's own Toggle, assigned in Init. Update dereferences it, so Init must have run
    /// before the first Update.
    /// </summary>
    private Toggle t;
    private bool initialised;

    /// <summary>
    /// Registered in Awake rather than Init, so the on/off toggle shows and hides the sample even
    /// before Init has run.
    /// </summary>
    private void Awake() {
        onOffToggle.onValueChanged.AddListener(delegate(bool isOn) {
                SetSampleActive(onOffToggle.isOn);
        });
    }

    /// <summary>
    /// Init runs here only if the creator has not already called it; the defaults are on the
    /// stereonet and a POINT probe.
    /// </summary>
    void Start () {
        if (!initialised){
            Init(true, Probe.POINT);
        }
        changingCameraView = true;
    }

    private float _dip, _dipDirection;

    public bool  isInitialised() {
        return initialised;
    }

    public void Init(bool onStereoNet, Probe p) {
        //setting justTurnedOn to false here instead as setting it to false when instantiate/duplicaing sample button causes a bug where the new sample hightlights and another sample de-highlights :(
        justTurnedOn = false;

        // Joining the parent's ToggleGroup keeps at most one sample button selected at a time.
        t = GetComponent<Toggle>();
        t.group = transform.parent.GetComponent<ToggleGroup>();

        // function for handling sample button toggle switch
        t.onValueChanged.AddListener (ValueChanged);

        // When the button is deselected, the RayCaster's change and rotate actions are disabled
        // until SelectThis turns them back on.
        t.onValueChanged.AddListener (delegate (bool newVal) {
            if(!t.isOn) {
                planeData.GetRayCaster().changeSelectedButton.interactable = false;
                planeData.GetRayCaster().rotateSelectedButton.interactable = false;
            }
        });

        // The prefab depends on the p argument. Lineations and rulers also hide the great-circle
        // toggle because they have no circle to show.
        if(p == Probe.BESTFITPLANE) {
            stereoNetPointInstance = (GameObject) Instantiate(stereoNetPlanePrefab);
        }
        else if(p == Probe.LINEATION) {
            stereoNetPointInstance = (GameObject) Instantiate(stereoNetLinePrefab);
            greatCircleToggle.gameObject.SetActive(false);
        }
        else {
            stereoNetPointInstance = (GameObject) Instantiate(stereoNetPointPrefab);

            if(p == Probe.RULER)
                greatCircleToggle.gameObject.SetActive(false);

        }

        if(onStereoNet) {
            stereoNetPointInstance.transform.SetParent(stereoNetContainer.transform, false);
            stereoNetPointInstance.GetComponent<StereoNetPointBehaviour>().sample = this;
            stereoNetPointInstance.GetComponent<StereoNetPointBehaviour>().point.GetComponent<RectTransform>().anchoredPosition = stereoNetPointPos;
            // Stereonet points share the container's ToggleGroup, just as the buttons share their
            // parent's.
            stereoNetPointInstance.GetComponent<StereoNetPointBehaviour>().point.GetComponent<Toggle>().group = stereoNetContainer.GetComponent<ToggleGroup>();

            if (greatCircleStereoNetSamplePos != null) {
                // N points give N-1 segments: with the 19 points from SetValues, segments 0 to 17
                // each run from point i to point i+1.
                for (int i = 0; i < greatCircleStereoNetSamplePos.Length - 1; ++i) {
                    if (stereoNetPointInstance != null && stereoNetPointInstance.GetComponent<StereoNetPointBehaviour>().greatCircle != null) {

                        // create a line segment
                        StereoNetPointBehaviour netPoint = stereoNetPointInstance.GetComponent<StereoNetPointBehaviour>();
                        GameObject go = (GameObject)Instantiate(netPoint.lineSegmentPrefab.gameObject);
                        RectTransform goTrans = go.GetComponent<RectTransform>();
                        go.transform.SetParent(netPoint.greatCircle.transform, false);
                        // Each segment is anchored at its start point and then rotated and
                        // stretched in x toward the next point.
                        goTrans.anchoredPosition = greatCircleStereoNetSamplePos[i];


                        // set it in the correct position and rotation
                        Vector2 v = greatCircleStereoNetSamplePos[i+1] - greatCircleStereoNetSamplePos[i];
                        float magnitude = v.magnitude;
                        v.Normalize();
                        // Vector2.Angle returns an unsigned 0..180 value, and the sign of y turns
                        // it into a signed rotation. For example, v = (0,-1) gives 90 * -1 = -90;
                        // v = (-1,0) gives 180, and because Mathf.Sign(0) is 1 it stays 180.
                        float angle = Vector2.Angle(new Vector2(1,0), v);
                        angle *= Mathf.Sign(v.y);

                        goTrans.Rotate(0, 0, angle);

                        // set the scale to match the difference between the 2 points
                        Vector3 oldScale = Vector3.one;
                        // The x scale equals the segment length, so a gap of 12.5 units gives a
                        // scale of 12.501.
                        oldScale.x *= magnitude + 0.001f; // add a little bit to fill in gaps from float errors
                        goTrans.localScale = oldScale;

                    }
                }

                // The per-sample toggle copies the global great-circles toggle. The listeners
                // below are added after this assignment, so setting isOn here does not call
                // ToggleGreatCircle and count the circle twice.
                bool isGreatCircleToggledOnInPanel = toggleController.greatCirclesToggle.isOn;
                greatCircleToggle.isOn = isGreatCircleToggledOnInPanel;


                // A lineation has no great circle to count, as AddSample did not count it.
                if(isGreatCircleToggledOnInPanel && probeType != Probe.LINEATION) {
                    // ToggleGreatCircle shows the circle and adds one to the circle count. A
                    // best-fit circle gets no listener here, so its toggle does not change the
                    // count later.
                    ToggleGreatCircle(true);
                    if (probeType != Probe.BESTFITCIRCLE) {
                        greatCircleToggle.onValueChanged.AddListener(delegate (bool newValue) {
                            ToggleGreatCircle(greatCircleToggle.isOn);
                        });
                    }
                }
                else {
                    // A best-fit circle always shows its circle and pole, is counted, and its
                    // toggle is locked on, even while the global toggle is off. The branches test
                    // the probeType field, not the p argument.
                    if (probeType == Probe.BESTFITCIRCLE) {
                        toggleController.IncrementCircles();
                        stereoNetPointInstance.GetComponent<StereoNetPointBehaviour>().DisplayCircleAndPole(true);
                        greatCircleToggle.isOn = true;
                        greatCircleToggle.interactable = false;
                    } else {
                        // Any other probe, including a lineation while the global toggle is on,
                        // hides its circle here without touching the count.
                        stereoNetPointInstance.GetComponent<StereoNetPointBehaviour>().ToggleGreatCircle(false);
                        greatCircleToggle.onValueChanged.AddListener(delegate (bool newValue) {
                            ToggleGreatCircle(greatCircleToggle.isOn);
                        });
                    }
                }

            }
        }
        else {
            // A button that is not on the stereonet never gets a great-circle toggle.
            greatCircleToggle.gameObject.SetActive(false);
        }

        // SampleButtonIndexChooser gives the sibling index of the heading row for this plane's
        // type, and that heading counts one more button.
        int phSiblingIndex = SampleButtonIndexChooser.Instance.GetSiblingIndex(planeData);
        transform.parent.GetChild(phSiblingIndex).GetComponent<SampleHeadingToggleController>().AddButton(true);

        // From now on the heading follows this sample's on/off state.
        onOffToggle.onValueChanged.AddListener(delegate {
            // change samplebutton heading status
            transform.parent.GetChild(SampleButtonIndexChooser.Instance.GetSiblingIndex(planeData)).GetComponent<SampleHeadingToggleController>().ToggleButton(onOffToggle.isOn);
        });

        initialised = true;

    }

    public void Delete(bool selectingNewSample) {
        // Cleared first so that the SelectPrev or SelectNext below moves the selection without
        // moving the camera.
        changingCameraView = false;
        // A sample used by a best-fit circle is only warned of below, so its heading is left as
        // it is.
        bool kept = probeType != Probe.BESTFITCIRCLE && CircleOfBestFitBehaviour.activeSamples.Contains(this);
        if (!kept) {
            // CheckHeading runs only for samples that will really be removed.
            SampleButtonIndexChooser.Instance.CheckHeading(planeData);
        }
        Debug.Log("activeSamples list: " + CircleOfBestFitBehaviour.activeSamples.Count);
        if(probeType == Probe.BESTFITCIRCLE) {
            DeleteBFC();
        }
        else {
            if (!kept) {
                if (selectingNewSample) {
                    // When the sibling index equals childCount - 21, the selection moves backward;
                    // otherwise it moves forward.
                    if(transform.GetSiblingIndex() == transform.parent.childCount - (headingsCount - 1)) {
                            //SELECT PREV SAMPLE
                            SelectPrev();
                        }
                        else {
                            //SELECT NEXT SAMPLE
                            SelectNext();
                        }
                }
                // Lineations, multilines and text labels can have no great circle, so the circle
                // count is lowered only when the toggle of a circle-capable probe is on.
                bool canBeCircle = !(probeType == Probe.LINEATION || probeType == Probe.MULTILINE || probeType == Probe.TEXTLABEL);
                bool isCircleToggleOn = canBeCircle ? greatCircleToggle.isOn : false;
                toggleController.RemoveSample(canBeCircle, isCircleToggleOn, onOffToggle.isOn);
                // The marker is taken out of SampleOrder before it is destroyed.
                SampleOrder.instance.samples.Remove(rayCastPoint);
                Destroy(rayCastPoint);
                Destroy(stereoNetPointInstance);
                Destroy(gameObject);
            }
            else {
                bestFitCircleController.DisplayDeleteWarning(this);
            }
        }

        // change samplebutton heading status
        if (!kept) {
            // Unity's Destroy takes effect at the end of the frame, so transform.parent is still
            // valid here after the Destroy calls above.
            int phSiblingIndex = SampleButtonIndexChooser.Instance.GetSiblingIndex(planeData);
            transform.parent.GetChild(phSiblingIndex).GetComponent<SampleHeadingToggleController>().RemoveButton(onOffToggle.isOn);
        }

    }

    public void DeleteBFC() {

        // Clears the best-fit-circle selection and the current circle before removal. The circle
        // count is always lowered because Init always counted a best-fit circle. Delete updates
        // the heading afterwards.
        if(currentSampleIsBFC) {
            bestFitCircleController.deselectCircle();
            currentSampleIsBFC = false;
        }
        CircleOfBestFitBehaviour.currentBFC = null;
        toggleController.RemoveSample(true, true, onOffToggle.isOn);
        SampleOrder.instance.samples.Remove(rayCastPoint);
        Destroy(rayCastPoint);
        Destroy(stereoNetPointInstance);
        Destroy(gameObject);

    }


    private void SelectNext() {
        // Moves the selection forward to the next sibling that has a SampleButton, skipping
        // heading rows. With 30 children and headingsCount 22, it only proceeds when index + 1 <
        // 8. The loop looks only at indices below childCount - 1.
        int index = transform.GetSiblingIndex();
        index ++;
        if (transform.parent.childCount - headingsCount > index) {
            Transform nextChild = transform.parent.GetChild(index);
            while (index < transform.parent.childCount - 1) {
                if (nextChild.GetComponent<SampleButton>() == null) {
                    index++;
                    nextChild = transform.parent.GetChild(index);
                    continue;
                }
                else {
                    // Turning the other Toggle on runs its ValueChanged, and the ToggleGroup
                    // switches this one off.
                    nextChild.GetComponent<Toggle>().isOn = true;
                    nextChild.GetComponent<SampleButton>().justTurnedOn = true;
                    break;
                }
            }
        }
    }

    private void SelectPrev() {
        // Moves the selection back to the previous sibling that has a SampleButton. The loop only
        // checks indices of 1 or more, so if the scan reaches child 0 it ends without selecting
        // anything.
        int index = transform.GetSiblingIndex();
        index --;
        if (index >= 0) {
            Transform prevChild = transform.parent.GetChild(index);
            while (index >= 1) {
                if (prevChild.GetComponent<SampleButton>() == null) {
                    print ("sample button is null");
                    index--;
                    prevChild = transform.parent.GetChild(index);
                    continue;
                }
                else {
                    print ("found new sample");
                    prevChild.GetComponent<Toggle>().isOn = true;
                    prevChild.GetComponent<SampleButton>().justTurnedOn = true;
                    break;
                }
            }
        }
    }

    public void SelectThis() {
        // justTurnedOn is set before isOn so that Update ignores arrow keys for this frame.
        justTurnedOn = true;
        GetComponent<Toggle>().isOn = true;

        #region Hotspot Generation
        //JPEG, JPG, PNG, TEXT and AUDIO
        if (planeData.p == Probe.HOTSPOT) {
            String creationUrl = planeData.GetUrl();
            if (creationUrl != null) {
                if (creationUrl != string.Empty) {
                    // The extension decides, in any case, as when the hotspot was made. Anything
                    // other than .txt or .wav falls through to the image branch, which runs only
                    // when a texture exists.
                    if (creationUrl.EndsWith(".txt", StringComparison.OrdinalIgnoreCase)) {
                        String text = planeData.GetHotspotText();
                        HotspotPanel = planeData.GetHotspotTextPanel();
                        HotspotPanel.GetComponent<HotspotPanelScript>().sampleButton = this;
                        HotspotPanel.GetComponent<HotspotPanelScript>().panelText.text = text;
                        // When the panel was hidden, the text content is moved down by five times
                        // its own height before ShowPanel.
                        if (!HotspotPanel.GetComponent<HotspotPanelScript>().isShown) {
                            Transform content = HotspotPanel.GetComponent<HotspotPanelScript>().panelText.transform.parent;
                            content.GetComponent<RectTransform>().position = content.GetComponent<RectTransform>().position - new Vector3(0, content.GetComponent<RectTransform>().sizeDelta.y * 5, 0);
                            HotspotPanel.GetComponent<HotspotPanelScript>().ShowPanel();
                        }
                        else if (prevSample != this)
                        {
                            // If the panel is already open for a different sample, WaitOneFrame
                            // hides it, resets the content position and shows it again on the next
                            // frame.
                            StartCoroutine(WaitOneFrame());
                        }
                    }
                    else if (creationUrl.EndsWith(".wav", StringComparison.OrdinalIgnoreCase))
                    {
                        AudioClip clip = planeData.GetHotspotAudio();
                        HotspotPanel = planeData.GetHotspotAudioPanel();
                        HotspotPanel.GetComponent<HotspotPanelScript>().sampleButton = this;
                        //Name the file that's played
                        int lastIndexOfForwardSlash = creationUrl.LastIndexOf(SLASH);
                        if (lastIndexOfForwardSlash > -1)
                        {
                            HotspotPanel.GetComponent<HotspotPanelScript>().audioText.text = creationUrl.Substring((lastIndexOfForwardSlash + 1), (creationUrl.LastIndexOf('.') - (lastIndexOfForwardSlash + 1)));
                        }
                        else
                        {
                            HotspotPanel.GetComponent<HotspotPanelScript>().audioText.text = string.Empty;
                        }
                        // A different clip replaces the current one, and playback stops first if
                        // something is playing. The same clip is left alone and keeps playing.
                        if (HotspotPanel.GetComponent<AudioSource>().isPlaying && HotspotPanel.GetComponent<AudioSource>().clip != clip)
                        {
                            HotspotPanel.GetComponent<AudioSource>().Stop();
                            HotspotPanel.GetComponent<AudioSource>().clip = clip;
                        }
                        else if (HotspotPanel.GetComponent<AudioSource>().clip != clip)
                        {
                            HotspotPanel.GetComponent<AudioSource>().clip = clip;
                        }
                        if (!HotspotPanel.GetComponent<HotspotPanelScript>().isShown)
                        {
                            HotspotPanel.GetComponent<HotspotPanelScript>().ShowPanel();
                        }
                    }
                    else if (planeData.GetHotspotTexture() != null) {
                        Texture2D texture = planeData.GetHotspotTexture();
                        Sprite sprite = planeData.GetHotspotSprite();
                        HotspotPanel = planeData.GetHotspotPanel();
                        HotspotPanel.GetComponent<HotspotPanelScript>().sampleButton = this;
                        HotspotPanel.GetComponent<HotspotPanelScript>().panelImage.sprite = sprite;
                        // The image is sized to the texture's pixel width and height.
                        HotspotPanel.GetComponent<HotspotPanelScript>().panelImage.rectTransform.sizeDelta = new Vector2(texture.width, texture.height);
                        if (!HotspotPanel.GetComponent<HotspotPanelScript>().isShown) {
                            HotspotPanel.GetComponent<HotspotPanelScript>().ShowPanel();
                        }
                    }
                }
            }
        }
        #endregion

        RayCaster rayCaster = planeData.GetRayCaster();

        if (planeData.p == Probe.TEXTLABEL)
        {
            // Text labels become the RayCaster's selected button, and only they enable the
            // edit-text action.
            rayCaster.sbSelected = this;
            rayCaster.editTextButton.interactable = true;
        }
        else
        {
            rayCaster.editTextButton.interactable = false;
        }
        if (planeData.p == Probe.BESTFITPLANE)
        {
            rayCaster.rotateSelectedButton.interactable = true;
        }
        else
        {
            rayCaster.rotateSelectedButton.interactable = false;
        }
        // For these probes, "change selected" is enabled only when the probe dropdown index
        // matches the sample's probe: 0 POINT, 1 MULTIPLE, 2 NEIGHBOUR, 3 LINEATION, 4
        // BESTFITPLANE, 5 MULTILINE. Any other dropdown value leaves the button as it was.
        if (planeData.p == Probe.BESTFITPLANE || planeData.p == Probe.LINEATION || planeData.p == Probe.POINT || planeData.p == Probe.MULTIPLE || planeData.p == Probe.NEIGHBOUR || planeData.p == Probe.MULTILINE)
        {
            rayCaster.sbSelected = this;
            switch (rayCaster.probeDropdown.value)
            {
                case 0:
                    if (planeData.p == Probe.POINT)
                    {
                        rayCaster.changeSelectedButton.interactable = true;
                    }
                    else
                    {
                        rayCaster.changeSelectedButton.interactable = false;
                    }
                    break;
                case 1:
                    if (planeData.p == Probe.MULTIPLE)
                    {
                        rayCaster.changeSelectedButton.interactable = true;
                    }
                    else
                    {
                        rayCaster.changeSelectedButton.interactable = false;
                    }
                    break;
                case 2:
                    if (planeData.p == Probe.NEIGHBOUR)
                    {
                        rayCaster.changeSelectedButton.interactable = true;
                    }
                    else
                    {
                        rayCaster.changeSelectedButton.interactable = false;
                    }
                    break;
                case 3:
                    if (planeData.p == Probe.LINEATION)
                    {
                        rayCaster.changeSelectedButton.interactable = true;
                    }
                    else
                    {
                        rayCaster.changeSelectedButton.interactable = false;
                    }
                    break;
                case 4:
                    if (planeData.p == Probe.BESTFITPLANE)
                    {
                        rayCaster.changeSelectedButton.interactable = true;
                    }
                    else
                    {
                        rayCaster.changeSelectedButton.interactable = false;
                    }
                    break;
                case 5:
                    if(planeData.p == Probe.MULTILINE) {
                        rayCaster.changeSelectedButton.interactable = true;
                    } else {
                        rayCaster.changeSelectedButton.interactable = false;
                    }
                    break;
            }
        }
        else
        {
            rayCaster.changeSelectedButton.interactable = false;
        }
        prevSample = this;
    }

    IEnumerator WaitOneFrame()
    {
        // yield return 0 waits one frame. The content is then placed at half its parent's width in
        // x and minus half its own height in y before the panel is shown again.
        yield return 0;
        HotspotPanel.GetComponent<HotspotPanelScript>().HidePanel();
        Transform content = HotspotPanel.GetComponent<HotspotPanelScript>().panelText.transform.parent;
        content.GetComponent<RectTransform>().localPosition = new Vector3(content.transform.parent.GetComponent<RectTransform>().rect.width / 2, -(content.GetComponent<RectTransform>().sizeDelta.y / 2), 0);
        HotspotPanel.GetComponent<HotspotPanelScript>().ShowPanel();
        yield return 0;
    }

    public void EditTextLabel()
    {
        if (planeData.p == Probe.TEXTLABEL)
        {
            RayCaster rayCaster = planeData.GetRayCaster();
            // Opens a new creation panel under the UI overlay, prefilled with this label's text,
            // colour and font size. existingLabel marks it as an edit rather than a new sample,
            // and colour -1 leaves colourReal as the colour that is used.
            samplePanelInstance = (GameObject) Instantiate(rayCaster.createSamplePanelPrefab);
            samplePanelInstance.transform.SetParent(rayCaster.UIOverlay.transform, false);
            CreateSamplePanelBehaviour bh = samplePanelInstance.GetComponent<CreateSamplePanelBehaviour>();
            bh.fileChooser = rayCaster.fileChooser;
            bh.initialView = rayCaster.initialView;
            bh.rayCast = rayCastPoint;
            bh.p = Probe.TEXTLABEL;
            bh.initialText = textLabel;
            bh.colourReal = planeData.colour;
            bh.colour = -1;
            bh.size = planeData.annotationLabel.fontSize;
            bh.existingLabel = true;
            bh.LabelColourDropdown = rayCaster.TextLabelColourDropdown;
            bh.LabelSizeDropdown = rayCaster.TextlabelSizeDropdown;
        }
        else
        {
            Debug.Log("Error: EditTextLabel called for a non-text label object");
        }
    }

    // should not be using isChanging unless the assumption is we will only
    // be changing 1 feature type at a time
	public void ChangeFeatureType()
	{
		// Reads the RayCaster dropdowns and applies the chosen feature type. Probe dropdown values
		// 0, 1, 2 and 4 select plane-style probes, 3 selects lineation, and 5 updates a multiline
		// instead.
		RayCaster rayCaster = planeData.GetRayCaster();
		if (rayCaster.probeDropdown.value == 0 || rayCaster.probeDropdown.value == 1 || rayCaster.probeDropdown.value == 2 || rayCaster.probeDropdown.value == 4)
		{
			// RayCaster.isChanging stays true only while this one change is applied.
			RayCaster.isChanging = true;
			Probe p = Probe.POINT;
			switch (rayCaster.probeDropdown.value) 
			{
			case 0:
				p = Probe.POINT;
				break;
			case 1:
				p = Probe.MULTIPLE;
				break;
			case 2:
				p = Probe.NEIGHBOUR;
				break;
			case 4:
				p = Probe.BESTFITPLANE;
				break;
			}
			// A PointPlaneDropdown value outside 0..7 leaves the type at S0.
			FeatureType f = FeatureType.S0;
			switch (rayCaster.PointPlaneDropdown.value)
			{
			case 0:
				f = FeatureType.S0;
				break;
			case 1:
				f = FeatureType.S1;
				break;
			case 2:
				f = FeatureType.SQUESTION;
				break;
			case 3:
				f = FeatureType.FAULT;
				break;
			case 4:
				f = FeatureType.JOINT;
				break;
			case 5:
				f = FeatureType.VEIN;
				break;
			case 6:
				f = FeatureType.FOLDAXIALPLANE;
				break;
			case 7:
				f = FeatureType.OTHER;
				break;
			}

			// Nothing happens unless the feature type differs, so moving from POINT to MULTIPLE
			// with S1 in both cases changes nothing.
			if (f != planeData.GetFeatureType())
				changeFeatureType(f, p);
			RayCaster.isChanging = false;
		}

		if (rayCaster.probeDropdown.value == 3)
		{
            RayCaster.isChanging = true;
            Probe p = Probe.LINEATION;
            // A LineationDropdown value outside 0..9 leaves the type at S0.
            FeatureType f = FeatureType.S0;
            switch (rayCaster.LineationDropdown.value)
            {
                case 0:
                    f = FeatureType.INTERSECTION;
                    break;
                case 1:
                    f = FeatureType.FOLDAXIS;
                    break;
                case 2:
                    f = FeatureType.STRETCHING;
                    break;
                case 3:
                    f = FeatureType.L1;
                    break;
                case 4:
                    f = FeatureType.L2;
                    break;
                case 5:
                    f = FeatureType.L3;
                    break;
                case 6:
                    f = FeatureType.MINERAL;
                    break;
                case 7:
                    f = FeatureType.SLICKENLINE;
                    break;
                case 8:
                    f = FeatureType.SLICKENFIBRE;
                    break;
                case 9:
                    f = FeatureType.OTHER;
                    break;
            }

            if (f != planeData.GetFeatureType())
                changeFeatureType(f, p);
            RayCaster.isChanging = false;
        }

        if(rayCaster.probeDropdown.value == 5) {
            UpdateMultiLine();
        }
	}

    private void UpdateMultiLine() {
        RayCaster rC = planeData.GetRayCaster();

        // Each option encodes a thickness and a colour: opt 4 gives size 4 % 3 + 1 = 2 and colour
        // 4 / 3 = 1.
        int opt = rC.MultilineDropdown.value;

        // 3 sizes 
        int size = (opt % 3) + 1;

        // 2 colours
        int col = opt / 3;


        rC.multiLineController.ChangeMultiLineThickness(size, planeData.gameObject);
        rC.multiLineController.ChangeMultiLineColour(col, planeData.gameObject);

        // The plane's colours are set to the same MultiLineController entry that the line now
        // uses.
        planeData.SetColours(MultiLineController.cols[col]);
    }

    private void changeFeatureType(FeatureType ft, Probe p)
	{

        // Both indexes hold the heading row for the type before SetTypes. Comparing them with the
        // index after SetTypes, shifted by one for this button's own move, decides where the
        // button goes. For example, old 5 and new 10 give 9, which is not <= 5, so the button goes
        // at the heading index; old 10 and new 5 give 6 <= 10, so it goes at heading index + 1.
        int phSiblingIndex = SampleButtonIndexChooser.Instance.GetSiblingIndex(planeData);
        int shSiblingIndex = SampleButtonIndexChooser.Instance.GetSiblingIndex(planeData); // add or remove remove happens before siblingIndex is changed here hence have to check account for this
		CreateSamplePanelBehaviour.SetTypes(ft, gameObject, p);
        int shSiblingIndex2 = SampleButtonIndexChooser.Instance.GetSiblingIndex(planeData);
        if (shSiblingIndex2 > phSiblingIndex)
        {
            shSiblingIndex2--;
        }
        else
        {
            shSiblingIndex2++;
        }
        if (shSiblingIndex2 <= phSiblingIndex)
        {
            transform.SetSiblingIndex(SampleButtonIndexChooser.Instance.GetSiblingIndex(planeData, activateHeading: true) + 1);
        }
        else
        {
            transform.SetSiblingIndex(SampleButtonIndexChooser.Instance.GetSiblingIndex(planeData, activateHeading: true));
        }
        // change samplebutton heading status
        int newPhSiblingIndex = SampleButtonIndexChooser.Instance.GetSiblingIndex(planeData);
        if (shSiblingIndex > newPhSiblingIndex) {
            shSiblingIndex++;
        }

        // The old heading's controller is started before a button is removed from it.
        if (!transform.parent.GetChild(shSiblingIndex).GetComponent<SampleHeadingToggleController>().isInitialised) {
            transform.parent.GetChild(shSiblingIndex).GetComponent<SampleHeadingToggleController>().StartItUp();
        }

        // The button's count moves from the old heading to the new one and keeps its on/off state.
        transform.parent.GetChild(shSiblingIndex).GetComponent<SampleHeadingToggleController>().RemoveButton(onOffToggle.isOn);
        transform.parent.GetChild(newPhSiblingIndex).GetComponent<SampleHeadingToggleController>().AddButton(onOffToggle.isOn);
    }

    void Update () {
        // Arrow keys move the selection only from the selected button, only when it was not just
        // selected, and only while overGUI is true.
        if (t.isOn && !justTurnedOn && overGUI) {
            if (Input.GetKeyDown(KeyCode.DownArrow)) {
                SelectNext ();
            }
            else if (Input.GetKeyDown(KeyCode.UpArrow)) {
                SelectPrev ();
            }
        }
        justTurnedOn = false;
    }

    public void SetNameAndType(FeatureType f, Probe p) {
        _type = f;
        _p = p;
        // Five leading spaces indent the probe name. These probes have no feature type to show, so
        // their name text is cleared.
        typeText.text = "     " + ProbeUtil.ToString(_p);
        if (p == Probe.MULTILINE || p == Probe.TEXTLABEL || p == Probe.BESTFITCIRCLE || p == Probe.RULER || p == Probe.HOTSPOT)
        {
            nameText.text = string.Empty;
        }
        else
        {
            nameText.text = FeatureTypeUtil.ToString(_type);
        }
    }


    public FeatureType GetFeatureType() {
        return _type;
    }

    public void SetNameAndType(string s) {
        // This overload indents with four spaces and always clears the name.
        typeText.text = "    " + s;
        nameText.text = string.Empty;
    }

	public void SetLabel (string l)
	{
		textLabel = l;
	}
	
    public void SetValues(float id, float dip, float dipdirection) { //there is probably a better way of doing this dont know if the button can be edited on instantiation
        // The projection radius is half the stereonet container's width.
        radius = stereoNetContainer.GetComponent<RectTransform>().sizeDelta.x / 2;
        _dip = dip;
        _dipDirection = dipdirection;
        dipText.text = dip.ToString("N0");

        dipDirectionText.text = dipdirection.ToString("N0");

        // A lineation is plotted by its plunge and trend as given. A plane is plotted by its pole:
        // plunge 90 - dip and trend dip direction + 180.
        float phi = ((probeType == Probe.LINEATION) ?  _dip : 90 - _dip);
        float theta = ((probeType == Probe.LINEATION) ? _dipDirection : _dipDirection + 180);

        // Equal-area radius r * sqrt(1 - sin(phi)). A dip of 0 gives phi 90, which is the centre;
        // a vertical plane lands on the rim. Example: radius 100, dip 30, dip direction 90 gives
        // phi 60 and theta 270, so rsin = 36.6 and the point is (-36.6, 0).
        float rsin = radius*Mathf.Sqrt(1 - Mathf.Sin(phi * Mathf.Deg2Rad));
        float x = rsin * Mathf.Sin(theta * Mathf.Deg2Rad);
        float y = rsin * Mathf.Cos(theta * Mathf.Deg2Rad);

        // Greatcircle rad
        float alpha = dip*Mathf.Deg2Rad;
        // Builds 19 points on the plane's great circle. beta runs from 0 to 180 degrees in steps
        // of 10 and is stored at index i/10. gamma is the plunge of the line in the plane at angle
        // beta, and phiTemp is that line's azimuth.
        greatCircleStereoNetSamplePos = new Vector2[19];
        for (int i = 0; i <= 180; i += 10) {
            float beta = i*Mathf.Deg2Rad;
            float gamma = Mathf.Asin (Mathf.Sin(alpha)*Mathf.Sin(beta));
            float phiTemp;
            if (i == 180) {
                // Greatcircle workaround Asin(x) returns values between [-pi/2, pi/2]
                // So when beta = pi then gamma is close to pi/2 when it should be close to -pi/2
                // adding pi seems to make the line wrap round correctly
                phiTemp = dipdirection * Mathf.Deg2Rad - Mathf.Atan (1 / Mathf.Tan (beta) / Mathf.Cos (alpha)) + Mathf.PI;
            } else {
                phiTemp = dipdirection * Mathf.Deg2Rad - Mathf.Atan (1 / Mathf.Tan (beta) / Mathf.Cos (alpha));
            }
            // This uses the same equal-area radius as above, written as sqrt(2) * sin(pi/4 -
            // gamma/2).
            float rsin2 = radius * Mathf.Sqrt (2) * Mathf.Sin (0.25f * Mathf.PI - gamma / 2);
            float x2 = rsin2 * Mathf.Sin (phiTemp);
            float y2 = rsin2 * Mathf.Cos (phiTemp);

            Vector2 pos;
            if(i == 0 || i == 180) {
                // Only the two end points, beta 0 and beta 180, are rescaled to a length of 60.
                // The inner points keep their projected length.
                pos = new Vector2(x2, y2);
                float scaleFactor = 60 / pos.magnitude; //60 is a magic number, I don't know why 75 or more doesnt work.
                pos.Scale(new Vector2(scaleFactor, scaleFactor));
            }
            else
            {
                pos = new Vector2(x2, y2);
            }

            greatCircleStereoNetSamplePos[i/10] = pos;
        }

        // Init copies this into the stereonet point's anchoredPosition. A later call changes only
        // this field, not a point that has already been placed.
        stereoNetPointPos = new Vector2(x,y);
    }


    public void SetBlankDipDipDir(float id) {
        // Clears both texts; the stored _dip and _dipDirection are left unchanged.
        dipText.text = string.Empty;

        dipDirectionText.text = string.Empty;
    }

    public void SetColour(Color col) {
        // The stored default is darkened to 80% with alpha forced to 1, so (1, 0.5, 0, 0.5)
        // becomes (0.8, 0.4, 0, 1). RevertToDefaultColour restores this value.
        defaultColour = col;
        defaultColour = 0.8f * defaultColour;
        defaultColour.a = 1;
        dipText.color = defaultColour;
        dipDirectionText.color = defaultColour;
        typeText.color = defaultColour;
        nameText.color = defaultColour;
        stereoNetPointInstance.GetComponent<StereoNetPointBehaviour>().SetColour(defaultColour);
    }

    public void SetTemporaryColour(Color col) {
        // Uses the same darkening as SetColour but does not store the result, so
        // RevertToDefaultColour undoes it.
        Color newCol = 0.8f*col;
        newCol.a = 1;
        dipText.color = newCol;
        dipDirectionText.color = newCol;
        typeText.color = newCol;
        nameText.color = newCol;
        stereoNetPointInstance.GetComponent<StereoNetPointBehaviour>().SetColour(newCol);
    }

    public void RevertToDefaultColour() {
        dipText.color = defaultColour;
        dipDirectionText.color = defaultColour;
        typeText.color = defaultColour;
        nameText.color = defaultColour;
        stereoNetPointInstance.GetComponent<StereoNetPointBehaviour>().SetColour(defaultColour);
    }


    public float GetDip() {
        return _dip;
    }

    public float GetDipDirection() {
        return _dipDirection;
    }

    public string GetType() {
        // Declaring this hides object.GetType for callers that hold a SampleButton reference. It
        // returns the enum name of the feature type.
        return _type.ToString();
    }

    public void ValueChanged(bool value) {
        // The deletion warning is hidden on every change of the toggle, whether on or off.
        bestFitCircleController.HideDeletionWarningDialog();
        if (value) {
            if(!big) {
                Probe samplesProbeType = rayCastPoint.GetComponent<PlaneData>().p;

                // Only when changingCameraView is set does selection move the camera to the
                // marker, highlight it and run SelectThis; best-fit circles never do.
                if (changingCameraView && samplesProbeType != Probe.BESTFITCIRCLE)
                {
                    CameraControls cc = Camera.main.transform.parent.GetComponent<CameraControls>();
                    cc.SetLerpTarget(rayCastPoint.transform.position);
                    rayCastPoint.GetComponent<PlaneData>().Highlight();
                    SelectThis();
                }
                if (samplesProbeType == Probe.BESTFITCIRCLE) {
                    bestFitCircleController.selectCircle();
                    currentSampleIsBFC = true;
                } else {
                    // The circle stays selected while the current probe tool is the best-fit
                    // circle.
                    if (ProbeType.probe != Probe.BESTFITCIRCLE) {
                        bestFitCircleController.deselectCircle();
                    }
                    currentSampleIsBFC = false;
                }
                // The point is enlarged by 1.65 and moved to the last sibling so that Unity UI
                // draws it above the other points.
                ChangeStereoNetSize(1.65f, true);
                stereoNetPointInstance.transform.SetAsLastSibling();
                // The button that is turned on becomes the delete button's target, and
                // changingCameraView is restored after any deletion-driven selection.
                DeleteButtonController.activeSample = this;
                big = true;
                changingCameraView = true;
            }
        }
        else {
            // Divides by the same 1.65 to undo the enlargement.
            ChangeStereoNetSize(1.65f, false);

            big = false;
            rayCastPoint.GetComponent<PlaneData>().UnHighlight();
            if(currentSampleIsBFC) {
                bestFitCircleController.deselectCircle();
                currentSampleIsBFC = false;
            }
        }
    }

    public void ChangeStereoNetSize(float scale, bool multiplying) {
        // Scales all three axes, multiplying or dividing; going 1 to 1.65 and back again returns
        // 1.
        Vector3 stereonetPointScale = stereoNetPointInstance.GetComponent<StereoNetPointBehaviour>().point.GetComponent<RectTransform>().localScale;

        if(multiplying) {
            stereonetPointScale.x *= scale;
            stereonetPointScale.y *= scale;
            stereonetPointScale.z *= scale;
        }
        else {
            stereonetPointScale.x /= scale;
            stereonetPointScale.y /= scale;
            stereonetPointScale.z /= scale;
        }

        stereoNetPointInstance.GetComponent<StereoNetPointBehaviour>().point.GetComponent<RectTransform>().localScale = stereonetPointScale;
    }

    public void SetSampleActive(bool on) {

        if(on) {
            // Showing or hiding moves the display count in ToggleController. Hiding also resets
            // any temporary colour, and the best-fit-circle controller is told of the change
            // either way.
            rayCastPoint.SetActive(true);
            stereoNetPointInstance.SetActive(true);
            toggleController.IncrementDisplaying();
            if(ProbeType.canUpdateCircle) {

            }
        }
        else {
            toggleController.DecrementDisplaying();
            rayCastPoint.SetActive(false);
            stereoNetPointInstance.SetActive(false);
            RevertToDefaultColour();
        }
        bestFitCircleController.ToggleSample(this, on, false);
    }

    public void ToggleGreatCircle(bool greatCircle) {
        Debug.Log("Greatcircle toggle 1");
        // Every call moves the circle count by one, so calls with true and false must be paired to
        // keep the count right.
        stereoNetPointInstance.GetComponent<StereoNetPointBehaviour>().ToggleGreatCircle(greatCircle);
        if(greatCircle) {
            Debug.Log("Incrementing 2");
            toggleController.IncrementCircles();
        } else {
            toggleController.DecrementCircles();
        }
    }

    // BEST FIT PLANE STUFF
    public void RecalculateStereonetPoint() {
        // Gathers the existing great-circle segments into a list, destroys them, and rebuilds them
        // from greatCircleStereoNetSamplePos. SetValues must already have filled that array,
        // because there is no null check here.
        Debug.Log("Greatcircle recalc");
        List<GameObject> children = new List<GameObject>();
        foreach (Transform child in stereoNetPointInstance.GetComponent<StereoNetPointBehaviour>().greatCircle.transform) {
            children.Add(child.gameObject);
        }
        children.ForEach (child => Destroy(child));


        for (int i = 0; i < greatCircleStereoNetSamplePos.Length - 1; ++i) {
            if (stereoNetPointInstance != null && stereoNetPointInstance.GetComponent<StereoNetPointBehaviour>().greatCircle != null) {

                // create a line segment
                StereoNetPointBehaviour netPoint = stereoNetPointInstance.GetComponent<StereoNetPointBehaviour>();
                GameObject go = (GameObject)Instantiate(netPoint.lineSegmentPrefab.gameObject);
                RectTransform goTrans = go.GetComponent<RectTransform>();
                go.transform.SetParent(netPoint.greatCircle.transform, false);
                goTrans.anchoredPosition = greatCircleStereoNetSamplePos[i];


                // set it in the correct position and rotation
                Vector2 v = greatCircleStereoNetSamplePos[i+1] - greatCircleStereoNetSamplePos[i];
                float magnitude = v.magnitude;
                v.Normalize();
                float angle = Vector2.Angle(new Vector2(1,0), v);
                angle *= Mathf.Sign(v.y);

                goTrans.Rotate(0, 0, angle);

                // set the scale to match the difference between the 2 points
                Vector3 oldScale = Vector3.one;
                oldScale.x *= magnitude + 0.001f; // add a little bit to fill in gaps from float errors
                goTrans.localScale = oldScale;

            }
        }


        bool isGreatCircleToggledOnInPanel = toggleController.greatCirclesToggle.isOn;
        greatCircleToggle.isOn = isGreatCircleToggledOnInPanel;


        // Init counted this circle and added the toggle's listener; the rebuilt circle is shown
        // again without a second count, and the listener is replaced, not added twice.
        if(isGreatCircleToggledOnInPanel) {
            stereoNetPointInstance.GetComponent<StereoNetPointBehaviour>().ToggleGreatCircle(true);
            if (probeType != Probe.BESTFITCIRCLE) {
                greatCircleToggle.onValueChanged.RemoveAllListeners();
                greatCircleToggle.onValueChanged.AddListener(delegate (bool newValue) {
                    ToggleGreatCircle(greatCircleToggle.isOn);
                });
            }
        }
        else {
            if (probeType == Probe.BESTFITCIRCLE) {
                Debug.Log("Incrementing 3");
                toggleController.IncrementCircles();
                stereoNetPointInstance.GetComponent<StereoNetPointBehaviour>().DisplayCircleAndPole(true);
                greatCircleToggle.isOn = true;
                greatCircleToggle.interactable = false;
            } else {
                stereoNetPointInstance.GetComponent<StereoNetPointBehaviour>().ToggleGreatCircle(false);
                greatCircleToggle.onValueChanged.RemoveAllListeners();
                greatCircleToggle.onValueChanged.AddListener(delegate (bool newValue) {
                    ToggleGreatCircle(greatCircleToggle.isOn);
                });
            }
        }


        // After the rebuild, the stored default colour is applied to the stereonet point again.
        stereoNetPointInstance.GetComponent<StereoNetPointBehaviour>().SetColour(defaultColour);

    }
}
