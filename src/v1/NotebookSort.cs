namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// The order of found notebooks.
	/// </summary>
	public readonly record struct NotebookSort(string Value)
	{
		public static readonly NotebookSort CreatedDesc = new NotebookSort(nameof(CreatedDesc));
		public static readonly NotebookSort CreatedAsc = new NotebookSort(nameof(CreatedAsc));
		public static readonly NotebookSort ModifiedDesc = new NotebookSort(nameof(ModifiedDesc));
		public static readonly NotebookSort ModifiedAsc = new NotebookSort(nameof(ModifiedAsc));
		public static readonly NotebookSort Title = new NotebookSort(nameof(Title));

		/// <summary>
		/// True for the named members.
		/// </summary>
		public bool IsDefined() =>
			Value is nameof(CreatedDesc) or nameof(CreatedAsc) or nameof(ModifiedDesc) or nameof(ModifiedAsc) or
			nameof(Title);

		/// <summary>
		/// The member's name.
		/// </summary>
		public override string ToString() => Value;
	}
}
