/*
 * Returns one ServiceResult per requested note, each a NoteDto or an error.
 */
using System.Collections.Generic;
using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// Response for getNotes.
	/// </summary>
	public sealed class GetNotesResponseDto : ServiceDto<GetNotesResponseDto>
	{
		public IReadOnlyList<ServiceResult<NoteDto>> Results { get; set; }
	}
}
