// Stand-in for the Libronix utility library (not served here): GUID text in lower case without dashes.
using System;
using System.Text.RegularExpressions;

namespace Libronix.Utility
{
	/// <summary>
	/// Converts GUIDs to and from 32 lower-case hexadecimal digits.
	/// </summary>
	public static class GuidUtility
	{
		/// <summary>
		/// The GUID as 32 lower-case hexadecimal digits.
		/// </summary>
		public static string ToLowerNoDashString(Guid guid) => guid.ToString("N");

		/// <summary>
		/// Parses 32 lower-case hexadecimal digits; throws if the text has another form.
		/// </summary>
		public static Guid FromLowerNoDashString(string text) => TryFromLowerNoDashString(text) ?? throw new FormatException($"Invalid lower-case no-dash GUID: {text}");

		/// <summary>
		/// Parses 32 lower-case hexadecimal digits; null if the text has another form.
		/// </summary>
		public static Guid? TryFromLowerNoDashString(string text) => text is not null && s_lowerNoDash.IsMatch(text) ? Guid.ParseExact(text, "N") : null;

		private static readonly Regex s_lowerNoDash = new Regex("^[0-9a-f]{32}$", RegexOptions.CultureInvariant);
	}
}
