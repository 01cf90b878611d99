using UnityEngine;

public class RulerBillboard : MonoBehaviour {
		public RulerBillboard()
		{
				
		}

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
				// Copying the main camera's rotation keeps the ruler facing the screen.
				transform.rotation = Camera.main.transform.rotation;
	}
}
