using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// Response for changeNoteStyles.
	/// </summary>
	public sealed class ChangeNoteStylesResponseDto : ServiceDto<ChangeNoteStylesResponseDto>
	{
	}
}
