/*
 * Carries the createNotes input. Notes are given as bare NoteDto values or as operations, which
 * Program uses so it can also move them, along with fields to return and anchor settings.
 */
using System.Collections.Generic;
using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// Request for createNotes.
	/// </summary>
	public sealed class CreateNotesRequestDto : ServiceDto<CreateNotesRequestDto>
	{
		public IReadOnlyList<NoteDto> Notes { get; set; }
		public IReadOnlyList<NoteOperationDto> Operations { get; set; }
		public IReadOnlyList<NoteField> NoteFields { get; set; }
		public NoteAnchorSettingsDto AnchorSettings { get; set; }
	}
}
