using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// A plain text tag.
	/// </summary>
	public sealed class NoteTagPlainDto : ServiceDto<NoteTagPlainDto>
	{
		public string Text { get; set; }
	}
}
