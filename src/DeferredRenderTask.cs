using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Work that must happen at render time: tasks added during a frame run at the end of that
/// frame, in the order added.
/// </summary>
public static class DeferredRenderTask
{
	/// <summary>
	/// The object whose end-of-frame coroutine runs the tasks.
	/// </summary>
	class Runner : MonoBehaviour
	{
	}

	static readonly List<Action> _tasks = new List<Action>();
	static Runner _runner;
	static bool _runScheduled;

	public static void AddTask(Action task)
	{
		_tasks.Add(task);
		if (!_runScheduled)
		{
			if (_runner == null)
			{
				var runnerObject = new GameObject("DeferredRenderTask");
				UnityEngine.Object.DontDestroyOnLoad(runnerObject);
				_runner = runnerObject.AddComponent<Runner>();
			}
			_runScheduled = true;
			_runner.StartCoroutine(RunTasksAtEndOfFrame());
		}
	}

	static System.Collections.IEnumerator RunTasksAtEndOfFrame()
	{
		yield return new WaitForEndOfFrame();
		_runScheduled = false;
		var tasks = _tasks.ToArray();
		_tasks.Clear();
		foreach (var task in tasks)
		{
			task();
		}
	}
}
