namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// A source of notes markup.
	/// </summary>
	public readonly record struct NotesMarkupSource(string Value)
	{
		public static readonly NotesMarkupSource TextRange = new NotesMarkupSource(nameof(TextRange));
		public static readonly NotesMarkupSource Reference = new NotesMarkupSource(nameof(Reference));
		public static readonly NotesMarkupSource Headword = new NotesMarkupSource(nameof(Headword));

		/// <summary>
		/// True for the named members.
		/// </summary>
		public bool IsDefined() => Value is nameof(TextRange) or nameof(Reference) or nameof(Headword);

		/// <summary>
		/// The member's name.
		/// </summary>
		public override string ToString() => Value;
	}
}
