using Torbevex.NotesApi.v1;

namespace Torbevex.NotesApi.Core
{
	/// <summary>
	/// Response to a request to fetch a notebook.
	/// </summary>
	public sealed class GetNotebookResponse
	{
		/// <summary>
		/// Gets or sets a value indicating whether the notebook is missing (or the query's API key doesn't have permission).
		/// </summary>
		public bool IsNotebookMissing { get; set; }

		/// <summary>
		/// Gets or sets the ID of the notebook (if the error was missing rather than malformed).
		/// </summary>
		public long? NotebookId { get; set; }

		/// <summary>
		/// Gets or sets the notebook.
		/// </summary>
		public NotebookDto Notebook { get; set; }
	}
}
