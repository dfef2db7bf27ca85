/*
 * Carries the autocompleteTags input: the Text to complete and an optional Limit, which is null
 * when unset.
 */
using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// Request for autocompleteTags.
	/// </summary>
	public sealed class AutocompleteTagsRequestDto : ServiceDto<AutocompleteTagsRequestDto>
	{
		public string Text { get; set; }
		public int? Limit { get; set; }
	}
}
