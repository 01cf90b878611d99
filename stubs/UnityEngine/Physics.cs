// Part of a plain stand-in for the Unity engine, written for this project: colliders, layers and ray
// casts against the triangles of the active mesh colliders in world space.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		bool enabledValue = true;
		public bool enabled { get => enabledValue; set => enabledValue = value; }

		internal virtual bool RaycastNearest(Ray ray, float maxDistance, ref RaycastHit hit) => false;
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;

		[NonSerialized] Mesh cachedMesh;
		[NonSerialized] int cachedVersion;
		[NonSerialized] Matrix4x4 cachedMatrix;
		[NonSerialized] Vector3[] worldVerts;
		[NonSerialized] Bounds worldBounds;

		internal override void OnAddedToGameObject()
		{
			MeshFilter mf = GetComponent<MeshFilter>();
			if (mf != null) sharedMesh = mf.sharedMesh;
		}

		void UpdateCache()
		{
			Matrix4x4 m = transform.localToWorldMatrix;
			if (worldVerts != null && ReferenceEquals(cachedMesh, sharedMesh) && cachedVersion == sharedMesh.version && cachedMatrix == m) return;
			Vector3[] local = sharedMesh.VerticesNoCopy;
			worldVerts = new Vector3[local.Length];
			for (int i = 0; i < local.Length; i++) worldVerts[i] = m.MultiplyPoint3x4(local[i]);
			worldBounds = new Bounds(worldVerts.Length > 0 ? worldVerts[0] : Vector3.zero, Vector3.zero);
			foreach (Vector3 v in worldVerts) worldBounds.Encapsulate(v);
			cachedMesh = sharedMesh;
			cachedVersion = sharedMesh.version;
			cachedMatrix = m;
		}

		// Möller–Trumbore against every triangle, both faces; the nearest hit within maxDistance wins.
		internal override bool RaycastNearest(Ray ray, float maxDistance, ref RaycastHit hit)
		{
			if (sharedMesh == null) return false;
			UpdateCache();
			Vector3 o = ray.origin, d = ray.direction.normalized;
			if (!HitsBox(worldBounds, o, d, Math.Min(maxDistance, hit.collider != null ? hit.distance : maxDistance))) return false;
			int[] tris = sharedMesh.TrianglesNoCopy;
			bool found = false;
			float best = hit.collider != null ? hit.distance : maxDistance;
			for (int t = 0; t + 2 < tris.Length; t += 3)
			{
				Vector3 v0 = worldVerts[tris[t]], v1 = worldVerts[tris[t + 1]], v2 = worldVerts[tris[t + 2]];
				Vector3 e1 = v1 - v0, e2 = v2 - v0;
				Vector3 p = Vector3.Cross(d, e2);
				float det = Vector3.Dot(e1, p);
				// Only near-parallel triangles are skipped, so back faces are hit too; Unity's
				// raycasts miss mesh collider back faces unless Physics.queriesHitBackfaces is on.
				if (Math.Abs(det) < 1e-12f) continue;
				float inv = 1f / det;
				Vector3 s = o - v0;
				float u = Vector3.Dot(s, p) * inv;
				if (u < 0f || u > 1f) continue;
				Vector3 q = Vector3.Cross(s, e1);
				float v = Vector3.Dot(d, q) * inv;
				if (v < 0f || u + v > 1f) continue;
				float dist = Vector3.Dot(e2, q) * inv;
				if (dist < 0f || dist > best) continue;
				best = dist;
				found = true;
				hit.point = o + d * dist;
				hit.normal = Vector3.Cross(e1, e2).normalized;
				hit.distance = dist;
				hit.barycentricCoordinate = new Vector3(1f - u - v, u, v);
				hit.triangleIndex = t / 3;
				hit.collider = this;
			}
			return found;
		}

		static bool HitsBox(Bounds b, Vector3 o, Vector3 d, float maxDistance)
		{
			float tmin = 0f, tmax = maxDistance;
			Vector3 min = b.min, max = b.max;
			for (int a = 0; a < 3; a++)
			{
				float oa = a == 0 ? o.x : a == 1 ? o.y : o.z, da = a == 0 ? d.x : a == 1 ? d.y : d.z;
				float lo = a == 0 ? min.x : a == 1 ? min.y : min.z, hi = a == 0 ? max.x : a == 1 ? max.y : max.z;
				if (Math.Abs(da) < 1e-12f) { if (oa < lo - 1e-4f || oa > hi + 1e-4f) return false; continue; }
				float t1 = (lo - oa) / da, t2 = (hi - oa) / da;
				if (t1 > t2) (t1, t2) = (t2, t1);
				tmin = Math.Max(tmin, t1 - 1e-4f);
				tmax = Math.Min(tmax, t2 + 1e-4f);
				if (tmin > tmax) return false;
			}
			return true;
		}
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public Vector3 normal;
		public float distance;
		public Vector3 barycentricCoordinate;
		public int triangleIndex;
		internal Collider hitCollider;

		public Collider collider { get => hitCollider; internal set => hitCollider = value; }
		public Transform transform => hitCollider != null ? hitCollider.transform : null;
	}

	public struct LayerMask
	{
		/// <summary>
		/// A fixed table, where Unity reads the names from the project's layer settings; an
		/// unlisted name gives -1 in both.
		/// </summary>
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "RayCasts", "Model" };

		public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
	}

	public static class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
			Cast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

		static bool Cast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			if (direction.sqrMagnitude == 0f || maxDistance < 0f) return false;
			var ray = new Ray(origin, direction);
			bool any = false;
			foreach (Object o in Object.AllLive)
			{
				if (!(o is Collider c) || c.destroyed || !c.enabled || c.gameObject == null || !c.gameObject.activeInHierarchy) continue;
				if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
				any |= c.RaycastNearest(ray, maxDistance, ref hitInfo);
			}
			return any;
		}
	}
}
