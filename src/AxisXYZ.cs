using UnityEngine;

public class AxisXYZ: MonoBehaviour {
	static Material lineMaterial;
	public Transform target;
	void Update () {
		transform.LookAt(target);
		// Rotation is reset after LookAt, so the gizmo stays aligned with world axes whatever the
		// target.
		gameObject.transform.rotation= Quaternion.identity;
	}

	static void CreateLineMaterial() {
		// The material is created once and shared by all instances.
		if( !lineMaterial ) {
			// Unity has a built-in shader that is useful for drawing
			// simple colored things.
			var shader = Shader.Find("Hidden/Internal-Colored");
			lineMaterial = new Material( shader );
			lineMaterial.hideFlags = HideFlags.HideAndDontSave;
			// Turn on alpha blending
			lineMaterial.SetInt( "_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha );
			lineMaterial.SetInt( "_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha );
			// Turn backface culling off
			lineMaterial.SetInt( "_Cull", (int)UnityEngine.Rendering.CullMode.Off );
			// Turn off depth writes
			lineMaterial.SetInt( "_ZWrite", 0 );
		}
	}
	
	// Will be called after all regular rendering is done
	public void OnRenderObject() {
		CreateLineMaterial();
		// Apply the line material
		lineMaterial.SetPass( 0 );

		// Draws 10-unit red, green and blue lines along local X, Y and Z after regular rendering.
		GL.PushMatrix();
		// Set transformation matrix for drawing to
		// match our transform
		GL.MultMatrix(transform.localToWorldMatrix);

		// Draw lines
		GL.Begin( GL.LINES );
		GL.Color( Color.red );
		GL.Vertex3( 0, 0, 0 );
		GL.Vertex3( 10, 0, 0 );

		GL.Color( Color.green );
		GL.Vertex3( 0, 0, 0 );
		GL.Vertex3( 0, 10, 0 );

		GL.Color( Color.blue );
		GL.Vertex3( 0, 0, 0 );
		GL.Vertex3( 0, 0, 10 );

		GL.End();
		GL.PopMatrix();
	}
}
