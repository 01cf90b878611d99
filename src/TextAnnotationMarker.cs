using UnityEngine;

/// <summary>
/// Start and Update are empty, so this component adds nothing beyond its presence on an object.
/// </summary>
public class TextAnnotationMarker : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
