/*
 * At start, gives each referenced transform a fixed sibling index from 0 to 24. The planar group
 * and its types come first, then the linear group and its types, then the other tools.
 */
using UnityEngine;

public class OrderController : MonoBehaviour {

	public Transform PlanarFeatures;
	public Transform S0;
	public Transform S1;
	public Transform SQuestion;
	public Transform Fault;
	public Transform Joint;
	public Transform Vein;
	public Transform FoldAxialPlane;
	public Transform OtherPlanar;
	public Transform LinearFeatures;
	public Transform Intersection;
	public Transform FoldAxis;
	public Transform Stretching;
	public Transform L1;
	public Transform L2;
	public Transform L3;
	public Transform Mineral;
	public Transform Slickenline;
	public Transform Slickenfibre;
	public Transform OtherLineation;
	public Transform MultiLine;
	public Transform TextLabel;
	public Transform Ruler;
	public Transform Hotspot;
	public Transform BFC;

	// Use this for initialization
	void Start () {
		// Indices are set in ascending order, because SetSiblingIndex shifts the other siblings.
		// When all these transforms share one parent, this order leaves each at its stated index.
		// An unassigned field throws here and stops the calls after it.
		PlanarFeatures.SetSiblingIndex (0);
		S0.SetSiblingIndex (1);
		S1.SetSiblingIndex (2);
		SQuestion.SetSiblingIndex (3);
		Fault.SetSiblingIndex (4);
		Joint.SetSiblingIndex (5);
		Vein.SetSiblingIndex (6);
		FoldAxialPlane.SetSiblingIndex (7);
		OtherPlanar.SetSiblingIndex (8);
		// The linear group header sits at index 9, after the planar header and its eight types.
		LinearFeatures.SetSiblingIndex (9);
		Intersection.SetSiblingIndex (10);
		FoldAxis.SetSiblingIndex (11);
		Stretching.SetSiblingIndex (12);
		L1.SetSiblingIndex (13);
		L2.SetSiblingIndex (14);
		L3.SetSiblingIndex (15);
		Mineral.SetSiblingIndex (16);
		Slickenline.SetSiblingIndex (17);
		Slickenfibre.SetSiblingIndex (18);
		OtherLineation.SetSiblingIndex (19);
		MultiLine.SetSiblingIndex (20);
		TextLabel.SetSiblingIndex (21);
		Ruler.SetSiblingIndex (22);
		Hotspot.SetSiblingIndex (23);
		BFC.SetSiblingIndex (24);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
