/*
 * Builds a CommonNotesApi over an in-memory repository and digital library seeded with one
 * resource text, then runs a fixed sequence: create a notebook, create two notes in it, find, get
 * markup, edit, autocomplete tags and an invalid get. Later calls use IDs read from earlier
 * responses, so the order matters. Each response goes to the console as indented JSON.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Libronix.Utility.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using NotesHost;
using Torbevex.NotesApi.Core;
using Torbevex.NotesApi.v1;

namespace Example
{
	/// <summary>
	/// Runs a short flow of CommonNotesApi calls on the in-memory hosting layer stand-in, printing
	/// each response as JSON.
	/// </summary>
	public static class Program
	{
		public static async Task Main()
		{
			var cancellationToken = CancellationToken.None;
			var digitalLibrary = new InMemoryDigitalLibraryService();
			// The resource is added first, under the same ID and version that the anchors and the
			// markup request use.
			digitalLibrary.AddResource(c_resourceId, c_resourceVersion, c_resourceText);
			var localeManager = new NotesApiLocaleManager(NotesHostLocale.CreateSettings());
			var repository = new InMemoryNotesRepository(c_userId, localeManager, digitalLibrary);
			var api = new CommonNotesApi(NotesApiKind.Client, repository, localeManager, digitalLibrary, NotesApiClock.Default, NotesApiCallerKind.Normal, new Logger("example"));

			var createNotebooks = await api.CreateNotebooksAsync(new CreateNotebooksRequestDto
			{
				Notebooks = new[] { new NotebookDto { Title = "John's prologue" } },
				NotebookFields = new[] { NotebookField.Id, NotebookField.Title, NotebookField.Created, NotebookField.NoteCount, NotebookField.DocumentId, NotebookField.Role },
			}, cancellationToken);
			Print("Create a notebook", createNotebooks);
			// Takes the ID from the first per-item result; the notes below are moved into this
			// notebook.
			var notebookId = createNotebooks.Value.Results[0].Value.Id;

			// placement is for migrators, so the notes go into the notebook with a move
			var createNotes = await api.CreateNotesAsync(new CreateNotesRequestDto
			{
				Operations = new[]
				{
					CreateNoteOperation(notebookId, "<p>In the beginning was <b>the Word</b>.</p>", "In the beginning was the Word", "Life", "Creation"),
					CreateNoteOperation(notebookId, "<p>The Word was <i>with</i> God.</p>", "the Word was with God", "life", "God"),
				},
				NoteFields = new[] { NoteField.Id, NoteField.Created, NoteField.Content, NoteField.Tags, NoteField.Anchors, NoteField.Placement, NoteField.Role },
			}, cancellationToken);
			Print("Create two notes in it", createNotes);
			// Index 1 is taken as the second operation's note, which is the one the edit below
			// targets.
			var secondNoteId = createNotes.Value.Results[1].Value.Id;

			Print("Find notes holding \"word\", with tag and notebook facets", await api.FindNotesAsync(new FindNotesRequestDto
			{
				Query = "word",
				NoteFields = new[] { NoteField.Id, NoteField.Tags },
				Facets = new[] { new NoteFacetRequestDto { Field = NoteFacetField.Tag }, new NoteFacetRequestDto { Field = NoteFacetField.Notebook } },
				NoteTotalField = true,
			}, cancellationToken));

			Print("Get the notes markup for offsets 10 to 50 of the resource", await api.GetNotesMarkupAsync(new GetNotesMarkupRequestDto
			{
				Resource = new NotesResourceDto { Id = c_resourceId, Version = c_resourceVersion },
				Sources = new[] { NotesMarkupSource.TextRange },
				Ranges = new[] { new NotesRangeDto { Offset = 10, Length = 40 } },
				NoteFields = new[] { NoteField.Id, NoteField.Anchors },
			}, cancellationToken));

			// Only TagsToAdd and Move are set on this operation; Note and FieldsToSet stay null.
			Print("Edit the second note: add a tag and move it to the start", await api.EditNotesAsync(new EditNotesRequestDto
			{
				Ids = new[] { secondNoteId },
				Operation = new NoteOperationDto
				{
					TagsToAdd = new[] { CreateTag("Light") },
					Move = new NoteMoveOperationDto { ToStart = true },
				},
				NoteFields = new[] { NoteField.Id, NoteField.Modified, NoteField.Tags, NoteField.Placement },
			}, cancellationToken));

			// The tags "Life" and "life" on the notes and "Light" from the edit all begin with
			// "l", and the first two differ only in case.
			Print("Autocomplete tags starting with \"l\"", await api.AutocompleteTagsAsync(new AutocompleteTagsRequestDto { Text = "l" }, cancellationToken));

			// As the title says, an empty Ids list fails validation, so ExampleJsonConverter
			// writes this result as an error object.
			Print("Get notes with an empty ids list (fails validation)", await api.GetNotesAsync(new GetNotesRequestDto { Ids = Array.Empty<string>() }, cancellationToken));
		}

		/// <summary>
		/// Builds one create operation. Note carries kind, rich-text content, tags and one
		/// text-range anchor; FieldsToSet names those four fields; Move gives the notebook with
		/// ToEnd set.
		/// </summary>
		private static NoteOperationDto CreateNoteOperation(string notebookId, string richText, string anchorText, params string[] tags) => new NoteOperationDto
		{
			Note = new NoteDto
			{
				NoteKind = NoteKind.Text,
				Content = new NoteContentDto { RichText = richText },
				Tags = tags.Select(CreateTag).ToList(),
				Anchors = new[]
				{
					new NoteAnchorDto
					{
						// The offset is the first ordinal match of anchorText in the resource
						// text. "In the beginning was the Word" gives offset 0 and length 29, and
						// "the Word was with God" gives offset 35 and length 21. Text that does
						// not occur would give -1.
						TextRange = new NoteAnchorTextRangeDto { ResourceId = c_resourceId, Version = c_resourceVersion, Offset = c_resourceText.IndexOf(anchorText, StringComparison.Ordinal), Length = anchorText.Length },
					},
				},
			},
			FieldsToSet = new[] { NoteField.NoteKind, NoteField.Content, NoteField.Tags, NoteField.Anchors },
			Move = new NoteMoveOperationDto { NotebookId = notebookId, ToEnd = true },
		};

		private static NoteTagDto CreateTag(string text) => new NoteTagDto { Plain = new NoteTagPlainDto { Text = text } };

		private static void Print(string title, object response)
		{
			Console.WriteLine("# " + title);
			Console.WriteLine(JsonConvert.SerializeObject(response, s_jsonSettings));
			Console.WriteLine();
		}

		private const int c_userId = 1;
		private const string c_resourceId = "LLS:JOHN";
		private const string c_resourceVersion = "2024-01-01T00:00:00Z";
		private const string c_resourceText = "In the beginning was the Word, and the Word was with God, and the Word was God.";

		/// <summary>
		/// NullValueHandling.Ignore omits every property left null in the responses, so unset DTO
		/// members do not appear in the printed JSON.
		/// </summary>
		private static readonly JsonSerializerSettings s_jsonSettings = new JsonSerializerSettings
		{
			Formatting = Formatting.Indented,
			NullValueHandling = NullValueHandling.Ignore,
			ContractResolver = new CamelCasePropertyNamesContractResolver(),
			Converters = { new ExampleJsonConverter() },
		};
	}
}
