/*
 * Carries the createNotebooks input. Notebooks are given either as bare NotebookDto values, the
 * form Program uses, or as operations with FieldsToSet, along with the notebook fields wanted back
 * and a user language.
 */
using System.Collections.Generic;
using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// Request for createNotebooks.
	/// </summary>
	public sealed class CreateNotebooksRequestDto : ServiceDto<CreateNotebooksRequestDto>
	{
		public IReadOnlyList<NotebookDto> Notebooks { get; set; }
		public IReadOnlyList<NotebookOperationDto> Operations { get; set; }
		public IReadOnlyList<NotebookField> NotebookFields { get; set; }
		public string UserLanguage { get; set; }
	}
}
