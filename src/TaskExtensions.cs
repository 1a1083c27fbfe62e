using System;
using System.Threading.Tasks;

/// <summary>
/// Continuing tasks on the engine's main thread.
/// </summary>
public static class TaskExtensions
{
	/// <summary>
	/// Once the task ends (whatever its outcome) the action runs on the main thread at the start
	/// of a coming frame.
	/// </summary>
	public static Task ContinueWithOnMainThread(this Task self, Action<Task> action)
	{
		return self.ContinueWith(task => DalbeVel.Utils.Tasks.TaskUtils.RunOnMainThread(() => action(task)));
	}

	public static Task ContinueWithOnMainThread<T>(this Task<T> self, Action<Task<T>> action)
	{
		return self.ContinueWith(task => DalbeVel.Utils.Tasks.TaskUtils.RunOnMainThread(() => action(task)));
	}
}
