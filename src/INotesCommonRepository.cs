using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Torbevex.NotesApi.v1;

namespace Torbevex.NotesApi.Core
{
	/// <summary>
	/// Repository interface for common note methods.
	/// </summary>
	public interface INotesCommonRepository
	{
		/// <summary>
		/// The authenticated user id.
		/// </summary>
		int UserId { get; }

		/// <summary>
		/// Finds notes.
		/// </summary>
		Task<FindNotesResponse> FindNotesAsync(FindNotesRequest request, CancellationToken cancellationToken);

		/// <summary>
		/// Gets a notebook.
		/// </summary>
		Task<GetNotebookResponse> GetNotebookAsync(string externalId, ICollection<NotebookField> fields, bool includeHidden, CancellationToken cancellationToken);

		/// <summary>
		/// Gets the sync item for a notebook.
		/// </summary>
		Task<GetSyncItemResponse> GetNotebookSyncItemAsync(long notebookId, SyncItemKind kind, CancellationToken cancellationToken);

		/// <summary>
		/// Finds notebooks.
		/// </summary>
		Task<FindNotebooksResponse> FindNotebooksAsync(FindNotebooksRequest request, CancellationToken cancellationToken);

		/// <summary>
		/// Gets a unique notebook title.
		/// Optionally specify a notebook id to check against for cases where a notebook is being updated.
		/// </summary>
		Task<string> GetUniqueNotebookTitleAsync(long? notebookId, string notebookTitle, NotesApiLocale locale, CancellationToken cancellationToken);

		/// <summary>
		/// Returns notes with attached ranged note styles.
		/// </summary>
		Task<GetNotesMarkupResponse> GetNotesMarkupForRangesAsync(string resourceId, string resourceVersion, int limit, int? next, ICollection<(int Start, int End)> ranges, ICollection<NotesMarkupSource> sources, ICollection<NoteField> noteFields, NoteAnchorSettings anchorSettings, IReadOnlyList<string> filterNoteIds, CancellationToken cancellationToken);

		/// <summary>
		/// Gets subsequent note markup.
		/// </summary>
		Task<GetNotesMarkupResponse> GetSubsequentNotesMarkupAsync(string resourceId, string resourceVersion, int limit, int? next, int startOffset, bool backward, ICollection<NoteField> noteFields, NoteAnchorSettings anchorSettings, IReadOnlyList<string> filterNoteIds, CancellationToken cancellationToken);

		/// <summary>
		/// Gets any notes that have any of the specified styles, and the styles that each has.
		/// </summary>
		Task<IReadOnlyList<NotesWithNoteStyle>> GetNotesWithNoteStylesAsync(IReadOnlyList<NoteStyleDto> styles, CancellationToken cancellationToken);

		/// <summary>
		/// Returns tags starting with the specified (partial) prefix, case-insensitively.
		/// </summary>
		/// <param name="foldedText">The text to autocomplete. It should be folded so that it matches the existing folded tags.</param>
		/// <param name="limit">The maximum number of results.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		Task<IReadOnlyList<string>> AutocompletePlainTagsAsync(string foldedText, int limit, CancellationToken cancellationToken);

		/// <summary>
		/// Creates a notebook sync item.
		/// </summary>
		Task<SyncItemDto> CreateNotebookSyncItemAsync(NotebookHeadingDto heading, CancellationToken cancellationToken);

		/// <summary>
		/// Tries to update a notebook sync item.
		/// </summary>
		Task<bool> TryUpdateNotebookSyncItemAsync(SyncItemDto item, CancellationToken cancellationToken);

		/// <summary>
		/// Sets the notebook's revision.
		/// </summary>
		Task SetNotebookRevisionAsync(string externalId, string revision, CancellationToken cancellationToken);

		/// <summary>
		/// Sets the notebook's connection role.
		/// </summary>
		Task SetNotebookConnectionAsync(string externalId, RoleId roleId, CancellationToken cancellationToken);

		/// <summary>
		/// Gets all of the resource ids for currently stored notes.
		/// </summary>
		Task<IReadOnlyList<string>> GetResourceIdsAsync(CancellationToken cancellationToken);

		/// <summary>
		/// Sets the current resource versions for a set of notes.
		/// </summary>
		Task<int> SetCurrentResourceVersionsAsync(IReadOnlyList<(string ResourceId, string ResourceVersion)> resourceTuples, CancellationToken cancellationToken);

		/// <summary>
		/// Gets the record ids associated with note external ids.
		/// </summary>
		Task<IReadOnlyDictionary<string, long>> GetNoteRecordIdsAsync(IReadOnlyList<string> noteIds, CancellationToken cancellationToken);

		/// <summary>
		/// Detects anchors needing to be updated.
		/// </summary>
		Task<int> DetectAnchorsNeedingUpdateAsync(IReadOnlyList<long> noteIds, CancellationToken cancellationToken);

		/// <summary>
		/// Updates anchors.
		/// </summary>
		Task<int> UpdateAnchorsAsync(UpdateAnchorsRepositorySettings settings, CancellationToken cancellationToken);

		/// <summary>
		/// Starts a unit of work.
		/// </summary>
		Task<INotesCommonUnitOfWork> StartUnitOfWorkAsync(CancellationToken cancellationToken);
	}
}
