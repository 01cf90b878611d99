using UnityEngine;

public class CopyCamera : MonoBehaviour {

	Camera c;
	public Camera target;

	// Use this for initialization
	void Start () {
		// The Camera must be on the same GameObject.
		c = GetComponent<Camera> ();
	}
	
	// Update is called once per frame
	void Update () {
		// Copies every frame so changes to target are mirrored at once.
		c.CopyFrom (target);
	}

}
