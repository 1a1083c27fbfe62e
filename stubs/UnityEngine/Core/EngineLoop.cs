// Stands in for Unity's player loop (stand-in only: EngineLoop) and for UnityEngine.Time.
// A frame is a fixed step of unscaled time; the order of a frame is: posted work, input, scene loads
// due, Start for new components, Update, coroutines, LateUpdate, end-of-frame coroutines, destroys.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine
{
	public class Time
	{
		public static float timeScale { get; set; } = 1f;
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float realtimeSinceStartup { get; internal set; }
		public static int frameCount { get; internal set; }

		internal static float levelLoadTime;

		internal static void Reset()
		{
			timeScale = 1f;
			deltaTime = unscaledDeltaTime = time = unscaledTime = realtimeSinceStartup = levelLoadTime = 0f;
			frameCount = 0;
		}
	}

	public static class EngineLoop
	{
		public const float kStep = 1f / 60f;

		static readonly ConcurrentQueue<Action> s_posted = new ConcurrentQueue<Action>();
		static readonly List<Object> s_toDestroy = new List<Object>();
		static readonly List<KeyValuePair<Object, float>> s_timedDestroys = new List<KeyValuePair<Object, float>>();
		static readonly Stopwatch s_wall = Stopwatch.StartNew();
		static double s_nextFrameWall;

		public static bool paceToWallClock;

		public static int frameCount { get { return Time.frameCount; } }

		/// <summary>Stand-in only: a script's place in the Script Execution Order (Project Settings); lower
		/// orders wake first when a scene loads, default 0.</summary>
		public static void SetExecutionOrder(Type script, int order)
		{
			Messages.s_executionOrder[script] = order;
		}

		public static void Post(Action action)
		{
			s_posted.Enqueue(action);
		}

		public static void RunFrame()
		{
			if (paceToWallClock)
			{
				double now = s_wall.Elapsed.TotalSeconds;
				if (s_nextFrameWall > now) Thread.Sleep(TimeSpan.FromSeconds(s_nextFrameWall - now));
				s_nextFrameWall = Math.Max(s_nextFrameWall, now) + kStep;
			}

			Time.frameCount++;
			// Every frame here lasts exactly kStep, however long it really took; paceToWallClock
			// only sleeps to keep pace. Unity measures each frame's real duration, so deltaTime
			// varies there.
			Time.unscaledDeltaTime = kStep;
			Time.deltaTime = kStep * Time.timeScale;
			Time.unscaledTime += kStep;
			Time.realtimeSinceStartup += kStep;
			Time.time += Time.deltaTime;

			Action action;
			while (s_posted.TryDequeue(out action))
			{
				try { action(); }
				catch (Exception e) { Debug.LogException(e); }
			}

			Input.NextFrame();
			SceneManagement.SceneRegistry.RunDueOperations();
			Messages.RunStarts();
			// Unlike Unity's player loop, this stub runs no FixedUpdate or physics step; Update
			// and LateUpdate are the only per-frame messages sent.
			Messages.RunUpdate("Update");
			Coroutines.Resume(false);
			Messages.RunUpdate("LateUpdate");
			Coroutines.Resume(true);
			RunDestroys();
		}

		public static void RunSeconds(float seconds)
		{
			int frames = (int)Math.Round(seconds / kStep);
			for (int i = 0; i < frames; i++) RunFrame();
		}

		// Tests: destroys everything, unloads the scenes and sets time back to 0.
		public static void Reset()
		{
			Action ignored;
			while (s_posted.TryDequeue(out ignored)) { }
			Coroutines.Reset();
			foreach (var go in GameObject.s_all.ToArray())
				if (!go._destroyed && ReferenceEquals(go.transform._parent, null)) go.DestroyNow();
			GameObject.s_all.Clear();
			Messages.Reset();
			s_toDestroy.Clear();
			s_timedDestroys.Clear();
			SceneManagement.SceneRegistry.Reset();
			Input.Reset();
			Time.Reset();
			s_nextFrameWall = 0;
		}

		internal static void DestroyAtEndOfFrame(Object obj)
		{
			if (!s_toDestroy.Contains(obj)) s_toDestroy.Add(obj);
		}

		internal static void DestroyAfter(Object obj, float seconds)
		{
			s_timedDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + seconds));
		}

		static void RunDestroys()
		{
			for (int i = s_timedDestroys.Count - 1; i >= 0; i--)
				if (s_timedDestroys[i].Value <= Time.time)
				{
					DestroyAtEndOfFrame(s_timedDestroys[i].Key);
					s_timedDestroys.RemoveAt(i);
				}
			while (s_toDestroy.Count > 0)
			{
				var batch = s_toDestroy.ToArray();
				s_toDestroy.Clear();
				foreach (var obj in batch)
				{
					if (obj._destroyed) continue;
					try { obj.DestroyNow(); }
					catch (Exception e) { Debug.LogException(e); }
				}
			}
		}
	}
}
