/*
 * Shows the axis gizmo on the first child of the selected best-fit plane while its sample toggle
 * is on. It hides the gizmo for any other selection, an untoggled sample or no selection.
 */
using UnityEngine;
using UnityEngine.UI;

public class RotateBFP : MonoBehaviour {
	public GameObject axis;
	public RayCaster rayCaster;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if (rayCaster.sbSelected != null && gameObject.active == true) {
			if(rayCaster.sbSelected.probeType == Probe.BESTFITPLANE && rayCaster.sbSelected.GetComponent<Toggle>().isOn == true){
				axis.SetActive(true);
				GameObject o = rayCaster.sbSelected.planeData.transform.GetChild(0).gameObject;
				axis.transform.position = o.transform.position;
			} else {
				axis.SetActive(false);	
			}
		} else {
			axis.SetActive(false);
		}
		
	}
}
