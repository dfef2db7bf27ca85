/*
 * Returns one ServiceResult per edited note, each a NoteDto or an error.
 */
using System.Collections.Generic;
using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// Response for editNotes.
	/// </summary>
	public sealed class EditNotesResponseDto : ServiceDto<EditNotesResponseDto>
	{
		public IReadOnlyList<ServiceResult<NoteDto>> Results { get; set; }
	}
}
