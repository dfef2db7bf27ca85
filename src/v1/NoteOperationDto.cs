/*
 * Describes one change to a note. Note supplies values for the fields named in FieldsToSet, while
 * the other members add or remove anchors and tags, apply a style or move the note; any member may
 * be null.
 */
using System.Collections.Generic;
using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// Sets note fields, or changes anchors, tags, style or placement.
	/// </summary>
	public sealed class NoteOperationDto : ServiceDto<NoteOperationDto>
	{
		public NoteDto Note { get; set; }
		public IReadOnlyList<NoteField> FieldsToSet { get; set; }
		public IReadOnlyList<NoteAnchorDto> AnchorsToAdd { get; set; }
		public IReadOnlyList<NoteAnchorDto> AnchorsToRemove { get; set; }
		public IReadOnlyList<NoteTagDto> TagsToAdd { get; set; }
		public IReadOnlyList<NoteTagDto> TagsToRemove { get; set; }
		public NoteStyleDto StyleToApply { get; set; }
		public NoteMoveOperationDto Move { get; set; }
	}
}
