using System;
using System.Collections.Generic;
using Torbevex.NotesApi.v1;

namespace Torbevex.NotesApi.Core
{
	/// <summary>
	/// A request to fetch a list of notes.
	/// </summary>
	public sealed class FindNotesRequest
	{
		/// <summary>
		/// Gets or sets the sort order of the returned notes.
		/// </summary>
		public NoteSort? Sort { get; set; }

		/// <summary>
		/// Gets or sets the filters to be applied to queries.
		/// </summary>
		public IReadOnlyList<NotesFilter> Filters { get; set; }

		/// <summary>
		/// Gets or sets the note IDs to be filtered.
		/// </summary>
		public IReadOnlyList<string> FilterNoteIds { get; set; }

		/// <summary>
		/// Gets or sets the text to find.
		/// </summary>
		public string Query { get; set; }

		/// <summary>
		/// Gets or sets the maximum number of notes to return.
		/// </summary>
		public int NoteLimit { get; set; }

		/// <summary>
		/// Gets or sets the maximum number of notes to return going backwards through the results.
		/// </summary>
		public int? PreviousNoteLimit { get; set; }

		/// <summary>
		/// Gets or sets the key of the note with which to start.
		/// </summary>
		public NoteKey StartNoteKey { get; set; }

		/// <summary>
		/// Gets or sets the ID of the note with which to start.
		/// </summary>
		public string StartNoteId { get; set; }

		/// <summary>
		/// Gets or sets the list of fields to return in the note DTO.
		/// </summary>
		public ICollection<NoteField> Fields { get; set; }

		/// <summary>
		/// Gets or sets the anchor settings (the anchor types that can be automatically linked in text) for the notebook.
		/// </summary>
		public NoteAnchorSettings AnchorSettings { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to search in the trash.
		/// </summary>
		public bool IsTrashed { get; set; }

		/// <summary>
		/// Gets or sets the facet requests.
		/// </summary>
		public IReadOnlyList<NotesFacetRequest> FacetRequests { get; set; }

		/// <summary>
		/// Gets or sets the time zone with which to sort and format dates.
		/// </summary>
		public TimeSpan TimeZoneOffset { get; set; }

		/// <summary>
		/// Gets or sets the text to find in the facets.
		/// </summary>
		public string FacetFindText { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to include the total number of notes in the response.
		/// </summary>
		public bool IncludeNoteTotal { get; set; }

		/// <summary>
		/// Gets or sets the locale for sorting.
		/// </summary>
		public NotesApiLocale Locale { get; set; }

		/// <summary>
		/// Gets or sets the resource ID.
		/// </summary>
		public string ResourceId { get; set; }

		/// <summary>
		/// Gets or sets the resource version.
		/// </summary>
		public string ResourceVersion { get; set; }
	}
}
