using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>
/// Helpers for collections that aren't lists (a set, a dictionary's keys); ListExtensions has
/// the list versions, which win for lists.
/// </summary>
public static class ICollectionExtensions
{
	/// <summary>
	/// A read-only copy.
	/// </summary>
	public static ICollection<T> AsReadOnly<T>(this ICollection<T> self)
	{
		return new ReadOnlyCollection<T>(new List<T>(self));
	}

	public static List<T> CopyShallow<T>(this ICollection<T> self)
	{
		return new List<T>(self);
	}

	/// <summary>
	/// The items of this collection, then those of the other, as a new collection.
	/// </summary>
	public static ICollection<T> Concat<T>(this ICollection<T> self, ICollection<T> other)
	{
		var result = new List<T>(self);
		result.AddRange(other);
		return result;
	}

	public static T First<T>(this ICollection<T> self)
	{
		using (var enumerator = self.GetEnumerator())
		{
			if (!enumerator.MoveNext())
			{
				throw new InvalidOperationException("The collection is empty");
			}
			return enumerator.Current;
		}
	}

	public static T FirstOrDefault<T>(this ICollection<T> self)
	{
		foreach (var item in self)
		{
			return item;
		}
		return default(T);
	}

	public static T GetRandomItem<T>(this ICollection<T> self)
	{
		int index = Utils.Random.RandomInt(0, self.Count);
		foreach (var item in self)
		{
			if (index-- == 0)
			{
				return item;
			}
		}
		throw new InvalidOperationException("The collection is empty");
	}

	/// <summary>
	/// The index of the first item for which the test holds, in a list ordered so that the test
	/// fails for a first part and holds for the rest; Count when it holds for none.
	/// </summary>
	public static int BinaryFindFirst<T>(this IList<T> self, Func<T, bool> test)
	{
		int low = 0;
		int high = self.Count;
		while (low < high)
		{
			int middle = low + (high - low) / 2;
			if (test(self[middle]))
			{
				high = middle;
			}
			else
			{
				low = middle + 1;
			}
		}
		return low;
	}
}
