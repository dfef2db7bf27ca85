using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// Where a text range anchor lies in the current version of its resource.
	/// </summary>
	public sealed class NoteAnchorTextRangeLookupDto : ServiceDto<NoteAnchorTextRangeLookupDto>
	{
		public string Version { get; set; }
		public int? Offset { get; set; }
		public int? Length { get; set; }
		public string Reference { get; set; }
	}
}
