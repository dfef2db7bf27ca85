/*
 * Returns markup entries and a list of notes, plus More and Next; Program limits those notes to Id
 * and Anchors.
 */
using System.Collections.Generic;
using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// Response for getNotesMarkup.
	/// </summary>
	public sealed class GetNotesMarkupResponseDto : ServiceDto<GetNotesMarkupResponseDto>
	{
		public IReadOnlyList<NotesMarkupDto> Markups { get; set; }
		public IReadOnlyList<NoteDto> Notes { get; set; }
		public bool? More { get; set; }
		public string Next { get; set; }
	}
}
