namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// A range of dates by which notes are filtered or faceted.
	/// </summary>
	public readonly record struct DateFacet(string Value)
	{
		public static readonly DateFacet Today = new DateFacet(nameof(Today));
		public static readonly DateFacet Last7Days = new DateFacet(nameof(Last7Days));
		public static readonly DateFacet Last14Days = new DateFacet(nameof(Last14Days));
		public static readonly DateFacet Last30Days = new DateFacet(nameof(Last30Days));

		/// <summary>
		/// True for the named members.
		/// </summary>
		public bool IsDefined() => Value is nameof(Today) or nameof(Last7Days) or nameof(Last14Days) or nameof(Last30Days);

		/// <summary>
		/// The member's name.
		/// </summary>
		public override string ToString() => Value;
	}
}
