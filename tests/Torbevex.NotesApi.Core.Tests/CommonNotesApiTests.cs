/*
 * Exercises CommonNotesApi end to end against in-memory repository and digital library services,
 * and each test builds its data through the API itself. The constructor registers one resource
 * version, then builds a locale manager, a repository and a client API that all tests share.
 * CreateApi wraps the same repository in APIs of another kind or caller kind, so their writes are
 * visible to m_api. The helpers create notes anchored at offset 4, length 9 of version v1 unless
 * told otherwise. Error flattens a failed result to "Code: Message" text, so each check compares
 * one string.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Facility.Core;
using Libronix.Utility.Logging;
using NotesHost;
using Torbevex.NotesApi.v1;
using Xunit;

namespace Torbevex.NotesApi.Core.Tests
{
	/// <summary>
	/// The jobs of CommonNotesApi, run on the hosting-layer stand-in as the example joins them.
	/// </summary>
	public sealed class CommonNotesApiTests
	{
		public CommonNotesApiTests()
		{
			// Registers version v1 of the text that every TextRangeAnchor in this class points at;
			// later tests add v2 under the same id to make those anchors stale.
			m_digitalLibrary.AddResource(c_resourceId, "v1", c_text);
			m_localeManager = new NotesApiLocaleManager(NotesHostLocale.CreateSettings());
			// The repository gets the same locale manager and library that every API built by
			// CreateApi receives.
			m_repository = new InMemoryNotesRepository(7, m_localeManager, m_digitalLibrary);
			m_api = CreateApi(NotesApiKind.Client, NotesApiCallerKind.Normal);
		}

		[Fact]
		public async Task CreatesNotes()
		{
			// Only the listed NoteFields come back in the result, so every field asserted below
			// has to appear in this list.
			var result = await m_api.CreateNotesAsync(new CreateNotesRequestDto
			{
				Notes = new[] { new NoteDto { NoteKind = NoteKind.Text, Content = new NoteContentDto { RichText = "<p>Hello</p>" }, Tags = new[] { Tag("a") } } },
				NoteFields = new[] { NoteField.Id, NoteField.Created, NoteField.NoteKind, NoteField.Content, NoteField.Tags, NoteField.IsDeleted, NoteField.Role },
			}, s_none);

			var note = result.Value.Results.Single().Value;
			// A new id is 32 lowercase hexadecimal characters, the same form as c_missingId.
			Assert.Matches("^[0-9a-f]{32}$", note.Id);
			Assert.True(NotesApiUtility.IsValidDateTime(note.Created));
			// The creator is reported as Owner, and the note starts undeleted.
			Assert.Equal((NoteKind.Text, "<p>Hello</p>", "a", false, Role.Owner), (note.NoteKind.Value, note.Content.RichText, note.Tags.Single().Plain.Text, note.IsDeleted.Value, note.Role.Value));
		}

		[Fact]
		public async Task GetsNotes()
		{
			var noteId = await CreateNoteAsync(null, "<p>Hello</p>");
			// One id exists and one does not; the request still succeeds and reports one result
			// per id, in the order of Ids.
			var result = await m_api.GetNotesAsync(new GetNotesRequestDto { Ids = new[] { noteId, c_missingId }, NoteFields = new[] { NoteField.Content } }, s_none);

			Assert.Equal("<p>Hello</p>", result.Value.Results[0].Value.Content.RichText);
			// The missing id fails on its own result item with NotFound rather than failing the
			// whole request.
			Assert.Equal($"NotFound: Note '{c_missingId}' was not found.", Error(result.Value.Results[1]));
		}

		[Fact]
		public async Task EditsNotes()
		{
			var notebookId = await CreateNotebookAsync("Study");
			var firstId = await CreateNoteAsync(notebookId, "<p>First</p>");
			// Both notes are created with ToEnd into the same notebook, so the second follows the
			// first.
			var secondId = await CreateNoteAsync(notebookId, "<p>Second</p>", "a", "b");

			// One operation changes content, tags, anchors, style and placement together.
			var result = await m_api.EditNotesAsync(new EditNotesRequestDto
			{
				Ids = new[] { secondId },
				Operation = new NoteOperationDto
				{
					Note = new NoteDto { Content = new NoteContentDto { RichText = "<p>Changed</p>" } },
					FieldsToSet = new[] { NoteField.Content },
					TagsToAdd = new[] { Tag("c") },
					TagsToRemove = new[] { Tag("a") },
					AnchorsToAdd = new[] { new NoteAnchorDto { Reference = new NoteAnchorReferenceDto { Raw = "bible.1.1" } } },
					AnchorsToRemove = new[] { TextRangeAnchor(4, 9) },
					StyleToApply = new NoteStyleDto { Highlight = NoteHighlight.Custom, MarkupStyle = "Star/Red" },
					Move = new NoteMoveOperationDto { BeforeNoteId = firstId },
				},
				NoteFields = new[] { NoteField.Content, NoteField.Tags, NoteField.Anchors, NoteField.Style, NoteField.Placement },
			}, s_none);

			var note = result.Value.Results.Single().Value;
			Assert.Equal("<p>Changed</p>", note.Content.RichText);
			// Tags a and b, plus c and minus a, leave b and c.
			Assert.Equal(new[] { "b", "c" }, note.Tags.Select(x => x.Plain.Text));
			// The default 4/9 text range anchor is removed by AnchorsToRemove, leaving only the
			// added reference anchor.
			Assert.Equal("bible.1.1", note.Anchors.Single().Reference.Raw);
			// Indicator Note and Color Yellow are expected alongside the applied highlight and
			// markup style, although the operation set neither of them.
			Assert.True(new NoteStyleDto { Indicator = NoteIndicator.Note, Color = NoteColor.Yellow, Highlight = NoteHighlight.Custom, MarkupStyle = "Star/Red" }.IsEquivalentTo(note.Style));
			// Moving the second note before the first gives it rank 500, while the first stays at
			// 1000.
			Assert.Equal((500L, 1000L), (note.Placement.Rank.Value, (await GetNoteAsync(firstId, NoteField.Placement)).Placement.Rank.Value));

			// a trashed note is still found to be untrashed
			await m_api.EditNotesAsync(EditNote(firstId, new NoteDto { IsTrashed = true }, NoteField.IsTrashed), s_none);
			var untrashed = await m_api.EditNotesAsync(EditNote(firstId, new NoteDto { IsTrashed = false }, NoteField.IsTrashed), s_none);
			// The untrash edit returns the note with IsTrashed false rather than failing on a
			// trashed note.
			Assert.False(untrashed.Value.Results.Single().Value.IsTrashed);
		}

		[Fact]
		public async Task FindsNotes()
		{
			var notebookId = await CreateNotebookAsync("Study");
			// Three notes carry tag t, and the third is outside any notebook; the fourth, tagged u
			// only, is excluded by the filter.
			var noteIds = new[] { await CreateNoteAsync(notebookId, "<p>One</p>", "t"), await CreateNoteAsync(notebookId, "<p>Two</p>", "t", "x"), await CreateNoteAsync(null, "<p>Three</p>", "t") };
			await CreateNoteAsync(notebookId, "<p>Four</p>", "u");

			// Filter value T matches tag t, so the match ignores case; NoteLimit 2 splits the
			// three matches into pages of 2 and 1.
			FindNotesRequestDto Request(string startKey) => new FindNotesRequestDto
			{
				Filters = new[] { new NoteFacetFilterDto { Field = NoteFacetField.Tag, Value = "T" } },
				Facets = new[] { new NoteFacetRequestDto { Field = NoteFacetField.Tag }, new NoteFacetRequestDto { Field = NoteFacetField.Notebook } },
				NoteLimit = 2,
				Start = startKey is null ? null : new FindNotesStartDto { NoteKey = startKey },
			};
			var first = (await m_api.FindNotesAsync(Request(null), s_none)).Value;
			// The second page continues from the first page's NextNoteKey.
			var second = (await m_api.FindNotesAsync(Request(first.NextNoteKey), s_none)).Value;

			// Matches come newest first, so the reversed creation order spans both pages.
			Assert.Equal(noteIds.Reverse(), first.Notes.Concat(second.Notes).Select(x => x.Id));
			Assert.Equal((true, false), (first.MoreNotes.Value, second.MoreNotes.Value));
			// Tag facet counts cover the three filtered notes: t on all three and x on one.
			Assert.Equal(("Tag", "t", 3, "x", 1), (first.Facets[0].Label, first.Facets[0].Terms[0].Label, first.Facets[0].Terms[0].Count.Value, first.Facets[0].Terms[1].Label, first.Facets[0].Terms[1].Count.Value));
			// The note outside any notebook is labelled No notebook and comes after Study.
			Assert.Equal(new[] { "Study", "No notebook" }, first.Facets[1].Terms.Select(x => x.Label));
			// A start key that is not a valid token fails the request as InvalidRequest.
			Assert.Equal("InvalidRequest: Invalid 'start.noteKey' field.", Error(await m_api.FindNotesAsync(Request("!!"), s_none)));

			// a start note id with previous notes before it, and the first note's key
			var fromNote = Request(null);
			fromNote.Start = new FindNotesStartDto { NoteId = noteIds[0] };
			fromNote.PreviousNoteLimit = 1;
			// noteIds[0] is last in newest-first order, so it is the only note from the start
			// onward; noteIds[1] is the one previous note, and noteIds[2] still lies before it.
			var around = (await m_api.FindNotesAsync(fromNote, s_none)).Value;
			Assert.Equal((noteIds[0], noteIds[1], true), (around.Notes.Single().Id, around.PreviousNotes.Single().Id, around.MorePreviousNotes.Value));
			// Paging from FirstNoteKey starts at the first note of the response including previous
			// notes, here noteIds[1].
			Assert.Equal(noteIds[1], (await m_api.FindNotesAsync(Request(around.FirstNoteKey), s_none)).Value.Notes[0].Id);
			fromNote.Start.NoteId = c_missingId;
			// An unknown start id succeeds with IsStartMissing set instead of failing.
			Assert.True((await m_api.FindNotesAsync(fromNote, s_none)).Value.IsStartMissing);
		}

		[Fact]
		public async Task CreatesNotebooksWithDefaultAndUniqueTitles()
		{
			// Two untitled notebooks and one whose title is padded with spaces.
			var result = await m_api.CreateNotebooksAsync(new CreateNotebooksRequestDto
			{
				Notebooks = new[] { new NotebookDto(), new NotebookDto(), new NotebookDto { Title = " notebook " } },
				NotebookFields = new[] { NotebookField.Title, NotebookField.Role },
			}, s_none);

			// Missing titles take the locale default Notebook, and repeats get (2) and (3); the
			// padded title is trimmed, keeps its case and still counts as a repeat.
			Assert.Equal(new[] { "Notebook", "Notebook (2)", "notebook (3)" }, result.Value.Results.Select(x => x.Value.Title));
			Assert.Equal(Role.Owner, result.Value.Results[0].Value.Role);
		}

		[Fact]
		public async Task EditsNotebooks()
		{
			var notebookId = await CreateNotebookAsync("Old");
			var edited = await m_api.EditNotebooksAsync(EditNotebook(notebookId, new NotebookDto { Title = "New" }, NotebookField.Title), s_none);
			Assert.Equal("New", edited.Value.Results.Single().Value.Title);

			// an editor's trash on the server API disconnects the user instead of trashing the share,
			// and an owned notebook later in the same request is still trashed
			var sharedId = await CreateNotebookAsync("Shared");
			// Makes the current user an editor of this notebook instead of its owner.
			await m_repository.SetNotebookConnectionAsync(sharedId, RoleId.Editor, s_none);
			var trashRequest = EditNotebook(sharedId, new NotebookDto { IsTrashed = true }, NotebookField.IsTrashed);
			// These Ids replace the single id from EditNotebook, so one request covers both the
			// shared and the owned notebook.
			trashRequest.Ids = new[] { sharedId, notebookId };
			var trashed = await CreateApi(NotesApiKind.Server, NotesApiCallerKind.Normal).EditNotebooksAsync(trashRequest, s_none);
			// The shared notebook comes back with IsDeleted set, which EditNotebook always
			// requests.
			Assert.Equal((sharedId, true), (trashed.Value.Results[0].Value.Id, trashed.Value.Results[0].Value.IsDeleted.Value));
			Assert.Equal((notebookId, true), (trashed.Value.Results[1].Value.Id, trashed.Value.Results[1].Value.IsTrashed.Value));
			// Once disconnected, the shared notebook is NotFound for this user.
			Assert.Equal($"NotFound: Notebook '{sharedId}' was not found.", Error((await m_api.GetNotebooksAsync(new GetNotebooksRequestDto { Ids = new[] { sharedId } }, s_none)).Value.Results[0]));
		}

		[Fact]
		public async Task GetsNotebooksByIdsAndDocumentIds()
		{
			var notebookId = await CreateNotebookAsync("Study");
			await CreateNoteAsync(notebookId, "<p>One</p>");
			// NoteCount counts the one note created in the notebook, and c_missingId yields a
			// failed item.
			var byId = await m_api.GetNotebooksAsync(new GetNotebooksRequestDto { Ids = new[] { notebookId, c_missingId }, NotebookFields = new[] { NotebookField.Title, NotebookField.NoteCount, NotebookField.DocumentId } }, s_none);
			var notebook = byId.Value.Results[0].Value;
			// The DocumentId returned by the first lookup finds the same notebook again.
			var byDocumentId = await m_api.GetNotebooksAsync(new GetNotebooksRequestDto { DocumentIds = new[] { notebook.DocumentId }, NotebookFields = new[] { NotebookField.Id } }, s_none);

			Assert.Equal(("Study", 1), (notebook.Title, notebook.NoteCount.Value));
			Assert.True(byId.Value.Results[1].IsFailure);
			Assert.Equal(notebookId, byDocumentId.Value.Results.Single().Value.Id);
		}

		[Fact]
		public async Task FindsNotebooksByTitle()
		{
			foreach (var title in new[] { "beta", "Alpha", "gamma" })
				await CreateNotebookAsync(title);

			// Title sort with two notebooks per page; the Next token from one page feeds the
			// following request.
			FindNotebooksRequestDto Request(string next) => new FindNotebooksRequestDto { Sort = NotebookSort.Title, Limit = 2, Next = next, NotebookFields = new[] { NotebookField.Title } };
			var first = (await m_api.FindNotebooksAsync(Request(null), s_none)).Value;
			var second = (await m_api.FindNotebooksAsync(Request(first.Next), s_none)).Value;

			// Title order ignores case, so Alpha sorts before beta.
			Assert.Equal(new[] { "Alpha", "beta", "gamma" }, first.Notebooks.Concat(second.Notebooks).Select(x => x.Title));
			// The last page reports no more results and a null Next.
			Assert.Equal((true, false, null), (first.More.Value, second.More.Value, second.Next));
			// A well-formed key for notebook-id order is rejected under title sort.
			Assert.Equal("InvalidRequest: Invalid 'next' field.", Error(await m_api.FindNotebooksAsync(Request(NotebookKey.CreateForNotebookId(1).ToString()), s_none)));
		}

		[Fact]
		public async Task GetsNotesMarkupForRangesAndFromAStartOffset()
		{
			// The anchors cover offsets 4 to 13 and 20 to 24 of v1.
			var firstId = await CreateNoteAsync(null, "<p>One</p>", anchor: TextRangeAnchor(4, 9));
			var secondId = await CreateNoteAsync(null, "<p>Two</p>", anchor: TextRangeAnchor(20, 4));

			// Range 0 to 10 overlaps only the first anchor.
			var ranges = (await m_api.GetNotesMarkupAsync(new GetNotesMarkupRequestDto
			{
				Resource = s_resource,
				Ranges = new[] { new NotesRangeDto { Offset = 0, Length = 10 } },
				NoteFields = new[] { NoteField.Id },
			}, s_none)).Value;
			// Exactly one markup is returned, clipped to offsets 4 to 10 and so of length 6; its
			// Overflow is End because the anchor runs past the range.
			Assert.Equal((0, 4, 6, firstId, NotesMarkupOverflow.End), (ranges.Markups.Count - 1, ranges.Markups[0].Offset.Value, ranges.Markups[0].Length.Value, ranges.Markups[0].NoteId, ranges.Markups[0].Overflow.Value));
			// Only notes with markup in the range are returned.
			Assert.Equal(firstId, ranges.Notes.Single().Id);

			// Start-offset paging returns one markup per page; ExcludeMilestones = true is what
			// keeps this request valid, as the startOffset check below shows.
			GetNotesMarkupRequestDto FromStart(string next) => new GetNotesMarkupRequestDto { Resource = s_resource, StartOffset = 0, ExcludeMilestones = true, Limit = 1, Next = next };
			var first = (await m_api.GetNotesMarkupAsync(FromStart(null), s_none)).Value;
			var second = (await m_api.GetNotesMarkupAsync(FromStart(first.Next), s_none)).Value;
			Assert.Equal((4, 9, firstId), (first.Markups.Single().Offset.Value, first.Markups.Single().Length.Value, first.Markups.Single().NoteId));
			// Markups are not clipped in this mode, so the second has its full length 4 and no
			// Overflow.
			Assert.Equal((20, 4, secondId, null), (second.Markups.Single().Offset.Value, second.Markups.Single().Length.Value, second.Markups.Single().NoteId, second.Markups.Single().Overflow));
			Assert.Equal((true, false), (first.More.Value, second.More.Value));
		}

		[Fact]
		public async Task NotesMarkupRequestsAreChecked()
		{
			async Task<string> Check(GetNotesMarkupRequestDto request)
			{
				// Fills in the valid v1 resource only when a case leaves Resource null, so the
				// versionless resource in the first case survives.
				request.Resource ??= s_resource;
				return Error(await m_api.GetNotesMarkupAsync(request, s_none));
			}
			// A valid one-character range, so each case fails only on the field it varies.
			var range = new[] { new NotesRangeDto { Offset = 0, Length = 1 } };

			Assert.Equal("InvalidRequest: Missing resource version.", await Check(new GetNotesMarkupRequestDto { Resource = new NotesResourceDto { Id = c_resourceId }, Ranges = range }));
			Assert.Equal("InvalidRequest: Invalid source: 'Audio'", await Check(new GetNotesMarkupRequestDto { Sources = new[] { new NotesMarkupSource("Audio") }, Ranges = range }));
			Assert.Equal("InvalidRequest: The 'sources' field must not be empty.", await Check(new GetNotesMarkupRequestDto { Sources = new NotesMarkupSource[0], Ranges = range }));
			Assert.Equal("InvalidRequest: The 'excludeMilestones' field is obsolete; use 'sources' instead.", await Check(new GetNotesMarkupRequestDto { Sources = new[] { NotesMarkupSource.TextRange }, ExcludeMilestones = false, Ranges = range }));
			// Ranges and StartOffset cannot both be set.
			Assert.Equal("InvalidRequest: Either ranges or startOffset must be set.", await Check(new GetNotesMarkupRequestDto { Ranges = range, StartOffset = 0 }));
			// A StartOffset with the default sources and milestones not excluded is rejected.
			Assert.Equal("InvalidRequest: If startOffset is set, only the text range source is supported.", await Check(new GetNotesMarkupRequestDto { StartOffset = 0 }));
			Assert.Equal("InvalidRequest: Limit must be positive.", await Check(new GetNotesMarkupRequestDto { Ranges = range, Limit = 0 }));
			// A token that decodes but holds no valid key fails.
			Assert.Equal("InvalidRequest: Invalid 'next' field.", await Check(new GetNotesMarkupRequestDto { Ranges = range, Next = NotesCoreUtility.EncodeToken("x") }));
			// A zero length is rejected.
			Assert.Equal("InvalidRequest: Missing or invalid range offset or length.", await Check(new GetNotesMarkupRequestDto { Ranges = new[] { new NotesRangeDto { Offset = 0, Length = 0 } } }));
		}

		[Fact]
		public async Task GetsNoteStyleStatuses()
		{
			await CreateStyledNotesAsync();
			// Two notes have Star/Red and one has no highlight.
			var result = await m_api.GetNoteStyleStatusesAsync(new GetNoteStyleStatusesRequestDto { Styles = new[] { s_starRed, new NoteStyleDto { Highlight = NoteHighlight.None } } }, s_none);

			// Counts follow the order of Styles.
			Assert.Equal(new int?[] { 2, 1 }, result.Value.Statuses.Select(x => x.NoteCount));
			// Color is not accepted together with NoteHighlight.None, and the error names the
			// index of the bad style.
			Assert.Equal("InvalidRequest: styles[0] is invalid: 'color' is not supported.",
				Error(await m_api.GetNoteStyleStatusesAsync(new GetNoteStyleStatusesRequestDto { Styles = new[] { new NoteStyleDto { Highlight = NoteHighlight.None, Color = NoteColor.Yellow } } }, s_none)));
		}

		[Fact]
		public async Task ChangesNoteStyles()
		{
			await CreateStyledNotesAsync();
			var starBlue = new NoteStyleDto { Highlight = NoteHighlight.Custom, MarkupStyle = "Star/Blue" };
			// Every note with the old style takes the new one.
			var result = await m_api.ChangeNoteStylesAsync(new ChangeNoteStylesRequestDto { Changes = new[] { new NoteStyleChangeDto { Old = s_starRed, New = starBlue } } }, s_none);

			Assert.False(result.IsFailure);
			var statuses = await m_api.GetNoteStyleStatusesAsync(new GetNoteStyleStatusesRequestDto { Styles = new[] { s_starRed, starBlue, new NoteStyleDto { Highlight = NoteHighlight.None } } }, s_none);
			// Star/Red drops to 0, Star/Blue takes its 2 notes, and the unhighlighted note is
			// untouched.
			Assert.Equal(new int?[] { 0, 2, 1 }, statuses.Value.Statuses.Select(x => x.NoteCount));
		}

		[Fact]
		public async Task AutocompletesTags()
		{
			await CreateNoteAsync(null, "<p>One</p>", "Greek", "grace", "Hebrew");
			async Task<AutocompleteTagsResponseDto> Autocomplete(string text, int? limit) => (await m_api.AutocompleteTagsAsync(new AutocompleteTagsRequestDto { Text = text, Limit = limit }, s_none)).Value;

			// The text is trimmed and matched as a case-insensitive prefix, which excludes Hebrew;
			// results sort ignoring case, so grace comes before Greek.
			Assert.Equal(new[] { "grace", "Greek" }, (await Autocomplete(" GR ", null)).Tags.Select(x => x.Plain.Text));
			// Limit 1 keeps only the first match.
			Assert.Equal(new[] { "grace" }, (await Autocomplete("gr", 1)).Tags.Select(x => x.Plain.Text));
			// Whitespace-only text returns no tags rather than failing; only missing text is an
			// error.
			Assert.Empty((await Autocomplete("  ", null)).Tags);
			Assert.Equal("InvalidRequest: The request field 'text' is required.", Error(await m_api.AutocompleteTagsAsync(new AutocompleteTagsRequestDto(), s_none)));
		}

		[Fact]
		public async Task UpdatesCurrentResourceVersions()
		{
			await CreateNoteAsync(null, "<p>One</p>", anchor: TextRangeAnchor(4, 9));
			// The first call reports 1 once a note is anchored to the resource.
			Assert.Equal(1, await m_api.UpdateCurrentResourcesAsync(s_none));
			m_digitalLibrary.AddResource(c_resourceId, "v2", "Prefix " + c_text);
			// Registering v2 gives one more update, and the following call finds nothing left and
			// returns 0.
			Assert.Equal(1, await m_api.UpdateCurrentResourcesAsync(s_none));
			Assert.Equal(0, await m_api.UpdateCurrentResourcesAsync(s_none));
		}

		[Fact]
		public async Task DetectsAnchorsNeedingUpdate()
		{
			var noteIds = await CreateStaleAnchorsAsync();
			// Counts only existing notes among the given ids and skips the missing one.
			Assert.Equal(1, await m_api.DetectAnchorsNeedingUpdateAsync(new[] { noteIds[0], c_missingId }, s_none));
			Assert.Equal(0, await m_api.DetectAnchorsNeedingUpdateAsync(new[] { c_missingId }, s_none));
			// Null checks every note and finds both stale anchors.
			Assert.Equal(2, await m_api.DetectAnchorsNeedingUpdateAsync(null, s_none));
		}

		[Fact]
		public async Task UpdatesAnchorsByPartition()
		{
			var noteIds = await CreateStaleAnchorsAsync();
			await m_api.DetectAnchorsNeedingUpdateAsync(null, s_none);

			// Ids of missing notes update nothing.
			Assert.Equal(0, await m_api.UpdateAnchorsAsync(new UpdateAnchorsSettings { NoteIds = new[] { c_missingId } }, s_none));
			// Partitions 0 and 1 of 2 each update one of the two notes, so together they cover
			// both.
			Assert.Equal(1, await m_api.UpdateAnchorsAsync(new UpdateAnchorsSettings { PartitionIndex = 0, PartitionCount = 2 }, s_none));
			Assert.Equal(1, await m_api.UpdateAnchorsAsync(new UpdateAnchorsSettings { PartitionIndex = 1, PartitionCount = 2 }, s_none));
			// Null settings then find nothing left to update.
			Assert.Equal(0, await m_api.UpdateAnchorsAsync(null, s_none));

			var result = await m_api.GetNotesAsync(new GetNotesRequestDto
			{
				Ids = noteIds,
				NoteFields = new[] { NoteField.Anchors },
				AnchorSettings = new NoteAnchorSettingsDto { TextRange = new NoteAnchorTextRangeSettingsDto { TargetFields = true } },
			}, s_none);
			var lookup = result.Value.Results[0].Value.Anchors.Single().TextRange.Lookup;
			// Offset 4 in v1 becomes 11 in v2 because v2 puts the 7 characters of "Prefix " before
			// the text; length 9 is unchanged.
			Assert.Equal(("v2", 11, 9), (lookup.Version, lookup.Offset.Value, lookup.Length.Value));
		}

		[Fact]
		public async Task DeletedNotesAreUndeletedOnlyByMigrators()
		{
			var noteId = await CreateNoteAsync(null, "<p>One</p>");
			// The deletion shows in the response because EditNote requests the fields it sets.
			var deleted = await m_api.EditNotesAsync(EditNote(noteId, new NoteDto { IsDeleted = true }, NoteField.IsDeleted), s_none);
			Assert.True(deleted.Value.Results.Single().Value.IsDeleted);

			var undeleted = await m_api.EditNotesAsync(EditNote(noteId, new NoteDto { IsDeleted = false }, NoteField.IsDeleted), s_none);
			// A normal caller no longer finds the deleted note, so undeleting it fails as
			// NotFound.
			Assert.Equal($"NotFound: Note '{noteId}' was not found.", Error(undeleted.Value.Results.Single()));

			// A migrator caller on the same repository can undelete it.
			await CreateApi(NotesApiKind.Client, NotesApiCallerKind.Migrator).EditNotesAsync(EditNote(noteId, new NoteDto { IsDeleted = false }, NoteField.IsDeleted), s_none);
			Assert.False((await GetNoteAsync(noteId, NoteField.IsDeleted)).IsDeleted);
		}

		[Fact]
		public async Task ViewersMayOnlyTrashOrDelete()
		{
			var notebookId = await CreateNotebookAsync("Shared");
			var noteId = await CreateNoteAsync(notebookId, "<p>One</p>");
			// Gives the user the viewer role on a notebook that already holds a note.
			await m_repository.SetNotebookConnectionAsync(notebookId, RoleId.Viewer, s_none);

			// A viewer cannot trash a note, retitle the notebook or add a note to it; each attempt
			// fails as NotAuthorized on its own result.
			var noteEdit = await m_api.EditNotesAsync(EditNote(noteId, new NoteDto { IsTrashed = true }, NoteField.IsTrashed), s_none);
			Assert.Equal($"NotAuthorized: Note '{noteId}' cannot be edited.", Error(noteEdit.Value.Results.Single()));
			var titleEdit = await m_api.EditNotebooksAsync(EditNotebook(notebookId, new NotebookDto { Title = "Mine" }, NotebookField.Title), s_none);
			Assert.Equal($"NotAuthorized: Notebook '{notebookId}' cannot be edited.", Error(titleEdit.Value.Results.Single()));
			var move = await m_api.CreateNotesAsync(new CreateNotesRequestDto { Operations = new[] { NoteOperation(notebookId, "<p>Two</p>", null) } }, s_none);
			Assert.Equal($"NotAuthorized: User does not have permission to add a note to notebook {notebookId}.", Error(move.Value.Results.Single()));

			// Trashing the notebook itself is allowed.
			var trash = await m_api.EditNotebooksAsync(EditNotebook(notebookId, new NotebookDto { IsTrashed = true }, NotebookField.IsTrashed), s_none);
			Assert.True(trash.Value.Results.Single().Value.IsTrashed);
		}

		/// <summary>
		/// Every API shares m_repository, m_localeManager and m_digitalLibrary, so writes through
		/// one are seen by the others.
		/// </summary>
		private CommonNotesApi CreateApi(NotesApiKind apiKind, NotesApiCallerKind callerKind) =>
			new CommonNotesApi(apiKind, m_repository, m_localeManager, m_digitalLibrary, NotesApiClock.Default, callerKind, new Logger("test"));

		private async Task<string> CreateNotebookAsync(string title) =>
			(await m_api.CreateNotebooksAsync(new CreateNotebooksRequestDto { Notebooks = new[] { new NotebookDto { Title = title } } }, s_none)).Value.Results.Single().Value.Id;

		/// <summary>
		/// Uses the default 4/9 anchor on v1; calls that pass only tags land here, while calls that
		/// name anchor reach the overload below.
		/// </summary>
		private async Task<string> CreateNoteAsync(string notebookId, string richText, params string[] tags) =>
			await CreateNoteAsync(notebookId, richText, TextRangeAnchor(4, 9), tags);

		private async Task<string> CreateNoteAsync(string notebookId, string richText, NoteAnchorDto anchor, params string[] tags) =>
			(await m_api.CreateNotesAsync(new CreateNotesRequestDto { Operations = new[] { NoteOperation(notebookId, richText, anchor, tags) } }, s_none)).Value.Results.Single().Value.Id;

		/// <summary>
		/// FieldsToSet names the four fields filled in, and a notebook id adds a move to the end of
		/// that notebook.
		/// </summary>
		private static NoteOperationDto NoteOperation(string notebookId, string richText, NoteAnchorDto anchor, params string[] tags) => new NoteOperationDto
		{
			Note = new NoteDto
			{
				NoteKind = NoteKind.Text,
				Content = new NoteContentDto { RichText = richText },
				Tags = tags.Select(Tag).ToList(),
				Anchors = anchor is null ? new NoteAnchorDto[0] : new[] { anchor },
			},
			FieldsToSet = new[] { NoteField.NoteKind, NoteField.Content, NoteField.Tags, NoteField.Anchors },
			Move = notebookId is null ? null : new NoteMoveOperationDto { NotebookId = notebookId, ToEnd = true },
		};

		private async Task<NoteDto> GetNoteAsync(string noteId, params NoteField[] fields) =>
			(await m_api.GetNotesAsync(new GetNotesRequestDto { Ids = new[] { noteId }, NoteFields = fields }, s_none)).Value.Results.Single().Value;

		/// <summary>
		/// Creates two Star/Red notes and one unhighlighted note, styling each with a second edit
		/// whose operation carries only StyleToApply.
		/// </summary>
		private async Task CreateStyledNotesAsync()
		{
			foreach (var style in new[] { s_starRed, s_starRed, new NoteStyleDto { Highlight = NoteHighlight.None } })
			{
				var noteId = await CreateNoteAsync(null, "<p>Styled</p>");
				await m_api.EditNotesAsync(new EditNotesRequestDto { Ids = new[] { noteId }, Operation = new NoteOperationDto { StyleToApply = style } }, s_none);
			}
		}

		/// <summary>
		/// Two notes anchored to version v1, after v2 (with the text moved 7 characters on) became current.
		/// </summary>
		private async Task<string[]> CreateStaleAnchorsAsync()
		{
			// Both notes get the default v1 anchor before v2 is registered and made current.
			var noteIds = new[] { await CreateNoteAsync(null, "<p>One</p>"), await CreateNoteAsync(null, "<p>Two</p>") };
			m_digitalLibrary.AddResource(c_resourceId, "v2", "Prefix " + c_text);
			await m_api.UpdateCurrentResourcesAsync(s_none);
			return noteIds;
		}

		/// <summary>
		/// Requests the same fields it sets, so the response shows the change.
		/// </summary>
		private static EditNotesRequestDto EditNote(string noteId, NoteDto note, params NoteField[] fields) =>
			new EditNotesRequestDto { Ids = new[] { noteId }, Operation = new NoteOperationDto { Note = note, FieldsToSet = fields }, NoteFields = fields };

		/// <summary>
		/// Always requests Id and IsDeleted as well, which the trash checks read.
		/// </summary>
		private static EditNotebooksRequestDto EditNotebook(string notebookId, NotebookDto notebook, params NotebookField[] fields) =>
			new EditNotebooksRequestDto { Ids = new[] { notebookId }, Operation = new NotebookOperationDto { Notebook = notebook, FieldsToSet = fields }, NotebookFields = fields.Concat(new[] { NotebookField.Id, NotebookField.IsDeleted }).ToList() };

		private static NoteAnchorDto TextRangeAnchor(int offset, int length) =>
			new NoteAnchorDto { TextRange = new NoteAnchorTextRangeDto { ResourceId = c_resourceId, Version = "v1", Offset = offset, Length = length } };

		private static NoteTagDto Tag(string text) => new NoteTagDto { Plain = new NoteTagPlainDto { Text = text } };

		/// <summary>
		/// Returns null on success, so comparing with an expected message also asserts that the
		/// call failed.
		/// </summary>
		private static string Error(ServiceResult result) => result.IsFailure ? $"{result.Error.Code}: {result.Error.Message}" : null;

		private const string c_resourceId = "LLS:1";
		private const string c_text = "In the beginning was the Word, and the Word was with God.";
		/// <summary>
		/// Has the 32-hex form of a real id but matches no note.
		/// </summary>
		private const string c_missingId = "ffffffffffffffffffffffffffffffff";

		private static readonly CancellationToken s_none = CancellationToken.None;
		private static readonly NotesResourceDto s_resource = new NotesResourceDto { Id = c_resourceId, Version = "v1" };
		/// <summary>
		/// One shared instance, reused across requests and tests.
		/// </summary>
		private static readonly NoteStyleDto s_starRed = new NoteStyleDto { Highlight = NoteHighlight.Custom, MarkupStyle = "Star/Red" };

		private readonly InMemoryDigitalLibraryService m_digitalLibrary = new InMemoryDigitalLibraryService();
		private readonly NotesApiLocaleManager m_localeManager;
		private readonly InMemoryNotesRepository m_repository;
		private readonly CommonNotesApi m_api;
	}
}
