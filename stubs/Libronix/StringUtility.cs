// Stand-in for the Libronix utility library (not served here): string helpers.
using System;

namespace Libronix.Utility
{
	/// <summary>
	/// String helpers.
	/// </summary>
	public static class StringUtility
	{
		/// <summary>
		/// Folds the case of the text, so that texts differing only in case compare equal.
		/// </summary>
		public static string FoldCase(this string text) => text.ToUpperInvariant().ToLowerInvariant();

		/// <summary>
		/// Splits the text at whitespace.
		/// </summary>
		public static string[] SplitOnWhitespace(this string text, StringSplitOptions options) => text.Split((char[]) null, options);
	}
}
