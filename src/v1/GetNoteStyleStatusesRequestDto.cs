/*
 * Carries the getNoteStyleStatuses input: the NoteStyleDto values whose statuses are asked for.
 */
using System.Collections.Generic;
using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// Request for getNoteStyleStatuses.
	/// </summary>
	public sealed class GetNoteStyleStatusesRequestDto : ServiceDto<GetNoteStyleStatusesRequestDto>
	{
		public IReadOnlyList<NoteStyleDto> Styles { get; set; }
	}
}
