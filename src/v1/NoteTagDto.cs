using Facility.Core;
using Newtonsoft.Json.Linq;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// A tag of a note; exactly one kind of tag is set.
	/// </summary>
	public sealed class NoteTagDto : ServiceDto<NoteTagDto>
	{
		public NoteTagPlainDto Plain { get; set; }
		public JObject Extra { get; set; }
	}
}
