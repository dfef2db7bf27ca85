// Stand-in for the hosting layer: the locale functions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Torbevex.NotesApi.Core;

namespace NotesHost
{
	/// <summary>
	/// Locale functions from .NET's cultures: language titles come from CultureInfo, and the other
	/// titles are the names themselves.
	/// </summary>
	public static class NotesHostLocale
	{
		/// <summary>
		/// Creates the locale manager settings.
		/// </summary>
		public static NotesApiLocaleManagerSettings CreateSettings() => new NotesApiLocaleManagerSettings
		{
			CreateCulture = CreateCulture,
			GetLanguageTitles = (languages, userLanguage) => languages.Distinct().ToDictionary(x => x, x => CultureInfo.GetCultures(CultureTypes.AllCultures).FirstOrDefault(y => y.Name == x)?.EnglishName ?? x),
			GetDataTypeTitlesAsync = (dataTypeNames, userLanguage, cancellationToken) => Task.FromResult(GetNames(dataTypeNames)),
			RenderReferencesAsync = (references, userLanguage, cancellationToken) => Task.FromResult(GetNames(references)),
			GetResourceLabelsAsync = (resourceIds, userLanguage, cancellationToken) => Task.FromResult(GetNames(resourceIds)),
			GetGuideSectionTitles = (guideSections, userLanguage) => GetNames(guideSections),
		};

		/// <summary>
		/// The culture (the invariant culture for no language) and its case-insensitive comparer.
		/// </summary>
		private static (CultureInfo, StringComparer) CreateCulture(string language)
		{
			var culture = language is null ? CultureInfo.InvariantCulture : CultureInfo.GetCultureInfo(language);
			return (culture, StringComparer.Create(culture, true));
		}

		private static Dictionary<string, string> GetNames(IReadOnlyList<string> names) => names.Distinct().ToDictionary(x => x, x => x);
	}
}
