using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// A facet term: its value, label and note count.
	/// </summary>
	public sealed class NoteFacetTermDto : ServiceDto<NoteFacetTermDto>
	{
		public string Value { get; set; }
		public string Label { get; set; }
		public int? Count { get; set; }
	}
}
