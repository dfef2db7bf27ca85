using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// A note anchor at a range of a Wikipedia article.
	/// </summary>
	public sealed class NoteAnchorWikipediaDto : ServiceDto<NoteAnchorWikipediaDto>
	{
		public string Id { get; set; }
		public string Version { get; set; }
		public int? Offset { get; set; }
		public int? Length { get; set; }
	}
}
