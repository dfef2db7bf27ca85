// Stand-in for the hosting layer: an in-memory digital library of resource texts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Facility.Core;
using Torbevex.NotesApi.Core;

namespace NotesHost
{
	/// <summary>
	/// A digital library over the resource texts it is given; rich text is any well-formed XML.
	/// Only the members the common notes API calls are served.
	/// </summary>
	public sealed class InMemoryDigitalLibraryService : INotesDigitalLibraryService
	{
		/// <summary>
		/// Adds a version of a resource's text; the last version added for an ID is its current one.
		/// </summary>
		public void AddResource(string resourceId, string version, string text)
		{
			m_texts[(resourceId, version)] = text;
			m_currentVersions[resourceId] = version;
		}

		public Task<IReadOnlyList<(string ResourceId, string ResourceVersion)>> GetResourceVersionsAsync(IReadOnlyList<string> resourceIds, CancellationToken cancellationToken) =>
			Task.FromResult<IReadOnlyList<(string ResourceId, string ResourceVersion)>>(resourceIds.Where(m_currentVersions.ContainsKey).Select(x => (x, m_currentVersions[x])).ToList());

		public Task<ServiceResult> ValidateRichTextXmlAsync(string xml, CancellationToken cancellationToken)
		{
			try
			{
				XDocument.Parse(xml);
				return Task.FromResult(ServiceResult.Success());
			}
			catch (XmlException exception)
			{
				return Task.FromResult<ServiceResult>(ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Invalid rich text XML: " + exception.Message)));
			}
		}

		public Task<string> ConvertRichTextXmlToPlainTextAsync(string xml, CancellationToken cancellationToken) =>
			Task.FromResult(string.Join(" ", XDocument.Parse(xml).DescendantNodes().OfType<XText>().Select(x => x.Value)));

		public Task<ServiceResult<IReadOnlyList<ServiceResult<TextRangeResponse>>>> GetTextRangeBatchAsync(IReadOnlyList<TextRangeRequest> items, CancellationToken cancellationToken) =>
			Task.FromResult(ServiceResult.Success<IReadOnlyList<ServiceResult<TextRangeResponse>>>(items.Select(GetTextRange).ToList()));

		public Task<IReadOnlyDictionary<string, IReadOnlyList<string>>> GetWordNumberCorporaAsync(IReadOnlyList<string> resourceIds, CancellationToken cancellationToken) =>
			throw new NotSupportedException();

		public Task<MilestonesData> GetMilestonesAsync(string resourceId, string resourceVersion, int indexedOffset, int indexedLength, CancellationToken cancellationToken) =>
			throw new NotSupportedException();

		public Task<IReadOnlyList<ReferenceMilestoneData>> GetReferenceMilestonesAsync(string rawReference, CancellationToken cancellationToken) =>
			throw new NotSupportedException();

		public Task<byte[]> GetReferenceSortKeyAsync(string rawReference, IReadOnlyList<string> bibleDataTypeNames, CancellationToken cancellationToken) =>
			throw new NotSupportedException();

		public Task<IReadOnlyList<WordNumberSet>> GetWordNumbersForTextRangesAsync(IReadOnlyList<(string ResourceId, string ResourceVersion, int IndexedOffset, int IndexedLength)> textRanges, CancellationToken cancellationToken) =>
			throw new NotSupportedException();

		public Task<IReadOnlyList<IReadOnlyList<(int IndexedOffset, int IndexedLength)>>> GetTextRangesForWordNumbersAsync(string resourceId, string resourceVersion, IReadOnlyList<WordNumberSet> wordNumberSets, CancellationToken cancellationToken) =>
			throw new NotSupportedException();

		public WordNumberSet TryLoadWordNumberSet(byte[] bytes) =>
			throw new NotSupportedException();

		public Task<DataTypePreferences> GetDataTypePreferencesAsync(CancellationToken cancellationToken) =>
			throw new NotSupportedException();

		/// <summary>
		/// Finds the indexed text in the requested version, at the occurrence nearest to its old offset.
		/// </summary>
		private ServiceResult<TextRangeResponse> GetTextRange(TextRangeRequest item)
		{
			if (!m_texts.TryGetValue((item.ResourceId, item.IndexedVersion), out var indexedText) ||
				!m_texts.TryGetValue((item.ResourceId, item.ResourceVersion), out var text) ||
				item.IndexedOffset is not int offset || item.IndexedLength is not int length ||
				offset < 0 || length < 0 || offset + length > indexedText.Length)
			{
				return ServiceResult.Failure(ServiceErrors.CreateNotFound($"Text range of '{item.ResourceId}' version '{item.IndexedVersion}' was not found."));
			}

			var rangeText = indexedText.Substring(offset, length);
			var foundOffsets = Enumerable.Range(0, Math.Max(0, text.Length - length + 1)).Where(x => string.CompareOrdinal(text, x, rangeText, 0, length) == 0).ToList();
			if (foundOffsets.Count == 0)
				return ServiceResult.Failure(ServiceErrors.CreateNotFound($"Text '{rangeText}' is not in '{item.ResourceId}' version '{item.ResourceVersion}'."));

			return ServiceResult.Success(new TextRangeResponse
			{
				ResourceId = item.ResourceId,
				ResourceVersion = item.ResourceVersion,
				IndexedOffset = foundOffsets.MinBy(x => Math.Abs(x - offset)),
				IndexedLength = length,
			});
		}

		private readonly Dictionary<(string ResourceId, string Version), string> m_texts = new Dictionary<(string ResourceId, string Version), string>();
		private readonly Dictionary<string, string> m_currentVersions = new Dictionary<string, string>();
	}
}
