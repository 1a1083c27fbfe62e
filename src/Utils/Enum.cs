namespace Utils
{
	/// <summary>
	/// Enum parsing.
	/// </summary>
	public static class Enum
	{
		/// <summary>
		/// False for null or a name that isn't one of T's.
		/// </summary>
		public static bool TryParseEnum<T>(string name, out T value) where T : struct
		{
			value = default(T);
			return name != null && System.Enum.IsDefined(typeof(T), name) && System.Enum.TryParse<T>(name, out value);
		}
	}
}
