/*
 * Colours sample GameObjects by handing their PlaneData a feature type, a probe and a tint.
 * SetTypes picks the tint. It uses a fixed colour for three probe kinds, or else the palette entry
 * indexed by the feature type, sets alpha 0.5 and passes it to SetFeatureType, which saturates it
 * before calling PlaneData. The static helpers work on any sample passed in. The instance methods
 * act on the rayCast object and its children, using the inspector-set probe. Start publishes the
 * component through the static instance field.
 */
using UnityEngine;

public class CreateSampleBehaviour : MonoBehaviour {
	/// <summary>
	/// Holds the component whose Start ran last; it stays null until then.
	/// </summary>
	public static CreateSampleBehaviour instance;
	public GameObject rayCast;
	public Probe p;
	/// <summary>
	/// Base scale unit for multiline children; each thickness step is multiplied by it.
	/// </summary>
	int minThickness = 15;
    /// <summary>
    /// Palette of 30 entries, indices 0 to 29. SetTypes indexes it by the FeatureType's integer
    /// value and the colour methods by the caller's index, so any larger value throws
    /// IndexOutOfRangeException.
    /// </summary>
    private static Color[] cols = new[]{new Color(1, 0.8f, 0.6f), //Skin
                                        new Color(0.3f, 0.95f, 0.5f), //Teal
                                        new Color(0.5f, 0.75f, 0.95f), //Light blue
                                        new Color(0.8f, 0.8f, 0.5f), //Khaki,
                                        new Color(1, 0.6f, 1), //Pink
                                        new Color(0.8f, 0.8f, 0.8f), //Gray
                                        new Color(0.8f, 0.75f, 0.9f), //Lavender
                                        new Color(0.95f, 0.75f, 0.5f), //Mango orange
                                         new Color(0.65f, 0.8f, 0.55f), //Sage
                                        new Color(0.9f, 0.6f, 0.7f), //Lotus
                                        new Color(0.8f, 0.7f, 0.55f), //Sand
                                        new Color(0.8f, 0.85f, 0.5f), //Olive
                                        new Color(0.8f, 0.5f, 0.5f), //Basil
                                        new Color(0.75f, 0.55f, 0.8f), //Sage
                                        new Color(0.5f, 0.85f, 0.75f), // Mint
                                        new Color(0.95f, 0.95f, 0.55f), //Banana
                                        new Color(1, 0.5f, 0.5f), //Tomato
                                        new Color(0.5f, 0.5f, 1),//Blueberry
                                        new Color(0.5f, 1, 0.5f), //Sprout
                                        new Color(1, 0.8f, 0.5f), //Tangerine
                                        new Color(1, 0.5f, 1), //Grape
                                        new Color(0.5f, 1, 1), //Peacock
                                        new Color(1, 1, 0.5f), //Banana
                                        new Color(1, 0.7f, 0.7f), //Flamingo
                                        new Color(0.7f, 0.7f, 1), //Blueberry
                                        new Color(0.9f, 1, 0.7f), //Sage
                                        new Color(1, 0.8f, 0.5f), //Tangerine
                                        new Color(0.9f, 1, 0.7f), //Sage
                                        new Color(0.8f, 1, 1),//Peacock
                                        new Color(1, 1, 0.95f), //Cocoa 
										};

	// Use this for initialization
	void Start () {
		instance = this;
	}
	
    /// <summary>
    /// Saturation is raised to 1, so every palette tone but a grey is turned fully saturated before
    /// it reaches PlaneData. A null sample does nothing, but a non-null one must carry a PlaneData.
    /// </summary>
    private static void SetFeatureType(FeatureType f, Color col, GameObject sample, Probe p) {
        HSBColor pcol = HSBColor.FromColor(col);
        if (pcol.s > 0) pcol.s = 1;
        Color pickedCol = pcol.ToColor();
        if (sample != null) {
            sample.GetComponent<PlaneData>().SetFeatureType(f, pickedCol, p);
        }
	}

    /// <summary>
    /// Uses the same saturation step as SetFeatureType, but sends the colour, text and font size to
    /// PlaneData.SetLabel and sets no feature type; a null sample is ignored.
    /// </summary>
    public static void SetLabelFeatures(Color col, GameObject sample, string label, int fontSize) {
        HSBColor pcol = HSBColor.FromColor(col);
        if (pcol.s > 0) pcol.s = 1;
        Color pickedCol = pcol.ToColor();
        if (sample != null) {
            sample.GetComponent<PlaneData>().SetLabel(pickedCol, label, fontSize);
        }
    }

	/// <summary>
	/// Tints rayCast using this component's own probe, so a BESTFITCIRCLE, RULER or HOTSPOT probe
	/// overrides the colour that f would choose.
	/// </summary>
	public void CreateSample(FeatureType f) {
        SetTypes(f, rayCast, p);
	}

	/// <summary>
	/// c indexes the palette directly, and the MULTILINE probe is fixed here whatever the field p
	/// holds.
	/// </summary>
	public void ChangeMultiLineColour(int c) {
		Color col = cols[c];
        SetFeatureType(FeatureType.MULTILINE, col, rayCast, Probe.MULTILINE);
	}

    public void ChangeMultiLineThickness(int thickness) {
        for (int i = 0; i < rayCast.transform.childCount; i++) {
            Vector3 v = rayCast.transform.GetChild(i).transform.localScale;
            // Sets an absolute size rather than scaling the current one: thickness 2 gives 2 * 15
            // = 30 on x and y whatever the earlier value, and z is left alone.
            v.x = thickness * minThickness;
            v.y = thickness * minThickness;
            rayCast.transform.GetChild(i).transform.localScale = v;
        }
    }

    private void SetLabel(string label) {
        rayCast.GetComponent<PlaneData>().SetText(label);
    }

    /// <summary>
    /// Alpha 0.6 is set before the colour feeds both the feature tint and the text colour;
    /// SetFeatureType saturates col the same way, so both receive the same saturated colour.
    /// </summary>
    private void SetLabelColour(int c) {
        Color col = cols[c];
        col.a = 0.6f;
        HSBColor pcol = HSBColor.FromColor(col);
        if (pcol.s > 0) pcol.s = 1;
        Color pickedCol = pcol.ToColor();
        SetFeatureType(FeatureType.TEXTLABEL, col, rayCast, Probe.TEXTLABEL);
        rayCast.GetComponent<PlaneData>().SetTextColour(pickedCol);
    }

    private void SetLabelSize(int size) {
        rayCast.GetComponent<PlaneData>().SetTextSize(size);        
    }
    
    private void SetBold(bool isBold) {
        rayCast.GetComponent<PlaneData>().SetBold(isBold);
    }

    /// <summary>
    /// Example: with p = RULER the colour is (0, 0.5, 1) for any f; with a probe outside the three
    /// cases and an f whose value is 3, it is palette entry 3, (0.8, 0.8, 0.5).
    /// </summary>
    public static void SetTypes(FeatureType f, GameObject sample, Probe p) {
        Color col;
        switch (p) {
            case Probe.BESTFITCIRCLE:
                col = new Color(0.3f, 0.3f, 0.3f); //Grey
                break;
            case Probe.RULER:
                col = new Color(0f, 0.5f, 1f); //Blue
                break;
            case Probe.HOTSPOT:
                col = new Color(1f, 0, 0.95f); //Pink
                break;
            default:
                col = cols[(int)f];
                break;
        }
        // Every path ends at alpha 0.5, replacing the alpha of 1 that the three-argument Color
        // constructor gives.
        col.a = 0.5f; 
        SetFeatureType(f, col, sample, p);
    }

    /// <summary>
    /// Forces the MULTILINE type and probe with a colour the caller picks rather than one from the
    /// palette.
    /// </summary>
    public static void SetMulti(GameObject sample, Color col) {
        SetFeatureType(FeatureType.MULTILINE, col, sample, Probe.MULTILINE);
    }

}
