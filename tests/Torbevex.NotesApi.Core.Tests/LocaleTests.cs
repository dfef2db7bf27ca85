/*
 * Checks the en-US locale built from NotesHostLocale settings: default and unique notebook titles,
 * title trimming, a case-insensitive comparer and field labels. It also checks how
 * NotesCoreUtility labels facet terms, filters them by find text, cuts them to each request's term
 * limit and maps them to response DTOs. Notebook labels come through a lookup delegate that knows
 * only nb1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NotesHost;
using Torbevex.NotesApi.v1;
using Xunit;

namespace Torbevex.NotesApi.Core.Tests
{
	/// <summary>
	/// Titles and labels of a locale, and facet term labels.
	/// </summary>
	public sealed class LocaleTests
	{
		[Fact]
		public void LocaleGivesTitlesLabelsAndCulture()
		{
			var locale = s_localeManager.GetLocale("en-US");
			Assert.Equal("en-US", locale.Language);
			Assert.Equal("Notebook", locale.DefaultNotebookTitle);
			// Attempt 2 appends " (2)" to the title.
			Assert.Equal("Work (2)", locale.AttemptUniqueTitle("Work", 2));
			Assert.Equal("Work", locale.TryNormalizeTitle("  Work "));
			// Whitespace-only titles normalize to null.
			Assert.Null(locale.TryNormalizeTitle(" \t"));
			Assert.Equal(0, locale.StringComparer.Compare("work", "WORK"));
			Assert.Equal(
				new[] { "Tag", "Text", "Last 7 days", "Me", "Text range", "No notebook" },
				new[] { locale.GetNoteFacetFieldLabel(NoteFacetField.Tag), locale.GetNoteKindLabel(NoteKind.Text), locale.GetDateFacetLabel(DateFacet.Last7Days),
					locale.GetAuthorFacetLabel(AuthorFacet.Me), locale.GetNoteAnchorKindLabel(NoteAnchorKind.TextRange), locale.GetNoNotebookFacetLabel() });
			// An unknown note kind has no label and yields null.
			Assert.Null(locale.GetNoteKindLabel(new NoteKind("Unknown")));
			// fr-FR still gives the default title Notebook.
			Assert.Equal("Notebook", s_localeManager.GetLocale("fr-FR").DefaultNotebookTitle);
		}

		[Fact]
		public async Task FacetLabelsMatchFindTextAtWordStarts()
		{
			// Find text "new" matches at the start of any word, ignoring case: new note, brand New
			// and news match, while renewal has it only mid-word and other lacks it.
			var tags = NotesFacetTermResponse.Create(new[] { "renewal", "new note", "brand New", "other", "news" }.Select(x => NotesFacetTerm.Create(x, 1)));
			var responses = new[] { new NotesFacetResponse { Tag = tags }, new NotesFacetResponse { Tag = tags } };
			// Term limits 2 and 3 applied to the same three matches.
			var requests = new[] { Request(NoteFacetField.Tag, 2), Request(NoteFacetField.Tag, 3) };
			await Label(responses, requests, "new");

			Assert.Equal(new[] { "new note", "brand New" }, responses[0].Tag.Terms.Select(x => x.Label));
			// Three matches exceed limit 2, so More is set.
			Assert.True(responses[0].Tag.More);
			Assert.Equal(new[] { "new note", "brand New", "news" }, responses[1].Tag.Terms.Select(x => x.Label));
			// Limit 3 holds every match, so More is clear.
			Assert.False(responses[1].Tag.More);
		}

		[Fact]
		public async Task FacetLabelsWithoutFindTextKeepTheFirstTerms()
		{
			var responses = new[]
			{
				new NotesFacetResponse { Created = NotesFacetTermResponse.Create(new[] { NotesFacetTerm.Create(DateFacet.Today, 3), NotesFacetTerm.Create(DateFacet.Last30Days, 5) }) },
				new NotesFacetResponse { Notebook = NotesFacetTermResponse.Create(new[] { NotesFacetTerm.Create("nb1", 2), NotesFacetTerm.Create("nb2", 1) }) },
				new NotesFacetResponse { NoteKind = NotesFacetTermResponse.Create(new[] { NotesFacetTerm.Create(NoteKindId.Text, 4) }) },
			};
			// Without find text, terms keep their order and are cut to the limit; Created with
			// limit 1 keeps Today and sets More.
			await Label(responses, new[] { Request(NoteFacetField.Created, 1), Request(NoteFacetField.Notebook, 5), Request(NoteFacetField.NoteKind, 5) }, null);

			Assert.Equal(("Today", 3, true), (responses[0].Created.Terms.Single().Label, responses[0].Created.Terms.Single().Count, responses[0].Created.More));
			// nb1 takes Journal from the lookup; nb2 is unknown to it and keeps its id as its
			// label.
			Assert.Equal(new[] { "Journal", "nb2" }, responses[1].Notebook.Terms.Select(x => x.Label));
			Assert.Equal("Text", responses[2].NoteKind.Terms.Single().Label);

			// Mapping gives each facet a field label, and the date term's value is its Today name.
			var dtos = await NotesCoreUtility.MapFacetResponsesAsync(responses, s_localeManager.GetLocale("en-US"), CancellationToken.None);
			Assert.Equal(("Created", "Today", "Today"), (dtos[0].Label, dtos[0].Terms[0].Value, dtos[0].Terms[0].Label));
			Assert.Equal(("Note kind", "Text", 4), (dtos[2].Label, dtos[2].Terms[0].Value, dtos[2].Terms[0].Count.Value));
		}

		private static NotesFacetRequest Request(NoteFacetField field, int termLimit) =>
			NotesFacetRequest.TryCreate(new NoteFacetRequestDto { Field = field, TermLimit = termLimit }).Value;

		private static Task Label(IReadOnlyList<NotesFacetResponse> responses, IReadOnlyList<NotesFacetRequest> requests, string findText) =>
			NotesCoreUtility.UpdateFacetTermLabelsAsync(responses, s_localeManager.GetLocale("en-US"),
				(ids, token) => Task.FromResult(ids.Where(x => x == "nb1").ToDictionary(x => x, x => "Journal")), requests, findText, CancellationToken.None);

		private static readonly NotesApiLocaleManager s_localeManager = new NotesApiLocaleManager(NotesHostLocale.CreateSettings());
	}
}
