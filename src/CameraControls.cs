using System;
using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Runtime.InteropServices;
using System.Linq;

//This script gives 6 degrees of freedom to the camera based on mouse/keyboard inputs.
//This script is primarily used to provide the 3D navigation of AstroTerrain.  In addition,
//3D navigation inputs are turned off when the mouse is on top of GUI buttons, or when certain
//GUI panels are active.  

public class CameraControls : MonoBehaviour
{
    //These variables are not visible in the editor, but they store whether key and mouse controls are on or off
    public static bool keyControlsEnabled = true;
    public static bool mouseControlsEnabled = true;
    public static bool canCreateSamples = true;
    public static bool canZoom = true;

    //Default sensitivities for mouse movement. These work fine when the styro-net panel is active, but it may be desireable to play around with these.
    public float defaultTranslationSpeed = 8f;
    public float defaultRotationSpeed = 400f;
    public float defaultZoomSpeed = 5f;

    //The keyspeed multipler is used to adjust the keyboard sensitivities
    private int rotationSpeedScale = 25;

    //Pan the camera around this point.  Similar to UnityEditor scene controls.
    public Vector3 lerpTarget;

    //Whether the camera is moving towards the lerp target
    public bool lerping = false;

    //Interpolation factor used when lerping
    public float lerpValue;

    //The camera controlled by these inputs.  This is also the same camera in the main editor view. 
    //This is also the free flier camera controlled by gyroscopic inputs from the handheld device.
    public GameObject cam;

    //Varables to control mouse sensitivity input variables
    public float mouseTranslationSpeed;
    public float mouseRotationSpeed;
    public float mouseZoomSpeed;
    public Slider mouseNavigationSensitivity;
    public Slider mouseZoomSensitivity;
    public Slider keyNavigationSensitivity;
    public Slider keyZoomSensitivity;
    public Toggle mouseSensitivityToggle;
    public Toggle keySensitivityToggle;      //Store whether the user manually toggle sensitivities
    private bool manualToggle = false;

    //Used to turn camera movement off when the mouse is over a GUI element or when certain panels are open
    public GameObject UIOverlay;
    public GameObject fileDialog;
    public GameObject initialView;
    public GameObject HotspotPanel;
    public GameObject[] panels;

    //The styro-net and the stryo-net camera point. The camera pointer needs to move on this graph as the camera pans around.
    public GameObject stereoNetContainer;
    public GameObject stereoNetCamPoint;

    //Navigation stays off until the 3D tile has been read in
    public static bool ready = false;

    //Turns off gui inputs when the mouse is hovering over clickable GUI elements
    public static bool overGui = false;

    // Text to display trend and plunge
    public Text poleToPlaneText;
    public Text dipText;
    public Text dirText;

    public bool rotating = false;
    public bool panning = false;

    //For updating the controls instructions
    public SettingsMenu settingsController;

    private KeyCode rotateUp;
    private KeyCode rotateDown;
    private KeyCode rotateLeft;
    private KeyCode rotateRight;
    private KeyCode rotateClockwise;
    private KeyCode rotateAnticlockwise;
    private KeyCode zoomIn;
    private KeyCode zoomOut;
    private KeyCode panLeft;
    private KeyCode panRight;
    private KeyCode panUp;
    private KeyCode panDown;

    //Stores an x,y position so that the camera icon on the stryonet can be updated
    private float camUIx;
    private float camUIy;
    private float radiusOfStereoNet;
    private bool windowsBuild;

    //Used when lerping
    public Vector3 zoomLerpTarget;

    //Used to convert the mouse position to canvas coordinates
    public CanvasScaler canvasScaler;

    private float zoomMod = 1f;
    private Color semiTrans = new Color(1f, 1f, 1f, 0.3f);

    private void Start()
    {
        rotating = false;
        panning = false;
        radiusOfStereoNet = stereoNetContainer.GetComponent<RectTransform>().sizeDelta.x / 2.0f;
        UpdatePlungeTrend();

        //Added this just so the cam doesn't start lerping to 0 on windows
        zoomLerpTarget = cam.transform.localPosition;

        // Add mouse navigation sensivitiy handler
        mouseNavigationSensitivity.onValueChanged.AddListener(delegate { SetSensitivity(mouseNavigationSensitivity.value); });
        // The listener is added before the saved value is restored so that assigning value runs
        // SetSensitivity and derives the speeds. Slider raises onValueChanged only when the value
        // actually changes, so a saved value equal to the slider's current one leaves the speeds
        // as they were.
        if (PlayerPrefs.HasKey("mouseNavigationSensitivity"))
        {
            mouseNavigationSensitivity.value = PlayerPrefs.GetFloat("mouseNavigationSensitivity");
        }

        // Add mouse zoom sensitivity handler
        mouseZoomSensitivity.onValueChanged.AddListener(delegate { SetZoomSensitivity(mouseZoomSensitivity.value); });
        if (PlayerPrefs.HasKey("mouseZoomSensitivity"))
            mouseZoomSensitivity.value = PlayerPrefs.GetFloat("mouseZoomSensitivity");

        // Setup saved key sensitivities, if present
        if (PlayerPrefs.HasKey("keyZoomSensitivity"))
            keyZoomSensitivity.value = PlayerPrefs.GetFloat("keyZoomSensitivity");
        if (PlayerPrefs.HasKey("keyNavigationSensitivity"))
            keyNavigationSensitivity.value = PlayerPrefs.GetFloat("keyNavigationSensitivity");

        // Key sensitivities are restored before their save listeners exist, so loading them does
        // not write them back. Update reads these slider values directly every frame, so nothing
        // needs deriving here.
        keyZoomSensitivity.onValueChanged.AddListener(delegate { PlayerPrefs.SetFloat("keyZoomSensitivity", keyZoomSensitivity.value); });
        keyNavigationSensitivity.onValueChanged.AddListener(delegate { PlayerPrefs.SetFloat("keyNavigationSensitivity", keyNavigationSensitivity.value); });

        // The "keyControls" marker decides whether the individual bindings are read. A missing
        // binding would come back from GetInt as 0, which is KeyCode.None.
        if (PlayerPrefs.HasKey("keyControls"))
        {
            SetKeyControls((KeyCode)PlayerPrefs.GetInt("rotUp"),
                (KeyCode)PlayerPrefs.GetInt("rotDown"),
                (KeyCode)PlayerPrefs.GetInt("rotLeft"),
                (KeyCode)PlayerPrefs.GetInt("rotRight"),
                (KeyCode)PlayerPrefs.GetInt("rotCW"),
                (KeyCode)PlayerPrefs.GetInt("rotAntiCW"),
                (KeyCode)PlayerPrefs.GetInt("zoomIn"),
                (KeyCode)PlayerPrefs.GetInt("zoomOut"),
                (KeyCode)PlayerPrefs.GetInt("panL"),
                (KeyCode)PlayerPrefs.GetInt("panR"),
                (KeyCode)PlayerPrefs.GetInt("panU"),
                (KeyCode)PlayerPrefs.GetInt("panD"));
        }
        else
        {
            // Set default control keys if no saved keys are setup
            SetToDefaultKeyControls();
        }

        mouseSensitivityToggle.onValueChanged.AddListener(delegate { ToggleMouseOrKeyboardSensitivity(true); });
        keySensitivityToggle.onValueChanged.AddListener(delegate { ToggleMouseOrKeyboardSensitivity(false); });

    }

    public void SetKeyControls(KeyCode rotUp, KeyCode rotDown, KeyCode rotLeft, KeyCode rotRight, KeyCode rotCW, KeyCode rotAntiCW, KeyCode zmIn, KeyCode zmOut, KeyCode panL, KeyCode panR, KeyCode panU, KeyCode panD)
    {
        this.rotateUp = rotUp;
        PlayerPrefs.SetInt("rotUp", (int)rotateUp);
        this.rotateDown = rotDown;
        PlayerPrefs.SetInt("rotDown", (int)rotateDown);
        this.rotateLeft = rotLeft;
        PlayerPrefs.SetInt("rotLeft", (int)rotateLeft);
        this.rotateRight = rotRight;
        PlayerPrefs.SetInt("rotRight", (int)rotateRight);
        this.rotateClockwise = rotCW;
        PlayerPrefs.SetInt("rotCW", (int)rotateClockwise);
        this.rotateAnticlockwise = rotAntiCW;
        PlayerPrefs.SetInt("rotAntiCW", (int)rotateAnticlockwise);

        this.zoomIn = zmIn;
        PlayerPrefs.SetInt("zoomIn", (int)zoomIn);
        this.zoomOut = zmOut;
        PlayerPrefs.SetInt("zoomOut", (int)zoomOut);

        this.panLeft = panL;
        PlayerPrefs.SetInt("panL", (int)panLeft);
        this.panRight = panR;
        PlayerPrefs.SetInt("panR", (int)panRight);
        this.panUp = panU;
        PlayerPrefs.SetInt("panU", (int)panUp);
        this.panDown = panD;
        PlayerPrefs.SetInt("panD", (int)panDown);

        // This marker is what makes Start restore these twelve bindings on the next launch.
        PlayerPrefs.SetString("keyControls", "custom");

        // Update instructions panel
        KeyCode[] keys = new KeyCode[] { rotateUp, rotateDown, rotateLeft, rotateRight, rotateClockwise, rotateAnticlockwise, zoomIn, zoomOut, panLeft, panRight, panUp, panDown };
        settingsController.SetInstructionsText(keys);
        settingsController.SetCustomControlsMessage();
    }

    public void SetToDefaultKeyControls()
    {
        this.rotateUp = KeyCode.W;
        this.rotateDown = KeyCode.S;
        this.rotateLeft = KeyCode.A;
        this.rotateRight = KeyCode.D;
        this.rotateClockwise = KeyCode.E;
        this.rotateAnticlockwise = KeyCode.Q;

        this.zoomIn = KeyCode.Equals;
        this.zoomOut = KeyCode.Minus;

        this.panLeft = KeyCode.LeftArrow;
        this.panRight = KeyCode.RightArrow;
        this.panUp = KeyCode.UpArrow;
        this.panDown = KeyCode.DownArrow;

        // Removing only the marker is enough: the per-key entries stay stored but are ignored
        // until SetKeyControls runs again.
        PlayerPrefs.DeleteKey("keyControls");
    }

    //Use the sensitivity slider inputs to set different mouse sensitivities 
    void SetSensitivity(float s)
    {
        // Sensitivity is piecewise linear and continuous at s = 6. Up to 6 it scales as s/6
        // (3s/18) times the default, so s = 3 gives 200 for rotation. Above 6 it rises as (11s/6 −
        // 10) times the default, so s = 12 gives 12 × 400 = 4800. At s = 6 both branches give
        // exactly the default, and s = 0 gives zero speed.
        if (s <= 6)
        {
            // Values for minimum sensitivity
            mouseRotationSpeed = 3 * s / 18 * defaultRotationSpeed;
            mouseTranslationSpeed = 3 * s / 18 * defaultTranslationSpeed;
        }
        else
        {
            // Values for maximum sensitivity
            mouseRotationSpeed = ((11 * s) / 6) * defaultRotationSpeed - 10 * defaultRotationSpeed;
            mouseTranslationSpeed = ((11 * s) / 6) * defaultTranslationSpeed - 10 * defaultTranslationSpeed;
        }

        // Save navigation sensitivity
        PlayerPrefs.SetFloat("mouseNavigationSensitivity", mouseNavigationSensitivity.value);
    }

    void SetZoomSensitivity(float s)
    {
        // Same curve as SetSensitivity. With the default of 5, s = 6 gives 5 and s = 12 gives 60.
        if (s <= 6)
        {
            // Values for minimum sensitivity
            mouseZoomSpeed = 3 * s / 18 * defaultZoomSpeed;
        }
        else
        {
            // Values for maximum sensitivity
            mouseZoomSpeed = ((11 * s) / 6) * defaultZoomSpeed - 10 * defaultZoomSpeed;
        }

        // Save zoom sensitivity
        PlayerPrefs.SetFloat("mouseZoomSensitivity", mouseZoomSensitivity.value);
    }

    /// <summary>
    /// Any drag in progress is cancelled so it cannot fight the move to the target.
    /// </summary>
    public void SetLerpTarget(Vector3 target)
    {
        lerpTarget = target;
        lerping = true;
        panning = false;
        rotating = false;
    }

    void zoomLerp()
    {
        cam.transform.localPosition = Vector3.Lerp(cam.transform.localPosition, zoomLerpTarget, lerpValue);
    }

    // Update is called once per frame
    void Update()
    {
        //Don't do anything until the unity executable has read in the 3D tile.
        if (!ready || Input.GetKey(KeyCode.LeftShift))
        {
            // Holding left Shift skips everything this frame, including the mouse-button release
            // handling at the end, so it ends any drag whose release would go unseen.
            rotating = false;
            panning = false;
            return;
        }

        //This can be set with SetLerpTarget
        if (lerping)
        {
            // A fixed factor each frame moves a fraction of the remaining distance. With lerpValue
            // 0.1, 90% of the gap remains after one frame. A factor of 0 never arrives and so
            // never clears lerping.
            transform.position = Vector3.Lerp(transform.position, lerpTarget, lerpValue);
            if (Vector3.Distance(transform.position, lerpTarget) < 0.001f)
            {
                lerping = false;
            }
        }
        
        //Added this because windows do not have the same behaviour as the others
        if (windowsBuild)
        {
            zoomLerp();
        }

        //If the mouse is not over a panel or a 3D navigation button, then overGui is set to false, and 3D navigation will work fine \ /
        overGui = false;
        // overGui is recomputed from false every frame. Each later check can only set it to true.
        foreach (Transform child in UIOverlay.transform)
        {
            RectTransform comp = child.GetComponent<RectTransform>();
            if (!comp.gameObject.activeInHierarchy)
            {
                continue;
            }
            // Transform.ToString() yields "name (type)", so these comparisons match the child
            // panels by GameObject name.
            if (child.ToString().Equals("FileDialog (UnityEngine.RectTransform)") || child.ToString().Equals("InitialView (UnityEngine.RectTransform)") || child.ToString().Equals("MissingPanel (UnityEngine.RectTransform)") )
            {
                overGui = true;
            }
            CalcTrendPlunge();
        }

        // Calculate if cursor is on the right control panel.
        // Build the rectangle that holds the panel.
        Rect panel = new Rect(0, 40, 470, 275);
        Vector2 inputPosition = Input.mousePosition; // Converts a Vector3 to a Vector 2  
                                                     // Convert screen coordinates to canvas coordinates, for finding the right panel.
        inputPosition.x /= Screen.width;
        inputPosition.y /= Screen.height;

        // Scales pixels to canvas reference units so the fixed panel rectangle holds at any
        // resolution. With a 3840×2160 screen and a 1920×1080 reference, the pixel (940, 100)
        // becomes (470, 50), which is on the panel's right edge.
        inputPosition.x *= canvasScaler.referenceResolution.x;
        inputPosition.y *= canvasScaler.referenceResolution.y;

        // Check if it's outside the panel and disable sampling if so
        if (!panel.Contains(inputPosition))
        {
            // Outside this rectangle, navigation and sampling are both blocked, not just sampling.
            overGui = true;
            RayCaster.readyToSample = false;
        }


        if (Input.GetMouseButton(0))
        {
            PointerEventData pointer = new PointerEventData(EventSystem.current);
            pointer.position = Input.mousePosition;
            List<RaycastResult> raycastResults = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointer, raycastResults);
            if (raycastResults.Count > 0)
            {
                foreach (RaycastResult result in raycastResults)
                {
                    // Any UI hit under a left click blocks navigation, unless its grandparent is
                    // named "TextAnnotationMarker(Clone)".
                    if (result.gameObject.transform.parent?.parent?.name != "TextAnnotationMarker(Clone)")
                    {
                        overGui = true;
                        break;
                    }
                }
            }
        }
        else if (!initialView.gameObject.activeInHierarchy && !fileDialog.gameObject.activeInHierarchy && !HotspotPanel.gameObject.activeInHierarchy)
        {
            // Sampling is re-enabled only on frames with no left button held and none of these
            // three panels open.
            RayCaster.readyToSample = true;
        }

        // notify sample button type of change
        SampleButton.overGUI = overGui;

        if (!overGui)
        {
            //Keyboard controls
            if (keyControlsEnabled)
            {
                //Pan left and right of viewing axis using arrow keys
                if (Input.GetKey(panLeft))
                {
                    lerping = false;
                    // Translating relative to cam.transform makes panning follow the current view
                    // axes rather than the world axes.
                    transform.Translate(new Vector3(-(Time.deltaTime * keyNavigationSensitivity.value), 0, 0), cam.transform);
                }
                if (Input.GetKey(panRight))
                {
                    lerping = false;
                    transform.Translate(new Vector3((Time.deltaTime * keyNavigationSensitivity.value), 0, 0), cam.transform);
                }
                if (Input.GetKey(panUp))
                {
                    lerping = false;
                    transform.Translate(new Vector3(0, (Time.deltaTime * keyNavigationSensitivity.value), 0), cam.transform);
                }
                if (Input.GetKey(panDown))
                {
                    lerping = false;
                    transform.Translate(new Vector3(0, -(Time.deltaTime * keyNavigationSensitivity.value), 0), cam.transform);
                }

                // Rotate the camera using WASD
                if (Input.GetKey(rotateUp))
                {
                    lerping = false;
                    // Key rotation runs at rotationSpeedScale × sensitivity degrees per second.
                    // For example, sensitivity 2 gives 50°/s.
                    transform.Rotate(new Vector3((Time.deltaTime * rotationSpeedScale * keyNavigationSensitivity.value), 0, 0));
                    UpdatePlungeTrend();
                }
                if (Input.GetKey(rotateDown))
                {
                    lerping = false;
                    transform.Rotate(new Vector3(-(Time.deltaTime * rotationSpeedScale * keyNavigationSensitivity.value), 0, 0));
                    UpdatePlungeTrend();
                }
                if (Input.GetKey(rotateLeft))
                {
                    lerping = false;
                    Vector3 sideRotateL = new Vector3(0, Time.deltaTime * rotationSpeedScale * keyNavigationSensitivity.value, 0);
                    transform.Rotate(sideRotateL);
                    UpdatePlungeTrend();
                }
                if (Input.GetKey(rotateRight))
                {
                    lerping = false;
                    Vector3 sideRotateR = new Vector3(0, (-Time.deltaTime * rotationSpeedScale * keyNavigationSensitivity.value), 0);
                    transform.Rotate(sideRotateR);
                    UpdatePlungeTrend();
                }

                // Twist the camera Clockwise/Anticlockwise
                if (Input.GetKey(rotateAnticlockwise))
                {
                    lerping = false;
                    Vector3 twistL = new Vector3(0, 0, -Time.deltaTime * rotationSpeedScale * keyNavigationSensitivity.value);
                    transform.Rotate(twistL);
                    UpdatePlungeTrend();
                }
                if (Input.GetKey(rotateClockwise))
                {
                    lerping = false;
                    Vector3 twistR = new Vector3(0, 0, Time.deltaTime * rotationSpeedScale * keyNavigationSensitivity.value);
                    transform.Rotate(twistR);
                    UpdatePlungeTrend();
                }
            }
            
            //Mouse inputs
            if (mouseControlsEnabled)
            {
                //Pan - When middle or right click on the 3D renering it will activate the panning action, and look through the cam transformed coords
                if (Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2) || (Input.GetKey(KeyCode.LeftControl) && Input.GetMouseButtonDown(0)))
                {
                    // Pan is tested first, so a Ctrl+left press pans and never starts a rotation
                    // in the same frame.
                    panning = true;
                }
                //Rotate - When left click, the rotation action is activated
                else if (Input.GetMouseButtonDown(0))
                {
                    rotating = true;
                }

                //---- Zoom -----

                //Scrolling with the mouse will zoom into the 3D rendering
                float zoom = Input.GetAxis("Mouse ScrollWheel");
                //Also zoom with the keypad plus and minus keys
                if ((Mathf.Abs(zoom) > 0.001) || (((Input.GetKey(zoomOut) || Input.GetKey(KeyCode.KeypadPlus) || Input.GetKey(zoomIn)) || Input.GetKey(KeyCode.KeypadMinus)) && keyControlsEnabled))
                {
                    // The wheel's magnitude is discarded; only its sign survives as ±2 ×
                    // mouseZoomSpeed (±10 at speed 5). A key-only frame has zoom 0 and falls to
                    // the negative branch, and the key block below then overwrites it.
                    if (canZoom)
                    {
                        //In case all of the viewer window is covered with the toolbar interface, zoom gets slower
                        if (Input.GetKey(KeyCode.Space))
                        {
                            // Holding Space cuts both wheel and key zoom to a tenth.
                            zoomMod = 0.1f;
                        }
                        else
                        {
                            zoomMod = 1f;
                        }

                        /* //WINDOWS INPUT
                         * 
                         * The scroll operates differently when used in 'keyholes'
                         */

                        if (windowsBuild)
                        {
                            //Mouse wheel scroll in to zoom in - rebase to -9 to 9
                            if (zoom > 0)
                            {
                                zoom = 2 * mouseZoomSpeed * zoomMod;                                

                            }
                            //Mouse wheel scroll out to zoom out - rebase to -9 to 9
                            else
                            {
                                zoom = -2 * mouseZoomSpeed * zoomMod;
                            }
                        }
                        //Regular input
                        else
                        {
                            //Mouse wheel scroll in to zoom in - rebase to -9 to 9
                            if (zoom > 0)
                            {
                                zoom = 2 * mouseZoomSpeed * zoomMod;
                            }
                            //Mouse wheel scroll out to zoom out - rebase to -9 to 9
                            else
                            {
                                zoom = -2 * mouseZoomSpeed * zoomMod;
                            }
                        }

                        //If in key controls, use sensitivity variable to control the zoom speed
                        if (!fileDialog.activeInHierarchy)
                        {
                            //Zoom in - With the key, zoom remains the same every frame, regardless of where the mouse is
                            if (Input.GetKey(zoomIn) || Input.GetKey(KeyCode.KeypadPlus))
                            {
                                // Keys override the wheel when both are active. With sensitivity
                                // 10, zoom runs at 5 units per second. While the file dialog is
                                // open, keys fall back to the fixed wheel step.
                                zoom = 0.5f * keyZoomSensitivity.value * zoomMod;
                                
                            }
                            //Zoom out - With the key, zoom remains the same every frame, regardless of where the mouse is
                            else if ((Input.GetKey(zoomOut) || Input.GetKey(KeyCode.KeypadMinus)))
                            {
                                zoom = -0.5f * keyZoomSensitivity.value * zoomMod;
                            }
                        }


                        lerping = false;

                        //Actually apply the zoom
                        if (windowsBuild)
                        {
                            //Lerp towarards position
                            zoomLerpTarget = zoomLerpTarget + new UnityEngine.Vector3(0f, 0f, zoom * Time.deltaTime);
                            // The camera's local z is capped at 0 so zooming in can never carry it
                            // past its parent's origin.
                            if (zoomLerpTarget.z > 0)
                            {
                                zoomLerpTarget.z = 0;
                            }
                        }

                        //No lerp reall applied
                        else
                        {
                            //Globally translate along z axis (zoom)
                            cam.transform.Translate(new Vector3(0, 0, zoom * Time.deltaTime));
                            //Clamp the values
                            if (cam.transform.localPosition.z > 0)
                            {
                                // Only z is clamped; the camera's local x and y are kept.
                                cam.transform.localPosition = new Vector3(cam.transform.localPosition.x, cam.transform.localPosition.y, 0);
                            }
                        }                        
                    }
                }
            }
        }

        //Panning code - move camera in the XY plane when mouse/keyboard mix applies
        if (panning)
        {
            //No lerping force
            lerping = false;

            //Set a slewing vector from the mouse axes input
            Vector3 panTranslation = new Vector3(-Input.GetAxisRaw("Mouse X"), -Input.GetAxisRaw("Mouse Y"), 0);
            
            //Translate global slew
            transform.Translate(mouseTranslationSpeed * panTranslation * Time.deltaTime, cam.transform);
        }

        // Rotation and panning are applied outside the overGui check. A drag that began over the
        // scene therefore continues when the cursor moves onto GUI, until the button is released.
        if (rotating)
        {
            lerping = false;
            Vector3 rotateXTranslation = new Vector3(-Input.GetAxisRaw("Mouse Y"), 0, 0);
            // Pitch about the local x axis but yaw about world y, so repeated drags turn like a
            // turntable and do not build up roll.
            transform.Rotate(mouseRotationSpeed * rotateXTranslation * Time.deltaTime, Space.Self);
            Vector3 rotateYTranslation = new Vector3(0, Input.GetAxisRaw("Mouse X"), 0);
            transform.Rotate(mouseRotationSpeed * rotateYTranslation * Time.deltaTime, Space.World);
            UpdatePlungeTrend();
        }

        // Releasing left clears panning too, because Ctrl+left starts a pan.
        if (Input.GetMouseButtonUp(0))
        {
            rotating = false;
            panning = false;
        }
        if (Input.GetMouseButtonUp(1))
        {
            panning = false;
        }
        if (Input.GetMouseButtonUp(2))
        {
            panning = false;
        }
    }

    // Update x,y plunge/trend text, and the x,y position of the Stereonet Cam Pointer
    void UpdatePlungeTrend()
    {
        // The view direction is taken from the camera's parent, so zoom, which moves the camera
        // only along its local z, leaves the plunge and trend unchanged.
        Vector2 plungeTrend = PlaneData.CalculatePlungeTrend(cam.transform.parent.forward);
        RayCaster.SetStatusPlungeText(plungeTrend);
        UpdateStereoNetIcon(plungeTrend);
    }

    // Stereonet camera icon code
    void UpdateStereoNetIcon(Vector3 plungeTrend)
    {
        // Equal-area stereonet radius, with x as plunge and y as trend. Plunge 90 lands at the
        // centre and plunge 0 on the rim. Plunge 30 gives sqrt(0.5) ≈ 0.707 of the radius, and
        // negative plunges land beyond the rim, up to sqrt(2) × radius at −90.
        float r = radiusOfStereoNet * Mathf.Sqrt(1 - Mathf.Sin((plungeTrend.x * Mathf.Deg2Rad)));
        // Trend is measured clockwise from the top of the net, so trend 90 puts the icon on the
        // right and trend 180 at the bottom.
        camUIx = r * Mathf.Sin((plungeTrend.y * Mathf.Deg2Rad));
        camUIy = r * Mathf.Cos((plungeTrend.y * Mathf.Deg2Rad));

        Vector2 newCamPos = new Vector2(camUIx, camUIy);
        stereoNetCamPoint.GetComponent<RectTransform>().anchoredPosition = newCamPos;

        // A downward view (upper part of the sphere below the horizon) shows the icon opaque.
        // Looking upward shows it at 30% alpha.
        if (cam.transform.parent.forward.y < 0)
            stereoNetCamPoint.GetComponent<Image>().color = Color.white;
        else
            stereoNetCamPoint.GetComponent<Image>().color = semiTrans;
    }

    // Stereonet code - plunge and trend calculation
    void CalcTrendPlunge()
    {
        // Calculate corners of stereo net
        Vector3[] corners = new Vector3[4];
        // World corners are compared directly with Input.mousePosition, which is in screen pixels,
        // so this only lines up when the net's canvas maps world units to pixels.
        stereoNetContainer.GetComponent<RectTransform>().GetWorldCorners(corners);
        Vector3 center = (corners[2] + corners[0]) / 2;
        float width = corners[2].x - corners[0].x, height = corners[2].y - corners[0].y;
        // Radius is the mean of half the width and half the height, which tolerates a slightly
        // non-square net.
        float stereoNetRadius = (width + height) / 4;

        if (Vector3.Distance(Input.mousePosition, center) < stereoNetRadius)
        {
            // Calculate the x,y components from the center of the stereonet to the cursor
            float x = Input.mousePosition.x - center.x;
            // Trend comes from atan(x/y) with a quadrant correction. For x = 10 and y = −10, atan
            // gives −45, and y < 0 adds 180 to give 135. When y = 0, x/y is ±infinity in float and
            // atan yields ±90; the cardinal checks then pin the result to 90 or 270.
            float y = Input.mousePosition.y - center.y;

            // Calculate the angle of the cursor relevant to the image center of the stereonet
            float trend = Mathf.Atan(x / y) * Mathf.Rad2Deg; //This gets us trend

            // Calculate the actual trend using information about what quadrant it is in
            if (y < 0)
                trend = trend + 180;
            else if (x < 0)
                trend = trend + 360;

            // Calculate the actual trend if we're on a cardinal directions lines
            if (x == 0 && y > 0)
                trend = 0;
            else if (x == 0 && y < 0)
                trend = 180;
            else if (x > 0 && y == 0)
                trend = 90;
            else if (x < 0 && y == 0)
                trend = 270;

            //Calculate the raw distance of the mouse cursor to the center of the stereonet used to calculate the plunge
            float xy;
            // Recovers the cursor's distance from centre, sqrt(x² + y²), from whichever axis
            // avoids dividing by a zero sine.
            if (trend != 0 && trend != 180)
            {
                xy = x / Mathf.Sin(trend * Mathf.Deg2Rad);
            }
            else
            {
                xy = y / Mathf.Cos(trend * Mathf.Deg2Rad);
            }

            //Plunge calculation
            trend = (trend + 180) % 360;
            // The trend has just been turned by 180 so that it reports the plane's direction
            // rather than its pole's. This line inverts the icon's projection: sin(pole plunge) =
            // 1 − (d/R)². At d = 0 the pole plunge is 90 and the dip is 0. At d = 0.707R the pole
            // plunge is 30 and the dip is 60. At the rim the dip is 90.
            float plunge = Mathf.Asin(1 - Mathf.Pow((xy / stereoNetRadius), 2)) * Mathf.Rad2Deg;
            plunge = 90 - plunge;

            // Display results
            poleToPlaneText.text = "Pole-to-plane";
            dipText.text = "Dip: " + Mathf.Round(plunge);
            dirText.text = "Dir: " + Mathf.Round(trend);
        }
        else
        {
            poleToPlaneText.text = string.Empty;
            dipText.text = string.Empty;
            dirText.text = string.Empty;
        }
    }

    /// <summary>
    /// Sets a fixed orientation and position, and a zoom target 4 units behind the parent along
    /// local z.
    /// </summary>
    public void TopDownView()
    {
        transform.rotation = new Quaternion(0f, 0.7f, -0.7f, 0);
        transform.localPosition = new Vector3(4.2f, 28.5f, 9f);

        Vector3 zoomTarget = cam.transform.localPosition;
        zoomTarget.z = -4f;
        zoomLerpTarget = zoomTarget;
    }

    public void ToggleMouseOrKeyboardSensitivity(bool mouse)
    {
        if (!manualToggle)
        {
            if (mouse)
            {
                //if the user wants to change mouse sensitivity, disable keyboard sensitivity
                keyNavigationSensitivity.gameObject.SetActive(false);
                keyZoomSensitivity.gameObject.SetActive(false);
                mouseNavigationSensitivity.gameObject.SetActive(true);
                mouseZoomSensitivity.gameObject.SetActive(true);

                // Setting isOn fires both toggles' onValueChanged, which calls back into this
                // method. Raising manualToggle first makes those nested calls do nothing, so the
                // two toggles stay mutually exclusive without recursion.
                manualToggle = true;
                mouseSensitivityToggle.isOn = true;
                keySensitivityToggle.isOn = false;
                manualToggle = false;

            }
            else
            {
                //vice versa
                keyNavigationSensitivity.gameObject.SetActive(true);
                keyZoomSensitivity.gameObject.SetActive(true);
                mouseNavigationSensitivity.gameObject.SetActive(false);
                mouseZoomSensitivity.gameObject.SetActive(false);

                manualToggle = true;
                keySensitivityToggle.isOn = true;
                mouseSensitivityToggle.isOn = false;
                manualToggle = false;
            }
        }
    }
}
