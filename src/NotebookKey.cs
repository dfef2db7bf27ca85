using System;
using System.Linq;
using System.Text.RegularExpressions;
using Torbevex.NotesApi.v1;
using Libronix.Utility.Invariant;

namespace Torbevex.NotesApi.Core
{
	/// <summary>
	/// A key used to locate (and paginate) a list of notebooks.
	/// </summary>
	public sealed class NotebookKey
	{
		/// <summary>
		/// Attempts to parse the specified value to a notebook key.
		/// </summary>
		/// <param name="value">The Base64 encoded key.</param>
		/// <returns>The parsed notebook key; null if parsing failed.</returns>
		public static NotebookKey TryParse(string value)
		{
			if (value is null)
				return null;

			// A null result means the token could not be decoded; that is reported as a failed
			// parse, not an exception.
			var plainText = NotesCoreUtility.TryDecodeToken(value);
			if (plainText is null)
				return null;

			// The first part names the sort. An empty first part means a key by notebook ID alone,
			// as ToString writes it.
			var parts = plainText.Split('~');

			// A non-empty first part that matches none of the cases below falls to default and
			// returns null.
			switch (parts[0].Length > 0 ? new NotebookSort(parts[0]) : default(NotebookSort?))
			{
				case null:
				{
					// An ID-only key must be exactly "~id", for example "~42" splits into "" and
					// "42".
					if (parts.Length != 2)
						return null;

					// A non-numeric ID makes the whole key invalid instead of throwing.
					if (!(InvariantConvert.TryParseInt64(parts[1]) is long seekNotebookId))
						return null;

					return CreateForNotebookId(seekNotebookId);
				}

				case var createdDesc when createdDesc == NotebookSort.CreatedDesc:
				{
					// Sorted keys have three parts, sort~date~id, so any extra '~' in the date
					// invalidates the key.
					if (parts.Length != 3)
						return null;

					if (!(InvariantConvert.TryParseInt64(parts[2]) is long createdDescNotebookId))
						return null;

					return CreateForCreatedDesc(parts[1], createdDescNotebookId);
				}

				case var createdAsc when createdAsc == NotebookSort.CreatedAsc:
				{
					if (parts.Length != 3)
						return null;

					if (!(InvariantConvert.TryParseInt64(parts[2]) is long createdAscNotebookId))
						return null;

					return CreateForCreatedAsc(parts[1], createdAscNotebookId);
				}

				case var modifiedDesc when modifiedDesc == NotebookSort.ModifiedDesc:
				{
					if (parts.Length != 3)
						return null;

					if (!(InvariantConvert.TryParseInt64(parts[2]) is long modifiedDescNotebookId))
						return null;

					return CreateForModifiedDesc(parts[1], modifiedDescNotebookId);
				}

				case var modifiedAsc when modifiedAsc == NotebookSort.ModifiedAsc:
				{
					if (parts.Length != 3)
						return null;

					if (!(InvariantConvert.TryParseInt64(parts[2]) is long modifiedAscNotebookId))
						return null;

					return CreateForModifiedAsc(parts[1], modifiedAscNotebookId);
				}

				case var title when title == NotebookSort.Title:
				{
					if (parts.Length != 3)
						return null;

					if (!(InvariantConvert.TryParseInt64(parts[2]) is long titleNotebookId))
						return null;

					// This reverses the escaping done in ToString, reading each escape from left to
					// right so that an escaped backtick followed by '=' is not read as '~'. For
					// example, "a`=b" becomes "a~b", and "a``=b" becomes "a`=b".
					return CreateForTitle(Regex.Replace(parts[1], "`[`=]", x => x.Value == "``" ? "`" : "~"), titleNotebookId);
				}

				default:
					return null;
			}
		}

		/// <summary>
		/// Creates a notebook key that indicates the start of search results sorted by created date, descending.
		/// </summary>
		public static NotebookKey CreateForCreatedDesc(string createdDate, long notebookId) => new NotebookKey(sort: NotebookSort.CreatedDesc, createdDate: createdDate ?? throw new ArgumentNullException(nameof(createdDate)), notebookId: notebookId);

		/// <summary>
		/// Creates a notebook key that indicates the start of search results sorted by created date, ascending.
		/// </summary>
		public static NotebookKey CreateForCreatedAsc(string createdDate, long notebookId) => new NotebookKey(sort: NotebookSort.CreatedAsc, createdDate: createdDate ?? throw new ArgumentNullException(nameof(createdDate)), notebookId: notebookId);

		/// <summary>
		/// Creates a notebook key that indicates the start of search results sorted by modified date, descending.
		/// </summary>
		public static NotebookKey CreateForModifiedDesc(string modifiedDate, long notebookId) => new NotebookKey(sort: NotebookSort.ModifiedDesc, modifiedDate: modifiedDate ?? throw new ArgumentNullException(nameof(modifiedDate)), notebookId: notebookId);

		/// <summary>
		/// Creates a notebook key that indicates the start of search results sorted by modified date, ascending.
		/// </summary>
		public static NotebookKey CreateForModifiedAsc(string modifiedDate, long notebookId) => new NotebookKey(sort: NotebookSort.ModifiedAsc, modifiedDate: modifiedDate ?? throw new ArgumentNullException(nameof(modifiedDate)), notebookId: notebookId);

		/// <summary>
		/// Creates a notebook key that indicates the start of search results sorted by title.
		/// </summary>
		public static NotebookKey CreateForTitle(string title, long notebookId) => new NotebookKey(sort: NotebookSort.Title, title: title ?? throw new ArgumentNullException(nameof(title)), notebookId: notebookId);

		/// <summary>
		/// Creates a notebook key that indicates the start of search results starting at a notebook ID.
		/// </summary>
		public static NotebookKey CreateForNotebookId(long notebookId) => new NotebookKey(sort: null, notebookId: notebookId);

		/// <summary>
		/// Gets the sort order of the notebook key.
		/// </summary>
		public NotebookSort? Sort { get; }

		/// <summary>
		/// Gets the created date of the notebook key.
		/// </summary>
		public string CreatedDate { get; }

		/// <summary>
		/// Gets the modified date of the notebook key.
		/// </summary>
		public string ModifiedDate { get; }

		/// <summary>
		/// Gets the title of the notebook key.
		/// </summary>
		public string Title { get; }

		/// <summary>
		/// Gets the notebook ID of the notebook key.
		/// </summary>
		public long? NotebookId { get; }

		/// <summary>
		/// Returns the Base-64 encoded key in string format.
		/// </summary>
		public override string ToString()
		{
			switch (Sort)
			{
				case null:
				{
					// Joining "" with the ID gives a leading '~', for example "~42", which
					// TryParse reads as the ID-only case.
					return NotesCoreUtility.EncodeToken(string.Join("~", "", NotebookId.Value.ToInvariantString()));
				}

				case NotebookSort createdSort when createdSort == NotebookSort.CreatedDesc || createdSort == NotebookSort.CreatedAsc:
				{
					// The date is written unescaped, so it must contain no '~' for TryParse to
					// accept the key.
					return NotesCoreUtility.EncodeToken(string.Join("~", Sort, CreatedDate, NotebookId.Value.ToInvariantString()));
				}

				case NotebookSort modifiedSort when modifiedSort == NotebookSort.ModifiedDesc || modifiedSort == NotebookSort.ModifiedAsc:
				{
					return NotesCoreUtility.EncodeToken(string.Join("~", Sort, ModifiedDate, NotebookId.Value.ToInvariantString()));
				}

				case NotebookSort title when title == NotebookSort.Title:
				{
					// Backticks are doubled first, then '~' becomes "`=". For example, the title
					// "a~`b" is written as "a`=``b", so the separator never appears inside the
					// title.
					return NotesCoreUtility.EncodeToken(string.Join("~", Sort, Title.Replace("`", "``").Replace("~", "`="), NotebookId.Value.ToInvariantString()));
				}

				default:
					// This cannot be reached through the factories; it guards against a sort value
					// that has no encoding.
					throw new InvalidOperationException("Unexpected notebook key.");
			}
		}

		/// <summary>
		/// Every field except the one matching the sort stays null. ToString relies on NotebookId
		/// being set, which all factories ensure.
		/// </summary>
		private NotebookKey(NotebookSort? sort = null, string createdDate = null, string modifiedDate = null, string title = null, long? notebookId = null)
		{
			Sort = sort;
			CreatedDate = createdDate;
			ModifiedDate = modifiedDate;
			Title = title;
			NotebookId = notebookId;
		}
	}
}
