// Part of a plain stand-in for the Unity engine, written for this project: Transform and
// RectTransform, the hierarchy and the local and world placements.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space { World, Self }

	public class Transform : Component, IEnumerable
	{
		[NonSerialized] Transform parentValue;
		[NonSerialized] internal readonly List<Transform> children = new List<Transform>();
		// A RectTransform keeps its anchored position instead, so it stays put against its
		// parent's anchors when it moves to another parent.
		internal Vector3 localPositionValue;
		Quaternion localRotationValue = Quaternion.identity;
		Vector3 localScaleValue = Vector3.one;

		internal virtual void CopyLocalTo(Transform to)
		{
			to.localPositionValue = localPositionValue;
			to.localRotationValue = localRotationValue;
			to.localScaleValue = localScaleValue;
		}

		// Hands this transform's place in the hierarchy to the RectTransform that replaces it.
		internal void MoveTo(Transform to)
		{
			CopyLocalTo(to);
			to.parentValue = parentValue;
			if (parentValue != null) parentValue.children[parentValue.children.IndexOf(this)] = to;
			foreach (Transform child in children) child.parentValue = to;
			to.children.AddRange(children);
			children.Clear();
		}

		public Transform parent
		{
			get => parentValue;
			set => SetParent(value, true);
		}

		public void SetParent(Transform p) => SetParent(p, true);

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == parentValue) return;
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			if (parentValue != null) parentValue.children.Remove(this);
			else Host.RemoveRoot(gameObject);
			parentValue = p;
			if (p != null) p.children.Add(this);
			else Host.AddRoot(gameObject);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = p != null ? p.lossyScale : Vector3.one;
				localScaleValue = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
		}

		static float Div(float a, float b) => b == 0f ? a : a / b;

		public Transform root => parentValue == null ? this : parentValue.root;
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		/// <summary>
		/// The enumerator walks a copy of the child list taken when it starts, so children added,
		/// removed or reordered during a foreach do not change what it visits, unlike Unity, whose
		/// enumerator reads the live list by index at each step.
		/// </summary>
		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
		public bool IsChildOf(Transform p) => this == p || (parentValue != null && parentValue.IsChildOf(p));

		List<Transform> Siblings => parentValue != null ? parentValue.children : null;

		public int GetSiblingIndex()
		{
			if (parentValue != null) return parentValue.children.IndexOf(this);
			return Host.Roots.IndexOf(gameObject);
		}

		public void SetSiblingIndex(int index)
		{
			if (parentValue != null)
			{
				List<Transform> s = Siblings;
				s.Remove(this);
				s.Insert(Mathf.Clamp(index, 0, s.Count), this);
			}
			else if (Host.Roots.Remove(gameObject))
			{
				Host.Roots.Insert(Mathf.Clamp(index, 0, Host.Roots.Count), gameObject);
			}
		}

		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

		public void DetachChildren()
		{
			foreach (Transform child in children.ToArray()) child.SetParent(null, true);
		}

		// A child by name, or by a path of names ("Panel/OK").
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				Transform next = null;
				foreach (Transform child in t.children)
				{
					if (child.name == part) { next = child; break; }
				}
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		public Vector3 localPosition { get => LocalPosition; set => LocalPosition = value; }
		internal virtual Vector3 LocalPosition { get => localPositionValue; set => localPositionValue = value; }
		public Quaternion localRotation { get => localRotationValue; set => localRotationValue = value.normalized; }
		public Vector3 localScale { get => localScaleValue; set => localScaleValue = value; }
		public Vector3 localEulerAngles { get => localRotationValue.eulerAngles; set => localRotation = Quaternion.Euler(value); }

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(LocalPosition, localRotationValue, localScaleValue);
				return parentValue != null ? parentValue.localToWorldMatrix * local : local;
			}
		}

		public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

		public Vector3 position
		{
			get => parentValue != null ? parentValue.localToWorldMatrix.MultiplyPoint3x4(LocalPosition) : LocalPosition;
			set => LocalPosition = parentValue != null ? parentValue.worldToLocalMatrix.MultiplyPoint3x4(value) : value;
		}

		public Quaternion rotation
		{
			get => parentValue != null ? parentValue.rotation * localRotationValue : localRotationValue;
			set => localRotation = parentValue != null ? Quaternion.Inverse(parentValue.rotation) * value : value;
		}

		public Vector3 lossyScale
		{
			get
			{
				if (parentValue == null) return localScaleValue;
				Vector3 p = parentValue.lossyScale;
				return new Vector3(p.x * localScaleValue.x, p.y * localScaleValue.y, p.z * localScaleValue.z);
			}
		}

		public Vector3 forward => rotation * Vector3.forward;

		public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
		public Vector3 TransformDirection(Vector3 d) => rotation * d;

		public void Translate(Vector3 translation) => Translate(translation, Space.Self);
		public void Translate(Vector3 translation, Space relativeTo) =>
			position += relativeTo == Space.World ? translation : TransformDirection(translation);
		public void Translate(Vector3 translation, Transform relativeTo) =>
			position += relativeTo != null ? relativeTo.TransformDirection(translation) : translation;

		public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);
		public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z), Space.Self);
		public void Rotate(Vector3 eulers, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) localRotation = localRotationValue * q;
			else rotation = q * rotation;
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 d = worldPosition - position;
			if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, worldUp);
		}
	}

	public class RectTransform : Transform
	{
		Vector2 sizeDeltaValue = new Vector2(100f, 100f);
		Vector2 pivotValue = new Vector2(0.5f, 0.5f);
		Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
		Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);

		internal override void CopyLocalTo(Transform to)
		{
			base.CopyLocalTo(to);
			if (to is RectTransform r)
			{
				r.sizeDeltaValue = sizeDeltaValue;
				r.pivotValue = pivotValue;
				r.anchorMinValue = anchorMinValue;
				r.anchorMaxValue = anchorMaxValue;
			}
		}

		Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

		// The point in the parent's space that anchoredPosition is measured from.
		Vector2 AnchorReference
		{
			get
			{
				Rect p = ParentRect;
				Vector2 a = anchorMinValue + Vector2.Scale(anchorMaxValue - anchorMinValue, pivotValue);
				return new Vector2(p.xMin + p.width * a.x, p.yMin + p.height * a.y);
			}
		}

		// localPositionValue holds the anchored position (x, y) and the local z.
		internal override Vector3 LocalPosition
		{
			get { Vector2 p = (Vector2)localPositionValue + AnchorReference; return new Vector3(p.x, p.y, localPositionValue.z); }
			set { Vector2 a = (Vector2)value - AnchorReference; localPositionValue = new Vector3(a.x, a.y, value.z); }
		}

		public Vector2 anchoredPosition
		{
			get => localPositionValue;
			set => localPositionValue = new Vector3(value.x, value.y, localPositionValue.z);
		}

		public Vector2 sizeDelta { get => sizeDeltaValue; set => sizeDeltaValue = value; }
		public Vector2 pivot { get => pivotValue; set => pivotValue = value; }
		public Vector2 anchorMin { get => anchorMinValue; set => anchorMinValue = value; }
		public Vector2 anchorMax { get => anchorMaxValue; set => anchorMaxValue = value; }

		public Rect rect
		{
			get
			{
				Rect p = ParentRect;
				Vector2 size = sizeDeltaValue + new Vector2(p.width * (anchorMaxValue.x - anchorMinValue.x), p.height * (anchorMaxValue.y - anchorMinValue.y));
				return new Rect(-pivotValue.x * size.x, -pivotValue.y * size.y, size.x, size.y);
			}
		}

		// Bottom left, top left, top right, bottom right, in world space (screen pixels for the UI).
		public void GetWorldCorners(Vector3[] corners)
		{
			// A null array or one with fewer than four elements throws here, while Unity logs an
			// error and returns without touching the array.
			Rect r = rect;
			Matrix4x4 m = localToWorldMatrix;
			corners[0] = m.MultiplyPoint3x4(new Vector3(r.xMin, r.yMin, 0f));
			corners[1] = m.MultiplyPoint3x4(new Vector3(r.xMin, r.yMax, 0f));
			corners[2] = m.MultiplyPoint3x4(new Vector3(r.xMax, r.yMax, 0f));
			corners[3] = m.MultiplyPoint3x4(new Vector3(r.xMax, r.yMin, 0f));
		}
	}
}
