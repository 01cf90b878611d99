using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine.UI;

/*
* One of the main classes in UMine, along with SampleButton, CSVReader & SampleData.
* Primarily controls the plane (that which is shown in the display) and attached data.
* Other functionality that this class contains:
* 1) Highlighting via hover on the 'plane'
* 2) Responsibility for spawning it's corresponding SampleButton at init
* 3) Calculating and then displaying dip & dip-direction for each plane
* 4) Text functionality for customizable text markers (size, colour, boldness and content are all settable variables)
*/
public class PlaneData : MonoBehaviour {
    

    private float dip;
    private float dipDirection;
    private FeatureType featureType;

	public Probe p; //Which probe has been used to create this plane
    public RayCaster rayCaster; //Reference to the object in charge of casting rays into the scene

	public GameObject ListOfSamples;
	public GameObject SampleElementPrefab;
    public GameObject stereoNetContainer;
    public GameObject rulerVectorGraphic;
    public GameObject rulerMeasurementGraphic;
    public Text annotationLabel;
	public SampleButton sb;

    public GameObject HotspotPanel;
    public GameObject HotspotTextPanel;
    public GameObject HotspotAudioPanel;

    private bool highlighted;

    public Color colour;
    private string url;

    public Texture2D hotspotTex;
    public Sprite hotspotSprite;
    public string hotspotText;
    public AudioClip hotspotAudio;

    private bool initialised;

    /// <summary>
    /// Provide a reference to the singleton of the best fit circle behaviour.
    /// </summary>
    private CircleOfBestFitBehaviour bestFitCircleController
    {
        get
        {
            // Read on every access rather than cached, so it follows whichever instance is
            // current.
            return CircleOfBestFitBehaviour.instance;
        }
    }

    /// <summary>
    /// When plane is created, start calculation and init.
    /// </summary>
	void Start(){
        // Init may already have been called by other code, and the flag keeps a second
        // SampleButton from being made. SetColours must come after Init because Init assigns sb.
        if (!initialised)
        {
            Init();
            SetColours(colour);
        }
	}

    /// <summary>
    /// Called when the user wants to set text. Sets the content of the annotation label and the SampleButton.
    /// </summary>
    /// <param name="t">The annotation (text in scene) content.</param>
    public void SetText(string t)
    {
        // Text labels show the text both in the scene and on the button. Hotspots change only the
        // button, in a fixed colour.
        if(p == Probe.TEXTLABEL)
        {
            annotationLabel.text = t;
            sb.textLabel = t;
            sb.SetLabel(t);
            sb.SetNameAndType(t);
        }
        else if(p == Probe.HOTSPOT) //else it is the same as a text label but the name of the plane is the text label.
        {
            sb.SetColour(new Color(1, 0, 0.95f));
            sb.SetLabel(t);
            sb.SetNameAndType(t);
        }
        
    }

    /// <summary>
    /// Called when the user wants to set the colour of the annotation.
    /// </summary>
    /// <param name="c">The new colour.</param>
    public void SetTextColour(Color c)
    {
        annotationLabel.color = c;
    }

    /// <summary>
    /// Called when the user wants to set the font size of the annotation.
    /// </summary>
    /// <param name="s">The new font size.</param>
    public void SetTextSize(int s)
    {
        annotationLabel.fontSize = s;
    }

    /// <summary>
    /// Called when the user wants to set that font of the annotation to bold.
    /// </summary>
    /// <param name="isBold">Set bold or not.</param>
    public void SetBold(bool isBold)
    {
        if(isBold)
        {
            annotationLabel.fontStyle = FontStyle.Bold;
        }
        else
        {
            annotationLabel.fontStyle = FontStyle.Normal;
        }
    }

    /// <summary>
    /// Called when the user wants to set the colour of the plane and the SampleButton associated with it.
    ///
    /// The plane is shown in a fully saturated version of the colour (for visibility); a grey stays grey.
    /// </summary>
    /// <param name="col">The new colour.</param>
    public void SetColours(Color col)
    {
        colour = col;
        sb.SetColour(col);
        // The button keeps the colour as given. The meshes get it with saturation raised to 1.
        Color c = MeshColour(col);
        MeshRenderer[] mrs = GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer mr in mrs)
        {
            // Reading material gives each renderer its own material instance, so other objects
            // sharing the asset keep their colour.
            mr.material.color = c;
        }
    }

    /// <summary>
    /// The colour the meshes show: saturation raised to 1, except for a grey.
    /// </summary>
    private static Color MeshColour(Color col)
    {
        HSBColor hsb = HSBColor.FromColor(col);
        if (hsb.s > 0) hsb.s = 1;
        return hsb.ToColor();
    }

    /// <summary>
    /// Sets the url associated with this planeData object.
    /// </summary>
    /// <param name="urltext">The url to be associated with this planeData object.</param>
    public void SetUrl(string urltext)
    {
        url = urltext;
    }

    /// <summary>
    /// Sets the texture associated with this planeData object.
    /// </summary>
    /// <param name="tex">The texture to be associated with this planeData object.</param>
    public void SetHotspotTexture(Texture2D tex)
    {
        hotspotTex = tex;
        // The sprite spans the whole texture with its pivot at the centre.
        hotspotSprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        
    }

    /// <summary>
    /// Sets the text associated with this planeData object.
    /// </summary>
    /// <param name="text">The text to be associated with this planeData object.</param>
    public void SetHotspotText(string text)
    {
        hotspotText = text;
    }

    /// <summary>
    /// Sets the audio clip associated with this planeData object.
    /// </summary>
    /// <param name="audioUrl">The audio url to be associated with this planeData object.</param>
    public void SetHotspotAudio(string audioUrl)
    {
        // The coroutine is started by name, so renaming GrabAudio breaks this without a compile
        // error.
        StartCoroutine("GrabAudio", audioUrl);
    }

    private IEnumerator GrabAudio(string filePath)
    {
        using WWW www = new WWW("file://" + filePath);
        AudioClip audio = www.GetAudioClip(false, false);
        // Polled once per frame until the clip can play; a file that can't be read ends the wait.
        while (!audio.isReadyToPlay)
        {
            if (www.error != null)
            {
                yield break;
            }
            yield return null;
        }
        // The clip name is only the file name, without its directory.
        audio.name = Path.GetFileName(filePath);
        hotspotAudio = audio;
        yield return audio;
        
    }

    /// <summary>
    /// Sets the hotspot panel associated with this planeData object.
    /// </summary>
    /// <param name="panel">The panel data GameObject to be associated with this planeData object.</param>
    public void SetHotspotPanel(GameObject panel)
    {
        HotspotPanel = panel;
    }

    /// <summary>
    /// Sets the hotspot text panel associated with this planeData object.
    /// </summary>
    /// <param name="panel">The text panel GameObject to be associated with this planeData object.</param>
    public void SetHotspotTextPanel(GameObject panel)
    {
        HotspotTextPanel = panel;
    }

    /// <summary>
    /// Sets the hotspot audio panel associated with this planeData object.
    /// </summary>
    /// <param name="panel">The audioPanel GameObject to be associated with this planeData object.</param>
    public void SetHotspotAudioPanel(GameObject panel)
    {
        HotspotAudioPanel = panel;
    }

    /// <summary>
    /// Sets the ray caster reference.
    /// </summary>
    /// <param name="rc">The ray caster object.</param>
    public void SetRayCaster(RayCaster rc)
    {
        rayCaster = rc;
    }

    /// <summary>
    /// Control the behaviour of a newly made plane. This includes calculating required data, creating a SampleButton prefab and adding details to it.
    /// </summary>
    public void Init() {
        
        // Makes Init callable more than once, from Start or from other code.
        if(initialised)
        {
            return;
        }
		
		// The normal is the negative forward axis. For a lineation the same vector is read as the
		// line direction, so dip and dipDirection then hold plunge and trend.
		Vector3 normal = -this.transform.forward;
		Vector2 calc = p == Probe.LINEATION ? CalculatePlungeTrend (normal) : CalculateDipDipDirection (normal);
		dip = calc.x;
		dipDirection = calc.y;
        // Multi-lines, text labels and hotspots have no orientation to report, so the status text
        // is left unchanged for them.
        if(p != Probe.MULTILINE && p != Probe.TEXTLABEL && p != Probe.HOTSPOT)
        {
            RayCaster.SetStatusDipText(calc);
        }

		
		GameObject sampleElementClone = Instantiate (SampleElementPrefab);
		// Passing false keeps the prefab's local layout values instead of preserving its world
		// position.
		sampleElementClone.transform.SetParent (ListOfSamples.transform,false);

        sampleElementClone.GetComponent<RectTransform>().localScale = Vector3.one; //not sure why, but corrected the scaling issue

        sb = sampleElementClone.GetComponent<SampleButton>();
        sb.stereoNetContainer = stereoNetContainer;
        sb.probeType = this.p;
		sb.planeData = this;

        if (SampleButtonIndexChooser.Instance == null)
            print("samplebuttonindexchooser is null");

		// The chooser decides where in the sample list this button goes.
		sampleElementClone.transform.SetSiblingIndex (SampleButtonIndexChooser.Instance.GetSiblingSlotIndex (this, true));

        // Marker types without an orientation get blank dip fields on their button.
        if (p == Probe.MULTILINE || p == Probe.TEXTLABEL || p == Probe.RULER || p == Probe.HOTSPOT)
            sb.SetBlankDipDipDir(0.0f);
        else
		    sb.SetValues (0.0f, dip, dipDirection);
		sb.rayCastPoint = this.gameObject;
		if (!sb.isInitialised ()) {
            if (p == Probe.MULTILINE || p == Probe.TEXTLABEL || p == Probe.RULER || p == Probe.HOTSPOT)
                sb.Init(false, p);
            else
                sb.Init (true, p);
		}

        // Set last, once the SampleButton is fully set up.
        initialised = true;

	}
   
    /// <summary>
    /// Call for this planeData object to delete itself and it's on-screen representation.
    /// </summary>
    public void DestroySample()
    {
		sb.Delete (false);
	}

    /// <summary>
    /// Update the planeData object to account for when the mouse button is pressed (prepare for marker selection).
    /// </summary>
    void Update()
    {
        // Selects only on a left click on a highlighted marker, with Left Shift not held and the
        // cursor not over the GUI.
        if (highlighted && !(Input.GetKey(KeyCode.LeftShift)) && Input.GetMouseButtonDown(0) && !CameraControls.overGui)
        {
            sb.SelectThis();
        }
        
    }

    /// <summary>
    /// Brighten colour of plane for visiblity.
    /// </summary>
    public void Highlight()
    {
        // The guard stops repeated hover calls from brightening the colour again each time.
        if (!highlighted)
        {
            highlighted = true;
            MeshRenderer[] mrs = GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer mr in mrs) {
                // Adds 0.2 to every channel, alpha included. For example, (0.5, 0.2, 0.2, 1)
                // becomes (0.7, 0.4, 0.4, 1.2).
                mr.material.color = mr.material.color + new Color(0.2f, 0.2f, 0.2f, 0.2f);
            }
        }
    }

    /// <summary>
    /// Dull colour of plane when the user has stopped hover over it.
    /// </summary>
    public void UnHighlight()
    {
        // Only unhighlight if the toggle is NOT on.
        if (!sb.GetComponent<Toggle>().isOn)
        {

            // A marker whose toggle is on stays highlighted. Otherwise the colour SetColours gave
            // the meshes is put back.
            MeshRenderer[] mrs = GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer mr in mrs)
            {
                mr.material.color = MeshColour(colour);
            }

            highlighted = false;
        }
    }

    /// <summary>
    /// Calculate dip and dip direction (in degrees).
    /// </summary>
    /// <returns>A Vector2, where x = dip and y = dip direction.</returns>
    /// <param name="normal">The normal Vector3 of the plane in the scene.</param>
    public static Vector2 CalculateDipDipDirection(Vector3 normal) {

        // Flips the normal into the upper hemisphere so both faces of a plane give the same
        // result.
        if (normal.y < 0)
            normal = -normal;

        Vector3 flattenedNormal = new Vector3(normal.x, 0, normal.z);

        // The angle between the normal and its horizontal projection is 90 minus the dip, hence
        // the subtraction on return.
        float dip = Vector3.Angle(normal, flattenedNormal);
        // Azimuth is measured from Vector3.back, and the cross product tells the two sides apart.
        // Normal (0, 0.707, -0.707) gives dip 45 and direction 0; normal (0.707, 0.707, 0) gives
        // dip 45 and direction 270.
        float dipDirection = Vector3.Angle(flattenedNormal, Vector3.back);
        if (Vector3.Cross(flattenedNormal, Vector3.back).y > 0)
            dipDirection = 360.0f - dipDirection;

        return new Vector2((90.0f - dip), dipDirection);
    }

    /// <summary>
    /// Calculate plunge and trend for a lineation (in degrees).
    /// </summary>
    /// <returns>A Vector2, where x = plunge and y = trend.</returns>
    /// <param name="direction">The direction Vector3 of the lineation in the scene</param>
    public static Vector2 CalculatePlungeTrend(Vector3 direction) {
        // The direction is forced to point downward, so plunge is measured below the horizontal
        // and trend follows the downward end.
        if(direction.y > 0)
        {
            direction = -direction;
        }

        Vector3 flattenedDirection = new Vector3(direction.x, 0, direction.z);

        float plunge = Vector3.Angle(direction, flattenedDirection);
        float trend = Vector3.Angle(flattenedDirection, Vector3.back);

        if (Vector3.Cross(flattenedDirection, Vector3.back).y > 0)
            trend = 360.0f - trend;

        // For example, direction (0, -1, -1) gives plunge 45 and trend 0, and (1, -1, 0) gives
        // plunge 45 and trend 270.
        return new Vector2(plunge, trend);
    }

    /// <summary>
    /// Set the FeatureType, colour & Probe associated with this planeData object.
    /// </summary>
    /// <param name="f">The FeatureType.</param>
    /// <param name="col">The colour.</param>
    /// <param name="p">The Probe.</param>
    public void SetFeatureType(FeatureType f, Color col, Probe p)
    {
        this.featureType = f;
        // The probe is set before the colours and the button name. sb must already exist, so Init
        // has to have run.
        this.SetProbeType(p);
        this.SetColours(col);
        this.sb.SetNameAndType(f, p);
    }

    /// <summary>
    /// Set the FeatureType associated with this planeData object.
    /// </summary>
    /// <param name="f">The FeatureType.</param>
    public void SetFeatureType(FeatureType f)
    {
        this.featureType = f;
    }

    /// <summary>
    /// Set the label as text label type.
    /// </summary>
    /// <param name="col">Colour of label.</param>
    /// <param name="label">The label's value.</param>
    public void SetLabel(Color col, string label, int fontSize)
    {
        // Forces the marker to be a text label, whatever it was before.
        this.featureType = FeatureType.TEXTLABEL;
        this.SetProbeType(Probe.TEXTLABEL);
        this.sb.SetColour(col);
        this.sb.SetNameAndType(label);
        annotationLabel.text = label;
        annotationLabel.fontSize = fontSize;
        SetColours(col);
    }
    
    /// <summary>
    /// Get the Dip associated with this plane.
    /// </summary>
    public float GetDip()
    {
        // For a lineation this holds the plunge, and GetDipDirection holds the trend.
        return this.dip;
    }

    /// <summary>
    /// Get the DipDirection associated with this plane.
    /// </summary>
    public float GetDipDirection()
    {
        return this.dipDirection;
    }

    /// <summary>
    /// Get the FeatureType associated with this planeData object.
    /// </summary>
    /// <returns>The FeatureType.</returns>
    public FeatureType GetFeatureType()
    {
        return this.featureType;
    }

    /// <summary>
    /// Get the Probe type associated with this planeData object.
    /// </summary>
    /// <returns>The Probe.</returns>
    public Probe GetProbeType()
    {
        return p;
    }

    /// <summary>
    /// Returns the url associated with this planeData object.
    /// </summary>
    /// <returns>The url.</returns>
    public string GetUrl()
    {
        return url;
    }

    /// <summary>
    /// Gets the hotspot texture associated with this planeData object.
    /// </summary>
    /// <returns>The hotspot texture.</returns>
    public Texture2D GetHotspotTexture()
    {
        return hotspotTex;
    }

    /// <summary>
    /// Gets the hotspot sprite associated with this planeData object.
    /// </summary>
    /// <returns>The hotspot sprite.</returns>
    public Sprite GetHotspotSprite()
    {
        return hotspotSprite;
    }

    /// <summary>
    /// Gets the hotspot audio clip associated with this planeData object.
    /// </summary>
    /// <returns>The hotspot audio clip.</returns>
    public AudioClip GetHotspotAudio()
    {
        return hotspotAudio;
    }

    /// <summary>
    /// Gets the hotspot text associated with this planeData object.
    /// </summary>
    /// <returns>The hotspotText.</returns>
    public string GetHotspotText()
    {
        return hotspotText;
    }

    /// <summary>
    /// Gets the hotspot panel associated with this planeData object.
    /// </summary>
    /// <returns>The hotspot panel.</returns>
    public GameObject GetHotspotPanel()
    {
        return HotspotPanel;
    }

    /// <summary>
    /// Gets the hotspot text panel associated with this planeData object.
    /// </summary>
    /// <returns>The hotspot text panel.</returns>
    public GameObject GetHotspotTextPanel()
    {
        return HotspotTextPanel;
    }

    /// <summary>
    /// Gets the hotspot audio panel associated with this planeData object.
    /// </summary>
    /// <returns>The hotspot audio panel.</returns>
    public GameObject GetHotspotAudioPanel()
    {
        return HotspotAudioPanel;
    }

    /// <summary>
    /// Gets the ray caster associated with this planeData object.
    /// </summary>
    /// <returns>The ray caster.</returns>
    public RayCaster GetRayCaster()
    {
        return rayCaster;
    }

    /// <summary>
    /// Sets the probe type associated with this planeData object.
    /// </summary>
    /// <param name="probe">The probe type.</param>
    public void SetProbeType(Probe probe)
    {
        p = probe;
    }
}
