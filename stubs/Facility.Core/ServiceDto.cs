// Stand-in for Facility.Core (an outside library that is not served here): the base of data transfer objects.
using System.Linq;
using System.Reflection;

namespace Facility.Core
{
	/// <summary>
	/// A data transfer object that can be compared with another by value.
	/// </summary>
	public abstract class ServiceDto<T>
		where T : ServiceDto<T>
	{
		/// <summary>
		/// True if every public property of the other DTO is equivalent to this one's.
		/// </summary>
		public virtual bool IsEquivalentTo(T other) =>
			other != null && other.GetType() == GetType() &&
			s_properties.All(x => ServiceDataUtility.AreEquivalentFieldValues(x.GetValue(this), x.GetValue(other)));

		private static readonly PropertyInfo[] s_properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(x => x.GetIndexParameters().Length == 0).ToArray();
	}
}
