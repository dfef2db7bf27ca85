namespace Torbevex.NotesApi.Core
{
	/// <summary>
	/// The kind of caller.
	/// </summary>
	public enum NotesApiCallerKind
	{
		/// <summary>
		/// Normal is the first member, so it is value zero and the default caller kind.
		/// </summary>
		Normal,
		Migrator,
		Importer,
	}

	/// <summary>
	/// The kind of API.
	/// </summary>
	public enum NotesApiKind
	{
		/// <summary>
		/// Client is value zero, the default API kind.
		/// </summary>
		Client,
		Server,
		Spi,
	}

	/// <summary>
	/// The identifier for a role.
	/// </summary>
	public enum RoleId
	{
		/// <summary>No role.</summary>
		None,

		/// <summary>Owner role.</summary>
		Owner,

		/// <summary>Editor role.</summary>
		Editor,

		/// <summary>Viewer role.</summary>
		Viewer,
	}

	/// <summary>
	/// The identifier for a note kind.
	/// </summary>
	public enum NoteKindId
	{
		/// <summary>Text note.</summary>
		Text = 1,
	}
}
