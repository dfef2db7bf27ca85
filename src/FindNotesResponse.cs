using System.Collections.Generic;
using Torbevex.NotesApi.v1;

namespace Torbevex.NotesApi.Core
{
	/// <summary>
	/// A response from fetching a list of notes.
	/// </summary>
	public sealed class FindNotesResponse
	{
		/// <summary>
		/// Gets or sets the notes. If START was specified, contains the next notes after the matching note.
		/// </summary>
		public IReadOnlyList<NoteDto> Notes { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether there are more notes after the ones in this response.
		/// </summary>
		public bool MoreNotes { get; set; }

		/// <summary>
		/// Gets or sets the notes before the START note. Only returned if START and BACK were specified.
		/// </summary>
		public IReadOnlyList<NoteDto> PreviousNotes { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether there are more notes before the ones in this response.
		/// Only returned if START and BACK were specified.
		/// </summary>
		public bool? MorePreviousNotes { get; set; }

		/// <summary>
		/// Gets or sets the key of the first note.
		/// </summary>
		public NoteKey FirstNoteKey { get; set; }

		/// <summary>
		/// Gets or sets the key corresponding to NEXT, for use in the NEXT query parameter in the next request to get more notes.
		/// </summary>
		public NoteKey NextNoteKey { get; set; }

		/// <summary>
		/// Gets or sets the total number of notes found. Only returned if TOTAL was requested.
		/// </summary>
		public int? NoteTotal { get; set; }

		/// <summary>
		/// Gets or sets the responses to the facet requests.
		/// </summary>
		public IReadOnlyList<NotesFacetResponse> FacetResponses { get; set; }

		/// <summary>
		/// Gets a value indicating whether the value of `?start=` doesn't apply to these results.
		/// </summary>
		public bool IsInvalidStartNoteKey { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the note identified with `?start=` was missing.
		/// (The value was valid, just that note wasn't in the returned result.)
		/// </summary>
		public bool IsStartMissing { get; set; }
	}
}
