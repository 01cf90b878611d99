/*
 * Drives the panel that sets up a new text label or hotspot, acting on the PlaneData of the
 * rayCast object. Start wires the input field, dropdowns and buttons according to the probe. Both
 * modes first switch off sampling and camera controls, and only the confirm button at buttons[23]
 * switches them back on. For hotspots, OpenLoadDialog lets the user pick a file, stores its path
 * in url and names the label after it; on confirm the file is loaded as text, audio or texture.
 * The static helpers colour any sample, saturating the colour before it reaches PlaneData, and
 * also reach list buttons through their SampleButton.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreateSamplePanelBehaviour : MonoBehaviour {
    /// <summary>
    /// Set in Start; it is null before the first panel starts.
    /// </summary>
    public static CreateSamplePanelBehaviour instance;
	public GameObject rayCast;
	public Probe p;
    public InputField labelText;
    public Slider multiSize;
    public Button[] buttons;
    private float currentThickness;
    public FileChooser fileChooser;
    public GameObject initialView;
    public GameObject HotspotPanel;
    public GameObject HotspotTextPanel;
    public GameObject HotspotAudioPanel;
    /// <summary>
    /// Path chosen through the file dialog. An empty string means no file, and the confirm handler
    /// then loads nothing.
    /// </summary>
    public string url = string.Empty;
    public string initialText;
    public Text ImageText;
    /// <summary>
    /// The only separator the file-name code splits on; a path with no forward slash is treated as
    /// having no file name.
    /// </summary>
    public static string SLASH = "/";
    public static bool isWindows = false;
    public Dropdown LabelSizeDropdown;
    public Dropdown LabelColourDropdown;
    /// <summary>
    /// Palette index used by Start; -1 means colourReal is used instead.
    /// </summary>
    public int colour;
    /// <summary>
    /// Below 10 it is an index into fontSizes, otherwise a point size; see SetLabelSize.
    /// </summary>
    public int size;
    public Color colourReal;
    public bool existingLabel;
    /// <summary>
    /// Five sizes, so an index from 5 to 9 passes the size &lt; 10 test but throws on this array.
    /// </summary>
    private int[] fontSizes = { 24, 36, 48, 72, 144 };
    /// <summary>
    /// 29 entries, indices 0 to 28, one fewer than the palette in CreateSampleBehaviour; SetTypes
    /// and the label colour code index it directly.
    /// </summary>
    public static Color[] cols = new[] { new Color(1, 0.8f, 0.6f), //Skin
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
                                        new Color(1, 0.5f, 1), //Grape
                                        new Color(0.5f, 1, 1), //Peacock
                                        new Color(1, 1, 0.5f), //Banana
                                        new Color(1, 0.7f, 0.7f), //Flamingo
                                        new Color(0.7f, 0.7f, 1), //Blueberry
                                        new Color(0.9f, 1, 0.7f), //Sage
                                        new Color(1, 0.8f, 0.5f), //Tangerine
                                        new Color(1, 0.6f, 1), //Pink
                                        new Color(0.8f, 1, 1),//Peacock
                                        new Color(1, 1, 0.95f), //Cocoa 
										};
	// Use this for initialization
	void Start () {
        instance = this;
        // Moves the panel to initialView's position among its siblings.
        transform.SetSiblingIndex(initialView.transform.GetSiblingIndex());
        // Text labels and hotspots block sampling and camera movement while the panel is open; any
        // other probe leaves both on and registers no listeners.
        if (p == Probe.TEXTLABEL) {
            RayCaster.readyToSample = false;
            CameraControls.keyControlsEnabled = false;
            CameraControls.mouseControlsEnabled = false;
            if (colour != -1) {
                SetLabelColour(colour);
            }
            else {
                SetLabelColour(colourReal);
            }
            SetLabelSize(size);
            SetBold(true);
            // Each edit in the field updates the label text at once.
            labelText.onValueChanged.AddListener((string arg) => {               
                SetLabel(labelText.text);
            } );
            // The size dropdown is wired only when the colour dropdown exists, since both hang off
            // this one check.
            if(LabelColourDropdown != null) {
                LabelColourDropdown.onValueChanged.AddListener((int arg) => {                    
                    // Dropdown choices map to the tail of the palette: value 0 gives index 22, (1,
                    // 0.7, 0.7), and value 6 gives index 28, the last entry.
                    SetLabelColour(LabelColourDropdown.value + 22);
                } );
                LabelSizeDropdown.onValueChanged.AddListener((int arg) => {
                    SetLabelSize(LabelSizeDropdown.value);
                } );
            }         
            
            // Runs after the listener is attached, so when initialText differs from the field's
            // current text, setting it fires onValueChanged and the label shows it.
            if (initialText != null) {
                labelText.text = initialText;
            }
            // Confirm applies the final text and hands sampling and camera controls back.
            buttons[23].onClick.AddListener(() => {
                SetLabel(labelText.text);
                RayCaster.readyToSample = true;
                CameraControls.keyControlsEnabled = true;
                CameraControls.mouseControlsEnabled = true;
            });
        }
        else if (p == Probe.HOTSPOT) {
            SetLabel("Hotspot");
            RayCaster.readyToSample = false;
            CameraControls.keyControlsEnabled = false;
            CameraControls.mouseControlsEnabled = false;
            // SetUrl runs even when url is empty, so PlaneData then receives the empty string. The
            // three panels are attached whether or not a file was loaded.
            buttons[23].onClick.AddListener(() => {
                SetUrl(url);
                PlaneData pd = rayCast.GetComponent<PlaneData>();
                if (url != string.Empty && url != null) {
                    // The extension decides, in any case: ".txt" loads as text, ".wav" as audio,
                    // and anything else is decoded as an image.
                    if (url.EndsWith(".txt", System.StringComparison.OrdinalIgnoreCase)) {
                        string htext = TextToString(url);
                        pd.SetHotspotText(htext);
                    }
                    else if (url.EndsWith(".wav", System.StringComparison.OrdinalIgnoreCase)) {                        
                        AudioToClip(url);
                    }
                    else { 
                        Texture2D htex = ImageToTex(url);
                        pd.SetHotspotTexture(htex);
                    }
                }
                pd.SetHotspotPanel(HotspotPanel);
                pd.SetHotspotTextPanel(HotspotTextPanel);
                pd.SetHotspotAudioPanel(HotspotAudioPanel);
                RayCaster.readyToSample = true;
                CameraControls.keyControlsEnabled = true;
                CameraControls.mouseControlsEnabled = true;
            });
            // Opens the file chooser filtered to images, text and audio.
            buttons[24].onClick.AddListener(() => {
                OpenLoadDialog("jpg|png|txt|wav");
            });
        }
    }
    /// <summary>
    /// Returns null when the file is missing; Point filtering draws magnified pixels as hard
    /// squares instead of blending them.
    /// </summary>
    public static Texture2D ImageToTex(string filePath) {
        Texture2D tex = null;        
        if (System.IO.File.Exists(filePath)) {
            byte[] FileData = System.IO.File.ReadAllBytes(filePath);
            tex = new Texture2D(2, 2); 
            tex.LoadImage(FileData); //..this will auto-resize the texture dimensions.
            tex.filterMode = FilterMode.Point;
        }
        else {
            Debug.Log("ImageToTex: file doesn't exist");
        }
        return tex;
    }

    /// <summary>
    /// Only checks that the file exists and hands its path to PlaneData; no audio data is read
    /// here.
    /// </summary>
    public void AudioToClip(string filePath) {
        if (System.IO.File.Exists(filePath)) {
            rayCast.GetComponent<PlaneData>().SetHotspotAudio(filePath);
        } else {
            Debug.Log("AudioToClip: file doesn't exist");
        }
    }

    /// <summary>
    /// Appends each line plus a newline. The loop stops only after ReadLine returns null, which
    /// appends nothing but still adds one more newline. A file with lines a and b gives "a\nb\n\n",
    /// an empty file gives "\n", and a missing file gives null.
    /// </summary>
    public static string TextToString(string filePath) {
        string text = null;
        string lineText = " ";
        if (System.IO.File.Exists(filePath)) {
            using (System.IO.StreamReader reader = new System.IO.StreamReader(filePath)) {
                while (lineText != null) {
                    lineText = reader.ReadLine();
                    text += lineText;
                    text += "\n";
                }
            }
        }
        else {
            Debug.Log("TextToString: file doesn't exist");
        }
        return text;
    }
    /// <summary>
    /// The confirm and browse buttons stay disabled while the chooser is open, and both callbacks
    /// enable them again.
    /// </summary>
    public void OpenLoadDialog(string extension) {
        buttons[23].interactable = false;
        buttons[24].interactable = false;
        fileChooser.setup(FileChooser.OPENSAVE.OPEN, extension);
        fileChooser.callbackYes = delegate (string filename) {
            fileChooser.gameObject.SetActive(false);
            if (System.IO.File.Exists(filename)) {
                // Only the text after the last forward slash is shown, and that name without its
                // extension becomes the label: /data/map.png shows map.png and labels map.
                int slashIndex = filename.LastIndexOf(SLASH);
                if (slashIndex > -1) {
                    ImageText.text = filename.Substring(slashIndex + 1);

                    this.SetLabel(System.IO.Path.GetFileNameWithoutExtension(filename.Substring(slashIndex + 1)));
                }
                else {
                    // url is still set to the chosen path below, even though the label falls back
                    // to Hotspot.
                    ImageText.text = "Error: The file path is incorrect";
                    SetLabel("Hotspot");

                }

                url = filename;
            }
            else {
                Debug.Log("File does not exist: " + filename);
                ImageText.text = "<No file selected>";
                SetLabel("Hotspot");
                url = string.Empty;
            }
            buttons[23].interactable = true;
            buttons[24].interactable = true;
        };
        // Cancelling sets url to the empty string, so a later confirm loads no file.
        fileChooser.callbackNo = delegate {
            ImageText.text = "<No file selected>";
            url = string.Empty;
            fileChooser.gameObject.SetActive(false);
            buttons[23].interactable = true;
            buttons[24].interactable = true;
            SetLabel("Hotspot");
        };
    }

	/// <summary>
	/// Unlike CreateSampleBehaviour.SetFeatureType, a sample without its own PlaneData is reached
	/// through its SampleButton's planeData.
	/// </summary>
	private static void SetFeatureType(FeatureType f, Color col, GameObject sample, Probe p) {
        HSBColor pcol = HSBColor.FromColor(col);
        if (pcol.s > 0) pcol.s = 1;
        Color pickedCol = pcol.ToColor();
        if (sample != null) {
            if (sample.GetComponent<PlaneData>() != null) {
                sample.GetComponent<PlaneData>().SetFeatureType(f, pickedCol, p);
            } else {
                sample.GetComponent<SampleButton>().planeData.SetFeatureType(f, pickedCol, p);
            }
        }
    }

    /// <summary>
    /// Stores url and tints the sample as a hotspot. It then titles the sample with the file name
    /// without extension, or with a message naming the file when that path does not exist. A url
    /// without a forward slash gets the title Hotspot.
    /// </summary>
    private static void SetFeatureHotspot(Color col, GameObject sample, string url) {
        HSBColor pcol = HSBColor.FromColor(col);
        if (pcol.s > 0) pcol.s = 1;
        Color pickedCol = pcol.ToColor();
        if (sample != null) {
            sample.GetComponent<PlaneData>().SetUrl(url);
            sample.GetComponent<PlaneData>().SetFeatureType(FeatureType.HOTSPOT, pickedCol, Probe.HOTSPOT);
            
            int slashIndex = url.LastIndexOf(SLASH);
            if (slashIndex > -1) {
                sample.GetComponent<PlaneData>().SetText(System.IO.Path.GetFileNameWithoutExtension(url.Substring(slashIndex + 1)));
                if (!System.IO.File.Exists(url)) {
                        sample.GetComponent<PlaneData>().SetText("Failed to load '" + url.Substring(slashIndex + 1) + "'");                    
                }
            }
            else {
                sample.GetComponent<PlaneData>().SetText("Hotspot");
            }
        }
    }

    public static void SetLabelFeatures(Color col, GameObject sample, string label, int fontSize) {
        HSBColor pcol = HSBColor.FromColor(col);
        if (pcol.s > 0) pcol.s = 1;
        Color pickedCol = pcol.ToColor();
                
        if (sample != null) {
            sample.GetComponent<PlaneData>().SetLabel(pickedCol, label, fontSize);
        }
    }

    private void PressButton(FeatureType f) {
        SetTypes(f, rayCast, p);
    }

	/// <summary>
	/// Same path as PressButton: the field p decides whether f's palette colour or a fixed probe
	/// colour is used.
	/// </summary>
	public void CreateSample(FeatureType f) {
        SetTypes(f, rayCast, p);
	}

    /// <summary>
    /// c indexes this file's 29-entry palette, and the MULTILINE probe is fixed whatever p is.
    /// </summary>
    private void PressMultiButton(int c) {
        Color col = cols[c];
        SetFeatureType(FeatureType.MULTILINE, col, rayCast, Probe.MULTILINE);
    }

    /// <summary>
    /// Multiplies the current scale, so calls compound: 2 then 1.5 leaves x and y at three times
    /// their starting size.
    /// </summary>
    private void ChangeLineThickness(float thickness) {
        for (int i = 0; i < rayCast.transform.childCount; i++) {
            Vector3 v = rayCast.transform.GetChild(i).transform.localScale;
            v.x *= thickness;
            v.y *= thickness;
            rayCast.transform.GetChild(i).transform.localScale = v;
        }
    }

    private void SetLabel(string label) {
        PlaneData pd = rayCast.GetComponent<PlaneData>();
        pd.SetText(label);
    }

    private void SetUrl(string urltext) {
        PlaneData pd = rayCast.GetComponent<PlaneData>();
        pd.SetUrl(urltext);
    }

    /// <summary>
    /// Passes the unsaturated col to SetFeatureType, which saturates it the same way, so the
    /// feature tint and the text colour end up equal.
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

    /// <summary>
    /// Works like the index overload but takes any colour, which Start uses when colour is -1; the
    /// caller's alpha is replaced by 0.6.
    /// </summary>
    private void SetLabelColour(Color col) {
        col.a = 0.6f;
        HSBColor pcol = HSBColor.FromColor(col);
        if (pcol.s > 0) pcol.s = 1;
        Color pickedCol = pcol.ToColor();
        SetFeatureType(FeatureType.TEXTLABEL, col, rayCast, Probe.TEXTLABEL);
        rayCast.GetComponent<PlaneData>().SetTextColour(pickedCol);
    }

    /// <summary>
    /// Values below 10 are fontSizes indexes, so 2 gives 48; values from 10 up are literal sizes,
    /// so 36 gives 36.
    /// </summary>
    private void SetLabelSize(int size) {
        if (size < 10) {
            rayCast.GetComponent<PlaneData>().SetTextSize(fontSizes[size]);
        } else {
            rayCast.GetComponent<PlaneData>().SetTextSize(size);
        }
        
    }

    private void SetBold(bool isBold) {
        rayCast.GetComponent<PlaneData>().SetBold(isBold);
    }

    /// <summary>
    /// With p = HOTSPOT every f gets (1, 0, 0.95). A probe outside the three cases uses
    /// cols[(int)f], which throws for a value above 28.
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
                col = new Color(1f, 0f, 0.95f); //Pink
                break;
            default:
                col = cols[(int)f];
                break;
        }
        col.a = 0.5f; 
        SetFeatureType(f, col, sample, p);
    }

    /// <summary>
    /// Hotspots always get the fixed tint (1, 0, 0.95) at alpha 0.5, whatever colour the sample
    /// held before.
    /// </summary>
    public static void SetHotspotFeatures(string url, GameObject sample, string label) {
        Color col = new Color(1f, 0f, 0.95f); //Pink
        col.a = 0.5f;
        SetFeatureHotspot(col, sample, url);
    }

    public static void SetMulti(GameObject sample, Color col) {
        SetFeatureType(FeatureType.MULTILINE, col, sample, Probe.MULTILINE);
    }

}
