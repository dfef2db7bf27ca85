using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Torbevex.NotesApi.v1;

namespace Torbevex.NotesApi.Core
{
	/// <summary>
	/// Unit of work interface for common note methods.
	/// </summary>
	public interface INotesCommonUnitOfWork : IDisposable
	{
		/// <summary>
		/// Gets notes by external ids.
		/// </summary>
		Task<IReadOnlyList<GetNoteResponse>> GetNotesAsync(IReadOnlyList<string> externalIds, ICollection<NoteField> fields, NoteAnchorSettings anchorSettings, bool includeHidden, CancellationToken cancellationToken);

		/// <summary>
		/// Gets the sync item for a note.
		/// </summary>
		Task<GetSyncItemResponse> GetNoteSyncItemAsync(long noteId, SyncItemKind kind, CancellationToken cancellationToken);

		/// <summary>
		/// Creates a note sync item.
		/// </summary>
		Task<SyncItemDto> CreateNoteSyncItemAsync(NoteHeadingDto heading, CancellationToken cancellationToken);

		/// <summary>
		/// Tries to update a note sync item.
		/// </summary>
		Task<bool> TryUpdateNoteSyncItemAsync(SyncItemDto item, CancellationToken cancellationToken);

		/// <summary>
		/// Sets the note's revision and marks it as changed.
		/// </summary>
		Task SetNoteRevisionAsync(string externalId, string revision, CancellationToken cancellationToken);

		/// <summary>
		/// Gets the ids and ranks for all notes in a notebook (including hidden ones).
		/// </summary>
		Task<List<(long NoteId, long Rank)>> GetNotebookNoteRanksAsync(string notebookId, CancellationToken cancellationToken);

		/// <summary>
		/// Finishes the unit of work.
		/// </summary>
		Task FinishAsync(CancellationToken cancellationToken);
	}
}
