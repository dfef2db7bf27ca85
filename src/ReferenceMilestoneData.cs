namespace Torbevex.NotesApi.Core
{
	/// <summary>
	/// Indicates a milestone that has been indexed (e.g. version entry URI)
	/// </summary>
	public sealed class ReferenceMilestoneData
	{
		/// <summary>
		/// Gets or sets the name of the reference milestone
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the sort key that is the start of the reference milestone
		/// </summary>
		public byte[] StartSortKey { get; set; }

		/// <summary>
		/// Gets or sets the sort key that is immediately past the end of the reference milestone
		/// </summary>
		public byte[] PastEndSortKey { get; set; }
	}
}
