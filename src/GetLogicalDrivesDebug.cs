using UnityEngine;
using UnityEngine.UI;
using System.IO;

public class GetLogicalDrivesDebug : MonoBehaviour {

	public Text drivesText;
	// Use this for initialization
	void Start () {
		// Cleared first so the text shows only the drives, one per line.
		drivesText.text = string.Empty;
		string[] drives = Directory.GetLogicalDrives ();
		foreach (string drive in drives) {
			drivesText.text += drive;
			drivesText.text += '\n';
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
