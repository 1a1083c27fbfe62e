using System.Collections.Generic;

/// <summary>
/// Dictionary helpers.
/// </summary>
public static class DictionaryExtensions
{
	/// <summary>
	/// The value for the key, or default(V) when the key is missing or null.
	/// </summary>
	public static V GetOrDefault<K, V>(this IDictionary<K, V> self, K key)
	{
		return GetOrDefault(self, key, default(V));
	}

	public static V GetOrDefault<K, V>(this IDictionary<K, V> self, K key, V defaultValue)
	{
		V value;
		if (key != null && self.TryGetValue(key, out value))
		{
			return value;
		}
		return defaultValue;
	}

	/// <summary>
	/// A read-only view; later changes to the dictionary show through it.
	/// </summary>
	public static Utils.ReadOnlyDictionary<K, V> AsReadOnly<K, V>(this Dictionary<K, V> self)
	{
		return new Utils.ReadOnlyDictionary<K, V>(self);
	}

	public static Utils.ReadOnlyDictionary<K, V> AsReadOnly<K, V>(this IDictionary<K, V> self)
	{
		return self as Utils.ReadOnlyDictionary<K, V> ?? new Utils.ReadOnlyDictionary<K, V>(self);
	}

	/// <summary>
	/// Sets every entry of other in this dictionary, replacing values for keys already there.
	/// </summary>
	public static void AddEntriesFromDictionary<K, V>(this IDictionary<K, V> self, IDictionary<K, V> other)
	{
		if (other == null)
		{
			return;
		}
		foreach (var entry in other)
		{
			self[entry.Key] = entry.Value;
		}
	}

	/// <summary>
	/// The entries of this dictionary that the base lacks or holds with another value.
	/// </summary>
	public static IDictionary<K, V> DictionaryOfAdditionsFromBase<K, V>(this IDictionary<K, V> self, IDictionary<K, V> baseDictionary)
	{
		var additions = new Dictionary<K, V>();
		var comparer = EqualityComparer<V>.Default;
		foreach (var entry in self)
		{
			V baseValue;
			if (!baseDictionary.TryGetValue(entry.Key, out baseValue) || !comparer.Equals(baseValue, entry.Value))
			{
				additions[entry.Key] = entry.Value;
			}
		}
		return additions;
	}
}
