/*
 * Carries the getNotebooks input: notebook IDs, document IDs (NotebookDto has a DocumentId), and
 * the notebook fields to return.
 */
using System.Collections.Generic;
using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// Request for getNotebooks.
	/// </summary>
	public sealed class GetNotebooksRequestDto : ServiceDto<GetNotebooksRequestDto>
	{
		public IReadOnlyList<string> Ids { get; set; }
		public IReadOnlyList<string> DocumentIds { get; set; }
		public IReadOnlyList<NotebookField> NotebookFields { get; set; }
	}
}
