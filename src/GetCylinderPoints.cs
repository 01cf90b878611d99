/*
 * Logs every vertex of the attached mesh at start to five decimals, marking in red those lying on
 * the local Y axis.
 */
using UnityEngine;

public class GetCylinderPoints : MonoBehaviour {
	void Start () {
		MeshFilter mf = GetComponent<MeshFilter >();
		for (int i = 0; i < mf.mesh.vertices.Length;i++){
			Vector3 v = mf.mesh.vertices[i];
			if (v.x== 0.0 && v.z == 0.0){
				Debug.Log("<color=red>" + i + ": " + v.ToString("F5") + "</color>");
			} else{
				Debug.Log(i + ": " + v.ToString("F5"));
			}
		}
	}
	
	void Update () {
		
	}
}
