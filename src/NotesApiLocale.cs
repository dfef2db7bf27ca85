/*
 * Gives one culture's view of the notes text services: it names the culture, supplies a string
 * comparer, trims titles, formats unique-title attempts and looks up labels in the culture's
 * resource strings. Lookups that need host data, such as language, data type, reference, resource
 * and guide section titles, are forwarded to the owning NotesApiLocaleManager with the culture's
 * name as the user language. Instances come from the manager, which builds the culture and
 * comparer through its host callback.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Torbevex.NotesApi.Core.LocalizedResources;
using Torbevex.NotesApi.v1;
using Libronix.Utility;

namespace Torbevex.NotesApi.Core
{
	public sealed class NotesApiLocale
	{
		public string Language
		{
			get { return m_culture.Name; }
		}

		public string DefaultNotebookTitle
		{
			get { return GetString(nameof(Resources.DefaultNotebookTitle)); }
		}

		public IComparer<string> StringComparer
		{
			get { return m_stringComparer; }
		}

		/// <summary>
		/// Trimming happens before the empty check, so a title of only whitespace yields null just
		/// as null or empty input does; for example "  Notes " gives "Notes".
		/// </summary>
		public string TryNormalizeTitle(string title)
		{
			title = title?.Trim();
			if (!String.IsNullOrEmpty(title))
				return title;
			return null;
		}

		/// <summary>
		/// The resource pattern gets the title as argument 0 and the attempt number as argument 1,
		/// and both are formatted with this culture.
		/// </summary>
		public string AttemptUniqueTitle(string title, int attempt) =>
			String.Format(m_culture, GetString(nameof(Resources.UniqueTitlePattern)), title, attempt);

		public string FoldText(string text) =>
			StringUtility.FoldCase(text);

		/// <summary>
		/// The resource key is built from the value's string form, so for any field the key is
		/// "NoteFacetFieldLabel_" plus that name; the label getters below follow the same scheme.
		/// </summary>
		public string GetNoteFacetFieldLabel(NoteFacetField field) =>
			GetString($"NoteFacetFieldLabel_{field}");

		public string GetNoteKindLabel(NoteKind noteKind) =>
			GetString($"NoteKindLabel_{noteKind}");

		public string GetDateFacetLabel(DateFacet dateFacet) =>
			GetString($"DateFacetLabel_{dateFacet}");

		public string GetAuthorFacetLabel(AuthorFacet authorFacet) =>
			GetString($"AuthorFacetLabel_{authorFacet}");

		public string GetNoteAnchorKindLabel(NoteAnchorKind anchorKind) =>
			GetString($"NoteAnchorKindLabel_{anchorKind}");

		public string GetNoNotebookFacetLabel() =>
			GetString("NoNotebookFacetLabel");

		public Dictionary<string, string> GetLanguageTitles(IReadOnlyList<string> languages) =>
			m_manager.GetLanguageTitles(languages, m_culture.Name);

		public async Task<Dictionary<string, string>> GetDataTypeTitlesAsync(IReadOnlyList<string> dataTypeNames, CancellationToken cancellationToken) =>
			await m_manager.GetDataTypeTitlesAsync(dataTypeNames, m_culture.Name, cancellationToken).ConfigureAwait(false);

		public async Task<Dictionary<string, string>> RenderReferencesAsync(IReadOnlyList<string> references, CancellationToken cancellationToken) =>
			await m_manager.RenderReferencesAsync(references, m_culture.Name, cancellationToken).ConfigureAwait(false);

		public async Task<Dictionary<string, string>> GetResourceLabelsAsync(IReadOnlyList<string> resourceIds, CancellationToken cancellationToken) =>
			await m_manager.GetResourceLabelsAsync(resourceIds, m_culture.Name, cancellationToken).ConfigureAwait(false);

		public Dictionary<string, string> GetGuideSectionTitles(IReadOnlyList<string> guideSections) =>
			m_manager.GetGuideSectionTitles(guideSections, m_culture.Name);

		internal NotesApiLocale(
			NotesApiLocaleManager manager,
			CultureInfo culture,
			StringComparer stringComparer)
		{
			m_manager = manager;
			m_culture = culture;
			m_stringComparer = stringComparer;
		}

		private string GetString(string name) =>
			Resources.ResourceManager.GetString(name, m_culture);

		private readonly NotesApiLocaleManager m_manager;
		private readonly CultureInfo m_culture;
		private readonly StringComparer m_stringComparer;
	}
}
