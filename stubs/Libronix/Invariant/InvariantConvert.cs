// Stand-in for the Libronix utility library (not served here): culture-invariant number text.
using System;
using System.Globalization;

namespace Libronix.Utility.Invariant
{
	/// <summary>
	/// Converts numbers to and from culture-invariant text.
	/// </summary>
	public static class InvariantConvert
	{
		/// <summary>
		/// Parses an integer; throws if the text is not one.
		/// </summary>
		public static int ParseInt32(string text) => TryParseInt32(text) ?? throw new FormatException($"Invalid integer: {text}");

		/// <summary>
		/// Parses an integer; null if the text is null or not one.
		/// </summary>
		public static int? TryParseInt32(string text) => int.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var value) ? value : null;

		/// <summary>
		/// Parses a long integer; null if the text is null or not one.
		/// </summary>
		public static long? TryParseInt64(string text) => long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var value) ? value : null;

		/// <summary>
		/// The integer as culture-invariant text.
		/// </summary>
		public static string ToInvariantString(this int value) => value.ToString(CultureInfo.InvariantCulture);

		/// <summary>
		/// The long integer as culture-invariant text.
		/// </summary>
		public static string ToInvariantString(this long value) => value.ToString(CultureInfo.InvariantCulture);
	}
}
