using Torbevex.NotesApi.v1;

namespace Torbevex.NotesApi.Core
{
	/// <summary>
	/// Response to a request to fetch a note.
	/// </summary>
	public sealed class GetNoteResponse
	{
		/// <summary>
		/// Gets or sets a value indicating whether the note is missing (or the query's API key doesn't have permission).
		/// </summary>
		public bool IsNoteMissing { get; set; }

		/// <summary>
		/// Gets or sets the ID of the note (if the error was missing rather than malformed).
		/// </summary>
		public long? NoteId { get; set; }

		/// <summary>
		/// Gets or sets the note.
		/// </summary>
		public NoteDto Note { get; set; }
	}
}
