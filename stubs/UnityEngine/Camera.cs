// Part of a plain stand-in for the Unity engine, written for this project: the camera's projection
// between the screen and the world. The camera looks along its transform's forward (+Z), left-handed,
// screen (0,0) at the bottom left. Nothing is rendered.
using System;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float depth;

		// The enabled camera on an active GameObject tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (Object o in Object.AllLive)
					if (o is Camera c && !c.destroyed && c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera") return c;
				return null;
			}
		}

		// The whole screen.
		public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);

		public float aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;

		// Camera space here: x right, y up, z forward (Unity's view before its z flip), no scale.
		Vector3 ViewportToCamera(Vector3 v)
		{
			float x = 2f * v.x - 1f, y = 2f * v.y - 1f;
			float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector3(x * tan * aspect * v.z, y * tan * v.z, v.z);
		}

		Vector3 CameraToViewport(Vector3 c)
		{
			float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector3((c.x / (c.z * tan * aspect) + 1f) * 0.5f, (c.y / (c.z * tan) + 1f) * 0.5f, c.z);
		}

		Vector3 CameraToWorld(Vector3 c) => transform.position + transform.rotation * c;
		Vector3 WorldToCamera(Vector3 p) => Quaternion.Inverse(transform.rotation) * (p - transform.position);

		public Vector3 ViewportToScreenPoint(Vector3 v)
		{
			Rect p = pixelRect;
			return new Vector3(p.x + v.x * p.width, p.y + v.y * p.height, v.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 s)
		{
			Rect p = pixelRect;
			return new Vector3((s.x - p.x) / p.width, (s.y - p.y) / p.height, s.z);
		}

		// z is the distance in world units in front of the camera.
		public Vector3 ViewportToWorldPoint(Vector3 v) => CameraToWorld(ViewportToCamera(v));
		public Vector3 WorldToViewportPoint(Vector3 p) => CameraToViewport(WorldToCamera(p));
		public Vector3 WorldToScreenPoint(Vector3 p) => ViewportToScreenPoint(WorldToViewportPoint(p));

		// From the near clip plane through the point.
		public Ray ViewportPointToRay(Vector3 v)
		{
			Vector3 near = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
			return new Ray(near, near - transform.position);
		}
		public Ray ScreenPointToRay(Vector3 s) => ViewportPointToRay(ScreenToViewportPoint(s));

		// Copies the settings, the transform's position and rotation, and the layer.
		public void CopyFrom(Camera other)
		{
			fieldOfView = other.fieldOfView;
			nearClipPlane = other.nearClipPlane;
			depth = other.depth;
			transform.position = other.transform.position;
			transform.rotation = other.transform.rotation;
			gameObject.layer = other.gameObject.layer;
		}
	}
}
