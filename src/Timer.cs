using System;
using UnityEngine;

/// <summary>
/// Counts time up to a duration, a given number of times (0 for ever), raising OnComplete at
/// the end of each run. Loop advances it; without a delta it uses the frame's unscaled time.
/// After its last run it is stopped (finished).
/// </summary>
public class Timer
{
	/// <summary>
	/// The state names written through the class.
	/// </summary>
	public static class State
	{
		public const global::TimerState Stopped = global::TimerState.Stopped;
	}

	/// <summary>
	/// The state names written through the class, by their other name.
	/// </summary>
	public static class TimerState
	{
		public const global::TimerState Finished = global::TimerState.Stopped;
	}

	/// <summary>
	/// Run counts for Set.
	/// </summary>
	public static class TimerMode
	{
		public const int OneShot = 1;
	}

	public event Action OnComplete;

	float _duration;
	int _numRuns = 1;
	int _runsCompleted;
	float _time;
	global::TimerState _timerState = global::TimerState.Stopped;

	public Timer()
	{
	}

	public Timer(float duration)
	{
		_duration = duration;
	}

	public global::TimerState timerState { get { return _timerState; } }

	public void Set(float duration, int numRuns)
	{
		_duration = duration;
		_numRuns = numRuns;
	}

	/// <summary>
	/// Starts from the beginning, or resumes if paused.
	/// </summary>
	public void Start()
	{
		if (_timerState == global::TimerState.Stopped)
		{
			_time = 0f;
			_runsCompleted = 0;
		}
		_timerState = global::TimerState.Playing;
	}

	public void Stop()
	{
		_timerState = global::TimerState.Stopped;
	}

	public void Reset()
	{
		_timerState = global::TimerState.Stopped;
		_time = 0f;
		_runsCompleted = 0;
	}

	/// <summary>
	/// Progress through the current run, 0 to 1.
	/// </summary>
	public float GetNormalizedTime()
	{
		return _duration > 0f ? Mathf.Clamp01(_time / _duration) : 1f;
	}

	public void Loop()
	{
		Loop(UnityEngine.Time.unscaledDeltaTime);
	}

	public void Loop(float deltaTime)
	{
		if (_timerState != global::TimerState.Playing)
		{
			return;
		}
		_time += deltaTime;
		while (_timerState == global::TimerState.Playing && _time >= _duration)
		{
			++_runsCompleted;
			if (_numRuns > 0 && _runsCompleted >= _numRuns)
			{
				_time = _duration;
				_timerState = global::TimerState.Stopped;
			}
			else
			{
				_time -= _duration;
			}
			if (OnComplete != null)
			{
				OnComplete();
			}
			if (_duration <= 0f)
			{
				break;
			}
		}
	}
}
