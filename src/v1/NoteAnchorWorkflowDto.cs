using Facility.Core;

namespace Torbevex.NotesApi.v1
{
	/// <summary>
	/// A note anchor at a workflow response.
	/// </summary>
	public sealed class NoteAnchorWorkflowDto : ServiceDto<NoteAnchorWorkflowDto>
	{
		public string TemplateId { get; set; }
		public string WorkflowKey { get; set; }
		public string ResponseId { get; set; }
	}
}
