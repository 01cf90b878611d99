// Part of a plain stand-in for the Unity engine, written for this project: the base of every engine
// object, with Unity's null rules for destroyed objects, Destroy and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	public class Object
	{
		static int nextId;
		static readonly List<Object> live = new List<Object>();
		internal static IEnumerable<Object> AllLive => live.ToArray();

		[NonSerialized] internal bool destroyed;
		[NonSerialized] readonly int id;
		string objectName = "";

		public Object()
		{
			id = ++nextId;
			live.Add(this);
		}

		public virtual string name { get => objectName; set => objectName = value; }
		public HideFlags hideFlags { get; set; }
		public override string ToString() => name + " (" + GetType().FullName + ")";
		public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
		public override int GetHashCode() => id;

		static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
		public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);

		internal virtual void MarkDestroyed()
		{
			destroyed = true;
			live.Remove(this);
		}

		public static void Destroy(Object obj) => Host.ScheduleDestroy(obj, 0f);

		public static T Instantiate<T>(T original) where T : Object => (T)Instantiate(original, null, false, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate(original, null, false, new Pose(position, rotation));

		struct Pose
		{
			public Vector3 position;
			public Quaternion rotation;
			public Pose(Vector3 p, Quaternion r) { position = p; rotation = r; }
		}

		static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Pose? pose)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, copy, x => x);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<object, object>();
			var order = new List<GameObject>();
			GameObject root = CloneTree(source, map, order);
			root.name = source.name + "(Clone)";
			Func<object, object> remap = x => x != null && map.TryGetValue(x, out object y) ? y : x;
			foreach (var pair in map)
			{
				if (pair.Key is Component c && !(c is Transform))
					CopyFields(c, (Component)pair.Value, remap);
			}
			if (parent != null) root.transform.SetParent(parent, worldPositionStays);
			if (pose.HasValue)
			{
				root.transform.position = pose.Value.position;
				root.transform.rotation = pose.Value.rotation;
			}
			foreach (GameObject g in order) g.Wake();
			return original is GameObject ? root : (Object)map[original];
		}

		static GameObject CloneTree(GameObject source, Dictionary<object, object> map, List<GameObject> order)
		{
			var copy = new GameObject(source.name, source.transform is RectTransform);
			copy.tag = source.tag;
			copy.layer = source.layer;
			copy.SetActiveSilently(source.activeSelf);
			map[source] = copy;
			map[source.transform] = copy.transform;
			source.transform.CopyLocalTo(copy.transform);
			order.Add(copy);
			foreach (Component c in source.components)
			{
				if (c is Transform) continue;
				map[c] = copy.AddComponentSilently(c.GetType());
			}
			foreach (Transform child in source.transform)
			{
				GameObject childCopy = CloneTree(child.gameObject, map, order);
				childCopy.transform.SetParent(copy.transform, false);
			}
			return copy;
		}

		// Fields declared by the stand-in's own types are all copied (they hold what Unity serialises);
		// fields declared by the scripts are copied as Unity serialises them: public or [SerializeField].
		static void CopyFields(object from, object to, Func<object, object> remap)
		{
			Assembly engine = typeof(Object).Assembly;
			for (Type t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsNotSerialized || f.IsInitOnly) continue;
					if (t.Assembly != engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					if (t.Assembly != engine && !Serialisable(f.FieldType)) continue;
					f.SetValue(to, CopyValue(f.GetValue(from), remap));
				}
			}
		}

		static bool Serialisable(Type t)
		{
			if (t.IsArray) return Serialisable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serialisable(t.GetGenericArguments()[0]);
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
				|| typeof(Events.UnityEventBase).IsAssignableFrom(t) || (t.IsValueType && t.Assembly == typeof(Object).Assembly)
				|| t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType && t.Namespace != "System.Collections.Generic";
		}

		static object CopyValue(object value, Func<object, object> remap)
		{
			switch (value)
			{
				case null: return null;
				case Object o: return remap(o);
				case Events.UnityEventBase e: return e.CloneRemapped(remap);
				case Array a:
					Array arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), remap), i);
					return arr;
				case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
					IList copy = (IList)Activator.CreateInstance(value.GetType());
					foreach (object item in list) copy.Add(CopyValue(item, remap));
					return copy;
				// Reference values other than engine objects, UnityEvents, arrays and lists pass
				// through unchanged, so the clone shares them with the original; Unity's
				// Instantiate gives the clone its own copies of serialised class instances.
				default: return value;
			}
		}
	}
}
