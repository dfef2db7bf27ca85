/*
 * Holds a notebook's heading part as a sync item: external ID, creation time and author, import
 * ID, title and trashed flag.
 */
using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// The heading of a notebook.
	/// </summary>
	public sealed class NotebookHeadingDto : ServiceDto<NotebookHeadingDto>
	{
		public string ExternalId { get; set; }
		public string Created { get; set; }
		public string CreatedBy { get; set; }
		public string ImportId { get; set; }
		public string Title { get; set; }
		public bool? IsTrashed { get; set; }
	}
}
