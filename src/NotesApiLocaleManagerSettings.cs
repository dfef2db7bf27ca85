using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace Torbevex.NotesApi.Core
{
	/// <summary>
	/// Encapsulates information needed by <see cref="NotesApiLocaleManager"/> to interact with the locale.
	/// </summary>
	public sealed class NotesApiLocaleManagerSettings
	{
		/// <summary>
		/// Function to create a <see cref="CultureInfo"/> and the <see cref="StringComparer"/> to use when comparing strings.
		/// </summary>
		public Func<string, (CultureInfo, StringComparer)> CreateCulture { get; set; }

		/// <summary>
		/// Function to localize language titles.
		/// </summary>
		public Func<IReadOnlyList<string>, string, Dictionary<string, string>> GetLanguageTitles { get; set; }

		/// <summary>
		/// Function to localize data type titles.
		/// </summary>
		public Func<IReadOnlyList<string>, string, CancellationToken, Task<Dictionary<string, string>>> GetDataTypeTitlesAsync { get; set; }

		/// <summary>
		/// Function to render/localize Bible references.
		/// </summary>
		public Func<IReadOnlyList<string>, string, CancellationToken, Task<Dictionary<string, string>>> RenderReferencesAsync { get; set; }

		/// <summary>
		/// Function to localize document resource titles.
		/// </summary>
		public Func<IReadOnlyList<string>, string, CancellationToken, Task<Dictionary<string, string>>> GetResourceLabelsAsync { get; set; }

		/// <summary>
		/// Function to localize guide sections.
		/// </summary>
		public Func<IReadOnlyList<string>, string, Dictionary<string, string>> GetGuideSectionTitles { get; set; }
	}
}
