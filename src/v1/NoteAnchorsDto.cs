using System.Collections.Generic;
using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// The anchors of a note.
	/// </summary>
	public sealed class NoteAnchorsDto : ServiceDto<NoteAnchorsDto>
	{
		public IReadOnlyList<NoteAnchorDto> Items { get; set; }
	}
}
