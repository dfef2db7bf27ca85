// Stand-in for Facility.Core (an outside library that is not served here): a service error.
namespace Facility.Core
{
	/// <summary>
	/// An error: a machine-readable code and a message.
	/// </summary>
	public sealed class ServiceErrorDto : ServiceDto<ServiceErrorDto>
	{
		/// <summary>
		/// The error code.
		/// </summary>
		public string Code { get; set; }

		/// <summary>
		/// The error message.
		/// </summary>
		public string Message { get; set; }

		/// <summary>
		/// The code and the message, for logs.
		/// </summary>
		public override string ToString() => $"{Code}: {Message}";
	}
}
