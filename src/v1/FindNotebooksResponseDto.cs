/*
 * Returns the found notebooks together with a nullable More flag and a Next string of the same
 * form the request takes.
 */
using System.Collections.Generic;
using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// Response for findNotebooks.
	/// </summary>
	public sealed class FindNotebooksResponseDto : ServiceDto<FindNotebooksResponseDto>
	{
		public IReadOnlyList<NotebookDto> Notebooks { get; set; }
		public bool? More { get; set; }
		public string Next { get; set; }
	}
}
