using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// The content of a note.
	/// </summary>
	public sealed class NoteContentDto : ServiceDto<NoteContentDto>
	{
		public string RichText { get; set; }
	}
}
