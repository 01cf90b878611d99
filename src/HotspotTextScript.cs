/*
 * Moves a text panel 1000 units down at start. After that it scrolls the panel opposite to the
 * vertical input axis at 200 units per second.
 */
using UnityEngine;

public class HotspotTextScript : MonoBehaviour {
	
	float speed = 200f;
	// Use this for initialization
	void Start () {
		RectTransform panelRectTransform = this.transform.GetComponent<RectTransform>();
		panelRectTransform.position = panelRectTransform.position - new Vector3(0, 1000f, 0);
	}
	
	// Update is called once per frame
	void Update () {
		Vector3 hotspotTextMovement = new Vector3 (0, -Input.GetAxis ("Vertical"),0);
		RectTransform panelRectTransform = this.transform.GetComponent<RectTransform>();
		panelRectTransform.position = panelRectTransform.position + hotspotTextMovement * speed * Time.deltaTime;
	}
}
