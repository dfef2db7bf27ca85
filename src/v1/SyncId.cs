using System;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// The ID of a sync item: the ID of its note or notebook, and its kind.
	/// </summary>
	public sealed class SyncId
	{
		/// <summary>
		/// Parses the text of <see cref="ToString"/>; throws if it has another form.
		/// </summary>
		public static SyncId Parse(string text)
		{
			var separatorIndex = text.LastIndexOf(c_separator);
			var kind = new SyncItemKind(separatorIndex > 0 ? text.Substring(separatorIndex + 1) : null);
			if (!kind.IsDefined())
				throw new FormatException($"Invalid sync ID: {text}");
			return new SyncId(text.Substring(0, separatorIndex), kind);
		}

		public SyncId(string docId, SyncItemKind kind)
		{
			DocId = docId ?? throw new ArgumentNullException(nameof(docId));
			Kind = kind;
		}

		public string DocId { get; }

		public SyncItemKind Kind { get; }

		/// <summary>
		/// The doc ID and the kind, for example <c>42:NoteContent</c>.
		/// </summary>
		public override string ToString() => DocId + c_separator + Kind;

		private const char c_separator = ':';
	}
}
