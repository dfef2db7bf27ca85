using Torbevex.NotesApi.v1;

namespace Torbevex.NotesApi.Core
{
	/// <summary>
	/// Faceting response DTO.
	/// </summary>
	public sealed class NotesFacetResponse
	{
		/// <summary>
		/// <see cref="NoteDetailDto.NoteKind"/> facet data.
		/// </summary>
		public NotesFacetTermResponse<NoteKindId> NoteKind { get; set; }

		/// <summary>
		/// <see cref="NoteDetailDto.Created"/> facet data.
		/// </summary>
		public NotesFacetTermResponse<DateFacet> Created { get; set; }

		/// <summary>
		/// <see cref="NoteDetailDto.Modified"/> facet data.
		/// </summary>
		public NotesFacetTermResponse<DateFacet> Modified { get; set; }

		/// <summary>
		/// <see cref="NoteAnchorDetailDto.Kind"/> facet data.
		/// </summary>
		public NotesFacetTermResponse<NoteAnchorKind> AnchorKind { get; set; }

		/// <summary>
		/// <see cref="NoteAnchorDetailDto.DataType"/> facet data.
		/// </summary>
		public NotesFacetTermResponse<string> AnchorDataType { get; set; }

		/// <summary>
		/// <see cref="NoteAnchorDetailDto.Language"/> facet data.
		/// </summary>
		public NotesFacetTermResponse<string> AnchorLanguage { get; set; }

		/// <summary>
		/// <see cref="NoteAnchorDetailDto.Resource"/> facet data.
		/// </summary>
		public NotesFacetTermResponse<string> AnchorResource { get; set; }

		/// <summary>
		/// <see cref="NoteAnchorDetailDto.BibleBook"/> facet data.
		/// </summary>
		public NotesFacetTermResponse<string> AnchorBibleBook { get; set; }

		/// <summary>
		/// <see cref="NoteAnchorDetailDto.GuideSections"/> facet data.
		/// </summary>
		public NotesFacetTermResponse<string> AnchorGuideSection { get; set; }

		/// <summary>
		/// <see cref="NoteDetailDto.Tags"/> facet data.
		/// </summary>
		public NotesFacetTermResponse<string> Tag { get; set; }

		/// <summary>
		/// <see cref="NoteDetailDto.Notebooks"/> facet data.
		/// </summary>
		public NotesFacetTermResponse<string> Notebook { get; set; }

		/// <summary>
		/// <see cref="NoteDetailDto.Author" /> facet data.
		/// </summary>
		public NotesFacetTermResponse<AuthorFacet> Author { get; set; }
	}
}
