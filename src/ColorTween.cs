/*
 * Colour tween whose Lerp is unclamped, so a t outside 0 to 1 extrapolates past the end colours.
 */
using System;
using UnityEngine;

/// <summary>
/// Tweens a colour.
/// </summary>
[Serializable]
public class ColorTween : ValueTween<Color>
{
	public ColorTween(Color value) : base(value) { }

	protected override Color Lerp(Color from, Color to, float t) { return Color.LerpUnclamped(from, to, t); }
	protected override Color Difference(Color to, Color from) { return to - from; }
}
