/*
 * Carries the changeNoteStyles input as a read-only list of NoteStyleChangeDto entries.
 */
using System.Collections.Generic;
using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// Request for changeNoteStyles.
	/// </summary>
	public sealed class ChangeNoteStylesRequestDto : ServiceDto<ChangeNoteStylesRequestDto>
	{
		public IReadOnlyList<NoteStyleChangeDto> Changes { get; set; }
	}
}
