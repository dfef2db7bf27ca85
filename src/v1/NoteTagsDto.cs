using System.Collections.Generic;
using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// The tags of a note.
	/// </summary>
	public sealed class NoteTagsDto : ServiceDto<NoteTagsDto>
	{
		public IReadOnlyList<NoteTagDto> Items { get; set; }
	}
}
