using System.ComponentModel.DataAnnotations;

namespace Torbevex.NotesApi.Core.Data
{
	/// <summary>
	/// Indicates that an entity property is a string of ASCII characters or <see langword="null"/>.
	/// </summary>
	public sealed class AsciiAttribute : RegularExpressionAttribute
	{
		/// <summary>
		/// Creates a <see cref="AsciiAttribute"/> instance.
		/// </summary>
		public AsciiAttribute()
			: base(@"^[\u0000-\u007F]*$")
		{
		}
	}
}
