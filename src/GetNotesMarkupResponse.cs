using System.Collections.Generic;
using Torbevex.NotesApi.v1;

namespace Torbevex.NotesApi.Core
{
	/// <summary>
	/// A response from fetching markup for a document.
	/// </summary>
	public sealed class GetNotesMarkupResponse
	{
		/// <summary>
		/// Gets or sets the note markups.
		/// </summary>
		public IReadOnlyList<(int Offset, int Length, string NoteId, bool StartsBefore, bool EndsAfter)> Markups { get; set; }

		/// <summary>
		/// Gets or sets the notes, in no particular order and without duplicates, that are the targets of the markups.
		/// </summary>
		public IReadOnlyList<NoteDto> Notes { get; set; }

		/// <summary>
		/// Gets or sets the offset to use in the next request to get more notes.
		/// </summary>
		public int? Next { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether there are more notes after the ones in this response.
		/// </summary>
		public bool Partial { get; set; }
	}
}
