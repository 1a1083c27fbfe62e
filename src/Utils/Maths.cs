using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Utils
{
	/// <summary>
	/// Number helpers: ranges, wrapping, easing, rounding and a little combinatorics.
	/// </summary>
	public static class Maths
	{
		public static float Square(float value)
		{
			return value * value;
		}

		public static float Lerp(float from, float to, float t)
		{
			return from + (to - from) * t;
		}

		public static float Clamp(float value, float min, float max)
		{
			return value < min ? min : (value > max ? max : value);
		}

		public static float Clamp01(float value)
		{
			return Clamp(value, 0f, 1f);
		}

		public static double Clamp01(double value)
		{
			return value < 0.0 ? 0.0 : (value > 1.0 ? 1.0 : value);
		}

		/// <summary>
		/// Where value lies between min and max, 0 at min and 1 at max; not clamped.
		/// </summary>
		public static float Norm(float value, float min, float max)
		{
			return (value - min) / (max - min);
		}

		public static float NormClamp(float value, float min, float max)
		{
			return Clamp01(Norm(value, min, max));
		}

		/// <summary>
		/// Maps value linearly from one range onto the other, unclamped; either range may run
		/// downwards.
		/// </summary>
		public static float ConvertBetweenRanges(float value, float fromMin, float fromMax, float toMin, float toMax)
		{
			return toMin + (value - fromMin) / (fromMax - fromMin) * (toMax - toMin);
		}

		public static double ConvertBetweenRanges(double value, double fromMin, double fromMax, double toMin, double toMax)
		{
			return toMin + (value - fromMin) / (fromMax - fromMin) * (toMax - toMin);
		}

		public static float MoveTowards(float current, float target, float maxDelta)
		{
			if (Math.Abs(target - current) <= maxDelta)
			{
				return target;
			}
			return current + Math.Sign(target - current) * maxDelta;
		}

		public static UnityEngine.Vector2 MoveTowards(UnityEngine.Vector2 current, UnityEngine.Vector2 target, float maxDistanceDelta)
		{
			UnityEngine.Vector2 toTarget = target - current;
			float distance = toTarget.magnitude;
			if (distance <= maxDistanceDelta || distance == 0f)
			{
				return target;
			}
			return current + toTarget / distance * maxDistanceDelta;
		}

		/// <summary>
		/// Wraps value into [min, max): Wrap(1.25, 0, 1) is 0.25 and Wrap(-0.25, 0, 1) is 0.75.
		/// </summary>
		public static float Wrap(float value, float min, float max)
		{
			return min + Mod(value - min, max - min);
		}

		public static int Wrap(int value, int min, int max)
		{
			int range = max - min;
			int offset = (value - min) % range;
			return min + (offset < 0 ? offset + range : offset);
		}

		/// <summary>
		/// The remainder with the sign of the divisor: Mod(-0.25, 1) is 0.75.
		/// </summary>
		public static float Mod(float value, float divisor)
		{
			float result = value % divisor;
			if (result != 0f && (result < 0f) != (divisor < 0f))
			{
				result += divisor;
			}
			// A tiny negative value can round up to the divisor itself.
			return result == divisor ? 0f : result;
		}

		/// <summary>
		/// Smooth start and end over [0, 1].
		/// </summary>
		public static float Ease(float t)
		{
			t = Clamp01(t);
			return t * t * (3f - 2f * t);
		}

		/// <summary>
		/// Fast start, smooth end over [0, 1].
		/// </summary>
		public static float EaseOut(float t)
		{
			t = Clamp01(t);
			return 1f - (1f - t) * (1f - t);
		}

		/// <summary>
		/// RoundToSignificantFigures(1234, 2) is 1200; zero stays zero.
		/// </summary>
		public static long RoundToSignificantFigures(long value, int significantFigures)
		{
			if (value == 0 || significantFigures <= 0)
			{
				return 0;
			}
			int digits = (int)Math.Floor(Math.Log10(Math.Abs((double)value))) + 1;
			if (digits <= significantFigures)
			{
				return value;
			}
			double scale = Math.Pow(10, digits - significantFigures);
			return (long)(Math.Round(value / scale, MidpointRounding.AwayFromZero) * scale);
		}

		public static int RoundToSignificantFigures(int value, int significantFigures)
		{
			return (int)RoundToSignificantFigures((long)value, significantFigures);
		}

		public static short RoundToSignificantFigures(short value, int significantFigures)
		{
			return (short)RoundToSignificantFigures((long)value, significantFigures);
		}

		/// <summary>
		/// The number of ways to choose k of n elements; 0 when k is out of [0, n].
		/// </summary>
		public static int Combinations(int n, int k)
		{
			if (k < 0 || k > n)
			{
				return 0;
			}
			k = Math.Min(k, n - k);
			long result = 1;
			for (int i = 1; i <= k; i++)
			{
				result = result * (n - k + i) / i;
			}
			return (int)result;
		}

		/// <summary>
		/// The Poisson probability of exactly k events when lambda are expected.
		/// </summary>
		public static float PoissonProbabilityForOutcome(int k, float lambda)
		{
			double logProbability = k * Math.Log(lambda) - lambda;
			for (int i = 2; i <= k; i++)
			{
				logProbability -= Math.Log(i);
			}
			return (float)Math.Exp(logProbability);
		}

		static readonly Regex kiOSPointRegex = new Regex(@"^\s*\{\s*([-+0-9.eE]+)\s*,\s*([-+0-9.eE]+)\s*\}\s*$");

		/// <summary>
		/// Reads a point written as "{x, y}".
		/// </summary>
		public static UnityEngine.Vector2 Vector2FromiOSString(string pointString)
		{
			var match = kiOSPointRegex.Match(pointString);
			if (!match.Success)
			{
				throw new FormatException("Not a point of the form {x, y}: " + pointString);
			}
			return new UnityEngine.Vector2(
				float.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture),
				float.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture));
		}
	}
}
