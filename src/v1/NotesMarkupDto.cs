using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// Where a note marks up the text of a resource.
	/// </summary>
	public sealed class NotesMarkupDto : ServiceDto<NotesMarkupDto>
	{
		public int? Offset { get; set; }
		public int? Length { get; set; }
		public string NoteId { get; set; }
		public NotesMarkupOverflow? Overflow { get; set; }
	}
}
