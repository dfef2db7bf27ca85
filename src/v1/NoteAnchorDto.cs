using Facility.Core;
using Newtonsoft.Json.Linq;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// Where a note is anchored; exactly one kind of anchor is set.
	/// </summary>
	public sealed class NoteAnchorDto : ServiceDto<NoteAnchorDto>
	{
		public NoteAnchorReferenceDto Reference { get; set; }
		public NoteAnchorHeadwordDto Headword { get; set; }
		public NoteAnchorTextRangeDto TextRange { get; set; }
		public NoteAnchorWikipediaDto Wikipedia { get; set; }
		public NoteAnchorWorkflowDto Workflow { get; set; }
		public NoteAnchorGuideDto Guide { get; set; }
		public JObject Extra { get; set; }
	}
}
