/*
 * Float tween whose parameterless constructor starts at 0; Lerp is unclamped, so from 0 to 2 at t
 * 1.5 gives 3.
 */
using System;

/// <summary>
/// Tweens a float.
/// </summary>
[Serializable]
public class FloatTween : ValueTween<float>
{
	public FloatTween() : base(0f) { }
	public FloatTween(float value) : base(value) { }

	protected override float Lerp(float from, float to, float t) { return from + (to - from) * t; }
	protected override float Difference(float to, float from) { return to - from; }
}
