// Part of a plain stand-in for the Unity engine, written for this project: the frame loop that the
// player drives, the scene's roots, messages, coroutines and deferred destruction.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Host
	{
		static readonly List<GameObject> roots = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		// The frame that runs next: what the host does between frames (a click's events) belongs to it,
		// as Unity handles input at the start of a frame.
		static int frame = 1;
		internal static bool loading;

		// host: every exception a script threw, in order.
		public static readonly List<Exception> Exceptions = new List<Exception>();
		// host: set once Application.Quit has run.
		public static bool quitRequested;

		public static IEnumerable<GameObject> RootObjects => roots;

		internal static void AddRoot(GameObject g) { if (!g.asset && !roots.Contains(g)) roots.Add(g); }
		internal static void RemoveRoot(GameObject g) => roots.Remove(g);
		internal static List<GameObject> Roots => roots;

		// host: objects made between BeginLoad and EndLoad get Awake and OnEnable together at EndLoad,
		// after the host has wired their fields, as a scene loads in Unity.
		public static void BeginLoad() => loading = true;
		public static void EndLoad()
		{
			loading = false;
			foreach (GameObject g in roots.ToArray()) g.Wake();
		}

		internal static void Register(MonoBehaviour b) => behaviours.Add(b);

		// host: runs one frame.
		public static void Frame()
		{
			Time.BeginFrame();
			MonoBehaviour[] list = behaviours.ToArray();
			foreach (MonoBehaviour b in list)
			{
				if (!b.started && b.awoken && !b.destroyed && b.isActiveAndEnabled)
				{
					b.started = true;
					Send(b, "Start");
				}
			}
			Each(list, "Update");
			RunCoroutines(false);
			Each(list, "LateUpdate");
			Each(list, "OnRenderObject");
			Each(list, "OnGUI");
			RunCoroutines(true);
			DestroyPending();
			Input.EndFrame();
			frame++;
		}

		static void Each(MonoBehaviour[] list, string message)
		{
			foreach (MonoBehaviour b in list)
				if (b.started && !b.destroyed && b.isActiveAndEnabled) Send(b, message);
		}

		internal static MethodInfo FindMethod(Type t, string name)
		{
			if (methods.TryGetValue((t, name), out MethodInfo m)) return m;
			for (Type s = t; s != null && s != typeof(MonoBehaviour) && m == null; s = s.BaseType)
				m = s.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name);
			return methods[(t, name)] = m;
		}

		internal static void Send(MonoBehaviour b, string message)
		{
			MethodInfo m = FindMethod(b.GetType(), message);
			if (m == null || m.GetParameters().Length > 0) return;
			try
			{
				object result = m.Invoke(b, null);
				if (result is System.Collections.IEnumerator routine && b.go.activeInHierarchy) b.StartCoroutine(routine);
			}
			catch (TargetInvocationException e) { Report(e.InnerException); }
		}

		// host: records and logs an exception a script threw.
		public static void Report(Exception e)
		{
			Exceptions.Add(e);
			Debug.LogException(e);
		}

		internal static void StartCoroutine(Coroutine c)
		{
			coroutines.Add(c);
			Step(c);
		}

		internal static void StopCoroutines(Func<Coroutine, bool> which)
		{
			foreach (Coroutine c in coroutines.Where(which).ToArray())
			{
				c.done = true;
				coroutines.Remove(c);
			}
		}

		static void Step(Coroutine c)
		{
			bool more;
			try { more = c.routine.MoveNext(); }
			catch (Exception e) { Report(e); more = false; }
			if (!more || c.done)
			{
				c.done = true;
				coroutines.Remove(c);
				return;
			}
			object y = c.routine.Current;
			c.waitingOn = y;
			c.yieldFrame = frame;
			if (y is WaitForSeconds w) c.resumeTime = Time.time + w.seconds;
			if (y is System.Collections.IEnumerator nested && !(y is CustomYieldInstruction))
				c.waitingOn = c.owner.StartCoroutine(nested);
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.done) continue;
				object y = c.waitingOn;
				bool ready;
				if (y is WaitForEndOfFrame) ready = endOfFrame;
				else if (endOfFrame) ready = false;
				else if (y is WaitForSeconds) ready = Time.time >= c.resumeTime;
				else if (y is Coroutine inner) ready = inner == null || inner.done;
				else if (y is CustomYieldInstruction custom) ready = !custom.keepWaiting;
				else ready = frame > c.yieldFrame;
				if (ready) Step(c);
			}
		}

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			if (obj is null) return;
			pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		static void DestroyPending()
		{
			foreach (var pair in pendingDestroys.ToArray())
			{
				if (pair.Value > Time.time) continue;
				pendingDestroys.Remove(pair);
				DestroyNow(pair.Key);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj is null || obj.destroyed) return;
			if (obj is GameObject g)
			{
				foreach (MonoBehaviour b in g.GetComponentsInChildren<MonoBehaviour>(true)) Retire(b);
				g.transform.SetParent(null, false);
				roots.Remove(g);
				DestroyTree(g);
			}
			else if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted.");
			}
			else if (obj is Component c)
			{
				if (c is MonoBehaviour b) Retire(b);
				c.gameObject.RemoveComponent(c);
				c.MarkDestroyed();
			}
			else obj.MarkDestroyed();
		}

		static void Retire(MonoBehaviour b)
		{
			if (b.destroyed) return;
			b.Deactivate();
			b.StopAllCoroutines();
			if (b.awoken) Send(b, "OnDestroy");
			behaviours.Remove(b);
		}

		static void DestroyTree(GameObject g)
		{
			foreach (Transform child in g.transform.children.ToArray()) DestroyTree(child.gameObject);
			g.MarkDestroyed();
		}

		// host: runs OnApplicationQuit on every behaviour of an active object, then ends the loop.
		public static void Quit()
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (!b.destroyed && b.go.activeInHierarchy) Send(b, "OnApplicationQuit");
			quitRequested = true;
		}

		// host: a fresh, empty scene (between tests).
		public static void Reset()
		{
			foreach (GameObject g in roots.ToArray()) DestroyTree(g);
			roots.Clear();
			behaviours.Clear();
			coroutines.Clear();
			pendingDestroys.Clear();
			Exceptions.Clear();
			loading = false;
			quitRequested = false;
			Input.Reset();
			Time.Reset();
		}
	}
}
