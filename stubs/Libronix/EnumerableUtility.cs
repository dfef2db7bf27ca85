// Stand-in for the Libronix utility library (not served here): sequence helpers.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Libronix.Utility
{
	/// <summary>
	/// Sequence helpers.
	/// </summary>
	public static class EnumerableUtility
	{
		/// <summary>
		/// The sequence, or an empty one for null.
		/// </summary>
		public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> source) => source ?? Enumerable.Empty<T>();

		/// <summary>
		/// True if the sequence is null or has no items.
		/// </summary>
		public static bool IsNullOrEmpty<T>(this IEnumerable<T> source) => source is null || !source.Any();

		/// <summary>
		/// Copies the sequence into a read-only list.
		/// </summary>
		public static ReadOnlyCollection<T> ToReadOnlyCollection<T>(this IEnumerable<T> source) => source.ToList().AsReadOnly();

		/// <summary>
		/// Copies the sequence into a set.
		/// </summary>
		public static HashSet<T> ToSet<T>(this IEnumerable<T> source) => new HashSet<T>(source);

		/// <summary>
		/// The items that are not null.
		/// </summary>
		public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> source)
			where T : class => source.Where(x => x is not null);

		/// <summary>
		/// Splits the sequence into batches of the specified size; the last may be smaller.
		/// </summary>
		public static IEnumerable<IReadOnlyList<T>> EnumerateBatches<T>(this IEnumerable<T> source, int batchSize) => source.Chunk(batchSize);
	}
}
