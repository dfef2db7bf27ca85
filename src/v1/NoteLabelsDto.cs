using System.Collections.Generic;
using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// The labels of a note.
	/// </summary>
	public sealed class NoteLabelsDto : ServiceDto<NoteLabelsDto>
	{
		public IReadOnlyList<NoteLabelDto> Items { get; set; }
	}
}
