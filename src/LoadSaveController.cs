/*
 * Saves the samples under samplesContainer to an XML file and loads such a file back. The file has
 * a GeoVis3DData root holding a Meta element with the imported map path and a Samples list, and
 * loading imports that map and recreates each sample through RayCaster. Each sample type writes
 * its own set of child elements, and LoadFromFile must read the same names in the matching type
 * branch. Vectors, quaternions and colours travel as comma-separated invariant-culture strings
 * through the print and parse helpers. Best-fit circles refer to other samples by their position
 * in the save order, which loading hands to CircleOfBestFitBehaviour before extractSamples runs at
 * end of frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;				//	the namespace for handling xml
using System.Xml.Linq;
using UnityEngine.UI;
using System.IO;
using System.Text;
using System.Globalization;

public class LoadSaveController : MonoBehaviour {

	public FileChooser fileChooser;
	/// <summary>
	/// SLASH is public static and not read-only, so the temp.gvx path and the save dialog's default
	/// name use whatever value it holds at the time.
	/// </summary>
	public static string SLASH = "/";

	public GameObject samplesContainer;
	public GameObject initialView;
	public RayCaster rayCaster;
	public FileImport importController;
	public GameObject lineSegmentPrefab;
	public GameObject multiLinePointPrefab;
	public GameObject textAnnotationPrefab; 
	public GameObject hotspotPrefab;

	public Text bannerFileName; // to change top banner
	public CircleOfBestFitBehaviour bestFitCircleController;
	public Dropdown probeDropdown;
	public SampleButtonIndexChooser sbic;
	public AudioSource theAudioFile;

	/// <summary>
	/// Set only around the quit-time save so MakeRelativePath keeps the map path absolute in
	/// temp.gvx.
	/// </summary>
	private bool tempSaving;

	public static bool isWindows;

	void Awake() {
		// Publishes the inspector-assigned chooser as SampleButtonIndexChooser.Instance during
		// Awake, before any Start method runs.
		SampleButtonIndexChooser.Instance = sbic;
	}

	public void SaveToFile(string filePathToSave) {
		// reset to "New Sample" type to avoid saving "Multiline" and having problems when importing back
		if (ProbeType.sampleTypeIndex == (int)Probe.BESTFITCIRCLE) {
			probeDropdown.value = 0;
		}

		//	create the document
		XDocument theDoc = new XDocument();
		XElement root = new XElement("GeoVis3DData");
		XElement metaData = new XElement ("Meta");
		XElement samplesData = new XElement ("Samples");


		theDoc.Add (root);
		root.Add (metaData);
		root.Add (samplesData);

		// Storing original filepath
		string relPath;
		// The map path is made relative to the file being written. success is false, and relPath
		// is the unchanged absolute path, during the quit-time save or when the first path parts
		// differ.
		bool success = MakeRelativePath (importController.filePath, filePathToSave, tempSaving, out relPath);

		metaData.Add(new XElement ("filePath", relPath));			// absolute file path of textured map
		// XElement writes the bool as lowercase "true" or "false", which matches the exact "true"
		// comparison in LoadFromFile.
		metaData.Add (new XElement ("relFilePath", success));

		// Save the data
		PlaneData[] pdArray = samplesContainer.GetComponentsInChildren<PlaneData>(true);
		// The true argument includes inactive samples. The order of pdArray is the order samples
		// are written, and so it sets the indices that best-fit circles store below.
		foreach (PlaneData pd in pdArray) {
			if (pd.GetProbeType() == Probe.MULTILINE) {
				// add sample node
				int childCount = pd.transform.childCount;
				XElement newSampleData = new XElement("sample");

				newSampleData.Add(new XElement ("featureType", FeatureTypeUtil.ToString(FeatureType.MULTILINE)));
				newSampleData.Add(new XElement ("probeType", Probe.MULTILINE.ToString()));
				// Segments are stored as numbered sibling elements, and numberOfSegments tells the
				// loader how many to read; for example, three children give pos0 to pos2, rot0 to
				// rot2 and scale0 to scale2.
				newSampleData.Add(new XElement ("numberOfSegments", childCount));

				newSampleData.Add (new XElement ("parentPos", printVector3 (pd.transform.position)));

				newSampleData.Add(new XElement ("colour", printColour(pd.colour)));
				newSampleData.Add(new XElement ("onOffStatus", printBoolean(pd.sb.onOffToggle.isOn)));

				// store line segments positions, rotations and scales
				for (int i = 0; i < childCount; i++) {
					string currPos = "pos" + i.ToString ();
					string currRot = "rot" + i.ToString ();
					string currScale = "scale" + i.ToString ();

					// Position and rotation are world values while scale is local; the loader
					// instantiates at the world pose and sets localScale only after parenting, to
					// match.
					newSampleData.Add (new XElement (currPos, printVector3 (pd.transform.GetChild(i).transform.position)));
					newSampleData.Add (new XElement (currRot, printQuaternion (pd.transform.GetChild(i).transform.rotation)));
					newSampleData.Add (new XElement (currScale, printVector3 (pd.transform.GetChild(i).transform.localScale)));
				}

				samplesData.Add (newSampleData);
			} else if (pd.GetProbeType() == Probe.TEXTLABEL) {
				XElement newLabelData = new XElement("sample");
				newLabelData.Add(new XElement ("featureType", FeatureTypeUtil.ToString(FeatureType.TEXTLABEL)));
				newLabelData.Add(new XElement ("probeType", Probe.TEXTLABEL.ToString()));

				newLabelData.Add (new XElement ("pos", printVector3 (pd.transform.position)));
				newLabelData.Add (new XElement ("rot", printQuaternion(pd.transform.rotation)));

				newLabelData.Add(new XElement ("onOffStatus", printBoolean(pd.sb.onOffToggle.isOn)));
				newLabelData.Add(new XElement ("colour", printColour(pd.colour))); 
				newLabelData.Add(new XElement ("fontSize", pd.annotationLabel.fontSize)); 
				newLabelData.Add(new XElement ("labelText", pd.annotationLabel.text)); 

				samplesData.Add (newLabelData);
			} else if (pd.GetProbeType() == Probe.HOTSPOT) {
				XElement newHotspotData = new XElement("sample");
				newHotspotData.Add(new XElement ("featureType", FeatureTypeUtil.ToString(FeatureType.HOTSPOT)));
				newHotspotData.Add(new XElement ("probeType", Probe.HOTSPOT.ToString()));

				newHotspotData.Add (new XElement ("pos", printVector3 (pd.transform.position)));
				newHotspotData.Add (new XElement ("rot", printQuaternion(pd.transform.rotation)));

				newHotspotData.Add(new XElement ("onOffStatus", printBoolean(pd.sb.onOffToggle.isOn)));
				newHotspotData.Add(new XElement ("url", pd.GetUrl()));

				samplesData.Add (newHotspotData);
			} else if (pd.GetProbeType() == Probe.BESTFITCIRCLE) {
				XElement newBfcData = new XElement("sample");
				newBfcData.Add(new XElement ("featureType", FeatureTypeUtil.ToString(FeatureType.BESTFITCIRCLE)));
				newBfcData.Add(new XElement ("probeType", Probe.BESTFITCIRCLE.ToString()));

				newBfcData.Add (new XElement ("rot", printQuaternion(pd.transform.rotation)));

				newBfcData.Add(new XElement ("colour", printColour(pd.colour)));
				newBfcData.Add (new XElement ("pos", printVector3 (pd.transform.position)));

				// Add referenced samples
				newBfcData.Add(new XElement ("numSamples", CircleOfBestFitBehaviour.activeSamples.Count));
				int count = 0;
				// The list comes from the static CircleOfBestFitBehaviour.activeSamples rather
				// than from pd, so every best-fit circle saved writes the same referenced samples.
				foreach (SampleButton sb in CircleOfBestFitBehaviour.activeSamples) {
					string currIndex = "sampleIndex" + count;
					count++;
					// Array.IndexOf gives the sample's position in pdArray, or -1 when its
					// PlaneData is not among them; the loader reads these back into
					// CircleOfBestFitBehaviour.sampleIndices.
					int index = System.Array.IndexOf(pdArray, sb.planeData);
					newBfcData.Add(new XElement (currIndex, index));
				}

				newBfcData.Add(new XElement ("onOffStatus", printBoolean(pd.sb.onOffToggle.isOn)));

				samplesData.Add (newBfcData);
			} else {
				// Every other probe type, RULER and LINEATION included, shares this layout: pos,
				// rot and scale, then type and status elements.
				XElement newSampleData = new XElement("sample");
				newSampleData.Add (new XElement ("pos", printVector3 (pd.transform.position)));
				newSampleData.Add (new XElement ("rot", printQuaternion(pd.transform.rotation)));
				// For a ruler, the stored scale is that of its vector graphic rather than the
				// sample's own transform, followed by the world position and text of its
				// measurement label.
				if (pd.GetProbeType ().ToString () == "RULER") {
					newSampleData.Add (new XElement ("scale", printVector3 (pd.rulerVectorGraphic.transform.localScale)));
					newSampleData.Add (new XElement ("measurementPosition", printVector3 (pd.rulerMeasurementGraphic.transform.position)));
					// cant call getCurrentDistanceMeasurementText as it assumes that measurePosition exists (while setting up measurePosition)
					newSampleData.Add (new XElement ("measurementText", pd.annotationLabel.text));
				} else {
					newSampleData.Add (new XElement ("scale", printVector3 (pd.transform.localScale)));
				}

				newSampleData.Add(new XElement ("featureType", FeatureTypeUtil.ToString(pd.GetFeatureType())));
				newSampleData.Add(new XElement ("probeType", pd.GetProbeType().ToString()));

				newSampleData.Add(new XElement ("onOffStatus", printBoolean(pd.sb.onOffToggle.isOn)));
				// Lineations and rulers write no circleStatus, so on load their great-circle
				// toggle keeps the state it was created with.
				if (pd.GetProbeType() != Probe.LINEATION && pd.GetProbeType() != Probe.RULER) {
					newSampleData.Add(new XElement ("circleStatus", printBoolean(pd.sb.greatCircleToggle.isOn)));
				}

				samplesData.Add (newSampleData);
			}
		}
		
		// The file is written before the export name and banner change, so a write that throws
		// leaves both as they were.
		theDoc.Save (filePathToSave);
		// remember the file name
		Export.fileName = filePathToSave;
        // change title
        if(filePathToSave.Length <= 70) {
            bannerFileName.text = filePathToSave;
        } else {
            // Long paths are cut to the first part plus the last two, split on backslashes and
            // slashes. For example, "C:\a\b\c\proj\p.gvx" becomes "C:\...\proj\p.gvx".
            string[] dirs = filePathToSave.Split('\\', '/');
            int len = dirs.Length;
            bannerFileName.text = dirs[0] + "\\..." + "\\" + dirs[len-2] + "\\" + dirs[len-1];
        }
		// Hides the initial view once a file has been written.
		initialView.SetActive(false);
	}

	/// <summary>
	/// Clears the scene, parses the file, imports the map it names and recreates each sample;
	/// changeBanner only decides whether the banner is updated. A required element that is absent
	/// makes InnerText throw a NullReferenceException and malformed numbers throw a
	/// FormatException, leaving samples created up to that point in place.
	/// </summary>
	void LoadFromFile(string filePathToLoad, bool changeBanner) {
		// reset to "New Sample" type to avoid having problems when importing from a file with "Multiline" or "BestFitCircles"
		if (ProbeType.sampleTypeIndex == (int)Probe.BESTFITCIRCLE) {
			probeDropdown.value = 0;
		}

		// clear active samples static object in CircleOfBestFitBehaviour class
		CircleOfBestFitBehaviour.currentBFC = null;
		// Clears the previous best-fit circle state before the old samples are destroyed and the
		// file's own circle indices are set.
		bestFitCircleController.Reset();

		// remove all other planes that exist
		foreach (PlaneData pd in samplesContainer.GetComponentsInChildren<PlaneData>(true)) {
			pd.DestroySample();
		}
		// Detaching removes any remaining children from the container at once, so later
		// GetComponentsInChildren calls and child counts see only the samples created from the
		// file.
		samplesContainer.transform.DetachChildren();

		//	read the entire file in, and load it into an xml object
		string inData = System.IO.File.ReadAllText(filePathToLoad);
		XmlDocument xdoc = new XmlDocument();
		// With no resolver, the parser fetches no external DTD or entity that the file refers to.
		xdoc.XmlResolver = null;
		xdoc.LoadXml(inData);

		// select the document root element
		XmlNode geovisDataNode = xdoc.SelectSingleNode ("GeoVis3DData");

		// get the child nodes from the xml file
		XmlNode metaDataNode = geovisDataNode.SelectSingleNode("Meta");
		XmlNode samplesDataNode = geovisDataNode.SelectSingleNode("Samples");

		// extract the data from the meta data node (the file name)
		XmlNode filePathNode = metaDataNode.SelectSingleNode("filePath");
		XmlNode relFilePathNode = metaDataNode.SelectSingleNode ("relFilePath");

		string actualPath = filePathNode.InnerText;
		// Only the exact text "true" marks a relative path, which ConstructAbsPath rebuilds
		// against the loaded file's own path; files without relFilePath use the stored path as it
		// is.
		if (relFilePathNode != null && relFilePathNode.InnerText == "true") {
			actualPath = ConstructAbsPath (filePathToLoad, actualPath);
		}

        // The project text is first set to the map path. OpenLoadDialog then overwrites it with
        // the .gvx path, while LoadPreviousFile leaves the map path in place.
        ChangeProjectText.ChangeText(actualPath);
		importController.ImportFile (actualPath);

        // change main title
        int formatPointIndex = actualPath.LastIndexOf('.');
        // The banner shows the map path, and only when the text after its last dot is exactly
        // "kmz" or "gvx", compared case-sensitively. A path of 70 characters or fewer is shown
        // whole, and longer ones are shortened as in SaveToFile.
        if (formatPointIndex > -1 && changeBanner) {
            if (actualPath.Substring(formatPointIndex + 1) == "kmz"
                    || actualPath.Substring(formatPointIndex + 1) == "gvx") {
                if(actualPath.Length <= 70) {
                    bannerFileName.text = actualPath;
                } else {
                    string[] dirs = actualPath.Split('\\', '/');
                    int len = dirs.Length;
                    bannerFileName.text = dirs[0] + "\\..." + "\\" + dirs[len-2] + "\\" + dirs[len-1];
                }
            } else {
                Debug.Log("Did not load a kmz or other file");
            }
        } else {
            Debug.Log(". not found - file invalid. " + changeBanner + ", "  + formatPointIndex);
        }

		XmlNodeList sampleNodes = samplesDataNode.SelectNodes("sample");

		//  iterate through the data and read all child nodes by doing this:
		foreach (XmlNode currSample in sampleNodes) {
			// The probeType text picks the branch, and each branch reads the elements that the
			// matching branch in SaveToFile wrote.
			if (currSample.SelectSingleNode ("probeType").InnerText == "MULTILINE") {
				int totalSegments = int.Parse (currSample.SelectSingleNode ("numberOfSegments").InnerText);
				// parent
				GameObject parentMultiLine = Instantiate (multiLinePointPrefab);
				parentMultiLine.transform.position = parseVector3 (currSample.SelectSingleNode ("parentPos").InnerText);

				// Each segment and its first child are put on the RayCasts layer after creation.
				int goLayer = LayerMask.NameToLayer ("RayCasts");

				for (int i = 0; i < totalSegments; i++) {
					string currPos = "pos" + i.ToString ();
					string currRot = "rot" + i.ToString ();
					string currScale = "scale" + i.ToString ();

					Quaternion quat = parseQuaternion (currSample.SelectSingleNode (currRot).InnerText);
					Vector3 pos = parseVector3 (currSample.SelectSingleNode (currPos).InnerText);
					Vector3 scale = parseVector3 (currSample.SelectSingleNode (currScale).InnerText);
					// Instantiating at the saved world pose and then parenting with SetParent
					// keeps that pose, and localScale is set afterwards so the saved local scale
					// applies under the new parent.
					GameObject go = Instantiate (lineSegmentPrefab, pos, quat) as GameObject;
					go.transform.SetParent (parentMultiLine.transform);
					go.transform.localScale = scale;
					go.layer = goLayer;
					go.transform.GetChild (0).gameObject.layer = goLayer;
				}

				Color c = parseColor (currSample.SelectSingleNode ("colour").InnerText);

				// CreateCompletedMultiLine receives the rebuilt parent, so all segments must
				// already be attached before this call.
				GameObject multiLineMarker = rayCaster.CreateCompletedMultiLine(parentMultiLine, c);
				multiLineMarker.GetComponent<PlaneData>().Init();
				multiLineMarker.GetComponent<PlaneData>().SetRayCaster(rayCaster);

				// Files without onOffStatus keep the toggle state set at creation.
				if (currSample.SelectSingleNode ("onOffStatus") != null) {
					multiLineMarker.GetComponent<PlaneData>().sb.onOffToggle.isOn = parseBoolean (currSample.SelectSingleNode ("onOffStatus").InnerText);
				}
			} else if (currSample.SelectSingleNode ("probeType").InnerText == "TEXTLABEL") {
				Vector3 pos = parseVector3 (currSample.SelectSingleNode ("pos").InnerText);
				Quaternion quat = parseQuaternion (currSample.SelectSingleNode ("rot").InnerText);
				Color c = parseColor (currSample.SelectSingleNode ("colour").InnerText);
				string labelText = currSample.SelectSingleNode ("labelText").InnerText;
				int fontSize = int.Parse(currSample.SelectSingleNode ("fontSize").InnerText);

				GameObject theLabelMarker = rayCaster.CreateCompletedLabel(pos, quat, c, labelText, fontSize);
				theLabelMarker.GetComponent<PlaneData>().Init();
				theLabelMarker.GetComponent<PlaneData>().SetRayCaster(rayCaster);

				if (currSample.SelectSingleNode ("onOffStatus") != null) {
					theLabelMarker.GetComponent<PlaneData>().sb.onOffToggle.isOn = parseBoolean (currSample.SelectSingleNode ("onOffStatus").InnerText);
				}
			} else if (currSample.SelectSingleNode ("probeType").InnerText == "HOTSPOT") {
				Vector3 pos = parseVector3 (currSample.SelectSingleNode ("pos").InnerText);
				Quaternion quat = parseQuaternion(currSample.SelectSingleNode ("rot").InnerText);
				string url = currSample.SelectSingleNode ("url").InnerText;

				GameObject hotspot = rayCaster.CreateCompletedHotspot(pos, quat, url);
				hotspot.GetComponent<PlaneData>().Init();
				hotspot.GetComponent<PlaneData>().SetRayCaster(rayCaster);

				if (currSample.SelectSingleNode ("onOffStatus") != null) {
					hotspot.GetComponent<PlaneData>().sb.onOffToggle.isOn = parseBoolean (currSample.SelectSingleNode ("onOffStatus").InnerText);
				}
			} else if (currSample.SelectSingleNode ("probeType").InnerText == "BESTFITCIRCLE") {
				// fun stuff!
				Quaternion quat = parseQuaternion(currSample.SelectSingleNode ("rot").InnerText);
				Color c = parseColor (currSample.SelectSingleNode ("colour").InnerText);

				// The circle is created at the origin and its saved pos is not read. onOffStatus
				// is read below without a null check, so it must be present for this type.
				GameObject bfc = rayCaster.CreateCompletedBestFitCircle(Vector3.zero, quat, c);
				bfc.GetComponent<PlaneData>().Init();
				bfc.GetComponent<PlaneData>().SetRayCaster(rayCaster);
				bfc.GetComponent<PlaneData>().sb.onOffToggle.isOn = parseBoolean (currSample.SelectSingleNode ("onOffStatus").InnerText);				

				// get indices of active samples
				int numSamples = int.Parse(currSample.SelectSingleNode ("numSamples").InnerText);
				int[] indices = new int[numSamples];
				for (int i = 0; i < numSamples; i++) {
					string currIndex = "sampleIndex" + i;
					int index = int.Parse(currSample.SelectSingleNode (currIndex).InnerText);
					indices[i] = index;
				}
				// A later BESTFITCIRCLE sample in the same file replaces both static values, so
				// only the last one read stays current.
				CircleOfBestFitBehaviour.sampleIndices = indices;
				CircleOfBestFitBehaviour.currentBFC = bfc;

			} else {
				Vector3 pos = parseVector3 (currSample.SelectSingleNode ("pos").InnerText);
				Quaternion quat = parseQuaternion (currSample.SelectSingleNode ("rot").InnerText);
				Vector3 scale = parseVector3 (currSample.SelectSingleNode ("scale").InnerText);
				FeatureType ft = FeatureTypeUtil.ToFeatureType(currSample.SelectSingleNode ("featureType").InnerText);
				Probe p = ProbeUtil.ToProbe(currSample.SelectSingleNode ("probeType").InnerText);

				GameObject marker;
				// RULER samples also need measurementPosition and measurementText, and they use
				// the longer CreateCompletedMarker overload.
				if (currSample.SelectSingleNode ("probeType").InnerText == "RULER") {
					Vector3 rulerMeasurementPos = parseVector3 (currSample.SelectSingleNode ("measurementPosition").InnerText);
					string rulerMeasurementText = currSample.SelectSingleNode ("measurementText").InnerText;

					marker = rayCaster.CreateCompletedMarker (pos, quat, scale, ft, p, rulerMeasurementPos, rulerMeasurementText);
				} else {
					marker = rayCaster.CreateCompletedMarker (pos, quat, scale, ft, p);
				}

				// As in every other branch, Init and then SetRayCaster are called on the new
				// sample's PlaneData before its toggles are set.
				marker.GetComponent<PlaneData>().Init();
				marker.GetComponent<PlaneData>().SetRayCaster(rayCaster);

				// Each status is read only where the file holds it.
				if (currSample.SelectSingleNode ("onOffStatus") != null) {
					marker.GetComponent<PlaneData>().sb.onOffToggle.isOn = parseBoolean (currSample.SelectSingleNode ("onOffStatus").InnerText);
				}

				if (currSample.SelectSingleNode ("circleStatus") != null) {
					marker.GetComponent<PlaneData>().sb.greatCircleToggle.isOn = parseBoolean (currSample.SelectSingleNode ("circleStatus").InnerText);
				}
			}
		}

		// otherwise it doesn't show for display all
		StartCoroutine(extractSamples());
	}

	/// <summary>
	/// Waits once for the end of the current frame, so ExtractActiveSamples runs after every sample
	/// from the file has been created and initialised.
	/// </summary>
	IEnumerator extractSamples() {
		yield return new WaitForEndOfFrame ();
		bestFitCircleController.ExtractActiveSamples(false);
	}

	/// <summary>
	/// Registers new callbacks on the shared chooser each time, replacing any set by
	/// OpenSaveDialog; the chooser is hidden before the file's existence is checked.
	/// </summary>
	public void OpenLoadDialog() {
		fileChooser.setup (FileChooser.OPENSAVE.OPEN, "gvx");
		fileChooser.callbackYes =
				delegate(string filename) {
			fileChooser.gameObject.SetActive (false);
			if (System.IO.File.Exists (filename)) {
				LoadFromFile (filename, true);
				// Called after LoadFromFile so the project text ends as the .gvx path rather than
				// the map path set inside it.
				ChangeProjectText.ChangeText(filename);
			} else {
				Debug.Log ("The file does not exist: " + filename);
			}
		};
		fileChooser.callbackNo =
				delegate() {
			fileChooser.gameObject.SetActive (false);
		};
	}

	/// <summary>
	/// Reuses the same chooser; the chosen name goes straight to SaveToFile, whose XDocument.Save
	/// replaces an existing file.
	/// </summary>
	public void OpenSaveDialog() {
		fileChooser.setup (FileChooser.OPENSAVE.SAVE, "gvx");

        // set the default text for the save dialog
        string currProjectText = ChangeProjectText.GetText();
        // must get the file name from some of its parents
        int index = currProjectText.LastIndexOf(SLASH);
        // The default name is the text between the last SLASH and the last dot. For example,
        // "/x/proj.gvx" gives "proj".
        if(index > -1 && currProjectText.EndsWith(".gvx")) {
            // Reached only when the text contains SLASH and ends in ".gvx"; otherwise the input
            // keeps whatever setup put there.
            fileChooser.fileInput.text = currProjectText.Substring(index + 1,
                            currProjectText.LastIndexOf('.') - (index + 1));
        }

		fileChooser.callbackYes =
				delegate(string filename) {
			fileChooser.gameObject.SetActive (false);
			SaveToFile (filename);
			// After the save, the project text becomes the saved path, so the next save dialog
			// proposes the same name.
			ChangeProjectText.ChangeText(filename);
		};
		fileChooser.callbackNo =
				delegate() {
			fileChooser.gameObject.SetActive (false);
		};
	}

	/// <summary>
	/// Components are joined with commas, each number written with a dot whatever the culture, and
	/// parseVector3 splits them on commas again.
	/// </summary>
	string printVector3(Vector3 v) {
		string s = "";
		s += v.x.ToString(CultureInfo.InvariantCulture);
		s += ",";
		s += v.y.ToString(CultureInfo.InvariantCulture);
		s += ",";
		s += v.z.ToString(CultureInfo.InvariantCulture);

		return s;
	}

	/// <summary>
	/// Writes lowercase "true" or "false", the only form parseBoolean accepts as true.
	/// </summary>
	string printBoolean(bool b) {
		string s = "";
		if (b) {
			s = "true";
		} else {
			s = "false";
		}

		return s;
	}

	/// <summary>
	/// Alpha is not written; parseColor's three-argument Color gives an alpha of 1 on load.
	/// </summary>
	string printColour(Color col) {
		string s = "";
		s += col.r.ToString(CultureInfo.InvariantCulture);
		s += ",";
		s += col.g.ToString(CultureInfo.InvariantCulture);
		s += ",";
		s += col.b.ToString(CultureInfo.InvariantCulture);

		return s;
	}

	/// <summary>
	/// Components are written in x, y, z, w order, the order parseQuaternion reads and the
	/// Quaternion constructor expects.
	/// </summary>
	string printQuaternion(Quaternion q) {
		string s = "";
		s += q.x.ToString(CultureInfo.InvariantCulture);
		s += ",";
		s += q.y.ToString(CultureInfo.InvariantCulture);
		s += ",";
		s += q.z.ToString(CultureInfo.InvariantCulture);
		s += ",";
		s += q.w.ToString(CultureInfo.InvariantCulture);

		return s;
	}

	/// <summary>
	/// Expects at least three comma-separated parts; fewer throws an IndexOutOfRangeException and
	/// extra parts are ignored.
	/// </summary>
	Vector3 parseVector3(string vStr) {
		string[] xyz = vStr.Split (",".ToCharArray());

		float x = float.Parse(xyz[0], CultureInfo.InvariantCulture);
		float y = float.Parse(xyz[1], CultureInfo.InvariantCulture);
		float z = float.Parse(xyz[2], CultureInfo.InvariantCulture);

		Vector3 v = new Vector3(x, y, z);
		return v;
	}

	Color parseColor(string cStr) {
		string[] rgb = cStr.Split (",".ToCharArray());

		float r = float.Parse(rgb[0], CultureInfo.InvariantCulture);
		float g = float.Parse(rgb[1], CultureInfo.InvariantCulture);
		float b = float.Parse(rgb[2], CultureInfo.InvariantCulture);

		Color c = new Color(r, g, b);
		return c;
	}

	/// <summary>
	/// The comparison is case-sensitive: only exact "true" returns true, so "True" or any other
	/// text gives false.
	/// </summary>
	bool parseBoolean(string bStr) {
		if (bStr.Equals ("true")) {
			return true;
		}

		return false;
	}

	Quaternion parseQuaternion(string qStr) {
		string[] xyzw = qStr.Split (",".ToCharArray());

		float x = float.Parse(xyzw[0], CultureInfo.InvariantCulture);
		float y = float.Parse(xyzw[1], CultureInfo.InvariantCulture);
		float z = float.Parse(xyzw[2], CultureInfo.InvariantCulture);
		float w = float.Parse(xyzw[3], CultureInfo.InvariantCulture);

		Quaternion q = new Quaternion(x, y, z, w);

		return q;
	}

	/// <summary>
	/// Builds the path from relTo to absPath, comparing parts without regard to case. For absPath
	/// "C:\data\m.kmz" and relTo "C:\data\proj\p.gvx", it returns "..\..\m.kmz" with true. It
	/// returns absPath with false when the first parts differ or when tempSave is set.
	/// </summary>
	public static bool MakeRelativePath(string absPath, string relTo, bool tempSave, out string relPath) {
		// Splitting uses the platform's separator character. The file name of relTo is itself one
		// part, so it adds one "..", which ConstructAbsPath undoes by starting from the .gvx file
		// path.
		string[] absParts = absPath.Split (Path.DirectorySeparatorChar);
		string[] relParts = relTo.Split (Path.DirectorySeparatorChar);
		int minLength = absParts.Length < relParts.Length ? absParts.Length : relParts.Length;

		// The loop stops at the first differing part, so lastCommonRoot ends as the index of the
		// last matching part, or -1 when the first parts differ.
		int lastCommonRoot = -1;
		int index;

		//get the last common root
		for (index = 0; index < minLength; index++) {
			if (absParts [index].Equals(relParts [index], System.StringComparison.OrdinalIgnoreCase)) {
				lastCommonRoot = index;
			} else {
				break;
			}
		}

		//the paths are only related to their common parent dir (base dir) if it's
		//at least the disk partition

		if (lastCommonRoot < index - 2) {
			relPath = absPath;
			return false;
		} else if (lastCommonRoot == -1) {
			Debug.Log ("The path of the two files doesn't have any common base.");
			relPath = absPath;
			return false;
		} else if (tempSave) {
			relPath = absPath;
			return false;
		}

		//build the relative path
		StringBuilder sb = new StringBuilder();
		// One ".." is added for every part of relTo after the common root, its file name included.
		for(index = lastCommonRoot+1; index < relParts.Length; index++)
		{
			sb.Append ("..");
			sb.Append(Path.DirectorySeparatorChar);
		}

		// Then come the remaining directories of absPath, each followed by the separator, and
		// finally its file name with no trailing separator.
		for (index = lastCommonRoot + 1; index < absParts.Length-1; index++) {
			sb.Append (absParts [index]);
				sb.Append(Path.DirectorySeparatorChar);
		}
		sb.Append (absParts [absParts.Length - 1]);

		relPath = sb.ToString();
		return true;
	}

	/// <summary>
	/// absPath here is the loaded .gvx file path, and each leading ".." takes one GetDirectoryName
	/// step from it. For example, "C:\data\proj\p.gvx" with "..\..\m.kmz" goes to "C:\data\proj",
	/// then to "C:\data", and appending the rest gives "C:\data\m.kmz".
	/// </summary>
	public static string ConstructAbsPath(string absPath, string relPath) {
		string basePath = absPath; // first set to what I  relate to
		string[] relParts = relPath.Split(Path.DirectorySeparatorChar);
		int upCount = 0;
		
		// Only leading ".." parts are counted; any later ".." parts are copied as they stand.
		while (relParts[upCount] == "..") {
			basePath = Path.GetDirectoryName(basePath);
			upCount++;
		}

		StringBuilder sb = new StringBuilder();

		for(int i=upCount; i<relParts.Length; i++)
		{
			// Each remaining part is prefixed with the separator, since GetDirectoryName returns
			// the directory without a trailing one.
			sb.Append (Path.DirectorySeparatorChar);
			sb.Append (relParts[i]);
		}

		string newAbsPath = basePath + sb.ToString();

		return newAbsPath;
	}

	// to make sure we open the last experiment
	void OnApplicationQuit() {
        // Saves only when the container has children, so quitting with no samples leaves any
        // earlier temp.gvx untouched.
        if (samplesContainer.transform.childCount > 0) {
			// The flag is set just for this call, so MakeRelativePath keeps the map path absolute;
			// it is cleared again afterwards.
			tempSaving = true;
			SaveToFile (Application.dataPath.Replace("/", SLASH) + SLASH + "temp.gvx");
			tempSaving = false;
		}
	}

	public void LoadPreviousFile() {
		// Reads the same temp.gvx path that OnApplicationQuit writes; when that file does not
		// exist, File.ReadAllText throws.
		LoadFromFile(Application.dataPath.Replace("/", SLASH) + SLASH + "temp.gvx", true);
	}
}
