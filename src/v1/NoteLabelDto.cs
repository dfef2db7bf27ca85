using System.Collections.Generic;
using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// A label of a note.
	/// </summary>
	public sealed class NoteLabelDto : ServiceDto<NoteLabelDto>
	{
		public string Name { get; set; }
		public IReadOnlyList<NoteLabelAttributeDto> Attributes { get; set; }
	}
}
