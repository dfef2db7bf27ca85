using System.Collections.Generic;

namespace Torbevex.NotesApi.Core
{
	/// <summary>
	/// Settings for update anchors
	/// </summary>
	/// <remarks>
	/// This type of object enabled easily changing the repository interface without
	/// breaking changes.
	/// </remarks>
	public sealed class UpdateAnchorsSettings
	{
		/// <summary>
		/// The note IDs to refresh
		/// </summary>
		public IReadOnlyList<string> NoteIds { get; set; }

		/// <summary>
		/// The subset of notes to update as zero indexed
		/// </summary>
		public int? PartitionIndex { get; set; }

		/// <summary>
		/// The number of subsets to split the work across
		/// </summary>
		public int? PartitionCount { get; set; }
	}
}
