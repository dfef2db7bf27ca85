/*
 * Names the orders for FindNotesRequestDto.Sort as an open, string-backed set. IsDefined matches
 * the seven exact names case-sensitively, and ToString gives the bare name.
 */
namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// The order of found notes.
	/// </summary>
	public readonly record struct NoteSort(string Value)
	{
		/// <summary>
		/// Each Value is nameof of its own field, so renaming a field changes the string that is
		/// sent.
		/// </summary>
		public static readonly NoteSort CreatedDesc = new NoteSort(nameof(CreatedDesc));
		public static readonly NoteSort CreatedAsc = new NoteSort(nameof(CreatedAsc));
		public static readonly NoteSort ModifiedDesc = new NoteSort(nameof(ModifiedDesc));
		public static readonly NoteSort ModifiedAsc = new NoteSort(nameof(ModifiedAsc));
		public static readonly NoteSort Placement = new NoteSort(nameof(Placement));
		public static readonly NoteSort Reference = new NoteSort(nameof(Reference));
		public static readonly NoteSort TextRange = new NoteSort(nameof(TextRange));

		/// <summary>
		/// True for the named members.
		/// </summary>
		public bool IsDefined() =>
			Value is nameof(CreatedDesc) or nameof(CreatedAsc) or nameof(ModifiedDesc) or nameof(ModifiedAsc) or
			nameof(Placement) or nameof(Reference) or nameof(TextRange);

		/// <summary>
		/// The member's name.
		/// </summary>
		public override string ToString() => Value;
	}
}
