/*
 * Carries the autocompleteTags output as a read-only list of NoteTagDto values, the same tag type
 * notes use.
 */
using System.Collections.Generic;
using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// Response for autocompleteTags.
	/// </summary>
	public sealed class AutocompleteTagsResponseDto : ServiceDto<AutocompleteTagsResponseDto>
	{
		public IReadOnlyList<NoteTagDto> Tags { get; set; }
	}
}
