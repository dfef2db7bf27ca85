using System.Collections.Generic;

namespace Torbevex.NotesApi.Core
{
	/// <summary>
	/// Settings for updating made by the repository
	/// </summary>
	/// <remarks>
	/// This type of object enabled easily changing the repository interface without
	/// breaking changes.
	/// </remarks>
	public sealed class UpdateAnchorsRepositorySettings
	{
		/// <summary>
		/// The note IDs to refresh
		/// </summary>
		public IReadOnlyList<long> NoteIds { get; set; }

		/// <summary>
		/// The subset of notes to update, zero indexed
		/// </summary>
		public int? PartitionIndex { get; set; }

		/// <summary>
		/// The number of subsets to split the work across
		/// </summary>
		public int? PartitionCount { get; set; }
	}
}
