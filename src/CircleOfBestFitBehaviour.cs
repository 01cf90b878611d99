using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Keeps the circle state for the dialogs: counts per sample and feature kind, a direction cosine
/// sum, and the samples that feed the best fit circle.
/// </summary>
public class CircleOfBestFitBehaviour : MonoBehaviour {

	public static CircleOfBestFitBehaviour instance;					// static instance of this behaviour
	public GameObject listOfSamples;									// reference to the object containing sample buttons
	public RayCaster raycastController;									// reference to the RayCaster behaviour
	public ToggleController toggleController;							// reference to the ToggleController behaviour
	public List<UnityEngine.UI.Button> cancelButtons = new List<UnityEngine.UI.Button>();				// the dialog's cancel button
	public List<UnityEngine.UI.Button> continueButtons = new List<UnityEngine.UI.Button>();				// the dialog's continue button
	public GameObject warningDialog;									// dialog to display when a sample's on/off toggle turns off
	public GameObject validityWarningDialog;							// displays when the current circle has anomalies, such as insufficient samples or sample type mixing
	public GameObject notEnoughActiveSamples;							// dialog to display if there are not enough active samples (less than 2)
	public GameObject differentSampleTypes;								// dialog to display if there are different sample types (i.e. point and line on same circle)
	public UnityEngine.UI.Text sampleTypesWarningText;				// text explaining too many sample types
	public GameObject differentFeatureTypes;							// dialog to display if there are different feature types (i.e. bedding and fault on same circle)
	public UnityEngine.UI.Text featureTypesWarningText;				// text explaining too many feature types
	public GameObject deletionWarningDialog;							// dialog to display when a sample has been deleted
	public Button continueDeleteButton;									// dialog's continue button
	public Button cancelDeleteButton;									// dialog's cancel button
	private SampleButton sbToDelete;									// the sample button that's been deleted

	private int numberOfActiveSamples;									// number of active samples allowed to be put into the circle
	private float[,] directionCosineMatrix; 							// the direction cosine matrix
	private int[] featureTypes;											// array containing the frequency of types of features
	private int[] sampleTypes;											// array containing the frequency of types of samples
	public static List<SampleButton> activeSamples = new List<SampleButton>(); 	// list of SampleButtons who are on and are of type point or line
	public static GameObject currentBFC;								// temporary best fit circle created from currently selected samples
	public static int[] sampleIndices = null;							// List of sample indices relative to running order in Linked List
	private bool initialised;											// initialisation check
	public Toggle firstSample;											// first sample in the circle

	public List<float> trends = new List<float>();                      // dip directions of the extracted samples
	public List<float> plunges = new List<float>();                     // dips of the extracted samples
	public static readonly Color circleColour = new Color(0.5f, 0.0f, 0.2f, 0.9f);   // colour for the best fit circle

	void Start()
	{
		instance = this;
		Reset();

		// The lambdas read the fields when clicked, so DisplayDeleteWarning must store sbToDelete
		// before the continue button is pressed.
		cancelDeleteButton.onClick.AddListener(() => {
			deletionWarningDialog.SetActive(false);
		});

		continueDeleteButton.onClick.AddListener(() => {
			RemoveSample(sbToDelete);
		});

		// Cancel drops the samples Init gathered, so no circle is taken to hold them.
		foreach(Button b in cancelButtons){
			b.onClick.AddListener(() => {
				validityWarningDialog.SetActive(false);
				notEnoughActiveSamples.SetActive(false);
				differentFeatureTypes.SetActive(false);
				differentSampleTypes.SetActive(false);
				Reset();
			});
		}

		// Continue builds the circle even when a validity warning is showing.
		foreach(Button b in continueButtons){
			b.onClick.AddListener(() => {
				validityWarningDialog.SetActive(false);
				notEnoughActiveSamples.SetActive(false);
				differentFeatureTypes.SetActive(false);
				differentSampleTypes.SetActive(false);
				CreateNewInstance(false);
			});
		}

	}

	/*
		Sets the on/off toggle of the current best fit circle's sample to the given interactability
	*/
	public void SetInteractable(bool interactable)
	{
		if(currentBFC != null)
		{
			Toggle onOffToggle = currentBFC.GetComponent<PlaneData>().sb.onOffToggle;
			if(!interactable)
			{
				// Locking forces the toggle on, so the circle cannot be locked with its sample
				// switched off.
				onOffToggle.isOn = true;
			}
			onOffToggle.interactable = interactable;
		}
	}

	/*
		Extracts the active samples from the current selection through the UI and stores them in activeSamples
	*/
	public void ExtractActiveSamples(bool usesIndices)
	{
		// Child order decides what sampleIndices point at; an index past the end throws.
		SampleButton[] samples = listOfSamples.GetComponentsInChildren<SampleButton>();
		Reset();

		if(usesIndices)
		{

			if(sampleIndices != null)
			{
				for(int i = 0; i < sampleIndices.Length; i++)
				{
					activeSamples.Add(samples[sampleIndices[i]]);
				}
			}
			// Indices are used once; the next call needs them set again.
			sampleIndices = null;
		}
		else
		{
			foreach(SampleButton sample in samples)
			{
				// Only orientation-bearing samples count: circles, labels, rulers, hotspots and
				// multilines are skipped.
				if(sample.onOffToggle.isOn && sample.probeType != Probe.BESTFITCIRCLE && sample.probeType != Probe.TEXTLABEL
				   && sample.probeType != Probe.RULER && sample.probeType != Probe.HOTSPOT && sample.probeType != Probe.MULTILINE)
				{
					activeSamples.Add(sample);
				}
			}
		}

		// Reset above emptied activeSamples, trends, plunges, the matrix and the type counts, so
		// each holds the samples walked here once.
		foreach(SampleButton sample in activeSamples)
		{
			UpdateMatrix(sample.rayCastPoint.transform.forward, true);
			UpdateSampleAndFeatureTypes(sample.probeType, sample.GetFeatureType(), true);
			trends.Add(sample.GetDipDirection());
			plunges.Add(sample.GetDip());
		}
	}

	/*
		Initialisation. Let's the manager know the existence of a new BFC
	*/
	public void Init()
	{
		// Null when the list holds no SampleButton; the count below then stays 0.
		firstSample = listOfSamples.GetComponentsInChildren<SampleButton>().FirstOrDefault()?.transform.GetChild(0).GetChild(0).GetComponent<Toggle>();

		// Drops the previous circle, then zeroes the counters before recounting.
		if(currentBFC != null)
		{
			SetInteractable();
			currentBFC.GetComponent<PlaneData>().sb.DeleteBFC();
		}
		Reset();

		SampleButton[] samples = listOfSamples.GetComponentsInChildren<SampleButton>();

		//collects all info required from the samples to help with validity checking
		foreach(SampleButton sample in samples)
		{
			if(sample.onOffToggle.isOn && sample.probeType != Probe.BESTFITCIRCLE && sample.probeType != Probe.TEXTLABEL
			   && sample.probeType != Probe.RULER && sample.probeType != Probe.HOTSPOT && sample.probeType != Probe.MULTILINE)
			{
				numberOfActiveSamples++;

				Vector3 rot = sample.rayCastPoint.transform.forward;

				UpdateMatrix(rot, true);
				UpdateSampleAndFeatureTypes(sample.probeType, sample.GetFeatureType(), true);
			}
		}

		initialised = true;
		if(initialised)
		{
			HandleCircleValidity(numberOfActiveSamples);
		}

		ExtractActiveSamples(false);
	}

	/*
		Method to be called by SampleButtons when they are toggled on or off
	*/
	public void ToggleSample(SampleButton sample, bool adding, bool forceToggle)
	{
	}

	/*	
		Displays the deletion warning dialog	
	*/
	public void DisplayDeleteWarning(SampleButton sb)
	{
		print("display: sample is " + sb);
		deletionWarningDialog.SetActive(true);
		sbToDelete = sb;
	}

	/*
		Removes a sample upon deletion
	*/
	private void RemoveSample(SampleButton sb)
	{
		ToggleSample(sb, false, true);
		activeSamples.Remove(sb);
		sb.Delete(true);
		deletionWarningDialog.SetActive(false);
		StartCoroutine(WaitOneFrame(sb));
	}

	/*
		Coroutine to wait one frame to ensure sample has been destroyed before refreshing the best fit circle
	*/
	private IEnumerator WaitOneFrame(SampleButton sb)
	{
		// Yielding 0 resumes on the next frame.
		yield return 0;
		CreateNewInstance(true);
		ExtractActiveSamples(false);
		// Fewer than two samples cannot define a circle, so the one just built is removed again.
		if(activeSamples.Count < 2)
		{
			currentBFC.GetComponent<PlaneData>().sb.DeleteBFC();
			Reset();
		}
		yield return 0;
	}

	/*
		Resets all arrays and sets counters back to 0
	*/
	public void Reset()
	{
		numberOfActiveSamples = 0;
		directionCosineMatrix = new float[3,3];
		// Arrays are sized by member count and indexed by casting enum values, so both enums must
		// run from zero without gaps.
		featureTypes = new int[Enum.GetNames(typeof(FeatureType)).Length];
		sampleTypes = new int[Enum.GetNames(typeof(Probe)).Length];
		activeSamples.Clear();
		trends.Clear();
		plunges.Clear();
	}

	/*
		Selects the circle, locking them in
	*/
	public void selectCircle()
	{
		foreach(SampleButton sample in activeSamples)
		{
			sample.onOffToggle.isOn = true;
			sample.onOffToggle.interactable = false;
		}
	}

	/*
		Deselects the circle, allowing them to be toggled
	*/
	public void deselectCircle()
	{
		foreach(SampleButton sample in activeSamples)
		{
			sample.RevertToDefaultColour();
			sample.onOffToggle.interactable = true;
		}
	}

	/*
		Sets all samples in a circle back to interactable
	*/
	public void SetInteractable()
	{
		foreach(SampleButton sample in activeSamples)
		{
			sample.onOffToggle.interactable = true;
		}
	}

	public void FinishCircle()
	{
		SampleButton[] samples = listOfSamples.GetComponentsInChildren<SampleButton>();
		
		//collects all info required from the samples to help with validity checking
		foreach(SampleButton sample in samples)
		{
			if(sample.onOffToggle.isOn && sample.probeType != Probe.BESTFITCIRCLE)
			{
				numberOfActiveSamples++;
				activeSamples.Add(sample);
			}
		}
	}

	private void UpdateSampleAndFeatureTypes(Probe p, FeatureType f, bool adding)
	{
		// adding false subtracts the same count, undoing an earlier add of that kind.
		sampleTypes[(int)p] = adding ? sampleTypes[(int)p] + 1 : sampleTypes[(int)p] - 1;
		featureTypes[(int)f] = adding ? featureTypes[(int)f] + 1 : featureTypes[(int)f] - 1;
	}

	/*
		Counts the different feature types that are active and fills in the warning text
		returns the number of different feature types that are active, 0 or 1 if valid
	*/
	private int CheckFeatureTypes()
	{
		string s = string.Empty;
		int count = 0;

		for(int i = 0; i < featureTypes.Length; i++)
		{
			// Names at most four kinds, one per line; six kinds give four names then "    + 2
			// more.".
			if(featureTypes[i] > 0)
			{
				count++;
				if(count <= 4)
				{
					FeatureType ft = (FeatureType)i;
					s += "\n" + FeatureTypeUtil.ToString(ft);
				}
			}
		}
		// The text is only written when kinds are mixed; otherwise the previous text stays.
		if(count > 1)
		{
			if(count > 4)
			{
				s += "    + " + (count - 4) + " more.";
			}
			featureTypesWarningText.text = s;
		}

		return count;
	}

	/*
		Checks whether points and lines are mixed
		returns TRUE if different sample types
	*/
	private bool CheckSampleTypes()
	{
		int count = 0;                              
		bool point = false, line = false;
		for(int i = 0; i < sampleTypes.Length; i++)
		{
			if(sampleTypes[i] > 0)
			{
				// Every active kind other than LINEATION counts as a point, so two point kinds
				// alone return false.
				if(i == (int)Probe.LINEATION)
				{
					line = true;
				}
				else
				{
					point = true;
				}
				if(point && line)
				{
					break;
				}
			}
		}
		return point && line;
	}

	/*
		Takes a vector and adds or subtracts the cross multiplied elements to the direction cosine matrix
	*/
	private void UpdateMatrix(Vector3 rot, bool adding)
	{
		for(int i = 0; i < 3; i++)
		{
			float x;
			if(i == 0)
			{
				x = rot.x;
			}
			else if(i == 1)
			{
				x = rot.y;
			}
			else
			{
				x = rot.z;
			}
			
			// Only the upper triangle (j >= i) is filled; the lower cells stay zero. Adding
			// (0,0,1) raises only [2,2] by 1.
			for(int j = i; j < 3; j++)
			{
				float y;
				if(j == 0)
				{
					y = rot.x;
				}
				else if(j == 1)
				{
					y = rot.y;
				}
				else
				{
					y = rot.z;
				}
				
				directionCosineMatrix[i, j] = adding ? directionCosineMatrix[i, j] + (x * y) : directionCosineMatrix[i, j] - (x * y);
			}
		}
	}

	/*
		Returns the best fit direction cosine vector
	*/
	private Vector3 GetBestFitDirectionCosine()
	{
		// Fixes z at 1 and solves for x and y from the sums, then rescales to unit length. When
		// [0,0]*[1,1] equals [0,1] squared, the division yields Infinity or NaN.
		float x = (directionCosineMatrix[0, 1] * directionCosineMatrix[1, 2] - directionCosineMatrix[0, 2] * directionCosineMatrix[1, 1]) / (directionCosineMatrix[0, 0] * directionCosineMatrix[1, 1] - directionCosineMatrix[0, 1] * directionCosineMatrix[0, 1]);
		float y = (directionCosineMatrix[0, 1] * directionCosineMatrix[0, 2] - directionCosineMatrix[1, 2] * directionCosineMatrix[0, 0]) / (directionCosineMatrix[0, 0] * directionCosineMatrix[1, 1] - directionCosineMatrix[0, 1] * directionCosineMatrix[0, 1]);
		float z = 1 / Mathf.Sqrt(1 + x * x + y * y);
		x *= z;	  
		y *= z;	 
		Debug.Log("Direction: " + new Vector3(x, y, z).ToString("F5"));
		return new Vector3(x, y, z);
	}

	/*
		Checks the validity of the circle
	*/
	private void HandleCircleValidity(int numActiveSamples)
	{
		// Only the first failure is shown: sample count, then point/line mixing, then feature
		// mixing. The circle is built only when all pass.
		if(numberOfActiveSamples < 2)
		{
			validityWarningDialog.SetActive(true);
			notEnoughActiveSamples.SetActive(true);
			differentFeatureTypes.SetActive(false);
			differentSampleTypes.SetActive(false);
		}
		else if(CheckSampleTypes())
		{
			validityWarningDialog.SetActive(true);
			notEnoughActiveSamples.SetActive(false);
			differentFeatureTypes.SetActive(false);
			differentSampleTypes.SetActive(true);
		}
		else if(CheckFeatureTypes() > 1)
		{
			validityWarningDialog.SetActive(true);
			notEnoughActiveSamples.SetActive(false);
			differentFeatureTypes.SetActive(true);
			differentSampleTypes.SetActive(false);
		}
		else
		{
			validityWarningDialog.SetActive(false);
			CreateNewInstance(false);
		}
	}

	private void CreateNewInstance(bool setInteractable)
	{
		if(currentBFC != null)
		{
			SetInteractable();
			currentBFC.GetComponent<PlaneData>().sb.DeleteBFC();
			Reset();
		}
		
		SampleButton[] samples = listOfSamples.GetComponentsInChildren<SampleButton>();
		List<SampleButton> circleSamples = new List<SampleButton>();
		
		//collects all info required from the samples to help with validity checking
		foreach(SampleButton sample in samples)
		{
			if(sample.onOffToggle.isOn && sample.probeType != Probe.BESTFITCIRCLE && sample.probeType != Probe.TEXTLABEL
			   && sample.probeType != Probe.RULER && sample.probeType != Probe.HOTSPOT && sample.probeType != Probe.MULTILINE)
			{
				circleSamples.Add(sample);
			}
		}

		Vector3 dir = BerryBFCRedone(circleSamples);

		currentBFC = raycastController.CreateBestFitCircle(dir);
		SampleButton sb = currentBFC.GetComponent<PlaneData>().sb;
		// The caller decides whether the new circle's toggle can be switched.
		sb.onOffToggle.interactable = setInteractable;
		ProbeType.currentBFCSampleButton = sb;
	}
	public void HideDeletionWarningDialog()
	{
		deletionWarningDialog.SetActive(false);
	}

	public void Bingham(List<float> T, List<float>P)
	{
		float halfpi = (float)Mathf.PI/2.0f;
		float twopi = (float)Mathf.PI*2.0f;
		int n = T.Count;

		// point-to-unit-vector
		for (int i = 0; i<n; i++)
		{
			Vector3 v = SphericalToCartesian(T[i], P[i], 0.0f);
		}
	}

	/// <summary>
	/// Angles are in radians and y is the vertical axis: radius 1, polar 0, elevation 0 gives
	/// (1,0,0).
	/// </summary>
	public static Vector3 SphericalToCartesian(float radius, float polar, float elevation)
	{
		Vector3 outCart = new Vector3();
		
		float a = radius * Mathf.Cos(elevation);
		outCart.x = a * Mathf.Cos(polar);
		outCart.y = radius * Mathf.Sin(elevation);
		outCart.z = a * Mathf.Sin(polar);	
		return outCart;
	}

	public Vector3 BerryBFCRedone (List<SampleButton> samples)
	{

		bool withPrints = false;
		float best = 1000000000;
		float besttr = -1.0f, bestpl = 0.0f;

		if(withPrints) UnityEngine.Debug.Log("<color=red>---------STARTING BFC GENERATION--------</color>");
		
		int n = samples.Count;

		List<float> samplePlunges = new List<float>(), sampleTrends = new List<float>();
		foreach (SampleButton sample in samples)
		{
			// switching Trend/Plunge for Dip/DipDr
			if(sample.probeType == Probe.LINEATION)
			{
				samplePlunges.Add(sample.GetDip());
				sampleTrends.Add(sample.GetDipDirection());
			}
			else
			{
				samplePlunges.Add(90.0f - sample.GetDip());
				if(sample.GetDipDirection() > 180.0f) {
					sampleTrends.Add(sample.GetDipDirection() - 180.0f);
				} else {
					sampleTrends.Add(sample.GetDipDirection() + 180.0f);
				}
			}
			
			if(withPrints) UnityEngine.Debug.Log("dip: " + sample.GetDip() + ", dir: " + sample.GetDipDirection() + "  /  " + "Plunge: " + (90.0f - sample.GetDip()) + ", Trend: " + (sample.GetDipDirection() - 180.0f));
			
		}
		
		int iterations = 0;
		float x1 = 0.0f, x2 = 0.0f, x3 = 0.0f;
		
		// Coarse search over pole azimuths 5 to 355 and plunges 5 to 85 in 10-degree steps, 324
		// candidates. The pole closest to perpendicular to every sample has the smallest sum of
		// squared dot products.
		for(int tr = 5; tr <= 355; tr += 10) {
			for(int pl = 5; pl <= 85; pl += 10) {
				float dl = (float)(Math.Cos(tr * (Math.PI/180)) * Math.Cos(pl * (Math.PI/180)));
				float dm = (float)(Math.Sin(tr * (Math.PI/180)) * Math.Cos(pl * (Math.PI/180)));
				float dn = (float)Math.Sin(pl * (Math.PI/180));
				
				float sumOfSquares = 0.0f;
				for(int i = 0; i < n; i++) {
					float l = (float)(Math.Cos(sampleTrends[i] * (Math.PI/180)) * Math.Cos(samplePlunges[i] * (Math.PI/180)));
					float m = (float)(Math.Sin(sampleTrends[i] * (Math.PI/180)) * Math.Cos(samplePlunges[i] * (Math.PI/180)));
					float nn = (float)Math.Sin(samplePlunges[i] * (Math.PI/180));
					sumOfSquares += (float)Math.Pow(dl * l + dm * m + dn * nn, 2);
					
					iterations++;
				}
				if(sumOfSquares < best) {
					best = sumOfSquares;
					besttr = tr;
					bestpl = pl;
					x1 = dl;
					x2 = dm;
					x3 = dn;
				}
				
			}
		}
		
		if(withPrints) UnityEngine.Debug.Log("Loop 1 done\n" + "best = " + best + ", tr = " + besttr + ", pl = " + bestpl);
		
		if(withPrints) UnityEngine.Debug.Log("iterations = " + iterations);
		
		iterations = 0;
		
		float startTr = besttr, startPl = bestpl;
		// Refines within 5 degrees of the coarse best in 1-degree steps, 121 candidates, so plunge
		// can reach 0 or 90 here.
		for(int dtr = -5; dtr <= 5; dtr++) {
			for(int dpl = -5; dpl <= 5; dpl++) {
				float tr = startTr + dtr;
				float pl = startPl + dpl;
				float dl = (float)(Math.Cos(tr * (Math.PI/180)) * Math.Cos(pl * (Math.PI/180)));
				float dm = (float)(Math.Sin(tr * (Math.PI/180)) * Math.Cos(pl * (Math.PI/180)));
				float dn = (float)Math.Sin(pl * (Math.PI/180));
				
				float sumOfSquares = 0.0f;
				for(int i = 0; i < n; i++) {
					float l = (float)(Math.Cos(sampleTrends[i] * (Math.PI/180)) * Math.Cos(samplePlunges[i] * (Math.PI/180)));
					float m = (float)(Math.Sin(sampleTrends[i] * (Math.PI/180)) * Math.Cos(samplePlunges[i] * (Math.PI/180)));
					float nn = (float)Math.Sin(samplePlunges[i] * (Math.PI/180));
					sumOfSquares += (float)Math.Pow(dl * l + dm * m + dn * nn, 2);
					
					iterations++;
				}
				if(sumOfSquares < best) {
					best = sumOfSquares;
					besttr = tr;
					bestpl = pl;
					x1 = dl;
					x2 = dm;
					x3 = dn;
				}
				
			}
		}
		
		// tr2 and dp are only used in the debug output.
		float tr2 = 0.0f;
		if(besttr < 180) {
			tr2 = besttr + 180;
		} else {
			tr2 = besttr - 180;
		}
		
		float dp = 90.0f - bestpl;
		
		if(withPrints) UnityEngine.Debug.Log("Loop 2 done\n" + "best = " + best + ", tr = " + besttr + ", pl = " + bestpl + ", dp/dr = " + dp + "/" + tr2);
		
		if(withPrints) UnityEngine.Debug.Log("iterations = " + iterations);
		
		// Reordered so the vertical component goes into y, Unity's up axis.
		Vector3 dir = new Vector3(x2, x3, x1);
		
		if(withPrints) UnityEngine.Debug.Log("dir: " + dir.ToString("F5"));
		
		return dir;
	}

	/*
		Takes a list of SampleButtons and determines the best fit circle using a least squared approach
	*/
	public Vector3 BerryBFC(List<SampleButton> samples)
	{
		bool withPrints = false;
		if(withPrints) print("---------STARTING BFC GENERATION--------");
		int n = samples.Count;
		List<float> P = new List<float>(), T = new List<float>();
		foreach (SampleButton sample in samples)
		{
			P.Add(sample.GetDip());
			T.Add(sample.GetDipDirection());

			if(withPrints) print("dip: " + sample.GetDip() + ", dir: " + sample.GetDipDirection() + "  /  " + "Plunge: " + (90.0f - sample.GetDip()) + ", Trend: " + (sample.GetDipDirection() - 180.0f));

		}
		List<float> L = new List<float>();
		List<float> M = new List<float>();
		List<float> N = new List<float>();
		if(withPrints) print("Plunge, Trend, L, M, N");
		for(int i = 0; i < n; i++)
		{
			float temp;
			if(T[i] < 180)
			{
				temp = T[i] + 180;
			}
			else
			{
				temp = T[i] - 180;
			}
			// Pole of each plane: trend is dip direction plus or minus 180, plunge is 90 minus
			// dip.
			L.Add((float)(Math.Cos(temp * (Math.PI/180)) * Math.Cos((90 - P[i]) * (Math.PI/180))));
			M.Add((float)(Math.Sin(temp * (Math.PI/180)) * Math.Cos((90 - P[i]) * (Math.PI/180))));
			N.Add((float)(Math.Sin((90 - P[i]) * (Math.PI/180))));
			if(withPrints) print((90 - P[i]) + ", " + temp + ",      " + L[i] + ", " + M[i] + ", " + N[i]);
		}
		float LM = 0, MN = 0, LN = 0, LL = 0, MM = 0;
		if(withPrints) print("LM, MN, LN, LL, MM");
		for(int i = 0; i < n; i++)
		{
			LM += L[i] * M[i];
			MN += M[i] * N[i];
			LN += L[i] * N[i];
			LL += L[i] * L[i];
			MM += M[i] * M[i];
			
			if(withPrints) print(L[i] * M[i] + ", " + M[i] * N[i] + ", " + L[i] * N[i] + ", " + L[i] * L[i] + ", " + M[i] * M[i]);
		}
		if(withPrints) print("total: " + LM + ", " + MN + ", " + LN + ", " + LL + ", " + MM);
		
		// Least squares with the N component fixed at 1. When all poles lie in one vertical plane,
		// LL*MM equals LM squared and the division gives Infinity or NaN.
		float XNROOT = ((LM * MN - LN * MM) / (LL * MM - LM * LM));
		if(withPrints) print("A: " + XNROOT);
		float XLROOT = ((LM * LN - MN * LL) / (LL * MM - LM * LM)); 
		if(withPrints) print("B: " + XLROOT);
		float XNPOLE = 1 / (float)(Math.Sqrt(1 + XNROOT * XNROOT + XLROOT * XLROOT));
		if(withPrints) print("XNPOLE: " + XNPOLE);
		float XLPOLE = XNROOT * XNPOLE;
		if(withPrints) print("XLPOLE: " + XLPOLE);
		float XMPOLE = XLROOT * XNPOLE;
		if(withPrints) print("XMPOLE: " + XMPOLE);
		// T1 and T2 are only used in the debug output.
		float T1 = (float)(Math.Asin(XNPOLE) * (180.0/Math.PI));
		float T2 = BerryRT(XLPOLE, XMPOLE);
		if(withPrints) print("T1: " + T1);
		if(withPrints) print("T2: " + T2);
		// Same axis order as BerryBFCRedone: vertical component in y.
		Vector3 dir = new Vector3(XMPOLE, XNPOLE, XLPOLE);
		if(withPrints) print("---------ENDING BFC GENERATION--------");
		return dir;
	}
	
	/*
		Berry algorithm, a part of the circle of best fit algorithm
	*/
	public float BerryRT(float XL, float XM)
	{
		float BERRYRT = 0;
		// Puts the arctangent in the right half; XL -1, XM 1 gives 135, and XL 1, XM -1 gives -45,
		// not wrapped to 315.
		if(XL < 0)
		{
			BERRYRT = 180 + (float)(Math.Atan((XM / XL)) * (180 / Math.PI));
		}
		else if(XL > 0)
		{
			BERRYRT = (float)(Math.Atan((XM / XL)) * (180 / Math.PI));
		}
		else
		{
			if(XM < 0)
			{
				BERRYRT = 270;
			}
			if(XM >= 0)
			{
				BERRYRT = 90;
			}
		}
		return BERRYRT;
	}
}	
