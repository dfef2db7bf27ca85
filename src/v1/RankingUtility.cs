using System;
using System.Collections.Generic;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// Ranks the items of an ordered list.
	/// </summary>
	public static class RankingUtility
	{
		/// <summary>
		/// Returns strictly increasing ranks for the items in order. Each rank that is above the
		/// previous one is kept; a placeholder 0 or a rank out of order gets one between its
		/// neighbours, or the gap past the previous rank where there is no room.
		/// </summary>
		public static IReadOnlyList<long> FixRanks<T>(IReadOnlyList<T> items, Func<T, long> getRank, long rankGap)
		{
			var ranks = new long[items.Count];
			long previousRank = 0;
			for (var index = 0; index < items.Count; index++)
			{
				var rank = getRank(items[index]);
				if (rank <= previousRank)
				{
					// the next rank that will be kept bounds this one from above
					long? nextRank = null;
					for (var nextIndex = index + 1; nextIndex < items.Count && nextRank is null; nextIndex++)
					{
						var candidate = getRank(items[nextIndex]);
						if (candidate > previousRank)
							nextRank = candidate;
					}

					rank = nextRank - previousRank >= 2 ? previousRank + (nextRank.Value - previousRank) / 2 : previousRank + rankGap;
				}

				ranks[index] = rank;
				previousRank = rank;
			}
			return ranks;
		}
	}
}
