/*
 * Holds one stored part of a note or notebook. Besides Id and Sync, it has one property for each
 * SyncItemKind name, from NoteHeading through NoteClipping plus NotebookHeading, to carry that
 * part's data.
 */
using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// A stored part of a note or notebook.
	/// </summary>
	public sealed class SyncItemDto : ServiceDto<SyncItemDto>
	{
		public string Id { get; set; }
		public SyncDataDto Sync { get; set; }
		public NoteHeadingDto NoteHeading { get; set; }
		public NotebookHeadingDto NotebookHeading { get; set; }
		public NoteContentDto NoteContent { get; set; }
		public NoteStyleDto NoteStyle { get; set; }
		public NoteAnchorsDto NoteAnchors { get; set; }
		public NoteTagsDto NoteTags { get; set; }
		public NotePlacementDto NotePlacement { get; set; }
		public NoteLabelsDto NoteLabels { get; set; }
		public NoteClippingDto NoteClipping { get; set; }
	}
}
