/*
 * Fits a plane and a line to the marker nodes held as children of this object, then shows the
 * plane as a coloured quad rated Good, Mixed or Poor. CalculateAndGenerate and DeleteLastPoint
 * both gather the child nodes into points and then run the same chain. ExtractPoints fills verts,
 * CalculateBounds sets size, the two fits set p, posOfPlane and the line fields, GeneratePlane
 * places the quad, and CalculateDegreeOfFitness rates the fit and tints the quad. The order
 * matters because each step reads fields that the earlier steps wrote. Reset clears the quad and
 * the nodes, and Update calls it once the probe type leaves BESTFITPLANE.
 */
using UnityEngine;
using System.Linq;
using DotNetMatrix;
using UnityEngine.UI;

public class PlaneOfBestFit : MonoBehaviour {

	/// <summary>
	/// Transforms of the current nodes. It is null after Reset and is only fitted when it holds at
	/// least three.
	/// </summary>
	private Transform[] points;
	public GameObject quadPrefab;
    public RayCaster rayCastController;
    public Plane p;
    public Vector3 posOfPlane;
    public GameObject quadInstance;
    public GameObject finishPBFpanel;
    public GameObject pbfPointPrefab;
    public Text fitnessText;

    private Vector3[] verts;
    /// <summary>
    /// Length of the bounding box's diagonal over verts, set by CalculateBounds. It scales the quad
    /// and normalizes distances in the fitness rating.
    /// </summary>
    private float size;
	private Vector3 bestFitLinePosition;
	private Vector3 bestFitLineDirection;

    private Color red = Color.red;
    private Color green = Color.green;
    private Color yellow = new Color(0.7f, 0.7f, 0f);

    /// <summary>
    /// True once Reset has run, until the next CalculateAndGenerate, so Update calls Reset only
    /// once after the probe leaves BESTFITPLANE.
    /// </summary>
    private bool reset = true;
    /// <summary>
    /// Normalized distance at which a fit counts as fully off; CalculateDegreeOfFitness divides by
    /// it and clamps.
    /// </summary>
    private float worstCaseDistance = 0.1f;
    private bool macBuild = true;
    private KeyCode commandControl;

    public void Start()
    {
        // macBuild is fixed to true, so the modifier is the left Command key unless the field is
        // changed.
        commandControl = macBuild ? KeyCode.LeftCommand : KeyCode.LeftControl;
    }


	public void CalculateAndGenerate()
    {
        // Marks that there is state to clear, so Update may Reset it when the probe changes.
        reset = false;
		DummyPBFNodeScript[] pbfNodes = GetComponentsInChildren<DummyPBFNodeScript>();
		points = new Transform[pbfNodes.Length];
		for (int i = 0; i < pbfNodes.Length; i++){
            points[i] = pbfNodes[i].transform;
		}
		// A plane needs at least three points. With fewer, the finish panel is hidden and nothing
		// is fitted.
		if(points.Length > 2){
            if(!finishPBFpanel.activeInHierarchy){
                finishPBFpanel.SetActive(true);
			}
			ExtractPoints ();
			CalculateBounds ();
			CalculatePlaneOfBestFit ();
			CalculateLineOfBestFit ();
            GeneratePlane ();
            CalculateDegreeOfFitness();
        }
		else{
			if(finishPBFpanel.activeInHierarchy){
				finishPBFpanel.SetActive(false);
			}
        }
	}

	public void DeleteLastPoint()
    {
        // The result includes this object's own transform, so Length > 1 means at least one child
        // exists; the last entry is taken as the newest node.
        Transform[] _points = GetComponentsInChildren<Transform>();
        if (_points.Length > 1)
        {
            Destroy(_points[_points.Length - 1].gameObject);
        }

        // Destroy only takes effect at the end of the frame, so the node just destroyed is still
        // returned here. The copy below drops the last entry to leave it out: with 3 nodes before
        // the call, points gets 2.
        DummyPBFNodeScript[] pbfNodes = GetComponentsInChildren<DummyPBFNodeScript>();
        if (pbfNodes.Length > 0)
        {
            points = new Transform[pbfNodes.Length - 1];
            for (int i = 0; i < pbfNodes.Length - 1; i++)
            {
                points[i] = pbfNodes[i].transform;
            }
        }
        else
        {
            // No nodes remain, so the tool is cleared and points becomes null, which the check
            // below allows for.
            Reset();
        }

        if (points != null && points.Length > 2)
        {
            if (!finishPBFpanel.activeInHierarchy)
            {
                finishPBFpanel.SetActive(true);
            }
            ExtractPoints();
            CalculateBounds();
            CalculatePlaneOfBestFit();
            CalculateLineOfBestFit();
            GeneratePlane();
            CalculateDegreeOfFitness();
        }
        else
        {
            if (finishPBFpanel.activeInHierarchy)
            {
                finishPBFpanel.SetActive(false);
            }
            // Too few points remain for a plane, so the old quad is removed too.
            if (quadInstance != null)
            {
                Destroy(quadInstance);
            }
        }
    }

    public void Update()
    {
        if(ProbeType.probe != Probe.BESTFITPLANE && !reset)
        {
            Reset();
        }

        // Holding the modifier with Z or a left click removes the newest node and refits.
        if (Input.GetKey(commandControl)) //macbook
        {
            if (Input.GetKeyDown(KeyCode.Z) || Input.GetMouseButtonDown(0)) //left click
            {
                DeleteLastPoint();
            }
        }
    }

    public void Reset()
    {
        if (quadInstance != null)
        {
            Destroy(quadInstance);
        }
        // The result includes this object's own transform, which is skipped so that only the nodes
        // are destroyed.
        Transform[] _points = GetComponentsInChildren<Transform>();
        foreach (Transform t in _points)
        {
            if (t != transform)
            {
                Destroy(t.gameObject);
            }
        }
        points = null;
        if (finishPBFpanel.activeInHierarchy)
        {
            finishPBFpanel.SetActive(false);
        }
        reset = true;
    }

	private void ExtractPoints()
    {
		verts = new Vector3[points.Length];
		for (int i = 0; i < points.Length; i++)
        {
            verts[i] = points[i].transform.position;
		}
	}

	private void CalculateBounds()
    {
		// Min starts at MaxValue and max at MinValue, so the first vertex sets both.
		Vector3 minimum = new Vector3 (float.MaxValue, float.MaxValue, float.MaxValue);
		Vector3 maximum = new Vector3 (float.MinValue, float.MinValue, float.MinValue);
		foreach (Vector3 v in verts) {
			minimum.x = v.x < minimum.x ? v.x : minimum.x;
			maximum.x = v.x > maximum.x ? v.x : maximum.x;
			
			minimum.y = v.y < minimum.y ? v.y : minimum.y;
			maximum.y = v.y > maximum.y ? v.y : maximum.y;
			
			minimum.z = v.z < minimum.z ? v.z : minimum.z;
			maximum.z = v.z > maximum.z ? v.z : maximum.z;
		}
		// Half the extent, doubled, is the full diagonal. Points spanning 2 in x and 2 in z with
		// no y spread give √8 ≈ 2.83.
		Vector3 temp = new Vector3(maximum.x - minimum.x, maximum.y - minimum.y, maximum.z - minimum.z);
		temp = 0.5f * temp;
		size = temp.magnitude * 2f;
	}

	/// <summary>
	/// Least-squares fit of the height y = a*x + b*z + c over centred points. m and v are its normal
	/// equations. If the points projected onto XZ are collinear, m is singular and the plane is
	/// the vertical one through them.
	/// </summary>
	private void CalculatePlaneOfBestFit()
    {
		// average all points
		Vector3 sum = Vector3.zero;
		// Cloned so that centring does not alter verts, which later steps reuse.
		Vector3[] copy = verts.Clone () as Vector3[];
		for (int i = 0; i < copy.Length; i ++) {
			sum += copy[i];
		}
		Vector3 average = sum / (float) copy.Length;
		
		// subtract average from all vertices
		for (int i = 0; i < copy.Length; i ++) {
			copy[i] -= average;	
		}

		// m collects sums of products of centred x and z plus a count term; v collects their
		// products with y.
		GeneralMatrix m = new GeneralMatrix (3, 3);
		GeneralMatrix v = new GeneralMatrix (3, 1);

		for (int i = 0; i < copy.Length; i ++) {
			m.SetElement(0, 0, m.GetElement(0, 0) + copy[i].x * copy[i].x);
			m.SetElement(0, 1, m.GetElement(0, 1) + copy[i].x * copy[i].z);
			m.SetElement(0, 2, m.GetElement(0, 2) + copy[i].x                 );
			m.SetElement(1, 0, m.GetElement(1, 0) + copy[i].x * copy[i].z);
			m.SetElement(1, 1, m.GetElement(1, 1) + copy[i].z * copy[i].z);
			m.SetElement(1, 2, m.GetElement(1, 2) + copy[i].z                 );
			m.SetElement(2, 0, m.GetElement(2, 0) + copy[i].x                 );
			m.SetElement(2, 1, m.GetElement(2, 1) + copy[i].z                 );
			v.SetElement(0, 0, v.GetElement(0, 0) + copy[i].x * copy[i].y);
			v.SetElement(1, 0, v.GetElement(1, 0) + copy[i].z * copy[i].y);
			v.SetElement(2, 0, v.GetElement(2, 0) + copy[i].y                 );
		}
		// The (2,2) entry is the point count N. Because the points are centred, the x and z sums
		// are about zero, so c comes out near zero.
		m.SetElement(2, 2, copy.Length);

		// Points whose plan positions fall on one line lie on a vertical plane, which has no height
		// form, and m is singular. That plane's normal is level, across the line through the point
		// farthest from the centroid in plan.
		if (m.Determinant () == 0) {
			// far is the centred point with the largest squared plan distance from the centroid.
			// With all points on one plan line, it points along that line.
			Vector3 far = copy.OrderBy (q => q.x * q.x + q.z * q.z).Last ();
			posOfPlane = average;
			// Turning far a quarter turn in XZ gives a level normal: far (1,0,0) gives (0,0,1).
			p = new Plane (new Vector3 (-far.z, 0f, far.x).normalized, posOfPlane);
			return;
		}

		// c holds the slope along x, the slope along z and the offset, in that order.
		GeneralMatrix c = m.Solve (v);

		// For y = a·x + b·z + c, the vector (a, -1, b) is perpendicular to the plane. With a = b =
		// 0 it is (0,-1,0), which is flipped below to (0,1,0).
		Vector3 n = new Vector3((float) c.GetElement(0, 0), -1f, (float) c.GetElement(1, 0));
		n = n.normalized;

		// Keeps the normal pointing upward, so the quad's facing does not depend on the sign the
		// solve produces.
		if (n.y < 0f) {
			n = -n;
		}

		// c is the y offset at the centroid, so the plane passes through average + (0, c, 0).
		posOfPlane = new Vector3(0, (float) c.GetElement(2, 0), 0);
		posOfPlane += average;
		
		p = new Plane (n, posOfPlane);				
	}

	private void GeneratePlane(){
		if (quadInstance != null) {
			Destroy (quadInstance);		
		}
		// LookRotation(-normal) turns the quad's forward axis against the normal; FinishPBF later
		// reads that forward axis.
		quadInstance = Instantiate(quadPrefab, posOfPlane, Quaternion.LookRotation(-p.normal)) as GameObject;
        // Scales uniformly by size, so the quad grows with the spread of the points.
        quadInstance.transform.localScale = new Vector3(size, size, size);
	}

    // Computes first principal component of PBF nodes.
    // Assumes that normal is non-zero.
	private void CalculateLineOfBestFit()
    {
		// average all points
		Vector3 sum = Vector3.zero;
		Vector3[] copy = verts.Clone () as Vector3[];
		for (int i = 0; i < copy.Length; i ++) {
			sum += copy[i];
		}
		Vector3 average = sum / (float) copy.Length;

		// subtract average from all vertices
		for (int i = 0; i < copy.Length; i ++) {
			copy[i] -= average;	
		}

		// trace is the sum of squared centred distances, which equals the trace of the scatter
		// matrix below.
		float trace = 0f;
		for (int i = 0; i < copy.Length; i ++) {
			trace += copy[i].x * copy[i].x;
			trace += copy[i].y * copy[i].y;
			trace += copy[i].z * copy[i].z;
		}

		GeneralMatrix traceIdentity = GeneralMatrix.Identity (3, 3).Multiply (trace);
        GeneralMatrix scatter = new GeneralMatrix(3, 3);

        for (int i = 0; i < copy.Length; i++)
        {
			scatter.SetElement(0, 0, scatter.GetElement(0, 0) + (copy[i].x * copy[i].x));
			scatter.SetElement(0, 1, scatter.GetElement(0, 1) + (copy[i].x * copy[i].y));
			scatter.SetElement(0, 2, scatter.GetElement(0, 2) + (copy[i].x * copy[i].z));
			scatter.SetElement(1, 0, scatter.GetElement(1, 0) + (copy[i].y * copy[i].x));
			scatter.SetElement(1, 1, scatter.GetElement(1, 1) + (copy[i].y * copy[i].y));
			scatter.SetElement(1, 2, scatter.GetElement(1, 2) + (copy[i].y * copy[i].z));
			scatter.SetElement(2, 0, scatter.GetElement(2, 0) + (copy[i].z * copy[i].x));
			scatter.SetElement(2, 1, scatter.GetElement(2, 1) + (copy[i].z * copy[i].y));
			scatter.SetElement(2, 2, scatter.GetElement(2, 2) + (copy[i].z * copy[i].z));
		}

        // trace·I − scatter has the same eigenvectors as scatter, with eigenvalues trace − λ. Its
        // smallest eigenvalue therefore marks the scatter's largest, the direction of greatest
        // spread.
        GeneralMatrix m = traceIdentity - scatter;
        EigenvalueDecomposition eigenValuesAndVectors = m.Eigen();

		double[] eigenValues = eigenValuesAndVectors.RealEigenvalues;
		GeneralMatrix eigenVectors = eigenValuesAndVectors.GetV();

		// Picks the column with the smallest eigenvalue. For points spread along x only, that
		// column is the x axis.
		int index = 0;
		double min = double.MaxValue;
		for (int i = 0; i < eigenValues.Length; i ++) {
			if (eigenValues[i] < min) {
				index = i;
				min = eigenValues[i];
			}
		}

		Vector3 direction = new Vector3((float) eigenVectors.GetElement(0, index), (float) eigenVectors.GetElement(1, index), (float) eigenVectors.GetElement(2, index));
		bestFitLineDirection = direction.normalized;
		// The line passes through the centroid, as the plane does.
		bestFitLinePosition = average;
	}

	/// <summary>
	/// Distance from toCheck to the infinite line through bestFitLinePosition along
	/// bestFitLineDirection, computed as |(P − B) × (B − A)| / |B − A|. For a line through the
	/// origin along x and P = (0,3,0), the cross product is (0,0,−3), giving 3.
	/// </summary>
	private float CalculateDistanceFromLine(Vector3 toCheck)
    {
		Vector3 lineStart = bestFitLinePosition;
		Vector3 lineEnd = lineStart + bestFitLineDirection;
		Vector3 cross = Vector3.Cross (toCheck - lineEnd, lineEnd - lineStart);
		float distance = cross.magnitude / (lineEnd - lineStart).magnitude;
		return distance;
    }


    /// <summary>
    /// Plane and line distances are both divided by size/2*√2, then by worstCaseDistance (0.1) and
    /// clamped, so planeFit = 1 - the plane's. lineFit grows as points move away from a line. fr is
    /// in [0,1]. A plane ratio of 0.2 with a line ratio of 1 gives 0.8, which is Good.
    /// </summary>
    private void CalculateDegreeOfFitness()
    {
        float maxDistancePlane = 0f;
        float maxDistanceLine = 0f;
        foreach (Transform t in points)
        {
            Vector3 vert = t.position;
            // Calculate error for Plane of best fit
            float distance = p.GetDistanceToPoint(vert);
            // The divisor is size·0.5·√2. With size 2.83 it is 2, so a point 0.1 off the plane
            // scores 0.05.
            distance /= (size * 0.5f) * Mathf.Sqrt(2f); // normalize distance
            distance = Mathf.Abs(distance);
            maxDistancePlane = distance > maxDistancePlane ? distance : maxDistancePlane;

            // Calculate error for Line of best fit
            distance = CalculateDistanceFromLine(vert);
            distance /= (size * 0.5f) * Mathf.Sqrt(2f);
            distance = Mathf.Abs(distance);
            maxDistanceLine = distance > maxDistanceLine ? distance : maxDistanceLine;
        }
        // Continuing the example, a plane maximum of 0.05 / 0.1 = 0.5 gives planeFit = 0.5.
        float normalizedDistancePlane = maxDistancePlane / worstCaseDistance;
        normalizedDistancePlane = Mathf.Clamp01(normalizedDistancePlane);
        float planeFit = 1f - normalizedDistancePlane;

        float normalizedDistanceLine = maxDistanceLine / worstCaseDistance;
        normalizedDistanceLine = Mathf.Clamp01(normalizedDistanceLine);
        // lineFit is high when points lie far from a single line, so fr rewards points that are
        // flat but spread across the plane.
        float lineFit = normalizedDistanceLine;

        float fr = planeFit * lineFit;

        // The hue argument runs from 0 at fr 0 to 0.333 at fr 1, tinting the quad with the rating.
        HSBColor hsb = new HSBColor(0.333f * fr, 1f, 1f, 0.4f);

        // The thresholds split fr into thirds: above 2/3 is Good, above 1/3 is Mixed, and the rest
        // is Poor.
        if (fr > (2.0 / 3.0))
        {
            fitnessText.text = "Good";
            fitnessText.color = green;
        }
        else if (fr > (1.0 / 3.0))
        {
            fitnessText.text = "Mixed";
            fitnessText.color = yellow;
        }
        else
        {
            fitnessText.text = "Poor";
            fitnessText.color = red;
        }
        // Both callers run GeneratePlane just before this, so quadInstance holds the new quad.
        MeshRenderer mr = quadInstance.GetComponentInChildren<MeshRenderer>();
        mr.material.color = hsb.ToColor();
    }

    public void FinishPBF()
    {
        // Must run before Reset, which destroys quadInstance. The marker takes the quad's
        // position, facing, scale and z rotation.
        GameObject pbfPoint = rayCastController.CreateMarker(quadInstance.transform.position, quadInstance.transform.forward, pbfPointPrefab);
        pbfPoint.transform.localScale = quadInstance.transform.localScale;
        Vector3 angles = pbfPoint.transform.localEulerAngles;
        angles.z = quadInstance.transform.localEulerAngles.z;
        pbfPoint.transform.localEulerAngles = angles;
        // Clears the nodes and the quad after the marker is placed.
        Reset();
    }
}
