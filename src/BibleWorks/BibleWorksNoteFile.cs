/*
 * Holds an import file's name with a factory delegate, and calls that factory each time a read
 * stream is requested instead of keeping a stream open.
 */
using System;
using System.IO;

namespace Torbevex.NotesApi.Core.BibleWorks
{
	/// <summary>
	/// Represents a BibleWorks note file to be imported.
	/// </summary>
	public class BibleWorksNoteFile
	{
		public BibleWorksNoteFile(string name, Func<Stream> createReadStream)
		{
			// A null name or null factory throws ArgumentNullException.
			Name = name ?? throw new ArgumentNullException(nameof(name));
			m_createReadStream = createReadStream ?? throw new ArgumentNullException(nameof(createReadStream));
		}

		public string Name { get; }

		public Stream CreateReadStream() => m_createReadStream();

		private readonly Func<Stream> m_createReadStream;
	}
}
