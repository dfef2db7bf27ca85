// Stand-in for the Libronix utility library (not served here): dictionary helpers.
using System;
using System.Collections.Generic;

namespace Libronix.Utility
{
	/// <summary>
	/// Dictionary helpers.
	/// </summary>
	public static class DictionaryUtility
	{
		/// <summary>
		/// Gets the value of the key, first adding a created one if the key is missing.
		/// </summary>
		public static TValue GetOrAddValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> createValue)
		{
			if (!dictionary.TryGetValue(key, out var value))
			{
				value = createValue();
				dictionary.Add(key, value);
			}
			return value;
		}
	}
}
