using UnityEngine;

/// <summary>
/// Ready-made curves over [0, 1].
/// </summary>
public static class AnimationCurveX
{
	/// <summary>
	/// From 0 to 1, fast at first and easing into the end.
	/// </summary>
	public static AnimationCurve easeOut
	{
		get { return new AnimationCurve(new Keyframe(0f, 0f, 2f, 2f), new Keyframe(1f, 1f, 0f, 0f)); }
	}

	/// <summary>
	/// From 0 up to 1 at the middle and back to 0.
	/// </summary>
	public static AnimationCurve bellCurve
	{
		get { return new AnimationCurve(new Keyframe(0f, 0f, 0f, 0f), new Keyframe(0.5f, 1f, 0f, 0f), new Keyframe(1f, 0f, 0f, 0f)); }
	}
}
