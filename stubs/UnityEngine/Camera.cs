// Part of a plain stand-in for the Unity engine, written for this project: the camera's projection
// between the screen and the world. The camera looks along its transform's forward (+Z), left-handed,
// screen (0,0) at the bottom left. Nothing is rendered.
using System;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float depth;
		public Color backgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public int cullingMask = -1;
		Rect viewport = new Rect(0, 0, 1, 1);
		float aspectValue;
		bool aspectSet;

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

		public Rect rect
		{
			get => viewport;
			set => viewport = Rect.MinMaxRect(Mathf.Clamp01(value.xMin), Mathf.Clamp01(value.yMin), Mathf.Clamp01(value.xMax), Mathf.Clamp01(value.yMax));
		}

		public Rect pixelRect
		{
			get => new Rect(viewport.x * Screen.width, viewport.y * Screen.height, viewport.width * Screen.width, viewport.height * Screen.height);
			set => rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height);
		}

		public float aspect
		{
			get { Rect p = pixelRect; return aspectSet ? aspectValue : p.height > 0 ? p.width / p.height : 1f; }
			set { aspectValue = value; aspectSet = true; }
		}

		// Camera space here: x right, y up, z forward (Unity's view before its z flip), no scale.
		Vector3 ViewportToCamera(Vector3 v)
		{
			float x = 2f * v.x - 1f, y = 2f * v.y - 1f;
			if (orthographic) return new Vector3(x * orthographicSize * aspect, y * orthographicSize, v.z);
			float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector3(x * tan * aspect * v.z, y * tan * v.z, v.z);
		}

		Vector3 CameraToViewport(Vector3 c)
		{
			if (orthographic) return new Vector3((c.x / (orthographicSize * aspect) + 1f) * 0.5f, (c.y / orthographicSize + 1f) * 0.5f, c.z);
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
			return orthographic ? new Ray(near, transform.forward) : new Ray(near, near - transform.position);
		}
		public Ray ScreenPointToRay(Vector3 s) => ViewportPointToRay(ScreenToViewportPoint(s));

		// Copies the settings, the transform's position and rotation, and the layer.
		public void CopyFrom(Camera other)
		{
			fieldOfView = other.fieldOfView;
			nearClipPlane = other.nearClipPlane;
			farClipPlane = other.farClipPlane;
			orthographic = other.orthographic;
			orthographicSize = other.orthographicSize;
			depth = other.depth;
			backgroundColor = other.backgroundColor;
			clearFlags = other.clearFlags;
			cullingMask = other.cullingMask;
			viewport = other.viewport;
			aspectValue = other.aspectValue;
			aspectSet = other.aspectSet;
			transform.position = other.transform.position;
			transform.rotation = other.transform.rotation;
			gameObject.layer = other.gameObject.layer;
		}
	}
}
