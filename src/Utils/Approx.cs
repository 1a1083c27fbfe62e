namespace Utils
{
	/// <summary>
	/// Equality within a small tolerance.
	/// </summary>
	public static class Approx
	{
		public const float kEpsilon = 1e-5f;

		public static bool Equals(UnityEngine.Vector2 a, UnityEngine.Vector2 b)
		{
			return System.Math.Abs(a.x - b.x) <= kEpsilon && System.Math.Abs(a.y - b.y) <= kEpsilon;
		}
	}
}
