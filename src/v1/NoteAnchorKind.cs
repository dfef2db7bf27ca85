namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// The kind of a note anchor.
	/// </summary>
	public readonly record struct NoteAnchorKind(string Value)
	{
		public static readonly NoteAnchorKind Reference = new NoteAnchorKind(nameof(Reference));
		public static readonly NoteAnchorKind Headword = new NoteAnchorKind(nameof(Headword));
		public static readonly NoteAnchorKind TextRange = new NoteAnchorKind(nameof(TextRange));
		public static readonly NoteAnchorKind Wikipedia = new NoteAnchorKind(nameof(Wikipedia));
		public static readonly NoteAnchorKind Workflow = new NoteAnchorKind(nameof(Workflow));
		public static readonly NoteAnchorKind Guide = new NoteAnchorKind(nameof(Guide));

		/// <summary>
		/// True for the named members.
		/// </summary>
		public bool IsDefined() =>
			Value is nameof(Reference) or nameof(Headword) or nameof(TextRange) or nameof(Wikipedia) or
			nameof(Workflow) or nameof(Guide);

		/// <summary>
		/// The member's name.
		/// </summary>
		public override string ToString() => Value;
	}
}
