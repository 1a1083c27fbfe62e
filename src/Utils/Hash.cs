namespace Utils
{
	/// <summary>
	/// Combines hash codes into one.
	/// </summary>
	public static class Hash
	{
		public static int Combine(int a, int b)
		{
			unchecked
			{
				return (a * 397) ^ b;
			}
		}

		public static int Combine(int a, int b, int c)
		{
			return Combine(Combine(a, b), c);
		}
	}
}
