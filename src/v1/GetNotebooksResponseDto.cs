/*
 * Returns one ServiceResult per notebook asked for, each a NotebookDto or an error.
 */
using System.Collections.Generic;
using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// Response for getNotebooks.
	/// </summary>
	public sealed class GetNotebooksResponseDto : ServiceDto<GetNotebooksResponseDto>
	{
		public IReadOnlyList<ServiceResult<NotebookDto>> Results { get; set; }
	}
}
