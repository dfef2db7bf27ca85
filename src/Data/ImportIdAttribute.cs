using System.ComponentModel.DataAnnotations;

namespace Torbevex.NotesApi.Core.Data
{
	/// <summary>
	/// Indicates that an entity property is an import Id or <see langword="null"/>.
	/// </summary>
	public sealed class ImportIdAttribute : RegularExpressionAttribute
	{
		/// <summary>
		/// Creates an <see cref="ImportIdAttribute"/> instance.
		/// </summary>
		public ImportIdAttribute()
			: base(@"^[!-~]{1,100}$")
		{
		}
	}
}
