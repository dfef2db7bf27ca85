/*
 * Pairs a NotebookDto with the NotebookField names whose values it sets.
 */
using System.Collections.Generic;
using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// Sets notebook fields.
	/// </summary>
	public sealed class NotebookOperationDto : ServiceDto<NotebookOperationDto>
	{
		public NotebookDto Notebook { get; set; }
		public IReadOnlyList<NotebookField> FieldsToSet { get; set; }
	}
}
