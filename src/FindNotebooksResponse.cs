using System.Collections.Generic;
using Torbevex.NotesApi.v1;

namespace Torbevex.NotesApi.Core
{
	/// <summary>
	/// A response from fetching a list of notebooks.
	/// </summary>
	public sealed class FindNotebooksResponse
	{
		/// <summary>
		/// Gets or sets the notebooks.
		/// </summary>
		public IReadOnlyList<NotebookDto> Notebooks { get; set; }

		/// <summary>
		/// Gets or sets the key where the next page of results should begin.
		/// </summary>
		public NotebookKey NextKey { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether there are more notebooks after the ones in this response.
		/// </summary>
		public bool Partial { get; set; }

		/// <summary>
		/// Gets a value indicating whether the next key doesn't apply to these results.
		/// </summary>
		public bool IsInvalidNext { get; set; }
	}
}
