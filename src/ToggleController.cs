using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps the two master toggles, "all samples shown" and "all as great circles", in line with
/// sample counts that are held in statics.
/// </summary>
public class ToggleController : MonoBehaviour {

	/// <summary>
	/// controls all toggle values for the samples and great circles toggles
	/// </summary>
	public static ToggleController instance;

	/// <summary>
	/// The on off toggle.
	/// </summary>
	public Toggle onOffToggle;
	/// <summary>
	/// The great circles toggle.
	/// </summary>
	public Toggle greatCirclesToggle;


	/// <summary>
	/// The number of samples in the scene.
	/// </summary>
	static int numberOfSamples = 0, numberOfSamplesDisplaying = 0, numberOfSamplesAbleToBeCircles = 0, numberOfSamplesAsCircle = 0;
	/// <summary>
	///  Raycast controller.access samplebutton script of each added sample
	/// </summary>
	public RayCaster raycastController;
		
	/// <summary>
	/// Set just before a count method switches a master toggle off itself. The listener then skips
	/// applying that value to every sample and clears the flag.
	/// </summary>
	private bool manualOverride = false;

	// Use this for initialization
	void Awake () {
		// The counts are static and would otherwise carry over from an earlier instance.
		instance = this;
		manualOverride = false;
		numberOfSamples = 0;
		numberOfSamplesDisplaying = 0;
		numberOfSamplesAbleToBeCircles = 0;
		numberOfSamplesAsCircle = 0;
	}

	void Start() {

		onOffToggle.onValueChanged.AddListener(delegate {DisplayAllOrNone(onOffToggle.isOn); });
	

		greatCirclesToggle.onValueChanged.AddListener (delegate {ShowAllAsCircles(greatCirclesToggle.isOn); });
	}
	
	// Update is called once per frame

	void Update () {
	
	}

	/// <summary>
	/// shows all samples or no samples
	/// </summary>
	/// <param name="displaying">if set to <c>true</c> displaying.</param>
	private void DisplayAllOrNone(bool displaying) {
		if (!manualOverride) {

			GameObject listOfSamples = raycastController.ListOfSamples;
			SampleButton[] stereoNetDisplayers = listOfSamples.GetComponentsInChildren<SampleButton> ();
			// The image under child 0's child 1 marks the mixed state where only some samples are
			// shown. Setting all or none removes that state.
			onOffToggle.transform.GetChild (0).transform.GetChild (1).GetComponent<Image> ().gameObject.SetActive (false);
		
			foreach (SampleButton sB in stereoNetDisplayers)
				sB.onOffToggle.isOn = displaying;
			
			// Assigned after the loop, so the count ends at all or none whatever happened during
			// it.
			numberOfSamplesDisplaying = displaying ? numberOfSamples : 0;
			manualOverride = false;
		} else
			manualOverride = false;
	}

	/// <summary>
	/// all samples that can be represented as circles that haven't been are represented as circles
	/// </summary>
	/// <param name="asCircles">If set to <c>true</c>, as circles.</param>
	private void ShowAllAsCircles(bool asCircles) {
		Debug.Log ("Greatcircle showallascircles");
		if (!manualOverride) {

			int bestFitCircles = 0;

			GameObject listOfSamples = raycastController.ListOfSamples;
			SampleButton[] stereoNetDisplayers = listOfSamples.GetComponentsInChildren<SampleButton> ();
			// Best-fit circle samples are left alone and counted in bestFitCircles; all others
			// follow the master toggle.
			foreach (SampleButton sB in stereoNetDisplayers)
				if (sB.probeType != Probe.BESTFITCIRCLE)
					sB.greatCircleToggle.isOn = asCircles;
				else
					bestFitCircles++;

			if (!asCircles && bestFitCircles > 0) 
				greatCirclesToggle.transform.GetChild (0).transform.GetChild (1).GetComponent<Image> ().gameObject.SetActive (true);
			else if (asCircles) 
				greatCirclesToggle.transform.GetChild (0).transform.GetChild (1).GetComponent<Image> ().gameObject.SetActive (false);
			

			// With 5 circle-capable samples, 2 of them best-fit circles, switching off leaves the
			// count at 2.
			numberOfSamplesAsCircle = asCircles ? numberOfSamplesAbleToBeCircles : bestFitCircles;
			manualOverride = false;
		} else
			manualOverride = false;
	}


	/// <summary>
	/// Adds a sample to the overall count.
	/// </summary>
	/// <param name="canBeCircle">If set to <c>true</c> the sample can be represented as a circle.</param>
	public void AddSample(bool canBeCircle) {
		
		// Adding a shown sample while others exist but are all hidden creates the mixed state.
		if (numberOfSamplesDisplaying == 0) { 

			if (numberOfSamples != 0) {
				onOffToggle.isOn = false;
				onOffToggle.transform.GetChild (0).transform.GetChild (1).GetComponent<Image> ().gameObject.SetActive (true);
			}
			onOffToggle.interactable = true;
		}

		// A new sample always counts as displayed.
		numberOfSamples++;
		numberOfSamplesDisplaying++;

		if (canBeCircle) {

			if (numberOfSamplesAbleToBeCircles == 0) {
				greatCirclesToggle.interactable = true;
			}
		
			numberOfSamplesAbleToBeCircles++;
		}
	}


	/// <summary>
	/// Removes a sample from the overall count.
	/// </summary>
	/// <param name="canBeCircle">If set to <c>true</c> sample can be circle.</param>
	/// <param name="isDisplayingAsCircle">If set to <c>true</c> is displaying as circle.</param>
	/// <param name="currentlyDisplaying">If set to <c>true</c> currently displaying.</param>
	public void RemoveSample(bool canBeCircle, bool isDisplayingAsCircle, bool currentlyDisplaying) {
		// Callers pass the sample's state, so each count drops only where the sample was counted.
		numberOfSamples--;

		if (currentlyDisplaying)
			numberOfSamplesDisplaying--;

		if (canBeCircle)
			numberOfSamplesAbleToBeCircles--;

		if (isDisplayingAsCircle) 
			numberOfSamplesAsCircle--;
		
		
		if (numberOfSamplesDisplaying == 0 && numberOfSamples != 0) {
			onOffToggle.isOn = false;
			onOffToggle.transform.GetChild (0).transform.GetChild (1).GetComponent<Image> ().gameObject.SetActive (false);

		} else if (numberOfSamplesDisplaying == numberOfSamples) {
			onOffToggle.isOn = true;
			onOffToggle.transform.GetChild (0).transform.GetChild (1).GetComponent<Image> ().gameObject.SetActive (false);
		}

		// With no samples left, the master toggle is reset to on and disabled until the next
		// AddSample.
		if (numberOfSamples == 0) {
			onOffToggle.isOn = true;
			onOffToggle.interactable = false;
			onOffToggle.transform.GetChild (0).transform.GetChild (1).GetComponent<Image> ().gameObject.SetActive (false);
		}

			
		if (numberOfSamplesAbleToBeCircles == 0) {
			greatCirclesToggle.isOn = false;
			greatCirclesToggle.interactable = false;
			greatCirclesToggle.transform.GetChild (0).transform.GetChild (1).GetComponent<Image> ().gameObject.SetActive (false);
		}
	}
		
	public void IncrementDisplaying() {
		if (numberOfSamplesDisplaying == 0) {
			onOffToggle.isOn = false;
			onOffToggle.transform.GetChild (0).transform.GetChild (1).GetComponent<Image> ().gameObject.SetActive (true);
		}

		numberOfSamplesDisplaying++;

		if (numberOfSamplesDisplaying == numberOfSamples) {
			onOffToggle.isOn = true;
			onOffToggle.transform.GetChild (0).transform.GetChild (1).GetComponent<Image> ().gameObject.SetActive (false);
		}
	}

	public void DecrementDisplaying() {
		// Leaving the all-shown state turns the master off; manualOverride stops that from hiding
		// every sample.
		if (numberOfSamplesDisplaying == numberOfSamples) {
			manualOverride = true;
			onOffToggle.isOn = false;
			onOffToggle.transform.GetChild (0).transform.GetChild (1).GetComponent<Image> ().gameObject.SetActive (true);
		}

		numberOfSamplesDisplaying--;

		// When nothing is shown, the toggle is off with no mixed-state mark.
		if (numberOfSamplesDisplaying == 0) {
			onOffToggle.isOn = false;

			onOffToggle.transform.GetChild (0).transform.GetChild (1).GetComponent<Image> ().gameObject.SetActive (false);
		}
	}

	public void IncrementCircles() {
		if (numberOfSamplesAsCircle == 0) {
			greatCirclesToggle.isOn = false;
			greatCirclesToggle.transform.GetChild (0).transform.GetChild (1).GetComponent<Image> ().gameObject.SetActive (true);
		}

		numberOfSamplesAsCircle++;


		if (numberOfSamplesAsCircle == numberOfSamplesAbleToBeCircles) {
			greatCirclesToggle.isOn = true;
			greatCirclesToggle.transform.GetChild (0).transform.GetChild (1).GetComponent<Image> ().gameObject.SetActive (false);
		}
	}

	public void DecrementCircles() {
		Debug.Log ("Greatcircle decrement");
		// Same rule as DecrementDisplaying, applied to the great circle count.
		if (numberOfSamplesAsCircle == numberOfSamplesAbleToBeCircles) {
			Debug.Log ("samples as circle = satbc " + numberOfSamplesAbleToBeCircles);
			manualOverride = true;
			greatCirclesToggle.isOn = false;
			greatCirclesToggle.transform.GetChild (0).transform.GetChild (1).GetComponent<Image> ().gameObject.SetActive (true);
		}

		numberOfSamplesAsCircle--;

		Debug.Log ("#of circles: " + numberOfSamplesAsCircle +", #of possible circles: " + numberOfSamplesAbleToBeCircles);

		if (numberOfSamplesAsCircle == 0) {
			Debug.Log ("samples as circle = 0");

			greatCirclesToggle.isOn = false;
			greatCirclesToggle.transform.GetChild (0).transform.GetChild (1).GetComponent<Image> ().gameObject.SetActive (false);

		}
	}
}
