using System;

/// <summary>
/// Small number helpers.
/// </summary>
public static class MathX
{
	/// <summary>
	/// Rounds to the nearest int, halves away from zero.
	/// </summary>
	public static int RoundToInt(float value)
	{
		return (int)Math.Round(value, MidpointRounding.AwayFromZero);
	}

	/// <summary>
	/// Where value lies between min and max, 0 at min and 1 at max, clamped to [0, 1].
	/// </summary>
	public static float Normalize(float min, float max, float value)
	{
		if (max == min)
		{
			return 0f;
		}
		float t = (value - min) / (max - min);
		return t < 0f ? 0f : (t > 1f ? 1f : t);
	}

	/// <summary>
	/// Rounds to the given number of significant figures: RoundToSig(1234, 2) is 1200.
	/// </summary>
	public static float RoundToSig(float value, int significantFigures)
	{
		if (value == 0f || significantFigures <= 0)
		{
			return 0f;
		}
		double scale = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(value))) + 1 - significantFigures);
		return (float)(Math.Round(value / scale, MidpointRounding.AwayFromZero) * scale);
	}

	/// <summary>
	/// Whether value is in [min, max].
	/// </summary>
	public static bool InRange(float value, float min, float max)
	{
		return value >= min && value <= max;
	}
}
