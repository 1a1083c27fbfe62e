using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Runs actions later, on coroutines of a hidden object that outlives scene loads.
/// </summary>
public static class CoroutineHelper
{
	/// <summary>
	/// The object whose coroutines the helper runs.
	/// </summary>
	class Runner : MonoBehaviour
	{
	}

	static Runner _runner;

	static Runner runner
	{
		get
		{
			if (_runner == null)
			{
				var runnerObject = new GameObject("CoroutineHelper");
				UnityEngine.Object.DontDestroyOnLoad(runnerObject);
				_runner = runnerObject.AddComponent<Runner>();
			}
			return _runner;
		}
	}

	/// <summary>
	/// Runs the action after the given seconds of scaled time.
	/// </summary>
	public static void Delay(Action action, float seconds)
	{
		runner.StartCoroutine(DelayCoroutine(action, seconds));
	}

	/// <summary>
	/// Runs the action on the next frame.
	/// </summary>
	public static void DelayFrame(Action action)
	{
		runner.StartCoroutine(DelayFrameCoroutine(action));
	}

	static IEnumerator DelayCoroutine(Action action, float seconds)
	{
		yield return new WaitForSeconds(seconds);
		action();
	}

	static IEnumerator DelayFrameCoroutine(Action action)
	{
		yield return null;
		action();
	}
}
