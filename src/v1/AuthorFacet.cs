namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// An author by which notes are filtered or faceted.
	/// </summary>
	public readonly record struct AuthorFacet(string Value)
	{
		public static readonly AuthorFacet Me = new AuthorFacet(nameof(Me));

		/// <summary>
		/// True for the named members.
		/// </summary>
		public bool IsDefined() => Value is nameof(Me);

		/// <summary>
		/// The member's name.
		/// </summary>
		public override string ToString() => Value;
	}
}
