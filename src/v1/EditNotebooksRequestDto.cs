/*
 * Carries the editNotebooks input: notebook IDs, a single operation for all the listed IDs, the
 * notebook fields to return and a user language.
 */
using System.Collections.Generic;
using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// Request for editNotebooks.
	/// </summary>
	public sealed class EditNotebooksRequestDto : ServiceDto<EditNotebooksRequestDto>
	{
		public IReadOnlyList<string> Ids { get; set; }
		public NotebookOperationDto Operation { get; set; }
		public IReadOnlyList<NotebookField> NotebookFields { get; set; }
		public string UserLanguage { get; set; }
	}
}
