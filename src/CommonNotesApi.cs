/*
 * Implements the note and notebook API operations on top of a repository, a locale manager, a
 * digital library service and a clock, all supplied to the constructor and kept in readonly
 * fields. Each public method that takes a request object null-checks it, validates or maps it
 * through NotesCoreUtility or inline checks, calls the repository, and wraps the outcome in a
 * ServiceResult. Batch methods return a success whose Results list holds a success or failure for
 * each item. Note writes go through CreateOrEditNoteAsync, which changes a note's heading and
 * per-kind sync items in one repository unit of work via UpdateSyncItemAsync, then refreshes
 * anchors and reads the note back in separate units of work. The API kind (client or server) and
 * caller kind (migrator or not) are fixed per instance and switch limits, permission checks and
 * shortcut responses throughout.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torbevex.NotesApi.v1;
using Facility.Core;
using Libronix.Globalization;
using Libronix.Utility;
using Libronix.Utility.Invariant;
using Libronix.Utility.Logging;

namespace Torbevex.NotesApi.Core
{
	/// <summary>
	/// Common (i.e. not specific to hosting layer) implementation of NotesApi, excluding organizer-only functionality.
	/// Never cache an instance of this class, since it isn't clear whether it is thread-safe.
	/// </summary>
	public sealed class CommonNotesApi
	{
		/// <summary>
		/// Every reference dependency is required and a null one throws ArgumentNullException; the
		/// two enum kinds are stored as given without validation.
		/// </summary>
		public CommonNotesApi(NotesApiKind apiKind, INotesCommonRepository repository, NotesApiLocaleManager localeManager,
			INotesDigitalLibraryService digitalLibraryService, NotesApiClock clock, NotesApiCallerKind callerKind, Logger logger)
		{
			m_apiKind = apiKind;
			m_repository = repository ?? throw new ArgumentNullException(nameof(repository));
			m_localeManager = localeManager ?? throw new ArgumentNullException(nameof(localeManager));
			m_digitalLibraryService = digitalLibraryService ?? throw new ArgumentNullException(nameof(digitalLibraryService));
			m_clock = clock ?? throw new ArgumentNullException(nameof(clock));
			m_callerKind = callerKind;
			// The logger backs the Log property, which is used for per-note warnings in
			// ChangeNoteStylesAsync and the timing message in UpdateCurrentResourcesAsync.
			Log = logger ?? throw new ArgumentNullException(nameof(logger));
		}

		/// <summary>
		/// Gets a list of notes.
		/// </summary>
		/// <param name="request">A RetrieveItems request.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A ServiceResult with a Data property containing a GetNotesResponse object.</returns>
		public async Task<ServiceResult<GetNotesResponseDto>> GetNotesAsync(GetNotesRequestDto request, CancellationToken cancellationToken)
		{
			if (request == null)
				throw new ArgumentNullException(nameof(request));

			// Validation and mapping happen before any repository work, so a malformed request
			// fails without opening a unit of work.
			var validateResult = NotesCoreUtility.MapGetNotesRequest(request);
			if (validateResult.IsFailure)
				return validateResult.AsFailure<GetNotesResponseDto>();

			// The mapped tuple supplies the requested external IDs, the fields to return and the
			// anchor settings.
			var (noteIds, fields, anchorSettings) = validateResult.Value;

			var responses = new List<ServiceResult<NoteDto>>();
			using (var unitOfWork = await m_repository.StartUnitOfWorkAsync(cancellationToken).ConfigureAwait(false))
			{
				// Migrator callers pass true for the hidden-inclusion flag, so they can read notes
				// other callers cannot. The returned list is read by index alongside noteIds, so
				// each result is matched to the ID requested at the same position.
				var notes = await unitOfWork.GetNotesAsync(noteIds, fields, anchorSettings, m_callerKind == NotesApiCallerKind.Migrator, cancellationToken).ConfigureAwait(false);
				for (var index = 0; index < notes.Count; index++)
				{
					var note = notes[index];
					// A missing note becomes a not-found failure in its own slot instead of
					// failing the call; e.g. requesting IDs a and b where b is missing yields
					// Results [success(a), failure(b)].
					if (note.IsNoteMissing)
					{
						responses.Add(ServiceResult.Failure(ServiceErrors.CreateNotFound($"Note '{noteIds[index]}' was not found.")));
					}
					else
					{
						// The null-forgiving read relies on IsNoteMissing being false whenever a
						// Note is present.
						responses.Add(ServiceResult.Success(note.Note!));
					}
				}

				// FinishAsync is reached only after every note has been read; an exception from
				// the loop leaves the unit of work without it.
				await unitOfWork.FinishAsync(cancellationToken).ConfigureAwait(false);
			}

			// The overall result is a success even when some or all entries failed.
			return ServiceResult.Success(new GetNotesResponseDto { Results = responses });
		}

		/// <summary>
		/// Finds notes.
		/// </summary>
		/// <param name="request">A FindItems request.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A ServiceResult with a Data property containing a FindNotesResponse object.</returns>
		public async Task<ServiceResult<FindNotesResponseDto>> FindNotesAsync(FindNotesRequestDto request, CancellationToken cancellationToken)
		{
			if (request == null)
				throw new ArgumentNullException(nameof(request));

			// Locale manager and API kind go into the mapping, which builds the repository request
			// including the Locale reused when mapping the response.
			var validateResult = NotesCoreUtility.MapFindNotesRequest(request, m_localeManager, m_apiKind);
			if (validateResult.IsFailure)
				return validateResult.AsFailure<FindNotesResponseDto>();

			var findNotesRequest = validateResult.Value;
			var findResponse = await m_repository.FindNotesAsync(findNotesRequest, cancellationToken).ConfigureAwait(false);
			// Mapping of the response, including any failure it reports, is delegated to
			// NotesCoreUtility.
			return await NotesCoreUtility.MapFindNotesResponseAsync(findResponse, findNotesRequest.Locale, cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Creates notes.
		/// </summary>
		/// <param name="request">A CreateItems request.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A ServiceResult with a Data property containing a CreateNotesResponse object.</returns>
		public async Task<ServiceResult<CreateNotesResponseDto>> CreateNotesAsync(CreateNotesRequestDto request, CancellationToken cancellationToken)
		{
			if (request == null)
				throw new ArgumentNullException(nameof(request));

			// This mapping is asynchronous and is given the caller kind and the digital library
			// service along with the request.
			var validateResult = await NotesCoreUtility.MapCreateNotesRequestAsync(request, m_callerKind, m_digitalLibraryService, cancellationToken).ConfigureAwait(false);
			if (validateResult.IsFailure)
				return validateResult.AsFailure<CreateNotesResponseDto>();

			// Every created note shares the same requested return fields and anchor settings.
			var (editNotesRequests, fields, anchorSettings) = validateResult.Value;

			var responses = new List<ServiceResult<NoteDto>>();
			// Notes are created one at a time in request order, each through CreateOrEditNoteAsync
			// with a null external ID and therefore its own unit of work; a failure for one note
			// fills its slot and does not stop the others.
			foreach (var editNoteRequest in editNotesRequests)
				responses.Add(await CreateOrEditNoteAsync(null, editNoteRequest, fields, anchorSettings, false, cancellationToken).ConfigureAwait(false));
			return ServiceResult.Success(new CreateNotesResponseDto { Results = responses });
		}

		/// <summary>
		/// Edits notes.
		/// </summary>
		/// <param name="request">A request to edit a notes.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A ServiceResult with a Data property containing an EditNotes response object.</returns>
		public async Task<ServiceResult<EditNotesResponseDto>> EditNotesAsync(EditNotesRequestDto request, CancellationToken cancellationToken)
		{
			if (request == null)
				throw new ArgumentNullException(nameof(request));

			var validateResult = await NotesCoreUtility.MapEditNotesRequestAsync(request, m_digitalLibraryService, m_callerKind, cancellationToken).ConfigureAwait(false);
			if (validateResult.IsFailure)
				return validateResult.AsFailure<EditNotesResponseDto>();

			var (noteIds, editNotesRequest, fields, anchorSettings) = validateResult.Value;
			var responses = new List<ServiceResult<NoteDto>>();
			// The same mapped edit request is applied to every listed note ID.
			foreach (var noteId in noteIds)
			{
				// An empty ID ends the whole call with an invalid-request failure; notes earlier
				// in the list keep the edits already made.
				if (string.IsNullOrEmpty(noteId))
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Invalid note ID."));

				// Hidden notes are not included here, unlike the style-change path, so an edit
				// only finds notes visible to the caller unless the caller is the Migrator.
				responses.Add(await CreateOrEditNoteAsync(noteId, editNotesRequest, fields, anchorSettings, false, cancellationToken).ConfigureAwait(false));
			}

			return ServiceResult.Success(new EditNotesResponseDto { Results = responses });
		}

		/// <summary>
		/// Creates a note when externalId is null, otherwise edits the note with that external ID,
		/// applying only fields named in FieldsToSet plus the incremental anchor, tag, style and
		/// move operations. Heading and per-kind sync item writes share one unit of work; the
		/// anchor refresh and the final read of the requested fields each open their own.
		/// includeHidden lets an edit find notes that would otherwise be hidden, and is implied for
		/// Migrator callers.
		/// </summary>
		async Task<ServiceResult<NoteDto>> CreateOrEditNoteAsync(string? externalId, EditNoteRequest editNoteRequest, ICollection<NoteField> fields, NoteAnchorSettings anchorSettings, bool includeHidden, CancellationToken cancellationToken)
		{
			// note: the implementation of this method is optimized to avoid excessive database queries

			// verify note move requests
			if (m_callerKind != NotesApiCallerKind.Migrator)
			{
				// The move target is checked before the unit of work starts. A notebook that
				// cannot be found passes this check; only a found notebook where the caller is
				// neither Owner nor Editor is rejected, and Migrator callers skip it entirely.
				if (editNoteRequest.NoteMove?.NotebookId is { } targetNotebookId)
				{
					var targetNotebook = await m_repository.GetNotebookAsync(targetNotebookId, new[] { NotebookField.Role }, false, cancellationToken).ConfigureAwait(false);
					if (!targetNotebook.IsNotebookMissing && targetNotebook.Notebook!.Role != Role.Owner && targetNotebook.Notebook.Role != Role.Editor)
						return ServiceResult.Failure(ServiceErrors.CreateNotAuthorized($"User does not have permission to add a note to notebook {targetNotebookId}."));
				}
			}

			// update the sync item
			NoteDto? note = null;
			// Set when anchors or deletion state change, so anchors are recomputed after the main
			// unit of work finishes.
			var updateAnchors = false;

			using (var unitOfWork = await m_repository.StartUnitOfWorkAsync(cancellationToken).ConfigureAwait(false))
			{
				// ensure the caller has permission and can edit the note; get ID and existing note (if editing)
				long noteId;
				var isCreating = externalId == null;
				// Missing FieldsToSet or Note are replaced by empty values, so a request carrying
				// only incremental operations such as TagsToAdd still works.
				var sourceFields = editNoteRequest.FieldsToSet ?? Array.Empty<NoteField>();
				var sourceData = editNoteRequest.Note ?? new NoteDto();

				// One timestamp is taken per call, so the created and modified defaults and every
				// sync item written share the same instant.
				var nowDateTime = m_clock.GetDateTimeUtc();

				SyncItemDto headingSyncItem;
				NoteDto? existingNote;
				if (isCreating)
				{
					// Created uses the request's value only when Created is in FieldsToSet,
					// otherwise now; either way the stored string comes from RenderDateTime.
					var created = NotesApiUtility.RenderDateTime(sourceFields.Contains(NoteField.Created) ? NotesApiUtility.ParseDateTime(sourceData.Created) : nowDateTime);
					var createdBy = sourceFields.Contains(NoteField.CreatedBy) ? sourceData.CreatedBy : null;
					// The caller may supply the external ID by including Id in FieldsToSet;
					// otherwise a new GUID string is generated.
					externalId = sourceFields.Contains(NoteField.Id) ? sourceData.Id : NotesCoreUtility.CreateGuidString();
					headingSyncItem = await unitOfWork.CreateNoteSyncItemAsync(new NoteHeadingDto
					{
						Created = created,
						CreatedBy = createdBy,
						ExternalId = externalId,
						NoteKind = sourceFields.Contains(NoteField.NoteKind) ? sourceData.NoteKind : NotesApiUtility.DefaultNoteKind,
						ImportId = sourceFields.Contains(NoteField.ImportId) ? sourceData.ImportId : null,
					}, cancellationToken).ConfigureAwait(false);

					// The numeric note ID used for every later sync item of this note is derived
					// from the sync ID of the newly created heading.
					var syncId = SyncId.Parse(headingSyncItem.Id);
					noteId = NotesCoreUtility.GetDocId(syncId);
					// There is no existing note when creating, so a move without NotebookId has no
					// notebook to fall back on.
					existingNote = null;
				}
				else
				{
					// The existing note is read with no field list and with hidden notes widened
					// for Migrator callers; only its numeric ID and its Placement are used
					// afterwards.
					var existingData = (await unitOfWork.GetNotesAsync(new[] { externalId }, null, anchorSettings, includeHidden || m_callerKind == NotesApiCallerKind.Migrator, cancellationToken).ConfigureAwait(false))[0];
					if (existingData.IsNoteMissing)
						return ServiceResult.Failure(ServiceErrors.CreateNotFound($"Note '{externalId}' was not found."));

					noteId = existingData.NoteId!.Value;
					existingNote = existingData.Note;

					// The heading sync item carries the caller's role on the document and is
					// checked separately from the note read above; a missing document also yields
					// not-found.
					var docSyncItem = await unitOfWork.GetNoteSyncItemAsync(noteId, SyncItemKind.NoteHeading, cancellationToken).ConfigureAwait(false);
					if (docSyncItem.IsDocMissing)
						return ServiceResult.Failure(ServiceErrors.CreateNotFound($"Note '{externalId}' was not found."));
					if (docSyncItem.IsUnauthorized)
						return ServiceResult.Failure(ServiceErrors.CreateNotAuthorized($"Note '{externalId}' could not be accessed."));
					// Only Owner and Editor may edit; Migrator callers bypass the role check but
					// still fail on a missing or unauthorized document.
					if (m_callerKind != NotesApiCallerKind.Migrator && docSyncItem.DocRole != RoleId.Owner && docSyncItem.DocRole != RoleId.Editor)
						return ServiceResult.Failure(ServiceErrors.CreateNotAuthorized($"Note '{externalId}' cannot be edited."));

					// This heading instance is modified in place below and written back only if a
					// heading field changes.
					headingSyncItem = docSyncItem.Item;
				}

				// update heading sync item
				var modifiedDateTime = NotesApiUtility.RenderDateTime(sourceFields.Contains(NoteField.Modified) ? NotesApiUtility.ParseDateTime(sourceData.Modified) : nowDateTime);
				var modifiedBy = sourceFields.Contains(NoteField.ModifiedBy) ? sourceData.ModifiedBy : null;
				// ModifiedBy, when set, is parsed as an invariant Int32 user ID and credited on
				// every sync item written in this call; otherwise the repository's current user is
				// used.
				var userId = modifiedBy is null ? m_repository.UserId : InvariantConvert.ParseInt32(modifiedBy);

				// Trash state is marked for update only when IsTrashed is in FieldsToSet and
				// differs from the stored value, with null read as false on both sides; e.g.
				// stored null and requested false count as no change.
				var updateIsTrashed = sourceFields.Contains(NoteField.IsTrashed) && headingSyncItem.NoteHeading!.IsTrashed.GetValueOrDefault() != sourceData.IsTrashed.GetValueOrDefault();
				var updateIsDeleted = false;
				if (!isCreating)
					updateIsDeleted = sourceFields.Contains(NoteField.IsDeleted) && headingSyncItem.Sync!.IsDeleted.GetValueOrDefault() != sourceData.IsDeleted.GetValueOrDefault();
				else
				{
					// On creation the deletion flag is always written, so the new heading gets
					// IsDeleted set explicitly from the request, false when unspecified.
					updateIsDeleted = true;
				}
				// A requested NoteKind equal to the stored one does not by itself trigger a
				// heading write.
				var updateNoteKind = sourceFields.Contains(NoteField.NoteKind) && headingSyncItem.NoteHeading!.NoteKind != sourceData.NoteKind;
				// The heading is rewritten only when a heading field changes or Modified or
				// ModifiedBy is set explicitly; content, tag or other sync item changes below
				// leave the heading's Modified untouched.
				if (updateIsTrashed || updateIsDeleted || updateNoteKind || sourceFields.Contains(NoteField.Modified) || sourceFields.Contains(NoteField.ModifiedBy))
				{
					if (updateIsTrashed)
						headingSyncItem.NoteHeading!.IsTrashed = sourceData.IsTrashed.GetValueOrDefault();
					if (updateIsDeleted)
					{
						// Undeleting is refused unless the caller is the Migrator; because
						// updateIsDeleted requires a difference, a stored true here means the
						// request asks for false.
						if (!isCreating && headingSyncItem.Sync!.IsDeleted.GetValueOrDefault() && m_callerKind != NotesApiCallerKind.Migrator)
							return ServiceResult.Failure(ServiceErrors.CreateNotFound("Notes cannot be undeleted."));
						headingSyncItem.Sync!.IsDeleted = sourceData.IsDeleted.GetValueOrDefault();

						// anchors for notes that are deleted don't show up in GetNotebookNotesMarkup,
						// so we'll just update anchors for existing deleted notes in case anything's changed
						if (!isCreating)
							updateAnchors = true;
					}
					if (updateNoteKind)
						headingSyncItem.NoteHeading!.NoteKind = sourceData.NoteKind;
					// Modified and User are stamped on every heading write, using the request's
					// Modified and ModifiedBy when they were provided.
					headingSyncItem.Sync!.Modified = modifiedDateTime;
					headingSyncItem.Sync.User = userId.ToInvariantString();
					// A false return from this update is treated as unexpected and throws, whereas
					// UpdateSyncItemAsync retries on false.
					if (!await unitOfWork.TryUpdateNoteSyncItemAsync(headingSyncItem, cancellationToken).ConfigureAwait(false))
						throw new InvalidOperationException($"Unexpected failure to update sync item '{headingSyncItem.Id}'.");
				}

				// update content sync item
				if (sourceFields.Contains(NoteField.Content))
				{
					// Content replaces the content sync item wholesale, since the getNoteData
					// delegate ignores the stored value; a null Content marks the item deleted,
					// and an equivalent DTO causes no write.
					var updateResult = await UpdateSyncItemAsync(unitOfWork, noteId, isCreating, modifiedDateTime, userId, SyncItemKind.NoteContent,
						data => sourceData.Content!, i => i.NoteContent, (i, d) => i.NoteContent = d,
						ServiceDataUtility.AreEquivalentDtos, cancellationToken).ConfigureAwait(false);
					if (updateResult.IsFailure)
						return updateResult.AsFailure<NoteDto>();
				}

				// update style sync item
				if (sourceFields.Contains(NoteField.Style))
				{
					// Style is replaced wholesale here; StyleToApply further down merges into the
					// stored style instead.
					var updateResult = await UpdateSyncItemAsync(unitOfWork, noteId, isCreating, modifiedDateTime, userId, SyncItemKind.NoteStyle,
						data => sourceData.Style!, i => i.NoteStyle, (i, d) => i.NoteStyle = d,
						ServiceDataUtility.AreEquivalentDtos, cancellationToken).ConfigureAwait(false);
					if (updateResult.IsFailure)
						return updateResult.AsFailure<NoteDto>();
				}

				// update anchors sync item
				if (sourceFields.Contains(NoteField.Anchors))
				{
					// Anchors, tags and labels are stored wrapped in a collection DTO; the getter
					// unwraps Items, null when no wrapper exists, and the setter rewraps the new
					// list. Equivalence compares the arrays using DTO equivalence for their
					// elements.
					var updateResult = await UpdateSyncItemAsync(unitOfWork, noteId, isCreating, modifiedDateTime, userId, SyncItemKind.NoteAnchors,
						data => sourceData.Anchors!, i => i.NoteAnchors?.Items, (i, d) => i.NoteAnchors = new NoteAnchorsDto { Items = d! },
						(d1, d2) => ServiceDataUtility.AreEquivalentArrays(d1, d2, ServiceDataUtility.AreEquivalentDtos), cancellationToken).ConfigureAwait(false);
					if (updateResult.IsFailure)
						return updateResult.AsFailure<NoteDto>();
					// Any full anchors replacement schedules the anchor refresh after the unit of
					// work.
					updateAnchors = true;
				}

				// update tags sync item
				if (sourceFields.Contains(NoteField.Tags))
				{
					var updateResult = await UpdateSyncItemAsync(unitOfWork, noteId, isCreating, modifiedDateTime, userId, SyncItemKind.NoteTags,
						data => sourceData.Tags!, i => i.NoteTags?.Items, (i, d) => i.NoteTags = new NoteTagsDto { Items = d! },
						(d1, d2) => ServiceDataUtility.AreEquivalentArrays(d1, d2, ServiceDataUtility.AreEquivalentDtos), cancellationToken).ConfigureAwait(false);
					if (updateResult.IsFailure)
						return updateResult.AsFailure<NoteDto>();
				}

				// update placement sync item
				if (sourceFields.Contains(NoteField.Placement))
				{
					// Setting Placement directly writes only this note's placement; ranks of other
					// notes are recomputed only by a NoteMove.
					var updateResult = await UpdateSyncItemAsync(unitOfWork, noteId, isCreating, modifiedDateTime, userId, SyncItemKind.NotePlacement,
						data => sourceData.Placement!, i => i.NotePlacement, (i, d) => i.NotePlacement = d,
						ServiceDataUtility.AreEquivalentDtos, cancellationToken).ConfigureAwait(false);
					if (updateResult.IsFailure)
						return updateResult.AsFailure<NoteDto>();
				}

				// update labels sync item
				if (sourceFields.Contains(NoteField.Labels))
				{
					var updateResult = await UpdateSyncItemAsync(unitOfWork, noteId, isCreating, modifiedDateTime, userId, SyncItemKind.NoteLabels,
						data => sourceData.Labels!, i => i.NoteLabels?.Items, (i, d) => i.NoteLabels = new NoteLabelsDto { Items = d! },
						(d1, d2) => ServiceDataUtility.AreEquivalentArrays(d1, d2, ServiceDataUtility.AreEquivalentDtos), cancellationToken).ConfigureAwait(false);
					if (updateResult.IsFailure)
						return updateResult.AsFailure<NoteDto>();
				}

				// update clipping sync item
				if (sourceFields.Contains(NoteField.Clipping))
				{
					var updateResult = await UpdateSyncItemAsync(unitOfWork, noteId, isCreating, modifiedDateTime, userId, SyncItemKind.NoteClipping,
						data => sourceData.Clipping!, i => i.NoteClipping, (i, d) => i.NoteClipping = d,
						ServiceDataUtility.AreEquivalentDtos, cancellationToken).ConfigureAwait(false);
					if (updateResult.IsFailure)
						return updateResult.AsFailure<NoteDto>();
				}

				// update revision
				if (sourceFields.Contains(NoteField.Revision))
				{
					// Revision is set by external ID rather than numeric note ID and is written
					// without comparing against the current value.
					await unitOfWork.SetNoteRevisionAsync(externalId!, sourceData.Revision, cancellationToken).ConfigureAwait(false);
				}

				// update anchors (independently of full anchors sync item)
				if (editNoteRequest.AnchorsToAdd is not null || editNoteRequest.AnchorsToRemove is not null)
				{
					// The delegate receives the currently stored anchor items, or null when
					// creating since no read is done then, and NotesCoreUtility.UpdateAnchors
					// computes the new list from the additions and removals.
					var updateResult = await UpdateSyncItemAsync(unitOfWork, noteId, isCreating, modifiedDateTime, userId, SyncItemKind.NoteAnchors,
						x => NotesCoreUtility.UpdateAnchors(x, editNoteRequest.AnchorsToAdd, editNoteRequest.AnchorsToRemove), i => i.NoteAnchors?.Items, (i, d) => i.NoteAnchors = new NoteAnchorsDto { Items = d! },
						(d1, d2) => ServiceDataUtility.AreEquivalentArrays(d1, d2, ServiceDataUtility.AreEquivalentDtos), cancellationToken).ConfigureAwait(false);
					if (updateResult.IsFailure)
						return updateResult.AsFailure<NoteDto>();
					// Incremental anchor changes also schedule the anchor refresh.
					updateAnchors = true;
				}

				// update tags (independently of full tags sync item)
				if (editNoteRequest.TagsToAdd is not null || editNoteRequest.TagsToRemove is not null)
				{
					// Tag additions and removals are applied to the stored tag list in the same
					// way as the anchor operations above.
					var updateResult = await UpdateSyncItemAsync(unitOfWork, noteId, isCreating, modifiedDateTime, userId, SyncItemKind.NoteTags,
						x => NotesCoreUtility.UpdateTags(x, editNoteRequest.TagsToAdd, editNoteRequest.TagsToRemove), i => i.NoteTags?.Items, (i, d) => i.NoteTags = new NoteTagsDto { Items = d! },
						(d1, d2) => ServiceDataUtility.AreEquivalentArrays(d1, d2, ServiceDataUtility.AreEquivalentDtos), cancellationToken).ConfigureAwait(false);
					if (updateResult.IsFailure)
						return updateResult.AsFailure<NoteDto>();
				}

				// update style (independently of full style sync item)
				if (editNoteRequest.StyleToApply is not null)
				{
					// StyleToApply is merged into the stored style by
					// NotesCoreUtility.UpdateStyle; ChangeNoteStylesAsync restyles notes through
					// this path.
					var updateResult = await UpdateSyncItemAsync(unitOfWork, noteId, isCreating, modifiedDateTime, userId, SyncItemKind.NoteStyle,
						x => NotesCoreUtility.UpdateStyle(x, editNoteRequest.StyleToApply), i => i.NoteStyle, (i, d) => i.NoteStyle = d,
						ServiceDataUtility.AreEquivalentDtos, cancellationToken).ConfigureAwait(false);
					if (updateResult.IsFailure)
						return updateResult.AsFailure<NoteDto>();
				}

				// update placement independently of full placement sync item
				if (editNoteRequest.NoteMove is { } moveOperation)
				{
					// Without an explicit NotebookId the move stays within the note's current
					// notebook; when neither is known, e.g. creating a note with a move that names
					// no notebook, the move is skipped.
					var targetNotebookId = moveOperation.NotebookId ?? existingNote?.Placement?.NotebookId;
					if (!string.IsNullOrEmpty(targetNotebookId))
					{
						// get target document note ranks
						var oldNoteRanks = await unitOfWork.GetNotebookNoteRanksAsync(targetNotebookId!, cancellationToken).ConfigureAwait(false);

						// remove this note from the list (it might not currently be in the list of notes)
						var oldIndex = oldNoteRanks.FindIndex(x => x.NoteId == noteId);
						// The note is taken out first so reinserting it cannot leave it listed
						// twice.
						if (oldIndex != -1)
							oldNoteRanks.RemoveAt(oldIndex);

						// add this note in the correct location (keep the indent from an earlier sync item, if any)
						if (moveOperation.BeforeNoteId is not null)
						{
							// The anchor note is looked up with hidden notes included, only to map
							// its external ID to a numeric ID. If it is not found or not in this
							// notebook, the moved note goes to the end; e.g. ranks [A, B, C] with
							// BeforeNoteId B give [A, X, B, C].
							var beforeNote = await unitOfWork.GetNotesAsync(new[] { moveOperation.BeforeNoteId }, new[] { NoteField.Id }, NoteAnchorSettings.None, includeHidden: true, cancellationToken).ConfigureAwait(false);
							var beforeNoteId = beforeNote[0].NoteId;

							var beforeIndex = beforeNoteId is null ? -1 : oldNoteRanks.FindIndex(x => x.NoteId == beforeNoteId.Value);
							// The inserted entry carries rank 0 (default long), which FixRanks
							// below recomputes along with the other ranks.
							oldNoteRanks.Insert(beforeIndex >= 0 ? beforeIndex : oldNoteRanks.Count, (noteId, default(long)));
						}
						else if (moveOperation.AfterNoteId is not null)
						{
							var afterNote = await unitOfWork.GetNotesAsync(new[] { moveOperation.AfterNoteId }, new[] { NoteField.Id }, NoteAnchorSettings.None, includeHidden: true, cancellationToken).ConfigureAwait(false);
							var afterNoteId = afterNote[0].NoteId;

							var afterIndex = afterNoteId is null ? -1 : oldNoteRanks.FindIndex(x => x.NoteId == afterNoteId.Value);
							// Inserts after the anchor: with [A, B, C] and AfterNoteId C,
							// afterIndex is 2 and the note is inserted at 3, the end of the list.
							oldNoteRanks.Insert(afterIndex >= 0 ? afterIndex + 1 : oldNoteRanks.Count, (noteId, default(long)));
						}
						else if (moveOperation.ToStart == true)
						{
							oldNoteRanks.Insert(0, (noteId, default(long)));
						}
						else if (moveOperation.ToEnd == true)
						{
							oldNoteRanks.Add((noteId, default(long)));
						}
						else
						{
							// A move naming no position at all throws instead of returning an
							// invalid-request result.
							throw new InvalidOperationException("Missing move operation details.");
						}

						// recompute ranks
						var newRanks = RankingUtility.FixRanks(oldNoteRanks, x => x.Rank, NotesApiUtility.DefaultNoteRankGap);
						// FixRanks receives the entries in list order with the default gap and
						// returns one rank per entry, read here by matching index. Only entries
						// whose rank changes get a placement write, so one move can also rewrite
						// the placements of neighbouring notes.
						for (var index = 0; index < newRanks.Count; index++)
						{
							var oldNoteRank = oldNoteRanks[index];
							var newRank = newRanks[index];
							if (oldNoteRank.Rank != newRank)
							{
								// Each placement write is in create mode only for the note being
								// created. It keeps the stored Indent, 0 when there is none, and
								// sets the new rank and the target notebook, which for the moved
								// note also records any notebook change.
								var updateResult = await UpdateSyncItemAsync(unitOfWork, oldNoteRank.NoteId, isCreating && oldNoteRank.NoteId == noteId, modifiedDateTime, userId, SyncItemKind.NotePlacement,
									i => new NotePlacementDto { Indent = i?.Indent ?? default, Rank = newRank, NotebookId = targetNotebookId },
									i => i.NotePlacement, (i, d) => i.NotePlacement = d,
									ServiceDataUtility.AreEquivalentDtos, cancellationToken).ConfigureAwait(false);
								if (updateResult.IsFailure)
									return updateResult.AsFailure<NoteDto>();
							}
						}
					}
				}

				// don't spend time fetching the note if only Id field is to be returned, since the caller already has it
				if (fields.Count == 0)
				{
					// With no fields requested an empty DTO is returned and the read-back at the
					// end is skipped.
					note = new NoteDto();
				}
				else if (fields.Count == 1 && fields.Contains(NoteField.Id))
				{
					// When only Id is requested the DTO is built from the external ID already
					// known, again with no read-back.
					note = new NoteDto { Id = externalId };
				}
				else if (headingSyncItem.Sync!.IsDeleted == true && m_apiKind == NotesApiKind.Client)
				{
					// In the client API a deleted note is answered with only Id and IsDeleted,
					// each included only if requested, without reading it back.
					note = new NoteDto
					{
						Id = fields.Contains(NoteField.Id) ? externalId! : null,
						IsDeleted = fields.Contains(NoteField.IsDeleted) ? true : default(bool?),
					};
				}

				// FinishAsync runs only after every write succeeded; each early return above
				// leaves the unit of work without it.
				await unitOfWork.FinishAsync(cancellationToken).ConfigureAwait(false);
			}

			// update anchors (note: in separate unit of work so that is can be parallelized)
			if (updateAnchors)
			{
				// Client API: the update is not cancelled (since it will eventually get updated anyway)
				var updateCancellationToken = m_apiKind == NotesApiKind.Client ? CancellationToken.None : cancellationToken;
				// The anchor refresh runs after the writes are finished and selects the note by
				// external ID; in the client API it ignores cancellation.
				await UpdateAnchorsAsync(new UpdateAnchorsSettings { NoteIds = new[] { externalId! } }, updateCancellationToken).ConfigureAwait(false);
			}

			// A DTO built by one of the shortcuts above is returned without the read-back.
			if (note is not null)
				return ServiceResult.Success(note);

			// fetch the requested fields of the item
			using (var unitOfWork = await m_repository.StartUnitOfWorkAsync(cancellationToken).ConfigureAwait(false))
			{
				// The read-back includes hidden notes, so the note just written is returned with
				// the requested fields regardless of visibility.
				var notes = await unitOfWork.GetNotesAsync(new[] { externalId! }, fields, anchorSettings, includeHidden: true, cancellationToken).ConfigureAwait(false);
				var afterData = notes[0];

				// FinishAsync comes before the missing check, so a not-found result still
				// completes this read-only unit of work.
				await unitOfWork.FinishAsync(cancellationToken).ConfigureAwait(false);

				if (afterData.IsNoteMissing)
					return ServiceResult.Failure(ServiceErrors.CreateNotFound($"Note '{externalId}' was not found."));

				return ServiceResult.Success(afterData.Note!);
			}
		}

		/// <summary>
		/// Gets a list of notebooks.
		/// </summary>
		/// <param name="request">A RetrieveItems request.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A ServiceResult with a Data property containing a GetNotebooksResponse object.</returns>
		public async Task<ServiceResult<GetNotebooksResponseDto>> GetNotebooksAsync(GetNotebooksRequestDto request, CancellationToken cancellationToken)
		{
			if (request == null)
				throw new ArgumentNullException(nameof(request));

			var validateResult = NotesCoreUtility.MapGetNotebooksRequest(request);
			if (validateResult.IsFailure)
				return validateResult.AsFailure<GetNotebooksResponseDto>();

			// Notebooks, unlike notes, are read one at a time straight from the repository with no
			// unit of work.
			var (notebookIds, fields) = validateResult.Value;

			var responses = new List<ServiceResult<NotebookDto>>();

			foreach (var notebookId in notebookIds)
			{
				// Empty IDs and missing notebooks become failures in their own slots and the loop
				// continues with the next ID.
				if (string.IsNullOrEmpty(notebookId))
				{
					responses.Add(ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Invalid notebook ID.")));
					continue;
				}

				// Migrator callers include hidden notebooks in the lookup.
				GetNotebookResponse notebookResponse = await m_repository.GetNotebookAsync(notebookId, fields, m_callerKind == NotesApiCallerKind.Migrator, cancellationToken).ConfigureAwait(false);

				if (notebookResponse.IsNotebookMissing)
				{
					responses.Add(ServiceResult.Failure(ServiceErrors.CreateNotFound($"Notebook '{notebookId}' was not found.")));
					continue;
				}

				responses.Add(ServiceResult.Success(notebookResponse.Notebook!));
			}
			return ServiceResult.Success(new GetNotebooksResponseDto { Results = responses });
		}

		/// <summary>
		/// Finds notebooks.
		/// </summary>
		/// <param name="request">A FindItems request.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A ServiceResult with a Data property containing a FindNotebooksResponse object.</returns>
		public async Task<ServiceResult<FindNotebooksResponseDto>> FindNotebooksAsync(FindNotebooksRequestDto request, CancellationToken cancellationToken)
		{
			if (request == null)
				throw new ArgumentNullException(nameof(request));

			var validateResult = NotesCoreUtility.MapFindNotebooksRequest(request, m_localeManager, m_apiKind);
			if (validateResult.IsFailure)
				return validateResult.AsFailure<FindNotebooksResponseDto>();

			var findNotebooksRequest = validateResult.Value;
			var response = await m_repository.FindNotebooksAsync(findNotebooksRequest, cancellationToken).ConfigureAwait(false);
			// A next key the repository cannot use becomes an invalid-request failure; otherwise
			// Partial becomes More and the next key is rendered as a string for the following
			// call.
			if (response.IsInvalidNext)
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Invalid 'next' field."));
			return ServiceResult.Success(new FindNotebooksResponseDto { Notebooks = response.Notebooks, More = response.Partial, Next = response.NextKey?.ToString() });
		}

		/// <summary>
		/// Creates notebooks.
		/// </summary>
		/// <param name="request">A CreateItems request.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A ServiceResult with a Data property containing a CreateNotebooksResponse object.</returns>
		public async Task<ServiceResult<CreateNotebooksResponseDto>> CreateNotebooksAsync(CreateNotebooksRequestDto request, CancellationToken cancellationToken)
		{
			if (request == null)
				throw new ArgumentNullException(nameof(request));

			var validateResult = NotesCoreUtility.MapCreateNotebooksRequest(request, m_callerKind);

			if(validateResult.IsFailure)
				return validateResult.AsFailure<CreateNotebooksResponseDto>();

			var (editNotebooksRequests, fields) = validateResult.Value;
			// The locale comes from the request's UserLanguage and is shared by every notebook in
			// the batch for title normalization.
			var locale = m_localeManager.GetLocale(request.UserLanguage);
			var responses = new List<ServiceResult<NotebookDto>>();

			foreach (var editNotebookRequest in editNotebooksRequests)
				responses.Add(await CreateOrEditNotebookAsync(null, editNotebookRequest, fields, locale, cancellationToken).ConfigureAwait(false));

			return ServiceResult.Success(new CreateNotebooksResponseDto{Results = responses });
		}

		/// <summary>
		/// Edits notebooks.
		/// </summary>
		/// <param name="request">An request to edit a notebook.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A ServiceResult with a Data property containing an EditNotebooks response object.</returns>
		public async Task<ServiceResult<EditNotebooksResponseDto>> EditNotebooksAsync(EditNotebooksRequestDto request, CancellationToken cancellationToken)
		{
			if (request == null)
				throw new ArgumentNullException(nameof(request));

			var validateResult = await NotesCoreUtility.MapEditNotebooksRequestAsync(request, m_callerKind, cancellationToken).ConfigureAwait(false);

			if (validateResult.IsFailure)
				return validateResult.AsFailure<EditNotebooksResponseDto>();

			var (notebookIds, editNotebooksRequest, fields) = validateResult.Value;
			var responses = new List<ServiceResult<NotebookDto>>();
			// All listed notebooks receive the same mapped edit request and use the same locale
			// for titles.
			var locale = m_localeManager.GetLocale(request.UserLanguage);

			foreach (var notebookId in notebookIds)
			{
				// An empty ID ends the call with an invalid-request failure; notebooks earlier in
				// the list keep the edits already made.
				if (string.IsNullOrEmpty(notebookId))
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Invalid notebook ID."));

				responses.Add(await CreateOrEditNotebookAsync(notebookId, editNotebooksRequest, fields, locale, cancellationToken).ConfigureAwait(false));
			}

			return ServiceResult.Success(new EditNotebooksResponseDto { Results = responses });
		}

		/// <summary>
		/// Creates a notebook when externalId is null, otherwise edits it, working directly on the
		/// repository rather than inside a unit of work. It writes the heading sync item, then the
		/// revision, and then either disconnects a shared notebook or returns the requested fields,
		/// with shortcuts that avoid a read when few fields are wanted.
		/// </summary>
		async Task<ServiceResult<NotebookDto>> CreateOrEditNotebookAsync(string? externalId, EditNotebookRequest editNotebookRequest, ICollection<NotebookField> fields, NotesApiLocale locale, CancellationToken cancellationToken)
		{
			// ensure the caller has permission and can edit the document; get ID and existing doc (if editing)
			var isCreating = externalId == null;
			// Unlike the note path, FieldsToSet and Notebook are used without null fallbacks, so
			// the mapping step has to supply both.
			var sourceFields = editNotebookRequest.FieldsToSet;
			var sourceData = editNotebookRequest.Notebook;
			var nowDateTime = m_clock.GetDateTimeUtc();
			// Set only on the server when an editor or viewer trashes or deletes; it replaces the
			// normal response with a disconnect below.
			var shouldDisconnect = false;

			long notebookId;
			SyncItemDto headingSyncItem;

			if (isCreating)
			{
				var created = NotesApiUtility.RenderDateTime(sourceFields.Contains(NotebookField.Created) ? NotesApiUtility.ParseDateTime(sourceData.Created) : nowDateTime);
				var createdBy = sourceFields.Contains(NotebookField.CreatedBy) ? sourceData.CreatedBy : null;
				// The caller may supply the external ID by including Id in FieldsToSet; otherwise
				// a new GUID string is generated.
				externalId = sourceFields.Contains(NotebookField.Id) ? sourceData.Id : NotesCoreUtility.CreateGuidString();
				headingSyncItem = await m_repository.CreateNotebookSyncItemAsync(new NotebookHeadingDto
				{
					Created = created,
					CreatedBy = createdBy,
					ExternalId = externalId,
					ImportId = sourceFields.Contains(NotebookField.ImportId) ? sourceData.ImportId : null,
				}, cancellationToken).ConfigureAwait(false);
				// The numeric notebook ID used for the unique-title lookup is derived from the
				// sync ID of the created heading.
				var syncId = SyncId.Parse(headingSyncItem.Id!);
				notebookId = NotesCoreUtility.GetDocId(syncId);
			}
			else
			{
				var existingNotebook = await m_repository.GetNotebookAsync(externalId!, null, m_callerKind == NotesApiCallerKind.Migrator, cancellationToken).ConfigureAwait(false);
				if (existingNotebook.IsNotebookMissing)
					return ServiceResult.Failure(ServiceErrors.CreateNotFound($"Notebook '{externalId}' was not found."));
				// The numeric ID falls back to 0 if the repository reports the notebook present
				// without one.
				notebookId = existingNotebook.NotebookId.GetValueOrDefault();

				var docSyncItem = await m_repository.GetNotebookSyncItemAsync(notebookId, SyncItemKind.NotebookHeading, cancellationToken).ConfigureAwait(false);
				if (docSyncItem.IsDocMissing)
					return ServiceResult.Failure(ServiceErrors.CreateNotFound($"Notebook '{externalId}' was not found."));
				if (docSyncItem.IsUnauthorized)
					return ServiceResult.Failure(ServiceErrors.CreateNotAuthorized($"Notebook '{externalId}' could not be accessed."));

				var docRole = docSyncItem.DocRole;
				// Trashing or deleting counts only when the field is in FieldsToSet and its value
				// is true; requests setting them to false are ordinary edits.
				var isTrashing = sourceFields.Contains(NotebookField.IsTrashed) && sourceData.IsTrashed.GetValueOrDefault();
				var isDeleting = sourceFields.Contains(NotebookField.IsDeleted) && sourceData.IsDeleted.GetValueOrDefault();

				// Owners and editors may edit anything; a viewer may only send a request whose
				// sole field is IsTrashed or IsDeleted set to true. Example: a viewer with
				// FieldsToSet {IsTrashed} and IsTrashed true passes, while {IsTrashed, Title} is
				// refused. Migrator callers skip this check.
				if (m_callerKind != NotesApiCallerKind.Migrator && docRole != RoleId.Owner && docRole != RoleId.Editor &&
					!(docRole == RoleId.Viewer && sourceFields.Count == 1 && (isTrashing || isDeleting)))
				{
					return ServiceResult.Failure(ServiceErrors.CreateNotAuthorized($"Notebook '{externalId}' cannot be edited."));
				}

				// On the server, an editor or viewer who trashes or deletes a shared notebook does
				// not change the shared heading. The flag is dropped from a copy of the fields for
				// this notebook alone (the rest of the batch applies the request as given) and the
				// user's connection is removed instead.
				if (m_apiKind == NotesApiKind.Server)
				{
					// skip applying status updates to delete or suppress shares
					if (docRole == RoleId.Editor || docRole == RoleId.Viewer)
					{
						sourceFields = sourceFields.ToHashSet();
						if (isTrashing)
						{
							// skip delete updates to shares
							sourceFields.Remove(NotebookField.IsTrashed);
							// With the flag dropped, the heading's trash state stays as it was and
							// the connection is removed after the heading step.
							shouldDisconnect = true;
						}
						if (isDeleting)
						{
							// skip suppress updates to shares
							sourceFields.Remove(NotebookField.IsDeleted);
							shouldDisconnect = true;
						}
					}
				}

				// This heading instance is modified in place and written back only if a heading
				// field changes.
				headingSyncItem = docSyncItem.Item!;
			}

			// update heading sync item
			var modifiedDateTime = NotesApiUtility.RenderDateTime(sourceFields.Contains(NotebookField.Modified) ? NotesApiUtility.ParseDateTime(sourceData.Modified) : nowDateTime);
			var modifiedBy = sourceFields.Contains(NotebookField.ModifiedBy) ? sourceData.ModifiedBy : null;
			// ModifiedBy, when set, is parsed as an invariant Int32 user ID; otherwise the
			// repository's current user is credited.
			var userId = modifiedBy is null ? m_repository.UserId : InvariantConvert.ParseInt32(modifiedBy);
			var updateIsTrashed = sourceFields.Contains(NotebookField.IsTrashed) && headingSyncItem.NotebookHeading!.IsTrashed.GetValueOrDefault() != sourceData.IsTrashed.GetValueOrDefault();
			// Creation always writes the deletion flag; an edit writes it only when requested and
			// different from the stored value, with null read as false.
			var updateIsDeleted = isCreating || (sourceFields.Contains(NotebookField.IsDeleted) && headingSyncItem.Sync!.IsDeleted.GetValueOrDefault() != sourceData.IsDeleted.GetValueOrDefault());
			// Creation always sets a title, so a notebook created without Title gets the locale's
			// default title, made unique unless the caller is the Migrator.
			var updateTitle = isCreating || sourceFields.Contains(NotebookField.Title);
			if (updateIsTrashed || updateIsDeleted || updateTitle || sourceFields.Contains(NotebookField.Modified) || sourceFields.Contains(NotebookField.ModifiedBy))
			{
				if (updateIsTrashed)
					headingSyncItem.NotebookHeading!.IsTrashed = sourceData.IsTrashed.GetValueOrDefault();
				if (updateIsDeleted)
				{
					// Undeleting is refused unless the caller is the Migrator; a stored true here
					// means the request asks for false.
					if (!isCreating && headingSyncItem.Sync!.IsDeleted.GetValueOrDefault() && m_callerKind != NotesApiCallerKind.Migrator)
						return ServiceResult.Failure(ServiceErrors.CreateNotFound("Notebooks cannot be undeleted."));
					headingSyncItem.Sync!.IsDeleted = sourceData.IsDeleted.GetValueOrDefault();
				}
				if (updateTitle)
				{
					// A title that TryNormalizeTitle returns null for falls back to the locale's
					// default notebook title.
					var normalizedTitle = locale.TryNormalizeTitle(sourceData.Title) ?? locale.DefaultNotebookTitle;

					// if switching between title and no title and name has changed, adjust title
					if (headingSyncItem.NotebookHeading!.Title != normalizedTitle)
					{
						// note: the Migrator API can create notebooks with duplicates titles
						//		to allow the Migrator API to be repeatable, only check for unique titles for other callers
						if (m_callerKind != NotesApiCallerKind.Migrator)
							normalizedTitle = await m_repository.GetUniqueNotebookTitleAsync(notebookId, normalizedTitle, locale, cancellationToken).ConfigureAwait(false);
						headingSyncItem.NotebookHeading.Title = normalizedTitle;
					}
				}
				// Modified and User are stamped on every heading write, using the request's values
				// when they were provided.
				headingSyncItem.Sync!.Modified = modifiedDateTime;
				headingSyncItem.Sync.User = userId.ToInvariantString();
				// A false return from this update throws; there is no retry on the notebook path.
				if (!await m_repository.TryUpdateNotebookSyncItemAsync(headingSyncItem, cancellationToken).ConfigureAwait(false))
					throw new InvalidOperationException($"Unexpected failure to update sync item '{headingSyncItem.Id}'.");
			}

			// update revision
			if (sourceFields.Contains(NotebookField.Revision))
			{
				// Revision is set by external ID and without comparing against the current value.
				await m_repository.SetNotebookRevisionAsync(externalId!, sourceData.Revision, cancellationToken).ConfigureAwait(false);
			}

			// suppressing a shared notebook disconnects it
			if (shouldDisconnect)
			{
				// The connection is set to RoleId.None; the response is built from the request
				// rather than read back, reporting IsDeleted true even when the request only
				// trashed the notebook.
				await m_repository.SetNotebookConnectionAsync(externalId!, RoleId.None, cancellationToken).ConfigureAwait(false);

				// suppressing should always succeed, though the data may not reflect the update
				var deletedNotebook = new NotebookDto
				{
					Id = fields.Contains(NotebookField.Id) ? externalId! : null,
					IsDeleted = fields.Contains(NotebookField.IsDeleted) ? true : default(bool?),
				};
				return ServiceResult.Success(deletedNotebook);
			}

			// don't spend time fetching the notebook if only the ID field is to be returned, since the caller already has it
			if (fields.Count == 0)
				return ServiceResult.Success(new NotebookDto());
			// When only Id is requested the DTO is built from the known external ID, without a
			// read.
			if (fields.Count == 1 && fields.Contains(NotebookField.Id))
				return ServiceResult.Success(new NotebookDto { Id = externalId });

			// In the client API a deleted notebook is answered with only Id and IsDeleted, each
			// included only if requested.
			if (headingSyncItem.Sync!.IsDeleted == true && m_apiKind == NotesApiKind.Client)
			{
				var deletedNotebook = new NotebookDto
				{
					Id = fields.Contains(NotebookField.Id) ? externalId! : null,
					IsDeleted = fields.Contains(NotebookField.IsDeleted) ? true : default(bool?),
				};
				return ServiceResult.Success(deletedNotebook);
			}

			// fetch the requested fields of the document, including revision
			var notebookResponse = await m_repository.GetNotebookAsync(externalId!, fields, true, cancellationToken).ConfigureAwait(false);
			// The read includes hidden notebooks, so the notebook just written is found regardless
			// of visibility.
			if (notebookResponse.IsNotebookMissing)
				return ServiceResult.Failure(ServiceErrors.CreateNotFound($"Notebook '{externalId}' was not found."));
			return ServiceResult.Success(notebookResponse.Notebook!);
		}

		/// <summary>
		/// Gets markup for notes in a notebook, including both notes contained directly by the notebook
		/// and notes contained in sections or the notebook.
		/// </summary>
		/// <param name="request">A request.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A ServiceResult with a Data property containing a GetNotebookNotesMarkupResponse object.</returns>
		public async Task<ServiceResult<GetNotesMarkupResponseDto>> GetNotesMarkupAsync(GetNotesMarkupRequestDto request, CancellationToken cancellationToken)
		{
			// validate request
			if (request == null)
				throw new ArgumentNullException(nameof(request));

			// Both resource ID and version are required; a null Resource fails the ID check first.
			var resourceId = request.Resource?.Id;
			if (string.IsNullOrEmpty(resourceId))
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Missing resource ID."));

			var resourceVersion = request.Resource?.Version;
			if (string.IsNullOrEmpty(resourceVersion))
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Missing resource version."));

			var sources = new HashSet<NotesMarkupSource>();
			if (request.Sources is not null)
			{
				// Duplicate sources collapse in the set, and undefined enum values are rejected,
				// reporting the first one found. An explicitly empty list is an error, unlike a
				// null list, which selects the three default sources below.
				sources = request.Sources.ToSet();
				var invalidSources = sources.Where(x => !x.IsDefined()).ToList();
				if (invalidSources.Count != 0)
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest($"Invalid source: '{invalidSources[0]}'"));
				if (sources.Count == 0)
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("The 'sources' field must not be empty."));
			}
			else
			{
				sources.Add(NotesMarkupSource.TextRange);
				sources.Add(NotesMarkupSource.Reference);
				sources.Add(NotesMarkupSource.Headword);
			}

			// The older excludeMilestones flag applies only when sources is omitted, and sending
			// both is rejected; true removes Reference and Headword, leaving TextRange.
			if (request.ExcludeMilestones is { } excludeMilestones)
			{
				if (request.Sources is not null)
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("The 'excludeMilestones' field is obsolete; use 'sources' instead."));
				if (excludeMilestones)
				{
					sources.Remove(NotesMarkupSource.Reference);
					sources.Remove(NotesMarkupSource.Headword);
				}
			}

			// Exactly one of startOffset or a non-empty ranges list must be given: e.g. no
			// startOffset with ranges [] makes both false and fails, and sending both makes both
			// true and fails too.
			var continuous = request.StartOffset is not null;
			var rangesOnly = request.Ranges is not null && request.Ranges.Count != 0;
			if (continuous == rangesOnly)
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Either ranges or startOffset must be set."));
			if (continuous)
			{
				// Continuous reading supports only TextRange; since omitted sources default to all
				// three, a startOffset request without sources fails unless excludeMilestones is
				// true.
				if (sources.Any(x => x != NotesMarkupSource.TextRange))
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("If startOffset is set, only the text range source is supported."));
			}

			// Limit defaults to 10000 and is capped at 100000 on the server and Int32.MaxValue - 1
			// on the client; e.g. Limit 250000 on the server becomes 100000, while 0 or a negative
			// limit fails below.
			var limit = Math.Min(request.Limit ?? 10000, m_apiKind == NotesApiKind.Client ? Int32.MaxValue - 1 : 100 * 1000);
			if (limit <= 0)
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Limit must be positive."));

			// The next token is decoded and then parsed as an Int32; a provided token that fails
			// either step is invalid, while an omitted one is passed on as null.
			var nextToken = InvariantConvert.TryParseInt32(NotesCoreUtility.TryDecodeToken(request.Next));
			if (nextToken is null && request.Next is not null)
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Invalid 'next' field."));

			GetNotesMarkupResponse responseData;
			if (rangesOnly)
			{
				// Each range needs a non-null Offset of at least 0 and Length of at least 1; the
				// 'is not' patterns also reject nulls, so the Value reads below never see null.
				if (request.Ranges!.Any(x => x.Offset is not >= 0 || x.Length is not >= 1))
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Missing or invalid range offset or length."));
				// Ranges are passed as (offset, length) tuples, and NoteFields is passed as a set
				// or as null when omitted.
				responseData = await m_repository.GetNotesMarkupForRangesAsync(resourceId!, resourceVersion!,
					limit, nextToken, request.Ranges!.Select(x => (x.Offset!.Value, x.Length!.Value)).ToList(),
					sources, request.NoteFields?.ToSet(), NoteAnchorSettings.Create(request.AnchorSettings), request.FilterNoteIds, cancellationToken).ConfigureAwait(false);
			}
			else
			{
				// Backward defaults to false when not given.
				responseData = await m_repository.GetSubsequentNotesMarkupAsync(resourceId!, resourceVersion!,
					limit, nextToken, request.StartOffset!.Value, request.Backward.GetValueOrDefault(), request.NoteFields?.ToSet(),
					NoteAnchorSettings.Create(request.AnchorSettings), request.FilterNoteIds, cancellationToken).ConfigureAwait(false);
			}

			// Each markup's StartsBefore and EndsAfter flags become its Overflow through
			// CreateOverflow, and the repository's next position is re-encoded as a token for the
			// following request.
			return ServiceResult.Success(new GetNotesMarkupResponseDto
			{
				Markups = responseData.Markups.Select(x => new NotesMarkupDto
				{
					Offset = x.Offset,
					Length = x.Length,
					NoteId = x.NoteId,
					Overflow = CreateOverflow(x.StartsBefore, x.EndsAfter),
				}).ToList(),
				Notes = responseData.Notes,
				More = responseData.Partial,
				Next = NotesCoreUtility.EncodeToken(responseData.Next?.ToInvariantString()),
			});
		}

		/// <summary>
		/// Gets the note styles and statuses.
		/// </summary>
		/// <param name="request">A request.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A ServiceResult with a Data property containing a GetNoteStyleStatusesResponse object.</returns>
		public async Task<ServiceResult<GetNoteStyleStatusesResponseDto>> GetNoteStyleStatusesAsync(GetNoteStyleStatusesRequestDto request, CancellationToken cancellationToken)
		{
			if (request == null)
				throw new ArgumentNullException(nameof(request));

			// Styles must be a non-empty list; each entry is validated as highlight-only, and the
			// first bad one is reported by index, e.g. 'styles[2] is null.'
			if (request.Styles is null || request.Styles.Count == 0)
			{
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Missing styles."));
			}

			for (var index = 0; index < request.Styles.Count; index++)
			{
				var style = request.Styles[index];
				if (style is null)
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest($"styles[{index}] is null."));
				var validateStyleResult = ValidateNoteStyleHighlightOnly(style);
				if (validateStyleResult.IsFailure)
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest($"styles[{index}] is invalid: {validateStyleResult.Error!.Message}"));
			}

			var styleStatuses = await m_repository.GetNotesWithNoteStylesAsync(request.Styles, cancellationToken).ConfigureAwait(false);
			// Only a count of notes per style is returned, not the note IDs.
			return ServiceResult.Success(new GetNoteStyleStatusesResponseDto
			{
				Statuses = styleStatuses.Select(x => new NoteStyleStatusDto { Style = x.Style, NoteCount = x.NoteIds.Count }).ToList(),
			});
		}

		/// <summary>
		/// Changes the notes styles.
		/// </summary>
		/// <param name="request">A request.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A ServiceResult with a Data property containing a GetNoteStyleStatusesResponse object.</returns>
		public async Task<ServiceResult<ChangeNoteStylesResponseDto>> ChangeNoteStylesAsync(ChangeNoteStylesRequestDto request, CancellationToken cancellationToken)
		{
			if (request == null)
				throw new ArgumentNullException(nameof(request));

			if (request.Changes is null || request.Changes.Count == 0)
			{
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Missing changes."));
			}

			// Every change is validated before any note is touched, so one bad change rejects the
			// whole request.
			for (var index = 0; index < request.Changes.Count; index++)
			{
				var change = request.Changes[index];
				if (change is null)
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest($"changes[{index}] is null."));
				var validateChangeResult = ValidateNoteStyleChange(change);
				if (validateChangeResult.IsFailure)
					return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest($"changes[{index}] is invalid: {validateChangeResult.Error!.Message}"));
			}

			// All Old styles are looked up in one repository call; validation above guarantees Old
			// is non-null.
			var oldStyles = request.Changes.Select(x => x.Old!).ToList();
			var notesWithNoteStyles = await m_repository.GetNotesWithNoteStylesAsync(oldStyles, cancellationToken).ConfigureAwait(false);

			foreach (var change in request.Changes)
			{
				// Last picks the final status whose style is equivalent to this change's Old
				// style, so duplicate Old styles resolve to the same notes; it throws
				// InvalidOperationException if none match.
				var notesWithNoteStyle = notesWithNoteStyles.Last(x => x.Style.IsEquivalentTo(change.Old!));
				var editNotesRequest = new EditNoteRequest { StyleToApply = change.New };
				foreach (var noteId in notesWithNoteStyle.NoteIds)
				{
					// Each note is restyled through CreateOrEditNoteAsync with only StyleToApply
					// set, no fields requested and hidden notes included, so nothing is read back.
					// A failure is logged and the remaining notes are still changed.
					var createOrEditNoteResult = await CreateOrEditNoteAsync(noteId, editNotesRequest, Array.Empty<NoteField>(), NoteAnchorSettings.None, includeHidden: true, cancellationToken).ConfigureAwait(false);
					if (createOrEditNoteResult.IsFailure)
						Log.Warn("Note style change failed on note {0}. old={1} new={2} error={3}", noteId, change.Old, change.New, createOrEditNoteResult.Error);
				}
			}

			// The response carries no per-note outcome.
			return ServiceResult.Success(new ChangeNoteStylesResponseDto());
		}

		/// <summary>
		/// Gets autocomplete tag suggestions.
		/// </summary>
		/// <param name="request">The request.</param>
		/// <param name="cancellationToken">An optional cancellation token.</param>
		/// <returns>A ServiceResult with a Data property containing a AutocompleteTagsResponse object.</returns>
		public async Task<ServiceResult<AutocompleteTagsResponseDto>> AutocompleteTagsAsync(AutocompleteTagsRequestDto request, CancellationToken cancellationToken)
		{
			if (request == null)
				throw new ArgumentNullException(nameof(request));

			// verify request; if limit is omitted, it defaults to 10
			var text = request.Text;
			if (text is null)
				return ServiceResult.Failure(ServiceErrors.CreateRequestFieldRequired("text"));

			// Limit defaults to 10 and is capped at 1000 on the server and Int32.MaxValue - 1 on
			// the client; 0 or a negative limit fails.
			var limit = Math.Min(request.Limit ?? 10, m_apiKind == NotesApiKind.Client ? Int32.MaxValue - 1 : 1000);
			if (limit <= 0)
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("Limit must be positive."));

			var tagDtos = new List<NoteTagDto>();

			// prefix match on plain tag text (note that tags are case-insensitive)
			var plainText = text.Trim().FoldCase();
			// Whitespace-only text trims to empty and returns a success with no tags, without
			// querying the repository.
			if (plainText.Length != 0)
			{
				var tags = await m_repository.AutocompletePlainTagsAsync(plainText, limit, cancellationToken).ConfigureAwait(false);
				tagDtos.AddRange(tags.Select(x => new NoteTagDto
				{
					Plain = new NoteTagPlainDto { Text = x },
				}));
			}

			return ServiceResult.Success(new AutocompleteTagsResponseDto
			{
				Tags = tagDtos,
			});
		}

		/// <summary>
		/// Reads, changes and writes one sync item of the given kind for a note, trying up to
		/// maxAttemptCount times while the write returns false. getNoteData maps the stored data to
		/// the wanted data, and a null result marks the item deleted. No write is made when nothing
		/// differs, and create mode skips the read and starts from a fresh item.
		/// </summary>
		async Task<ServiceResult> UpdateSyncItemAsync<T>(INotesCommonUnitOfWork unitOfWork, long noteId, bool isCreating,
			string modified, int userId, SyncItemKind syncItemKind, Func<T, T> getNoteData,
			Func<SyncItemDto, T> getSyncItemData, Action<SyncItemDto, T?> setSyncItemData,
			Func<T, T, bool> areEquivalent, CancellationToken cancellationToken)
		{
			const int maxAttemptCount = 10;
			for (var attempts = 0; attempts < maxAttemptCount; attempts++)
			{
				SyncItemDto? syncItem = null;
				// In create mode no read is done, so the item is built fresh on every attempt.
				if (!isCreating)
				{
					var syncItemResult = await unitOfWork.GetNoteSyncItemAsync(noteId, syncItemKind, cancellationToken).ConfigureAwait(false);
					if (syncItemResult.IsDocMissing)
						return ServiceResult.Failure(ServiceErrors.CreateNotFound($"Note record '{noteId}' was not found."));
					if (syncItemResult.IsUnauthorized)
						return ServiceResult.Failure(ServiceErrors.CreateNotAuthorized($"Note record '{noteId}' could not be accessed."));
					syncItem = syncItemResult.Item;
				}

				// if the sync item doesn't exist, create it with the specified content, etc.
				// otherwise, the sync item exists; alter its content, etc. if necessary
				if (syncItem is null)
				{
					// The fresh item starts with IsDeleted true, so any non-null new data differs
					// in deletion state and is written; e.g. creating with Content set stores it
					// with IsDeleted false.
					syncItem = new SyncItemDto
					{
						Id = NotesCoreUtility.CreateSyncId(noteId, syncItemKind).ToString(),
						Sync = new SyncDataDto { IsDeleted = true }, // dummy value
					};
				}

				var existingData = getSyncItemData(syncItem);
				var data = getNoteData(existingData);

				// Null data from getNoteData means the item is to be deleted.
				var isDeleted = data is null;

				// The write is skipped only when the deletion state already matches and the data
				// is equivalent.
				if (isDeleted == syncItem.Sync!.IsDeleted.GetValueOrDefault() && areEquivalent(data!, existingData!))
					return ServiceResult.Success();

				syncItem.Sync.Modified = modified;
				syncItem.Sync.User = userId.ToInvariantString();
				syncItem.Sync.IsDeleted = isDeleted;
				// A deleted item has its payload cleared to default.
				setSyncItemData(syncItem, isDeleted ? default : data!);
				// A false return loops back to reread the item when editing and recompute the data
				// from it; after ten false returns the method throws.
				if (await unitOfWork.TryUpdateNoteSyncItemAsync(syncItem, cancellationToken).ConfigureAwait(false))
					return ServiceResult.Success();
			}

			throw new InvalidOperationException($"Unexpected failure to update sync item for note '{noteId}'.");
		}

		/// <summary>
		/// Update resource version for related items.
		/// </summary>
		/// <returns>Number of versions updated.</returns>
		public async Task<int> UpdateCurrentResourcesAsync(CancellationToken cancellationToken)
		{
			var versionCount = 0;
			var stopwatch = Stopwatch.StartNew();
			var resourceIds = await m_repository.GetResourceIdsAsync(cancellationToken).ConfigureAwait(false);
			// Resource IDs go to the digital library in batches of 500; e.g. 1200 IDs make three
			// calls of 500, 500 and 200, and the count is the sum the repository reports per
			// batch.
			foreach (var batch in resourceIds.EnumerateBatches(500))
			{
				var resourceVersions = await m_digitalLibraryService.GetResourceVersionsAsync(batch, cancellationToken).ConfigureAwait(false);
				versionCount += await m_repository.SetCurrentResourceVersionsAsync(resourceVersions, cancellationToken).ConfigureAwait(false);
			}
			Log.Info("Updated {0} resource versions. ({1}ms)", versionCount, stopwatch.ElapsedMilliseconds);
			return versionCount;
		}

		/// <summary>
		/// Detects the anchors that need to be created.
		/// </summary>
		/// <param name="noteIds">The note IDs; null for all notes.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The number of anchors that need to be created.</returns>
		public async Task<int> DetectAnchorsNeedingUpdateAsync(IReadOnlyList<string>? noteIds, CancellationToken cancellationToken)
		{
			// A null list passes null on to the repository, which the documentation above
			// describes as all notes.
			if (noteIds is null)
				return await m_repository.DetectAnchorsNeedingUpdateAsync(null, cancellationToken).ConfigureAwait(false);

			// convert note IDs to note record IDs
			var noteRecordIds = (await m_repository.GetNoteRecordIdsAsync(noteIds!, cancellationToken).ConfigureAwait(false)).Values.ToList();
			// When none of the given IDs resolve to record IDs, 0 is returned rather than passing
			// an empty list on.
			if (noteRecordIds.Count == 0)
				return 0;

			return await m_repository.DetectAnchorsNeedingUpdateAsync(noteRecordIds, cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Updates the anchors and returns the number that were updated.
		/// </summary>
		/// <param name="settings">The update settings.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The number of anchors updated.</returns>
		public async Task<int> UpdateAnchorsAsync(UpdateAnchorsSettings? settings, CancellationToken cancellationToken)
		{
			// Partition index and count pass through unchanged and are both null when settings is
			// null.
			var repositorySettings = new UpdateAnchorsRepositorySettings { PartitionIndex = settings?.PartitionIndex, PartitionCount = settings?.PartitionCount };

			var noteIds = settings?.NoteIds;
			if (noteIds is not null)
			{
				// convert note IDs to note record IDs
				var noteRecordIds = (await m_repository.GetNoteRecordIdsAsync(noteIds, cancellationToken).ConfigureAwait(false)).Values.ToList();
				// When none of the given IDs resolve to record IDs, 0 is returned without calling
				// the repository.
				if (noteRecordIds.Count == 0)
					return 0;

				repositorySettings.NoteIds = noteRecordIds;
			}

			return await m_repository.UpdateAnchorsAsync(repositorySettings, cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Both Old and New must be present and highlight-only; the first failing check is
		/// reported, prefixed with which side failed.
		/// </summary>
		static ServiceResult ValidateNoteStyleChange(NoteStyleChangeDto change)
		{
			if (change.Old is null)
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'old' is required."));
			var validateOldResult = ValidateNoteStyleHighlightOnly(change.Old);
			if (validateOldResult.IsFailure)
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest($"'old' is invalid: {validateOldResult.Error!.Message}"));

			if (change.New is null)
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'new' is required."));
			var validateNewResult = ValidateNoteStyleHighlightOnly(change.New);
			if (validateNewResult.IsFailure)
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest($"'new' is invalid: {validateNewResult.Error!.Message}"));

			return ServiceResult.Success();
		}

		/// <summary>
		/// Accepts only styles that set Highlight and leave Indicator and Color null, then
		/// validates the remainder with partial styles allowed.
		/// </summary>
		static ServiceResult ValidateNoteStyleHighlightOnly(NoteStyleDto style)
		{
			if (style.Indicator is not null)
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'indicator' is not supported."));
			if (style.Color is not null)
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'color' is not supported."));
			if (style.Highlight is null)
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest("'highlight' is required."));

			var validateResult = NotesCoreUtility.ValidateNoteStyle(style, allowPartial: true);
			if (validateResult.IsFailure)
				return ServiceResult.Failure(ServiceErrors.CreateInvalidRequest($"{validateResult.Error!.Message}"));

			return ServiceResult.Success();
		}

		Logger Log { get; }

		/// <summary>
		/// Maps the two overflow flags: neither gives null, only EndsAfter gives End, only
		/// StartsBefore gives Start, and both give Both.
		/// </summary>
		internal static NotesMarkupOverflow? CreateOverflow(bool startsBefore, bool endsAfter) => (startsBefore, endsAfter) switch
		{
			(false, false) => default(NotesMarkupOverflow?),
			(false, true) => NotesMarkupOverflow.End,
			(true, false) => NotesMarkupOverflow.Start,
			_ => NotesMarkupOverflow.Both,
		};

		/// <summary>
		/// Client or server; selects limits, cancellation of the anchor refresh, deleted-item
		/// shortcuts and shared-notebook disconnects.
		/// </summary>
		readonly NotesApiKind m_apiKind;
		readonly INotesCommonRepository m_repository;
		readonly NotesApiLocaleManager m_localeManager;
		readonly INotesDigitalLibraryService m_digitalLibraryService;
		readonly NotesApiClock m_clock;
		/// <summary>
		/// Migrator callers bypass role and undelete checks, may create duplicate notebook titles
		/// and include hidden items in reads.
		/// </summary>
		readonly NotesApiCallerKind m_callerKind;
	}
}
