/*
 * Names the fields of a note as an open, string-backed set, given as FieldsToSet and NoteFields to
 * pick which NoteDto members a call sets or returns. The names match NoteDto's properties, plus
 * AnchorIndex, which has no NoteDto property. Values compare as exact, case-sensitive strings, and
 * ToString prints the bare name.
 */
namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// A field of a note.
	/// </summary>
	public readonly record struct NoteField(string Value)
	{
		/// <summary>
		/// Each field's Value is nameof of that field, so Id wraps "Id"; renaming a field changes
		/// the string it sends.
		/// </summary>
		public static readonly NoteField Id = new NoteField(nameof(Id));
		public static readonly NoteField Revision = new NoteField(nameof(Revision));
		public static readonly NoteField Created = new NoteField(nameof(Created));
		public static readonly NoteField Modified = new NoteField(nameof(Modified));
		public static readonly NoteField CreatedBy = new NoteField(nameof(CreatedBy));
		public static readonly NoteField ModifiedBy = new NoteField(nameof(ModifiedBy));
		public static readonly NoteField IsTrashed = new NoteField(nameof(IsTrashed));
		public static readonly NoteField IsDeleted = new NoteField(nameof(IsDeleted));
		public static readonly NoteField NoteKind = new NoteField(nameof(NoteKind));
		public static readonly NoteField Content = new NoteField(nameof(Content));
		public static readonly NoteField Style = new NoteField(nameof(Style));
		public static readonly NoteField Anchors = new NoteField(nameof(Anchors));
		public static readonly NoteField Tags = new NoteField(nameof(Tags));
		public static readonly NoteField Placement = new NoteField(nameof(Placement));
		public static readonly NoteField Labels = new NoteField(nameof(Labels));
		public static readonly NoteField ImportId = new NoteField(nameof(ImportId));
		public static readonly NoteField Clipping = new NoteField(nameof(Clipping));
		public static readonly NoteField Role = new NoteField(nameof(Role));
		public static readonly NoteField AnchorIndex = new NoteField(nameof(AnchorIndex));

		/// <summary>
		/// True for the named members.
		/// </summary>
		public bool IsDefined() =>
			Value is nameof(Id) or nameof(Revision) or nameof(Created) or nameof(Modified) or
			nameof(CreatedBy) or nameof(ModifiedBy) or nameof(IsTrashed) or nameof(IsDeleted) or
			nameof(NoteKind) or nameof(Content) or nameof(Style) or nameof(Anchors) or
			nameof(Tags) or nameof(Placement) or nameof(Labels) or nameof(ImportId) or
			nameof(Clipping) or nameof(Role) or nameof(AnchorIndex);

		/// <summary>
		/// The member's name.
		/// </summary>
		public override string ToString() => Value;
	}
}
