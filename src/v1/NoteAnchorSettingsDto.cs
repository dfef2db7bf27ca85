using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// The anchor types that are automatically linked.
	/// </summary>
	public sealed class NoteAnchorSettingsDto : ServiceDto<NoteAnchorSettingsDto>
	{
		public NoteAnchorTextRangeSettingsDto TextRange { get; set; }
	}
}
