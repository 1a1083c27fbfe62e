using System;
using UnityEngine;

/// <summary>
/// Tweens a 2D vector.
/// </summary>
[Serializable]
public class Vector2Tween : ValueTween<Vector2>
{
	/// <summary>
	/// Starts at zero; there is no constructor taking a starting value.
	/// </summary>
	public Vector2Tween() : base(Vector2.zero) { }

	/// <summary>
	/// Unclamped, so t beyond 0..1 overshoots the end points.
	/// </summary>
	protected override Vector2 Lerp(Vector2 from, Vector2 to, float t) { return Vector2.LerpUnclamped(from, to, t); }
	protected override Vector2 Difference(Vector2 to, Vector2 from) { return to - from; }
}
