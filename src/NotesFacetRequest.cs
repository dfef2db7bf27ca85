using Facility.Core;
using Torbevex.NotesApi.v1;

namespace Torbevex.NotesApi.Core
{
	/// <summary>
	/// A request to retrieve facet data for a single field (not a general query).
	/// </summary>
	public sealed class NotesFacetRequest
	{
		/// <summary>
		/// Tries to create the service filter from the specified DTO.
		/// </summary>
		public static ServiceResult<NotesFacetRequest> TryCreate(NoteFacetRequestDto requestDto)
		{
			// Exactly one term-limit property is set on success; the others stay null, so a caller
			// can tell which field was requested by which limit is non-null.
			var notesFacetRequest = new NotesFacetRequest();

			var field = requestDto.Field;
			if (field is null)
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Missing filter field."));
			// An omitted term limit defaults to 10; zero or a negative limit is rejected rather
			// than treated as unlimited.
			var termLimit = requestDto.TermLimit ?? 10;
			if (termLimit <= 0)
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest($"Invalid termLimit for field '{field}'."));

			// The request covers facetable fields only, so filter-only fields such as the workflow
			// and input id fields fall through to the unsupported error.
			if (field == NoteFacetField.NoteKind)
				notesFacetRequest.NoteKindTermLimit = termLimit;
			else if (field == NoteFacetField.Created)
				notesFacetRequest.CreatedTermLimit = termLimit;
			else if (field == NoteFacetField.Modified)
				notesFacetRequest.ModifiedTermLimit = termLimit;
			else if (field == NoteFacetField.AnchorKind)
				notesFacetRequest.AnchorKindTermLimit = termLimit;
			else if (field == NoteFacetField.AnchorDataType)
				notesFacetRequest.AnchorDataTypeTermLimit = termLimit;
			else if (field == NoteFacetField.AnchorLanguage)
				notesFacetRequest.AnchorLanguageTermLimit = termLimit;
			else if (field == NoteFacetField.AnchorResource)
				notesFacetRequest.AnchorResourceTermLimit = termLimit;
			else if (field == NoteFacetField.AnchorBibleBook)
				notesFacetRequest.AnchorBibleBookTermLimit = termLimit;
			else if (field == NoteFacetField.AnchorGuideSection)
				notesFacetRequest.AnchorGuideSectionTermLimit = termLimit;
			else if (field == NoteFacetField.Tag)
				notesFacetRequest.TagTermLimit = termLimit;
			else if (field == NoteFacetField.Notebook)
				notesFacetRequest.NotebookTermLimit = termLimit;
			else if (field == NoteFacetField.Author)
				notesFacetRequest.AuthorTermLimit = termLimit;
			else
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest($"Field '{field}' not supported for faceting."));

			// A failure return leaves no partially filled request reachable, because the instance
			// is only handed out here.
			return ServiceResult.Success(notesFacetRequest);
		}

		/// <summary>
		/// The maximum number of terms to return for the <see cref="NoteFacetField.NoteKind" /> field.
		/// </summary>
		public int? NoteKindTermLimit { get; private set; }

		/// <summary>
		/// The maximum number of terms to return for the <see cref="NoteFacetField.Created" /> field.
		/// </summary>
		public int? CreatedTermLimit { get; private set; }

		/// <summary>
		/// The maximum number of terms to return for the <see cref="NoteFacetField.Modified" /> field.
		/// </summary>
		public int? ModifiedTermLimit { get; private set; }

		/// <summary>
		/// The maximum number of terms to return for the <see cref="NoteFacetField.AnchorKind" /> field.
		/// </summary>
		public int? AnchorKindTermLimit { get; set; }

		/// <summary>
		/// The maximum number of terms to return for the <see cref="NoteFacetField.AnchorDataType" /> field.
		/// </summary>
		public int? AnchorDataTypeTermLimit { get; set; }

		/// <summary>
		/// The maximum number of terms to return for the <see cref="NoteFacetField.AnchorLanguage" /> field.
		/// </summary>
		public int? AnchorLanguageTermLimit { get; set; }

		/// <summary>
		/// The maximum number of terms to return for the <see cref="NoteFacetField.AnchorResource" /> field.
		/// </summary>
		public int? AnchorResourceTermLimit { get; set; }

		/// <summary>
		/// The maximum number of terms to return for the <see cref="NoteFacetField.AnchorBibleBook" /> field.
		/// </summary>
		public int? AnchorBibleBookTermLimit { get; set; }

		/// <summary>
		/// The maximum number of terms to return for the <see cref="NoteFacetField.AnchorGuideSection" /> field.
		/// </summary>
		public int? AnchorGuideSectionTermLimit { get; set; }

		/// <summary>
		/// The maximum number of terms to return for the <see cref="NoteFacetField.Tag" /> field.
		/// </summary>
		public int? TagTermLimit { get; set; }

		/// <summary>
		/// The maximum number of terms to return for the <see cref="NoteFacetField.Notebook" /> field.
		/// </summary>
		public int? NotebookTermLimit { get; set; }

		/// <summary>
		/// The maximum number of terms to return for the <see cref="NoteFacetField.Author" /> field.
		/// </summary>
		public int? AuthorTermLimit { get; set; }

		/// <summary>
		/// Private so that instances come only from TryCreate and always carry one validated limit.
		/// </summary>
		private NotesFacetRequest()
		{
		}
	}
}
