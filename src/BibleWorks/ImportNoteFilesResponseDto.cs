using System.Collections.Generic;
using Facility.Core;

namespace Torbevex.NotesApi.Core.BibleWorks
{
	/// <summary>
	/// Import Note Files Response.
	/// </summary>
	public sealed class ImportNoteFilesResponseDto : ServiceDto<ImportNoteFilesResponseDto>
	{
		/// <summary>
		/// The notebook that the notes were imported into.
		/// NotebookId is optional if there was an error.
		/// </summary>
		public string NotebookId { get { return m_notebookId; } set { m_notebookId = value; } }

		/// <summary>
		/// The number of notes that were imported successfully.
		/// </summary>
		public int NoteCount { get { return m_noteCount; } set { m_noteCount = value; } }

		/// <summary>
		/// BibleWorks Import Errors.
		/// </summary>
		public IReadOnlyList<ServiceErrorDto> Errors { get { return m_errors; } set { m_errors = value; } }

		/// <summary />
		public override bool IsEquivalentTo(ImportNoteFilesResponseDto other)
		{
			// A null other is never equivalent. NotebookId uses ordinal string equality, and
			// Errors is compared element by element through ServiceDataUtility rather than by
			// reference.
			return other != null &&
				NotebookId == other.NotebookId &&
				NoteCount == other.NoteCount &&
				ServiceDataUtility.AreEquivalentFieldValues(Errors, other.Errors);
		}

		private string m_notebookId;
		private int m_noteCount;
		private IReadOnlyList<ServiceErrorDto> m_errors;
	}
}
