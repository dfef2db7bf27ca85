using Torbevex.NotesApi.v1;
using System.Collections.Generic;

namespace Torbevex.NotesApi.Core
{
	/// <summary>
	/// Contains the data about a note style and the note ids that have that style.
	/// </summary>
	public sealed class NotesWithNoteStyle
	{
		/// <summary>
		/// Gets or sets the note style
		/// </summary>
		public NoteStyleDto Style { get; set; }

		/// <summary>
		/// Gets or sets the note ids with this style
		/// </summary>
		public IReadOnlyList<string> NoteIds { get; set; }
	}
}
