/*
 * Carries the findNotebooks input: optional sort, limit and trashed flag, a Next string matching
 * the response's Next, the notebook fields to return and a user language.
 */
using System.Collections.Generic;
using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// Request for findNotebooks.
	/// </summary>
	public sealed class FindNotebooksRequestDto : ServiceDto<FindNotebooksRequestDto>
	{
		public NotebookSort? Sort { get; set; }
		public int? Limit { get; set; }
		public string Next { get; set; }
		public IReadOnlyList<NotebookField> NotebookFields { get; set; }
		public bool? IsTrashed { get; set; }
		public string UserLanguage { get; set; }
	}
}
