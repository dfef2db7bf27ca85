using Torbevex.NotesApi.v1;

namespace Torbevex.NotesApi.Core
{
	/// <summary>
	/// Notebook settings for the "Link" anchor type.
	/// </summary>
	public sealed class NoteAnchorSettings
	{
		/// <summary>
		/// Default settings: no anchor types are automatically linked.
		/// </summary>
		public static readonly NoteAnchorSettings None = new NoteAnchorSettings();

		/// <summary>
		/// Returns a settings object parsed from the specified DTO. Null settings are allowed.
		/// </summary>
		public static NoteAnchorSettings Create(NoteAnchorSettingsDto settings)
		{
			// A null DTO or a null TextRange gives false for both flags, the same as None.
			return new NoteAnchorSettings
			{
				TextRangeTargetFields = settings?.TextRange?.TargetFields ?? false,
				TextRangeReferenceField = settings?.TextRange?.ReferenceField ?? false,
			};
		}

		/// <summary>
		/// Whether text ranges should be linked to entries in fields of type TargetFields.
		/// </summary>
		public bool TextRangeTargetFields { get; private set; }

		/// <summary>
		/// Whether text ranges should be linked to entries in fields of type Reference.
		/// </summary>
		public bool TextRangeReferenceField { get; private set; }

		/// <summary>
		/// The private constructor forces instances to come from Create or None, so the flags are
		/// set only once.
		/// </summary>
		private NoteAnchorSettings()
		{
		}
	}
}
