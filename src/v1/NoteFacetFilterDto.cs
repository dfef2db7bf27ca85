using System.Collections.Generic;
using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// Filters notes by the value or values of a field.
	/// </summary>
	public sealed class NoteFacetFilterDto : ServiceDto<NoteFacetFilterDto>
	{
		public NoteFacetField? Field { get; set; }
		public string Value { get; set; }
		public IReadOnlyList<string> Values { get; set; }
	}
}
