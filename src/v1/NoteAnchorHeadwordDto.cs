using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// A note anchor at a headword of a language.
	/// </summary>
	public sealed class NoteAnchorHeadwordDto : ServiceDto<NoteAnchorHeadwordDto>
	{
		public string Text { get; set; }
		public string Language { get; set; }
	}
}
