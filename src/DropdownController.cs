using UnityEngine;

/// <summary>
/// Holds a reference to DropdownList; Start and Update do nothing.
/// </summary>
public class DropdownController : MonoBehaviour {
    public GameObject DropdownList;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
