namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// The indicator that marks a note.
	/// </summary>
	public readonly record struct NoteIndicator(string Value)
	{
		public static readonly NoteIndicator Note = new NoteIndicator(nameof(Note));

		/// <summary>
		/// True for the named members.
		/// </summary>
		public bool IsDefined() => Value is nameof(Note);

		/// <summary>
		/// The member's name.
		/// </summary>
		public override string ToString() => Value;
	}
}
