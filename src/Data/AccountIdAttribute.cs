using System.ComponentModel.DataAnnotations;

namespace Torbevex.NotesApi.Core.Data
{
	/// <summary>
	/// Indicates that an entity property is an account Id or <see langword="null"/>.
	/// </summary>
	public sealed class AccountIdAttribute : RegularExpressionAttribute
	{
		/// <summary>
		/// Creates an <see cref="AccountIdAttribute"/> instance.
		/// </summary>
		public AccountIdAttribute()
			: base(@"^[1-9][0-9]{0,9}$")
		{
		}
	}
}
