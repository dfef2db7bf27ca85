namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// The kind of a note.
	/// </summary>
	public readonly record struct NoteKind(string Value)
	{
		public static readonly NoteKind Text = new NoteKind(nameof(Text));

		/// <summary>
		/// True for the named members.
		/// </summary>
		public bool IsDefined() => Value is nameof(Text);

		/// <summary>
		/// The member's name.
		/// </summary>
		public override string ToString() => Value;
	}
}
