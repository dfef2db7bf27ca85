// Stand-in for Facility.Core (an outside library that is not served here): the result of a service call with a value.
using System;

namespace Facility.Core
{
	/// <summary>
	/// The result of a service call that has a value when it succeeds.
	/// </summary>
	public sealed class ServiceResult<T> : ServiceResult
	{
		/// <summary>
		/// A failure becomes a result of this value type.
		/// </summary>
		public static implicit operator ServiceResult<T>(ServiceResultFailure failure) => failure.AsFailure<T>();

		/// <summary>
		/// The value; throws for a failure.
		/// </summary>
		public T Value => IsFailure ? throw new InvalidOperationException($"The result is a failure: {Error}") : m_value;

		internal ServiceResult(T value, ServiceErrorDto error)
			: base(error)
		{
			m_value = value;
		}

		private readonly T m_value;
	}
}
