using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// When and by whom a sync item was changed, and whether it is deleted.
	/// </summary>
	public sealed class SyncDataDto : ServiceDto<SyncDataDto>
	{
		public bool? IsDeleted { get; set; }
		public string Modified { get; set; }
		public string User { get; set; }
	}
}
