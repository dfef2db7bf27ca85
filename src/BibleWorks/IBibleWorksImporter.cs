using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Facility.Core;

namespace Torbevex.NotesApi.Core.BibleWorks
{
	/// <summary>
	/// Imports notes from Bible Works.
	/// </summary>
	public interface IBibleWorksImporter
	{
		/// <summary>
		/// Imports the specified note files.
		/// </summary>
		Task<ServiceResult<ImportNoteFilesResponseDto>> ImportNoteFilesAsync(IReadOnlyList<BibleWorksNoteFile> noteFiles, CancellationToken cancellationToken);
	}
}
