// Stand-in for Facility.Core (an outside library that is not served here): the result of a service call.
using System;

namespace Facility.Core
{
	/// <summary>
	/// The result of a service call: a success, or a failure that carries an error.
	/// </summary>
	public class ServiceResult
	{
		/// <summary>
		/// Creates a successful result.
		/// </summary>
		public static ServiceResult Success() => new ServiceResult(null);

		/// <summary>
		/// Creates a successful result with a value.
		/// </summary>
		public static ServiceResult<T> Success<T>(T value) => new ServiceResult<T>(value, null);

		/// <summary>
		/// Creates a failed result; it converts to a result of any value type.
		/// </summary>
		public static ServiceResultFailure Failure(ServiceErrorDto error) => new ServiceResultFailure(error ?? throw new ArgumentNullException(nameof(error)));

		/// <summary>
		/// True if the result is a failure.
		/// </summary>
		public bool IsFailure => Error != null;

		/// <summary>
		/// The error of a failure; null for a success.
		/// </summary>
		public ServiceErrorDto Error { get; }

		/// <summary>
		/// The failure, so that it can be returned as a result of another value type.
		/// </summary>
		public ServiceResultFailure AsFailure() => new ServiceResultFailure(GetFailureError());

		/// <summary>
		/// The failure as a result of the specified value type.
		/// </summary>
		public ServiceResult<T> AsFailure<T>() => new ServiceResult<T>(default, GetFailureError());

		internal ServiceResult(ServiceErrorDto error) => Error = error;

		private ServiceErrorDto GetFailureError() => Error ?? throw new InvalidOperationException("The result is a success.");
	}
}
