namespace Torbevex.NotesApi.Core
{
	/// <summary>
	/// A set of word numbers that can be saved to sync.
	/// </summary>
	public abstract class WordNumberSet
	{
		/// <summary>
		/// The number of items in the set
		/// </summary>
		public abstract int Count { get; }

		/// <summary>
		/// Gets the bytes to save to sync.
		/// </summary>
		public abstract byte[] Save();
	}
}
