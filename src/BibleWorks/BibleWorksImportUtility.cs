using System;
using System.Collections.Generic;
using System.IO;

namespace Torbevex.NotesApi.Core.BibleWorks
{
	/// <summary>
	/// Provides methods to assist with BibleWorks import, independent of client app usage.
	/// </summary>
	public static class BibleWorksImportUtility
	{
		/// <summary>
		/// Returns true if the specified file name has a valid file extension
		/// to be treated as a BibleWorks notes file.
		/// </summary>
		public static bool IsValidFileName(string name) => s_validFileExtensions.Contains(Path.GetExtension(name));

		/// <summary>
		/// The comparer ignores case, so ".BWW" also matches. Path.GetExtension keeps the leading
		/// dot, so entries must include it.
		/// </summary>
		private static readonly HashSet<string> s_validFileExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { ".bww", ".rtf" };
	}
}
