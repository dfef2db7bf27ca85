/*
 * Returns one ServiceResult per note, each holding a NoteDto or its own error.
 */
using System.Collections.Generic;
using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// Response for createNotes.
	/// </summary>
	public sealed class CreateNotesResponseDto : ServiceDto<CreateNotesResponseDto>
	{
		public IReadOnlyList<ServiceResult<NoteDto>> Results { get; set; }
	}
}
