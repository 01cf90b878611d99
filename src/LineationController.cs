/*
 * Builds one lineation marker from two point objects held as children. CalculateAndGenerate calls
 * FinishLine once more than one child exists; it takes the first two children, places a marker at
 * the lower one aimed away from the higher one, stretches it to their distance, and then clears
 * all children.
 */
using UnityEngine;

public class LineationController : MonoBehaviour
{
    public RayCaster rayCastController;
    public GameObject lineationPointPrefab;
    private Vector3[] verts;
    private float size;
    private bool reset = true;

    private float worstCaseDistance = 0.1f;

    public void CalculateAndGenerate()
    {
        reset = false;
        if (this.transform.childCount > 1)
        {
            FinishLine();
        }
    }

    public void Update()
    {
        // The reset flag stops the children from being destroyed again every frame after the probe
        // changes.
        if(ProbeType.probe != Probe.LINEATION && !reset)
        {
            Reset();
        }
    }

    public void Reset()
    {
        Transform[] transforms = this.GetComponentsInChildren<Transform>();
        foreach(Transform t in transforms){
            if(t != this.transform)
                Object.Destroy(t.gameObject);
        }
        reset = true;
    }

    public void FinishLine(){
        Transform first = this.transform.GetChild(0);
        Transform second = this.transform.GetChild(1);
        // For example, points at y=2 and y=5 swap, so the marker sits at y=2.
        if(second.position.y > first.position.y){
            Transform temp  = first;
            first = second;
            second = temp;
        }
        Vector3 dir = (second.transform.position - first.transform.position);
        GameObject aLineation = rayCastController.CreateMarker(
            second.transform.position,
            dir.normalized,
            lineationPointPrefab
        );
        Vector3 scale = aLineation.transform.localScale;
        scale.z = dir.magnitude;
        aLineation.transform.localScale = scale;
        Reset();
    }

}
