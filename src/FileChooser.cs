using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using System.Linq;

/// <summary>
/// The file dialog on the "FileDialog" object under UIOverlay. setup shows it for opening or saving
/// files with the given extensions ("kmz", "gvx", or several joined by '|') and takes a typed name
/// or path, relative to the folder it shows. OK calls callbackYes with the full path, Cancel calls
/// callbackNo; the callers hide the dialog.
/// </summary>
public class FileChooser : MonoBehaviour {
	public enum OPENSAVE { OPEN, SAVE }

	public Text titleText;
	public Text directoryText;
	public InputField fileInput;
	public string directory;

	public Action<string> callbackYes;
	public Action callbackNo;

	OPENSAVE mode;
	string[] extensions;

	public void setup(OPENSAVE openSave, string extensionList) {
		mode = openSave;
		extensions = extensionList.Split('|');
		if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory)) {
			directory = Directory.GetCurrentDirectory();
		}
		titleText.text = (mode == OPENSAVE.OPEN ? "Open" : "Save") + " ." + string.Join(" .", extensions);
		directoryText.text = directory;
		gameObject.SetActive(true);
		fileInput.text = string.Empty;
	}

	public void OK() {
		string name = fileInput.text.Trim();
		if (name == string.Empty) {
			return;
		}
		string path = Path.GetFullPath(Path.Combine(directory, name));
		if (mode == OPENSAVE.SAVE && !extensions.Any(e => path.EndsWith("." + e, StringComparison.OrdinalIgnoreCase))) {
			path += "." + extensions[0];
		}
		directory = Path.GetDirectoryName(path);
		callbackYes(path);
	}

	public void Cancel() {
		callbackNo();
	}
}
