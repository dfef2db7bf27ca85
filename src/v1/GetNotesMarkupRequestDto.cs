/*
 * Carries the getNotesMarkup input: a resource, the markup sources to use, either text ranges or a
 * start offset with direction and limit, a Next string, and note fields, anchor settings and a
 * note-ID filter for the notes returned.
 */
using System.Collections.Generic;
using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// Request for getNotesMarkup.
	/// </summary>
	public sealed class GetNotesMarkupRequestDto : ServiceDto<GetNotesMarkupRequestDto>
	{
		public NotesResourceDto Resource { get; set; }
		public IReadOnlyList<NotesMarkupSource> Sources { get; set; }
		public bool? ExcludeMilestones { get; set; }
		public IReadOnlyList<NotesRangeDto> Ranges { get; set; }
		public int? StartOffset { get; set; }
		public bool? Backward { get; set; }
		public int? Limit { get; set; }
		public string Next { get; set; }
		public IReadOnlyList<NoteField> NoteFields { get; set; }
		public NoteAnchorSettingsDto AnchorSettings { get; set; }
		public IReadOnlyList<string> FilterNoteIds { get; set; }
	}
}
