/*
 * Names the kinds of sync item, one per part property of SyncItemDto, as an open, string-backed
 * set. Values compare as exact, case-sensitive strings, and ToString gives the bare name.
 */
namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// The kind of a sync item.
	/// </summary>
	public readonly record struct SyncItemKind(string Value)
	{
		/// <summary>
		/// Each Value is nameof of its own field, so renaming a field changes the string.
		/// </summary>
		public static readonly SyncItemKind NoteHeading = new SyncItemKind(nameof(NoteHeading));
		public static readonly SyncItemKind NoteContent = new SyncItemKind(nameof(NoteContent));
		public static readonly SyncItemKind NoteStyle = new SyncItemKind(nameof(NoteStyle));
		public static readonly SyncItemKind NoteAnchors = new SyncItemKind(nameof(NoteAnchors));
		public static readonly SyncItemKind NoteTags = new SyncItemKind(nameof(NoteTags));
		public static readonly SyncItemKind NotePlacement = new SyncItemKind(nameof(NotePlacement));
		public static readonly SyncItemKind NoteLabels = new SyncItemKind(nameof(NoteLabels));
		public static readonly SyncItemKind NoteClipping = new SyncItemKind(nameof(NoteClipping));
		public static readonly SyncItemKind NotebookHeading = new SyncItemKind(nameof(NotebookHeading));

		/// <summary>
		/// True for the named members.
		/// </summary>
		public bool IsDefined() =>
			Value is nameof(NoteHeading) or nameof(NoteContent) or nameof(NoteStyle) or nameof(NoteAnchors) or
			nameof(NoteTags) or nameof(NotePlacement) or nameof(NoteLabels) or nameof(NoteClipping) or
			nameof(NotebookHeading);

		/// <summary>
		/// The member's name.
		/// </summary>
		public override string ToString() => Value;
	}
}
