namespace Torbevex.NotesApi.Core
{
	public sealed class TextRangeResponse
	{
		/// <summary>
		/// This property is write-only. The value is stored privately and cannot be read back
		/// through the property.
		/// </summary>
		public string ResourceId { set => m_resourceId = value; }
		string m_resourceId;

		public string ResourceVersion { set => m_resourceVersion = value; }
		string m_resourceVersion;

		/// <summary>
		/// Null when no indexed position is set.
		/// </summary>
		public int? IndexedOffset { get; set; }
		public int? IndexedLength { get; set; }
		public string Reference { get; set; }
	}
}
