// Stand-in for Facility.Core (an outside library that is not served here): a failed result of no value type.
namespace Facility.Core
{
	/// <summary>
	/// A failed service result, which converts to a failed result of any value type.
	/// </summary>
	public sealed class ServiceResultFailure : ServiceResult
	{
		internal ServiceResultFailure(ServiceErrorDto error)
			: base(error)
		{
		}
	}
}
