using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// A range of a resource's text.
	/// </summary>
	public sealed class NotesRangeDto : ServiceDto<NotesRangeDto>
	{
		public int? Offset { get; set; }
		public int? Length { get; set; }
	}
}
