/*
 * Holds one note as sent to and returned by the API. Every member is a reference type or a
 * nullable value type, so any member can be null. IDs, revision and timestamps are strings, and
 * anchors, tags and labels are read-only lists.
 */
using System.Collections.Generic;
using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// A note.
	/// </summary>
	public sealed class NoteDto : ServiceDto<NoteDto>
	{
		public string Id { get; set; }
		public string Revision { get; set; }
		public string Created { get; set; }
		public string Modified { get; set; }
		public string CreatedBy { get; set; }
		public string ModifiedBy { get; set; }
		public bool? IsTrashed { get; set; }
		public bool? IsDeleted { get; set; }
		public NoteKind? NoteKind { get; set; }
		public NoteContentDto Content { get; set; }
		public NoteStyleDto Style { get; set; }
		public IReadOnlyList<NoteAnchorDto> Anchors { get; set; }
		public IReadOnlyList<NoteTagDto> Tags { get; set; }
		public NotePlacementDto Placement { get; set; }
		public IReadOnlyList<NoteLabelDto> Labels { get; set; }
		public string ImportId { get; set; }
		public NoteClippingDto Clipping { get; set; }
		public Role? Role { get; set; }
	}
}
