using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using System.Linq;

/// <summary>
/// The file dialog on the "FileDialog" object under UIOverlay. setup shows it for opening or saving
/// files with the given extensions ("kmz", "gvx", or several joined by '|'); it lists the folder's
/// subfolders and those files, goes into a folder or up, and takes a typed name or path. OK calls
/// callbackYes with the full path, Cancel calls callbackNo; the callers hide the dialog.
/// </summary>
public class FileChooser : MonoBehaviour {
	public enum OPENSAVE { OPEN, SAVE }

	public Text titleText;
	public Text directoryText;
	public InputField fileInput;
	public Transform listContent;
	public GameObject entryPrefab;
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
		gameObject.SetActive(true);
		fileInput.text = string.Empty;
		ShowDirectory();
	}

	void ShowDirectory() {
		directoryText.text = directory;
		foreach (Transform entry in listContent) {
			Destroy(entry.gameObject);
		}
		foreach (string folder in Directory.GetDirectories(directory).OrderBy(d => d)) {
			string path = folder;
			AddEntry(Path.GetFileName(folder) + "/", delegate { directory = path; ShowDirectory(); });
		}
		foreach (string file in Directory.GetFiles(directory).Where(HasExtension).OrderBy(f => f)) {
			string name = Path.GetFileName(file);
			AddEntry(name, delegate { fileInput.text = name; });
		}
	}

	void AddEntry(string label, UnityEngine.Events.UnityAction onClick) {
		GameObject entry = Instantiate(entryPrefab);
		entry.transform.SetParent(listContent, false);
		entry.name = label;
		entry.GetComponentInChildren<Text>().text = label;
		entry.GetComponent<Button>().onClick.AddListener(onClick);
	}

	bool HasExtension(string path) {
		return extensions.Any(e => path.EndsWith("." + e, StringComparison.OrdinalIgnoreCase));
	}

	public void Up() {
		DirectoryInfo parent = Directory.GetParent(directory);
		if (parent != null) {
			directory = parent.FullName;
			ShowDirectory();
		}
	}

	public void OK() {
		string name = fileInput.text.Trim();
		if (name == string.Empty) {
			return;
		}
		string path = Path.GetFullPath(Path.Combine(directory, name));
		if (Directory.Exists(path)) {
			directory = path;
			fileInput.text = string.Empty;
			ShowDirectory();
			return;
		}
		if (mode == OPENSAVE.SAVE && !HasExtension(path)) {
			path += "." + extensions[0];
		}
		directory = Path.GetDirectoryName(path);
		callbackYes(path);
	}

	public void Cancel() {
		callbackNo();
	}
}
