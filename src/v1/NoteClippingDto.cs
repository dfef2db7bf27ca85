using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// A clipping note's title and excerpt.
	/// </summary>
	public sealed class NoteClippingDto : ServiceDto<NoteClippingDto>
	{
		public string TitleRichText { get; set; }
		public string ExcerptRichText { get; set; }
	}
}
