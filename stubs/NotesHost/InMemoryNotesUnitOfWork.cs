// Stand-in for the hosting layer: a unit of work over the in-memory notes repository.
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Torbevex.NotesApi.Core;
using Torbevex.NotesApi.v1;

namespace NotesHost
{
	/// <summary>
	/// A unit of work over an in-memory notes repository. Every change is stored at once, so
	/// finishing and disposing have nothing to do.
	/// </summary>
	public sealed class InMemoryNotesUnitOfWork : INotesCommonUnitOfWork
	{
		public Task<IReadOnlyList<GetNoteResponse>> GetNotesAsync(IReadOnlyList<string> externalIds, ICollection<NoteField> fields, NoteAnchorSettings anchorSettings, bool includeHidden, CancellationToken cancellationToken) =>
			Task.FromResult(m_repository.GetNotes(externalIds, fields, anchorSettings, includeHidden));

		public Task<GetSyncItemResponse> GetNoteSyncItemAsync(long noteId, SyncItemKind kind, CancellationToken cancellationToken) =>
			Task.FromResult(m_repository.GetNoteSyncItem(noteId, kind));

		public Task<SyncItemDto> CreateNoteSyncItemAsync(NoteHeadingDto heading, CancellationToken cancellationToken) =>
			Task.FromResult(m_repository.CreateNoteSyncItem(heading));

		public Task<bool> TryUpdateNoteSyncItemAsync(SyncItemDto item, CancellationToken cancellationToken) =>
			Task.FromResult(m_repository.TryUpdateNoteSyncItem(item));

		public Task SetNoteRevisionAsync(string externalId, string revision, CancellationToken cancellationToken)
		{
			m_repository.SetNoteRevision(externalId, revision);
			return Task.CompletedTask;
		}

		public Task<List<(long NoteId, long Rank)>> GetNotebookNoteRanksAsync(string notebookId, CancellationToken cancellationToken) =>
			Task.FromResult(m_repository.GetNotebookNoteRanks(notebookId));

		public Task FinishAsync(CancellationToken cancellationToken) => Task.CompletedTask;

		public void Dispose()
		{
		}

		internal InMemoryNotesUnitOfWork(InMemoryNotesRepository repository) => m_repository = repository;

		private readonly InMemoryNotesRepository m_repository;
	}
}
