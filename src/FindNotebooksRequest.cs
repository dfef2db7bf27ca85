using System.Collections.Generic;
using Torbevex.NotesApi.v1;

namespace Torbevex.NotesApi.Core
{
	/// <summary>
	/// A request to fetch a list of notebooks.
	/// </summary>
	public sealed class FindNotebooksRequest
	{
		/// <summary>
		/// Gets or sets the sort order of the returned notebooks.
		/// </summary>
		public NotebookSort? Sort { get; set; }

		/// <summary>
		/// Gets or sets the maximum number of notebooks to return.
		/// </summary>
		public int Limit { get; set; }

		/// <summary>
		/// Gets or sets the key where the next page of results should begin.
		/// </summary>
		public NotebookKey NextKey { get; set; }

		/// <summary>
		/// Gets or sets the list of notebook fields to fetch.
		/// </summary>
		public ICollection<NotebookField> Fields { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to return trashed notes.
		/// </summary>
		public bool IsTrashed { get; set; }

		/// <summary>
		/// Gets or sets the locale in which to sort the results.
		/// </summary>
		public NotesApiLocale Locale { get; set; }
	}
}
