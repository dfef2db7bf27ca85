using System.Collections.Generic;
using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// A note anchor at a guide section.
	/// </summary>
	public sealed class NoteAnchorGuideDto : ServiceDto<NoteAnchorGuideDto>
	{
		public string Section { get; set; }
		public IReadOnlyList<string> Info { get; set; }
	}
}
