using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Button behaviour for the Stereo Net
/// </summary>
public class StereoNetPointBehaviour : MonoBehaviour {

	public SampleButton sample;
	public GameObject point, greatCircle;
	public GameObject lineSegmentPrefab;
	public ToggleController toggleController;

	private Toggle t;

	/// <summary>
	/// Selecting the pole on the stereonet selects the sample's own toggle. Deselecting the pole
	/// leaves the sample unchanged.
	/// </summary>
	private void Start()
	{
		t = point.GetComponent<Toggle>();
		t.onValueChanged.AddListener(ClickButton);
	}


	private void ClickButton(bool value)
	{
		if (value)
			sample.gameObject.GetComponent<Toggle> ().isOn = true;
	}

	/// <summary>
	/// Sets the colour of the eigenvector pole or great circle
	/// </summary>
	/// <param name="col">New colour.</param>
	public void SetColour(Color col) {
		if (point != null)
			point.GetComponent<Image> ().color = col;

		if (greatCircle != null) {
			// Every Image under greatCircle is recoloured, however many there are.
			Image[] uiImages = greatCircle.GetComponentsInChildren<Image> ();

			foreach (Image uiImage in uiImages)
				uiImage.color = col;
		}
	}

	/// <summary>
	/// Pole and great circle are shown alternately. Without a great circle, the pole is left as it
	/// is.
	/// </summary>
	public void ToggleGreatCircle(bool showCircle) {
		if (greatCircle != null) {
			greatCircle.SetActive (showCircle);
			point.SetActive (!showCircle);
		}
	}
		
	/// <summary>
	/// Shows or hides both together; greatCircle and point must both be assigned.
	/// </summary>
	public void DisplayCircleAndPole(bool displaying) {
		greatCircle.SetActive (displaying);

		point.SetActive (displaying);
	}


}
