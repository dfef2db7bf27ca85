using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// A note anchor at a reference.
	/// </summary>
	public sealed class NoteAnchorReferenceDto : ServiceDto<NoteAnchorReferenceDto>
	{
		public string Raw { get; set; }
	}
}
