/*
 * Holds the host callbacks that supply cultures and localized titles, and hands out NotesApiLocale
 * objects bound to a culture. The constructor copies every callback from the settings, so changing
 * the settings afterward has no effect on the manager. Each locale keeps a reference back to the
 * manager and calls its internal methods, which pass the locale's culture name as the user
 * language straight to the matching callback.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace Torbevex.NotesApi.Core
{
	/// <summary>
	/// Handles interaction with locale using information supplied by the specified <see cref="NotesApiLocaleManagerSettings"/>.
	/// </summary>
	public sealed class NotesApiLocaleManager
	{
		/// <summary>
		/// Creates a notes API locale manager.
		/// </summary>
		public NotesApiLocaleManager(NotesApiLocaleManagerSettings settings)
		{
			// All six callbacks are required and are checked in order; the first null one stops
			// construction with an ArgumentException naming it, and the ones after it are not
			// checked.
			m_createCulture = settings.CreateCulture ?? throw new ArgumentException("Missing CreateCulture.", nameof(settings));
			m_getLanguageTitles = settings.GetLanguageTitles ?? throw new ArgumentException("Missing GetLanguageTitles.", nameof(settings));
			m_getDataTypeTitlesAsync = settings.GetDataTypeTitlesAsync ?? throw new ArgumentException("Missing GetDataTypeTitlesAsync.", nameof(settings));
			m_renderReferencesAsync = settings.RenderReferencesAsync ?? throw new ArgumentException("Missing RenderReferencesAsync.", nameof(settings));
			m_getResourceLabelsAsync = settings.GetResourceLabelsAsync ?? throw new ArgumentException("Missing GetResourceLabelsAsync.", nameof(settings));
			m_getGuideSectionTitles = settings.GetGuideSectionTitles ?? throw new ArgumentException("Missing GetGuideSectionTitles.", nameof(settings));
		}

		public NotesApiLocale GetLocale(string language)
		{
			// The language string is passed to the host unchanged.
			var (culture, stringComparer) = m_createCulture(language);
			// No locale is cached, so each call runs the culture callback again and returns a new
			// locale, even for the same language.
			return new NotesApiLocale(this, culture, stringComparer);
		}

		internal Dictionary<string, string> GetLanguageTitles(IReadOnlyList<string> languages, string userLanguage) =>
			m_getLanguageTitles(languages, userLanguage);

		/// <summary>
		/// The async forwards await the callback with ConfigureAwait(false), so their continuations
		/// are not posted back to the caller's synchronization context; how cancellation is handled
		/// is up to the callback.
		/// </summary>
		internal async Task<Dictionary<string, string>> GetDataTypeTitlesAsync(IReadOnlyList<string> dataTypeNames, string userLanguage, CancellationToken cancellationToken) =>
			await m_getDataTypeTitlesAsync(dataTypeNames, userLanguage, cancellationToken).ConfigureAwait(false);

		internal async Task<Dictionary<string, string>> RenderReferencesAsync(IReadOnlyList<string> references, string userLanguage, CancellationToken cancellationToken) =>
			await m_renderReferencesAsync(references, userLanguage, cancellationToken).ConfigureAwait(false);

		internal async Task<Dictionary<string, string>> GetResourceLabelsAsync(IReadOnlyList<string> resourceIds, string userLanguage, CancellationToken cancellationToken) =>
			await m_getResourceLabelsAsync(resourceIds, userLanguage, cancellationToken).ConfigureAwait(false);

		internal Dictionary<string, string> GetGuideSectionTitles(IReadOnlyList<string> guideSections, string userLanguage) =>
			m_getGuideSectionTitles(guideSections, userLanguage);

		/// <summary>
		/// Set only in the constructor and never null afterward, because each assignment throws on
		/// a null callback.
		/// </summary>
		private readonly Func<string, (CultureInfo, StringComparer)> m_createCulture;
		private readonly Func<IReadOnlyList<string>, string, Dictionary<string, string>> m_getLanguageTitles;
		private readonly Func<IReadOnlyList<string>, string, CancellationToken, Task<Dictionary<string, string>>> m_getDataTypeTitlesAsync;
		private readonly Func<IReadOnlyList<string>, string, CancellationToken, Task<Dictionary<string, string>>> m_renderReferencesAsync;
		private readonly Func<IReadOnlyList<string>, string, CancellationToken, Task<Dictionary<string, string>>> m_getResourceLabelsAsync;
		private readonly Func<IReadOnlyList<string>, string, Dictionary<string, string>> m_getGuideSectionTitles;
	}
}
