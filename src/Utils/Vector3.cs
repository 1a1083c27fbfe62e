namespace Utils
{
	/// <summary>
	/// Vector helpers.
	/// </summary>
	public static class Vector3
	{
		/// <summary>
		/// Turns from a towards b, also blending their lengths.
		/// </summary>
		public static UnityEngine.Vector3 SphericalLerp(UnityEngine.Vector3 a, UnityEngine.Vector3 b, float t)
		{
			return UnityEngine.Vector3.Slerp(a, b, t);
		}
	}
}
