/*
 * Runs an enumerator as a Unity coroutine on the given MonoBehaviour, keeping its latest yielded
 * value in result.
 */
using UnityEngine;
using System.Collections;

public class CoroutineWithData
{
	public Coroutine coroutine { get; private set; }
	public object result;
	private IEnumerator target;
	public CoroutineWithData(MonoBehaviour owner, IEnumerator target)
	{
		this.target = target;
		this.coroutine = owner.StartCoroutine(Run());
	}
	
	IEnumerator Run()
	{
		while (target.MoveNext())
		{
			// Overwritten on each step, so once the coroutine ends result holds the final yielded
			// value.
			result = target.Current;
			yield return result;
		}
	}
}
