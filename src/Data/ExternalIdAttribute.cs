using System.ComponentModel.DataAnnotations;

namespace Torbevex.NotesApi.Core.Data
{
	/// <summary>
	/// Indicates that an entity property is an external Id or <see langword="null"/>.
	/// </summary>
	public sealed class ExternalIdAttribute : RegularExpressionAttribute
	{
		/// <summary>
		/// Creates an <see cref="ExternalIdAttribute"/> instance.
		/// </summary>
		public ExternalIdAttribute()
			: base(@"^[0-9a-f]{32}$")
		{
		}
	}
}
