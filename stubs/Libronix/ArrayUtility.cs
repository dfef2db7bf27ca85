// Stand-in for the Libronix utility library (not served here): array helpers.
using System;

namespace Libronix.Utility
{
	/// <summary>
	/// Array helpers.
	/// </summary>
	public static class ArrayUtility
	{
		/// <summary>
		/// Compares byte arrays lexicographically; a prefix sorts before the longer array.
		/// </summary>
		public static int Compare(byte[] first, byte[] second) => ((ReadOnlySpan<byte>) first).SequenceCompareTo(second);
	}
}
