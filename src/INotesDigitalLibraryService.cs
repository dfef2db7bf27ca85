using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Facility.Core;

namespace Torbevex.NotesApi.Core
{
	/// <summary>
	/// Contract for the digital library lookups that notes rely on. Offsets and lengths are always
	/// paired with a resource ID and version, so a text range is only meaningful against the
	/// version it was taken from. The batch text-range call wraps each item in its own service
	/// result inside the outer one, so a single bad item can fail on its own while the rest still
	/// return. The word-number lookup for text ranges returns a list of sets, and the reverse
	/// lookup returns a list of range lists. Loading word number set bytes is the only synchronous
	/// member and reports invalid bytes as null rather than failing.
	/// </summary>
	public interface INotesDigitalLibraryService
	{
		/// <summary>
		/// Gets the resource versions for the resource IDs.
		/// </summary>
		Task<IReadOnlyList<(string ResourceId, string ResourceVersion)>> GetResourceVersionsAsync(IReadOnlyList<string> resourceIds, CancellationToken cancellationToken);

		/// <summary>
		/// Gets the word number corpora for the resource IDs.
		/// </summary>
		Task<IReadOnlyDictionary<string, IReadOnlyList<string>>> GetWordNumberCorporaAsync(IReadOnlyList<string> resourceIds, CancellationToken cancellationToken);

		/// <summary>
		/// Gets the HTML milestones for the resource version and offset.
		/// </summary>
		Task<MilestonesData> GetMilestonesAsync(string resourceId, string resourceVersion, int indexedOffset, int indexedLength, CancellationToken cancellationToken);

		/// <summary>
		/// Gets the reference milestones for the raw reference string.
		/// </summary>
		Task<IReadOnlyList<ReferenceMilestoneData>> GetReferenceMilestonesAsync(string rawReference, CancellationToken cancellationToken);

		/// <summary>
		/// Gets the sort key for the raw reference.
		/// </summary>
		Task<byte[]> GetReferenceSortKeyAsync(string rawReference, IReadOnlyList<string> bibleDataTypeNames, CancellationToken cancellationToken);

		/// <summary>
		/// Validates the rich text XML.
		/// </summary>
		Task<ServiceResult> ValidateRichTextXmlAsync(string xml, CancellationToken cancellationToken);

		/// <summary>
		/// Converts rich text XML to plain text.
		/// </summary>
		Task<string> ConvertRichTextXmlToPlainTextAsync(string xml, CancellationToken cancellationToken);

		/// <summary>
		/// Gets the text milestone ranges indexed offset and length for the range.
		/// </summary>
		Task<ServiceResult<IReadOnlyList<ServiceResult<TextRangeResponse>>>> GetTextRangeBatchAsync(IReadOnlyList<TextRangeRequest> items, CancellationToken cancellationToken);

		/// <summary>
		/// Gets the word numbers sets for the text ranges.
		/// </summary>
		Task<IReadOnlyList<WordNumberSet>> GetWordNumbersForTextRangesAsync(IReadOnlyList<(string ResourceId, string ResourceVersion, int IndexedOffset, int IndexedLength)> textRanges, CancellationToken cancellationToken);

		/// <summary>
		/// Gets the text ranges for word number sets.
		/// </summary>
		Task<IReadOnlyList<IReadOnlyList<(int IndexedOffset, int IndexedLength)>>> GetTextRangesForWordNumbersAsync(string resourceId, string resourceVersion, IReadOnlyList<WordNumberSet> wordNumberSets, CancellationToken cancellationToken);

		/// <summary>
		/// Deserializes word number set bytes.
		/// </summary>
		/// <remarks>Returns null if the word number set is invalid.</remarks>
		WordNumberSet? TryLoadWordNumberSet(byte[] bytes);

		/// <summary>
		/// Gets the document data type preferences for the current user.
		/// </summary>
		Task<DataTypePreferences> GetDataTypePreferencesAsync(CancellationToken cancellationToken);
	}
}
