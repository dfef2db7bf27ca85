// Stand-in for the Libronix globalization library (not served here): word breaking options.
using System;

namespace Libronix.Globalization
{
	/// <summary>
	/// Options for breaking text into words.
	/// </summary>
	[Flags]
	public enum WordBreakerOptions
	{
		/// <summary>
		/// No options.
		/// </summary>
		None = 0,
	}
}
