using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// An attribute of a note label.
	/// </summary>
	public sealed class NoteLabelAttributeDto : ServiceDto<NoteLabelAttributeDto>
	{
		public string Name { get; set; }
	}
}
