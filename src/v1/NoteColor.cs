namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// The color of a note.
	/// </summary>
	public readonly record struct NoteColor(string Value)
	{
		public static readonly NoteColor Yellow = new NoteColor(nameof(Yellow));

		/// <summary>
		/// True for the named members.
		/// </summary>
		public bool IsDefined() => Value is nameof(Yellow);

		/// <summary>
		/// The member's name.
		/// </summary>
		public override string ToString() => Value;
	}
}
