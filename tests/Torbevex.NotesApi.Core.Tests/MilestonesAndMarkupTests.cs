/*
 * Builds milestone data and checks how the reference and headword lookups answer queries. It then
 * generates markup for notes grouped by a key and checks that merging and clipping give the same
 * result with or without a degree of parallelism.
 */
using System.Linq;
using System.Threading;
using Xunit;

namespace Torbevex.NotesApi.Core.Tests
{
	/// <summary>
	/// Milestone lookups (through the range intersection evaluator) and notes markup.
	/// </summary>
	public sealed class MilestonesAndMarkupTests
	{
		[Fact]
		public void ReferencesBySortKeyKeepInnerMilestonesAndCoveringRanges()
		{
			var builder = new MilestonesDataBuilder();
			builder.AddReference(0, 10, "bible", new byte[] { 1 }, new byte[] { 2 }, false);
			builder.AddReference(10, 10, "bible", new byte[] { 2 }, new byte[] { 3 }, false);
			builder.AddReference(20, 10, "bible", new byte[] { 3 }, new byte[] { 4 }, false);
			builder.AddReference(30, 10, "bible", new byte[] { 3, 5 }, new byte[] { 5 }, false);
			builder.AddReference(40, 50, "bible", new byte[] { 1 }, new byte[] { 6 }, true);
			builder.AddReference(90, 5, "book", new byte[] { 1 }, new byte[] { 9 }, false);
			var milestones = builder.Build();

			// For the query [2] to [4], references lying wholly inside are kept. (0,10), which
			// ends at [2], and (30,10), which ends at [5], are left out. The flagged [1] to [6]
			// range covers the query and comes back as (40,0).
			Assert.Equal(new[] { (10, 10), (20, 10), (40, 0) }, milestones.FindReferenceBySortKey("bible", new byte[] { 2 }, new byte[] { 4 }).OrderBy(x => x));
			// [3] sorts before [3,5], so (20,10) falls outside this query. The flagged [1] to [6]
			// range no longer covers it, since [6] is below [7].
			Assert.Equal(new[] { (30, 10) }, milestones.FindReferenceBySortKey("bible", new byte[] { 3, 5 }, new byte[] { 7 }));
			Assert.Equal(new[] { (0, 10), (10, 10), (20, 10), (30, 10), (40, 50) }, milestones.FindReferenceBySortKey("bible", new byte[] { 1 }, new byte[] { 6 }).OrderBy(x => x));
			Assert.Empty(milestones.FindReferenceBySortKey("person", new byte[] { 1 }, new byte[] { 9 }));
			// The counts include the book reference, which makes two data types.
			Assert.Equal((6, 2), (milestones.ReferenceMilestoneCount, milestones.ReferenceDataTypes.Count));
		}

		[Fact]
		public void HeadwordsAreFoundByLanguageAndFoldedText()
		{
			var builder = new MilestonesDataBuilder();
			builder.AddHeadword(5, 4, "en", "love");
			builder.AddHeadword(50, 4, "en", "love");
			builder.AddHeadword(9, 4, "grc", "love");
			var milestones = builder.Build();

			Assert.Equal(new[] { (5, 4), (50, 4) }, milestones.FindFoldedHeadword("en", "love"));
			// The lookup compares text as given, so "Love" finds nothing.
			Assert.Empty(milestones.FindFoldedHeadword("en", "Love"));
			Assert.Empty(milestones.FindFoldedHeadword("de", "love"));
			Assert.Equal(3, milestones.HeadwordMilestoneCount);
		}

		[Fact]
		public void MarkupMergesAndClipsAlikeOnOneThreadOrMany()
		{
			var anchors = new[] { ("a", (5, 10)), ("a", (12, 5)), ("b", (20, 3)), ("c", (9, 2)), ("d", (0, 2)), ("e", (0, 2)), ("e", (4, 2)), ("f", (13, 2)), ("f", (16, 2)) };
			var groups = anchors.GroupBy(x => (long) x.Item1[0], x => (Note: x.Item1, Anchor: x.Item2)).ToList();

			foreach (var degrees in new int?[] { null, 3 })
			{
				var markup = groups.GenerateMarkup((8, 5), x => new[] { x }, CancellationToken.None, degrees);
				// The a anchors at 5+10 and 12+5 become one run clipped to 8+5, with both flags
				// set because it crosses both ends of the range. c lies inside with both flags
				// unset, and f starts at 13, the end of the range, so it is left out.
				Assert.Equal(new[] { (8, 5, "a", true, true), (9, 2, "c", false, false) }, markup);
			}

			// two degrees give batches of three groups, each of which has markup in the range
			var wholeRange = groups.GenerateMarkup((0, 25), x => new[] { x }, CancellationToken.None);
			Assert.Equal("abcdef", string.Concat(wholeRange.Select(x => x.note).Distinct()));
			Assert.Equal(wholeRange, groups.GenerateMarkup((0, 25), x => new[] { x }, CancellationToken.None, 2));
			Assert.Empty(groups.Take(0).ToList().GenerateMarkup((0, 25), x => new[] { x }, CancellationToken.None, 2));
		}
	}
}
