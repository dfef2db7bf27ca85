using System.Collections.Generic;
using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// The terms of a field of the found notes.
	/// </summary>
	public sealed class NoteFacetResponseDto : ServiceDto<NoteFacetResponseDto>
	{
		public NoteFacetField? Field { get; set; }
		public string Label { get; set; }
		public IReadOnlyList<NoteFacetTermDto> Terms { get; set; }
		public bool? More { get; set; }
	}
}
