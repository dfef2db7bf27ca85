/*
 * Checks that note and notebook paging keys survive a round trip through their string tokens.
 * Malformed tokens parse to null instead of throwing, and token encoding drops padding and
 * restores it on decode.
 */
using Torbevex.NotesApi.v1;
using Xunit;

namespace Torbevex.NotesApi.Core.Tests
{
	/// <summary>
	/// Paging keys and the tokens they are written in.
	/// </summary>
	public sealed class KeyTests
	{
		[Fact]
		public void NoteKeysRoundTripThroughTheirTokens()
		{
			// One key per factory; each must print the same token again after parsing.
			var keys = new[]
			{
				NoteKey.CreateForCreatedDesc("2024-01-02T03:04:05Z", 42),
				NoteKey.CreateForModifiedAsc("2024-01-02T03:04:05Z", 7),
				NoteKey.CreateForPlacement("notebook", 5, 42),
				NoteKey.CreateForReference("bible", new byte[] { 1, 2, 255 }, 3),
				NoteKey.CreateForTextRange("LLS:1", null, 4),
				NoteKey.CreateForNoteId(9),
			};
			foreach (var key in keys)
				Assert.Equal(key.ToString(), NoteKey.TryParse(key.ToString()).ToString());

			var parsed = NoteKey.TryParse(NoteKey.CreateForPlacement("notebook", 5, 42).ToString());
			Assert.Equal((NoteSort.Placement, "notebook", 5L, 42L), (parsed.Sort.Value, parsed.NotebookId, parsed.Rank.Value, parsed.NoteId.Value));
			// The literal "start" parses to the shared NoteKey.Start instance.
			Assert.Same(NoteKey.Start, NoteKey.TryParse("start"));
		}

		[Theory]
		[InlineData("!!")]
		[InlineData("CreatedDesc~2024")]
		[InlineData("Bogus~1~2")]
		[InlineData("~abc")]
		[InlineData("Reference~bible~%%~1")]
		public void BadNoteKeyTokensParseToNull(string text) =>
			Assert.Null(NoteKey.TryParse(text == "!!" ? text : NotesCoreUtility.EncodeToken(text)));

		[Fact]
		public void NotebookKeysRoundTripThroughTheirTokens()
		{
			// Titles holding ~ and ` come back unchanged, so title escaping reverses exactly.
			foreach (var title in new[] { "Plain", "a~b", "a`b", "a`=b", "x``=y~" })
				Assert.Equal(title, NotebookKey.TryParse(NotebookKey.CreateForTitle(title, 3).ToString()).Title);

			var created = NotebookKey.TryParse(NotebookKey.CreateForCreatedAsc("2024-01-02T03:04:05Z", 8).ToString());
			Assert.Equal((NotebookSort.CreatedAsc, "2024-01-02T03:04:05Z", 8L), (created.Sort.Value, created.CreatedDate, created.NotebookId.Value));
			var byId = NotebookKey.TryParse(NotebookKey.CreateForNotebookId(12).ToString());
			// A notebook-id key carries no Sort.
			Assert.Equal((null, 12L), (byId.Sort, byId.NotebookId.Value));
		}

		/// <summary>
		/// Wrong part counts, unknown sorts and an empty sort all parse to null.
		/// </summary>
		[Theory]
		[InlineData("Title~a")]
		[InlineData("Title~a~x")]
		[InlineData("Unknown~a~1")]
		[InlineData("~1~2")]
		public void BadNotebookKeyTokensParseToNull(string text) =>
			Assert.Null(NotebookKey.TryParse(NotesCoreUtility.EncodeToken(text)));

		[Fact]
		public void TokensDropAndRestoreTheirPadding()
		{
			Assert.Equal("YWI", NotesCoreUtility.EncodeToken("ab"));
			Assert.Equal("ab", NotesCoreUtility.TryDecodeToken("YWI"));
			Assert.Equal("abcd", NotesCoreUtility.TryDecodeToken(NotesCoreUtility.EncodeToken("abcd")));
			// Null encodes to null, while the empty token decodes to the empty string.
			Assert.Null(NotesCoreUtility.EncodeToken(null));
			Assert.Equal("", NotesCoreUtility.TryDecodeToken(""));
			// Malformed tokens decode to null rather than throwing.
			Assert.Null(NotesCoreUtility.TryDecodeToken("YWJjZ"));
			Assert.Null(NotesCoreUtility.TryDecodeToken("a b"));
		}
	}
}
