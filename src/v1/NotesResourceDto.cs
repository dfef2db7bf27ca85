using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// A resource and its version.
	/// </summary>
	public sealed class NotesResourceDto : ServiceDto<NotesResourceDto>
	{
		public string Id { get; set; }
		public string Version { get; set; }
	}
}
