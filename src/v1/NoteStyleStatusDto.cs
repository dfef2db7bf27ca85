using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// A note style and how many notes have it.
	/// </summary>
	public sealed class NoteStyleStatusDto : ServiceDto<NoteStyleStatusDto>
	{
		public NoteStyleDto Style { get; set; }
		public int? NoteCount { get; set; }
	}
}
