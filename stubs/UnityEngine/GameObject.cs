// Part of a plain stand-in for the Unity engine, written for this project: GameObject, with its
// components, activation and the messages that activation sends.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Keeps a GameObject's components in a list, with a Transform or RectTransform attached by the
	/// constructor, and adds each new object to Host's scene roots. SetActive and AddComponent call
	/// Activate on MonoBehaviours unless Host is loading, and SetActive(false) calls Deactivate on
	/// those that were active. MakePrefab takes the object out of the roots, and its objects then
	/// never count as active. Component lookups skip destroyed components and, unless asked to
	/// include them, inactive objects.
	/// </summary>
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool asset;
		bool activeSelfValue = true;
		Transform transformValue;

		/// <summary>
		/// Any string is kept here, while Unity's tag setter rejects a tag that is not defined in
		/// the project.
		/// </summary>
		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		public GameObject(string name, params Type[] components) : this(name, components.Contains(typeof(RectTransform)))
		{
			foreach (Type t in components)
				if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
		}

		internal GameObject(string name, bool rect)
		{
			this.name = name;
			transformValue = rect ? new RectTransform() : new Transform();
			Attach(transformValue);
			Host.AddRoot(this);
		}

		public Transform transform => transformValue;
		public GameObject gameObject => this;
		public bool activeSelf => activeSelfValue;
		public bool activeInHierarchy => !destroyed && activeSelfValue && !IsAsset && (transformValue.parent == null || transformValue.parent.gameObject.activeInHierarchy);
		public bool active { get => activeInHierarchy; set => SetActive(value); }

		internal bool IsAsset => transformValue.root.gameObject.asset;

		// host: marks this object as a prefab asset: out of the scene, sent no messages, copied by Instantiate.
		public void MakePrefab()
		{
			transformValue.SetParent(null, false);
			asset = true;
			Host.RemoveRoot(this);
		}

		public void SetActive(bool value)
		{
			if (value == activeSelfValue) return;
			var before = Behaviours(true).Where(b => b.isActiveAndEnabled).ToList();
			activeSelfValue = value;
			if (value) Wake();
			else
			{
				foreach (MonoBehaviour b in before) b.Deactivate();
			}
		}

		internal void SetActiveSilently(bool value) => activeSelfValue = value;

		// Awake and OnEnable for each behaviour of this object and its children that is now active.
		internal void Wake()
		{
			if (Host.loading) return;
			foreach (MonoBehaviour b in Behaviours(false)) b.Activate();
		}

		IEnumerable<MonoBehaviour> Behaviours(bool includeInactive) =>
			GetComponentsInChildren<MonoBehaviour>(includeInactive);

		void Attach(Component c)
		{
			c.go = this;
			components.Add(c);
		}

		internal Component AddComponentSilently(Type t)
		{
			Component c = (Component)Activator.CreateInstance(t, true);
			Attach(c);
			c.OnAddedToGameObject();
			return c;
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type t)
		{
			if (t == typeof(RectTransform))
			{
				if (transformValue is RectTransform r) return r;
				var rect = new RectTransform();
				transformValue.MoveTo(rect);
				components[components.IndexOf(transformValue)] = rect;
				rect.go = this;
				transformValue.MarkDestroyed();
				transformValue = rect;
				return rect;
			}
			Component c = AddComponentSilently(t);
			if (c is MonoBehaviour b && activeInHierarchy && !Host.loading) b.Activate();
			return c;
		}

		internal void RemoveComponent(Component c) => components.Remove(c);

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type t) => components.FirstOrDefault(c => t.IsInstanceOfType(c) && !c.destroyed);
		public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();

		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive)
		{
			// The object itself is searched whatever its state; only inactive children are skipped.
			T[] all = includeInactive || activeInHierarchy ? GetComponentsInChildren<T>(includeInactive) : GetComponents<T>();
			return all.Length > 0 ? all[0] : default;
		}

		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var found = new List<T>();
			Collect(this, includeInactive, found);
			return found.ToArray();
		}

		static void Collect<T>(GameObject g, bool includeInactive, List<T> found)
		{
			if (!includeInactive && !g.activeInHierarchy) return;
			found.AddRange(g.GetComponents<T>());
			foreach (Transform child in g.transformValue.children.ToArray())
				Collect(child.gameObject, includeInactive, found);
		}

		// An active object by name, or by a path of names from a root ("Canvas/Panel/OK").
		public static GameObject Find(string name)
		{
			string[] parts = name.Trim('/').Split('/');
			foreach (GameObject root in Host.RootObjects.ToArray())
			{
				GameObject hit = parts.Length > 1 ? FindPath(root, parts) : FindName(root, name);
				if (hit != null) return hit;
			}
			return null;
		}

		static GameObject FindName(GameObject g, string name)
		{
			if (!g.activeInHierarchy) return null;
			if (g.name == name) return g;
			foreach (Transform child in g.transformValue.children.ToArray())
			{
				GameObject hit = FindName(child.gameObject, name);
				if (hit != null) return hit;
			}
			return null;
		}

		static GameObject FindPath(GameObject root, string[] parts)
		{
			if (root.name != parts[0]) return null;
			Transform t = root.transform.Find(string.Join("/", parts.Skip(1)));
			return t != null && t.gameObject.activeInHierarchy ? t.gameObject : null;
		}

		internal override void MarkDestroyed()
		{
			foreach (Component c in components.ToArray()) c.MarkDestroyed();
			base.MarkDestroyed();
		}
	}
}
