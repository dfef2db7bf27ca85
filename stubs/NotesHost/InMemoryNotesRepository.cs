// Stand-in for the hosting layer: an in-memory notes repository.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Libronix.Utility;
using Libronix.Utility.Logging;
using Newtonsoft.Json;
using Torbevex.NotesApi.Core;
using Torbevex.NotesApi.v1;

namespace NotesHost
{
	/// <summary>
	/// Keeps notes and notebooks in memory as records of sync items and answers every query from
	/// them. Stored items are copies, and callers get copies.
	/// </summary>
	public sealed class InMemoryNotesRepository : INotesCommonRepository
	{
		/// <summary>
		/// Creates an empty repository for the user. The locale comes with each request that needs
		/// one, so the locale manager is not kept.
		/// </summary>
		public InMemoryNotesRepository(int userId, NotesApiLocaleManager localeManager, INotesDigitalLibraryService digitalLibraryService)
		{
			UserId = userId;
			m_digitalLibraryService = digitalLibraryService;
		}

		public int UserId { get; }

		public async Task<FindNotesResponse> FindNotesAsync(FindNotesRequest request, CancellationToken cancellationToken)
		{
			// the sorts, filters and facets that are not computed here are refused
			var sort = request.Sort ?? NoteSort.CreatedDesc;
			if (sort == NoteSort.Reference || sort == NoteSort.TextRange)
				throw new NotSupportedException($"The in-memory repository does not sort notes by '{sort}'.");
			if (request.Filters?.FirstOrDefault(x => x.NotebookId is null && x.Tag is null && x.NoteKind is null) is { } unsupportedFilter)
				throw new NotSupportedException($"The in-memory repository does not filter notes by '{GetSetPropertyName(unsupportedFilter)}'.");

			IReadOnlyList<string> queryWords = request.Query is null ? Array.Empty<string>() : NotesCoreUtility.GetFoldedQueryWords(request.Query, s_logger);
			var notes = new List<StoredRecord>();
			foreach (var note in m_notes)
			{
				var heading = GetNoteHeading(note);
				if (IsDeleted(heading) || (heading.NoteHeading.IsTrashed ?? false) != request.IsTrashed)
					continue;
				if (request.FilterNoteIds is not null && !request.FilterNoteIds.Contains(note.ExternalId))
					continue;
				if (request.Filters is not null && !request.Filters.All(x => IsMatch(note, x)))
					continue;
				if (queryWords.Count != 0)
				{
					var content = await NotesCoreUtility.GetFoldedContentAsync(GetItem(note, SyncItemKind.NoteContent)?.NoteContent?.RichText, m_digitalLibraryService, s_logger, cancellationToken).ConfigureAwait(false);
					if (content is null || !queryWords.All(x => content.Contains(" " + x)))
						continue;
				}
				notes.Add(note);
			}

			// each sort orders by one position: a text (a date or the notebook id), a rank and the
			// record id, all in the sort's direction
			var isDescending = sort == NoteSort.CreatedDesc || sort == NoteSort.ModifiedDesc;
			(string Text, long Rank, long RecordId) getPosition(StoredRecord note) =>
				sort == NoteSort.Placement ? (GetPlacement(note)?.NotebookId ?? "", GetPlacement(note)?.Rank ?? 0, note.RecordId) :
				(sort == NoteSort.CreatedDesc || sort == NoteSort.CreatedAsc ? GetCreated(note) : GetNoteHeading(note).Sync.Modified, 0, note.RecordId);
			int compare((string Text, long Rank, long RecordId) position1, (string Text, long Rank, long RecordId) position2) =>
				ComparePositions(position1, position2, StringComparer.Ordinal, isDescending);
			NoteKey createKey(StoredRecord note)
			{
				var (text, rank, recordId) = getPosition(note);
				return sort == NoteSort.CreatedDesc ? NoteKey.CreateForCreatedDesc(text, recordId) :
					sort == NoteSort.CreatedAsc ? NoteKey.CreateForCreatedAsc(text, recordId) :
					sort == NoteSort.ModifiedDesc ? NoteKey.CreateForModifiedDesc(text, recordId) :
					sort == NoteSort.ModifiedAsc ? NoteKey.CreateForModifiedAsc(text, recordId) :
					NoteKey.CreateForPlacement(text, rank, recordId);
			}
			notes.Sort((x, y) => compare(getPosition(x), getPosition(y)));

			// a start note starts the page at itself, and a start key at the first note at or after
			// its position
			var start = 0;
			var key = request.StartNoteKey;
			if (request.StartNoteId is not null)
			{
				start = notes.FindIndex(x => x.ExternalId == request.StartNoteId);
				if (start == -1)
					return new FindNotesResponse { IsStartMissing = true };
			}
			else if (key is not null && !key.IsStart)
			{
				if (key.Sort != sort)
					return new FindNotesResponse { IsInvalidStartNoteKey = true };
				var keyPosition = (key.CreatedDate ?? key.ModifiedDate ?? key.NotebookId, key.Rank ?? 0, key.NoteId.Value);
				start = notes.FindIndex(x => compare(getPosition(x), keyPosition) >= 0);
				if (start == -1)
					start = notes.Count;
			}

			var previousStart = Math.Max(0, start - (request.PreviousNoteLimit ?? 0));
			var previous = notes.GetRange(previousStart, start - previousStart);
			var page = notes.Skip(start).Take(request.NoteLimit).ToList();
			var nextIndex = start + page.Count;
			var response = new FindNotesResponse
			{
				Notes = page.Select(x => CreateNote(x, request.Fields, request.AnchorSettings)).ToList(),
				MoreNotes = nextIndex < notes.Count,
				PreviousNotes = request.PreviousNoteLimit is null ? null : previous.Select(x => CreateNote(x, request.Fields, request.AnchorSettings)).ToList(),
				MorePreviousNotes = request.PreviousNoteLimit is null ? null : previousStart > 0,
				FirstNoteKey = previous.Concat(page).FirstOrDefault() is { } firstNote ? createKey(firstNote) : null,
				NextNoteKey = nextIndex < notes.Count ? createKey(notes[nextIndex]) : null,
				NoteTotal = request.IncludeNoteTotal ? notes.Count : null,
			};

			if (request.FacetRequests is not null)
			{
				var facetResponses = request.FacetRequests.Select(x => CreateFacetResponse(x, notes)).ToList();
				await NotesCoreUtility.UpdateFacetTermLabelsAsync(facetResponses, request.Locale, (notebookIds, _) => Task.FromResult(GetNotebookTitles(notebookIds, request.Locale)),
					request.FacetRequests, request.FacetFindText, cancellationToken).ConfigureAwait(false);
				response.FacetResponses = facetResponses;
			}

			return response;
		}

		public Task<GetNotebookResponse> GetNotebookAsync(string externalId, ICollection<NotebookField> fields, bool includeHidden, CancellationToken cancellationToken)
		{
			var notebook = FindNotebook(externalId);
			if (notebook is null || notebook.Role == RoleId.None || (!includeHidden && IsNotebookHidden(notebook)))
				return Task.FromResult(new GetNotebookResponse { IsNotebookMissing = true, NotebookId = notebook?.RecordId });
			return Task.FromResult(new GetNotebookResponse { NotebookId = notebook.RecordId, Notebook = CreateNotebook(notebook, fields) });
		}

		public Task<GetSyncItemResponse> GetNotebookSyncItemAsync(long notebookId, SyncItemKind kind, CancellationToken cancellationToken)
		{
			var notebook = m_notebooks.Find(x => x.RecordId == notebookId);
			if (notebook is null)
				return Task.FromResult(new GetSyncItemResponse { IsDocMissing = true });
			return Task.FromResult(new GetSyncItemResponse { Item = Clone(notebook.Items.GetValueOrDefault(kind)), DocRole = notebook.Role });
		}

		public Task<FindNotebooksResponse> FindNotebooksAsync(FindNotebooksRequest request, CancellationToken cancellationToken)
		{
			// each sort orders by one text of the heading, then by record id in the same direction
			var sort = request.Sort;
			Func<StoredRecord, string> getSortText =
				sort == NotebookSort.Title ? x => GetNotebookHeading(x).NotebookHeading.Title :
				sort == NotebookSort.CreatedDesc || sort == NotebookSort.CreatedAsc ? x => GetNotebookHeading(x).NotebookHeading.Created :
				sort == NotebookSort.ModifiedDesc || sort == NotebookSort.ModifiedAsc ? x => GetNotebookHeading(x).Sync.Modified :
				x => "";
			var textComparer = sort == NotebookSort.Title ? request.Locale.StringComparer : StringComparer.Ordinal;
			var isDescending = sort == NotebookSort.CreatedDesc || sort == NotebookSort.ModifiedDesc;
			int compare(string text1, long recordId1, string text2, long recordId2) =>
				ComparePositions((text1, 0, recordId1), (text2, 0, recordId2), textComparer, isDescending);

			var notebooks = m_notebooks
				.Where(x => x.Role != RoleId.None && !IsDeleted(GetNotebookHeading(x)) && (GetNotebookHeading(x).NotebookHeading.IsTrashed ?? false) == request.IsTrashed)
				.OrderBy(x => x, Comparer<StoredRecord>.Create((x, y) => compare(getSortText(x), x.RecordId, getSortText(y), y.RecordId)))
				.ToList();

			var start = 0;
			if (request.NextKey is { } key)
			{
				if (key.Sort != sort)
					return Task.FromResult(new FindNotebooksResponse { IsInvalidNext = true });
				var keyText = key.Title ?? key.CreatedDate ?? key.ModifiedDate ?? "";
				start = notebooks.FindIndex(x => compare(getSortText(x), x.RecordId, keyText, key.NotebookId.Value) >= 0);
				if (start == -1)
					start = notebooks.Count;
			}

			var page = notebooks.Skip(start).Take(request.Limit).ToList();
			var nextIndex = start + page.Count;
			return Task.FromResult(new FindNotebooksResponse
			{
				Notebooks = page.Select(x => CreateNotebook(x, request.Fields)).ToList(),
				Partial = nextIndex < notebooks.Count,
				NextKey = nextIndex < notebooks.Count ? CreateNotebookKey(sort, getSortText(notebooks[nextIndex]), notebooks[nextIndex].RecordId) : null,
			});
		}

		public Task<string> GetUniqueNotebookTitleAsync(long? notebookId, string notebookTitle, NotesApiLocale locale, CancellationToken cancellationToken)
		{
			bool isTaken(string title) => m_notebooks.Any(x => x.RecordId != notebookId && x.Role != RoleId.None && !IsDeleted(GetNotebookHeading(x)) &&
				locale.StringComparer.Compare(GetNotebookHeading(x).NotebookHeading.Title, title) == 0);

			var uniqueTitle = notebookTitle;
			for (var attempt = 2; isTaken(uniqueTitle); attempt++)
				uniqueTitle = locale.AttemptUniqueTitle(notebookTitle, attempt);
			return Task.FromResult(uniqueTitle);
		}

		public Task<GetNotesMarkupResponse> GetNotesMarkupForRangesAsync(string resourceId, string resourceVersion, int limit, int? next, ICollection<(int Start, int End)> ranges, ICollection<NotesMarkupSource> sources, ICollection<NoteField> noteFields, NoteAnchorSettings anchorSettings, IReadOnlyList<string> filterNoteIds, CancellationToken cancellationToken)
		{
			var markups = new List<(int Offset, int Length, string NoteId, bool StartsBefore, bool EndsAfter)>();
			if (sources.Contains(NotesMarkupSource.TextRange))
			{
				IReadOnlyList<IGrouping<long, (string NoteId, NoteAnchorTextRangeDto Anchor)>> groups = GetTextRangeAnchors(resourceId, resourceVersion, filterNoteIds)
					.GroupBy(x => x.Note.RecordId, x => (x.Note.ExternalId, x.Anchor)).ToList();

				// each range is passed on as the API gives it: (offset, length)
				foreach (var range in ranges)
				{
					markups.AddRange(groups.GenerateMarkup(range, x => new[] { (x.Offset.Value, x.Length.Value) }, cancellationToken)
						.Select(x => (x.offset, x.length, x.note, x.isInMiddle, x.isTopChild)));
				}
			}
			return Task.FromResult(CreateMarkupResponse(markups, limit, next, noteFields, anchorSettings));
		}

		public Task<GetNotesMarkupResponse> GetSubsequentNotesMarkupAsync(string resourceId, string resourceVersion, int limit, int? next, int startOffset, bool backward, ICollection<NoteField> noteFields, NoteAnchorSettings anchorSettings, IReadOnlyList<string> filterNoteIds, CancellationToken cancellationToken)
		{
			var anchors = GetTextRangeAnchors(resourceId, resourceVersion, filterNoteIds);
			anchors = backward ?
				anchors.Where(x => x.Anchor.Offset.Value + x.Anchor.Length.Value <= startOffset).OrderByDescending(x => x.Anchor.Offset.Value + x.Anchor.Length.Value).ThenByDescending(x => x.Anchor.Offset).ThenBy(x => x.Note.RecordId) :
				anchors.Where(x => x.Anchor.Offset.Value >= startOffset).OrderBy(x => x.Anchor.Offset).ThenBy(x => x.Anchor.Length).ThenBy(x => x.Note.RecordId);
			var markups = anchors.Select(x => (x.Anchor.Offset.Value, x.Anchor.Length.Value, x.Note.ExternalId, false, false)).ToList();
			return Task.FromResult(CreateMarkupResponse(markups, limit, next, noteFields, anchorSettings));
		}

		public Task<IReadOnlyList<NotesWithNoteStyle>> GetNotesWithNoteStylesAsync(IReadOnlyList<NoteStyleDto> styles, CancellationToken cancellationToken) =>
			Task.FromResult<IReadOnlyList<NotesWithNoteStyle>>(styles.Select(style => new NotesWithNoteStyle
			{
				Style = style,
				NoteIds = m_notes.Where(x => !IsDeleted(GetNoteHeading(x)) && GetItem(x, SyncItemKind.NoteStyle)?.NoteStyle is { } noteStyle && IsStyleMatch(noteStyle, style))
					.Select(x => x.ExternalId).ToList(),
			}).ToList());

		public Task<IReadOnlyList<string>> AutocompletePlainTagsAsync(string foldedText, int limit, CancellationToken cancellationToken) =>
			Task.FromResult<IReadOnlyList<string>>(m_notes.Where(x => !IsDeleted(GetNoteHeading(x)))
				.SelectMany(x => GetTags(x).Select(y => y.Plain?.Text).Where(y => y is not null))
				.DistinctBy(x => x.FoldCase())
				.Where(x => x.FoldCase().StartsWith(foldedText, StringComparison.Ordinal))
				.OrderBy(x => x.FoldCase(), StringComparer.Ordinal)
				.Take(limit)
				.ToList());

		public Task<SyncItemDto> CreateNotebookSyncItemAsync(NotebookHeadingDto heading, CancellationToken cancellationToken) =>
			Task.FromResult(AddRecord(m_notebooks, heading.ExternalId, SyncItemKind.NotebookHeading, new SyncItemDto { NotebookHeading = heading }));

		public Task<bool> TryUpdateNotebookSyncItemAsync(SyncItemDto item, CancellationToken cancellationToken) =>
			Task.FromResult(TryStoreItem(m_notebooks, item) is not null);

		public Task SetNotebookRevisionAsync(string externalId, string revision, CancellationToken cancellationToken)
		{
			FindNotebook(externalId).Revision = revision;
			return Task.CompletedTask;
		}

		public Task SetNotebookConnectionAsync(string externalId, RoleId roleId, CancellationToken cancellationToken)
		{
			FindNotebook(externalId).Role = roleId;
			return Task.CompletedTask;
		}

		public Task<IReadOnlyList<string>> GetResourceIdsAsync(CancellationToken cancellationToken) =>
			Task.FromResult<IReadOnlyList<string>>(m_notes.SelectMany(GetAnchors).Select(x => x.TextRange?.ResourceId).Where(x => x is not null).Distinct().ToList());

		public Task<int> SetCurrentResourceVersionsAsync(IReadOnlyList<(string ResourceId, string ResourceVersion)> resourceTuples, CancellationToken cancellationToken)
		{
			var changedCount = 0;
			foreach (var (resourceId, resourceVersion) in resourceTuples)
			{
				if (m_currentVersions.GetValueOrDefault(resourceId) != resourceVersion)
				{
					m_currentVersions[resourceId] = resourceVersion;
					changedCount++;
				}
			}
			return Task.FromResult(changedCount);
		}

		public Task<IReadOnlyDictionary<string, long>> GetNoteRecordIdsAsync(IReadOnlyList<string> noteIds, CancellationToken cancellationToken) =>
			Task.FromResult<IReadOnlyDictionary<string, long>>(m_notes.Where(x => noteIds.Contains(x.ExternalId)).ToDictionary(x => x.ExternalId, x => x.RecordId));

		public Task<int> DetectAnchorsNeedingUpdateAsync(IReadOnlyList<long> noteIds, CancellationToken cancellationToken)
		{
			var markedCount = 0;
			foreach (var note in m_notes.Where(x => (noteIds is null || noteIds.Contains(x.RecordId)) && HasStaleAnchors(x)))
			{
				note.NeedsAnchorUpdate = true;
				markedCount++;
			}
			return Task.FromResult(markedCount);
		}

		public async Task<int> UpdateAnchorsAsync(UpdateAnchorsRepositorySettings settings, CancellationToken cancellationToken)
		{
			var (partitionIndex, partitionCount) = settings.GetPartitionRange();
			var notes = m_notes.Where(x => x.NeedsAnchorUpdate && (settings.NoteIds is null || settings.NoteIds.Contains(x.RecordId)) && x.RecordId % partitionCount == partitionIndex).ToList();
			var updatedCount = 0;
			foreach (var note in notes)
			{
				var textRanges = GetAnchors(note).Select((x, index) => (Index: index, TextRange: x.TextRange))
					.Where(x => x.TextRange?.Version is not null && m_currentVersions.ContainsKey(x.TextRange.ResourceId)).ToList();
				var requests = textRanges.Select(x => new TextRangeRequest
				{
					ResourceId = x.TextRange.ResourceId,
					ResourceVersion = m_currentVersions[x.TextRange.ResourceId],
					IndexedVersion = x.TextRange.Version,
					IndexedOffset = x.TextRange.Offset,
					IndexedLength = x.TextRange.Length,
				}).ToList();
				var result = await m_digitalLibraryService.GetTextRangeBatchAsync(requests, cancellationToken).ConfigureAwait(false);
				if (result.IsFailure)
					continue;

				note.Lookups = textRanges.Zip(result.Value).Where(x => !x.Second.IsFailure).Select(x => (x.First.Index, new NoteAnchorTextRangeLookupDto
				{
					Version = x.Second.Value.ResourceVersion,
					Offset = x.Second.Value.IndexedOffset,
					Length = x.Second.Value.IndexedLength,
					Reference = x.Second.Value.Reference,
				})).ToList();
				note.NeedsAnchorUpdate = false;
				updatedCount++;
			}
			return updatedCount;
		}

		public Task<INotesCommonUnitOfWork> StartUnitOfWorkAsync(CancellationToken cancellationToken) =>
			Task.FromResult<INotesCommonUnitOfWork>(new InMemoryNotesUnitOfWork(this));

		internal IReadOnlyList<GetNoteResponse> GetNotes(IReadOnlyList<string> externalIds, ICollection<NoteField> fields, NoteAnchorSettings anchorSettings, bool includeHidden) =>
			externalIds.Select(externalId =>
			{
				var note = FindNote(externalId);
				if (note is null || (!includeHidden && IsNoteHidden(note)))
					return new GetNoteResponse { IsNoteMissing = true, NoteId = note?.RecordId };
				return new GetNoteResponse { NoteId = note.RecordId, Note = CreateNote(note, fields, anchorSettings) };
			}).ToList();

		internal GetSyncItemResponse GetNoteSyncItem(long noteId, SyncItemKind kind)
		{
			var note = m_notes.Find(x => x.RecordId == noteId);
			if (note is null)
				return new GetSyncItemResponse { IsDocMissing = true };
			return new GetSyncItemResponse { Item = Clone(note.Items.GetValueOrDefault(kind)), DocRole = GetNoteRole(note) };
		}

		internal SyncItemDto CreateNoteSyncItem(NoteHeadingDto heading) =>
			AddRecord(m_notes, heading.ExternalId, SyncItemKind.NoteHeading, new SyncItemDto { NoteHeading = heading });

		internal bool TryUpdateNoteSyncItem(SyncItemDto item)
		{
			var note = TryStoreItem(m_notes, item);
			if (note is null)
				return false;

			// new anchors void the lookups of the old ones
			if (SyncId.Parse(item.Id).Kind == SyncItemKind.NoteAnchors)
			{
				note.Lookups = new List<(int AnchorIndex, NoteAnchorTextRangeLookupDto Lookup)>();
				note.NeedsAnchorUpdate = HasStaleAnchors(note);
			}
			return true;
		}

		internal void SetNoteRevision(string externalId, string revision) =>
			FindNote(externalId).Revision = revision;

		internal List<(long NoteId, long Rank)> GetNotebookNoteRanks(string notebookId) =>
			m_notes.Where(x => GetPlacement(x)?.NotebookId == notebookId)
				.Select(x => (x.RecordId, GetPlacement(x).Rank ?? 0))
				.OrderBy(x => x.Item2).ThenBy(x => x.Item1)
				.ToList();

		private NoteDto CreateNote(StoredRecord note, ICollection<NoteField> fields, NoteAnchorSettings anchorSettings)
		{
			bool has(NoteField field) => fields is null || fields.Contains(field);
			var headingItem = GetNoteHeading(note);
			var heading = headingItem.NoteHeading;
			var noteDto = Clone(new NoteDto
			{
				Id = has(NoteField.Id) ? note.ExternalId : null,
				Revision = has(NoteField.Revision) ? note.Revision : null,
				Created = has(NoteField.Created) ? heading.Created : null,
				Modified = has(NoteField.Modified) ? note.Items.Values.Select(x => x.Sync.Modified).Max(StringComparer.Ordinal) : null,
				CreatedBy = has(NoteField.CreatedBy) ? heading.CreatedBy : null,
				ModifiedBy = has(NoteField.ModifiedBy) ? headingItem.Sync.User : null,
				IsTrashed = has(NoteField.IsTrashed) ? (heading.IsTrashed ?? false) : null,
				IsDeleted = has(NoteField.IsDeleted) ? IsDeleted(headingItem) : null,
				NoteKind = has(NoteField.NoteKind) ? heading.NoteKind : null,
				Content = has(NoteField.Content) ? GetItem(note, SyncItemKind.NoteContent)?.NoteContent : null,
				Style = has(NoteField.Style) ? GetItem(note, SyncItemKind.NoteStyle)?.NoteStyle : null,
				Anchors = has(NoteField.Anchors) ? GetItem(note, SyncItemKind.NoteAnchors)?.NoteAnchors?.Items : null,
				Tags = has(NoteField.Tags) ? GetItem(note, SyncItemKind.NoteTags)?.NoteTags?.Items : null,
				Placement = has(NoteField.Placement) ? GetPlacement(note) : null,
				Labels = has(NoteField.Labels) ? GetItem(note, SyncItemKind.NoteLabels)?.NoteLabels?.Items : null,
				ImportId = has(NoteField.ImportId) ? heading.ImportId : null,
				Clipping = has(NoteField.Clipping) ? GetItem(note, SyncItemKind.NoteClipping)?.NoteClipping : null,
				Role = has(NoteField.Role) ? NotesCoreUtility.MapRole(GetNoteRole(note)) : null,
			});

			if (NotesCoreUtility.ShouldGetTextRangeLookupsForNotes(fields, anchorSettings))
			{
				var lookupsByRecordId = new Dictionary<long, List<(int anchorIndex, NoteAnchorTextRangeLookupDto lookup)>> { [note.RecordId] = Clone(note.Lookups) };
				NotesCoreUtility.ApplyTextRangeLookupsForNotes(lookupsByRecordId, note.RecordId, noteDto);
			}
			return noteDto;
		}

		private NotebookDto CreateNotebook(StoredRecord notebook, ICollection<NotebookField> fields)
		{
			bool has(NotebookField field) => fields is null || fields.Contains(field);
			var headingItem = GetNotebookHeading(notebook);
			var heading = headingItem.NotebookHeading;
			return new NotebookDto
			{
				Id = has(NotebookField.Id) ? notebook.ExternalId : null,
				Revision = has(NotebookField.Revision) ? notebook.Revision : null,
				Created = has(NotebookField.Created) ? heading.Created : null,
				Modified = has(NotebookField.Modified) ? headingItem.Sync.Modified : null,
				CreatedBy = has(NotebookField.CreatedBy) ? heading.CreatedBy : null,
				ModifiedBy = has(NotebookField.ModifiedBy) ? headingItem.Sync.User : null,
				IsTrashed = has(NotebookField.IsTrashed) ? (heading.IsTrashed ?? false) : null,
				IsDeleted = has(NotebookField.IsDeleted) ? IsDeleted(headingItem) : null,
				Title = has(NotebookField.Title) ? heading.Title : null,
				ImportId = has(NotebookField.ImportId) ? heading.ImportId : null,
				NoteCount = has(NotebookField.NoteCount) ? m_notes.Count(x => !IsNoteHidden(x) && GetPlacement(x)?.NotebookId == notebook.ExternalId) : null,
				DocumentId = has(NotebookField.DocumentId) ? GuidUtility.ToLowerNoDashString(NotesCoreUtility.CreateDocumentIdFromExternalId(notebook.ExternalId)) : null,
				Role = has(NotebookField.Role) ? NotesCoreUtility.MapRole(notebook.Role) : null,
			};
		}

		/// <summary>
		/// The title of each notebook; the empty ID (notes in no notebook) gets the locale's label.
		/// </summary>
		private Dictionary<string, string> GetNotebookTitles(HashSet<string> notebookIds, NotesApiLocale locale) =>
			notebookIds.ToDictionary(x => x, x => x.Length == 0 ? locale.GetNoNotebookFacetLabel() : FindNotebook(x) is { } notebook ? GetNotebookHeading(notebook).NotebookHeading.Title : null);

		private GetNotesMarkupResponse CreateMarkupResponse(List<(int Offset, int Length, string NoteId, bool StartsBefore, bool EndsAfter)> markups, int limit, int? next, ICollection<NoteField> noteFields, NoteAnchorSettings anchorSettings)
		{
			var start = next ?? 0;
			var page = markups.Skip(start).Take(limit).ToList();
			var isPartial = start + page.Count < markups.Count;
			return new GetNotesMarkupResponse
			{
				Markups = page,
				Notes = noteFields is null ? null : page.Select(x => x.NoteId).Distinct().Select(x => CreateNote(FindNote(x), noteFields, anchorSettings)).ToList(),
				Next = isPartial ? start + page.Count : null,
				Partial = isPartial,
			};
		}

		private IEnumerable<(StoredRecord Note, NoteAnchorTextRangeDto Anchor)> GetTextRangeAnchors(string resourceId, string resourceVersion, IReadOnlyList<string> filterNoteIds) =>
			m_notes.Where(x => !IsNoteHidden(x) && (filterNoteIds is null || filterNoteIds.Contains(x.ExternalId)))
				.SelectMany(x => GetAnchors(x).Select(y => y.TextRange).Where(y => y is not null && y.ResourceId == resourceId && y.Version == resourceVersion).Select(y => (x, y)));

		private bool HasStaleAnchors(StoredRecord note) =>
			GetAnchors(note).Any(x => x.TextRange?.Version is { } version && m_currentVersions.TryGetValue(x.TextRange.ResourceId, out var currentVersion) && currentVersion != version);

		private RoleId GetNoteRole(StoredRecord note) =>
			GetPlacement(note)?.NotebookId is { } notebookId && FindNotebook(notebookId) is { } notebook ? notebook.Role : RoleId.Owner;

		private StoredRecord FindNote(string externalId) => m_notes.Find(x => x.ExternalId == externalId);

		private StoredRecord FindNotebook(string externalId) => m_notebooks.Find(x => x.ExternalId == externalId);

		private SyncItemDto AddRecord(List<StoredRecord> records, string externalId, SyncItemKind headingKind, SyncItemDto headingItem)
		{
			var record = new StoredRecord(++m_lastRecordId, externalId);
			headingItem.Id = NotesCoreUtility.CreateSyncId(record.RecordId, headingKind).ToString();
			headingItem.Sync = new SyncDataDto();
			record.Items[headingKind] = Clone(headingItem);
			records.Add(record);
			return headingItem;
		}

		private static StoredRecord TryStoreItem(List<StoredRecord> records, SyncItemDto item)
		{
			var syncId = SyncId.Parse(item.Id);
			var record = records.Find(x => x.RecordId == syncId.GetDocId());
			if (record is not null)
				record.Items[syncId.Kind] = Clone(item);
			return record;
		}

		/// <summary>
		/// Compares two positions in a sort by text, then rank, then record id, in the sort's
		/// direction.
		/// </summary>
		private static int ComparePositions((string Text, long Rank, long RecordId) position1, (string Text, long Rank, long RecordId) position2, IComparer<string> textComparer, bool isDescending)
		{
			var result = textComparer.Compare(position1.Text, position2.Text);
			if (result == 0)
				result = position1.Rank.CompareTo(position2.Rank);
			if (result == 0)
				result = position1.RecordId.CompareTo(position2.RecordId);
			return isDescending ? -result : result;
		}

		/// <summary>
		/// The name of the one property that is set on a filter or a facet request, which names its
		/// field.
		/// </summary>
		private static string GetSetPropertyName(object value) =>
			value.GetType().GetProperties().First(x => x.GetValue(value) is not null).Name;

		private static bool IsMatch(StoredRecord note, NotesFilter filter) =>
			(filter.NotebookId is null || GetPlacement(note)?.NotebookId == filter.NotebookId) &&
			(filter.Tag is null || GetTags(note).Any(x => x.Plain?.Text?.FoldCase() == filter.Tag.FoldCase())) &&
			(filter.NoteKind is null || GetNoteHeading(note).NoteHeading.NoteKind == filter.NoteKind);

		private static bool IsStyleMatch(NoteStyleDto noteStyle, NoteStyleDto style) =>
			(style.Indicator is null || noteStyle.Indicator == style.Indicator) &&
			(style.Color is null || noteStyle.Color == style.Color) &&
			(style.Highlight is null || (noteStyle.Highlight is { } highlight &&
				NotesCoreUtility.GetInternalNoteStyleName(highlight, noteStyle.MarkupStyle) == NotesCoreUtility.GetInternalNoteStyleName(style.Highlight.Value, style.MarkupStyle)));

		private static NotesFacetResponse CreateFacetResponse(NotesFacetRequest request, List<StoredRecord> notes)
		{
			if (request.NoteKindTermLimit is not null)
				return new NotesFacetResponse { NoteKind = CountTerms(notes.Select(x => GetNoteHeading(x).NoteHeading.NoteKind).OfType<NoteKind>().Select(x => Enum.Parse<NoteKindId>(x.Value)), x => x.ToString()) };
			if (request.TagTermLimit is not null)
				return new NotesFacetResponse { Tag = CountTerms(notes.SelectMany(x => GetTags(x).Select(y => y.Plain?.Text).Where(y => y is not null).DistinctBy(y => y.FoldCase())), x => x.FoldCase()) };
			if (request.NotebookTermLimit is not null)
				return new NotesFacetResponse { Notebook = CountTerms(notes.Select(x => GetPlacement(x)?.NotebookId ?? ""), x => x) };
			throw new NotSupportedException($"The in-memory repository does not count facet terms for '{GetSetPropertyName(request)}'.");
		}

		/// <summary>
		/// One term per key with its value as first seen, by count descending, then by value.
		/// </summary>
		private static NotesFacetTermResponse<T> CountTerms<T>(IEnumerable<T> values, Func<T, string> getKey) =>
			NotesFacetTermResponse.Create(values.GroupBy(getKey).Select(x => NotesFacetTerm.Create(x.First(), x.Count())).OrderByDescending(x => x.Count).ThenBy(x => x.Value).ToList());

		private static NotebookKey CreateNotebookKey(NotebookSort? sort, string sortText, long recordId)
		{
			if (sort == NotebookSort.Title)
				return NotebookKey.CreateForTitle(sortText, recordId);
			if (sort == NotebookSort.CreatedDesc)
				return NotebookKey.CreateForCreatedDesc(sortText, recordId);
			if (sort == NotebookSort.CreatedAsc)
				return NotebookKey.CreateForCreatedAsc(sortText, recordId);
			if (sort == NotebookSort.ModifiedDesc)
				return NotebookKey.CreateForModifiedDesc(sortText, recordId);
			if (sort == NotebookSort.ModifiedAsc)
				return NotebookKey.CreateForModifiedAsc(sortText, recordId);
			return NotebookKey.CreateForNotebookId(recordId);
		}

		private static SyncItemDto GetNoteHeading(StoredRecord note) => note.Items[SyncItemKind.NoteHeading];

		private static SyncItemDto GetNotebookHeading(StoredRecord notebook) => notebook.Items[SyncItemKind.NotebookHeading];

		private static string GetCreated(StoredRecord note) => GetNoteHeading(note).NoteHeading.Created;

		private static bool IsDeleted(SyncItemDto headingItem) => headingItem.Sync.IsDeleted == true;

		/// <summary>
		/// Hidden means deleted; a trashed note or notebook is got and edited like any other.
		/// </summary>
		private static bool IsNoteHidden(StoredRecord note) => IsDeleted(GetNoteHeading(note));

		private static bool IsNotebookHidden(StoredRecord notebook) => IsDeleted(GetNotebookHeading(notebook));

		/// <summary>
		/// The note's item of that kind, or null when it has none or it is deleted.
		/// </summary>
		private static SyncItemDto GetItem(StoredRecord note, SyncItemKind kind) =>
			note.Items.TryGetValue(kind, out var item) && item.Sync.IsDeleted != true ? item : null;

		private static NotePlacementDto GetPlacement(StoredRecord note) => GetItem(note, SyncItemKind.NotePlacement)?.NotePlacement;

		private static IReadOnlyList<NoteTagDto> GetTags(StoredRecord note) => GetItem(note, SyncItemKind.NoteTags)?.NoteTags?.Items ?? Array.Empty<NoteTagDto>();

		private static IReadOnlyList<NoteAnchorDto> GetAnchors(StoredRecord note) => GetItem(note, SyncItemKind.NoteAnchors)?.NoteAnchors?.Items ?? Array.Empty<NoteAnchorDto>();

		private static T Clone<T>(T value) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));

		private static readonly Logger s_logger = new Logger(nameof(InMemoryNotesRepository));

		private readonly INotesDigitalLibraryService m_digitalLibraryService;
		private readonly List<StoredRecord> m_notes = new List<StoredRecord>();
		private readonly List<StoredRecord> m_notebooks = new List<StoredRecord>();
		private readonly Dictionary<string, string> m_currentVersions = new Dictionary<string, string>();
		private long m_lastRecordId;
	}
}
