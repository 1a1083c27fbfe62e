// Stands in for Unity's coroutine scheduler and yield instructions: null, WaitForSeconds (scaled),
// WaitForSecondsRealtime, WaitForEndOfFrame, nested IEnumerators, Coroutine and
// AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("UnityEngine.TestTools")]

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float _waitUntil = -1f;
		public float waitTime { get; set; }
		public WaitForSecondsRealtime(float time) { waitTime = time; }

		public override bool keepWaiting
		{
			get
			{
				// In this stub, realtimeSinceStartup advances by one fixed step per frame
				// (EngineLoop.RunFrame). A realtime wait therefore ignores timeScale but ends
				// after a count of frames rather than of real seconds. Unity measures real elapsed
				// time.
				if (_waitUntil < 0f) _waitUntil = Time.realtimeSinceStartup + waitTime;
				bool wait = Time.realtimeSinceStartup < _waitUntil;
				if (!wait) _waitUntil = -1f;
				return wait;
			}
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitFor;
		internal int yieldFrame;
		internal bool yieldedAtEndOfFrame;
		internal float resumeTime;
		internal bool done;
		internal Exception error;

		internal Coroutine() { }
	}

	public class AsyncOperation : YieldInstruction
	{
		bool _isDone;
		bool _allowSceneActivation = true;

		public bool isDone { get { return _isDone; } }
		public float progress { get; internal set; }
		public event Action<AsyncOperation> completed;

		public bool allowSceneActivation
		{
			get { return _allowSceneActivation; }
			set { _allowSceneActivation = value; }
		}

		internal void Complete()
		{
			_isDone = true;
			progress = 1f;
			completed?.Invoke(this);
		}
	}

	internal static class Coroutines
	{
		static readonly List<Coroutine> s_running = new List<Coroutine>();

		internal static Coroutine Start(IEnumerator routine, MonoBehaviour owner, string methodName)
		{
			var co = new Coroutine { owner = owner, routine = routine, methodName = methodName };
			co.stack.Push(routine);
			s_running.Add(co);
			Step(co, false);
			return co;
		}

		static void Step(Coroutine co, bool atEndOfFrame)
		{
			co.waitFor = null;
			while (!co.done)
			{
				IEnumerator top = co.stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					co.error = e;
					Finish(co);
					Debug.LogException(e, co.owner);
					return;
				}
				if (co.done) return;
				if (!moved)
				{
					co.stack.Pop();
					if (co.stack.Count == 0) { Finish(co); return; }
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator nested)
				{
					co.stack.Push(nested);
					continue;
				}
				co.waitFor = current;
				co.yieldFrame = Time.frameCount;
				co.yieldedAtEndOfFrame = atEndOfFrame;
				if (current is WaitForSeconds w) co.resumeTime = Time.time + w.m_Seconds;
				return;
			}
		}

		static void Finish(Coroutine co)
		{
			co.done = true;
			s_running.Remove(co);
		}

		// Resumes the coroutines whose wait is over: the main pass runs after Update, the end-of-frame
		// pass after LateUpdate.
		internal static void Resume(bool endOfFrame)
		{
			foreach (var co in s_running.ToArray())
			{
				if (co.done) continue;
				object w = co.waitFor;
				bool ready;
				if (w is WaitForEndOfFrame)
					ready = endOfFrame && (!co.yieldedAtEndOfFrame || Time.frameCount > co.yieldFrame);
				else if (endOfFrame)
					ready = false;
				else if (w is WaitForSeconds)
					ready = Time.frameCount > co.yieldFrame && Time.time >= co.resumeTime;
				else if (w is Coroutine other)
					ready = other.done;
				else if (w is AsyncOperation op)
					ready = op.isDone;
				else
					ready = Time.frameCount > co.yieldFrame;
				if (ready) Step(co, endOfFrame);
			}
		}

		internal static void Stop(MonoBehaviour owner, Coroutine co)
		{
			if (co != null && ReferenceEquals(co.owner, owner)) Finish(co);
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (var co in s_running.ToArray())
				if (ReferenceEquals(co.owner, owner)) Finish(co);
		}

		internal static void Reset()
		{
			foreach (var co in s_running.ToArray()) co.done = true;
			s_running.Clear();
		}
	}
}
