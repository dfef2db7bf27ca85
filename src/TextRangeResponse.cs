namespace Torbevex.NotesApi.Core
{
	public sealed class TextRangeResponse
	{
		/// <summary>
		/// The resource that the text range was resolved in, with its version below.
		/// </summary>
		public string ResourceId { get => m_resourceId; set => m_resourceId = value; }
		string m_resourceId;

		public string ResourceVersion { get => m_resourceVersion; set => m_resourceVersion = value; }
		string m_resourceVersion;

		/// <summary>
		/// Null when no indexed position is set.
		/// </summary>
		public int? IndexedOffset { get; set; }
		public int? IndexedLength { get; set; }
		public string Reference { get; set; }
	}
}
