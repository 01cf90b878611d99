/*
 * Each frame, places the axis object at a fixed viewport point near the top right of this camera,
 * 30 units in front.
 */
using UnityEngine;

public class PostRenderAxis : MonoBehaviour {
	private Camera c;
	public GameObject otherCamera;
	static Material lineMaterial;
	public GameObject axis;
	public Vector3 axisPos;
	// Use this for initialization
	void Start () {
		c = GetComponent<Camera>();
	}

	void LateUpdate () {
		axisPos = new Vector3 (0.72f, 0.79f, 30f);
		axis.transform.position = c.ViewportToWorldPoint (axisPos);
		
	}
}
