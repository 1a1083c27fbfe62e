using System.Globalization;

namespace Utils
{
	/// <summary>
	/// Value conversion between the types that JSON and stored data give.
	/// </summary>
	public static class Convert
	{
		/// <summary>
		/// Converts value to T; null gives default(T), and a value that is already a T is returned
		/// as it is.
		/// </summary>
		public static T ChangeType<T>(object value)
		{
			if (value == null)
			{
				return default(T);
			}
			if (value is T)
			{
				return (T)value;
			}
			var type = typeof(T);
			if (type.IsEnum)
			{
				return (T)System.Enum.ToObject(type, value);
			}
			return (T)System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}
	}
}
