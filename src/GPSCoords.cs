using UnityEngine;

/// <summary>
/// Holds the KML location and the import's rescale and shift.
/// </summary>
public class GPSCoords : MonoBehaviour
{
	public double longitude;
	public double latitude;
	public double altitude;
	public string altitudeMode;
	/// <summary>
	/// Because the model is scaled and offset, the legacy data will not translate properly unless we fix the offset
	/// </summary>
	public Vector3 modelOffset;
	public float modelScale;
}
