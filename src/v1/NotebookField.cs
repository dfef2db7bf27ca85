/*
 * Names the fields of a notebook, matching NotebookDto's properties one to one, as an open,
 * string-backed set used in NotebookFields and FieldsToSet. Values compare as exact,
 * case-sensitive strings, and ToString gives the bare name.
 */
namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// A field of a notebook.
	/// </summary>
	public readonly record struct NotebookField(string Value)
	{
		/// <summary>
		/// Each Value is nameof of its own field, so Id wraps "Id".
		/// </summary>
		public static readonly NotebookField Id = new NotebookField(nameof(Id));
		public static readonly NotebookField Revision = new NotebookField(nameof(Revision));
		public static readonly NotebookField Created = new NotebookField(nameof(Created));
		public static readonly NotebookField Modified = new NotebookField(nameof(Modified));
		public static readonly NotebookField CreatedBy = new NotebookField(nameof(CreatedBy));
		public static readonly NotebookField ModifiedBy = new NotebookField(nameof(ModifiedBy));
		public static readonly NotebookField IsTrashed = new NotebookField(nameof(IsTrashed));
		public static readonly NotebookField IsDeleted = new NotebookField(nameof(IsDeleted));
		public static readonly NotebookField Title = new NotebookField(nameof(Title));
		public static readonly NotebookField ImportId = new NotebookField(nameof(ImportId));
		public static readonly NotebookField NoteCount = new NotebookField(nameof(NoteCount));
		public static readonly NotebookField DocumentId = new NotebookField(nameof(DocumentId));
		public static readonly NotebookField Role = new NotebookField(nameof(Role));

		/// <summary>
		/// True for the named members.
		/// </summary>
		public bool IsDefined() =>
			Value is nameof(Id) or nameof(Revision) or nameof(Created) or nameof(Modified) or
			nameof(CreatedBy) or nameof(ModifiedBy) or nameof(IsTrashed) or nameof(IsDeleted) or
			nameof(Title) or nameof(ImportId) or nameof(NoteCount) or nameof(DocumentId) or
			nameof(Role);

		/// <summary>
		/// The member's name.
		/// </summary>
		public override string ToString() => Value;
	}
}
