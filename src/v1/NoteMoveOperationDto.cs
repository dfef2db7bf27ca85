using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// Moves a note within or into a notebook.
	/// </summary>
	public sealed class NoteMoveOperationDto : ServiceDto<NoteMoveOperationDto>
	{
		public string NotebookId { get; set; }
		public string BeforeNoteId { get; set; }
		public string AfterNoteId { get; set; }
		public bool? ToStart { get; set; }
		public bool? ToEnd { get; set; }
	}
}
