/*
 * Carries the editNotes input: note IDs, a single NoteOperationDto for all of them, the fields to
 * return and anchor settings. Program edits one note this way.
 */
using System.Collections.Generic;
using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// Request for editNotes.
	/// </summary>
	public sealed class EditNotesRequestDto : ServiceDto<EditNotesRequestDto>
	{
		public IReadOnlyList<string> Ids { get; set; }
		public NoteOperationDto Operation { get; set; }
		public IReadOnlyList<NoteField> NoteFields { get; set; }
		public NoteAnchorSettingsDto AnchorSettings { get; set; }
	}
}
