using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Controls the behaviour and creation of multi-line GameObjects, and their constituent child components.
/// </summary>
public class MultiLineController : MonoBehaviour
{

    /// <summary>
    /// Indices into this table are the colour numbers passed to ChangeMultiLineColour; valid values
    /// are 0 to 6.
    /// </summary>
    public RayCaster rayCastController; //Reference to the RayCastController.
    private Vector3[] verts;

    public GameObject rayCast;

    public Probe p; //what probe we are currently using. 

    public GameObject multiLinePointPrefab; //the multiline prefab.

    public GameObject tempLineSegmentPrefab; //the prefab for the temporary segments.

    public GameObject finishMultiLinePanel; //panel showing how to finish a multi line.

    private float size; //size of each node.

    private bool reset = true; //boolean determining whether buttons have been reset or whether the object is currently being manipulated.

    private int nodesPlaced = 0;

    private int currentColour;

    public static Color[] cols = {
        new Color(1, 0, 0), //Red
		new Color(0, 0, 1), //Blue
		new Color(0, 1, 0.5f), //Spring green
		new Color(1, 0.5f, 0), //Orange
		new Color(1, 0, 1), //Magenta
		new Color(0, 1, 1), //Cyan
		new Color(1, 1, 0) //Yellow
	};

    /// <summary>
    /// Thickness settings are 1-based (1 thin, 2 medium, 3 thick) and index these tables minus one,
    /// so any other value throws. Lines still being drawn use minThickness; finished lines use
    /// maxThickness.
    /// </summary>
    private float[] minThickness = { 1, 2.5f, 4.5f };
    private float[] maxThickness = { 20, 50, 90 };

    private int currentThickness = 1;

    private List<Vector3> nodes = new List<Vector3>();

    private int numberOfNodes = 0; //temporary value to store the number of nodes

    private float worstCaseDistance = 0.1f;

    private bool macBuild = true;

    private KeyCode controlCommand; //Variable is so that if we are on a mac we won't be doing undo's in Unity.

    /// <summary>
    /// Start is called before the first frame update. It is not called if the object is not active.
    /// </summary>
    public void Start()
    {
        macBuild = true;
        // Start always sets macBuild to true, so the undo modifier is always Left Command.
        controlCommand = macBuild ? KeyCode.LeftCommand : KeyCode.LeftControl;
    }

    /// <summary>
    /// Adds the position as a new node. If there is a previous node, a new segment gameobject is created between the two.
    /// </summary>
    /// <param name="pos">The other node to make a segment between. This is usually the raycast hit position.</param>
    public void CalculateAndGenerate(Vector3 pos)
    {
        // A segment needs two nodes, so the first node only records its position.
        if(numberOfNodes == 0) //This is the first node being placed.
        {
            reset = false; //now it is no longer in the buttons default state.
            nodes.Add(pos);
            numberOfNodes++;
        }
        else
        {
            if (!finishMultiLinePanel.activeInHierarchy) //Show what the user can do if they want to finish the multiline.
            {
                finishMultiLinePanel.SetActive(true);
            }

            // Taken before the new node is added, so nodes[numberOfNodes-1] is still the previous
            // node.
            Vector3 direction = pos - nodes[numberOfNodes-1]; //calculate the vector from the previous node to the new node.

            nodes.Add(pos);
            numberOfNodes++;
            

                // The prefab's back axis is turned onto the segment direction and its z scale is
                // set to the segment length. For example, nodes at (0,0,0) and (3,4,0) give a
                // length of 5.
                Quaternion rot = Quaternion.FromToRotation(Vector3.back, (direction).normalized); //the forward vector will equivalent to the scale's z axis.
                GameObject seg = Instantiate(tempLineSegmentPrefab, pos, rot) as GameObject; //Create the object.         
                Vector3 lsc = seg.transform.localScale;
                lsc.z = direction.magnitude;
                lsc.x = minThickness[currentThickness - 1];
                lsc.y = minThickness[currentThickness - 1];
                seg.transform.localScale = lsc;
                seg.GetComponentInChildren<MeshRenderer>().material.color = cols[currentColour];
                // Segments are children in placement order, so child k joins node k to node k+1.
                // Undo depends on this order.
                seg.transform.parent = transform; //make the segment a child of the node holder gameobject.
            
        }

        nodesPlaced++;
    }
    
    /// <summary>
    /// Update is called once per frame. Checks if the CTRL key is held, and if the Z button is pressed then it removes the last node placed.
    /// </summary>
    public void Update()
    {  
        // Switching to another probe discards an unfinished line. The reset flag stops this from
        // running every frame.
        if (ProbeType.probe != Probe.MULTILINE && !reset)
        {
            Reset();
        }

        if (Input.GetKey(controlCommand)) //if ctrl + z
        {
            if (Input.GetKeyDown(KeyCode.Z) || Input.GetMouseButtonDown(0))
            {
                //Destroy the last object.
                if (numberOfNodes != 0)
                {
                    // After this decrement numberOfNodes is the index of the last node, and the
                    // segment ending there is child numberOfNodes-1. With three nodes, child 1 and
                    // nodes[2] are removed. With one node there is no segment, so only nodes[0] is
                    // removed.
                    numberOfNodes--;
                }
                if (numberOfNodes != 0)
                {
                    Destroy(transform.GetChild(numberOfNodes-1).gameObject);
                }
                // When nothing has been placed, this keeps RemoveAt from being called on an empty
                // list.
                if (nodes.Count != 0)
                {
                    nodes.RemoveAt(numberOfNodes);
                }
                // With fewer than two nodes there is no segment left to finish.
                if (numberOfNodes < 2)
                {
                    finishMultiLinePanel.SetActive(false);
                }

            }
        }
    }

    /// <summary>
    /// Determines whether the button has been reset or not.
    /// </summary>
    /// <returns>True if button has been reset.</returns>
    public bool GetResetValue()
    {
        return reset;
    }

    /// <summary>
    /// Reset the multiline object. Destroys all children inside the GameObject.
    /// It also turns off the finish multi line panel if it is being shown.
    /// </summary>
    public void Reset()
    {
        // The result includes this transform itself, hence the check below. Only children are
        // destroyed.
        Transform[] children = GetComponentsInChildren<Transform>();

        nodesPlaced = 0;
        nodes = new List<Vector3>();
        numberOfNodes = 0;
        foreach (Transform child in children)
        {
            if (child != transform)
            {
                Destroy(child.gameObject);
            }
        }

        if (finishMultiLinePanel.activeInHierarchy)
        {
            finishMultiLinePanel.SetActive(false);
        }

        // Marks the controller idle so Update does not reset it again.
        reset = true;
    }

    /// <summary>
    /// Change the colour of the multiline being created.
    /// </summary>
    /// <param name="c">The integer corresponding to the colours array.</param>
    public void ChangeMultiLineColour(int c)
    {
        // This also recolours segments already placed on the line in progress.
        currentColour = c;
        rayCastController.SetMLCol(cols[c]);
        MeshRenderer[] mrs = GetComponentsInChildren<MeshRenderer>();
        foreach(MeshRenderer m in mrs)
        {
            m.material.color = cols[c];
        }
    }

    /// <summary>
    /// Change the thickness of the multiline being created.
    /// </summary>
    /// <param name="thickness">1, 2, 3 - Thin, Medium, Thick</param>
    public void ChangeMultiLineThickness(int thickness)
    {
        // Stored so later segments use the same thickness. Only x and y change; z keeps each
        // segment's length.
        currentThickness = thickness;
        for (int i = 0; i < transform.childCount; i++)
        {
            Vector3 scale = transform.GetChild(i).transform.localScale;
            scale.x = minThickness[thickness - 1];
            scale.y = minThickness[thickness - 1];
            transform.GetChild(i).transform.localScale = scale;
        }
    }

    /// <summary>
    /// Change the colour of an EXISTING multiline object.
    /// </summary>
    /// <param name="c">The integer corresponding to the colours array.</param>
    /// <param name="lines">The multiline gameobject.</param>
    public void ChangeMultiLineColour(int c, GameObject lines)
    {
        currentColour = c;
        rayCastController.SetMLCol(cols[c]);
        MeshRenderer[] mrs = lines.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer m in mrs)
        {
            m.material.color = cols[c];
        }
    }

    /// <summary>
    /// Change the thickness of an EXISTING multiline object.
    /// </summary>
    /// <param name="thickness">1, 2, 3 - thin, medium, thick.</param>
    /// <param name="lines">The multiline gameobject.</param>
    public void ChangeMultiLineThickness(int thickness, GameObject lines)
    {
        // Existing lines take maxThickness. For example, medium gives 50, against 2.5 while
        // drawing.
        currentThickness = thickness;
        for (int i = 0; i < lines.transform.childCount; i++)
        {
            Vector3 scale = lines.transform.GetChild(i).transform.localScale;
            scale.x = maxThickness[thickness - 1];
            scale.y = maxThickness[thickness - 1];
            lines.transform.GetChild(i).transform.localScale = scale;
        }
    }

    /// <summary>
    /// Draw the line that has been created with the tempLineSegment nodes.
    /// This creates instances of multiLinePointPrefabs.
    /// </summary>
    public void DrawLine()
    {
        GameObject temp = Instantiate(multiLinePointPrefab);
        // Captured before the loop because each SetParent below removes a child from this
        // transform.
        int childCount = transform.childCount;
        // Needs at least one segment. The last child sits at the last placed node, so the finished
        // line is positioned there.
        temp.transform.position = transform.GetChild(childCount-1).position;
        int thisLayer = LayerMask.NameToLayer("RayCasts");
        for (int j = 0; j < childCount; j++)
        {
            // Always index 0, because moving a child out shifts the rest down.
            Transform t = transform.GetChild(0);
            t.SetParent(temp.transform);
            t.gameObject.layer = thisLayer; //assign them to the RayCasts layer so it is captured when doing CalculateFeatureTypeFromGameObject
            t.GetChild(0).gameObject.layer = thisLayer;
        }
        rayCastController.CreateMarkerFromObject(temp);

        // Reset runs after the segments have moved, so it no longer finds them to destroy. It also
        // clears the nodes for the next line.
        Reset();
    }

}
