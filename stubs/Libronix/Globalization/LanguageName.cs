// Stand-in for the Libronix globalization library (not served here): a language for word breaking.
namespace Libronix.Globalization
{
	/// <summary>
	/// A language whose rules text processing follows.
	/// </summary>
	public sealed class LanguageName
	{
		/// <summary>
		/// No particular language.
		/// </summary>
		public static readonly LanguageName Neutral = new LanguageName();

		private LanguageName()
		{
		}
	}
}
