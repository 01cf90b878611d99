// Part of a plain stand-in for the Unity engine, written for this project: UnityEvent and its listeners.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase
	{
		// A listener: the delegate, and for a persistent one wired with a fixed argument, that argument.
		sealed class Call
		{
			public Delegate action;
			public bool hasArgument;
			public object argument;
		}

		List<Call> persistent = new List<Call>();
		List<Call> runtime = new List<Call>();

		protected void AddRuntime(Delegate action)
		{
			if (action != null) runtime.Add(new Call { action = action });
		}

		protected void AddPersistent(Delegate action, bool hasArgument, object argument)
		{
			if (action == null) throw new ArgumentNullException(nameof(action));
			persistent.Add(new Call { action = action, hasArgument = hasArgument, argument = argument });
		}

		// host: a listener wired in the editor (scene or prefab), kept by Instantiate with its target remapped.
		public void AddPersistentListener(UnityAction call) => AddPersistent(call, false, null);

		// host: a persistent listener wired with a fixed argument, as the editor's static parameter.
		public void AddPersistentListener<TArg>(UnityAction<TArg> call, TArg argument) => AddPersistent(call, true, argument);

		// As in Unity, only the listeners added by scripts go; the editor's persistent ones stay.
		public void RemoveAllListeners() => runtime.Clear();

		// Persistent listeners first, then runtime ones, each in the order added; on a snapshot, so
		// listeners added or removed during the call take effect from the next Invoke.
		protected void InvokeAll(object[] args)
		{
			var calls = new List<Call>(persistent.Count + runtime.Count);
			calls.AddRange(persistent);
			calls.AddRange(runtime);
			foreach (Call c in calls)
			{
				if (!AllowInvoke(c)) continue;
				if (c.action is UnityAction a) { a(); continue; }
				try { c.action.DynamicInvoke(c.hasArgument ? new[] { c.argument } : args); }
				catch (TargetInvocationException e) when (e.InnerException != null) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
			}
		}

		// As in Unity, a listener whose target is a destroyed engine object is skipped.
		static bool AllowInvoke(Call c)
		{
			object target = c.action.Target;
			return !(target is Object o) || o != null;
		}

		internal UnityEventBase CloneRemapped(Func<object, object> remap)
		{
			var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
			foreach (Call c in persistent)
			{
				Delegate action = c.action;
				if (action.Target is Object target)
				{
					object mapped = remap(target);
					if (!ReferenceEquals(mapped, target)) action = Delegate.CreateDelegate(action.GetType(), mapped, action.Method);
				}
				object argument = c.argument is Object o ? remap(o) : c.argument;
				copy.persistent.Add(new Call { action = action, hasArgument = c.hasArgument, argument = argument });
			}
			return copy;
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => AddRuntime(call);
		public void Invoke() => InvokeAll(Array.Empty<object>());
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => AddRuntime(call);

		public void Invoke(T0 arg0) => InvokeAll(new object[] { arg0 });
	}
}
