using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// Changes one note style to another.
	/// </summary>
	public sealed class NoteStyleChangeDto : ServiceDto<NoteStyleChangeDto>
	{
		public NoteStyleDto Old { get; set; }
		public NoteStyleDto New { get; set; }
	}
}
