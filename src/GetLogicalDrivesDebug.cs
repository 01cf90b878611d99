using UnityEngine;
using UnityEngine.UI;
using System.IO;

public class GetLogicalDrivesDebug : MonoBehaviour {

	public Text drivesText;
	// Use this for initialization
	void Start () {
		// Cleared first so the text shows only the drives, one per line.
		drivesText.text = string.Empty;
		string[] s = Directory.GetLogicalDrives ();
		foreach (string D in s) {
			drivesText.text += D;
			drivesText.text += '\n';
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
