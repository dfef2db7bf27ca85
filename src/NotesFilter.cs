/*
 * Turns one facet filter DTO into a NotesFilter whose properties are all unset except the one for
 * the requested field, or returns an invalid-request failure describing the first problem found.
 * TryCreate first reconciles the DTO's single Value and list Values into both a single value and a
 * list. It then dispatches on the field to check and store the matching property. Guide sections
 * and input IDs keep the whole list, while other fields keep one string or a parsed facet.
 * MergeDateFacets is a separate helper that combines two optional date facets by keeping the
 * narrower day window.
 */
using System.Collections.Generic;
using System.Linq;
using Facility.Core;
using Torbevex.NotesApi.v1;

namespace Torbevex.NotesApi.Core
{
	/// <summary>
	/// A service filter that contains precisely one filter value.
	/// </summary>
	public sealed class NotesFilter
	{
		/// <summary>
		/// Tries to create the service filter from the specified DTO.
		/// </summary>
		public static ServiceResult<NotesFilter> TryCreate(NoteFacetFilterDto filterDto)
		{
			// The instance is filled in step by step but only returned on the final success path,
			// so a failure never hands back a partly set filter.
			var notesFilter = new NotesFilter();

			var field = filterDto.Field;
			if (field is null)
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Missing filter field."));
			var value = filterDto.Value;
			var values = filterDto.Values;
			// When only Values is supplied it must be non-empty, and more than one entry is
			// allowed only for AnchorGuideSection and AnchorInputId. For example, Values ["a","b"]
			// fails for Tag, but for AnchorGuideSection it sets value to "a" and keeps both
			// entries in values.
			if (value == null)
			{
				if (values == null || values.Count == 0)
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest($"Missing value for filter field '{field}'."));
				if (values.Count == 1 || field == NoteFacetField.AnchorGuideSection || field == NoteFacetField.AnchorInputId)
					value = values[0];
				else
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest($"Multiple values not supported for '{field}'."));
			}
			else
			{
				// A lone Value is wrapped in a one-element array so the list-based branches below
				// can read values either way; supplying both Value and Values is rejected.
				if (values == null)
					values = new[] { value };
				else
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest($"Has both value and values for filter field '{field}'."));
			}

			// Each branch sets exactly one property, and most read only value. This means that for
			// AnchorGuideSection and AnchorInputId only the list-reading branches see anything
			// past the first entry.
			if (field == NoteFacetField.NoteKind)
			{
				// The string is parsed into the facet type, and values for which IsDefined is
				// false are rejected with the raw value echoed in the message.
				var noteKind = new NoteKind(value);
				if (!noteKind.IsDefined())
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Filter has invalid value: " + value));
				notesFilter.NoteKind = noteKind;
			}
			else if (field == NoteFacetField.Created)
			{
				var dateFacet = new DateFacet(value);
				if (!dateFacet.IsDefined())
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Filter has invalid value: " + value));
				notesFilter.CreatedDateFacet = dateFacet;
			}
			else if (field == NoteFacetField.Modified)
			{
				var dateFacet = new DateFacet(value);
				if (!dateFacet.IsDefined())
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Filter has invalid value: " + value));
				notesFilter.ModifiedDateFacet = dateFacet;
			}
			else if (field == NoteFacetField.AnchorKind)
			{
				var noteAnchorKind = new NoteAnchorKind(value);
				if (!noteAnchorKind.IsDefined())
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Filter has invalid value: " + value));
				notesFilter.AnchorKind = noteAnchorKind;
			}
			else if (field == NoteFacetField.AnchorDataType)
			{
				if (string.IsNullOrWhiteSpace(value))
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Filter has invalid value."));
				// Any name that NotesCoreUtility.IsBibleDataTypeName accepts is stored as "bible",
				// so different bible data type names produce the same filter value.
				notesFilter.AnchorDataType = NotesCoreUtility.IsBibleDataTypeName(value) ? "bible" : value;
			}
			else if (field == NoteFacetField.AnchorLanguage)
			{
				if (string.IsNullOrWhiteSpace(value))
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Filter has invalid value."));
				notesFilter.AnchorLanguage = value;
			}
			else if (field == NoteFacetField.AnchorResource)
			{
				if (string.IsNullOrWhiteSpace(value))
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Filter has invalid value."));
				notesFilter.AnchorResource = value;
			}
			else if (field == NoteFacetField.AnchorBibleBook)
			{
				if (string.IsNullOrWhiteSpace(value))
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Filter has invalid value."));
				notesFilter.AnchorBibleBook = value;
			}
			else if (field == NoteFacetField.AnchorWorkflowTemplate)
			{
				if (string.IsNullOrWhiteSpace(value))
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Filter has invalid value."));
				notesFilter.AnchorWorkflowTemplate = value;
			}
			else if (field == NoteFacetField.AnchorWorkflowKey)
			{
				if (string.IsNullOrWhiteSpace(value))
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Filter has invalid value."));
				notesFilter.AnchorWorkflowKey = value;
			}
			else if (field == NoteFacetField.AnchorGuideSection)
			{
				// Every list entry is checked because the whole list is stored; one blank entry
				// makes the entire filter fail.
				if (values.Any(string.IsNullOrWhiteSpace))
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Filter has invalid value."));
				notesFilter.AnchorGuideSections = values;
			}
			else if (field == NoteFacetField.AnchorInputId)
			{
				if (values.Any(string.IsNullOrWhiteSpace))
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Filter has invalid value."));
				notesFilter.AnchorInputIds = values;
			}
			else if (field == NoteFacetField.Tag)
			{
				if (string.IsNullOrWhiteSpace(value))
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Filter has invalid value."));
				notesFilter.Tag = value;
			}
			else if (field == NoteFacetField.Notebook)
			{
				// Unlike the other string fields, the notebook value has no blank check here and
				// is stored exactly as given.
				notesFilter.NotebookId = value;
			}
			else if (field == NoteFacetField.Author)
			{
				var authorFacet = new AuthorFacet(value);
				if (!authorFacet.IsDefined())
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Filter has invalid value: " + value));
				notesFilter.AuthorFacet = authorFacet;
			}
			else
			{
				// Any field not matched above, including one valid for other requests, ends here
				// as an invalid request.
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest($"Unknown filter field '{field}'."));
			}

			return ServiceResult.Success(notesFilter);
		}

		/// <summary>
		/// Merge two date facets, returning the one with the smaller day count (the first one if the counts are equal).
		/// </summary>
		public static DateFacet? MergeDateFacets(DateFacet? dateFacet1, DateFacet? dateFacet2)
		{
			// If either facet is null the other is returned unchanged, so two nulls yield null.
			if (dateFacet1 == null)
				return dateFacet2;
			if (dateFacet2 == null)
				return dateFacet1;
			// The smaller day count wins and ties keep the first argument. For example, Last7Days
			// and Last30Days compare 7 <= 30, giving Last7Days. Because unknown facets count as 0,
			// they win over any of the four known ones.
			return GetDateFacetDayCount(dateFacet1.Value) <= GetDateFacetDayCount(dateFacet2.Value) ? dateFacet1 : dateFacet2;
		}

		/// <summary>
		/// Maps Today, Last7Days, Last14Days and Last30Days to 1, 7, 14 and 30 days; every other
		/// facet maps to 0.
		/// </summary>
		private static int GetDateFacetDayCount(DateFacet dateFacet)
		{
			if (dateFacet == DateFacet.Today)
				return 1;
			if (dateFacet == DateFacet.Last7Days)
				return 7;
			if (dateFacet == DateFacet.Last14Days)
				return 14;
			if (dateFacet == DateFacet.Last30Days)
				return 30;
			return 0;
		}

		/// <summary>
		/// The <see cref="NoteDetailDto.NoteKind"/> value.
		/// </summary>
		public NoteKind? NoteKind { get; private set; }

		/// <summary>
		/// The <see cref="NoteDetailDto.Created"/> date facet.
		/// </summary>
		public DateFacet? CreatedDateFacet { get; private set; }

		/// <summary>
		/// The <see cref="NoteDetailDto.Modified"/> date facet.
		/// </summary>
		public DateFacet? ModifiedDateFacet { get; private set; }

		/// <summary>
		/// The <see cref="NoteAnchorDetailDto.Kind"/> value.
		/// </summary>
		public NoteAnchorKind? AnchorKind { get; private set; }

		/// <summary>
		/// The <see cref="NoteAnchorDetailDto.DataType"/> value.
		/// </summary>
		public string AnchorDataType { get; private set; }

		/// <summary>
		/// The <see cref="NoteAnchorDetailDto.Language"/> value.
		/// </summary>
		public string AnchorLanguage { get; private set; }

		/// <summary>
		/// The <see cref="NoteAnchorDetailDto.Resource"/> value.
		/// </summary>
		public string AnchorResource { get; private set; }

		/// <summary>
		/// The <see cref="NoteAnchorDetailDto.BibleBook"/> value.
		/// </summary>
		public string AnchorBibleBook { get; private set; }

		/// <summary>
		/// The <see cref="NoteAnchorDetailDto.WorkflowId"/> value.
		/// </summary>
		public string AnchorWorkflowTemplate { get; private set; }

		/// <summary>
		/// The <see cref="NoteAnchorDetailDto.WorkflowKey"/> value.
		/// </summary>
		public string AnchorWorkflowKey { get; private set; }

		/// <summary>
		/// The <see cref="NoteAnchorDetailDto.GuideSections"/> value.
		/// </summary>
		public IReadOnlyList<string> AnchorGuideSections { get; private set; }

		/// <summary>
		/// The <see cref="NoteAnchorDetailDto.InputIds"/> value.
		/// </summary>
		public IReadOnlyList<string> AnchorInputIds { get; private set; }

		/// <summary>
		/// The <see cref="NoteDetailDto.Tags"/> value.
		/// </summary>
		public string Tag { get; private set; }

		/// <summary>
		/// The <see cref="NoteDetailDto.Notebooks"/> value.
		/// </summary>
		public string NotebookId { get; private set; }

		/// <summary>
		/// The <see cref="NoteDetailDto.Author" /> value.
		/// </summary>
		public AuthorFacet? AuthorFacet { get; private set; }

		/// <summary>
		/// With the constructor private and every setter private, TryCreate is the only way to
		/// obtain an instance, so its checks always run first.
		/// </summary>
		private NotesFilter()
		{
		}
	}
}
