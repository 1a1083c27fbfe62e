namespace Utils
{
	/// <summary>
	/// Random numbers from one shared generator.
	/// </summary>
	public static class Random
	{
		static readonly System.Random _random = new System.Random();

		/// <summary>
		/// In [0, 1).
		/// </summary>
		public static float RandomFloat()
		{
			lock (_random)
			{
				return (float)_random.NextDouble();
			}
		}

		/// <summary>
		/// In [min, max).
		/// </summary>
		public static float RandomFloat(float min, float max)
		{
			return min + (max - min) * RandomFloat();
		}

		/// <summary>
		/// In [min, max), as Unity's Random.Range for ints; min when the range is empty.
		/// </summary>
		public static int RandomInt(int min, int max)
		{
			if (max <= min)
			{
				return min;
			}
			lock (_random)
			{
				return _random.Next(min, max);
			}
		}

		/// <summary>
		/// In [0, max).
		/// </summary>
		public static int RandomInt(int max)
		{
			return RandomInt(0, max);
		}
	}
}
