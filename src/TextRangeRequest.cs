/*
 * Holds a text range request as plain settable properties, with no checks or logic of its own.
 */
namespace Torbevex.NotesApi.Core
{
	public sealed class TextRangeRequest
	{
		public string ResourceId { get; set; }

		public string ResourceVersion { get; set; }

		/// <summary>
		/// Both offset and length are nullable, so either can be left unset.
		/// </summary>
		public int? IndexedOffset { get; set; }

		public int? IndexedLength { get; set; }

		public string IndexedVersion { get; set; }

		public string Saved { get; set; }

		public string InputId { get; set; }
	}
}
