using UnityEngine;

public class AxisPointNorth : MonoBehaviour {
	public static bool isImported = false;
	Vector2 plungeTrend;
	GameObject importCont;
	MeshRenderer meshRend;
	// Use this for initialization
	void Start () {
		plungeTrend = PlaneData.CalculatePlungeTrend(this.transform.parent.forward); //get bearing of north arrow from parent geometry
	}
	
	// Update is called once per frame
	void Update () {
		if (this.transform.childCount > 1) {
			meshRend = this.transform.GetChild(1).GetComponent<MeshRenderer> (); //if it has BFP, disable BFP visual representation
		} else {
			meshRend = GetComponent<MeshRenderer> (); //doesn't have BFP visual rep, disable north representation
		} 
		// The static isImported flag shows or hides every instance each frame; with more than one
		// child, child 1's renderer is toggled instead.
		meshRend.enabled = isImported;
	}
}
