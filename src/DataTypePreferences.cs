using System.Collections.Generic;

namespace Torbevex.NotesApi.Core
{
	/// <summary>
	/// Reads from and writes to notebook preferences that indicate whether to show notes for a data type.
	/// </summary>
	public sealed class DataTypePreferences
	{
		/// <summary>
		/// Preferences that indicate whether to show a volume containing Bible content (e.g. Bibles) for each hidden data type.
		/// </summary>
		public IReadOnlyList<string> BibleDataTypes { get; set; }

		/// <summary>
		/// Preferences that indicate whether to show notes for each hidden Bible book.
		/// </summary>
		public IReadOnlyList<int> BibleBooks { get; set; }
	}
}
