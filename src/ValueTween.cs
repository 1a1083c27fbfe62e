using UnityEngine;

/// <summary>
/// Moves a value from a start to a target over a time, along an optional curve (linear without
/// one). Loop advances it; without a delta it uses the frame's unscaled time, so UI keeps moving
/// while the game is paused.
/// </summary>
public abstract class ValueTween<T>
{
	T _currentValue;
	T _startValue;
	T _targetValue;
	T _deltaValue;
	float _duration;
	float _elapsed;
	AnimationCurve _curve;
	bool _tweening;

	protected ValueTween(T value)
	{
		_currentValue = value;
		_startValue = value;
		_targetValue = value;
	}

	protected abstract T Lerp(T from, T to, float t);
	protected abstract T Difference(T to, T from);

	/// <summary>
	/// Setting it stops any tween and holds the value there.
	/// </summary>
	public T currentValue
	{
		get { return _currentValue; }
		set
		{
			_tweening = false;
			_currentValue = value;
			_startValue = value;
			_targetValue = value;
		}
	}

	public T startValue { get { return _startValue; } }
	public T targetValue { get { return _targetValue; } }
	/// <summary>
	/// How much the value changed in the last Loop.
	/// </summary>
	public T deltaValue { get { return _deltaValue; } }
	public bool tweening { get { return _tweening; } }

	public void Tween(T target, float time)
	{
		Tween(_currentValue, target, time, null);
	}

	public void Tween(T from, T to, float time)
	{
		Tween(from, to, time, null);
	}

	public void Tween(T from, T to, float time, AnimationCurve curve)
	{
		_startValue = from;
		_targetValue = to;
		_currentValue = from;
		_duration = time;
		_elapsed = 0f;
		_curve = curve;
		_tweening = true;
		if (time <= 0f)
		{
			Finish();
		}
	}

	public void Stop()
	{
		_tweening = false;
	}

	public T Loop()
	{
		return Loop(UnityEngine.Time.unscaledDeltaTime);
	}

	public T Loop(float deltaTime)
	{
		var previousValue = _currentValue;
		if (_tweening)
		{
			_elapsed += deltaTime;
			if (_elapsed >= _duration)
			{
				Finish();
			}
			else
			{
				float t = _elapsed / _duration;
				_currentValue = Lerp(_startValue, _targetValue, _curve != null ? _curve.Evaluate(t) : t);
			}
		}
		_deltaValue = Difference(_currentValue, previousValue);
		return _currentValue;
	}

	void Finish()
	{
		_currentValue = _curve != null ? Lerp(_startValue, _targetValue, _curve.Evaluate(1f)) : _targetValue;
		_tweening = false;
	}
}
