using System.Collections.Generic;
using Libronix.Utility;

namespace Torbevex.NotesApi.Core
{
	/// <summary>
	/// Facet term DTO factory.
	/// </summary>
	public static class NotesFacetTermResponse
	{
		/// <summary>
		/// Creates a response.
		/// </summary>
		public static NotesFacetTermResponse<T> Create<T>(IEnumerable<NotesFacetTerm<T>> terms = null, bool more = false) => new NotesFacetTermResponse<T>(terms, more);
	}

	/// <summary>
	/// Facet term DTO.
	/// </summary>
	public sealed class NotesFacetTermResponse<T>
	{
		/// <summary>
		/// Internal so that callers outside the assembly go through the static Create factory,
		/// whose defaults are no terms and More false.
		/// </summary>
		internal NotesFacetTermResponse(IEnumerable<NotesFacetTerm<T>> terms, bool more)
		{
			// A null term sequence becomes an empty list, so Terms is never null; the terms are
			// read into a read-only collection at construction.
			Terms = terms.EmptyIfNull().ToReadOnlyCollection();
			More = more;
		}

		/// <summary>
		/// The facet terms.
		/// </summary>
		public IReadOnlyList<NotesFacetTerm<T>> Terms { get; }

		/// <summary>
		/// Whether there are more values for this field.
		/// </summary>
		public bool More { get; }
	}
}
