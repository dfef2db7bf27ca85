// Stand-in for the hosting layer: a stored note or notebook record.
using System.Collections.Generic;
using Torbevex.NotesApi.Core;
using Torbevex.NotesApi.v1;

namespace NotesHost
{
	/// <summary>
	/// A note or notebook as the in-memory repository keeps it: its ids, revision and sync items.
	/// </summary>
	internal sealed class StoredRecord
	{
		public StoredRecord(long recordId, string externalId)
		{
			RecordId = recordId;
			ExternalId = externalId;
		}

		public long RecordId { get; }

		public string ExternalId { get; }

		public string Revision { get; set; }

		public Dictionary<SyncItemKind, SyncItemDto> Items { get; } = new Dictionary<SyncItemKind, SyncItemDto>();

		/// <summary>
		/// Notebooks: the role of the user's connection.
		/// </summary>
		public RoleId Role { get; set; } = RoleId.Owner;

		/// <summary>
		/// Notes: whether a text-range anchor names a version other than its resource's current one.
		/// </summary>
		public bool NeedsAnchorUpdate { get; set; }

		/// <summary>
		/// Notes: the text-range lookups by anchor index.
		/// </summary>
		public List<(int AnchorIndex, NoteAnchorTextRangeLookupDto Lookup)> Lookups { get; set; } = new List<(int AnchorIndex, NoteAnchorTextRangeLookupDto Lookup)>();
	}
}
