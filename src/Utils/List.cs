/*
 * Builds lists from arrays, either a plain editable list or a read-only view of a copy.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Utils
{
	/// <summary>
	/// Making lists from items.
	/// </summary>
	public static class List
	{
		public static IList<T> Create<T>(params T[] items)
		{
			return new List<T>(items);
		}

		public static IList<T> CreateReadOnly<T>(T[] items)
		{
			// Copying first means later writes to the caller's array never show through the
			// read-only view.
			return new ReadOnlyCollection<T>(new List<T>(items));
		}
	}
}
