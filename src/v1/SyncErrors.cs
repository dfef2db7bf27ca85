using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// Creates the errors of invalid sync items.
	/// </summary>
	public static class SyncErrors
	{
		/// <summary>
		/// An item of a note (an anchor, tag, placement or label) is invalid.
		/// </summary>
		public static ServiceErrorDto CreateInvalidItem(string message) => new ServiceErrorDto { Code = "InvalidItem", Message = message };
	}
}
