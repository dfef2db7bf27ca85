using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// The note with which found notes start.
	/// </summary>
	public sealed class FindNotesStartDto : ServiceDto<FindNotesStartDto>
	{
		public string NoteKey { get; set; }
		public string NoteId { get; set; }
	}
}
