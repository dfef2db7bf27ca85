using System;
using System.Globalization;
using Torbevex.NotesApi.Core.Data;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// Dates, identifier checks and defaults of the notes API.
	/// </summary>
	public static class NotesApiUtility
	{
		public static readonly NoteKind DefaultNoteKind = NoteKind.Text;
		public static readonly NoteIndicator DefaultNoteIndicator = NoteIndicator.Note;
		public static readonly NoteColor DefaultNoteColor = NoteColor.Yellow;
		public static readonly NoteHighlight DefaultNoteHighlight = NoteHighlight.None;

		/// <summary>
		/// The rank distance between neighbouring notes where there is no room between them.
		/// </summary>
		public const long DefaultNoteRankGap = 1000;

		/// <summary>
		/// Renders a UTC date and time as <c>yyyy-MM-ddTHH:mm:ssZ</c>.
		/// </summary>
		public static string RenderDateTime(DateTime dateTime) => dateTime.ToString(c_dateTimeFormat, CultureInfo.InvariantCulture);

		/// <summary>
		/// Parses a UTC date and time in the <c>yyyy-MM-ddTHH:mm:ssZ</c> form.
		/// </summary>
		public static DateTime ParseDateTime(string text) => DateTime.ParseExact(text, c_dateTimeFormat, CultureInfo.InvariantCulture, c_dateTimeStyles);

		/// <summary>
		/// True if the text is a UTC date and time in the <c>yyyy-MM-ddTHH:mm:ssZ</c> form; false for null.
		/// </summary>
		public static bool IsValidDateTime(string text) => DateTime.TryParseExact(text, c_dateTimeFormat, CultureInfo.InvariantCulture, c_dateTimeStyles, out _);

		/// <summary>
		/// True if the text is an account ID; false for null or empty.
		/// </summary>
		public static bool IsValidAccountId(string text) => !string.IsNullOrEmpty(text) && new AccountIdAttribute().IsValid(text);

		/// <summary>
		/// True if the text is an import ID; false for null or empty.
		/// </summary>
		public static bool IsValidImportId(string text) => !string.IsNullOrEmpty(text) && new ImportIdAttribute().IsValid(text);

		private const string c_dateTimeFormat = "yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'";
		private const DateTimeStyles c_dateTimeStyles = DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal;
	}
}
