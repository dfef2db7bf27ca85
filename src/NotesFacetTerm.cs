using Libronix.Utility;

namespace Torbevex.NotesApi.Core
{
	/// <summary>
	/// Facet term factory.
	/// </summary>
	public static class NotesFacetTerm
	{
		/// <summary>
		/// Creates a term.
		/// </summary>
		public static NotesFacetTerm<T> Create<T>(T value, int count) => new NotesFacetTerm<T>(value, count);
	}

	/// <summary>
	/// Facet term (value and count).
	/// </summary>
	public sealed class NotesFacetTerm<T>
	{
		/// <summary>
		/// Creates a facet term.
		/// </summary>
		public NotesFacetTerm(T value, int count, string label = null)
		{
			// No check is made on count or label here, so a negative count or a null value is
			// stored as given.
			Value = value;
			Count = count;
			Label = label;
		}

		/// <summary>
		/// The value.
		/// </summary>
		public T Value { get; }

		/// <summary>
		/// The matching note count.
		/// </summary>
		public int Count { get; }

		/// <summary>
		/// The value's label.
		/// </summary>
		public string Label { get; }

		/// <summary>
		/// Creates a new term with the specified label.
		/// </summary>
		public NotesFacetTerm<T> WithLabel(string label) => new NotesFacetTerm<T>(Value, Count, label);
	}
}
