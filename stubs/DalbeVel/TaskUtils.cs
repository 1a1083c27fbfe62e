// Stand-in for DalbeVel.Utils.Tasks: runs work on the engine's main thread.
using System;

namespace DalbeVel.Utils.Tasks
{
	public static class TaskUtils
	{
		/// <summary>Queues the action to run on the main thread at the start of a coming frame.</summary>
		public static void RunOnMainThread(Action action)
		{
			UnityEngine.EngineLoop.Post(action);
		}
	}
}
