namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// The sides on which a markup runs past the requested range.
	/// </summary>
	public readonly record struct NotesMarkupOverflow(string Value)
	{
		public static readonly NotesMarkupOverflow Start = new NotesMarkupOverflow(nameof(Start));
		public static readonly NotesMarkupOverflow End = new NotesMarkupOverflow(nameof(End));
		public static readonly NotesMarkupOverflow Both = new NotesMarkupOverflow(nameof(Both));

		/// <summary>
		/// True for the named members.
		/// </summary>
		public bool IsDefined() => Value is nameof(Start) or nameof(End) or nameof(Both);

		/// <summary>
		/// The member's name.
		/// </summary>
		public override string ToString() => Value;
	}
}
