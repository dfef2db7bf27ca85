/*
 * Checks static helpers with literal inputs against the exact outputs expected. The helpers cover
 * folding of content and query text, parsing of reference strings, conversion between external and
 * document IDs, and placing text range lookups onto anchors. The rest cover partition bounds,
 * BibleWorks file names, the clock and the validation attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Libronix.Utility.Logging;
using NotesHost;
using Torbevex.NotesApi.Core.BibleWorks;
using Torbevex.NotesApi.Core.Data;
using Torbevex.NotesApi.v1;
using Xunit;

namespace Torbevex.NotesApi.Core.Tests
{
	/// <summary>
	/// Helpers that a hosting layer calls: folding, names, IDs, lookups, partitions, the clock and
	/// the data patterns.
	/// </summary>
	public sealed class NotesCoreUtilityTests
	{
		[Fact]
		public async Task ContentAndQueriesFoldAlike()
		{
			var logger = new Logger("test");
			var content = await NotesCoreUtility.GetFoldedContentAsync("<p>Café, <b>don't</b> co-op! -- 42</p>", new InMemoryDigitalLibraryService(), logger, CancellationToken.None);
			// Tags and punctuation vanish, accents are removed and letters are lowercased.
			// Apostrophes and hyphens inside words are dropped, so don't and co-op each stay one
			// word. The result keeps a leading space.
			Assert.Equal(" cafe dont coop 42", content);
			// Query words are trimmed and folded the same way as content, in input order.
			Assert.Equal(new[] { "dont", "cafe" }, NotesCoreUtility.GetFoldedQueryWords("  DON'T  Café ", logger));
			Assert.Null(await NotesCoreUtility.GetFoldedContentAsync(null, new InMemoryDigitalLibraryService(), logger, CancellationToken.None));
		}

		[Fact]
		public void ReferencesGiveDataTypeAndBookNames()
		{
			// The book number is the first number after the dot, even with a version suffix or a
			// range. A non-numeric part, a non-bible data type or a missing dot gives null.
			Assert.Equal(new int?[] { 62, 1, null, null, null },
				new[] { "bible+nrsv.62.3.16", "bible.1-2", "bible.x", "person.Paul", "nodot" }.Select(NotesCoreUtility.GetBibleBookNumber));
			// The data type name drops everything from the plus sign or the first dot.
			Assert.Equal(new[] { "bible", "bible", "person" }, new[] { "bible+lxx.1.2", "bible.1", "person.Paul" }.Select(NotesCoreUtility.GetAnchorDataTypeName));
			Assert.Equal(new[] { "bible+nrsv", "bible+lxx", "bible+vul", "bible+dssb", "bible+ceb" }, new[] { 1, 58, 60, 101, 103 }.Select(NotesCoreUtility.GetBibleDataTypeNameForBibleBook));
			Assert.True(NotesCoreUtility.IsPersonalResourceId("PBB:abc"));
			Assert.True(NotesCoreUtility.IsPersonalResourceId("Sermons-1"));
			Assert.False(NotesCoreUtility.IsPersonalResourceId("LLS:1.0.1"));
		}

		[Fact]
		public void DocumentAndExternalIdsConvertBackAndForth()
		{
			const string externalId = "00112233445566778899aabbccddeeff";
			var documentId = NotesCoreUtility.CreateDocumentIdFromExternalId(externalId);
			// In the N form of the document GUID, ccddeeff comes first and 00112233 last, while
			// 8899aabb reappears as aabb8899 and 44556677 as 66774455. The reverse conversion
			// restores the external ID.
			Assert.Equal("ccddeeffaabb88996677445500112233", documentId.ToString("N"));
			Assert.Equal(externalId, NotesCoreUtility.CreateExternalIdFromDocumentId(documentId));
		}

		[Fact]
		public void TextRangeLookupsGoToTheirAnchors()
		{
			var note = new NoteDto
			{
				Anchors = new[]
				{
					new NoteAnchorDto { Reference = new NoteAnchorReferenceDto { Raw = "bible.1.1" } },
					new NoteAnchorDto { TextRange = new NoteAnchorTextRangeDto { ResourceId = "LLS:1", Saved = "x" } },
				},
			};
			var lookup = new NoteAnchorTextRangeLookupDto { Version = "2", Offset = 4, Length = 3 };
			var lookups = new Dictionary<long, List<(int, NoteAnchorTextRangeLookupDto)>>
			{
				[7] = new List<(int, NoteAnchorTextRangeLookupDto)> { (0, lookup), (1, lookup), (5, lookup) },
				[8] = new List<(int, NoteAnchorTextRangeLookupDto)> { (1, new NoteAnchorTextRangeLookupDto()) },
			};

			// Entries are keyed by note ID 7 and then by anchor index. Index 1 is the text range
			// anchor, and index 5, past the note's two anchors, does not make the call fail.
			NotesCoreUtility.ApplyTextRangeLookupsForNotes(lookups, 7, note);
			Assert.Same(lookup, note.Anchors[1].TextRange.Lookup);
			// Lookups are wanted here because anchors are requested and the settings ask for the
			// text range reference field. With no anchor settings they are not wanted.
			Assert.True(NotesCoreUtility.ShouldGetTextRangeLookupsForNotes(new[] { NoteField.Anchors }, NoteAnchorSettings.Create(new NoteAnchorSettingsDto { TextRange = new NoteAnchorTextRangeSettingsDto { ReferenceField = true } })));
			Assert.False(NotesCoreUtility.ShouldGetTextRangeLookupsForNotes(new[] { NoteField.Anchors }, NoteAnchorSettings.None));
		}

		[Fact]
		public void PartitionRangeDefaultsAndChecksItsBounds()
		{
			// Unset settings give partition 0 of 1. A count of zero, an index equal to the count
			// and a negative index throw.
			Assert.Equal((0, 1), new UpdateAnchorsRepositorySettings().GetPartitionRange());
			Assert.Equal((3, 4), new UpdateAnchorsRepositorySettings { PartitionIndex = 3, PartitionCount = 4 }.GetPartitionRange());
			Assert.Throws<ArgumentOutOfRangeException>(() => new UpdateAnchorsRepositorySettings { PartitionCount = 0 }.GetPartitionRange());
			Assert.Throws<ArgumentOutOfRangeException>(() => new UpdateAnchorsRepositorySettings { PartitionIndex = 4, PartitionCount = 4 }.GetPartitionRange());
			Assert.Throws<ArgumentOutOfRangeException>(() => new UpdateAnchorsRepositorySettings { PartitionIndex = -1 }.GetPartitionRange());
		}

		[Fact]
		public void BibleWorksFileNamesNeedANotesExtension()
		{
			// The extension check ignores case and a leading directory. A bare name with no dot is
			// rejected.
			Assert.True(BibleWorksImportUtility.IsValidFileName("notes.BWW"));
			Assert.True(BibleWorksImportUtility.IsValidFileName("dir/notes.rtf"));
			Assert.False(BibleWorksImportUtility.IsValidFileName("notes.txt"));
			Assert.False(BibleWorksImportUtility.IsValidFileName("bww"));

			// an importer's response carries its notebook, note count and errors
			ImportNoteFilesResponseDto Response(int noteCount) => new ImportNoteFilesResponseDto { NotebookId = "n", NoteCount = noteCount, Errors = new[] { new Facility.Core.ServiceErrorDto { Code = "c" } } };
			Assert.True(Response(2).IsEquivalentTo(Response(2)));
			Assert.False(Response(2).IsEquivalentTo(Response(0)));
		}

		[Fact]
		public void DefaultClockGivesWholeSecondsInUtc()
		{
			var now = NotesApiClock.Default.GetDateTimeUtc();
			// The time carries no fraction of a second and is marked UTC.
			Assert.Equal((0L, DateTimeKind.Utc), (now.Ticks % TimeSpan.TicksPerSecond, now.Kind));
			Assert.Equal(TimeSpan.FromHours(-5), NotesApiClock.Default.GetDateTimeOffset(TimeSpan.FromHours(-5)).Offset);
		}

		[Fact]
		public void DataAttributesAcceptTheirPatternsOnly()
		{
			void Check(System.ComponentModel.DataAnnotations.ValidationAttribute attribute, string valid, params string[] invalid)
			{
				Assert.True(attribute.IsValid(valid));
				// Every attribute accepts null.
				Assert.True(attribute.IsValid(null));
				Assert.All(invalid, x => Assert.False(attribute.IsValid(x), x));
			}

			// Account IDs of ten digits pass, while eleven digits, 0 and a letter fail. External
			// IDs must be lowercase hex. Import IDs accept !~ but not a lone space or 101
			// characters. Revision tokens allow 50 characters without spaces. UTC times need the
			// trailing Z, and the later year fails. The ASCII attribute rejects é and €.
			Check(new AccountIdAttribute(), "1234567890", "0", "12345678901", "1a");
			Check(new ExternalIdAttribute(), "00112233445566778899aabbccddeeff", "00112233445566778899AABBCCDDEEFF", "0011");
			Check(new ImportIdAttribute(), "!~", " ", new string('a', 101));
			Check(new RevisionTokenAttribute(), new string('a', 50), new string('a', 51), "a b");
			Check(new DateTimeUtcAttribute(), "2024-01-02T03:04:05Z", "2024-01-02T03:04:05", "3024-01-02T03:04:05Z");
			Check(new AsciiAttribute(), "cafe", "café", "€");
		}
	}
}
