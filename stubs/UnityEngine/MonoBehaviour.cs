// Part of a plain stand-in for the Unity engine, written for this project: MonoBehaviour, its
// messages' state and coroutines with their yield instructions.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public void Reset() { }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal bool done;
		internal object waitingOn;
		internal int yieldFrame;
		internal float resumeTime;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
		}
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool awoken, started, enableSent;

		internal void Activate()
		{
			if (destroyed || !go.activeInHierarchy) return;
			if (!awoken)
			{
				awoken = true;
				Host.Register(this);
				Host.Send(this, "Awake");
			}
			if (enabled && !enableSent && !destroyed && go.activeInHierarchy)
			{
				enableSent = true;
				Host.Send(this, "OnEnable");
			}
		}

		// The object went inactive (coroutines stop) or the behaviour was disabled (they go on).
		internal void Deactivate()
		{
			if (!go.activeInHierarchy) StopAllCoroutines();
			if (!enableSent) return;
			enableSent = false;
			Host.Send(this, "OnDisable");
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(this, routine);
			Host.StartCoroutine(c);
			return c;
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Host.FindMethod(GetType(), methodName);
			object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
			return StartCoroutine((IEnumerator)m.Invoke(this, args));
		}

		public void StopAllCoroutines() => Host.StopCoroutines(x => x.owner == this);

		public static void print(object message) => Debug.Log(message);
	}
}
