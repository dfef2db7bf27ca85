/*
 * Carries the findNotes input: a query, facet filters and a note-ID filter, a sort and a Start,
 * NoteLimit and PreviousNoteLimit, the fields to return with their anchor settings, a trashed
 * flag, the facets wanted with their find text, a time-zone offset in minutes, a total flag, a
 * user language and a resource.
 */
using System.Collections.Generic;
using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// Request for findNotes.
	/// </summary>
	public sealed class FindNotesRequestDto : ServiceDto<FindNotesRequestDto>
	{
		public string Query { get; set; }
		public IReadOnlyList<NoteFacetFilterDto> Filters { get; set; }
		public IReadOnlyList<string> FilterNoteIds { get; set; }
		public NoteSort? Sort { get; set; }
		public FindNotesStartDto Start { get; set; }
		public int? NoteLimit { get; set; }
		public int? PreviousNoteLimit { get; set; }
		public IReadOnlyList<NoteField> NoteFields { get; set; }
		public NoteAnchorSettingsDto AnchorSettings { get; set; }
		public bool? IsTrashed { get; set; }
		public IReadOnlyList<NoteFacetRequestDto> Facets { get; set; }
		public string FacetFindText { get; set; }
		public int? TzoMinutes { get; set; }
		public bool? NoteTotalField { get; set; }
		public string UserLanguage { get; set; }
		public NotesResourceDto Resource { get; set; }
	}
}
