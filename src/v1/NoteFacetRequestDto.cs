using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// Asks for the terms of a field of the found notes.
	/// </summary>
	public sealed class NoteFacetRequestDto : ServiceDto<NoteFacetRequestDto>
	{
		public NoteFacetField? Field { get; set; }
		public int? TermLimit { get; set; }
	}
}
