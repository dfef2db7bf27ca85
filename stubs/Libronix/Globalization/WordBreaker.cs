// Stand-in for the Libronix globalization library (not served here): breaks text into words.
using System;
using System.Collections.Generic;
using System.Linq;
using Libronix.Utility;

namespace Libronix.Globalization
{
	/// <summary>
	/// Breaks text into words.
	/// </summary>
	public static class WordBreaker
	{
		/// <summary>
		/// The words of the text: runs of non-space characters that hold a letter or digit.
		/// </summary>
		public static IEnumerable<string> GetWords(string text, LanguageName language, WordBreakerOptions options) =>
			text.SplitOnWhitespace(StringSplitOptions.RemoveEmptyEntries).Where(x => x.Any(char.IsLetterOrDigit));
	}
}
