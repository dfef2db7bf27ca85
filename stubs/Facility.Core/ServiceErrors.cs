// Stand-in for Facility.Core (an outside library that is not served here): the common service errors.
namespace Facility.Core
{
	/// <summary>
	/// Creates the common service errors.
	/// </summary>
	public static class ServiceErrors
	{
		/// <summary>
		/// The request was invalid.
		/// </summary>
		public static ServiceErrorDto CreateInvalidRequest(string message) => new ServiceErrorDto { Code = "InvalidRequest", Message = message };

		/// <summary>
		/// The requested item was not found.
		/// </summary>
		public static ServiceErrorDto CreateNotFound(string message) => new ServiceErrorDto { Code = "NotFound", Message = message };

		/// <summary>
		/// The caller may not do what was requested.
		/// </summary>
		public static ServiceErrorDto CreateNotAuthorized(string message) => new ServiceErrorDto { Code = "NotAuthorized", Message = message };

		/// <summary>
		/// A required field of the request was missing.
		/// </summary>
		public static ServiceErrorDto CreateRequestFieldRequired(string fieldName) => CreateInvalidRequest($"The request field '{fieldName}' is required.");
	}
}
