using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// A note anchor at a text range of a resource, by version, offset and length, or saved.
	/// </summary>
	public sealed class NoteAnchorTextRangeDto : ServiceDto<NoteAnchorTextRangeDto>
	{
		public string ResourceId { get; set; }
		public string Version { get; set; }
		public int? Offset { get; set; }
		public int? Length { get; set; }
		public string Saved { get; set; }
		public NoteAnchorTextRangeLookupDto Lookup { get; set; }
	}
}
