using System.Collections.Generic;
using Torbevex.NotesApi.v1;

namespace Torbevex.NotesApi.Core
{
	/// <summary>
	/// A request to edit an existing notebook.
	/// </summary>
	public sealed class EditNotebookRequest
	{
		/// <summary>
		/// Gets or sets the notebook ID and the current notebook modified date.
		/// </summary>
		public NotebookDto Notebook { get; set; }

		/// <summary>
		/// Gets or sets the list of updateable notebook fields with new values.
		/// </summary>
		public ICollection<NotebookField> FieldsToSet { get; set; }
	}
}
