/*
 * Turns mouse input over a 3D model into geological samples and keeps the live and status readouts
 * current. Each frame, unless the cursor is over the UI overlay, the hover pass shows the dip and
 * dip direction of the model surface or highlights an existing sample, and the probe pass creates
 * a sample after a double-click or shift-click. The ray helpers share their results through the
 * rayCastPos and normals fields. The creators then read those fields to place a prefab, wire its
 * PlaneData, parent it under sampleOrder and register it with the toggle controller. The
 * CreateCompleted methods rebuild saved samples from stored values, and BerryBFC fits a pole to a
 * list of trend and plunge pairs.
 */
using UnityEngine;
using System.Collections.Generic;
using LepiTools;
using UnityEngine.UI;
using System;

public class RayCaster : MonoBehaviour {

    public GameObject rayCastPointPrefab;
    public GameObject pbfPointPrefab;
    public GameObject ListOfSamples;
    public GameObject textAnnotationPrefab;
    public GameObject planeOfBestFitNodePrefab;
    public GameObject lineationPrefab;
    public GameObject multiLinePrefab;
    public GameObject bestFitCirclePrefab;
    public GameObject rulerPrefab;
    public GameObject hotspotPrefab;
    /// <summary>
    /// Feature type chosen by UpdateCreateProbe (or CreateMarker) and read later by the creators
    /// and panels, so it keeps the last probe's value between clicks.
    /// </summary>
    FeatureType ft;

    public LineationController lineationController;
    public PlaneOfBestFit planeOfBestFitController;
    public MultiLineController multiLineController;
    public ToggleController toggleController;
    public RulerController rulerController;
    public GameObject currentRulerMarker;
    public GameObject stereoNetContainer;
    public GameObject UIOverlay;
    public SampleOrder sampleOrder;

    public Dropdown PointPlaneDropdown;
    public Dropdown LineationDropdown;
    public Dropdown MultilineDropdown;
    public Dropdown TextLabelColourDropdown;
    public Dropdown TextlabelSizeDropdown;

    public GameObject createSamplePrefab;
    public GameObject createSamplePanelPrefab;
    public GameObject createHotspotPanelPrefab;
    static Color[] labelCols = { new Color(1f, 1f, 0.95f), new Color(0.9f, 1f, 0.7f), new Color(1f, 0.8f, 0.5f), new Color(0.8f, 1f, 1f) };
    public FileChooser fileChooser;

    public static bool isChanging = false;

    /// <summary>
    /// Static copy of statusText, so the static Set...Text methods can write to it; only the first
    /// instance to run Awake fills it.
    /// </summary>
    private static Text _statusText;
    public Text statusText;
    public GameObject fileDialog;

    public GameObject initialView;

    public GameObject HotspotPanel;
    public GameObject HotspotTextPanel;
    public GameObject HotspotAudioPanel;
    public SampleButton sbSelected;

    private static Text _liveStatusText;
    public Text liveStatusText;
    PlaneData planeDataTemp;
    Camera cam;

    /// <summary>
    /// Gates sampling: a double-click is only recognised while this is true, and so is a
    /// shift-click.
    /// </summary>
    public static bool readyToSample;
    /// <summary>
    /// Seconds allowed between two clicks for them to count as a double-click.
    /// </summary>
    private float timeBetweenDoubleClick = 0.4f;
    private GameObject samplePanelInstance;
    public UnityEngine.UI.CanvasScaler canvasScaler;
    public static string SLASH = "/";

    // Spread for multi point ray cast
    public float spread;

    // Info to determine if the user has double clicked
    private float previousClickTime;
    /// <summary>
    /// Set by the click-timing check in UpdateCreateProbe and cleared in the same call once the
    /// double-click is handled.
    /// </summary>
    private bool doubleClicked;

    private List<Vector2> theSamples = new List<Vector2>();

    // Delete Edit buttons
    public Button editTextButton;
    public Button changeSelectedButton;
    public Button rotateSelectedButton;
    /// <summary>
    /// Colour given to multiline samples by CreateMarkerFromObject; change it with SetMLCol before
    /// that call.
    /// </summary>
    private Color MLCol = new Color(0.5f, 0.5f, 0.5f);
    public Texture2D pointTexture;

    public Dropdown probeDropdown;
    /// <summary>
    /// Normals gathered for the current click. UpdateCreateProbe replaces it before each probe, and
    /// every creator resets it after use.
    /// </summary>
    private List<Vector3> normals;
    bool debugging = false;
    /// <summary>
    /// Hit point of the most recent ray that struck the model; set as a side effect of
    /// FireRayToModel and BarycentricFireRayToModel.
    /// </summary>
    Vector3 rayCastPos;
    private SampleButtonIndexChooser headingUtil;

    /// <summary>
    /// Caches the main camera and the static text references, then hooks the multiline dropdown so
    /// its thickness and colour apply as soon as the value changes.
    /// </summary>
    void Awake() {
        cam = Camera.main;
        doubleClicked = false;
        readyToSample = true;

        if (_statusText == null) {
            _statusText = statusText;
        }
        if (_liveStatusText == null) {
            _liveStatusText = liveStatusText;
        }

        MultilineDropdown.onValueChanged.AddListener(delegate {
            UpdateMultiLine();
        });
    }

    void Start() {
        // Singleton that CreateBestFitCircle and CreateBestFitCircles use (through
        // SampleButtonIndexChooser.Instance) to pick a sibling slot.
        headingUtil = SampleButtonIndexChooser.Instance;

        theSamples.Add(new Vector2(17, 245));
        theSamples.Add(new Vector2(31, 257));
        theSamples.Add(new Vector2(34, 29));
        theSamples.Add(new Vector2(7, 49));
        theSamples.Add(new Vector2(56, 345));
    }


    /// <summary>
    /// Order matters: the debug report runs first and ignores the overlay, then the overlay check
    /// stops both hover and sample creation while the cursor is over the UI.
    /// </summary>
    void Update() {
        // Debug-only texture report, reached only when the debugging flag is set and B is pressed.
        if (Input.GetKeyDown(KeyCode.B) && debugging) {
            int tCount = 0;
            int totalSize = 0;
            HideFlags hideFlags1 = HideFlags.HideAndDontSave | HideFlags.HideInInspector;
            HideFlags hideFlags2 = HideFlags.HideInHierarchy | HideFlags.DontSaveInEditor | HideFlags.NotEditable | HideFlags.DontUnloadUnusedAsset;

            var foundtextures = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Texture));
            // Textures whose hideFlags equal exactly one of the three combinations are skipped.
            // Sizes are divided by 1,000,000, so the logged figures are decimal megabytes.
            foreach (Texture T in foundtextures) {
                if (T.hideFlags == (HideFlags.NotEditable | HideFlags.HideAndDontSave))
                    continue;
                if (T.hideFlags == hideFlags1)
                    continue;
                if (T.hideFlags == hideFlags2)
                    continue;
                tCount++;
                int tsize = Profiler.GetRuntimeMemorySize(T);
                Debug.Log("Texture: " + T.name + " : hideFlags: " + T.hideFlags + ": Memory: " + (tsize/1000000f));
                totalSize += tsize;
            }
            Debug.Log("Total: " + (totalSize / 1000000f));
        }
        if (isMouseOverGUI())return;
        // Whenever the user hovers over the model with its feature type samples
        UpdateHoverRayCast();
        // Whenever the user double clicks on the model to place a sample
        UpdateCreateProbe();
    }


    /// <summary>
    /// Draws the eight outer points of the 3x3 multi-point pattern around the cursor (the centre is
    /// left empty) while the probe dropdown is on entry 1 and camera controls allow sampling.
    /// </summary>
    void OnGUI() {
        if (probeDropdown.value == 1 && !CameraControls.overGui && CameraControls.canCreateSamples && CameraControls.mouseControlsEnabled && CameraControls.keyControlsEnabled) {
            Vector2 mp = Input.mousePosition; //Get Mouse position
            int pw = 2; //How big each point is
            //Each GUI.DrawTexture is a point in our multipoint.
            GUI.DrawTexture(new Rect(mp.x + spread - pw / 2, Screen.height - mp.y + spread - pw / 2, pw, pw), pointTexture);
            GUI.DrawTexture(new Rect(mp.x - pw / 2, Screen.height - mp.y + spread - pw / 2, pw, pw), pointTexture);
            GUI.DrawTexture(new Rect(mp.x - spread - pw / 2, Screen.height - mp.y + spread - pw / 2, pw, pw), pointTexture);
            GUI.DrawTexture(new Rect(mp.x + spread - pw / 2, Screen.height - mp.y - pw / 2, pw, pw), pointTexture);
            GUI.DrawTexture(new Rect(mp.x - spread - pw / 2, Screen.height - mp.y - pw / 2, pw, pw), pointTexture);
            GUI.DrawTexture(new Rect(mp.x + spread - pw / 2, Screen.height - mp.y - spread - pw / 2, pw, pw), pointTexture);
            GUI.DrawTexture(new Rect(mp.x - pw / 2, Screen.height - mp.y - spread - pw / 2, pw, pw), pointTexture);
            GUI.DrawTexture(new Rect(mp.x - spread - pw / 2, Screen.height - mp.y - spread - pw / 2, pw, pw), pointTexture);
        }
    }


    /// <summary>
    /// Tests the mouse against each active direct child of UIOverlay. Deeper descendants are not
    /// tested on their own.
    /// </summary>
    bool isMouseOverGUI() {
        foreach (Transform UIElement in UIOverlay.transform) {
            RectTransform rt = UIElement.GetComponent<RectTransform>();
            if (!rt.gameObject.activeInHierarchy) {
                continue;
            }
            // The child's rect is shifted by its anchoredPosition, and the mouse is scaled into
            // the canvas reference resolution so both are in the same units.
            Rect r = rt.rect;
            r.x += rt.anchoredPosition.x;
            r.y += rt.anchoredPosition.y;
            Vector2 mp = Input.mousePosition;
            // Example: mouse (960, 540) on a 1920x1080 screen with reference resolution 800x600
            // becomes (0.5, 0.5) and then (400, 300).
            mp.x = (mp.x / Screen.width);
            mp.y = (mp.y / Screen.height);
            mp.x *= canvasScaler.referenceResolution.x;
            mp.y *= canvasScaler.referenceResolution.y;
            if (r.Contains(mp)) {
                return true;
            }
        }
        return false;
    }

    private void ToggleCameraEnabled() {
        CameraControls.ready = !CameraControls.ready;
    }

    /// <summary>
    /// Hover pass. It clears every highlight, then either shows the surface dip of the model point
    /// under the cursor or highlights the sample under it.
    /// </summary>
    private void UpdateHoverRayCast() {
        //The cast point
        Vector3 screenPosition = Input.mousePosition;
        // Rect.PointToNormalized clamps to the camera's pixel rect, so a cursor outside the
        // viewport is moved to its nearest edge before the ray is built.
        Vector2 res = Rect.PointToNormalized(cam.pixelRect, screenPosition);
        Vector3 v = cam.ViewportToScreenPoint(res);
        RaycastHit collisionPoint;
        Ray ray = cam.ScreenPointToRay(v);

        // Every sample is unhighlighted each frame, so at most the one hit below stays
        // highlighted.
        PlaneData[] planeData = sampleOrder.GetComponentsInChildren<PlaneData>();
        foreach (PlaneData pd in planeData) {
            pd.UnHighlight();
        }

        //ray is fired to generate collision point
        if (Physics.Raycast(ray, out collisionPoint, 256 * 3)) {
            //If the collider is a model layer
            if (collisionPoint.transform.gameObject.layer == 9) {
                Vector2 dipDD = PlaneData.CalculateDipDipDirection(collisionPoint.normal);
                //Display the dip direction text
                SetLiveDipText(dipDD);
            }
            // else if the collider is a ray cast
            else if (collisionPoint.transform.gameObject.layer == 8) {
                // The sample's collider can sit one or two levels below its PlaneData, so the
                // grandparent is tried when the parent has none.
                PlaneData pd = collisionPoint.transform.parent.GetComponent<PlaneData>();
                if (pd == null) {
                    pd = collisionPoint.transform.parent.parent.GetComponent<PlaneData>();
                }
                //Highlight the current plane data
                pd.Highlight();
                _liveStatusText.text = string.Empty;
            }
        } else {
            _liveStatusText.text = string.Empty;

        }
    }

    /// <summary>
    /// The "n0" format rounds to whole numbers with group separators: a dip of 35.6 shows as "36".
    /// </summary>
    public static void SetStatusDipText(Vector2 dipDipDir) {
        _statusText.text = "Dip: " + dipDipDir.x.ToString("n0") + " DipDirection: " + dipDipDir.y.ToString("n0");
    }

    public static void SetLiveDipText(Vector2 dipDipDir) {
        _liveStatusText.text = "Hover\nDip: " + dipDipDir.x.ToString("n0") + " DipDirection: " + dipDipDir.y.ToString("n0");
    }
    public static void SetStatusPlungeText(Vector2 plungeTrend) {
        _statusText.text = "View\nPlunge: " + plungeTrend.x.ToString("n0") + " Trend: " + plungeTrend.y.ToString("n0");
    }

    //Checks for user input and parses user controls
    private void UpdateCreateProbe() {
        // Click timing. With a first click at 10.0 s and a second at 10.3 s, the gap of 0.3 is
        // under 0.4, so this is a double-click. Resetting previousClickTime to -1 makes a third
        // click at 10.5 s start a new pair instead of counting as another double-click.
        if (Input.GetMouseButtonDown(0)) {
            float clickTime = Time.time;
            if (clickTime - previousClickTime < timeBetweenDoubleClick && readyToSample) {
                doubleClicked = true;
                previousClickTime = -1;
            } else {
                previousClickTime = Time.time;
            }
        }

        // The user can place samples either by double clicking or single clicking + shift
        if (doubleClicked || (Input.GetMouseButtonDown(0) && Input.GetKey(KeyCode.LeftShift) && readyToSample)) {
            // Both paths reach here, but a sample is only made when mouse controls are on and
            // sample creation is allowed. normals is cleared for this click.
            if (CameraControls.mouseControlsEnabled && CameraControls.canCreateSamples) {
                normals = new List<Vector3>();
                switch (ProbeType.probe) {
                    case Probe.POINT:
                        ft = (FeatureType)PointPlaneDropdown.value;
                        PointRay();
                        break;
                    case Probe.MULTIPLE:
                        ft = (FeatureType)PointPlaneDropdown.value;
                        MultipleRay();
                        break;
                    case Probe.NEIGHBOUR:
                        ft = (FeatureType)PointPlaneDropdown.value;
                        NeighbourRay();
                        break;
                    case Probe.LINEATION:
                        int val = LineationDropdown.value;
                        // Lineation entries map onto FeatureType by offset from INTERSECTION:
                        // entry 0 is INTERSECTION and entry 2 is INTERSECTION + 2. Entry 9 maps to
                        // OTHER.
                        if (val == 9) {
                            ft = FeatureType.OTHER;
                        } else {
                            ft = (FeatureType)(val + (int)FeatureType.INTERSECTION);
                        }
                        LineationRay();
                        break;
                    case Probe.BESTFITPLANE:
                        BestFitRay();
                        break;
                    case Probe.MULTILINE:
                        MultiLineRay();
                        break;
                    case Probe.TEXTLABEL:
                        TextRay();
                        break;
                    case Probe.RULER:
                        Ruler();
                        break;
                    case Probe.HOTSPOT:
                        Hotspot();
                        break;
                }
            }
            // A double click seen while sampling is off is dropped, not kept for a later frame.
            doubleClicked = false;
        }
    }

    /// <summary>
    /// Adds a node at the model hit under lineationController, then has the controller recalculate
    /// once the node is already its child.
    /// </summary>
    private void LineationRay() {
        Vector3 screenPosition = Input.mousePosition;
        RaycastHit collisionPoint;
        Ray ray = cam.ScreenPointToRay(screenPosition);

        // Model-layer-only ray, limited to 100 units; a miss adds nothing.
        if (Physics.Raycast(ray, out collisionPoint, 100f, 1 << LayerMask.NameToLayer("Model"))) {
            Vector3 collision = collisionPoint.point;
            // Create the node
            GameObject g = Instantiate(planeOfBestFitNodePrefab, collision, Quaternion.identity) as GameObject;
            g.transform.parent = lineationController.transform;

            lineationController.CalculateAndGenerate();
        }
    }
    private void MultiLineRay() {
        Vector3 screenPosition = Input.mousePosition;
        RaycastHit collisionPoint;
        Ray ray = cam.ScreenPointToRay(screenPosition);
        // Style is applied before the ray, so the current thickness and colour are set even when
        // the ray misses.
        UpdateMultiLine();
        if (Physics.Raycast(ray, out collisionPoint, 100f, 1 << LayerMask.NameToLayer("Model"))) {
            Vector3 collision = collisionPoint.point;
            // Create the node

            multiLineController.CalculateAndGenerate(collision);
        }
    }

    /// <summary>
    /// The dropdown value packs both settings: thickness = value % 3 + 1 (1 to 3) and colour =
    /// value / 3. For example, value 7 gives thickness 2 and colour 2.
    /// </summary>
    private void UpdateMultiLine() {
        int val = MultilineDropdown.value;
        int thick = ((val % 3) + 1);
        int col = (val / 3);

        multiLineController.ChangeMultiLineThickness(thick);
        multiLineController.ChangeMultiLineColour(col);
    }

    /// <summary>
    /// Same node-then-recalculate pattern as LineationRay, but under the plane-of-best-fit
    /// controller.
    /// </summary>
    private void BestFitRay() {
        Vector3 screenPosition = Input.mousePosition;
        RaycastHit collisionPoint;
        Ray ray = cam.ScreenPointToRay(screenPosition);

        if (Physics.Raycast(ray, out collisionPoint, 100f, 1 << LayerMask.NameToLayer("Model"))) {
            Vector3 collision = collisionPoint.point;
            // Create the node
            GameObject g = Instantiate(planeOfBestFitNodePrefab, collision, Quaternion.identity) as GameObject;
            g.transform.parent = planeOfBestFitController.transform;

            planeOfBestFitController.CalculateAndGenerate();
        }
    }

    /// <summary>
    /// AddRayToNormalsList also sets rayCastPos, so the marker goes at the hit point with that
    /// hit's normal; a miss leaves normals empty and creates nothing.
    /// </summary>
    private void PointRay() {
        Vector3 screenPosition = Input.mousePosition;
        AddRayToNormalsList(screenPosition);
        if (normals.Count > 0) {
            CreateMarker(rayCastPos, normals[0], rayCastPointPrefab);
        }
    }
    /// <summary>
    /// Same single ray as PointRay, but places the hotspot prefab, which leads CreateMarker to open
    /// the hotspot panel.
    /// </summary>
    private void Hotspot() {
        Vector3 screenPosition = Input.mousePosition;
        AddRayToNormalsList(screenPosition);
        if (normals.Count > 0) {
            CreateMarker(rayCastPos, normals[0], hotspotPrefab);
        }
    }

    /// <summary>
    /// Adds a node under rulerController and also passes the hit point straight to the controller.
    /// </summary>
    private void Ruler() {
        Vector3 screenPosition = Input.mousePosition;
        RaycastHit collisionPoint;
        Ray ray = cam.ScreenPointToRay(screenPosition);

        if (Physics.Raycast(ray, out collisionPoint, 100f, 1 << LayerMask.NameToLayer("Model"))) {
            Vector3 collision = collisionPoint.point;
            // Create the node
            GameObject g = Instantiate(planeOfBestFitNodePrefab, collision, Quaternion.identity) as GameObject;
            g.transform.parent = rulerController.transform;

            rulerController.CalculateAndGenerate(collision);
        }
    }

    /// <summary>
    /// Text labels take a different route: CreateLabel instead of CreateMarker.
    /// </summary>
    private void TextRay() {
        Vector3 screenPosition = Input.mousePosition;
        AddRayToNormalsList(screenPosition);
        if (normals.Count > 0) {
            CreateLabel(rayCastPos, normals[0]);
        }
    }


    /// <summary>
    /// Fires nine rays on a 3x3 grid of spread-pixel steps. Relative to the cursor the order is
    /// (-s,-s), (0,-s), (s,-s), (s,0), (-s,0), (-s,s), (0,s), (s,s) and finally (0,0). Screen y
    /// points up here.
    /// </summary>
    private void MultipleRay() {
        // Grab the current position of the mouse
        Vector3 screenPosition = Input.mousePosition;

        // Fire out some rays
        // Shift left down and then fire five rays each spread point apart
        screenPosition.x -= spread;
        screenPosition.y -= spread;
        AddRayToNormalsList(screenPosition);
        screenPosition.x += spread;
        AddRayToNormalsList(screenPosition);
        screenPosition.x += spread;
        AddRayToNormalsList(screenPosition);
        screenPosition.y += spread;
        AddRayToNormalsList(screenPosition);
        screenPosition.x -= spread;
        // Shift two to the left
        screenPosition.x -= spread;
        AddRayToNormalsList(screenPosition);
        // Shift one up
        screenPosition.y += spread;
        // Fire ray
        AddRayToNormalsList(screenPosition);
        // Shift one right
        screenPosition.x += spread;
        // Fire ray
        AddRayToNormalsList(screenPosition);
        // Shift one right
        screenPosition.x += spread;
        AddRayToNormalsList(screenPosition);
        // Shift down
        screenPosition.x -= spread;
        screenPosition.y -= spread;
        // The centre ray is fired last, so rayCastPos is the centre hit when the centre hits, or
        // else the last grid point that did.
        AddRayToNormalsList(screenPosition);

        // The hit normals are summed and normalised, giving the direction of their average.
        // Normals from rays that missed are simply absent.
        Vector3 normal = Vector3.zero;
        foreach (Vector3 n in normals) {
            normal += n;
        }
        normal = normal.normalized;
        // No hit at all leaves normals empty and creates no marker.
        if (normals.Count > 0) {
            CreateMarker(rayCastPos, normal, rayCastPointPrefab);
        }
    }

    /// <summary>
    /// Places a marker using a normal smoothed from the mesh's vertex normals rather than the flat
    /// face normal.
    /// </summary>
    void NeighbourRay() {
        Vector3 screenPosition = Input.mousePosition;
        BarycentricFireRayToModel(screenPosition);
        if (normals.Count > 0) {
            CreateMarker(rayCastPos, normals[0], rayCastPointPrefab);
        }
    }

    void AddRayToNormalsList(Vector3 screenPos) {
        Vector3? normalData = FireRayToModel(screenPos);
        if (normalData != null) {
            normals.Add((Vector3)normalData);
        }
    }

    /// <summary>
    /// The ray uses Input.mousePosition through Camera.main against all layers, with no distance
    /// limit. It stops early, leaving normals empty, when the hit collider is not a MeshCollider or
    /// has no mesh.
    /// </summary>
    void BarycentricFireRayToModel(Vector3 screenPos) {
        RaycastHit hit;
        if (!Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit))
            return;
        MeshCollider meshCollider = hit.collider as MeshCollider;
        if (meshCollider == null || meshCollider.sharedMesh == null)
            return;
        Mesh mesh = meshCollider.sharedMesh;
        Vector3[] meshNormals = mesh.normals;
        int[] triangles = mesh.triangles;
        // Looks up the three vertex normals of the hit triangle; triangles holds three vertex
        // indices per triangle.
        Vector3 n0 = meshNormals[triangles[hit.triangleIndex * 3 + 0]];
        Vector3 n1 = meshNormals[triangles[hit.triangleIndex * 3 + 1]];
        Vector3 n2 = meshNormals[triangles[hit.triangleIndex * 3 + 2]];
        Vector3 baryCenter = hit.barycentricCoordinate;
        // Weights each vertex normal by its barycentric coordinate. At the triangle's centroid
        // each weight is 1/3, and at a vertex that vertex's normal is used alone.
        Vector3 interpolatedNormal = n0 * baryCenter.x + n1 * baryCenter.y + n2 * baryCenter.z;
        interpolatedNormal = interpolatedNormal.normalized;
        rayCastPos = hit.point;
        normals.Add(interpolatedNormal);
    }

    /// <summary>
    /// Returns the surface normal of a Model-layer hit within 100 units, or null on a miss. On a
    /// hit it also sets rayCastPos as a side effect.
    /// </summary>
    Vector3? FireRayToModel(Vector3 screenPos) {
        RaycastHit collisionPoint;
        Ray ray = cam.ScreenPointToRay(screenPos);
        //Casts the ray to only show the model
        if (Physics.Raycast(ray, out collisionPoint, 100f, 1 << LayerMask.NameToLayer("Model"))) {
            rayCastPos = collisionPoint.point;
            return collisionPoint.normal;
        }
        return null;
    }

    /// <summary>
    /// Instantiates a marker at the specified parameters and parses the feature and probe type to it
    /// </summary>
    /// <returns>The marker g.</returns>
    /// <param name="collisionPoint">Collision point.</param>
    /// <param name="normal">Normal.</param>
    /// <param name="prefab">Prefab.</param>
    public GameObject CreateMarker(Vector3 collisionPoint, Vector3 normal, GameObject prefab) {
        // Rotates the prefab so its -z axis lies along the surface normal.
        Quaternion rotation = Quaternion.FromToRotation(Vector3.back, normal);
        GameObject g = Instantiate(prefab, collisionPoint, rotation) as GameObject;
        PlaneData pd = g.GetComponent<PlaneData>();
        pd.SetProbeType(ProbeType.probe);
        pd.SetRayCaster(this);
        // Point-type probes take their feature from the point/plane dropdown. Lineation uses the
        // same offset mapping as UpdateCreateProbe. Any other probe keeps the type already set on
        // PlaneData and the current ft.
        if (ProbeType.probe == Probe.BESTFITPLANE || ProbeType.probe == Probe.POINT || ProbeType.probe == Probe.MULTIPLE || ProbeType.probe == Probe.NEIGHBOUR) {
            ft = (FeatureType)PointPlaneDropdown.value;
            pd.SetFeatureType((FeatureType)PointPlaneDropdown.value);
        } else if (ProbeType.probe == Probe.LINEATION) {
            if (LineationDropdown.value == 9) {
                pd.SetFeatureType(FeatureType.OTHER);
            } else {
                pd.SetFeatureType((FeatureType)(LineationDropdown.value + (int)FeatureType.INTERSECTION));
            }
        }
        // Containers are assigned before Init, which may depend on them.
        pd.stereoNetContainer = stereoNetContainer;
        pd.ListOfSamples = ListOfSamples;
        pd.Init();
        g.transform.parent = sampleOrder.transform;
        sampleOrder.samples.Add(g);
        // Create the sample and allow user to change the feature

        if (ProbeType.probe == Probe.TEXTLABEL) {
            samplePanelInstance = (GameObject)Instantiate(createSamplePanelPrefab);
            samplePanelInstance.transform.SetParent(UIOverlay.transform, false);
            samplePanelInstance.GetComponent<CreateSamplePanelBehaviour>().rayCast = g;
            samplePanelInstance.GetComponent<CreateSamplePanelBehaviour>().p = ProbeType.probe;
            samplePanelInstance.GetComponent<CreateSamplePanelBehaviour>().fileChooser = fileChooser;
            samplePanelInstance.GetComponent<CreateSamplePanelBehaviour>().initialView = initialView;
        } else if (ProbeType.probe == Probe.HOTSPOT) {
            samplePanelInstance = (GameObject)Instantiate(createHotspotPanelPrefab);
            samplePanelInstance.transform.SetParent(UIOverlay.transform, false);
            samplePanelInstance.GetComponent<CreateSamplePanelBehaviour>().rayCast = g;
            samplePanelInstance.GetComponent<CreateSamplePanelBehaviour>().p = ProbeType.probe;
            samplePanelInstance.GetComponent<CreateSamplePanelBehaviour>().fileChooser = fileChooser;
            samplePanelInstance.GetComponent<CreateSamplePanelBehaviour>().initialView = initialView;

            samplePanelInstance.GetComponent<CreateSamplePanelBehaviour>().HotspotPanel = HotspotPanel;
            samplePanelInstance.GetComponent<CreateSamplePanelBehaviour>().HotspotTextPanel = HotspotTextPanel;
            samplePanelInstance.GetComponent<CreateSamplePanelBehaviour>().HotspotAudioPanel = HotspotAudioPanel;
            samplePanelInstance.GetComponent<CreateSamplePanelBehaviour>().CreateSample(ft);
        } else {
            samplePanelInstance = (GameObject)Instantiate(createSamplePrefab);
            samplePanelInstance.GetComponent<CreateSampleBehaviour>().rayCast = g;
            samplePanelInstance.GetComponent<CreateSampleBehaviour>().p = ProbeType.probe;
            samplePanelInstance.GetComponent<CreateSampleBehaviour>().CreateSample(ft);
        }
        // Registers the new sample with the toggle list, passing false only for lineations.
        toggleController.AddSample(ProbeType.probe != Probe.LINEATION);
        normals = new List<Vector3>();
        return g;
    }
    /// <summary>
    /// Instantiates a best fit circle
    /// </summary>
    /// <returns>The best fit circle.</returns>
    /// <param name="normal">Normal.</param>
    public GameObject CreateBestFitCircle(Vector3 normal) {
        // Best-fit circles map +z onto the normal, unlike markers, which map -z, and they are
        // placed at the world origin.
        Quaternion rotation = Quaternion.FromToRotation(Vector3.forward, normal);
        GameObject g = Instantiate(bestFitCirclePrefab, Vector3.zero, rotation) as GameObject;
        PlaneData pd = g.GetComponent<PlaneData>();
        pd.SetProbeType(Probe.BESTFITCIRCLE);
        pd.SetRayCaster(this);
        pd.stereoNetContainer = stereoNetContainer;
        pd.ListOfSamples = ListOfSamples;
        toggleController.AddSample(true);
        pd.Init();
        // The sibling index is set while g has no parent yet, and the parent is assigned on the
        // next line.
        g.transform.SetSiblingIndex(SampleButtonIndexChooser.Instance.GetSiblingSlotIndex(pd, true));
        g.transform.parent = sampleOrder.transform;
        sampleOrder.samples.Add(g);
        samplePanelInstance = (GameObject)Instantiate(createSamplePrefab);
        samplePanelInstance.GetComponent<CreateSampleBehaviour>().rayCast = g;
        samplePanelInstance.GetComponent<CreateSampleBehaviour>().p = Probe.BESTFITCIRCLE;
        // ft is whatever the last probe left, because this method does not set it.
        samplePanelInstance.GetComponent<CreateSampleBehaviour>().CreateSample(ft);
        normals = new List<Vector3>();
        // Best-fit circles' sample buttons are drawn black.
        pd.sb.SetColour(new Color(0.0f, 0.0f, 0.0f));
        return g;
    }

    /// <summary>
    /// Repeats CreateBestFitCircle for each normal. samplePanelInstance ends up holding only the
    /// last panel created.
    /// </summary>
    public void CreateBestFitCircles(Vector3[] normalsInput) {
        foreach (Vector3 n in normalsInput) {
            Vector3[] dirs = { Vector3.forward, -Vector3.forward, Vector3.right, -Vector3.right, Vector3.up, -Vector3.up };
            Quaternion rotation = Quaternion.FromToRotation(Vector3.forward, n);
            GameObject g = Instantiate(bestFitCirclePrefab, Vector3.zero, rotation) as GameObject;
            PlaneData pd = g.GetComponent<PlaneData>();
            pd.SetProbeType(Probe.BESTFITCIRCLE);
            pd.SetRayCaster(this);
            pd.stereoNetContainer = stereoNetContainer;
            pd.ListOfSamples = ListOfSamples;
            toggleController.AddSample(true);
            pd.Init();
            g.transform.SetSiblingIndex(SampleButtonIndexChooser.Instance.GetSiblingSlotIndex(pd, true));
            g.transform.parent = sampleOrder.transform;
            sampleOrder.samples.Add(g);
            samplePanelInstance = (GameObject)Instantiate(createSamplePrefab);
            samplePanelInstance.GetComponent<CreateSampleBehaviour>().rayCast = g;
            samplePanelInstance.GetComponent<CreateSampleBehaviour>().p = Probe.BESTFITCIRCLE;

            samplePanelInstance.GetComponent<CreateSampleBehaviour>().CreateSample(ft);
            normals = new List<Vector3>();
            pd.sb.SetColour(new Color(0.0f, 0.0f, 0.0f));
        }
    }

    /// <summary>
    /// Instantiates a label
    /// </summary>
    /// <returns>The label.</returns>
    /// <param name="collisionPoint">Collision point.</param>
    /// <param name="normal">Normal.</param>
    public GameObject CreateLabel(Vector3 collisionPoint, Vector3 normal) {
        // Builds a text label at the hit point and opens the label panel, preloaded with the
        // current size and colour dropdown values.
        Quaternion rotation = Quaternion.FromToRotation(Vector3.back, normal);
        GameObject g = Instantiate(textAnnotationPrefab, collisionPoint, rotation) as GameObject;
        PlaneData pd = g.GetComponent<PlaneData>();
        pd.SetProbeType(Probe.TEXTLABEL);
        pd.SetRayCaster(this);
        int sizeVal = TextlabelSizeDropdown.value;
        int colValue = TextLabelColourDropdown.value;
        pd.stereoNetContainer = stereoNetContainer;
        pd.ListOfSamples = ListOfSamples;
        pd.Init();
        g.transform.parent = sampleOrder.transform;
        sampleOrder.samples.Add(g);
        samplePanelInstance = (GameObject)Instantiate(createSamplePanelPrefab);
        samplePanelInstance.transform.SetParent(UIOverlay.transform, false);
        CreateSamplePanelBehaviour csp = samplePanelInstance.GetComponent<CreateSamplePanelBehaviour>();
        csp.fileChooser = fileChooser;
        csp.initialView = initialView;
        csp.rayCast = g;
        csp.p = Probe.TEXTLABEL;
        // The colour dropdown index is offset by 22 before being passed to the panel.
        csp.colour = colValue + 22;
        csp.size = sizeVal;
        csp.LabelColourDropdown = TextLabelColourDropdown;
        csp.LabelSizeDropdown = TextlabelSizeDropdown;
        // Labels are registered with false, like hotspots and multilines.
        toggleController.AddSample(false);
        normals = new List<Vector3>();
        return g;
    }

    /// <summary>
    /// Only used/called when we are loading from a save file
    /// </summary>
    /// <param name="g">The game object</param>
    public void CreateMarkerFromObject(GameObject g) {
        // Wires an existing object as a multiline sample coloured with MLCol. Init runs before the
        // feature type is set.
        PlaneData pd = g.GetComponent<PlaneData>();
        pd.SetProbeType(ProbeType.probe);
        pd.SetRayCaster(this);
        pd.stereoNetContainer = stereoNetContainer;
        pd.ListOfSamples = ListOfSamples;
        pd.Init();
        pd.SetFeatureType(FeatureType.MULTILINE, MLCol, Probe.MULTILINE);
        g.transform.parent = sampleOrder.transform;
        sampleOrder.samples.Add(g);
        // A sample object is instantiated and wired, but CreateSample is not called on it here.
        samplePanelInstance = (GameObject)Instantiate(createSamplePrefab);
        samplePanelInstance.GetComponent<CreateSampleBehaviour>().rayCast = g;
        samplePanelInstance.GetComponent<CreateSampleBehaviour>().p = ProbeType.probe;
        toggleController.AddSample(false);
        normals = new List<Vector3>();
    }

    public void SetMLCol(Color c) {
        MLCol = c;
    }

    /// <summary>
    /// This is a new method of creating a marker to facilitate loading saved file easier
    /// 
    /// </summary>
    /// <param name="position">Position.</param>
    /// <param name="rotation">Rotation.</param>
    /// <param name="localScale">Local scale.</param>
    /// <param name="featureType">Feature type.</param>
    /// <param name="probeType">Probe type.</param>
    public GameObject CreateCompletedMarker(Vector3 position, Quaternion rotation, Vector3 localScale, FeatureType featureType, Probe probeType, Vector3 measurementPos, string measurementText) {
        // Rebuilds a saved ruler: always uses rulerPrefab and restores the ruler graphic's scale,
        // measurement position and text. The localScale parameter is applied to the ruler graphic,
        // not to g.
        GameObject prefab = rulerPrefab;
        GameObject g = Instantiate(prefab, position, rotation) as GameObject;
        PlaneData pd = g.GetComponent<PlaneData>();

        pd.stereoNetContainer = stereoNetContainer;
        pd.SetProbeType(probeType);
        pd.SetRayCaster(this);
        pd.ListOfSamples = ListOfSamples;
        // Set the ruler values
        pd.rulerVectorGraphic.transform.localScale = localScale;
        pd.rulerMeasurementGraphic.transform.position = measurementPos;
        pd.annotationLabel.text = measurementText;
        g.transform.parent = sampleOrder.transform;
        sampleOrder.samples.Add(g);
        pd.Init();
        CreateSamplePanelBehaviour.SetTypes(featureType, g, probeType);
        toggleController.AddSample(false);
        return g;
    }

    /// <summary>
    /// Rebuilds a saved marker. Plane-of-best-fit points and lineations get their own prefabs, and
    /// every other probe uses the ray-cast point prefab.
    /// </summary>
    public GameObject CreateCompletedMarker(Vector3 position, Quaternion rotation, Vector3 localScale, FeatureType featureType, Probe probeType) {
        GameObject prefab = rayCastPointPrefab;
        switch (probeType) {
            case Probe.BESTFITPLANE:
                prefab = pbfPointPrefab;
                break;
            case Probe.LINEATION:
                prefab = lineationPrefab;
                break;
        }

        GameObject g = Instantiate(prefab, position, rotation) as GameObject;
        // Here the saved scale goes on the root object, and the feature type is set before Init.
        g.transform.localScale = localScale;
        PlaneData pd = g.GetComponent<PlaneData>();
        pd.stereoNetContainer = stereoNetContainer;
        pd.SetProbeType(probeType);
        pd.ListOfSamples = ListOfSamples;
        g.transform.parent = sampleOrder.transform;
        sampleOrder.samples.Add(g);
        pd.SetFeatureType(featureType);
        pd.Init();
        CreateSamplePanelBehaviour.SetTypes(featureType, g, probeType);
        toggleController.AddSample(probeType != Probe.LINEATION);
        return g;
    }

    /// <summary>
    /// Rebuilds a saved best-fit circle; its sample button is set to mid grey.
    /// </summary>
    public GameObject CreateCompletedBestFitCircle(Vector3 position, Quaternion rotation, Color c) {
        GameObject g = Instantiate(bestFitCirclePrefab, position, rotation) as GameObject;
        PlaneData pd = g.GetComponent<PlaneData>();
        pd.stereoNetContainer = stereoNetContainer;
        pd.SetProbeType(Probe.BESTFITCIRCLE);
        pd.ListOfSamples = ListOfSamples;
        g.transform.parent = sampleOrder.transform;
        sampleOrder.samples.Add(g);
        pd.Init();
        pd.sb.SetColour(new Color(0.3f, 0.3f, 0.3f));
        CreateSamplePanelBehaviour.SetTypes(FeatureType.BESTFITCIRCLE, g, Probe.BESTFITCIRCLE);
        toggleController.AddSample(true);
        return g;
    }

    /// <summary>
    /// Rebuilds a saved label. It gets no stereonet container, and the saved colour goes onto the
    /// annotation text before Init.
    /// </summary>
    public GameObject CreateCompletedLabel(Vector3 position, Quaternion rotation, Color colour, string label, int fontSize) {
        GameObject g = Instantiate(textAnnotationPrefab, position, rotation) as GameObject;
        PlaneData pd = g.GetComponent<PlaneData>();
        pd.stereoNetContainer = null;
        pd.SetProbeType(Probe.TEXTLABEL);
        pd.ListOfSamples = ListOfSamples;
        pd.annotationLabel.color = colour;
        g.transform.parent = sampleOrder.transform;
        sampleOrder.samples.Add(g);
        pd.Init();
        toggleController.AddSample(false);
        CreateSamplePanelBehaviour.SetLabelFeatures(colour, g, label, fontSize);
        return g;
    }

    /// <summary>
    /// Rebuilds a saved hotspot. Its content is loaded from url only when that file exists;
    /// otherwise the hotspot is still created and named, but without content.
    /// </summary>
    public GameObject CreateCompletedHotspot(Vector3 position, Quaternion rotation, string url) {
        GameObject g = Instantiate(hotspotPrefab, position, rotation) as GameObject;
        PlaneData pd = g.GetComponent<PlaneData>();
        pd.stereoNetContainer = null;
        pd.SetProbeType(Probe.HOTSPOT);
        pd.ListOfSamples = ListOfSamples;
        pd.SetUrl(url);
        pd.SetHotspotPanel(HotspotPanel);
        pd.SetHotspotTextPanel(HotspotTextPanel);
        pd.SetHotspotAudioPanel(HotspotAudioPanel);

        string txt;
        // The display name is the file name after the last slash, without its extension:
        // "media/site/photo.png" gives "photo". A path without a slash, including one using only
        // backslashes, is named "Hotspot".
        int i = url.LastIndexOf(SLASH);
        if (i > -1) {
            txt = System.IO.Path.GetFileNameWithoutExtension(url.Substring(i + 1));
        } else {
            txt = "Hotspot";
        }

        if (url != string.Empty && url != null && System.IO.File.Exists(url)) {
            // The extension decides, in any case: ".txt" loads text, ".wav" loads audio, and
            // anything else is loaded as an image.
            if (url.EndsWith(".txt", StringComparison.OrdinalIgnoreCase)) {
                string textString = CreateSamplePanelBehaviour.TextToString(url);
                pd.SetHotspotText(textString);
            } else if (url.EndsWith(".wav", StringComparison.OrdinalIgnoreCase)) {
                pd.SetHotspotAudio(url);
            } else {
                Texture2D theTex = CreateSamplePanelBehaviour.ImageToTex(url);
                pd.SetHotspotTexture(theTex);
            }
        }
        g.transform.parent = sampleOrder.transform;
        sampleOrder.samples.Add(g);
        pd.Init();
        toggleController.AddSample(false);
        CreateSamplePanelBehaviour.SetHotspotFeatures(url, g, txt);
        return g;
    }

    /// <summary>
    /// Registers an already-built multiline object as a sample and hands it to the panel with its
    /// colour.
    /// </summary>
    public GameObject CreateCompletedMultiLine(GameObject g, Color c) {
        PlaneData pd = g.GetComponent<PlaneData>();
        pd.stereoNetContainer = null;
        pd.SetProbeType(Probe.MULTILINE);
        pd.ListOfSamples = ListOfSamples;
        g.transform.parent = sampleOrder.transform;
        sampleOrder.samples.Add(g);
        pd.Init();
        toggleController.AddSample(false);
        CreateSamplePanelBehaviour.SetMulti(g, c);
        return g;
    }

    /// <summary>
    /// Sets the chooser up for opening files with the given extension. callbackYes closes the
    /// chooser and stores the name only if the file exists; callbackNo only closes it.
    /// </summary>
    public string OpenLoadDialog(string extension) {
        fileChooser.setup(FileChooser.OPENSAVE.OPEN, extension);
        string fn = string.Empty;
        fileChooser.callbackYes = delegate (string filename) {
            fileChooser.gameObject.SetActive(false);
            if (System.IO.File.Exists(filename)) {
                fn = filename;
            } else {
                Debug.Log("The file does not exist: " + filename);
            }
        };
        fileChooser.callbackNo = delegate () {
            fileChooser.gameObject.SetActive(false);
        };
        // Returns fn as it stands when this method returns; the callbacks write to fn only when
        // they run.
        return fn;
    }

    public void EditSampleButton() {
        // Acts only when a sample button is selected and its toggle is on.
        if (sbSelected != null && sbSelected.GetComponent<Toggle>().isOn) {
            sbSelected.EditTextLabel();
        }
    }

    public void ChangeSampleButton() {
        if (sbSelected != null && sbSelected.GetComponent<Toggle>().isOn) {
            sbSelected.ChangeFeatureType();
        }
    }

    /// <summary>
    /// Reads x as trend and y as plunge and turns each pair into L, M and N components with the
    /// formulas below. It returns a unit pole vector and logs the intermediate values.
    /// </summary>
    public Vector3 BerryBFC(List<Vector2> samples) {
        int n = samples.Count;
        List<float> trend = new List<float>();
        List<float> plunge = new List<float>();
        foreach (Vector2 v in samples) {
            trend.Add(v.x);
            plunge.Add(v.y);
        }
        List<float> XL = new List<float>();
        List<float> XM = new List<float>();
        List<float> XN = new List<float>();
        Debug.Log("Plunge, Trend, L, M, N");
        for (int i = 0; i < n; i++) {
            XL.Add((float)(Math.Cos(plunge[i] * MathUtils.DEG_TO_RAD) * Math.Cos(trend[i] * MathUtils.DEG_TO_RAD)));
            XM.Add((float)(Math.Sin(plunge[i] * MathUtils.DEG_TO_RAD) * Math.Cos(trend[i] * MathUtils.DEG_TO_RAD)));
            XN.Add((float)(-Math.Sin(trend[i] * MathUtils.DEG_TO_RAD)));
            Debug.Log(trend[i] + ", " + plunge[i] + ",      " + XL[i] + ", " + XM[i] + ", " + XN[i]);
        }
        float LM_TOTAL = 0;
        float MN_TOTAL = 0;
        float LN_TOTAL = 0;
        float LL_TOTAL = 0;
        float MM_TOTAL = 0;
        Debug.Log("LM, MN, LN, LL, MM");
        // Accumulates the sums of products needed for the normal equations; the N·N sum is not
        // needed.
        for (int i = 0; i < n; i++) {
            LM_TOTAL += XL[i] * XM[i];
            MN_TOTAL += XM[i] * XN[i];
            LN_TOTAL += XL[i] * XN[i];
            LL_TOTAL += XL[i] * XL[i];
            MM_TOTAL += XM[i] * XM[i];
            Debug.Log((XL[i] * XM[i]) + ", " + (XM[i] * XN[i]) + ", " + (XL[i] * XN[i]) + ", " + (XL[i] * XL[i]) + ", " + (XM[i] * XM[i]));
        }
        
        Debug.Log("total: " + LM_TOTAL + ", " + MN_TOTAL + ", " + LN_TOTAL + ", " + LL_TOTAL + ", " + MM_TOTAL );

        // coA and coB are the least-squares a and b for a·L + b·M + N ≈ 0 across all samples,
        // solved by Cramer's rule with determinant LL·MM − LM². With fewer than two samples that
        // determinant is 0, and float division then gives NaN or infinity instead of throwing.
        float coA = (LM_TOTAL * MN_TOTAL - LN_TOTAL * MM_TOTAL) / (LL_TOTAL * MM_TOTAL - LM_TOTAL * LM_TOTAL);
        Debug.Log("A: " + coA);
        float coB = (LM_TOTAL * LN_TOTAL - MN_TOTAL * LL_TOTAL) / (LL_TOTAL * MM_TOTAL - LM_TOTAL * LM_TOTAL);
        Debug.Log("B: " + coB);
        float calc = 1 + coA * coA + coB * coB;
        // Normalises (a, b, 1) and flips its sign: L² + M² + N² = N²(a² + b² + 1) = 1, and N is
        // always negative.
        float XN_POLE = -1.0f / (float)Math.Sqrt(calc);
        Debug.Log("XNPOLE: " + XN_POLE);
        float XL_POLE = coA * XN_POLE;
        Debug.Log("XLPOLE: " + XL_POLE);
        float XM_POLE = coB * XN_POLE;
        Debug.Log("XMPOLE: " + XM_POLE);
        // The plunge is positive because N is negative: N = -0.5 gives asin of -30°, so a plunge
        // of 30. The plunge and trend are only logged; the returned vector holds the components.
        float PLUNGE_POLE = -(float)(Math.Asin(XN_POLE) * MathUtils.RAD_TO_DEG);
        float TREND_POLE = BerryRT(XL_POLE, XM_POLE);
        Debug.Log("T1: " + PLUNGE_POLE);
        Debug.Log("T2: " + TREND_POLE);
        return new Vector3(XL_POLE, XM_POLE, XN_POLE);
    }

    /// <summary>
    /// Turns the L and M components into an angle in degrees. XL &gt; 0 yields −90 to 90, so
    /// negative trends are possible: XL = 1, XM = −1 gives −45 rather than 315. XL &lt; 0 adds 180:
    /// XL = −1, XM = 1 gives 135. XL = 0 gives 270 when XM &lt; 0, otherwise 90.
    /// </summary>
    public float BerryRT(float XL, float XM) {
        // Atan alone covers only −90 to 90, so the quadrant is chosen from the sign of XL. Zero XL
        // is handled separately so there is no division by zero.
        float TREND_POLE = 0;
        if (XL < 0) {
            TREND_POLE = 180.0f + (float)(Math.Atan(XM / XL) * MathUtils.RAD_TO_DEG);
        } else if (XL > 0) {
            TREND_POLE = (float)(Math.Atan(XM / XL) * MathUtils.RAD_TO_DEG);
        } else {
            if (XM < 0) {
                TREND_POLE = 270;
            }
            if (XM >= 0) {
                TREND_POLE = 90;
            }
        }
        return TREND_POLE;
    }
}
