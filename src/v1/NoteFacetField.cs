/*
 * Acts as an enum with an open set of names. Each value wraps a string, the static fields give the
 * known names, IsDefined tests membership, and ToString returns the bare string, which
 * ExampleJsonConverter writes as JSON. Because any string can be wrapped, values from outside may
 * be undefined, and record equality compares the strings case-sensitively, so "tag" is neither
 * equal to Tag nor defined.
 */
namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// A field by which notes are filtered or faceted.
	/// </summary>
	public readonly record struct NoteFacetField(string Value)
	{
		public static readonly NoteFacetField NoteKind = new NoteFacetField(nameof(NoteKind));
		public static readonly NoteFacetField Created = new NoteFacetField(nameof(Created));
		public static readonly NoteFacetField Modified = new NoteFacetField(nameof(Modified));
		public static readonly NoteFacetField AnchorKind = new NoteFacetField(nameof(AnchorKind));
		public static readonly NoteFacetField AnchorDataType = new NoteFacetField(nameof(AnchorDataType));
		public static readonly NoteFacetField AnchorLanguage = new NoteFacetField(nameof(AnchorLanguage));
		public static readonly NoteFacetField AnchorResource = new NoteFacetField(nameof(AnchorResource));
		public static readonly NoteFacetField AnchorBibleBook = new NoteFacetField(nameof(AnchorBibleBook));
		public static readonly NoteFacetField AnchorWorkflowTemplate = new NoteFacetField(nameof(AnchorWorkflowTemplate));
		public static readonly NoteFacetField AnchorWorkflowKey = new NoteFacetField(nameof(AnchorWorkflowKey));
		public static readonly NoteFacetField AnchorGuideSection = new NoteFacetField(nameof(AnchorGuideSection));
		public static readonly NoteFacetField AnchorInputId = new NoteFacetField(nameof(AnchorInputId));
		public static readonly NoteFacetField Tag = new NoteFacetField(nameof(Tag));
		public static readonly NoteFacetField Notebook = new NoteFacetField(nameof(Notebook));
		public static readonly NoteFacetField Author = new NoteFacetField(nameof(Author));

		/// <summary>
		/// True for the named members.
		/// </summary>
		public bool IsDefined() =>
			Value is nameof(NoteKind) or nameof(Created) or nameof(Modified) or nameof(AnchorKind) or
			nameof(AnchorDataType) or nameof(AnchorLanguage) or nameof(AnchorResource) or nameof(AnchorBibleBook) or
			nameof(AnchorWorkflowTemplate) or nameof(AnchorWorkflowKey) or nameof(AnchorGuideSection) or nameof(AnchorInputId) or
			nameof(Tag) or nameof(Notebook) or nameof(Author);

		/// <summary>
		/// The member's name.
		/// </summary>
		public override string ToString() => Value;
	}
}
