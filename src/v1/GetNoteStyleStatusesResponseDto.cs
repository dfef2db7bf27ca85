/*
 * Returns the getNoteStyleStatuses output as a list of NoteStyleStatusDto entries.
 */
using System.Collections.Generic;
using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// Response for getNoteStyleStatuses.
	/// </summary>
	public sealed class GetNoteStyleStatusesResponseDto : ServiceDto<GetNoteStyleStatusesResponseDto>
	{
		public IReadOnlyList<NoteStyleStatusDto> Statuses { get; set; }
	}
}
