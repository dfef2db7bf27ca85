using System.ComponentModel.DataAnnotations;

namespace Torbevex.NotesApi.Core.Data
{
	/// <summary>
	/// Indicates that an entity property is a revision token or <see langword="null"/>.
	/// </summary>
	public sealed class RevisionTokenAttribute : RegularExpressionAttribute
	{
		/// <summary>
		/// Creates a <see cref="RevisionTokenAttribute"/> instance.
		/// </summary>
		public RevisionTokenAttribute()
			: base(@"^[!-~]{1,50}$")
		{
		}
	}
}
