namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// A user's role in a notebook.
	/// </summary>
	public readonly record struct Role(string Value)
	{
		public static readonly Role None = new Role(nameof(None));
		public static readonly Role Owner = new Role(nameof(Owner));
		public static readonly Role Editor = new Role(nameof(Editor));
		public static readonly Role Viewer = new Role(nameof(Viewer));

		/// <summary>
		/// True for the named members.
		/// </summary>
		public bool IsDefined() => Value is nameof(None) or nameof(Owner) or nameof(Editor) or nameof(Viewer);

		/// <summary>
		/// The member's name.
		/// </summary>
		public override string ToString() => Value;
	}
}
