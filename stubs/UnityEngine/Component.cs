// Part of a plain stand-in for the Unity engine, written for this project: Component and Behaviour.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		[NonSerialized] internal GameObject go;

		public GameObject gameObject => go;
		public Transform transform => go.transform;
		public override string name { get => go.name; set => go.name = value; }

		// Called by AddComponent once gameObject is set, before Awake.
		internal virtual void OnAddedToGameObject() { }

		public T GetComponent<T>() => go.GetComponent<T>();
		public T[] GetComponents<T>() => go.GetComponents<T>();
		public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
		public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
	}

	public class Behaviour : Component
	{
		bool enabledValue = true;

		public bool enabled
		{
			get => enabledValue;
			set
			{
				if (value == enabledValue) return;
				enabledValue = value;
				if (this is MonoBehaviour b && go.activeInHierarchy && !Host.loading)
				{
					if (value) b.Activate();
					else b.Deactivate();
				}
			}
		}

		public bool isActiveAndEnabled => enabledValue && go != null && go.activeInHierarchy;
	}
}
