using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Controls the ruler when calculating the real-world dimensions of a rock sample.
/// When placing a measurement, the user selects a starting point; the controller uses a
/// rulerVectorPrefab and a measurement text component.
/// 
/// The user then identifies an end point for the measurement and performs any further 
/// actions that might be desired (e.g. deleting the measurement).
/// </summary>
public class RulerController : MonoBehaviour
{
    // current 3D coordinate of anchor, or null if there is no anchor.
    private Vector3? anchor;

    // the marker that is the anchor
    private GameObject anchorMarker;

    // shows the current measurement
    public Text measurementText;

    //raycaster to find new measurement positions on a pick
    public RayCaster rayCastController;
    public GameObject rulerVectorPrefab;
    private float dist;
    private Camera cam;

    private float scale;
    bool reset;

    void Awake()
    {
        // Leaves anchor null so Update does not run before a first point is picked.
        DeleteAnchorPoint();
    }

    private void Start()
    {
        cam = Camera.main;
    }

    /// <summary>
    /// Destroys a marker and sets things up for another measurement in the future.
    /// </summary>
    public void Reset()
    {
        dist = 0;
        DeleteAnchorPoint();
        var children = GetComponentsInChildren<Transform>();
        measurementText.text = "Current measurement:\n  Start location not set";
        foreach (Transform child in children)
        {
            if (child != transform)
                Destroy(child.gameObject);
        }
        reset = true;
    }

    public void SetScale(float s)
    {
        scale = s;
    }

    // Update is called once per frame
    void Update()
    {
        if (anchor != null)
        {
            // Child 0 is taken as the start point, so a child must exist whenever anchor is set.
            var child = transform.GetChild(0);
            var p = child.position;
            var hitPoint = FireRayToModel(Input.mousePosition);
            // When the ray misses the model, dist and the text keep the last value.
            if (hitPoint != null)
            {
                var c = (Vector3)hitPoint;
                var d = p - c;
                // World distance times scale gives metres; scale stays 0 until SetScale is called.
                dist = d.magnitude * scale;
            }
            measurementText.text = "Current measurement:\n  " + dist.ToString("N") + "m";
        }
    }

    public void CalculateAndGenerate(Vector3 pos)
    {
        reset = false;
        // A second child means both ends are placed.
        if (transform.childCount > 1)
        {
            FinishLine();
        }
        else
        {
            anchor = pos;
        }
    }

    public void FinishLine()
    {
        var child = transform.GetChild(0);
        var child2 = transform.GetChild(1);
        // Swaps so child is the higher point and child2 the lower one, where the ruler is created.
        if (child2.position.y > child.position.y)
        {
            var c = child;
            child = child2;
            child2 = c;
        }
        var dir = child2.transform.position - child.transform.position;
        var m = rayCastController.CreateMarker(child2.transform.position, dir.normalized, rulerVectorPrefab);
        var graphicScale = m.transform.localScale;
        // Stretches the graphic to the segment length in world units, not metres.
        graphicScale.z = dir.magnitude;
        m.GetComponentInChildren<PlaneData>().rulerVectorGraphic.transform.localScale = graphicScale;
        // Uses the last hovered distance, not one recomputed from the two markers.
        m.GetComponentInChildren<PlaneData>().annotationLabel.text = dist.ToString("N") + "m";
        // reposition label
        var label = m.GetComponentInChildren<PlaneData>().rulerMeasurementGraphic;
        // Midpoint: with ends at y=2 and y=0, the label sits at y=1, then 1.05.
        var pos = child2.transform.position - dir / 2;
        pos.y += 0.05f;
        label.transform.position = pos;
        // Destroys both markers and the anchor.
        Reset();
    }

    /// <summary>
    /// Sets a marker on the board, to be used as an anchor point for the start/end of the ruler.
    /// </summary>
    /// <param name="marker">the marker that has been placed on the board surface</param>
    /// <param name="position">3D coordinate of the marker</param>
    public void SetAnchorPoint(GameObject marker, Vector3 position)
    {
        if (anchorMarker != null)
        {
            Destroy(anchorMarker);
        }
        anchor = position;
        anchorMarker = marker;
    }

    /// <summary>
    /// Removes the current anchor point, if there is one.
    /// </summary>
    public void DeleteAnchorPoint()
    {
        if (anchorMarker != null)
        {
            Destroy(anchorMarker);
        }
        anchor = null;
    }

    /// <summary>
    /// Fires a ray from the Camera at a thing on screen.
    /// </summary>
    /// <param name="screenPos">the origin of the ray on screen</param>
    /// <returns>the coordinate on the model that was hit by the ray, if any.</returns>
    private Vector3? FireRayToModel(Vector3 screenPos)
    {
        RaycastHit hit;
        var ray = cam.ScreenPointToRay(screenPos);
        // Only the "Model" layer is hit, within 100 units.
        if (Physics.Raycast(ray, out hit, 100.0f, 1 << LayerMask.NameToLayer("Model")))
        {
            return hit.point;
        }
        return null;
    }
}
