/*
 * Holds a note's heading part as a sync item: external ID, creation time and author, kind, import
 * ID and trashed flag, each of which can be null.
 */
using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// The heading of a note.
	/// </summary>
	public sealed class NoteHeadingDto : ServiceDto<NoteHeadingDto>
	{
		public string ExternalId { get; set; }
		public string Created { get; set; }
		public string CreatedBy { get; set; }
		public NoteKind? NoteKind { get; set; }
		public string ImportId { get; set; }
		public bool? IsTrashed { get; set; }
	}
}
