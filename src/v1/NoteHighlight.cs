namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// The highlight of a note's text.
	/// </summary>
	public readonly record struct NoteHighlight(string Value)
	{
		public static readonly NoteHighlight None = new NoteHighlight(nameof(None));
		public static readonly NoteHighlight Custom = new NoteHighlight(nameof(Custom));

		/// <summary>
		/// True for the named members.
		/// </summary>
		public bool IsDefined() => Value is nameof(None) or nameof(Custom);

		/// <summary>
		/// The member's name.
		/// </summary>
		public override string ToString() => Value;
	}
}
