using System;
using System.ComponentModel.DataAnnotations;
using Torbevex.NotesApi.v1;
using Libronix.Utility.Invariant;

namespace Torbevex.NotesApi.Core
{
	/// <summary>
	/// Represents a key for fetching notes.
	/// </summary>
	public sealed class NoteKey
	{
		/// <summary>
		/// Start of paginated results.
		/// </summary>
		public static readonly NoteKey Start = new NoteKey(isStart: true);

		/// <summary>
		/// End of paginated results.
		/// </summary>
		public static readonly NoteKey End = new NoteKey(isEnd: true);

		/// <summary>
		/// Parses <see cref="NoteKey"/> from string.
		/// </summary>
		/// <param name="value">value to parse.</param>
		/// <returns><see cref="NoteKey"/> or <c>null</c> if <paramref name="value"/> had inalid format.</returns>
		public static NoteKey TryParse(string value)
		{
			if (value == null)
				return null;
			// The literal words are checked before decoding, so "start" and "end" are never passed
			// to the token decoder.
			if (value == "start")
				return Start;
			if (value == "end")
				return End;

			string text = NotesCoreUtility.TryDecodeToken(value);
			if (text == null)
				return null;

			// The decoded token is '~'-separated; the first field names the sort and decides how
			// many fields follow, so a filter, date or notebook id containing '~' yields too many
			// fields and the token is rejected.
			var parts = text.Split('~');

			// An empty first field means a key with no sort, written by ToString as "~id"; any
			// other text is taken as a sort name and matched against the known sorts below.
			var sort = parts[0].Length == 0 ? default(NoteSort?) : new NoteSort(parts[0]);
			if (sort == null)
			{
				// Exactly two fields: the empty sort marker and the note id.
				if (parts.Length != 2)
					return null;
				long? noteId = InvariantConvert.TryParseInt64(parts[1]);
				if (noteId == null)
					return null;
				return CreateForNoteId(noteId.Value);
			}

			if (sort == NoteSort.CreatedDesc)
			{
				// Three fields: sort, created date and note id; the date is kept as text and not
				// checked here.
				if (parts.Length != 3)
					return null;
				long? noteId = InvariantConvert.TryParseInt64(parts[2]);
				if (noteId == null)
					return null;
				return CreateForCreatedDesc(parts[1], noteId.Value);
			}

			if (sort == NoteSort.CreatedAsc)
			{
				if (parts.Length != 3)
					return null;
				long? noteId = InvariantConvert.TryParseInt64(parts[2]);
				if (noteId == null)
					return null;
				return CreateForCreatedAsc(parts[1], noteId.Value);
			}

			if (sort == NoteSort.ModifiedDesc)
			{
				if (parts.Length != 3)
					return null;
				long? noteId = InvariantConvert.TryParseInt64(parts[2]);
				if (noteId == null)
					return null;
				return CreateForModifiedDesc(parts[1], noteId.Value);
			}

			if (sort == NoteSort.ModifiedAsc)
			{
				if (parts.Length != 3)
					return null;
				long? noteId = InvariantConvert.TryParseInt64(parts[2]);
				if (noteId == null)
					return null;
				return CreateForModifiedAsc(parts[1], noteId.Value);
			}

			if (sort == NoteSort.Placement)
			{
				// Four fields: sort, notebook id, rank and note id, for example
				// "Placement~nb~5~42" when the sort's text is "Placement".
				if (parts.Length != 4)
					return null;
				long? rank = InvariantConvert.TryParseInt64(parts[2]);
				if (rank == null)
					return null;
				long? noteId = InvariantConvert.TryParseInt64(parts[3]);
				if (noteId == null)
					return null;
				return CreateForPlacement(parts[1], rank.Value, noteId.Value);
			}

			if (sort == NoteSort.Reference)
			{
				if (parts.Length != 4)
					return null;
				// An empty third field stands for a null sort key, matching the empty string
				// ToString writes for null.
				byte[] referenceSortKey = null;
				if (parts[2].Length != 0)
				{
					// Invalid base64 makes the whole token invalid rather than producing a key
					// with a null sort key.
					referenceSortKey = TryParseBase64(parts[2]);
					if (referenceSortKey == null)
						return null;
				}
				long? noteId = InvariantConvert.TryParseInt64(parts[3]);
				if (noteId == null)
					return null;
				return CreateForReference(parts[1], referenceSortKey, noteId.Value);
			}

			if (sort == NoteSort.TextRange)
			{
				if (parts.Length != 4)
					return null;
				// As with the reference sort key, an empty field round-trips a null offset.
				int? textRangeOffset = null;
				if (parts[2].Length != 0)
				{
					textRangeOffset = InvariantConvert.TryParseInt32(parts[2]);
					if (textRangeOffset == null)
						return null;
				}
				long? noteId = InvariantConvert.TryParseInt64(parts[3]);
				if (noteId == null)
					return null;
				return CreateForTextRange(parts[1], textRangeOffset, noteId.Value);
			}

			// A sort name that is not one of the handled sorts, including one that parses but has
			// no branch here, gives null.
			return null;
		}

		/// <summary>
		/// Returns true if this is the start of the list.
		/// </summary>
		public bool IsStart { get; }

		/// <summary>
		/// Returns true if this is the end of the list.
		/// </summary>
		public bool IsEnd { get; }

		/// <summary>
		/// Creates a <see cref="NoteKey"/> with created date descending sorting.
		/// </summary>
		public static NoteKey CreateForCreatedDesc(string createdDate, long noteId) =>
			new NoteKey(sort: NoteSort.CreatedDesc, createdDate: createdDate, noteId: noteId);

		/// <summary>
		/// Creates a <see cref="NoteKey"/> with created date ascending sorting.
		/// </summary>
		public static NoteKey CreateForCreatedAsc(string createdDate, long noteId) =>
			new NoteKey(sort: NoteSort.CreatedAsc, createdDate: createdDate, noteId: noteId);

		/// <summary>
		/// Creates a <see cref="NoteKey"/> with modified date descending sorting.
		/// </summary>
		public static NoteKey CreateForModifiedDesc(string modifiedDate, long noteId) =>
			new NoteKey(sort: NoteSort.ModifiedDesc, modifiedDate: modifiedDate, noteId: noteId);

		/// <summary>
		/// Creates a <see cref="NoteKey"/> with modified date ascending sorting.
		/// </summary>
		public static NoteKey CreateForModifiedAsc(string modifiedDate, long noteId) =>
			new NoteKey(sort: NoteSort.ModifiedAsc, modifiedDate: modifiedDate, noteId: noteId);

		/// <summary>
		/// Creates a <see cref="NoteKey"/> with list placement sorting.
		/// </summary>
		public static NoteKey CreateForPlacement(string notebookId, long rank, long noteId) =>
			new NoteKey(sort: NoteSort.Placement, notebookId: notebookId, rank: rank, noteId: noteId);

		/// <summary>
		/// Creates a <see cref="NoteKey"/> with reference sorting.
		/// </summary>
		public static NoteKey CreateForReference(string filter, byte[] referenceSortKey, long noteId) =>
			new NoteKey(sort: NoteSort.Reference, filter: filter, referenceSortKey: referenceSortKey, noteId: noteId);

		/// <summary>
		/// Creates a <see cref="NoteKey"/> with text range sorting.
		/// </summary>
		public static NoteKey CreateForTextRange(string filter, int? textRangeOffset, long noteId) =>
			new NoteKey(sort: NoteSort.TextRange, filter: filter, textRangeOffset: textRangeOffset, noteId: noteId);

		/// <summary>
		/// Creates a <see cref="NoteKey"/> with note id as the sort criterion.
		/// </summary>
		public static NoteKey CreateForNoteId(long noteId) =>
			new NoteKey(noteId: noteId);

		/// <summary>
		/// Note sort.
		/// </summary>
		public NoteSort? Sort { get; }

		/// <summary>
		/// Collection (or query) that this key applies to (if <see cref="Sort"/> is <see cref="NoteSort.Reference"/> or <see cref="NoteSort.TextRange"/>).
		/// </summary>
		public string Filter { get; }

		/// <summary>
		/// Used if <see cref="Sort"/> is <see cref="NoteSort.CreatedAsc"/> or <see cref="NoteSort.CreatedDesc"/>.
		/// </summary>
		public string CreatedDate { get; }

		/// <summary>
		/// Used if <see cref="Sort"/> is <see cref="NoteSort.ModifiedAsc"/> or <see cref="NoteSort.ModifiedDesc"/>.
		/// </summary>
		public string ModifiedDate { get; }

		/// <summary>
		/// Used if <see cref="Sort"/> is <see cref="NoteSort.Placement"/>.
		/// </summary>
		public string NotebookId { get; }

		/// <summary>
		/// Used if <see cref="Sort"/> is <see cref="NoteSort.Placement"/>.
		/// </summary>
		public long? Rank { get; }

		/// <summary>
		/// Used if <see cref="Sort"/> is <see cref="NoteSort.Reference"/>.
		/// </summary>
		public byte[] ReferenceSortKey { get; }

		/// <summary>
		/// Used if <see cref="Sort"/> is <see cref="NoteSort.TextRange"/>.
		/// </summary>
		public int? TextRangeOffset { get; }

		/// <summary>
		/// Used if <see cref="Sort"/> is <c>null</c> or any other sorting.
		/// </summary>
		public long? NoteId { get; }

		/// <summary>
		/// Converts <see cref="NoteKey" /> to string.
		/// </summary>
		public override string ToString()
		{
			if (IsStart)
				return "start";
			if (IsEnd)
				return "end";

			// A key with no sort is written with an empty first field so TryParse can tell it from
			// a sorted key, for example "~42" before encoding.
			if (Sort == null)
				return NotesCoreUtility.EncodeToken(string.Join("~", "", InvariantConvert.ToInvariantString(NoteId.Value)));
			// Both directions share one layout; the sort name alone records the direction.
			if (Sort == NoteSort.CreatedDesc || Sort == NoteSort.CreatedAsc)
				return NotesCoreUtility.EncodeToken(string.Join("~", Sort.ToString(), CreatedDate, InvariantConvert.ToInvariantString(NoteId.Value)));
			if (Sort == NoteSort.ModifiedDesc || Sort == NoteSort.ModifiedAsc)
				return NotesCoreUtility.EncodeToken(string.Join("~", Sort.ToString(), ModifiedDate, InvariantConvert.ToInvariantString(NoteId.Value)));
			if (Sort == NoteSort.Placement)
				return NotesCoreUtility.EncodeToken(string.Join("~", Sort.ToString(), NotebookId, InvariantConvert.ToInvariantString(Rank.Value), InvariantConvert.ToInvariantString(NoteId.Value)));
			// A null sort key is written as an empty field, which TryParse reads back as null.
			if (Sort == NoteSort.Reference)
				return NotesCoreUtility.EncodeToken(string.Join("~", Sort.ToString(), Filter, ReferenceSortKey == null ? "" : Convert.ToBase64String(ReferenceSortKey), InvariantConvert.ToInvariantString(NoteId.Value)));
			if (Sort == NoteSort.TextRange)
				return NotesCoreUtility.EncodeToken(string.Join("~", Sort.ToString(), Filter, TextRangeOffset == null ? "" : InvariantConvert.ToInvariantString(TextRangeOffset.Value), InvariantConvert.ToInvariantString(NoteId.Value)));

			// Reached only by a sort that has no layout here; the public factories only produce
			// handled sorts or Start and End.
			throw new InvalidOperationException("Unexpected note key.");
		}

		private NoteKey(
			bool isStart = false,
			bool isEnd = false,
			NoteSort? sort = null,
			string filter = null,
			string createdDate = null,
			string modifiedDate = null,
			string notebookId = null,
			long? rank = null,
			byte[] referenceSortKey = null,
			int? textRangeOffset = null,
			long? noteId = null)
		{
			IsStart = isStart;
			IsEnd = isEnd;
			Sort = sort;
			Filter = filter;
			CreatedDate = createdDate;
			ModifiedDate = modifiedDate;
			NotebookId = notebookId;
			Rank = rank;
			ReferenceSortKey = referenceSortKey;
			TextRangeOffset = textRangeOffset;
			NoteId = noteId;
		}

		/// <summary>
		/// Returns null instead of throwing so malformed input fails parsing the same way as other
		/// bad fields.
		/// </summary>
		private static byte[] TryParseBase64(string text)
		{
			try
			{
				return Convert.FromBase64String(text);
			}
			catch (FormatException)
			{
				return null;
			}
		}
	}
}
