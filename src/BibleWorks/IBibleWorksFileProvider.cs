using System.Collections.Generic;
using System.IO;

namespace Torbevex.NotesApi.Core.BibleWorks
{
	/// <summary>
	/// Provides access to BibleWorks files.
	/// </summary>
	public interface IBibleWorksFileProvider
	{
		/// <summary>
		/// Gets the file infos for all BibleWorks *.set files contained within the specified path.
		/// </summary>
		IEnumerable<IBibleWorksFileInfo> GetFileInfos(string path);

		/// <summary>
		/// Gets the file info for the specified BibleWorks *.set file path,
		/// which may be either absolute or relative.
		/// </summary>
		IBibleWorksFileInfo GetFileInfo(string path);
	}

	/// <summary>
	/// Represents a BibleWorks file.
	/// </summary>
	public interface IBibleWorksFileInfo
	{
		/// <summary>
		/// If true, the file was found.
		/// </summary>
		bool Exists { get; }

		/// <summary>
		/// If true, this path references a directory.
		/// </summary>
		bool IsDirectory { get; }

		/// <summary>
		/// The name of the file, without the directory path.
		/// </summary>
		string? Name { get; }

		/// <summary>
		/// The full path of the file.
		/// </summary>
		string FullName { get; }

		/// <summary>
		/// Creates a stream to read the file, if it exists.
		/// </summary>
		Stream CreateReadStream();
	}
}
