using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// Whether text ranges are linked to target fields or the reference field.
	/// </summary>
	public sealed class NoteAnchorTextRangeSettingsDto : ServiceDto<NoteAnchorTextRangeSettingsDto>
	{
		public bool? TargetFields { get; set; }
		public bool? ReferenceField { get; set; }
	}
}
