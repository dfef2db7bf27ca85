/*
 * Drives the validators and request mappers with hand-built DTOs and compares the failure message
 * of each ServiceResult, so the expected strings are the exact wording a caller receives. Error
 * turns a result into its message, or null on success. MapNoteOperationAsync sends one operation
 * through either the create mapper or the edit mapper, so the field rules are checked on both
 * paths for each caller kind. All note mappers share one in-memory digital library service.
 * Filters and facet requests go through their own TryCreate factories, and the Update helpers are
 * checked for removal order and duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Facility.Core;
using Newtonsoft.Json.Linq;
using NotesHost;
using Torbevex.NotesApi.v1;
using Xunit;

namespace Torbevex.NotesApi.Core.Tests
{
	/// <summary>
	/// The validation rules of anchors, styles, tags, placements, labels, operations, filters and
	/// facet requests, and the incremental updates.
	/// </summary>
	public sealed class ValidationTests
	{
		[Fact]
		public void AnchorsNeedExactlyOneValidKind()
		{
			// Each case pairs an anchor with its exact message, or null when it is valid. An
			// anchor needs exactly one kind of data. A text range uses either version, offset and
			// length or saved, never both, and may not carry a lookup. Headword languages stop at
			// 10 characters, workflow template IDs at 48 and response IDs at 50.
			var cases = new (NoteAnchorDto Anchor, string Error)[]
			{
				(new NoteAnchorDto { Reference = new NoteAnchorReferenceDto { Raw = "bible.1" } }, null),
				(new NoteAnchorDto { TextRange = new NoteAnchorTextRangeDto { ResourceId = "r", Saved = "s" } }, null),
				(new NoteAnchorDto { Reference = new NoteAnchorReferenceDto { Raw = "bible.1" }, Extra = new JObject() }, "'extra' must not be specified."),
				(new NoteAnchorDto(), "Anchor has missing or unsupported data."),
				(new NoteAnchorDto { Reference = new NoteAnchorReferenceDto { Raw = "bible.1" }, Headword = new NoteAnchorHeadwordDto { Text = "a", Language = "en" } }, "Anchor has multiple kinds of data."),
				(new NoteAnchorDto { Reference = new NoteAnchorReferenceDto() }, "'reference.raw' is missing or empty."),
				(new NoteAnchorDto { Headword = new NoteAnchorHeadwordDto { Text = "a", Language = "abcdefghijk" } }, "'headword.language' length is greater than 10."),
				(new NoteAnchorDto { TextRange = new NoteAnchorTextRangeDto { ResourceId = "r", Version = "1", Offset = 1 } }, "'textRange.length' is missing."),
				(new NoteAnchorDto { TextRange = new NoteAnchorTextRangeDto { ResourceId = "r", Version = "1", Offset = 1, Length = 2, Saved = "s" } }, "'textRange.saved' cannot be used with 'textRange.version'."),
				(new NoteAnchorDto { TextRange = new NoteAnchorTextRangeDto { ResourceId = "r", Saved = "s", Offset = 1 } }, "'textRange.offset' cannot be used with 'textRange.saved'."),
				(new NoteAnchorDto { TextRange = new NoteAnchorTextRangeDto { ResourceId = "r", Saved = "s", Lookup = new NoteAnchorTextRangeLookupDto() } }, "'textRange.lookup' must not be specified."),
				(new NoteAnchorDto { Wikipedia = new NoteAnchorWikipediaDto { Id = "w", Version = "1", Offset = 0 } }, "'wikipedia.length' is missing."),
				(new NoteAnchorDto { Workflow = new NoteAnchorWorkflowDto { TemplateId = new string('t', 49), WorkflowKey = "k", ResponseId = "r" } }, "'workflow.templateId' length is greater than 48"),
				(new NoteAnchorDto { Workflow = new NoteAnchorWorkflowDto { TemplateId = "t", WorkflowKey = "k", ResponseId = new string('r', 51) } }, "'workflow.responseId' length is greater than 50"),
				(new NoteAnchorDto { Guide = new NoteAnchorGuideDto { Section = "s", Info = Array.Empty<string>() } }, "'guide.info' is missing or empty."),
			};
			// A valid anchor gives a successful result, which Error turns into null, so the null
			// cases pass through the same assertion.
			Assert.All(cases, x => Assert.Equal(x.Error, Error(NotesCoreUtility.ValidateNoteAnchor(x.Anchor))));
			// Besides its message, a failed anchor carries the code InvalidItem.
			Assert.Equal("InvalidItem", NotesCoreUtility.ValidateNoteAnchor(new NoteAnchorDto()).Error.Code);
		}

		[Fact]
		public void StylesAreCheckedInFullOrInPart()
		{
			var full = new NoteStyleDto { Indicator = NoteIndicator.Note, Color = NoteColor.Yellow, Highlight = NoteHighlight.None };
			Assert.Null(Error(NotesCoreUtility.ValidateNoteStyle(full)));
			// Without allowPartial, indicator and color are both missing here, and indicator is
			// the one reported.
			Assert.Equal("'indicator' is missing or empty.", Error(NotesCoreUtility.ValidateNoteStyle(new NoteStyleDto { Highlight = NoteHighlight.None })));
			// In partial mode, missing fields are allowed, but a style with nothing set is
			// rejected under the name styleToApply.
			Assert.Null(Error(NotesCoreUtility.ValidateNoteStyle(new NoteStyleDto { Highlight = NoteHighlight.None }, allowPartial: true)));
			Assert.Equal("'styleToApply' must not be empty.", Error(NotesCoreUtility.ValidateNoteStyle(new NoteStyleDto(), allowPartial: true)));
			// Unknown colors are rejected by name even in partial mode.
			Assert.Equal("'color' 'Blue' is not supported.", Error(NotesCoreUtility.ValidateNoteStyle(new NoteStyleDto { Color = new NoteColor("Blue") }, allowPartial: true)));
			// A markupStyle and a custom highlight each require the other.
			Assert.Equal("'markupStyle' requires 'highlight' to be 'custom'.", Error(NotesCoreUtility.ValidateNoteStyle(new NoteStyleDto { MarkupStyle = "Star/Red" }, allowPartial: true)));
			Assert.Equal("'highlight' of 'custom' requires 'markupStyle' to be set.", Error(NotesCoreUtility.ValidateNoteStyle(new NoteStyleDto { Highlight = NoteHighlight.Custom }, allowPartial: true)));
			// A custom markup style needs two parts around a slash, so Star alone fails and
			// Star/Red passes.
			Assert.Equal("'markupStyle' is invalid: Star", Error(NotesCoreUtility.ValidateNoteStyle(new NoteStyleDto { Highlight = NoteHighlight.Custom, MarkupStyle = "Star" }, allowPartial: true)));
			Assert.Null(Error(NotesCoreUtility.ValidateNoteStyle(new NoteStyleDto { Highlight = NoteHighlight.Custom, MarkupStyle = "Star/Red" }, allowPartial: true)));
		}

		/// <summary>
		/// A markup style is a single name, or two non-empty parts split by one slash. In these
		/// verbatim strings, a doubled backslash before the slash is accepted while a single one is
		/// not. A trailing lone backslash and an empty string also fail.
		/// </summary>
		[Theory]
		[InlineData("A/B", true)]
		[InlineData(@"A\\/B", true)]
		[InlineData("BlueHighlighter", true)]
		[InlineData(@"A\/B", false)]
		[InlineData("A/B/C", false)]
		[InlineData("/B", false)]
		[InlineData("A/", false)]
		[InlineData(@"A/B\", false)]
		[InlineData("", false)]
		public void MarkupStylesAreIndicatorSlashColor(string markupStyle, bool isValid) =>
			Assert.Equal(isValid, NotesCoreUtility.IsValidMarkupStyle(markupStyle));

		[Fact]
		public void TagsPlacementsAndLabelsAreChecked()
		{
			Assert.Null(Error(NotesCoreUtility.ValidateNoteTag(Tag(new string('t', 100)))));
			// Tag text of 100 characters passes and 101 fails.
			Assert.Equal("'plain.text' length is greater than 100.", Error(NotesCoreUtility.ValidateNoteTag(Tag(new string('t', 101)))));
			Assert.Equal("Tag has missing or unsupported data.", Error(NotesCoreUtility.ValidateNoteTag(new NoteTagDto())));
			// A tag with its plain text set still fails when extra is present.
			Assert.Equal("'extra' must not be specified.", Error(NotesCoreUtility.ValidateNoteTag(new NoteTagDto { Plain = new NoteTagPlainDto { Text = "a" }, Extra = new JObject() })));

			// A rank of 0 is valid. The notebook ID must be non-empty, the rank must not be
			// negative and the indent must be present.
			Assert.Null(Error(NotesCoreUtility.ValidateNotePlacement(new NotePlacementDto { NotebookId = "n", Rank = 0, Indent = 0 })));
			Assert.Equal("'notebookId' is empty.", Error(NotesCoreUtility.ValidateNotePlacement(new NotePlacementDto { NotebookId = "", Rank = 0, Indent = 0 })));
			Assert.Equal("'rank' is negative.", Error(NotesCoreUtility.ValidateNotePlacement(new NotePlacementDto { NotebookId = "n", Rank = -1, Indent = 0 })));
			Assert.Equal("'indent' is missing.", Error(NotesCoreUtility.ValidateNotePlacement(new NotePlacementDto { NotebookId = "n", Rank = 1 })));

			Assert.Equal("'name' is missing or empty.", Error(NotesCoreUtility.ValidateNoteLabel(new NoteLabelDto())));
			// Attribute errors are indexed from zero and wrap the inner message, so attributes[1]
			// names the second attribute, which has no name.
			Assert.Equal("'attributes[1]' is invalid: 'name' is missing or empty.", Error(NotesCoreUtility.ValidateNoteLabel(
				new NoteLabelDto { Name = "l", Attributes = new[] { new NoteLabelAttributeDto { Name = "a" }, new NoteLabelAttributeDto() } })));
		}

		/// <summary>
		/// Which fields a caller may set depends on caller kind and on creating versus editing.
		/// Migrators may set id only on create. Importers may set created only on create and
		/// revision on edit. Modified, createdBy and role are refused in the cases shown, and
		/// placement must use the move operation except for a Migrator.
		/// </summary>
		[Theory]
		[InlineData(NotesApiCallerKind.Normal, true, "'id' cannot be set.", "Id")]
		[InlineData(NotesApiCallerKind.Migrator, false, "'id' cannot be set.", "Id")]
		[InlineData(NotesApiCallerKind.Migrator, true, null, "Id")]
		[InlineData(NotesApiCallerKind.Normal, true, "'revision' cannot be set.", "Revision")]
		[InlineData(NotesApiCallerKind.Importer, false, null, "Revision")]
		[InlineData(NotesApiCallerKind.Importer, true, null, "Created")]
		[InlineData(NotesApiCallerKind.Importer, false, "'created' cannot be set.", "Created")]
		[InlineData(NotesApiCallerKind.Normal, false, "'modified' must not be set.", "Modified")]
		[InlineData(NotesApiCallerKind.Importer, true, "'createdBy' cannot be set.", "CreatedBy")]
		[InlineData(NotesApiCallerKind.Importer, false, "'modifiedBy' cannot be set.", "ModifiedBy")]
		[InlineData(NotesApiCallerKind.Migrator, false, null, "ModifiedBy")]
		[InlineData(NotesApiCallerKind.Importer, true, "'placement' cannot be set; use the 'move' operation instead.", "Placement")]
		[InlineData(NotesApiCallerKind.Migrator, true, null, "Placement")]
		[InlineData(NotesApiCallerKind.Importer, false, "'importId' cannot be set.", "ImportId")]
		[InlineData(NotesApiCallerKind.Migrator, true, "'role' cannot be set.", "Role")]
		[InlineData(NotesApiCallerKind.Normal, false, "'isDeleted' is missing.", "IsDeleted")]
		public async Task NoteFieldsMaySetDependsOnCallerKind(NotesApiCallerKind callerKind, bool isCreating, string? error, string fieldName)
		{
			// Every field holds a valid value, so a failure can only come from the permission rule
			// for the named field. IsDeleted is left unset, which is why that row reports it as
			// missing.
			var note = new NoteDto
			{
				Id = "00112233445566778899aabbccddeeff",
				Revision = "r1",
				Created = "2024-01-02T03:04:05Z",
				Modified = "2024-01-02T03:04:05Z",
				CreatedBy = "12",
				ModifiedBy = "13",
				NoteKind = NoteKind.Text,
				Placement = new NotePlacementDto { NotebookId = "n", Rank = 1, Indent = 0 },
				ImportId = "import",
				Role = Role.Owner,
			};
			// On create, noteKind is always added because creation fails without it.
			var fields = new[] { new NoteField(fieldName) }.Concat(isCreating ? new[] { NoteField.NoteKind } : Array.Empty<NoteField>()).ToList();
			// The create path and the edit path both go through MapNoteOperationAsync, so the same
			// note checks both rules.
			Assert.Equal(error, Error(await MapNoteOperationAsync(new NoteOperationDto { Note = note, FieldsToSet = fields }, isCreating, callerKind)));
		}

		[Fact]
		public async Task NoteOperationsNeedConsistentParts()
		{
			// The ID must be lowercase hex without dashes, even for a Migrator allowed to set it.
			Assert.Equal("'id' must be a lowercase no-dash GUID.", await MapNoteError(new NoteDto { Id = "00112233445566778899AABBCCDDEEFF", NoteKind = NoteKind.Text }, NotesApiCallerKind.Migrator, NoteField.Id, NoteField.NoteKind));
			// A date without a time is not a valid created value.
			Assert.Equal("'created' is invalid.", await MapNoteError(new NoteDto { Created = "2024-01-02", NoteKind = NoteKind.Text }, NotesApiCallerKind.Importer, NoteField.Created, NoteField.NoteKind));
			// Account-style fields reject "0" and an empty string.
			Assert.Equal("'modifiedBy' is invalid.", await MapNoteError(new NoteDto { ModifiedBy = "0", NoteKind = NoteKind.Text }, NotesApiCallerKind.Migrator, NoteField.ModifiedBy, NoteField.NoteKind));
			Assert.Equal("'createdBy' is invalid.", await MapNoteError(new NoteDto { CreatedBy = "", NoteKind = NoteKind.Text }, NotesApiCallerKind.Migrator, NoteField.CreatedBy, NoteField.NoteKind));
			Assert.Equal("'importId' is invalid.", await MapNoteError(new NoteDto { ImportId = "", NoteKind = NoteKind.Text }, NotesApiCallerKind.Importer, NoteField.ImportId, NoteField.NoteKind));
			// With no fields to set, creating still demands noteKind.
			Assert.Equal("'noteKind' is missing.", await MapNoteError(new NoteDto(), NotesApiCallerKind.Normal));
			// An unknown note kind is echoed in the message.
			Assert.Equal("'noteKind' is invalid: Sketch", await MapNoteError(new NoteDto { NoteKind = new NoteKind("Sketch") }, NotesApiCallerKind.Normal, NoteField.NoteKind));
			Assert.Equal("'isDeleted' must not be true.", await MapNoteError(new NoteDto { IsDeleted = true, NoteKind = NoteKind.Text }, NotesApiCallerKind.Normal, NoteField.IsDeleted, NoteField.NoteKind));
			// Rich text that fails the content check is rejected for a Normal caller but accepted
			// from a Migrator, so the content check depends on caller kind.
			Assert.StartsWith("'content' is invalid: ", await MapNoteError(new NoteDto { Content = new NoteContentDto { RichText = "<p>" }, NoteKind = NoteKind.Text }, NotesApiCallerKind.Normal, NoteField.Content, NoteField.NoteKind));
			Assert.Null(await MapNoteError(new NoteDto { Content = new NoteContentDto { RichText = "<p>" }, NoteKind = NoteKind.Text }, NotesApiCallerKind.Migrator, NoteField.Content, NoteField.NoteKind));
			// Tag errors are indexed and wrap the tag's own message.
			Assert.Equal("'tags[0]' is invalid: Tag has missing or unsupported data.", await MapNoteError(new NoteDto { Tags = new[] { new NoteTagDto() }, NoteKind = NoteKind.Text }, NotesApiCallerKind.Normal, NoteField.Tags, NoteField.NoteKind));

			// Note and fieldsToSet each require the other.
			Assert.Equal("Operation with 'note' requires 'fieldsToSet'.", Error(await MapNoteOperationAsync(new NoteOperationDto { Note = new NoteDto() }, false, NotesApiCallerKind.Normal)));
			Assert.Equal("Operation with 'fieldsToSet' requires 'note'.", Error(await MapNoteOperationAsync(new NoteOperationDto { FieldsToSet = new[] { NoteField.Tags } }, false, NotesApiCallerKind.Normal)));
			// An edit whose only part is an empty tagsToAdd array is reported as unsupported.
			Assert.Equal("Operation not supported.", Error(await MapNoteOperationAsync(new NoteOperationDto { TagsToAdd = Array.Empty<NoteTagDto>() }, false, NotesApiCallerKind.Normal)));
			Assert.Equal("'anchorsToRemove[0]' is invalid: Anchor has missing or unsupported data.", Error(await MapNoteOperationAsync(new NoteOperationDto { AnchorsToRemove = new[] { new NoteAnchorDto() } }, false, NotesApiCallerKind.Normal)));
			// The style is checked in partial mode, and its message is wrapped under 'style'.
			Assert.Equal("'style' is invalid: 'styleToApply' must not be empty.", Error(await MapNoteOperationAsync(new NoteOperationDto { StyleToApply = new NoteStyleDto() }, false, NotesApiCallerKind.Normal)));
			// A move naming both the start and a note to follow fails.
			Assert.StartsWith("Note move operation must specify exactly one target", Error(await MapNoteOperationAsync(new NoteOperationDto { Move = new NoteMoveOperationDto { ToStart = true, AfterNoteId = "n" } }, false, NotesApiCallerKind.Normal)));

			// An empty operations array still counts as present, so the request has both notes and
			// operations.
			var both = await NotesCoreUtility.MapCreateNotesRequestAsync(new CreateNotesRequestDto { Notes = new[] { new NoteDto() }, Operations = new NoteOperationDto[0] }, NotesApiCallerKind.Normal, s_digitalLibrary, CancellationToken.None);
			Assert.Equal("Both 'notes' and 'operations' cannot be used in the same request.", Error(both));
			var plain = await NotesCoreUtility.MapCreateNotesRequestAsync(new CreateNotesRequestDto { Notes = new[] { new NoteDto { NoteKind = NoteKind.Text, Tags = new[] { Tag("a") } } } }, NotesApiCallerKind.Normal, s_digitalLibrary, CancellationToken.None);
			// A plain note's fields to set come from its populated properties. They are sorted so
			// the check does not depend on the mapper's order.
			Assert.Equal(new[] { NoteField.NoteKind, NoteField.Tags }, plain.Value.requests[0].FieldsToSet.OrderBy(x => x.Value));
		}

		[Fact]
		public async Task NotebookOperationsDependOnCallerKind()
		{
			// Create wraps one notebook operation with the given fields.
			string Create(NotesApiCallerKind callerKind, NotebookDto notebook, params NotebookField[] fields) =>
				Error(NotesCoreUtility.MapCreateNotebooksRequest(new CreateNotebooksRequestDto { Operations = new[] { new NotebookOperationDto { Notebook = notebook, FieldsToSet = fields } } }, callerKind));
			// Edit targets a single notebook ID.
			async Task<string> Edit(NotesApiCallerKind callerKind, NotebookOperationDto operation) =>
				Error(await NotesCoreUtility.MapEditNotebooksRequestAsync(new EditNotebooksRequestDto { Ids = new[] { "n" }, Operation = operation }, callerKind, CancellationToken.None));

			var id = new NotebookDto { Id = "00112233445566778899aabbccddeeff" };
			// Only the Migrator may set the notebook id.
			Assert.Equal("'id' cannot be set.", Create(NotesApiCallerKind.Importer, id, NotebookField.Id));
			Assert.Null(Create(NotesApiCallerKind.Migrator, id, NotebookField.Id));
			Assert.Equal("'revision' cannot be set.", Create(NotesApiCallerKind.Normal, new NotebookDto { Revision = "r" }, NotebookField.Revision));
			Assert.Equal("'created' cannot be set.", await Edit(NotesApiCallerKind.Importer, new NotebookOperationDto { Notebook = new NotebookDto { Created = "2024-01-02T03:04:05Z" }, FieldsToSet = new[] { NotebookField.Created } }));
			Assert.Equal("'title' is missing.", Create(NotesApiCallerKind.Normal, new NotebookDto(), NotebookField.Title));
			// The title must be present but may be empty, up to 1024 characters.
			Assert.Null(Create(NotesApiCallerKind.Normal, new NotebookDto { Title = "" }, NotebookField.Title));
			Assert.Equal("'title' is too long (maximum length 1024).", Create(NotesApiCallerKind.Normal, new NotebookDto { Title = new string('t', 1025) }, NotebookField.Title));
			// noteCount and documentId are refused even for a Migrator.
			Assert.Equal("'noteCount' cannot be set.", Create(NotesApiCallerKind.Migrator, new NotebookDto(), NotebookField.NoteCount));
			Assert.Equal("'documentId' cannot be set.", Create(NotesApiCallerKind.Migrator, new NotebookDto(), NotebookField.DocumentId));
			Assert.Equal("'isDeleted' must not be true.", Create(NotesApiCallerKind.Normal, new NotebookDto { IsDeleted = true }, NotebookField.IsDeleted));
			// An operation with nothing set is unsupported.
			Assert.Equal("Operation not supported.", await Edit(NotesApiCallerKind.Migrator, new NotebookOperationDto()));
			Assert.Equal("Operation with 'fieldsToSet' requires 'notebook'.", await Edit(NotesApiCallerKind.Normal, new NotebookOperationDto { FieldsToSet = new NotebookField[0] }));
			// An empty notebooks array is reported as the required field missing.
			Assert.Equal("The request field 'notebooks' is required.", Error(NotesCoreUtility.MapCreateNotebooksRequest(new CreateNotebooksRequestDto { Notebooks = new NotebookDto[0] }, NotesApiCallerKind.Normal)));
		}

		[Fact]
		public void FiltersTakeOneValidValue()
		{
			// Values is passed only when non-empty, so an empty params list leaves it null.
			NotesFilter Filter(NoteFacetField field, string value = null, params string[] values) =>
				NotesFilter.TryCreate(new NoteFacetFilterDto { Field = field, Value = value, Values = values.Length == 0 ? null : values }).Value;
			string FilterError(NoteFacetFilterDto filter) => Error(NotesFilter.TryCreate(filter));

			Assert.Equal("Missing filter field.", FilterError(new NoteFacetFilterDto { Value = "a" }));
			// An empty values array counts as no value.
			Assert.Equal("Missing value for filter field 'Tag'.", FilterError(new NoteFacetFilterDto { Field = NoteFacetField.Tag, Values = new string[0] }));
			Assert.Equal("Has both value and values for filter field 'Tag'.", FilterError(new NoteFacetFilterDto { Field = NoteFacetField.Tag, Value = "a", Values = new[] { "a" } }));
			// Tag takes one value, but a single entry in values is accepted.
			Assert.Equal("Multiple values not supported for 'Tag'.", FilterError(new NoteFacetFilterDto { Field = NoteFacetField.Tag, Values = new[] { "a", "b" } }));
			Assert.Equal("Filter has invalid value: Sketch", FilterError(new NoteFacetFilterDto { Field = NoteFacetField.NoteKind, Value = "Sketch" }));
			// A whitespace-only tag is rejected, while the notebook filter below keeps a single
			// space as its ID, so the blank check differs by field.
			Assert.Equal("Filter has invalid value.", FilterError(new NoteFacetFilterDto { Field = NoteFacetField.Tag, Value = " " }));
			// One empty entry among several values fails the whole filter.
			Assert.Equal("Filter has invalid value.", FilterError(new NoteFacetFilterDto { Field = NoteFacetField.AnchorGuideSection, Values = new[] { "a", "" } }));
			Assert.Equal("Unknown filter field 'Color'.", FilterError(new NoteFacetFilterDto { Field = new NoteFacetField("Color"), Value = "a" }));

			Assert.Equal("tag", Filter(NoteFacetField.Tag, null, "tag").Tag);
			// Guide sections accept several values.
			Assert.Equal(new[] { "a", "b" }, Filter(NoteFacetField.AnchorGuideSection, null, "a", "b").AnchorGuideSections);
			// The data type filter drops the version suffix after the plus sign.
			Assert.Equal("bible", Filter(NoteFacetField.AnchorDataType, "bible+lxx").AnchorDataType);
			Assert.Equal(" ", Filter(NoteFacetField.Notebook, " ").NotebookId);
			Assert.Equal(DateFacet.Today, Filter(NoteFacetField.Modified, "Today").ModifiedDateFacet);
			Assert.Equal(NoteKind.Text, Filter(NoteFacetField.NoteKind, "Text").NoteKind);

			// Merging two date facets keeps the narrower one. When one side is null, the other is
			// returned.
			Assert.Equal(DateFacet.Last7Days, NotesFilter.MergeDateFacets(DateFacet.Last7Days, DateFacet.Last30Days));
			Assert.Equal(DateFacet.Today, NotesFilter.MergeDateFacets(DateFacet.Last30Days, DateFacet.Today));
			Assert.Equal(DateFacet.Last14Days, NotesFilter.MergeDateFacets(null, DateFacet.Last14Days));
			Assert.Null(NotesFilter.MergeDateFacets(null, null));
		}

		[Fact]
		public void FacetRequestsNeedAFacetableFieldAndAPositiveLimit()
		{
			// Tag facets default to a limit of 10 terms.
			Assert.Equal(10, NotesFacetRequest.TryCreate(new NoteFacetRequestDto { Field = NoteFacetField.Tag }).Value.TagTermLimit);
			var created = NotesFacetRequest.TryCreate(new NoteFacetRequestDto { Field = NoteFacetField.Created, TermLimit = 3 }).Value;
			// Only the requested field's limit is set, and the others stay null.
			Assert.Equal((3, null, null), (created.CreatedTermLimit, created.ModifiedTermLimit, created.TagTermLimit));
			// A term limit of zero is invalid.
			Assert.Equal("Invalid termLimit for field 'Tag'.", Error(NotesFacetRequest.TryCreate(new NoteFacetRequestDto { Field = NoteFacetField.Tag, TermLimit = 0 })));
			// A missing field uses the same message as filters.
			Assert.Equal("Missing filter field.", Error(NotesFacetRequest.TryCreate(new NoteFacetRequestDto())));
			// Workflow keys cannot be faceted.
			Assert.Equal("Field 'AnchorWorkflowKey' not supported for faceting.", Error(NotesFacetRequest.TryCreate(new NoteFacetRequestDto { Field = NoteFacetField.AnchorWorkflowKey })));
		}

		[Fact]
		public void UpdatesRemoveBeforeTheyAddAndSkipDuplicates()
		{
			var a = Tag("a");
			var b = Tag("b");
			var tags = new List<NoteTagDto> { a, b, Tag("a") };
			// Removal comes first and takes a once, so the second a stays. The two c tags are
			// added once, and b, already present, is not added again.
			Assert.Equal(new[] { "b", "a", "c" }, NotesCoreUtility.UpdateTags(tags, new[] { Tag("c"), Tag("c"), Tag("b") }, new[] { Tag("a") }).Select(x => x.Plain.Text));
			// A null list acts as empty. Adding and removing the same tag keeps it, because
			// removal runs before adding.
			Assert.Equal(new[] { "a" }, NotesCoreUtility.UpdateTags(null, new[] { Tag("a") }, new[] { Tag("a") }).Select(x => x.Plain.Text));
			// The input list still holds its three tags afterward.
			Assert.Equal(3, tags.Count);

			var anchor = new NoteAnchorDto { Reference = new NoteAnchorReferenceDto { Raw = "bible.1" } };
			// The anchor to remove is a separate instance with the same raw reference, and it
			// still removes the original.
			var anchors = NotesCoreUtility.UpdateAnchors(new[] { anchor }, new[] { new NoteAnchorDto { Reference = new NoteAnchorReferenceDto { Raw = "bible.2" } } }, new[] { new NoteAnchorDto { Reference = new NoteAnchorReferenceDto { Raw = "bible.1" } } });
			Assert.Equal("bible.2", anchors.Single().Reference.Raw);

			var style = NotesCoreUtility.UpdateStyle(new NoteStyleDto { Color = new NoteColor("Blue"), MarkupStyle = "A/B" }, new NoteStyleDto { Highlight = NoteHighlight.Custom });
			// The update sets only highlight, keeps the color and markup style, and fills the
			// missing indicator with the default.
			Assert.Equal((NotesApiUtility.DefaultNoteIndicator, new NoteColor("Blue"), NoteHighlight.Custom, "A/B"), (style.Indicator.Value, style.Color.Value, style.Highlight.Value, style.MarkupStyle));
			// Starting from no style, the result has no markup style.
			Assert.Null(NotesCoreUtility.UpdateStyle(null, new NoteStyleDto { Color = NoteColor.Yellow }).MarkupStyle);
		}

		private static NoteTagDto Tag(string text) => new NoteTagDto { Plain = new NoteTagPlainDto { Text = text } };

		/// <summary>
		/// Success maps to null, so a null expectation means the call passed.
		/// </summary>
		private static string Error(ServiceResult result) => result.IsFailure ? result.Error.Message : null;

		/// <summary>
		/// Creating wraps one operation in a create request. Editing applies it to the single ID
		/// "n". The two mappers take the digital library and caller kind in different orders.
		/// </summary>
		private static async Task<ServiceResult> MapNoteOperationAsync(NoteOperationDto operation, bool isCreating, NotesApiCallerKind callerKind) => isCreating ?
			await NotesCoreUtility.MapCreateNotesRequestAsync(new CreateNotesRequestDto { Operations = new[] { operation } }, callerKind, s_digitalLibrary, CancellationToken.None) :
			await NotesCoreUtility.MapEditNotesRequestAsync(new EditNotesRequestDto { Ids = new[] { "n" }, Operation = operation }, s_digitalLibrary, callerKind, CancellationToken.None);

		/// <summary>
		/// This helper always takes the create path.
		/// </summary>
		private static async Task<string> MapNoteError(NoteDto note, NotesApiCallerKind callerKind, params NoteField[] fields) =>
			Error(await MapNoteOperationAsync(new NoteOperationDto { Note = note, FieldsToSet = fields }, true, callerKind));

		/// <summary>
		/// One service instance is shared by every test in the class.
		/// </summary>
		private static readonly InMemoryDigitalLibraryService s_digitalLibrary = new InMemoryDigitalLibraryService();
	}
}
