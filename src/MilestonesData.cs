using System;
using System.Collections.Generic;
using System.Linq;
using Libronix.Utility;

namespace Torbevex.NotesApi.Core
{
	/// <summary>
	/// Access to milestones built on a notes document to support locating highlights and note indicators quickly.
	/// </summary>
	public sealed class MilestonesData
	{
		/// <summary>
		/// Gets the count of reference milestones in the data.
		/// </summary>
		public int ReferenceMilestoneCount => m_referenceMilestones.Sum(x => x.Value.RangeObjects.Count);

		/// <summary>
		/// Gets the data types included in the data.
		/// </summary>
		public IReadOnlyList<string> ReferenceDataTypes => m_referenceMilestones.Keys.ToList();

		/// <summary>
		/// Gets the count of headword milestones in the data.
		/// </summary>
		public int HeadwordMilestoneCount => m_headwordMilestones.Sum(x => x.Value.Sum(y => y.Value.Count));

		/// <summary>
		/// Gets the languages included in the data.
		/// </summary>
		public IReadOnlyList<string> HeadwordLanguages => m_headwordMilestones.Keys.ToList();

		/// <summary>
		/// Returns the list of ranges that intersect the specified range.
		/// </summary>
		public IReadOnlyList<(int Offset, int Length)> FindReferenceBySortKey(string dataType, byte[] startSortKey, byte[] pastEndSortKey)
		{
			// An unknown data type yields an empty list rather than null or an exception, so
			// callers can always enumerate the result.
			if (!m_referenceMilestones.TryGetValue(dataType, out var evaluator))
				return Array.Empty<(int, int)>();

			var intersecting = new List<(int Offset, int Length)>();
			// The evaluator returns every milestone whose key range overlaps the query; the checks
			// below keep only inner matches and range milestones that fully cover the query.
			foreach (var (startOffset, length, milestoneStartSortKey, milestonePastEndSortKey, isRange) in evaluator.FindIntersecting((startSortKey, pastEndSortKey)))
			{
				// inner: the milestone is completely within the search range
				if (ArrayUtility.Compare(milestoneStartSortKey, startSortKey) >= 0 && ArrayUtility.Compare(milestonePastEndSortKey, pastEndSortKey) <= 0)
					intersecting.Add((startOffset, length));

				// outer: the search range is completely within the milestone (it's a range milestone)
				else if (isRange && ArrayUtility.Compare(milestoneStartSortKey, startSortKey) <= 0 && ArrayUtility.Compare(milestonePastEndSortKey, pastEndSortKey) >= 0)
					intersecting.Add((startOffset, 0));
			}

			// A milestone that only partly overlaps or touches the query is dropped.
			return intersecting;
		}

		/// <summary>
		/// Returns the list of ranges for the specified language's headword.
		/// </summary>
		public IReadOnlyList<(int Offset, int Length)> FindFoldedHeadword(string language, string foldedHeadword)
		{
			// Both the language and the folded headword must match exactly; the headword is
			// expected to be folded already by the caller.
			if (m_headwordMilestones.TryGetValue(language, out var foldedHeadwords) && foldedHeadwords.TryGetValue(foldedHeadword, out var ranges))
				return ranges;
			return Array.Empty<(int, int)>();
		}

		// key: data type, value: list of all reference milestone info
		internal MilestonesData(Dictionary<string, List<(int Offset, int Length, byte[] StartSortKey, byte[] PastEndSortKey, bool IsRange)>> referenceMilestones, Dictionary<string, Dictionary<string, List<(int Offset, int Length)>>> headwordMilestones)
		{
			// Each data type gets its own evaluator, so queries never compare sort keys across
			// data types.
			m_referenceMilestones = new Dictionary<string, RangedReferenceMilestoneIntersectionEvaluator>();
			foreach (var item in referenceMilestones)
				m_referenceMilestones.Add(item.Key, new RangedReferenceMilestoneIntersectionEvaluator(item.Value));

			// The headword dictionaries are kept as passed in, so later changes through the
			// builder would show up here.
			m_headwordMilestones = headwordMilestones;
		}

		// simple struct that compares byte arrays lexicographically
		private struct ByteArray : IComparable<ByteArray>
		{
			public ByteArray(byte[] bytes) => m_bytes = bytes;

			/// <summary>
			/// Ordering is delegated to ArrayUtility.Compare, and the evaluator uses it to order
			/// start and past-end points.
			/// </summary>
			int IComparable<ByteArray>.CompareTo(ByteArray other) => ArrayUtility.Compare(m_bytes, other.m_bytes);

			readonly byte[] m_bytes;
		}

		// evaluates a collection of ranges to find which ones intersect with a query range
		// the coordinates are 2-dimensional, {start,end} where start <= end; the comparison is lexicographical
		private sealed class RangedReferenceMilestoneIntersectionEvaluator
			: RangeIntersectionEvaluatorBase<(int Offset, int Length, byte[] StartSortKey, byte[] PastEndSortKey, bool IsRange), (byte[] StartSortKey, byte[] PastEndSortKey), ByteArray>
		{
			public RangedReferenceMilestoneIntersectionEvaluator(IEnumerable<(int, int, byte[], byte[], bool)> ranges)
			: base(ranges.ToReadOnlyCollection(), r => (r.StartSortKey, r.PastEndSortKey))
			{
			}

			/// <summary>
			/// The start key is treated as inclusive and the past-end key as exclusive, matching
			/// how the query range is passed in.
			/// </summary>
			protected override ByteArray GetStartPoint((byte[] StartSortKey, byte[] PastEndSortKey) range) => new ByteArray(range.StartSortKey);

			protected override ByteArray GetEndPoint((byte[] StartSortKey, byte[] PastEndSortKey) range) => new ByteArray(range.PastEndSortKey);
		}

		// key: data type, value: list of all reference milestones for that type
		readonly Dictionary<string, RangedReferenceMilestoneIntersectionEvaluator> m_referenceMilestones;

		// key: language, value: (key: folded headword, value: list of ranges)
		readonly Dictionary<string, Dictionary<string, List<(int Offset, int Length)>>> m_headwordMilestones;
	}
}
