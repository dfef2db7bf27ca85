using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Libronix.Utility;

namespace Torbevex.NotesApi.Core
{
	/// <summary>
	/// NotesMarkupUtility contains data and algorithms for calculating the markup for notes.
	/// </summary>
	public static class NotesMarkupUtility
	{
		/// <summary>
		/// Generate markup for a collection of notes
		/// </summary>
		/// <param name="recordGroups">The notes to generate markup for (grouped by note id)</param>
		/// <param name="range">The range you're requesting markup for</param>
		/// <param name="getMatchingMilestones">Function to get matching milestones for a note</param>
		/// <param name="cancellationToken">The cancellation token</param>
		/// <param name="maxDegreesOfParallelism">The maximum number of degrees of parallelism for the operation (default = null)</param>
		public static IReadOnlyList<(int offset, int length, TNote note, bool isInMiddle, bool isTopChild)> GenerateMarkup<TAnchor, TNote>(
			this IReadOnlyList<IGrouping<long, (TNote, TAnchor)>> recordGroups,
			(int offset, int length) range,
			Func<TAnchor, IReadOnlyList<(int offset, int length)>> getMatchingMilestones,
			CancellationToken cancellationToken,
			int? maxDegreesOfParallelism = null)
		{
			// A null or 1 value fails this test, so only two or more degrees take the parallel
			// path.
			if (maxDegreesOfParallelism > 1)
			{
				return recordGroups.GenerateMarkupInParallel(range, getMatchingMilestones, maxDegreesOfParallelism.Value, cancellationToken);
			}

			return recordGroups.GenerateMarkupSingleThreaded(range, getMatchingMilestones, cancellationToken);
		}

		static IReadOnlyList<(int offset, int length, TNote note, bool isInMiddle, bool isTopChild)> GenerateMarkupInParallel<TAnchor, TNote>(
			this IReadOnlyList<IGrouping<long, (TNote, TAnchor)>> recordGroups,
			(int offset, int length) range,
			Func<TAnchor, IReadOnlyList<(int offset, int length)>> getMatchingMilestones,
			int maxDegreesOfParallelism,
			CancellationToken cancellationToken)
		{
			var resolvedRecords = new ConcurrentBag<(long recordIndex, List<(int offset, int past, bool isInMiddle, bool isTopChild)>, IGrouping<long, (TNote, TAnchor)>)>();
			// One batch per degree of parallelism, rounded up: 10 groups over 4 degrees gives
			// batches of 3, so 4 batches of 3, 3, 3 and 1. No groups still gives a batch size of 1.
			int batchSize = Math.Max(1, (int)Math.Ceiling((double)recordGroups.Count / maxDegreesOfParallelism));
			var parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = maxDegreesOfParallelism, CancellationToken = cancellationToken };
			// The index is the batch's position in the sequence; with the group's position in its
			// batch it gives the group's position in recordGroups, so sorting on it later restores
			// the input order, which the bag alone does not keep.
			Parallel.ForEach(recordGroups.EnumerateBatches(batchSize), parallelOptions, (recordGroupBatch, state, index) =>
			{
				foreach (var (record, position) in recordGroupBatch.Select((x, i) => (x, i)))
				{
					// Checked per group as well as by ParallelOptions, so a long batch stops
					// partway through.
					cancellationToken.ThrowIfCancellationRequested();

					var overlapList = GetNoteMarkups(range, record.Select(x => x.Item2), getMatchingMilestones);

					if (overlapList.Count == 0)
						continue;

					// Groups with no span inside the range are skipped so they add nothing to the
					// result.
					resolvedRecords.Add((index * batchSize + position, overlapList, record));
				}
			});

			// Parallel.ForEach may finish without observing a late cancellation; this makes the
			// result consistent with the token.
			cancellationToken.ThrowIfCancellationRequested();

			// Spans are converted from offset/past to offset/length here, and each takes the note
			// from its group's first pair.
			return resolvedRecords.OrderBy(x => x.recordIndex)
				.SelectMany(x => x.Item2.Select(y => (y.offset, y.past - y.offset, x.Item3.First().Item1, y.isInMiddle, y.isTopChild))).ToReadOnlyCollection();
		}

		static IReadOnlyList<(int offset, int length, TNote note, bool isInMiddle, bool isTopChild)> GenerateMarkupSingleThreaded<TAnchor, TNote>(
			this IReadOnlyList<IGrouping<long, (TNote, TAnchor)>> recordGroups,
			(int offset, int length) range,
			Func<TAnchor, IReadOnlyList<(int offset, int length)>> getMatchingMilestones,
			CancellationToken cancellationToken)
		{
			var overlapList = new List<(int offset, int length, TNote note, bool isInMiddle, bool isTopChild)>();

			foreach (var record in recordGroups)
			{
				cancellationToken.ThrowIfCancellationRequested();

				// Every pair in a group is taken to carry the same note, so the first one stands
				// for the group.
				var note = record.First().Item1;

				var noteOverlapList = GetNoteMarkups(range, record.Select(x => x.Item2), getMatchingMilestones);

				overlapList.AddRange(noteOverlapList.Select(x => (x.offset, x.past - x.offset, note, x.isInMiddle, x.isTopChild)));
			}

			return overlapList;
		}

		static List<(int offset, int past, bool isInMiddle, bool isTopChild)> GetNoteMarkups<TAnchor>(
			(int offset, int length) range,
			IEnumerable<TAnchor> anchors,
			Func<TAnchor, IReadOnlyList<(int offset, int length)>> getMatchingMilestones)
		{
			var matchedRanges = new List<(int offset, int length)>();

			foreach (var anchor in anchors)
			{
				matchedRanges.AddRange(getMatchingMilestones(anchor));
			}

			// Sorting by offset, then length, lets one pass merge all overlaps by comparing only
			// with the last merged span.
			matchedRanges.Sort();

			var overlapList = new List<(int offset, int past, bool isInMiddle, bool isTopChild)>();

			foreach (var matchedRange in matchedRanges)
			{
				// A range starting exactly at the previous past is merged, so touching ranges
				// become one span.
				if (overlapList.Count == 0 || (overlapList[overlapList.Count - 1].past < matchedRange.offset))
				{
					// doesn't overlap
					overlapList.Add((matchedRange.offset, matchedRange.offset + matchedRange.length, false, false));
				}
				else
				{
					// overlaps the previous range
					if (overlapList[overlapList.Count - 1].past < (matchedRange.offset + matchedRange.length))
					{
						// extends past the previous range
						overlapList[overlapList.Count - 1] = (overlapList[overlapList.Count - 1].offset, matchedRange.offset + matchedRange.length, false, false);
					}
				}
			}

			// remove the first ranges while they're completely out of the selected range
			while ((overlapList.Count > 0) && (overlapList[0].offset < range.offset) && (overlapList[0].past <= range.offset))
			{
				// Every span wholly before the requested range is removed, so none is left to be
				// clipped to a negative length below.
				overlapList.RemoveAt(0);
			}

			// remove the last ranges while they're completely out of the selected range
			while ((overlapList.Count > 0) && (overlapList[overlapList.Count - 1].offset >= range.offset + range.length))
			{
				// Every span wholly after the requested range's end (offset + length) is removed.
				overlapList.RemoveAt(overlapList.Count - 1);
			}

			// adjust the first range if it's partially out of the selected range
			if (overlapList.Count > 0)
			{
				var firstAnchor = overlapList[0];
				// A span clipped at the start gets isInMiddle set, so the caller knows the note
				// began before the passage.
				if (firstAnchor.offset < range.offset)
				{
					// pull the first range's offset up and mark it as in middle
					overlapList[0] = (range.offset, firstAnchor.past, true, firstAnchor.isTopChild);
				}
			}

			// adjust the last range if it's partially out of the selected range
			if (overlapList.Count > 0)
			{
				var lastAnchor = overlapList[overlapList.Count - 1];
				// A span clipped at the end gets isTopChild set, with the same end of offset +
				// length. When only one span is left, both flags can be set on it.
				if (lastAnchor.past > range.offset + range.length)
				{
					// drop the last range's past to the end of the selected range
					overlapList[overlapList.Count - 1] = (lastAnchor.offset, range.offset + range.length, lastAnchor.isInMiddle, true);
				}
			}

			return overlapList;
		}
	}
}
