using System.Collections.Generic;
using Torbevex.NotesApi.v1;

namespace Torbevex.NotesApi.Core
{
	/// <summary>
	/// A request to edit an existing note.
	/// </summary>
	public sealed class EditNoteRequest
	{
		/// <summary>
		/// Gets or sets the note ID, notebook ID, and the current note modified date.
		/// </summary>
		public NoteDto Note { get; set; }

		/// <summary>
		/// Gets or sets the list of updateable note fields with new values.
		/// </summary>
		public ICollection<NoteField> FieldsToSet { get; set; }

		/// <summary>
		/// Gets or sets the additional anchors to add.
		/// </summary>
		public IReadOnlyList<NoteAnchorDto> AnchorsToAdd { get; set; }

		/// <summary>
		/// Gets or sets the anchors to remove.
		/// </summary>
		public IReadOnlyList<NoteAnchorDto> AnchorsToRemove { get; set; }

		/// <summary>
		/// Gets or sets the tags to add.
		/// </summary>
		public IReadOnlyList<NoteTagDto> TagsToAdd { get; set; }

		/// <summary>
		/// Gets or sets the tags to remove.
		/// </summary>
		public IReadOnlyList<NoteTagDto> TagsToRemove { get; set; }

		/// <summary>
		/// Gets or sets the style to apply.
		/// </summary>
		public NoteStyleDto StyleToApply { get; set; }

		/// <summary>
		/// Gets or sets the note and range of selected text to move to another notebook.
		/// </summary>
		public NoteMoveOperationDto NoteMove { get; set; }
	}
}
