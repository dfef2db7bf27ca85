using System.ComponentModel.DataAnnotations;

namespace Torbevex.NotesApi.Core.Data
{
	/// <summary>
	/// Indicates that an entity property is a DateTime in UTC or <see langword="null"/>.
	/// </summary>
	public sealed class DateTimeUtcAttribute : RegularExpressionAttribute
	{
		/// <summary>
		/// Creates a <see cref="DateTimeUtcAttribute"/> instance.
		/// </summary>
		public DateTimeUtcAttribute()
			: base(@"^[1-2][0-9]{3}-[0-9]{2}-[0-9]{2}T[0-9]{2}:[0-9]{2}:[0-9]{2}Z$")
		{
		}
	}
}
