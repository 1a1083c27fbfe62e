namespace Utils
{
	/// <summary>
	/// Helpers for plain objects.
	/// </summary>
	public static class Object
	{
		/// <summary>
		/// The value as a T, or default(T) when it is null or of another type.
		/// </summary>
		public static T AsOrDefault<T>(object value)
		{
			return value is T ? (T)value : default(T);
		}
	}
}
