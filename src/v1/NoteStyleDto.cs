using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// The style of a note.
	/// </summary>
	public sealed class NoteStyleDto : ServiceDto<NoteStyleDto>
	{
		public NoteIndicator? Indicator { get; set; }
		public NoteColor? Color { get; set; }
		public NoteHighlight? Highlight { get; set; }
		public string MarkupStyle { get; set; }
	}
}
