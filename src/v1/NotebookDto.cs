/*
 * Holds one notebook as sent and returned: string IDs, timestamps and authors, nullable trashed
 * and deleted flags, a title, an import ID, a nullable note count, a document ID and a role. Any
 * member may be null.
 */
using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// A notebook.
	/// </summary>
	public sealed class NotebookDto : ServiceDto<NotebookDto>
	{
		public string Id { get; set; }
		public string Revision { get; set; }
		public string Created { get; set; }
		public string Modified { get; set; }
		public string CreatedBy { get; set; }
		public string ModifiedBy { get; set; }
		public bool? IsTrashed { get; set; }
		public bool? IsDeleted { get; set; }
		public string Title { get; set; }
		public string ImportId { get; set; }
		public int? NoteCount { get; set; }
		public string DocumentId { get; set; }
		public Role? Role { get; set; }
	}
}
