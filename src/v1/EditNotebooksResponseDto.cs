/*
 * Returns one ServiceResult per edited notebook, each a NotebookDto or an error.
 */
using System.Collections.Generic;
using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// Response for editNotebooks.
	/// </summary>
	public sealed class EditNotebooksResponseDto : ServiceDto<EditNotebooksResponseDto>
	{
		public IReadOnlyList<ServiceResult<NotebookDto>> Results { get; set; }
	}
}
