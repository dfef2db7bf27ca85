using Torbevex.NotesApi.v1;

namespace Torbevex.NotesApi.Core
{
	/// <summary>
	/// Response to a request to fetch a sync item.
	/// </summary>
	public sealed class GetSyncItemResponse
	{
		/// <summary>
		/// Gets or sets a value indicating whether the sync item is missing (or the query's API key doesn't have permission).
		/// </summary>
		public bool IsDocMissing { get; set; }

		/// <summary>
		/// Gets a value indicating whether the user is not authorized to read notes in the DOC.
		/// Only set for ?id= queries, not ?doc= queries.
		/// </summary>
		public bool IsUnauthorized { get; set; }

		/// <summary>
		/// Gets or sets the user role for the DOC (when requests with ?doc=).
		/// Only set for ?doc= queries, not ?id= queries.
		/// </summary>
		public RoleId DocRole { get; set; }

		/// <summary>
		/// Gets or sets the sync item.
		/// </summary>
		public SyncItemDto Item { get; set; }
	}
}
