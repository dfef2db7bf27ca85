using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// Where a note stands in its notebook.
	/// </summary>
	public sealed class NotePlacementDto : ServiceDto<NotePlacementDto>
	{
		public string NotebookId { get; set; }
		public long? Rank { get; set; }
		public int? Indent { get; set; }
	}
}
