// Stand-in for the Libronix utility library (not served here): list helpers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Libronix.Utility
{
	/// <summary>
	/// List helpers.
	/// </summary>
	public static class ListUtility
	{
		/// <summary>
		/// Wraps the items in a read-only list.
		/// </summary>
		public static IReadOnlyList<T> AsReadOnly<T>(T[] items) => new ReadOnlyCollection<T>(items);

		/// <summary>
		/// Searches a list sorted by key. Returns how many items equal the key; the index is the
		/// first of them or, when none does, where the key would be inserted.
		/// </summary>
		public static int BinarySearchForKey<TItem, TKey>(IReadOnlyList<TItem> list, TKey key, Func<TItem, TKey, int> compare, out int index)
		{
			index = FindFirst(list, x => compare(x, key) >= 0);
			return FindFirst(list, x => compare(x, key) > 0) - index;
		}

		// the index of the first item for which the test holds, in a list where it holds for a suffix
		private static int FindFirst<TItem>(IReadOnlyList<TItem> list, Func<TItem, bool> test)
		{
			int low = 0;
			int high = list.Count;
			while (low < high)
			{
				int middle = low + (high - low) / 2;
				if (test(list[middle]))
					high = middle;
				else
					low = middle + 1;
			}
			return low;
		}
	}
}
