/*
 * Zooms and pans an image panel each frame. The scroll wheel or the plus and minus keys change a
 * uniform scale clamped to 0.1 to 5. The horizontal and vertical axes move the panel opposite to
 * their direction at 200 units per second.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelZoom : MonoBehaviour {
	
	public Image imageToZoom;
	float maxScale = 5f;
	float minScale = 0.1f;
	float currentScale = 1f;
	float speed = 200f;
	int windowsBuild = -1;
	KeyCode zoomIn = KeyCode.Equals;
	KeyCode zoomOut = KeyCode.Minus;
	
	// Use this for initialization
	void Start () {
		if (imageToZoom == null) {
			imageToZoom = GetComponent<Image>();
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (Input.GetAxis("Mouse ScrollWheel") != 0)
		{
			Zoom(Input.GetAxis("Mouse ScrollWheel"));
		}
		
		if(Input.GetKey(zoomIn) || Input.GetKey(KeyCode.KeypadPlus)){
			Zoom(0.05f);
		}else if(Input.GetKey(zoomOut) || Input.GetKey (KeyCode.KeypadMinus)) {
			Zoom(-0.05f);
		}

		Vector3 panelMovement = new Vector3 (-Input.GetAxis ("Horizontal"), -Input.GetAxis ("Vertical"),
		                                     0);
		RectTransform panelRectTransform = this.transform.GetComponent<RectTransform>();
		panelRectTransform.position = panelRectTransform.position + panelMovement * speed * Time.deltaTime;
	}

	void Zoom(float increment){
		currentScale += increment;
		
		// The clamp is applied after the step is added. At 4.98, a key press of 0.05 gives 5.03,
		// which is held at 5.
		if (currentScale >= maxScale) {
			currentScale = maxScale;
		} else if (currentScale <= minScale) {
			currentScale = minScale;
		}
		
		imageToZoom.rectTransform.localScale = new Vector2(currentScale,currentScale);
	}
	
	
}
