using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RotateButtonPressed : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {

	public bool rotating; //settings for use of buttons as move/rotate
	public int direction; //settings for positive or negative rotation
	public int xyz; //settings for what permutation of X, Y and Z axes are used
	public bool isButtonPressed;
	public RayCaster rayCaster;
	Vector3 rotAxis;

	void Start () {
		
	}

	/// <summary>
	/// While held, turns the selected best-fit plane 2×direction degrees per second about a world
	/// axis through its position, or moves it 0.01×direction units per second.
	/// </summary>
	void Update() {
		if(isButtonPressed == true && rayCaster.sbSelected != null && rayCaster.sbSelected.probeType == Probe.BESTFITPLANE){
			GameObject g = rayCaster.sbSelected.planeData.gameObject;
			if(rotating == true){
				// xyz 0, 1, 2 select world -Z, +Y, -X; other values move nothing.
				if(xyz == 0){
					rotAxis = -Vector3.forward;
				}
				if(xyz == 1){
					rotAxis = Vector3.up;
				}
				if(xyz == 2){
					rotAxis = -Vector3.right;
				}
				g.transform.RotateAround(g.transform.position,rotAxis,2*Time.deltaTime*direction);
			} else {
				if(xyz == 0){
					g.transform.Translate(-Vector3.forward*Time.deltaTime*0.01f*direction,Space.World);
				}
				if(xyz == 1){
					g.transform.Translate(Vector3.up*Time.deltaTime*0.01f*direction,Space.World);
				}
				if(xyz == 2){
					g.transform.Translate(-Vector3.right*Time.deltaTime*0.01f*direction,Space.World);
				}
			}
		}
	}
	
	
	public void OnPointerDown (PointerEventData data) {
		if(GetComponent<Button>().interactable){
			isButtonPressed = true;
		}
	}
	
	/// <summary>
	/// On release, dip and dip direction are recomputed from the plane's facing and its stereonet
	/// point is moved to match. Anything but a selected best-fit plane is left as it is.
	/// </summary>
	public void OnPointerUp (PointerEventData data) {
		isButtonPressed = false;

		//recalc values and place sample on stereonet
		SampleButton sb = rayCaster.sbSelected;
		// Only a selected best-fit plane was turned or moved, as in Update.
		if(sb == null || sb.probeType != Probe.BESTFITPLANE){
			return;
		}
		PlaneData p = sb.planeData;
		Vector3 plungeDir = -p.transform.forward;
		Vector2 s2 = PlaneData.CalculateDipDipDirection(plungeDir);
		RayCaster.SetStatusDipText(s2);
		float newDip = s2.x;
		float newDipDir = s2.y;
		sb.SetValues(0,newDip,newDipDir);
		sb.RecalculateStereonetPoint();
		sb.stereoNetPointInstance.GetComponent<StereoNetPointBehaviour>().point.GetComponent<RectTransform>().anchoredPosition = sb.stereoNetPointPos;

	}
}
