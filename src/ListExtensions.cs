using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Utils;

// This extension of List extends our toolbox a little by doing things like shuffling, and removing items by specific conditions
public static class ListExtensions
{
    // Contains checks if the item is found within the list
    public static bool Contains<T>(this IList<T> list, T item)
    {
        // A null or empty list counts as not containing anything, so no exception is thrown here.
        if (list.IsNullOrEmpty())
        {
            return false;
        }

        // The scan runs from the end, but the result does not depend on scan order.
        for (var i = list.Count - 1; i >= 0; i--)
        {
            if (list[i].Equals(item))
            {
                return true;
            }
        }

        return false;
    }

    // Contains checks if the item is found within the list that inherits from the specified type
    public static bool Contains<T>(this IList<T> list, Type type)
    {
        // Only the exact runtime type matches. Subclasses of type do not count, despite the
        // comment above.
        for (var i = list.Count - 1; i >= 0; i--)
        {
            if (list[i].GetType() == type)
            {
                return true;
            }
        }
        return false;
    }

    // Gets a random element from the wrapped list
    public static T GetRandomItem<T>(this IList<T> self)
    {
        var count = self.Count;
        // The upper bound is passed as Count, so any bounds rule for an empty list comes from
        // Utils.Random.RandomInt.
        int randomIndex = Utils.Random.RandomInt(0, count);
        return self[randomIndex];
    }

    // Swap two items based on their index
    public static void Swap<T>(this IList<T> self, int index1, int index2)
    {
        var item = self[index1];
        self[index1] = self[index2];
        self[index2] = item;
    }

    // First item in the list
    public static T First<T>(this IList<T> self)
    {
        return self[0];
    }

    // FirstOrDefault returns null if the list is empty
    // The alternative behaviour is using First(), which throws an exception
    public static T FirstOrDefault<T>(this IList<T> self)
    {
        // For value types this returns default(T), such as 0 or false, rather than null.
        if (self.Count > 0)
        {
            return self.First();
        }

        return default(T);
    }

    // Last item in the list
    public static T Last<T>(this IList<T> self)
    {
        return self[self.Count - 1];
    }

    // LastOrDefault returns null if the list is empty
    // The alternative behaviour is using Last(), which throws an exception
    public static T LastOrDefault<T>(this IList<T> self)
    {
        // For value types this returns default(T) rather than null.
        if (self.Count > 0)
        {
            return self.Last();
        }

        return default(T);
    }

    // Wraps the List<T> with a ready only wrapper
    public static IList<T> AsReadOnly<T>(this IList<T> self)
    {
        // An existing wrapper is returned as-is so wrappers don't nest. The new wrapper is a view,
        // so later changes to self show through it.
        if (self is ReadOnlyCollection<T>)
        {
            return self;
        }
        return new ReadOnlyCollection<T>(self);
    }

    public static T[] ToArray<T>(this IList<T> self)
    {
        T[] result = new T[self.Count];
        self.CopyTo(result, 0);
        return result;
    }

    public static void AddRange<T>(this IList<T> self, IList<T> other)
    {
        foreach (var item in other)
        {
            self.Add(item);
        }
    }

    public static void Resize<T>(this IList<T> self, int newSize)
    {
        // Growth pads with default(T), and shrinking drops items from the end. A newSize of zero
        // or below empties the list.
        while (self.Count < newSize)
            self.Add(default(T));

        while (self.Count > newSize)
            self.RemoveAt(self.Count - 1);
    }

    /// <summary>
    /// The new list shares its elements with the source. Use Clone for per-element copies.
    /// </summary>
    public static List<T> CopyShallow<T>(this IList<T> listToCopy)
    {
        return new List<T>(listToCopy);
    }

    public static IList<T> Clone<T>(this IList<T> listToClone) where T : ICloneable
    {
        // Each element is copied through its own ICloneable.Clone, so copy depth depends on T.
        return listToClone.Select(item => (T)item.Clone()).ToList();
    }

    //////////////////////////////////////////////////////////////////////////

    // Fisher Yates list randomization.
    // Excellent explanation on Wikipedia: https://en.wikipedia.org/wiki/Fisher%E2%80%93Yates_shuffle
    public static void Shuffle<T>(this IList<T> list)
    {
        int n = list.Count;
        while (n > 1)
        {
            n--;
            // The int Range excludes its max, so k falls in [0, n]. Letting k equal n allows an
            // item to stay in place, which each permutation needs to be equally likely.
            int k = UnityEngine.Random.Range(0, n + 1);
            list.Swap(k, n);
        }
    }

    // Remove elements from list that pass a delegate test
    public static void RemoveIf<T>(this IList<T> self, Func<T, bool> removeCondition)
    {
        // Matches are collected first because removing from self while enumerating it would
        // invalidate the enumerator. Remove drops the first equal item, and every matching copy is
        // buffered, so all duplicates go.
        IList<T> buffer = new List<T>();
        foreach (var element in self)
        {
            if (removeCondition(element))
            {
                buffer.Add(element);
            }
        }
        foreach (var element in buffer)
        {
            self.Remove(element);
        }
    }

    //////////////////////////////////////////////////////////////////////////

    public static bool IsEmpty<T>(this ICollection<T> list)
    {
        return list.Count == 0;
    }

    public static bool IsNullOrEmpty<T>(this IList<T> list)
    {
        return (list == null) || list.IsEmpty();
    }

    // Returns index of item, or -1 if item not found
    public static int FindIndex<T>(this IList<T> list, T item)
    {
        // The search runs backwards, so with duplicates this returns the index of the last
        // occurrence.
        for (var i = list.Count - 1; i >= 0; i--)
        {
            if (list[i].Equals(item))
            {
                return i;
            }
        }

        return -1;
    }

    public static T GetRepeating<T>(this IList<T> list, int index)
    {
        return list[list.GetLoopingIndex(index)];
    }
    
    public static T GetClamped<T>(this IList<T> list, int index)
    {
        return list[list.GetClampedIndex(index)];
    }

    public static int GetLoopingIndex<T>(this IList<T> list, int index)
    {
        // Wraps in both directions. With Count 5, index 7 gives 2 and index -1 gives 4.
        return MathX.RoundToInt(UnityEngine.Mathf.Repeat((float)index, (float)list.Count));
    }

    public static int GetClampedIndex<T>(this IList<T> list, int index)
    {
        // With Count 5, index 9 gives 4 and index -3 gives 0. On an empty list the upper bound is
        // -1, so the list must hold at least one item.
        return UnityEngine.Mathf.Clamp(index, 0, list.Count - 1);
    }

    public static bool IsIndexValid<T>(this IList<T> list, int index)
    {
        if (list.IsNullOrEmpty())
        {
            return false;
        }

        return MathX.InRange(index, 0f, list.Count - 1);
    }

    // Sorts the list based on a comparison
    public static IOrderedEnumerable<T> OrderBy<T>(this IList<T> self, Comparison<T> comparison)
    {
        // The element is its own key, so the comparison is applied to elements directly.
        return self.OrderBy((element) => element, comparison);
    }

    // Sorts the list (with conversion to TKey) based on a comparison
    public static IOrderedEnumerable<T> OrderBy<T, TKey>(this IList<T> self, Func<T, TKey> keySelector, Comparison<TKey> comparison)
    {
        return self.OrderBy(keySelector, new ComparisonComparer<TKey>(comparison));
    }
}
