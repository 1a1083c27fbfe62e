// Stand-in for Unity's Random: a seeded pseudo-random generator (main thread, as Unity's).
using System;

namespace UnityEngine
{
	public static class Random
	{
		static System.Random s_Random = new System.Random();

		/// <summary>Starts the sequence anew from a seed.</summary>
		public static void InitState(int seed) { s_Random = new System.Random(seed); }

		/// <summary>A float in [0, 1], both ends included.</summary>
		public static float value => (float)(s_Random.Next(0, 16777217) / 16777216.0);

		/// <summary>Int range with max excluded (min is returned when max &lt;= min).</summary>
		public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : s_Random.Next(minInclusive, maxExclusive);

	}
}
