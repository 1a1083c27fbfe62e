using System.Collections.Generic;

/// <summary>
/// Smooths a value fed in each frame: the smoothed value is the mean of the values added over
/// the last given number of frames (a frame with nothing added counts as 0).
/// </summary>
public class FloatFeedSmoother
{
	readonly uint _numFrames;
	readonly Queue<float> _frameValues = new Queue<float>();
	float _currentFrameValue;
	float _smoothedValue;

	public FloatFeedSmoother(uint numFrames)
	{
		_numFrames = numFrames < 1 ? 1 : numFrames;
	}

	public float smoothedValue { get { return _smoothedValue; } }

	public void AddValue(float value)
	{
		_currentFrameValue += value;
	}

	/// <summary>
	/// Ends the frame: its total joins the window and the mean is worked out again.
	/// </summary>
	public void Update()
	{
		_frameValues.Enqueue(_currentFrameValue);
		_currentFrameValue = 0f;
		while (_frameValues.Count > _numFrames)
		{
			_frameValues.Dequeue();
		}
		float sum = 0f;
		foreach (var value in _frameValues)
		{
			sum += value;
		}
		_smoothedValue = sum / _frameValues.Count;
	}
}
