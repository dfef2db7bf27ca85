/*
 * Returns Notes and PreviousNotes, each with its own More flag, along with first and next note
 * keys, a NoteTotal paired with the request's NoteTotalField, facet results, the user language and
 * an IsStartMissing flag.
 */
using System.Collections.Generic;
using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// Response for findNotes.
	/// </summary>
	public sealed class FindNotesResponseDto : ServiceDto<FindNotesResponseDto>
	{
		public IReadOnlyList<NoteDto> Notes { get; set; }
		public bool? MoreNotes { get; set; }
		public IReadOnlyList<NoteDto> PreviousNotes { get; set; }
		public bool? MorePreviousNotes { get; set; }
		public string FirstNoteKey { get; set; }
		public string NextNoteKey { get; set; }
		public int? NoteTotal { get; set; }
		public IReadOnlyList<NoteFacetResponseDto> Facets { get; set; }
		public string UserLanguage { get; set; }
		public bool? IsStartMissing { get; set; }
	}
}
