using UnityEngine;
using System.Globalization;
using System.IO;
using System.Text;

/// <summary>
/// Writes every sample to a CSV or DXF file that the chooser names. Coordinates are in metres on the
/// model's own axes: the scene position with the import's offset, scale and axis change undone
/// (see GPSCoords and ColladaImporter).
/// </summary>
public class Export : MonoBehaviour {
	/// <summary>
	/// The last saved project; its folder and name are the chooser's default.
	/// </summary>
	public static string fileName;

	public FileChooser fileChooser;
	public GameObject samplesContainer;
	public GPSCoords gps;

	public void ExportFile(string format) {
		if (!string.IsNullOrEmpty(fileName)) {
			fileChooser.directory = Path.GetDirectoryName(fileName);
		}
		fileChooser.setup(FileChooser.OPENSAVE.SAVE, format);
		if (!string.IsNullOrEmpty(fileName)) {
			fileChooser.fileInput.text = Path.GetFileNameWithoutExtension(fileName);
		}
		fileChooser.callbackYes = delegate (string path) {
			fileChooser.gameObject.SetActive(false);
			// Inactive samples are exported too, as SaveToFile saves them.
			PlaneData[] samples = samplesContainer.GetComponentsInChildren<PlaneData>(true);
			File.WriteAllText(path, format == "dxf" ? ToDXF(samples) : ToCSV(samples));
			Debug.Log("Exported " + samples.Length + " samples to " + path);
		};
		fileChooser.callbackNo = delegate {
			fileChooser.gameObject.SetActive(false);
		};
	}

	string ToCSV(PlaneData[] samples) {
		StringBuilder sb = new StringBuilder("Probe,Feature,Dip/Plunge,DipDirection/Trend,X,Y,Z,Text\n");
		foreach (PlaneData pd in samples) {
			Probe p = pd.GetProbeType();
			bool oriented = p != Probe.MULTILINE && p != Probe.TEXTLABEL && p != Probe.RULER && p != Probe.HOTSPOT;
			Vector3 v = ModelPosition(pd);
			sb.Append(ProbeUtil.ToString(p)).Append(',').Append(Quote(Feature(pd))).Append(',');
			sb.Append(oriented ? Number(pd.GetDip()) : "").Append(',').Append(oriented ? Number(pd.GetDipDirection()) : "").Append(',');
			sb.Append(Number(v.x)).Append(',').Append(Number(v.y)).Append(',').Append(Number(v.z)).Append(',');
			sb.Append(Quote(SampleText(pd))).Append('\n');
		}
		return sb.ToString();
	}

	string ToDXF(PlaneData[] samples) {
		StringBuilder sb = new StringBuilder("0\nSECTION\n2\nENTITIES\n");
		foreach (PlaneData pd in samples) {
			Vector3 v = ModelPosition(pd);
			sb.Append("0\nPOINT\n8\n").Append(Feature(pd));
			sb.Append("\n10\n").Append(Number(v.x)).Append("\n20\n").Append(Number(v.y)).Append("\n30\n").Append(Number(v.z)).Append('\n');
		}
		return sb.Append("0\nENDSEC\n0\nEOF\n").ToString();
	}

	// The import turned the model's Z_UP (x, y, z) into the scene's (-x, z, -y).
	Vector3 ModelPosition(PlaneData pd) {
		Vector3 v = (pd.transform.position + gps.modelOffset) * gps.modelScale;
		return new Vector3(-v.x, -v.z, v.y);
	}

	// Hotspots and best fit circles are named by their kind, as SaveToFile names them; the rest by the feature they carry.
	static string Feature(PlaneData pd) {
		Probe p = pd.GetProbeType();
		return FeatureTypeUtil.ToString(p == Probe.HOTSPOT ? FeatureType.HOTSPOT : p == Probe.BESTFITCIRCLE ? FeatureType.BESTFITCIRCLE : pd.GetFeatureType());
	}

	string SampleText(PlaneData pd) {
		Probe p = pd.GetProbeType();
		if (p == Probe.HOTSPOT) {
			return pd.GetUrl();
		}
		return (p == Probe.TEXTLABEL || p == Probe.RULER) && pd.annotationLabel != null ? pd.annotationLabel.text : "";
	}

	static string Number(float f) {
		return f.ToString("0.######", CultureInfo.InvariantCulture);
	}

	static string Quote(string s) {
		if (s == null) {
			return "";
		}
		return s.IndexOfAny(new[] { ',', '"', '\n' }) < 0 ? s : "\"" + s.Replace("\"", "\"\"") + "\"";
	}
}
