/*
 * Returns one ServiceResult per notebook, so each can succeed or fail on its own; Program reads
 * the new ID from the first.
 */
using System.Collections.Generic;
using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// Response for createNotebooks.
	/// </summary>
	public sealed class CreateNotebooksResponseDto : ServiceDto<CreateNotebooksResponseDto>
	{
		public IReadOnlyList<ServiceResult<NotebookDto>> Results { get; set; }
	}
}
