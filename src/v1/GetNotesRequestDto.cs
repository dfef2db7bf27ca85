/*
 * Carries the getNotes input: note IDs, fields to return and anchor settings. Program's call with
 * an empty Ids list fails validation.
 */
using System.Collections.Generic;
using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// Request for getNotes.
	/// </summary>
	public sealed class GetNotesRequestDto : ServiceDto<GetNotesRequestDto>
	{
		public IReadOnlyList<string> Ids { get; set; }
		public IReadOnlyList<NoteField> NoteFields { get; set; }
		public NoteAnchorSettingsDto AnchorSettings { get; set; }
	}
}
