using System.Collections.Generic;
using Libronix.Utility;

namespace Torbevex.NotesApi.Core
{
	/// <summary>
	/// Builds a milestones data instance.
	/// </summary>
	public sealed class MilestonesDataBuilder
	{
		/// <summary>
		/// Creates a milestone data builder instance.
		/// </summary>
		public MilestonesDataBuilder()
		{
			// Lists are kept per data type so that Build can create one evaluator for each type.
			m_referenceMilestones = new Dictionary<string, List<(int Offset, int Length, byte[] StartSortKey, byte[] PastEndSortKey, bool IsRange)>>();
			// The nested dictionaries group ranges by language and then by folded headword;
			// duplicate adds append another range rather than replacing one.
			m_headwordMilestones = new Dictionary<string, Dictionary<string, List<(int Offset, int Length)>>>();
		}

		/// <summary>
		/// Adds a reference milestone for the specified range of characters.
		/// </summary>
		public void AddReference(int offset, int length, string dataType, byte[] startSortKey, byte[] pastEndSortKey, bool isRange) => m_referenceMilestones.GetOrAddValue(dataType, () => new List<(int, int, byte[], byte[], bool)>()).Add((offset, length, startSortKey, pastEndSortKey, isRange));

		/// <summary>
		/// Adds a headword milestone for the specified range of characters.
		/// </summary>
		public void AddHeadword(int offset, int length, string language, string foldedHeadword) => m_headwordMilestones.GetOrAddValue(language, () => new Dictionary<string, List<(int, int)>>()).GetOrAddValue(foldedHeadword, () => new List<(int, int)>()).Add((offset, length));

		/// <summary>
		/// Returns the finished milestones data instance.
		/// </summary>
		public MilestonesData Build() => new MilestonesData(m_referenceMilestones, m_headwordMilestones);

		// key: data type, value: list of all reference milestone info
		readonly Dictionary<string, List<(int Offset, int Length, byte[] StartSortKey, byte[] PastEndSortKey, bool IsRange)>> m_referenceMilestones;

		// key: language, value: (key: folded headword, value: list of ranges)
		readonly Dictionary<string, Dictionary<string, List<(int Offset, int Length)>>> m_headwordMilestones;
	}
}
