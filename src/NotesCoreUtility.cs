/*
 * Checks and converts the requests of a notes and notebooks service into internal request objects,
 * and holds the small helpers that those paths share. Create and edit calls go from a Map…Request
 * method to a per-operation mapper, which runs the Validate… methods and wraps each nested error
 * message with the path of the failing field. The caller kind (migrator, importer or other)
 * decides which fields a request may set and whether rich text is checked by the digital library
 * service. Facet results are labelled by starting several lookups at once, waiting for all of them
 * and then filtering each term list against folded find text. Text folding, ID and token encoding,
 * anchor and tag merging and role mapping are static helpers that keep no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Facility.Core;
using Torbevex.NotesApi.v1;
using Libronix.Globalization;
using Libronix.Utility;
using Libronix.Utility.Invariant;
using Libronix.Utility.Logging;
using Newtonsoft.Json.Linq;

namespace Torbevex.NotesApi.Core
{
	/// <summary>
	/// Shared functionality for Notes API.
	/// </summary>
	public static class NotesCoreUtility
	{
		/// <summary>
		/// These milestone items are old.
		/// </summary>
		public static readonly IReadOnlyList<string> IgnoredMilestoneDataTypeNames = ListUtility.AsReadOnly(new[]
		{
			"biblio",
			"bhscapp",
			"bhqcapp+ap",
			"bhqcapp+mm",
			"na27capp",
		});

		/// <summary>
		/// These are the data types used by default for Bible queries.
		/// They should match the data types in the default workspace "Bible versions (core)".
		/// </summary>
		public static readonly IReadOnlyList<string> DefaultBibleDataTypeNames = ListUtility.AsReadOnly(new[]
		{
			"bible+nrsv",
			"bible+lxx",
			"bible+vul",
			"bible+cap",
			"bible+dssb",
			"bible+pesh",
			"bible+vpee",
			"bible+ceb",
		});

		/// <summary>
		/// Creates a random ID/token.
		/// </summary>
		public static string CreateGuidString() => GuidUtility.ToLowerNoDashString(Guid.NewGuid());

		/// <summary>
		/// Creates a document ID from a notebook's external ID.
		/// </summary>
		public static Guid CreateDocumentIdFromExternalId(string externalId) => ReverseGuid(GuidUtility.FromLowerNoDashString(externalId));

		/// <summary>
		/// Creates an external ID from a notebook's document ID.
		/// </summary>
		public static string CreateExternalIdFromDocumentId(Guid documentId) => GuidUtility.ToLowerNoDashString(ReverseGuid(documentId));

		/// <summary>
		/// Reverses all 16 bytes of the GUID's byte-array form. Doing this twice gives back the
		/// original GUID, so the two ID helpers above are exact inverses of each other.
		/// </summary>
		private static Guid ReverseGuid(Guid guid)
		{
			var bytes = guid.ToByteArray();
			Array.Reverse(bytes);
			return new Guid(bytes);
		}

		/// <summary>
		/// Encodes a token as base-64 without the trailing padding.
		/// </summary>
		public static string EncodeToken(string value)
		{
			// A null or empty token is returned unchanged rather than encoded, so null stays null.
			if (string.IsNullOrEmpty(value))
				return value;

			byte[] source = Encoding.UTF8.GetBytes(value);
			// Base-64 pads its output to a multiple of 4 characters. A 2-byte value gives 4
			// characters ending in one '=', and trimming leaves 3 characters; TryDecodeToken adds
			// the padding back.
			return Convert.ToBase64String(source).TrimEnd('=');
		}

		/// <summary>
		/// Converts a string encoded with EncodeToken back to its original value;
		/// returns null if the string is in an invalid format.
		/// </summary>
		public static string TryDecodeToken(string value)
		{
			// Null and empty return as they came, matching EncodeToken, so the round trip holds
			// for them too.
			if (string.IsNullOrEmpty(value))
				return value;

			byte[] source;
			try
			{
				// The padding count is (4 - length % 4) % 4. A 3-character token gets 1 '=', a
				// 4-character token gets 0, and a 2-character token gets 2. A length of 1 mod 4
				// gets 3 '=' characters, which is never valid base-64, so it throws and ends in
				// null.
				source = Convert.FromBase64String(value + new string('=', (4 - (value.Length % 4)) % 4));
			}
			catch (FormatException)
			{
				// Malformed input is reported as null, not as an exception, so the caller only has
				// to check for null.
				return null;
			}

			// The bytes are read back as UTF-8, the encoding EncodeToken used to write them.
			return Encoding.UTF8.GetString(source, 0, source.Length);
		}

		/// <summary>
		/// Gets the asset data type name for the specified Bible book number.
		/// </summary>
		/// <param name="bookNumber">The Libronix.Digital Bible book number.</param>
		public static string GetBibleDataTypeNameForBibleBook(int bookNumber)
		{
			// Maps a book number to a data type name. Every name returned here is also in
			// DefaultBibleDataTypeNames, so the result is always one of the default Bible query
			// types. For example, 60 gives "bible+vul" and 98 gives "bible+vpee".
			switch (bookNumber)
			{
			case 58:
			case 59:
				return "bible+lxx";
			case 60:
				return "bible+vul";
			case 88:
			case 99:
			case 100:
				return "bible+cap";
			case 89:
			case 90:
			case 91:
			case 92:
			case 93:
			case 94:
			case 101:
				return "bible+dssb";
			case 95:
			case 96:
			case 97:
				return "bible+pesh";
			case 98:
				return "bible+vpee";
			case 102:
			case 103:
				return "bible+ceb";
			// Any book number not listed above, including zero and negatives, falls back to
			// "bible+nrsv".
			default:
				return "bible+nrsv";
			}
		}

		/// <summary>
		/// Validates rich text content.
		/// </summary>
		public static async Task<ServiceResult> ValidateNoteContentAsync(NoteContentDto content, INotesDigitalLibraryService digitalLibraryService, NotesApiCallerKind callerKind, CancellationToken cancellationToken)
		{
			// validate using ServiceResult to communicate to multiple callers (Facility, JSON/RPC, legacy extension)

			if (content.RichText == null)
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'richText' is missing."));

			// Migrator callers skip the rich-text check by the digital library service. Every
			// other caller kind has its XML checked, and that check's failure is returned as it
			// came.
			if (callerKind != NotesApiCallerKind.Migrator)
			{
				var validateResult = await digitalLibraryService.ValidateRichTextXmlAsync(content.RichText, cancellationToken).ConfigureAwait(false);
				if (validateResult.IsFailure)
					return validateResult.AsFailure();
			}

			return ServiceResult.Success();
		}

		/// <summary>
		/// Validates a note style.
		/// </summary>
		public static ServiceResult ValidateNoteStyle(NoteStyleDto style, bool allowPartial = false)
		{
			// validate using ServiceResult to communicate to multiple callers (Facility, JSON/RPC, legacy extension)

			bool isEmpty = true;

			// The Indicator property is missing when it is null. In partial mode (used for
			// styleToApply) a missing indicator is allowed and leaves isEmpty unchanged. In full
			// mode it is an error.
			if (string.IsNullOrEmpty(style.Indicator?.ToString()))
			{
				if (!allowPartial || style.Indicator != null)
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'indicator' is missing or empty."));
			}
			else if (!style.Indicator!.Value.IsDefined())
			{
				// IsDefined rejects enum values that were cast from numbers outside the declared
				// members, so a value that parsed is still checked against the enum.
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest(string.Format("'indicator' '{0}' is not supported.", style.Indicator)));
			}
			else
			{
				// isEmpty is cleared as soon as any property is present. It stays true only when
				// nothing at all was supplied.
				isEmpty = false;
			}

			// Color follows the same missing/partial/undefined rules as Indicator.
			if (string.IsNullOrEmpty(style.Color?.ToString()))
			{
				if (!allowPartial || style.Color != null)
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'color' is missing or empty."));
			}
			else if (!style.Color!.Value.IsDefined())
			{
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest(string.Format("'color' '{0}' is not supported.", style.Color)));
			}
			else
			{
				isEmpty = false;
			}

			if (string.IsNullOrEmpty(style.Highlight?.ToString()))
			{
				if (!allowPartial || style.Highlight != null)
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'highlight' is missing or empty."));
			}
			else if (!style.Highlight!.Value.IsDefined())
			{
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest(string.Format("'highlight' '{0}' is not supported.", style.Highlight)));
			}
			else
			{
				isEmpty = false;
			}

			// A markup style is allowed only together with a Custom highlight. In partial mode
			// this means a styleToApply with a markupStyle but no highlight fails, because a null
			// Highlight is not Custom. The empty check comes before IsValidMarkupStyle so that the
			// empty case gets its own message.
			if (style.MarkupStyle != null)
			{
				if (style.Highlight != NoteHighlight.Custom)
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'markupStyle' requires 'highlight' to be 'custom'."));
				if (style.MarkupStyle.Length == 0)
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'markupStyle' is empty."));
				if (!IsValidMarkupStyle(style.MarkupStyle))
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'markupStyle' is invalid: " + style.MarkupStyle));
				isEmpty = false;
			}
			else if (style.Highlight == NoteHighlight.Custom)
			{
				// The reverse rule: a Custom highlight with no markup style is rejected, so Custom
				// and MarkupStyle are always either both present or both absent.
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'highlight' of 'custom' requires 'markupStyle' to be set."));
			}

			// ensure at least one property is present if this style is to be applied
			if (isEmpty)
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'styleToApply' must not be empty."));

			return ServiceResult.Success();
		}

		/// <summary>
		/// Determines whether markup style is valid.
		/// </summary>
		public static bool IsValidMarkupStyle(string markupStyle)
		{
			// Accepts 1 to 180 characters. The length check runs before the name lookup, so even a
			// system style name must fit this range.
			if (markupStyle.Length == 0 || markupStyle.Length > 180)
				return false;

			// allow name used for Libronix.Digital built-in styles
			if (s_systemStyleNames.Contains(markupStyle))
				return true;

			// syntax is indicator/color with escape support (like file system path)
			bool isEscaped = false;
			// slashCount counts unescaped '/' characters. indicatorLength and colorLength count
			// the unescaped, non-slash characters before and after the first slash.
			int slashCount = 0;
			int indicatorLength = 0;
			int colorLength = 0;
			foreach (char ch in markupStyle)
			{
				// The character after a backslash is consumed without being counted anywhere.
				// Neither the backslash nor the escaped character adds to either length. So "\a/b"
				// has an indicator length of 0 and is invalid, while "a\/b/c" has an indicator of
				// "a" plus "b", a length of 2.
				if (isEscaped)
				{
					isEscaped = false;
				}
				else if (ch == '\\')
				{
					isEscaped = true;
				}
				else if (ch == '/')
				{
					slashCount++;
				}
				else if (slashCount == 0)
				{
					indicatorLength++;
				}
				else if (slashCount == 1)
				{
					colorLength++;
				}
			}

			// Valid only with exactly one unescaped slash, something on both sides and no dangling
			// backslash. "Box/Red" passes (3 and 3). "a/b/c" fails with 2 slashes, "Box/" fails
			// with a color length of 0, and "Box/Red\" fails because it ends escaped.
			return !isEscaped && slashCount == 1 &&
				indicatorLength != 0 &&
				colorLength != 0;
		}

		/// <summary>
		/// Gets the internal note style name given the newer highlight/markup style fields.
		/// </summary>
		public static string GetInternalNoteStyleName(NoteHighlight highlight, string markupStyle)
		{
			// must not contain '-' character since that gets interpreted specially for search of note style name
			string noteStyleName = highlight.ToString();
			// Only Custom carries the markup style. With markupStyle "Box/Red", Custom becomes
			// "Custom:Box/Red", while any other highlight is just its enum name.
			if (highlight == NoteHighlight.Custom)
				noteStyleName += ":" + markupStyle;
			return noteStyleName;
		}

		/// <summary>
		/// Validates a note anchor.
		/// </summary>
		public static ServiceResult ValidateNoteAnchor(NoteAnchorDto anchor)
		{
			// validate using ServiceResult to communicate to multiple callers (Facility, JSON/RPC, legacy extension)

			if (anchor.Extra != null)
				return ServiceResult.Failure(SyncErrors.CreateInvalidItem("'extra' must not be specified."));

			// Each kind of anchor data present adds one. The checks at the end need exactly one
			// kind, so an anchor with both a reference and a headword fails even if each part is
			// valid.
			int anchorCount = 0;
			if (anchor.Reference != null)
			{
				if (string.IsNullOrEmpty(anchor.Reference.Raw))
					return ServiceResult.Failure(SyncErrors.CreateInvalidItem("'reference.raw' is missing or empty."));
				anchorCount++;
			}
			if (anchor.Headword != null)
			{
				if (string.IsNullOrEmpty(anchor.Headword.Text))
					return ServiceResult.Failure(SyncErrors.CreateInvalidItem("'headword.text' is missing or empty."));

				if (anchor.Headword.Language == null)
					return ServiceResult.Failure(SyncErrors.CreateInvalidItem("'headword.language' is missing."));

				// The headword language may be at most c_maximumLanguageNameLength (10)
				// characters. An empty language passes here, because only null is rejected.
				if (anchor.Headword.Language.Length > c_maximumLanguageNameLength)
					return ServiceResult.Failure(SyncErrors.CreateInvalidItem(string.Format("'headword.language' length is greater than {0}.", c_maximumLanguageNameLength)));

				anchorCount++;
			}

			if (anchor.TextRange != null)
			{
				if (string.IsNullOrEmpty(anchor.TextRange.ResourceId))
					return ServiceResult.Failure(SyncErrors.CreateInvalidItem("'textRange.resourceId' is missing or empty."));

				// A text range has one of two forms. A non-null version needs offset and length
				// and forbids saved. Without a version, a non-empty saved value is needed and
				// offset and length are forbidden. An empty version string fails at once rather
				// than falling through to the saved form.
				if (anchor.TextRange.Version != null)
				{
					if (string.IsNullOrEmpty(anchor.TextRange.Version))
						return ServiceResult.Failure(SyncErrors.CreateInvalidItem("'textRange.version' is missing or empty."));
					if (anchor.TextRange.Offset == null)
						return ServiceResult.Failure(SyncErrors.CreateInvalidItem("'textRange.offset' is missing."));
					if (anchor.TextRange.Length == null)
						return ServiceResult.Failure(SyncErrors.CreateInvalidItem("'textRange.length' is missing."));
					if (anchor.TextRange.Saved != null)
						return ServiceResult.Failure(SyncErrors.CreateInvalidItem("'textRange.saved' cannot be used with 'textRange.version'."));
				}
				else
				{
					if (string.IsNullOrEmpty(anchor.TextRange.Saved))
						return ServiceResult.Failure(SyncErrors.CreateInvalidItem("'textRange.saved' is missing or empty."));
					if (anchor.TextRange.Offset != null)
						return ServiceResult.Failure(SyncErrors.CreateInvalidItem("'textRange.offset' cannot be used with 'textRange.saved'."));
					if (anchor.TextRange.Length != null)
						return ServiceResult.Failure(SyncErrors.CreateInvalidItem("'textRange.length' cannot be used with 'textRange.saved'."));
				}

				// Lookup is filled by the server through ApplyTextRangeLookupsForNotes, so callers
				// may not supply it.
				if (anchor.TextRange.Lookup != null)
					return ServiceResult.Failure(SyncErrors.CreateInvalidItem("'textRange.lookup' must not be specified."));

				anchorCount++;
			}

			if (anchor.Wikipedia != null)
			{
				if (string.IsNullOrEmpty(anchor.Wikipedia.Id))
					return ServiceResult.Failure(SyncErrors.CreateInvalidItem("'wikipedia.id' is missing or empty."));
				if (string.IsNullOrEmpty(anchor.Wikipedia.Version))
					return ServiceResult.Failure(SyncErrors.CreateInvalidItem("'wikipedia.version' is missing or empty."));
				if (anchor.Wikipedia.Offset == null)
					return ServiceResult.Failure(SyncErrors.CreateInvalidItem("'wikipedia.offset' is missing."));
				if (anchor.Wikipedia.Length == null)
					return ServiceResult.Failure(SyncErrors.CreateInvalidItem("'wikipedia.length' is missing."));

				anchorCount++;
			}

			if (anchor.Workflow != null)
			{
				if (string.IsNullOrEmpty(anchor.Workflow.TemplateId))
					return ServiceResult.Failure(SyncErrors.CreateInvalidItem("'workflow.templateId' is missing or empty."));
				if (string.IsNullOrEmpty(anchor.Workflow.WorkflowKey))
					return ServiceResult.Failure(SyncErrors.CreateInvalidItem("'workflow.workflowKey' is missing or empty."));
				if (string.IsNullOrEmpty(anchor.Workflow.ResponseId))
					return ServiceResult.Failure(SyncErrors.CreateInvalidItem("'workflow.responseId' is missing or empty."));

				// Fixed length limits: templateId up to 48, workflowKey up to 191 and responseId
				// up to 50 characters. They run only after all three were found non-empty.
				if (anchor.Workflow.TemplateId.Length > 48)
					return ServiceResult.Failure(SyncErrors.CreateInvalidItem(string.Format("'workflow.templateId' length is greater than {0}", 48)));
				if (anchor.Workflow.WorkflowKey.Length > 191)
					return ServiceResult.Failure(SyncErrors.CreateInvalidItem(string.Format("'workflow.workflowKey' length is greater than {0}", 191)));
				if (anchor.Workflow.ResponseId.Length > 50)
					return ServiceResult.Failure(SyncErrors.CreateInvalidItem(string.Format("'workflow.responseId' length is greater than {0}", 50)));

				anchorCount++;
			}

			if (anchor.Guide != null)
			{
				if (string.IsNullOrEmpty(anchor.Guide.Section))
					return ServiceResult.Failure(SyncErrors.CreateInvalidItem("'guide.section' is missing or empty."));
				if (anchor.Guide.Section.Length > 50)
					return ServiceResult.Failure(SyncErrors.CreateInvalidItem(string.Format("'guide.section' length is greater than {0}", 50)));
				// The guide info collection must exist and hold at least one entry. Its contents
				// are not checked here.
				if (anchor.Guide.Info == null || anchor.Guide.Info.Count == 0)
					return ServiceResult.Failure(SyncErrors.CreateInvalidItem("'guide.info' is missing or empty."));

				anchorCount++;
			}

			// Zero means either no anchor kind was set or the caller sent a kind this code does
			// not recognise. Both are reported with the same error.
			if (anchorCount == 0)
				return ServiceResult.Failure(SyncErrors.CreateInvalidItem("Anchor has missing or unsupported data."));

			if (anchorCount > 1)
				return ServiceResult.Failure(SyncErrors.CreateInvalidItem("Anchor has multiple kinds of data."));

			return ServiceResult.Success();
		}

		/// <summary>
		/// Validates a note tag.
		/// </summary>
		public static ServiceResult ValidateNoteTag(NoteTagDto tag)
		{
			// validate using ServiceResult to communicate to multiple callers (Facility, JSON/RPC, legacy extension)

			if (tag.Extra != null)
				return ServiceResult.Failure(SyncErrors.CreateInvalidItem("'extra' must not be specified."));

			// Tags use the same count-the-kinds pattern as anchors. Plain text, at most
			// c_maximumTagLength (100) characters, is the only kind checked here.
			int tagCount = 0;
			if (tag.Plain != null)
			{
				if (string.IsNullOrEmpty(tag.Plain.Text))
					return ServiceResult.Failure(SyncErrors.CreateInvalidItem("'plain.text' is missing or empty."));

				if (tag.Plain.Text.Length > c_maximumTagLength)
					return ServiceResult.Failure(SyncErrors.CreateInvalidItem(string.Format("'plain.text' length is greater than {0}.", c_maximumTagLength)));

				tagCount++;
			}

			if (tagCount == 0)
				return ServiceResult.Failure(SyncErrors.CreateInvalidItem("Tag has missing or unsupported data."));

			if (tagCount > 1)
				return ServiceResult.Failure(SyncErrors.CreateInvalidItem("Tag has multiple kinds of data."));

			return ServiceResult.Success();
		}

		/// <summary>
		/// Validates a note placement.
		/// </summary>
		public static ServiceResult ValidateNotePlacement(NotePlacementDto placement)
		{
			// validate using ServiceResult to communicate to multiple callers (Facility, JSON/RPC, legacy extension)

			if (placement.NotebookId == null)
				return ServiceResult.Failure(SyncErrors.CreateInvalidItem("'notebookId' is missing."));
			// A null notebookId and an empty one get different messages. Both are rejected.
			if (placement.NotebookId.Length == 0)
				return ServiceResult.Failure(SyncErrors.CreateInvalidItem("'notebookId' is empty."));
			if (placement.Rank == null)
				return ServiceResult.Failure(SyncErrors.CreateInvalidItem("'rank' is missing."));
			// Rank and indent must be present and may be zero. Only negative values are rejected.
			if (placement.Rank.Value < 0)
				return ServiceResult.Failure(SyncErrors.CreateInvalidItem("'rank' is negative."));
			if (placement.Indent == null)
				return ServiceResult.Failure(SyncErrors.CreateInvalidItem("'indent' is missing."));
			if (placement.Indent.Value < 0)
				return ServiceResult.Failure(SyncErrors.CreateInvalidItem("'indent' is negative."));

			return ServiceResult.Success();
		}

		/// <summary>
		/// Validates a note label.
		/// </summary>
		public static ServiceResult ValidateNoteLabel(NoteLabelDto label)
		{
			// validate using ServiceResult to communicate to multiple callers (Facility, JSON/RPC, legacy extension)

			if (string.IsNullOrEmpty(label.Name))
				return ServiceResult.Failure(SyncErrors.CreateInvalidItem("'name' is missing or empty."));

			if (label.Attributes != null)
			{
				for (int index = 0; index < label.Attributes.Count; index++)
				{
					// Each attribute error is given its index, for example "'attributes[1]' is
					// invalid: 'name' is missing or empty.". Checking stops at the first bad
					// attribute.
					var validateResult = validateNoteLabelAttribute(label.Attributes[index]);
					if (validateResult.IsFailure)
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest(string.Format("'attributes[{0}]' is invalid: ", index) + validateResult.Error.Message));
				}
			}

			return ServiceResult.Success();

			// Validates a note label attribute.
			ServiceResult validateNoteLabelAttribute(NoteLabelAttributeDto attribute)
			{
				if (string.IsNullOrEmpty(attribute.Name))
					return ServiceResult.Failure(SyncErrors.CreateInvalidItem("'name' is missing or empty."));

				return ServiceResult.Success();
			}
		}

		/// <summary>
		/// Validates the note clipping.
		/// </summary>
		public static async Task<ServiceResult> ValidateNoteClippingAsync(NoteClippingDto clipping, INotesDigitalLibraryService digitalLibraryService, NotesApiCallerKind callerKind, CancellationToken cancellationToken)
		{
			// validate using ServiceResult to communicate to multiple callers (Facility, JSON/RPC, legacy extension)

			if (clipping.TitleRichText == null)
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'titleRichText' is missing."));

			if (clipping.ExcerptRichText == null)
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'excerptRichText' is missing."));

			// As with note content, migrators skip the rich-text check. Otherwise the title is
			// checked before the excerpt, and only the first failure is returned.
			if (callerKind != NotesApiCallerKind.Migrator)
			{
				var validateResult = await digitalLibraryService.ValidateRichTextXmlAsync(clipping.TitleRichText, cancellationToken).ConfigureAwait(false);
				if (validateResult.IsFailure)
					return validateResult.AsFailure();

				validateResult = await digitalLibraryService.ValidateRichTextXmlAsync(clipping.ExcerptRichText, cancellationToken).ConfigureAwait(false);
				if (validateResult.IsFailure)
					return validateResult.AsFailure();
			}

			return ServiceResult.Success();
		}

		/// <summary>
		/// Gets the data type name portion from a reference rawValue.
		/// </summary>
		public static string GetDataTypeName(string reference) => reference.Substring(0, reference.IndexOf('.'));

		/// <summary>
		/// Determines whether the specified data type name is a Bible data type name.
		/// </summary>
		public static bool IsBibleDataTypeName(string dataTypeName) => dataTypeName == "bible" || dataTypeName.StartsWith("bible+", StringComparison.Ordinal);

		/// <summary>
		/// Gets the anchor data type name portion from a reference rawValue.
		/// </summary>
		public static string GetAnchorDataTypeName(string reference)
		{
			// Collapses every Bible variant to one name: "bible+lxx.5" gives "bible", while
			// "biblio.x" keeps "biblio" because it neither equals "bible" nor starts with
			// "bible+". The reference must contain a '.', since GetDataTypeName takes the text
			// before it.
			var dataTypeName = GetDataTypeName(reference);
			if (IsBibleDataTypeName(dataTypeName))
				dataTypeName = "bible";
			return dataTypeName;
		}

		/// <summary>
		/// Gets the Bible book number portion from a reference rawValue.
		/// </summary>
		public static int? GetBibleBookNumber(string reference)
		{
			// Returns null when there is no '.' or the part before it is not a Bible data type
			// name. Only Bible references carry a book number.
			var separatorIndex = reference.IndexOf('.');
			if (separatorIndex == -1 || !IsBibleDataTypeName(reference.Substring(0, separatorIndex)))
				return null;

			// book number is first element (if it's not an ID)
			var secondSeparatorIndex = reference.IndexOfAny(new[] { '.', '-' }, separatorIndex + 1);
			// The book number is the text between the first '.' and the next '.' or '-'. For
			// "bible+nrsv.1.2" the first '.' is at 10 and the next at 12, so Substring(11, 1)
			// gives "1", which parses to 1. Text that is not a number yields the parse result for
			// invalid input rather than an exception.
			return InvariantConvert.TryParseInt32(secondSeparatorIndex == -1 ? reference.Substring(separatorIndex + 1) : reference.Substring(separatorIndex + 1, secondSeparatorIndex - separatorIndex - 1));
		}

		/// <summary>
		/// Updates the labels in the facet responses.
		/// </summary>
		public static async Task UpdateFacetTermLabelsAsync(IReadOnlyList<NotesFacetResponse> facetResponses, NotesApiLocale locale, Func<HashSet<string>, CancellationToken, Task<Dictionary<string, string>>> getNotebookTitlesAsync, IReadOnlyList<NotesFacetRequest> facetRequests, string facetFindText, CancellationToken cancellationToken)
		{
			// collect the language names and data type names

			var languageNames = facetResponses.Select(x => x.AnchorLanguage).WhereNotNull().SelectMany(x => x.Terms).Select(x => x.Value).ToList();
			// Language titles are looked up synchronously. The data type, reference, resource and
			// notebook lookups below are only started here and awaited later, so they can run
			// together.
			var languageTitles = locale.GetLanguageTitles(languageNames);

			var dataTypeNames = facetResponses.Select(x => x.AnchorDataType).WhereNotNull().SelectMany(x => x.Terms).Select(x => GetFacetDataTypeName(x.Value)).ToList();
			// Data type terms are first collapsed by GetFacetDataTypeName, so every Bible variant
			// asks for the single "bible" title.
			var getDataTypeTitlesTask = locale.GetDataTypeTitlesAsync(dataTypeNames, cancellationToken);

			// collect the Bible book references

			var referenceNames = facetResponses.Select(x => x.AnchorBibleBook).WhereNotNull().SelectMany(x => x.Terms).Select(x => x.Value).ToList();
			var renderedReferencesTask = locale.RenderReferencesAsync(referenceNames, cancellationToken);

			// collect the resource titles

			var resourceNames = facetResponses.Select(x => x.AnchorResource).WhereNotNull().SelectMany(x => x.Terms).Select(x => x.Value).ToList();
			var resourceTitlesTask = locale.GetResourceLabelsAsync(resourceNames, cancellationToken);

			// collect the notebook IDs

			var notebookIds = facetResponses.Select(x => x.Notebook).WhereNotNull().SelectMany(x => x.Terms).Select(x => x.Value).ToSet();
			// Notebook IDs are collected into a set, so each ID appears once in the request for
			// titles.
			var notebookTitlesTask = getNotebookTitlesAsync(notebookIds, cancellationToken);

			// collect the guide section names

			var guideSectionNames = facetResponses.Select(x => x.AnchorGuideSection).WhereNotNull().SelectMany(x => x.Terms).Select(x => x.Value).ToList();
			var guideSectionTitles = locale.GetGuideSectionTitles(guideSectionNames);

			// All started lookups are awaited here, before any facet is relabelled. A failure in
			// any of them ends the whole method.
			var dataTypeTitles = await getDataTypeTitlesTask.ConfigureAwait(false);
			var referenceLabels = await renderedReferencesTask.ConfigureAwait(false);
			var resourceLabels = await resourceTitlesTask.ConfigureAwait(false);
			var notebookTitles = await notebookTitlesTask.ConfigureAwait(false);

			// The folded find text gets a leading space, and UpdateFacetTermLabels does the same
			// to each folded label. A match must therefore begin at the start of a label or right
			// after a space in it. A null find text turns filtering off.
			var foldedFindText = facetFindText is null ? null : " " + locale.FoldText(facetFindText);

			// Responses and requests are paired by position, so facetRequests must list the facets
			// in the same order as facetResponses. Zip stops at the shorter list, so extra
			// responses are left unlabelled.
			foreach (var (facetResponse, facetRequest) in facetResponses.Zip(facetRequests).Select(x => (x.First, x.Second)))
			{
				// Only the first non-null facet field of a response is handled. The matching term
				// limit on the request is taken as required, and a null limit there throws. A
				// response with no facet field set throws InvalidOperationException.
				if (facetResponse.NoteKind != null)
					facetResponse.NoteKind = UpdateFacetTermLabels(facetResponse.NoteKind, locale, foldedFindText, facetRequest.NoteKindTermLimit!.Value, x => locale.GetNoteKindLabel(x.MapNoteKind()));
				else if (facetResponse.Created != null)
					facetResponse.Created = UpdateFacetTermLabels(facetResponse.Created, locale, foldedFindText, facetRequest.CreatedTermLimit!.Value, locale.GetDateFacetLabel);
				else if (facetResponse.Modified != null)
					facetResponse.Modified = UpdateFacetTermLabels(facetResponse.Modified, locale, foldedFindText, facetRequest.ModifiedTermLimit!.Value, locale.GetDateFacetLabel);
				else if (facetResponse.AnchorKind != null)
					facetResponse.AnchorKind = UpdateFacetTermLabels(facetResponse.AnchorKind, locale, foldedFindText, facetRequest.AnchorKindTermLimit!.Value, locale.GetNoteAnchorKindLabel);
				else if (facetResponse.AnchorDataType != null)
					facetResponse.AnchorDataType = UpdateFacetTermLabels(facetResponse.AnchorDataType, locale, foldedFindText, facetRequest.AnchorDataTypeTermLimit!.Value, x => dataTypeTitles?.GetValueOrDefault(GetFacetDataTypeName(x)));
				else if (facetResponse.AnchorLanguage != null)
					facetResponse.AnchorLanguage = UpdateFacetTermLabels(facetResponse.AnchorLanguage, locale, foldedFindText, facetRequest.AnchorLanguageTermLimit!.Value, x => languageTitles?.GetValueOrDefault(x));
				else if (facetResponse.AnchorResource != null)
					facetResponse.AnchorResource = UpdateFacetTermLabels(facetResponse.AnchorResource, locale, foldedFindText, facetRequest.AnchorResourceTermLimit!.Value, x => resourceLabels?.GetValueOrDefault(x));
				else if (facetResponse.AnchorBibleBook != null)
					facetResponse.AnchorBibleBook = UpdateFacetTermLabels(facetResponse.AnchorBibleBook, locale, foldedFindText, facetRequest.AnchorBibleBookTermLimit!.Value, x => referenceLabels?.GetValueOrDefault(x));
				else if (facetResponse.AnchorGuideSection != null)
					facetResponse.AnchorGuideSection = UpdateFacetTermLabels(facetResponse.AnchorGuideSection, locale, foldedFindText, facetRequest.AnchorGuideSectionTermLimit!.Value, x => guideSectionTitles?.GetValueOrDefault(x));
				else if (facetResponse.Tag != null)
					facetResponse.Tag = UpdateFacetTermLabels(facetResponse.Tag, locale, foldedFindText, facetRequest.TagTermLimit!.Value);
				else if (facetResponse.Notebook != null)
					facetResponse.Notebook = UpdateFacetTermLabels(facetResponse.Notebook, locale, foldedFindText, facetRequest.NotebookTermLimit!.Value, x => notebookTitles?.GetValueOrDefault(x));
				else if (facetResponse.Author != null)
					facetResponse.Author = UpdateFacetTermLabels(facetResponse.Author, locale, foldedFindText, facetRequest.AuthorTermLimit!.Value, locale.GetAuthorFacetLabel);
				else
					throw new InvalidOperationException("Failed to create NoteFacetResponseDto.");
			}
		}

		/// <summary>
		/// Builds a new term response with labels attached and at most limit terms. When
		/// getFacetTermLabel is null or returns null, the label falls back to the term value's
		/// ToString.
		/// </summary>
		private static NotesFacetTermResponse<T> UpdateFacetTermLabels<T>(NotesFacetTermResponse<T> response, NotesApiLocale locale, string foldedFindText, int limit, Func<T, string> getFacetTermLabel = null)
		{
			if (foldedFindText is null)
			{
				// Without find text, the first limit terms are kept and More is set when the
				// original list was longer. For example, 12 terms with a limit of 10 give 10 terms
				// with More true.
				return NotesFacetTermResponse.Create(response.Terms.Take(limit).Select(x => x.WithLabel(getFacetTermLabel?.Invoke(x.Value) ?? x.Value.ToString())), response.Terms.Count > limit);
			}
			else
			{
				var terms = new List<NotesFacetTerm<T>>();
				bool isMore = false;
				// With find text, terms are scanned in order and only those whose labels match are
				// kept. Each label is computed once and reused as the stored label.
				foreach (var term in response.Terms)
				{
					string facetTermLabel = getFacetTermLabel?.Invoke(term.Value) ?? term.Value.ToString();

					// Both sides are folded by the locale. Find text " joh" matches the label "St
					// John" only if the folded label contains " joh", which here comes after the
					// space.
					if ((" " + locale.FoldText(facetTermLabel)).Contains(foldedFindText))
					{
						// The check runs only when another match turns up after the list is full,
						// so More means that at least one more matching term exists. With a limit
						// of 0, the first match sets More and the list stays empty.
						if (terms.Count == limit)
						{
							isMore = true;
							break;
						}

						terms.Add(term.WithLabel(facetTermLabel));
					}
				}

				return NotesFacetTermResponse.Create(terms, isMore);
			}
		}

		/// <summary>
		/// Maps the specified facet responses to DTOs.
		/// </summary>
		public static async Task<IReadOnlyList<NoteFacetResponseDto>> MapFacetResponsesAsync(IReadOnlyList<NotesFacetResponse> facetResponses, NotesApiLocale locale, CancellationToken cancellationToken)
		{
			// Converts each internal facet response into a DTO, keeping the input order. The first
			// non-null facet field decides the field kind, the same choice
			// UpdateFacetTermLabelsAsync makes.
			var resultFacetResponses = new List<NoteFacetResponseDto>();

			foreach (var facetResponse in facetResponses)
			{
				NoteFacetResponseDto noteFacetResponseDto;
				if (facetResponse.NoteKind is not null)
					noteFacetResponseDto = MapFacetResponse(facetResponse.NoteKind, NoteFacetField.NoteKind, locale, x => x.MapNoteKind().ToString());
				else if (facetResponse.Created is not null)
					noteFacetResponseDto = MapFacetResponse(facetResponse.Created, NoteFacetField.Created, locale);
				else if (facetResponse.Modified is not null)
					noteFacetResponseDto = MapFacetResponse(facetResponse.Modified, NoteFacetField.Modified, locale);
				else if (facetResponse.AnchorKind is not null)
					noteFacetResponseDto = MapFacetResponse(facetResponse.AnchorKind, NoteFacetField.AnchorKind, locale);
				else if (facetResponse.AnchorDataType is not null)
					noteFacetResponseDto = MapFacetResponse(facetResponse.AnchorDataType, NoteFacetField.AnchorDataType, locale, GetFacetDataTypeName);
				else if (facetResponse.AnchorLanguage is not null)
					noteFacetResponseDto = MapFacetResponse(facetResponse.AnchorLanguage, NoteFacetField.AnchorLanguage, locale);
				else if (facetResponse.AnchorResource is not null)
					noteFacetResponseDto = MapFacetResponse(facetResponse.AnchorResource, NoteFacetField.AnchorResource, locale);
				else if (facetResponse.AnchorBibleBook is not null)
					noteFacetResponseDto = MapFacetResponse(facetResponse.AnchorBibleBook, NoteFacetField.AnchorBibleBook, locale);
				else if (facetResponse.AnchorGuideSection is not null)
					noteFacetResponseDto = MapFacetResponse(facetResponse.AnchorGuideSection, NoteFacetField.AnchorGuideSection, locale);
				else if (facetResponse.Tag is not null)
					noteFacetResponseDto = MapFacetResponse(facetResponse.Tag, NoteFacetField.Tag, locale);
				else if (facetResponse.Notebook is not null)
					noteFacetResponseDto = MapFacetResponse(facetResponse.Notebook, NoteFacetField.Notebook, locale);
				else if (facetResponse.Author is not null)
					noteFacetResponseDto = MapFacetResponse(facetResponse.Author, NoteFacetField.Author, locale);
				else
					throw new InvalidOperationException("Failed to create NoteFacetResponseDto.");
				// Each input yields exactly one DTO, or the loop throws first, so the output has
				// the same count as facetResponses.
				resultFacetResponses.Add(noteFacetResponseDto);
			}

			return resultFacetResponses;
		}

		/// <summary>
		/// Copies each term's label and count as they are. The value is passed through mapTermValue
		/// when given, otherwise its ToString. For note kinds that is the mapped NoteKind name, and
		/// for data types all Bible variants become "bible".
		/// </summary>
		private static NoteFacetResponseDto MapFacetResponse<T>(NotesFacetTermResponse<T> response, NoteFacetField field, NotesApiLocale locale, Func<T, string> mapTermValue = null)
		{
			var terms = new List<NoteFacetTermDto>();
			foreach (var term in response.Terms)
			{
				terms.Add(new NoteFacetTermDto
				{
					Value = mapTermValue?.Invoke(term.Value) ?? term.Value.ToString(),
					Label = term.Label,
					Count = term.Count,
				});
			}
			// With a null locale the field label is null, while the terms are still mapped.
			return new NoteFacetResponseDto
			{
				Field = field,
				Label = locale?.GetNoteFacetFieldLabel(field),
				Terms = terms,
				More = response.More,
			};
		}

		/// <summary>
		/// Maps the specified request to arguments.
		/// </summary>
		public static ServiceResult<(IReadOnlyList<string> noteIds, ICollection<NoteField> fieldSet, NoteAnchorSettings anchorSettings)> MapGetNotesRequest(GetNotesRequestDto request)
		{
			// A null request is a programming error and throws. Problems with the request's
			// contents come back as ServiceResult failures.
			if (request is null)
				throw new ArgumentNullException(nameof(request));

			var noteIds = request.Ids;
			if (noteIds is null || noteIds.Count == 0)
				return ServiceResult.Failure(ServiceErrors.CreateRequestFieldRequired("ids"));
			// Each ID must be non-empty. Duplicates are not removed and pass through as they are.
			foreach (var noteId in noteIds)
			{
				if (string.IsNullOrEmpty(noteId))
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Invalid note ID."));
			}

			// When NoteFields is null, GetFieldSet returns the shared default set holding only Id.
			var fieldSet = GetFieldSet(request.NoteFields);
			return ServiceResult.Success((noteIds, fieldSet, NoteAnchorSettings.Create(request.AnchorSettings)));
		}

		/// <summary>
		/// Maps the specified request to arguments.
		/// </summary>
		public static ServiceResult<FindNotesRequest> MapFindNotesRequest(FindNotesRequestDto request, NotesApiLocaleManager localeManager, NotesApiKind apiKind)
		{
			if (request is null)
				throw new ArgumentNullException(nameof(request));

			// Sort may be absent. A sort value outside the declared enum members is rejected
			// before the filters are parsed.
			if (request.Sort is { } noteSortValue && !noteSortValue.IsDefined())
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest($"Unsupported sort '{request.Sort}'."));

			List<NotesFilter> filters = null;
			if (request.Filters is not null)
			{
				filters = new List<NotesFilter>();
				foreach (var filter in request.Filters)
				{
					// The first filter that cannot be converted ends the mapping with its own
					// error.
					var tryCreateNotesFilterResult = NotesFilter.TryCreate(filter);
					if (tryCreateNotesFilterResult.IsFailure)
						return tryCreateNotesFilterResult.AsFailure();
					filters.Add(tryCreateNotesFilterResult.Value);
				}
			}

			// Reference sort needs at least one filter that sets a data type or a Bible book. No
			// filters at all, or only other kinds of filter, fail.
			if (request.Sort == NoteSort.Reference)
			{
				if (filters is null || (filters.All(x => x.AnchorDataType is null) && filters.All(x => x.AnchorBibleBook is null)))
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Reference sort requires data type and/or Bible book filter."));
			}

			// Text-range sort likewise needs at least one filter that names a resource.
			if (request.Sort == NoteSort.TextRange)
			{
				if (filters is null || filters.All(x => x.AnchorResource is null))
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("TextRange sort requires resource filter."));
			}

			string searchText = null;
			// A query that is empty or only whitespace is sent on as null, meaning no text search.
			if (!string.IsNullOrWhiteSpace(request.Query))
				searchText = request.Query;

			// With no UserLanguage, "en-US" is used for labels and folding.
			var locale = localeManager.GetLocale(request.UserLanguage ?? "en-US");

			var fieldSet = GetFieldSet(request.NoteFields);

			// TryParse is given null when no start key was sent. A null result is an error only
			// when a key was actually supplied and failed to parse.
			var noteKey = NoteKey.TryParse(request.Start?.NoteKey);
			if (noteKey is null && request.Start?.NoteKey is not null)
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Invalid 'start.noteKey' field."));

			var noteId = request.Start?.NoteId;

			// The limit defaults to 100 and is capped at 100,000, or at int.MaxValue - 1 for the
			// Spi API kind. For example, 250,000 becomes 100,000 on a non-Spi call. A negative
			// value passes through Math.Min unchanged and is rejected below.
			var noteLimit = Math.Min(request.NoteLimit ?? 100, apiKind == NotesApiKind.Spi ? int.MaxValue - 1 : 100_000);
			if (noteLimit < 0)
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Note limit must not be negative."));

			// The previous-note limit stays null when not requested. Otherwise it gets the same
			// cap as the note limit.
			var previousNoteLimit = request.PreviousNoteLimit is null ? (int?) null : Math.Min(request.PreviousNoteLimit ?? 100, apiKind == NotesApiKind.Spi ? int.MaxValue - 1 : 100_000);
			if (previousNoteLimit < 0)
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Previous note limit must not be negative."));

			List<NotesFacetRequest> facetRequests = null;
			if (request.Facets is not null)
			{
				facetRequests = new List<NotesFacetRequest>();
				foreach (var facet in request.Facets)
				{
					var tryCreateNotesFacetResult = NotesFacetRequest.TryCreate(facet);
					if (tryCreateNotesFacetResult.IsFailure)
						return tryCreateNotesFacetResult.AsFailure();
					facetRequests.Add(tryCreateNotesFacetResult.Value);
				}
			}

			// The offset is read as minutes and must lie within ±14 hours (±840 minutes). 600
			// becomes 10 hours and passes, 900 fails, and a missing value means UTC.
			var timeZoneOffset = TimeSpan.FromMinutes(request.TzoMinutes ?? 0);
			if (timeZoneOffset < TimeSpan.FromHours(-14) || timeZoneOffset > TimeSpan.FromHours(14))
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Invalid 'tzoMinutes'."));

			// Trimmed find text that ends up empty becomes null, which turns off term filtering in
			// UpdateFacetTermLabelsAsync.
			var facetFindText = request.FacetFindText?.Trim();
			if (facetFindText == "")
				facetFindText = null;

			return ServiceResult.Success(new FindNotesRequest
			{
				Sort = request.Sort,
				Filters = filters,
				FilterNoteIds = request.FilterNoteIds,
				Query = searchText,
				NoteLimit = noteLimit,
				PreviousNoteLimit = previousNoteLimit,
				StartNoteKey = noteKey,
				StartNoteId = noteId,
				Fields = fieldSet,
				AnchorSettings = NoteAnchorSettings.Create(request.AnchorSettings),
				IsTrashed = request.IsTrashed ?? false,
				FacetRequests = facetRequests,
				TimeZoneOffset = timeZoneOffset,
				FacetFindText = facetFindText,
				IncludeNoteTotal = request.NoteTotalField ?? false,
				Locale = locale,
				ResourceId = request.Resource?.Id,
				ResourceVersion = request.Resource?.Version,
			});
		}

		/// <summary>
		/// Maps the response to a DTO.
		/// </summary>
		public static async Task<ServiceResult<FindNotesResponseDto>> MapFindNotesResponseAsync(FindNotesResponse response, NotesApiLocale locale, CancellationToken cancellationToken)
		{
			// An invalid start key found while searching becomes an invalid-request failure, not
			// an empty result.
			if (response.IsInvalidStartNoteKey)
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Invalid 'startNoteKey' field."));

			// When the start note is missing, the result carries only the flag, with no notes,
			// keys or facets.
			if (response.IsStartMissing)
			{
				return ServiceResult.Success(new FindNotesResponseDto
				{
					IsStartMissing = true,
				});
			}

			// Facets are mapped only when they were computed. Otherwise Facets stays null.
			var facetResponses = response.FacetResponses is null ? null : await MapFacetResponsesAsync(response.FacetResponses, locale, cancellationToken).ConfigureAwait(false);

			return ServiceResult.Success(new FindNotesResponseDto
			{
				Notes = response.Notes,
				MoreNotes = response.MoreNotes,
				PreviousNotes = response.PreviousNotes,
				MorePreviousNotes = response.MorePreviousNotes,
				FirstNoteKey = response.FirstNoteKey?.ToString(),
				NextNoteKey = response.NextNoteKey?.ToString(),
				NoteTotal = response.NoteTotal,
				Facets = facetResponses,
				UserLanguage = locale?.Language,
			});
		}

		/// <summary>
		/// Maps the create request to arguments.
		/// </summary>
		public static async Task<ServiceResult<(IReadOnlyList<EditNoteRequest> requests, ICollection<NoteField> fields, NoteAnchorSettings anchorSettings)>> MapCreateNotesRequestAsync(CreateNotesRequestDto request, NotesApiCallerKind callerKind, INotesDigitalLibraryService digitalLibraryService, CancellationToken cancellationToken)
		{
			if (request is null)
				throw new ArgumentNullException(nameof(request));

			var notes = request.Notes;
			var noteOperations = request.Operations;
			var fields = GetFieldSet(request.NoteFields);

			if (notes is not null)
			{
				if (noteOperations is not null)
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Both 'notes' and 'operations' cannot be used in the same request."));

				if (notes.Count == 0)
					return ServiceResult.Failure(ServiceErrors.CreateRequestFieldRequired("notes"));

				// The notes shortcut turns each NoteDto into an operation whose fieldsToSet lists
				// its non-null properties. The operation rules below apply in full, so a note with
				// Role set, for example, is rejected.
				noteOperations = notes.Select(note => new NoteOperationDto { Note = note, FieldsToSet = GetSetFields(note).ToList() }).ToList();
			}

			// Either notes or a non-empty list of operations must be given. Sending an empty
			// operations list is the same as sending none.
			if (noteOperations is null || noteOperations.Count == 0)
				return ServiceResult.Failure(ServiceErrors.CreateRequestFieldRequired("operations"));

			var requests = new List<EditNoteRequest>();

			// Operations are mapped in order, and the first failure ends the whole request, so no
			// partial list is ever returned.
			foreach (var operation in noteOperations)
			{
				var operationResult = await MapNoteOperationAsync(operation, isCreating: true, callerKind, digitalLibraryService, cancellationToken).ConfigureAwait(false);
				if (operationResult.IsFailure)
					return operationResult.AsFailure();
				requests.Add(operationResult.Value);
			}

			return ServiceResult.Success(((IReadOnlyList<EditNoteRequest>) requests, fields, NoteAnchorSettings.Create(request.AnchorSettings)));
		}

		/// <summary>
		/// Lists which note fields a DTO fills in. AnchorIndex is never listed, so the shortcut
		/// cannot trip its rejection, but fields that may not be set, such as Role, are listed when
		/// present.
		/// </summary>
		private static IEnumerable<NoteField> GetSetFields(NoteDto note)
		{
			if (note.Id is not null)
				yield return NoteField.Id;
			if (note.Revision is not null)
				yield return NoteField.Revision;
			if (note.Created is not null)
				yield return NoteField.Created;
			if (note.Modified is not null)
				yield return NoteField.Modified;
			if (note.CreatedBy is not null)
				yield return NoteField.CreatedBy;
			if (note.ModifiedBy is not null)
				yield return NoteField.ModifiedBy;
			if (note.IsTrashed is not null)
				yield return NoteField.IsTrashed;
			if (note.IsDeleted is not null)
				yield return NoteField.IsDeleted;
			if (note.NoteKind is not null)
				yield return NoteField.NoteKind;
			if (note.Content is not null)
				yield return NoteField.Content;
			if (note.Style is not null)
				yield return NoteField.Style;
			if (note.Anchors is not null)
				yield return NoteField.Anchors;
			if (note.Tags is not null)
				yield return NoteField.Tags;
			if (note.Placement is not null)
				yield return NoteField.Placement;
			if (note.Labels is not null)
				yield return NoteField.Labels;
			if (note.ImportId is not null)
				yield return NoteField.ImportId;
			if (note.Clipping is not null)
				yield return NoteField.Clipping;
			if (note.Role is not null)
				yield return NoteField.Role;
		}

		/// <summary>
		/// Maps the edit request to arguments.
		/// </summary>
		public static async Task<ServiceResult<(IReadOnlyList<string> noteIds, EditNoteRequest request, ICollection<NoteField> fields, NoteAnchorSettings anchorSettings)>> MapEditNotesRequestAsync(EditNotesRequestDto request, INotesDigitalLibraryService digitalLibraryService, NotesApiCallerKind callerKind, CancellationToken cancellationToken)
		{
			if (request is null)
				throw new ArgumentNullException(nameof(request));

			// One operation is applied to every ID in the list. The IDs are checked only for
			// presence, not for empty entries.
			var noteIds = request.Ids;
			if (noteIds is null || noteIds.Count == 0)
				return ServiceResult.Failure(ServiceErrors.CreateRequestFieldRequired("ids"));

			var operation = request.Operation;
			if (operation is null)
				return ServiceResult.Failure(ServiceErrors.CreateRequestFieldRequired("operation"));

			var mapOperationResult = await MapNoteOperationAsync(operation, isCreating: false, callerKind, digitalLibraryService, cancellationToken).ConfigureAwait(false);
			if (mapOperationResult.IsFailure)
				return mapOperationResult.AsFailure();

			var fields = GetFieldSet(request.NoteFields);
			return ServiceResult.Success((noteIds, mapOperationResult.Value, fields, NoteAnchorSettings.Create(request.AnchorSettings)));
		}

		/// <summary>
		/// Checks one operation and turns it into an EditNoteRequest. An operation either sets
		/// listed fields of a note, or uses the add/remove/style/move parts, or both. Which fields
		/// may be set depends on isCreating and the caller kind.
		/// </summary>
		private static async Task<ServiceResult<EditNoteRequest>> MapNoteOperationAsync(NoteOperationDto operation, bool isCreating, NotesApiCallerKind callerKind, INotesDigitalLibraryService digitalLibraryService, CancellationToken cancellationToken)
		{
			var sourceData = operation.Note;
			var sourceFields = operation.FieldsToSet?.ToSet() ?? new HashSet<NoteField>();

			// Empty add and remove lists become null, so they count as absent both for the
			// "Operation not supported" check and in the request that is built.
			var anchorsToAdd = operation.AnchorsToAdd?.Count == 0 ? null : operation.AnchorsToAdd;
			var anchorsToRemove = operation.AnchorsToRemove?.Count == 0 ? null : operation.AnchorsToRemove;
			var tagsToAdd = operation.TagsToAdd?.Count == 0 ? null : operation.TagsToAdd;
			var tagsToRemove = operation.TagsToRemove?.Count == 0 ? null : operation.TagsToRemove;
			var styleToApply = operation.StyleToApply;
			var noteMove = operation.Move;
			bool isMigrator = callerKind == NotesApiCallerKind.Migrator;
			bool isImporter = callerKind == NotesApiCallerKind.Importer;

			if (sourceData is not null)
			{
				// A note must come with an explicit fieldsToSet, even an empty one. Only fields in
				// that list are validated and later applied.
				if (operation.FieldsToSet is null)
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Operation with 'note' requires 'fieldsToSet'."));

				// validate the ID
				if (sourceFields.Contains(NoteField.Id))
				{
					// An ID may be set only by a migrator while creating. Edits and all other
					// callers are refused.
					if (!isCreating || !isMigrator)
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'id' cannot be set."));
					// The ID must round-trip through the lowercase no-dash form exactly. A valid
					// GUID written with dashes or capital letters parses but fails the comparison.
					if (!Guid.TryParse(sourceData.Id, out var id) || sourceData.Id != GuidUtility.ToLowerNoDashString(id))
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'id' must be a lowercase no-dash GUID."));
				}

				// validate the revision
				if (sourceFields.Contains(NoteField.Revision))
				{
					// Revision may be set by migrators and importers, on create and on edit alike.
					if (!isMigrator && !isImporter)
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'revision' cannot be set."));
					if (sourceData.Revision is null)
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'revision' is missing."));
				}

				// validate the created time
				if (sourceFields.Contains(NoteField.Created))
				{
					// Created may be set only on create, and only by a migrator or importer.
					// Modified below has no create restriction.
					if (!isCreating || (!isMigrator && !isImporter))
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'created' cannot be set."));
					if (!NotesApiUtility.IsValidDateTime(sourceData.Created))
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'created' is invalid."));
				}

				// validate the modified time
				if (sourceFields.Contains(NoteField.Modified))
				{
					if (!isMigrator && !isImporter)
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'modified' must not be set."));
					if (!NotesApiUtility.IsValidDateTime(sourceData.Modified))
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'modified' is invalid."));
				}

				// validate the created-by field
				if (sourceFields.Contains(NoteField.CreatedBy))
				{
					// CreatedBy is for migrators creating notes only, while ModifiedBy further
					// down is for migrators on create or edit.
					if (!isCreating || !isMigrator)
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'createdBy' cannot be set."));
					if (!NotesApiUtility.IsValidAccountId(sourceData.CreatedBy))
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'createdBy' is invalid."));
				}

				// validate the modified-by field
				if (sourceFields.Contains(NoteField.ModifiedBy))
				{
					if (!isMigrator)
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'modifiedBy' cannot be set."));
					if (!NotesApiUtility.IsValidAccountId(sourceData.ModifiedBy))
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'modifiedBy' is invalid."));
				}

				// validate trashed
				if (sourceFields.Contains(NoteField.IsTrashed))
				{
					if (sourceData.IsTrashed == null)
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'isTrashed' is missing."));
				}

				// validate deleted
				if (sourceFields.Contains(NoteField.IsDeleted))
				{
					if (sourceData.IsDeleted == null)
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'isDeleted' is missing."));
					// A new note may be created with isDeleted false, but not true. Edits may set
					// either value.
					if (isCreating && sourceData.IsDeleted == true)
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'isDeleted' must not be true."));
				}

				// validate note kind
				if (sourceFields.Contains(NoteField.NoteKind))
				{
					if (sourceData.NoteKind is null)
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'noteKind' is missing."));
					if (!sourceData.NoteKind.Value.IsDefined())
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'noteKind' is invalid: " + sourceData.NoteKind));
				}
				else if (isCreating)
				{
					// Creating needs noteKind in fieldsToSet. An edit that does not list it leaves
					// the kind alone.
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'noteKind' is missing."));
				}

				// validate content
				if (sourceFields.Contains(NoteField.Content) && sourceData.Content is not null)
				{
					// Content, style, anchors, tags, labels and clipping are validated only when
					// listed and non-null. A listed field whose value is null is not checked and
					// passes into the request as null.
					var validateContentResult = await ValidateNoteContentAsync(sourceData.Content, digitalLibraryService, callerKind, cancellationToken).ConfigureAwait(false);
					if (validateContentResult.IsFailure)
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'content' is invalid: " + validateContentResult.Error.Message));
				}

				// validate style
				if (sourceFields.Contains(NoteField.Style) && sourceData.Style is not null)
				{
					// A note's own style is checked in full mode, so indicator, color and
					// highlight are all required here.
					var validateResult = ValidateNoteStyle(sourceData.Style);
					if (validateResult.IsFailure)
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'style' is invalid: " + validateResult.Error.Message));
				}

				// validate anchors
				if (sourceFields.Contains(NoteField.Anchors) && sourceData.Anchors is not null)
				{
					for (int index = 0; index < sourceData.Anchors.Count; index++)
					{
						// Inner anchor errors are given their index, for example "'anchors[2]' is
						// invalid: 'wikipedia.id' is missing or empty.".
						var validateResult = ValidateNoteAnchor(sourceData.Anchors[index]);
						if (validateResult.IsFailure)
							return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest(string.Format("'anchors[{0}]' is invalid: ", index) + validateResult.Error.Message));
					}
				}

				// validate tags
				if (sourceFields.Contains(NoteField.Tags) && sourceData.Tags is not null)
				{
					for (int index = 0; index < sourceData.Tags.Count; index++)
					{
						var validateResult = ValidateNoteTag(sourceData.Tags[index]);
						if (validateResult.IsFailure)
							return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest(string.Format("'tags[{0}]' is invalid: ", index) + validateResult.Error.Message));
					}
				}

				if (sourceFields.Contains(NoteField.Placement) && sourceData.Placement is not null)
				{
					// Only migrators may set placement directly. Other callers reposition notes
					// with the move part of the operation.
					if (!isMigrator)
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'placement' cannot be set; use the 'move' operation instead."));

					var validatePlacementResult = ValidateNotePlacement(sourceData.Placement);
					if (validatePlacementResult.IsFailure)
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'placement' is invalid: " + validatePlacementResult.Error.Message));
				}

				if (sourceFields.Contains(NoteField.Labels) && sourceData.Labels is not null)
				{
					for (int index = 0; index < sourceData.Labels.Count; index++)
					{
						var validateResult = ValidateNoteLabel(sourceData.Labels[index]);
						if (validateResult.IsFailure)
							return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest(string.Format("'labels[{0}]' is invalid: ", index) + validateResult.Error.Message));
					}
				}

				// validate the import ID
				if (sourceFields.Contains(NoteField.ImportId))
				{
					if (!isCreating || (!isMigrator && !isImporter))
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'importId' cannot be set."));
					if (!NotesApiUtility.IsValidImportId(sourceData.ImportId))
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'importId' is invalid."));
				}

				if (sourceFields.Contains(NoteField.Clipping) && sourceData.Clipping is not null)
				{
					var validateClippingResult = await ValidateNoteClippingAsync(sourceData.Clipping, digitalLibraryService, callerKind, cancellationToken).ConfigureAwait(false);
					if (validateClippingResult.IsFailure)
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'clipping' is invalid: " + validateClippingResult.Error.Message));
				}

				// validate the role field
				if (sourceFields.Contains(NoteField.Role))
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'role' cannot be set."));

				// validate the anchor index
				if (sourceFields.Contains(NoteField.AnchorIndex))
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'anchorIndex' cannot be set."));
			}
			else
			{
				// Without a note, fieldsToSet must be null or empty, and at least one add, remove,
				// style or move part must be present.
				if (sourceFields.Count != 0)
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Operation with 'fieldsToSet' requires 'note'."));

				// These checks use the normalised lists, so an operation whose only parts are
				// empty lists is refused here.
				if (anchorsToAdd is null &&
					anchorsToRemove is null &&
					tagsToAdd is null &&
					tagsToRemove is null &&
					styleToApply is null &&
					noteMove is null)
				{
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Operation not supported."));
				}
			}

			// validate anchorsToAdd
			if (anchorsToAdd is not null)
			{
				for (int index = 0; index < anchorsToAdd.Count; index++)
				{
					var validateResult = ValidateNoteAnchor(anchorsToAdd[index]);
					if (validateResult.IsFailure)
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest(string.Format("'anchorsToAdd[{0}]' is invalid: ", index) + validateResult.Error.Message));
				}
			}

			// validate anchorsToRemove
			if (anchorsToRemove is not null)
			{
				for (int index = 0; index < anchorsToRemove.Count; index++)
				{
					var validateResult = ValidateNoteAnchor(anchorsToRemove[index]);
					if (validateResult.IsFailure)
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest(string.Format("'anchorsToRemove[{0}]' is invalid: ", index) + validateResult.Error.Message));
				}
			}

			// validate tagsToAdd
			if (tagsToAdd is not null)
			{
				for (int index = 0; index < tagsToAdd.Count; index++)
				{
					var validateResult = ValidateNoteTag(tagsToAdd[index]);
					if (validateResult.IsFailure)
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest(string.Format("'tagsToAdd[{0}]' is invalid: ", index) + validateResult.Error.Message));
				}
			}

			// validate tagsToRemove
			if (tagsToRemove is not null)
			{
				for (int index = 0; index < tagsToRemove.Count; index++)
				{
					var validateResult = ValidateNoteTag(tagsToRemove[index]);
					if (validateResult.IsFailure)
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest(string.Format("'tagsToRemove[{0}]' is invalid: ", index) + validateResult.Error.Message));
				}
			}

			// validate styleToApply
			if (styleToApply is not null)
			{
				// styleToApply is checked in partial mode. Any subset of properties may be given,
				// but at least one must be, and UpdateStyle later fills in the rest.
				var validateResult = ValidateNoteStyle(styleToApply, true);
				if (validateResult.IsFailure)
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'style' is invalid: " + validateResult.Error.Message));
			}

			if (noteMove is not null)
			{
				// Counts the move targets given. ToStart and ToEnd count only when true, and the
				// note IDs count when non-null. ToStart true with AfterNoteId set gives 2 and
				// fails, and ToStart false alone gives 0 and fails.
				int moveTargetCount = (noteMove.ToStart == true ? 1 : 0) + (noteMove.ToEnd == true ? 1 : 0) + (noteMove.BeforeNoteId == null ? 0 : 1) + (noteMove.AfterNoteId == null ? 0 : 1);
				if (moveTargetCount != 1)
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Note move operation must specify exactly one target, e.g. 'toStart', 'toEnd', etc."));
			}

			// The request keeps the normalised lists and the field set, so later code sees null
			// for empty add or remove lists.
			return ServiceResult.Success(new EditNoteRequest
			{
				Note = sourceData,
				FieldsToSet = sourceFields,
				AnchorsToAdd = anchorsToAdd,
				AnchorsToRemove = anchorsToRemove,
				TagsToAdd = tagsToAdd,
				TagsToRemove = tagsToRemove,
				StyleToApply = styleToApply,
				NoteMove = noteMove,
			});
		}

		/// <summary>
		/// Updates the anchors by applying an update.
		/// </summary>
		public static IReadOnlyList<NoteAnchorDto> UpdateAnchors(IReadOnlyList<NoteAnchorDto> anchors, IReadOnlyList<NoteAnchorDto> anchorsToAdd, IReadOnlyList<NoteAnchorDto> anchorsToRemove)
		{
			// Works on a copy, so the input list is not changed. A null input list is treated as
			// empty.
			var newAnchors = anchors.EmptyIfNull().ToList();

			if (anchorsToRemove != null)
			{
				foreach (var anchorToRemove in anchorsToRemove)
				{
					// Each entry to remove takes out only the first equivalent anchor, and entries
					// with no match are ignored. Removals run before additions, so removing and
					// re-adding the same anchor moves it to the end.
					var index = newAnchors.FindIndex(x => x.IsEquivalentTo(anchorToRemove));
					if (index != -1)
						newAnchors.RemoveAt(index);
				}
			}

			if (anchorsToAdd != null)
			{
				foreach (var anchorToAdd in anchorsToAdd)
				{
					// An anchor is added only if nothing equivalent is already in the list,
					// including anchors added earlier in this loop. For example, [A, B] with
					// remove [A] and add [B, C] gives [B, C].
					if (newAnchors.FindIndex(x => x.IsEquivalentTo(anchorToAdd)) == -1)
						newAnchors.Add(anchorToAdd);
				}
			}

			return newAnchors;
		}

		/// <summary>
		/// Updates the tags by applying an update.
		/// </summary>
		public static IReadOnlyList<NoteTagDto> UpdateTags(IReadOnlyList<NoteTagDto> tags, IReadOnlyList<NoteTagDto> tagsToAdd, IReadOnlyList<NoteTagDto> tagsToRemove)
		{
			// Same copy, remove-first-match, then add-if-absent steps as UpdateAnchors, using tag
			// equivalence.
			var newTags = tags.EmptyIfNull().ToList();

			if (tagsToRemove != null)
			{
				foreach (var tagToRemove in tagsToRemove)
				{
					var index = newTags.FindIndex(x => x.IsEquivalentTo(tagToRemove));
					if (index != -1)
						newTags.RemoveAt(index);
				}
			}

			if (tagsToAdd != null)
			{
				foreach (var tagToAdd in tagsToAdd)
				{
					if (newTags.FindIndex(x => x.IsEquivalentTo(tagToAdd)) == -1)
						newTags.Add(tagToAdd);
				}
			}

			return newTags;
		}

		/// <summary>
		/// Updates the style by applying an update.
		/// </summary>
		public static NoteStyleDto UpdateStyle(NoteStyleDto style, NoteStyleDto styleToApply)
		{
			// Each property takes the value from styleToApply first, then from the existing style,
			// then the service default. MarkupStyle has no default and may end up null. Applying
			// only a color keeps the existing indicator and highlight, and a null existing style
			// gets the defaults.
			return new NoteStyleDto
			{
				Indicator = styleToApply.Indicator ?? style?.Indicator ?? NotesApiUtility.DefaultNoteIndicator,
				Color = styleToApply.Color ?? style?.Color ?? NotesApiUtility.DefaultNoteColor,
				Highlight = styleToApply.Highlight ?? style?.Highlight ?? NotesApiUtility.DefaultNoteHighlight,
				MarkupStyle = styleToApply.MarkupStyle ?? style?.MarkupStyle,
			};
		}

		/// <summary>
		/// Maps the specified request to arguments.
		/// </summary>
		public static ServiceResult<(IReadOnlyList<string> notebookIds, ICollection<NotebookField> fieldSet)> MapGetNotebooksRequest(GetNotebooksRequestDto request)
		{
			if (request is null)
				throw new ArgumentNullException(nameof(request));

			var ids = request.Ids;
			var documentIds = request.DocumentIds;

			// Exactly one of ids and documentIds must be non-empty. An empty list counts as not
			// set.
			if (!ids.IsNullOrEmpty())
			{
				if (!documentIds.IsNullOrEmpty())
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Both 'ids' and 'documentIds' must not be set."));
				foreach (var id in ids)
				{
					if (string.IsNullOrEmpty(id))
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Invalid notebook ID."));
				}
			}
			else
			{
				if (documentIds.IsNullOrEmpty())
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("One of 'ids' or 'documentIds' must be set."));
				var documentNotebookIds = new List<string>();
				foreach (var documentId in documentIds)
				{
					var parsedDocumentId = GuidUtility.TryFromLowerNoDashString(documentId);
					if (parsedDocumentId is null)
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Invalid document ID."));
					// Document IDs are checked as lowercase no-dash GUIDs and turned into external
					// notebook IDs by the byte-reversal mapping. The first bad entry fails the
					// whole request.
					documentNotebookIds.Add(CreateExternalIdFromDocumentId(parsedDocumentId.Value));
				}
				ids = documentNotebookIds;
			}

			var fieldSet = GetFieldSet(request.NotebookFields);

			return ServiceResult.Success((ids, fieldSet));
		}

		/// <summary>
		/// Maps the specified request to arguments.
		/// </summary>
		public static ServiceResult<FindNotebooksRequest> MapFindNotebooksRequest(FindNotebooksRequestDto request, NotesApiLocaleManager localeManager, NotesApiKind apiKind)
		{
			if (request is null)
				throw new ArgumentNullException(nameof(request));

			if (request.Sort is { } sortValue && !sortValue.IsDefined())
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest($"Unsupported sort '{request.Sort}'."));

			var fieldSet = GetFieldSet(request.NotebookFields);

			var locale = localeManager.GetLocale(request.UserLanguage ?? "en-US");

			// As with note keys, a null key is an error only when a next token was actually
			// supplied.
			var nextNotebookKey = NotebookKey.TryParse(request.Next);
			if (nextNotebookKey is null && request.Next is not null)
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Invalid 'next' field."));

			// Same default of 100 and same per-API-kind cap as the note limits in
			// MapFindNotesRequest.
			var limit = Math.Min(request.Limit ?? 100, apiKind == NotesApiKind.Spi ? int.MaxValue - 1 : 100_000);
			if (limit < 0)
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Limit must not be negative."));

			return ServiceResult.Success(new FindNotebooksRequest
			{
				Sort = request.Sort,
				Limit = limit,
				NextKey = nextNotebookKey,
				Fields = fieldSet,
				IsTrashed = request.IsTrashed ?? false,
				Locale = locale,
			});
		}

		/// <summary>
		/// Maps the create request to arguments.
		/// </summary>
		public static ServiceResult<(IReadOnlyList<EditNotebookRequest> requests, ICollection<NotebookField> fieldSet)> MapCreateNotebooksRequest(CreateNotebooksRequestDto request, NotesApiCallerKind callerKind)
		{
			if (request is null)
				throw new ArgumentNullException(nameof(request));

			var notebooks = request.Notebooks;
			var notebookOperations = request.Operations;
			var fieldSet = GetFieldSet(request.NotebookFields);

			if (notebooks is not null)
			{
				if (notebookOperations is not null)
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Both 'notebooks' and 'operations' cannot be used in the same request."));

				if (notebooks.Count == 0)
					return ServiceResult.Failure(ServiceErrors.CreateRequestFieldRequired("notebooks"));

				// The notebooks shortcut builds operations from the non-null properties, so a
				// notebook with NoteCount, DocumentId or Role set is rejected in
				// MapNotebookOperation.
				notebookOperations = notebooks.Select(notebook => new NotebookOperationDto { Notebook = notebook, FieldsToSet = GetSetFields(notebook).ToList() }).ToList();
			}

			if (notebookOperations is null || notebookOperations.Count == 0)
				return ServiceResult.Failure(ServiceErrors.CreateRequestFieldRequired("operations"));

			var requests = new List<EditNotebookRequest>();

			foreach (var operation in notebookOperations)
			{
				var operationResult = MapNotebookOperation(operation, isCreating: true, callerKind);
				if (operationResult.IsFailure)
					return operationResult.AsFailure();
				requests.Add(operationResult.Value);
			}

			return ServiceResult.Success(((IReadOnlyList<EditNotebookRequest>) requests, fieldSet));
		}

		/// <summary>
		/// Lists which notebook fields a DTO fills in, feeding the shortcut in
		/// MapCreateNotebooksRequest.
		/// </summary>
		private static IEnumerable<NotebookField> GetSetFields(NotebookDto notebook)
		{
			if (notebook.Id is not null)
				yield return NotebookField.Id;
			if (notebook.Revision is not null)
				yield return NotebookField.Revision;
			if (notebook.Created is not null)
				yield return NotebookField.Created;
			if (notebook.Modified is not null)
				yield return NotebookField.Modified;
			if (notebook.CreatedBy is not null)
				yield return NotebookField.CreatedBy;
			if (notebook.ModifiedBy is not null)
				yield return NotebookField.ModifiedBy;
			if (notebook.IsTrashed is not null)
				yield return NotebookField.IsTrashed;
			if (notebook.IsDeleted is not null)
				yield return NotebookField.IsDeleted;
			if (notebook.Title is not null)
				yield return NotebookField.Title;
			if (notebook.ImportId is not null)
				yield return NotebookField.ImportId;
			if (notebook.NoteCount is not null)
				yield return NotebookField.NoteCount;
			if (notebook.DocumentId is not null)
				yield return NotebookField.DocumentId;
			if (notebook.Role is not null)
				yield return NotebookField.Role;
		}

		/// <summary>
		/// Maps the edit request to arguments.
		/// </summary>
		public static async Task<ServiceResult<(IReadOnlyList<string> notebookIds, EditNotebookRequest request, ICollection<NotebookField> fields)>> MapEditNotebooksRequestAsync(EditNotebooksRequestDto request, NotesApiCallerKind callerKind, CancellationToken cancellationToken)
		{
			if (request is null)
				throw new ArgumentNullException(nameof(request));

			// As with note edits, one operation is applied to every notebook ID given.
			var notebookIds = request.Ids;
			if (notebookIds is null || notebookIds.Count == 0)
				return ServiceResult.Failure(ServiceErrors.CreateRequestFieldRequired("ids"));

			var operation = request.Operation;
			if (operation is null)
				return ServiceResult.Failure(ServiceErrors.CreateRequestFieldRequired("operation"));

			var mapOperationResult = MapNotebookOperation(operation, isCreating: false, callerKind);
			if (mapOperationResult.IsFailure)
				return mapOperationResult.AsFailure();

			var fields = GetFieldSet(request.NotebookFields);
			return ServiceResult.Success((notebookIds, mapOperationResult.Value, fields));
		}

		private static ServiceResult<EditNotebookRequest> MapNotebookOperation(NotebookOperationDto operation, bool isCreating, NotesApiCallerKind callerKind)
		{
			// Notebook operations support only setting fields. Without a notebook the result is
			// always a failure, whether or not fieldsToSet was sent.
			var notebook = operation.Notebook;
			if (notebook is not null)
			{
				if (operation.FieldsToSet is null)
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Operation with 'notebook' requires 'fieldsToSet'."));

				// Duplicate field names in fieldsToSet collapse into the set. The permission rules
				// below follow the note rules in MapNoteOperationAsync field by field.
				var fieldsToSet = operation.FieldsToSet.ToSet();
				bool isMigrator = callerKind == NotesApiCallerKind.Migrator;
				bool isImporter = callerKind == NotesApiCallerKind.Importer;

				// validate the ID
				if (fieldsToSet.Contains(NotebookField.Id))
				{
					if (!isCreating || !isMigrator)
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'id' cannot be set."));
					if (!Guid.TryParse(notebook.Id, out var id) || notebook.Id != GuidUtility.ToLowerNoDashString(id))
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'id' must be a lowercase no-dash GUID."));
				}

				// validate the revision
				if (fieldsToSet.Contains(NotebookField.Revision))
				{
					if (!isMigrator && !isImporter)
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'revision' cannot be set."));
					if (notebook.Revision is null)
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'revision' is missing."));
				}

				// validate the created time
				if (fieldsToSet.Contains(NotebookField.Created))
				{
					if (!isCreating || (!isMigrator && !isImporter))
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'created' cannot be set."));
					if (!NotesApiUtility.IsValidDateTime(notebook.Created))
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'created' is invalid."));
				}

				// validate the modified time
				if (fieldsToSet.Contains(NotebookField.Modified))
				{
					if (!isMigrator && !isImporter)
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'modified' must not be set."));
					if (!NotesApiUtility.IsValidDateTime(notebook.Modified))
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'modified' is invalid."));
				}

				// validate the created-by field
				if (fieldsToSet.Contains(NotebookField.CreatedBy))
				{
					if (!isCreating || !isMigrator)
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'createdBy' cannot be set."));
					if (!NotesApiUtility.IsValidAccountId(notebook.CreatedBy))
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'createdBy' is invalid."));
				}

				// validate the modified-by field
				if (fieldsToSet.Contains(NotebookField.ModifiedBy))
				{
					if (!isMigrator)
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'modifiedBy' cannot be set."));
					if (!NotesApiUtility.IsValidAccountId(notebook.ModifiedBy))
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'modifiedBy' is invalid."));
				}

				// validate trashed
				if (fieldsToSet.Contains(NotebookField.IsTrashed))
				{
					if (notebook.IsTrashed == null)
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'isTrashed' is missing."));
				}

				// validate deleted
				if (fieldsToSet.Contains(NotebookField.IsDeleted))
				{
					if (notebook.IsDeleted == null)
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'isDeleted' is missing."));
					if (isCreating && notebook.IsDeleted == true)
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'isDeleted' must not be true."));
				}

				if (fieldsToSet.Contains(NotebookField.Title))
				{
					if (notebook.Title == null)
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'title' is missing."));
					// The title must be present and at most 1024 characters. An empty title is
					// accepted.
					if (notebook.Title.Length > 1024)
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest(string.Format("'title' is too long (maximum length {0}).", 1024)));
				}

				// validate the import ID
				if (fieldsToSet.Contains(NotebookField.ImportId))
				{
					if (!isCreating || (!isMigrator && !isImporter))
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'importId' cannot be set."));
					if (!NotesApiUtility.IsValidImportId(notebook.ImportId))
						return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'importId' is invalid."));
				}

				// validate the note count field
				if (fieldsToSet.Contains(NotebookField.NoteCount))
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'noteCount' cannot be set."));

				// validate the document ID field
				if (fieldsToSet.Contains(NotebookField.DocumentId))
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'documentId' cannot be set."));

				// validate the role field
				if (fieldsToSet.Contains(NotebookField.Role))
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'role' cannot be set."));

				// The request holds the notebook and the field set that was checked, and nothing
				// else.
				return ServiceResult.Success(new EditNotebookRequest
				{
					Notebook = notebook,
					FieldsToSet = fieldsToSet,
				});
			}
			else
			{
				// fieldsToSet without a notebook gets a specific message. Otherwise the general
				// "not supported" failure follows.
				if (operation.FieldsToSet is not null)
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Operation with 'fieldsToSet' requires 'notebook'."));
			}

			return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Operation not supported."));
		}

		/// <summary>
		/// Maps the role from the specified role ID.
		/// </summary>
		public static Role MapRole(RoleId roleId)
		{
			// Maps the four known role IDs. Any other value throws ArgumentOutOfRangeException
			// rather than returning a default.
			if (roleId == RoleId.None)
				return Role.None;
			if (roleId == RoleId.Owner)
				return Role.Owner;
			if (roleId == RoleId.Editor)
				return Role.Editor;
			if (roleId == RoleId.Viewer)
				return Role.Viewer;

			throw new ArgumentOutOfRangeException(nameof(roleId), roleId, null);
		}

		/// <summary>
		/// Maps the role ID from the specified role.
		/// </summary>
		public static RoleId MapRole(Role? role)
		{
			// A null role maps to RoleId.None, the same as Role.None, so an absent role and an
			// explicit none give the same ID.
			if (role == null || role == Role.None)
				return RoleId.None;
			if (role == Role.Owner)
				return RoleId.Owner;
			if (role == Role.Editor)
				return RoleId.Editor;
			if (role == Role.Viewer)
				return RoleId.Viewer;

			throw new ArgumentOutOfRangeException(nameof(role), role, null);
		}

		/// <summary>
		/// Maps the note kind from the specified note kind ID.
		/// </summary>
		public static NoteKind MapNoteKind(this NoteKindId noteKindId) =>
			noteKindId == NoteKindId.Text ? NoteKind.Text : throw new ArgumentOutOfRangeException(nameof(noteKindId), noteKindId, null);

		/// <summary>
		/// Gets the folded content from one note, rich text, or clipping.
		/// </summary>
		public static async Task<string> GetFoldedContentAsync(string contentRichText, INotesDigitalLibraryService digitalLibraryService, Logger logger, CancellationToken cancellationToken)
		{
			// Null rich text gives null rather than an empty folded string.
			if (contentRichText == null)
				return null;

			string contentText = await digitalLibraryService.ConvertRichTextXmlToPlainTextAsync(contentRichText, cancellationToken).ConfigureAwait(false);
			// The rich text is made plain by the digital library service and then folded. The
			// leading space lets a search for a space plus a word match the first word too, the
			// same leading-space convention used for facet label matching.
			return " " + GetFoldedContentText(contentText, logger);
		}

		/// <summary>
		/// Gets the folded words from the query string, for matching purposes.
		/// </summary>
		public static IReadOnlyList<string> GetFoldedQueryWords(string query, Logger logger) => GetFoldedContentText(query, logger).SplitOnWhitespace(StringSplitOptions.RemoveEmptyEntries);

		/// <summary>
		/// Creates an ID for the specified note and kind.
		/// </summary>
		public static SyncId CreateSyncId(long noteId, SyncItemKind kind) => new SyncId(noteId.ToInvariantString(), kind);

		/// <summary>
		/// Parses the doc ID of the specified ID.
		/// </summary>
		public static long? TryGetDocId(this SyncId syncId) => InvariantConvert.TryParseInt64(syncId.DocId);

		/// <summary>
		/// Parses the doc ID of the specified ID and validates it.
		/// </summary>
		public static long GetDocId(this SyncId syncId) => syncId.TryGetDocId() ?? throw new FormatException($"Invalid doc ID: {syncId.DocId}");

		/// <summary>
		/// Determines whether the notes should be loaded suitably for text range lookups (to detect broken texts).
		/// </summary>
		public static bool ShouldGetTextRangeLookupsForNotes(ICollection<NoteField> noteFields, NoteAnchorSettings anchorSettings) =>
			(anchorSettings.TextRangeTargetFields || anchorSettings.TextRangeReferenceField) && noteFields?.Contains(NoteField.Anchors) == true;

		/// <summary>
		/// Applies lookups retrieved by text range to the specified note.
		/// </summary>
		public static void ApplyTextRangeLookupsForNotes(Dictionary<long, List<(int anchorIndex, NoteAnchorTextRangeLookupDto lookup)>> textRangeLookupsByNoteId, long noteId, NoteDto note)
		{
			// Lookups are found by note ID. Notes without an entry, or a null dictionary, are left
			// unchanged.
			if (textRangeLookupsByNoteId != null && textRangeLookupsByNoteId.TryGetValue(noteId, out var noteTextRangeLookups))
			{
				foreach (var (anchorIndex, lookup) in noteTextRangeLookups)
				{
					// The anchor index may point past the note's anchors or at an anchor without a
					// text range. In either case the lookup is skipped instead of throwing.
					var textRange = note?.Anchors?.ElementAtOrDefault(anchorIndex)?.TextRange;
					if (textRange is not null)
						textRange.Lookup = lookup;
				}
			}
		}

		/// <summary>
		/// Determines whether the specified resource ID is a personal resource (loose asset) rather than an installed resource from a bundle.
		/// </summary>
		public static bool IsPersonalResourceId(string resourceId) =>
			resourceId.StartsWith("PBB:", StringComparison.Ordinal) ||
			resourceId.StartsWith("Sermons-", StringComparison.Ordinal) ||
			resourceId.StartsWith("Illustrations-", StringComparison.Ordinal);

		/// <summary>
		/// Gets the partition range of the specified settings.
		/// </summary>
		public static (int partitionIndex, int partitionCount) GetPartitionRange(this UpdateAnchorsRepositorySettings settings)
		{
			// Defaults to one partition with index 0, so missing settings process everything.
			int partitionCount = settings.PartitionCount ?? 1;
			if (partitionCount <= 0)
				throw new ArgumentOutOfRangeException(nameof(settings), "PartitionCount must be positive.");

			// The index must lie in [0, count). With a count of 4, indexes 0 to 3 pass and 4
			// throws.
			var partitionIndex = settings.PartitionIndex ?? 0;
			if (partitionIndex < 0 || partitionIndex >= partitionCount)
				throw new ArgumentOutOfRangeException(nameof(settings), "PartitionIndex is out of range.");

			return (partitionIndex, partitionCount);
		}

		/// <summary>
		/// The same Bible collapsing as GetAnchorDataTypeName, but for a bare data type name with
		/// no reference part.
		/// </summary>
		private static string GetFacetDataTypeName(string dataTypeName) => !IsBibleDataTypeName(dataTypeName) ? dataTypeName : "bible";

		private static string GetFoldedContentText(string contentText, Logger logger)
		{
			// in case we have to skip over any part of the normalized string, decomposed surrogate pairs in high-mark combining chars,
			// we handle the normalize function exceptions ArgumentException to stop the normalize function by ignoring the remainder
			// while we're attempting to always provide key search results so very few would be missed if the ArgumentException should occur
			try
			{
				// FormD splits letters with accents into a base letter and combining marks, so the
				// mark filter below can drop them. "é" becomes "e" followed by a combining mark,
				// which is then removed.
				contentText = contentText.Normalize(NormalizationForm.FormD);
			}
			catch (ArgumentException exception)
			{
				// The first run of digits in the exception message is taken as the error position.
				// If there are none, the parse fails and the position is 0.
				int.TryParse(Regex.Match(exception.Message, "[0-9]+").Groups[0].Value, out int errorPosition);

				// Logs the UTF-16 units around the error position as 4-digit hex. Position 20 logs
				// units 15 to 25. The text is then folded without normalisation, so the search
				// text is still produced.
				logger?.Warn(exception, "Exception on Normalize: {0} / context at: {1}",
					exception.Message,
					string.Join(" ", contentText.ToCharArray().Skip(Math.Max(0, errorPosition - 5)).Take(11).Select(x => string.Format("{0:X04}", (int)x)))
				);
			}

			// Words from the word breaker are joined with single spaces, whatever whitespace or
			// punctuation separated them in the source.
			var stringBuilder = new StringBuilder(contentText.Length);

			// The neutral language is used, so word breaking does not depend on the note's
			// language.
			foreach (var segment in WordBreaker.GetWords(contentText, LanguageName.Neutral, WordBreakerOptions.None))
			{
				if (stringBuilder.Length > 0)
					stringBuilder.Append(' ');

				foreach (var ch in segment)
				{
					var unicodeCategory = char.GetUnicodeCategory(ch);
					// Combining marks and every punctuation category are dropped inside each word.
					// With accents already split off, "naïve" folds to "naive", and a dash or
					// apostrophe inside a word disappears.
					switch (unicodeCategory)
					{
						case UnicodeCategory.NonSpacingMark: // Mn
						case UnicodeCategory.SpacingCombiningMark: // Mc
						case UnicodeCategory.EnclosingMark: // Me

						case UnicodeCategory.ConnectorPunctuation: // Pc
						case UnicodeCategory.DashPunctuation: // Pd
						case UnicodeCategory.OpenPunctuation: // Ps
						case UnicodeCategory.ClosePunctuation: // Pe
						case UnicodeCategory.InitialQuotePunctuation: // Pi
						case UnicodeCategory.FinalQuotePunctuation: // Pf
						case UnicodeCategory.OtherPunctuation: // Po
							continue;
					}

					stringBuilder.Append(ch);
				}
			}

			// The case folding runs last, on the joined text, so query words and note content fold
			// the same way.
			return stringBuilder.ToString().FoldCase();
		}

		/// <summary>
		/// A null field list gives the shared default set, which holds only Id. A given list is
		/// copied into a new set, which removes duplicates.
		/// </summary>
		private static ICollection<NoteField> GetFieldSet(IEnumerable<NoteField> noteFields) => noteFields?.ToSet() ?? s_defaultNoteFieldSet;

		private static ICollection<NotebookField> GetFieldSet(IEnumerable<NotebookField> notebookFields) => notebookFields?.ToSet() ?? s_defaultNotebookFieldSet;

		/// <summary>
		/// Limit for plain tag text, used by ValidateNoteTag and given in its error message.
		/// </summary>
		private const int c_maximumTagLength = 100;
		/// <summary>
		/// Limit for a headword anchor's language name, used by ValidateNoteAnchor.
		/// </summary>
		private const int c_maximumLanguageNameLength = 10;
		/// <summary>
		/// The default sets are shared by every call that omits its field list, so callers must not
		/// add to them.
		/// </summary>
		private static readonly ICollection<NoteField> s_defaultNoteFieldSet = new HashSet<NoteField> { NoteField.Id };
		private static readonly ICollection<NotebookField> s_defaultNotebookFieldSet = new HashSet<NotebookField> { NotebookField.Id };
		/// <summary>
		/// Names accepted as they are by IsValidMarkupStyle without the indicator/color syntax. The
		/// set uses the default string comparer, so the match is case-sensitive and ordinal.
		/// </summary>
		private static readonly ICollection<string> s_systemStyleNames = new HashSet<string> { "BlueForeground", "BrownForeground", "GrayForeground", "GreenForeground", "OrangeForeground", "PinkForeground", "PurpleForeground", "RedForeground", "YellowForeground", "Blue", "Brown", "Gray", "Green", "Orange", "Pink", "Purple", "Red", "Yellow", "AllCaps", "BlueUnderline", "BoldText", "Box", "Brackets", "ColorBox", "DoubleBox", "DoubleUnderline", "Exclamation", "GreenUnderline", "InlinePointers", "LargeText", "LeftMarginBarRed", "LeftMarginPointer", "NewlineBeforeAndAfter", "OnFire", "OrangeOutline", "OrangeWavyUnderline", "Outline", "PencilUnderline", "Question", "RedUnderline", "Shadow", "Strike", "TripleUnderline", "YellowGlow", "BlueHighlighter", "BrownHighlighter", "GrayHighlighter", "GreenHighlighter", "OrangeHighlighter", "PinkHighlighter", "PurpleHighlighter", "RedHighlighter", "YellowHighlighter", "Atonement", "Believe", "Bless", "Blood", "Circumcised", "ComingOfTheLord", "Clock", "Covenant", "Cry", "Curse", "DayOfTheLord", "Death", "Devil", "EternalLife", "God", "GodsLove", "Gospel", "Grace", "Holy", "HolySpirit", "Israel", "JesusChrist", "Kingdom", "Land", "Law", "Listen", "Love", "Location", "Nations", "Pray", "Redeem", "Remnant", "Repent", "Righteous", "Sign", "Sin", "Suffer", "Tabernacle", "Unholy", "Unrighteous", "Wrath" };
	}
}
