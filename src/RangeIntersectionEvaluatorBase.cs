using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Libronix.Utility;

namespace Torbevex.NotesApi.Core
{
	/// <summary>
	/// Evaluator for the intersection of ranges. Since a prohibitively large number of checks comparing
	/// every range could be required just to determine intersecting ranges, what this class does is
	/// pre-calculate a list of start points and a list of end points. The lower bound on the number of
	/// comparisons becomes 2*log(N) + Intersections.
	/// </summary>
	/// <typeparam name="TRangeObject">The object containing the range</typeparam>
	/// <typeparam name="TRange">The range being checked</typeparam>
	/// <typeparam name="TRangeEndpoint">The two endpoints of the range</typeparam>
	internal abstract class RangeIntersectionEvaluatorBase<TRangeObject, TRange, TRangeEndpoint>
		where TRangeEndpoint : IComparable<TRangeEndpoint>
	{
		/// <summary>
		/// Gets the list of objects added to the range intersection evaluator
		/// </summary>
		public ReadOnlyCollection<TRangeObject> RangeObjects => m_listObjects;

		/// <summary>
		/// Finds objects whose range intersects with the given range
		/// </summary>
		/// <param name="range">The range to test for intersection</param>
		/// <returns>The objects whose range intersect with the given range</returns>
		public ReadOnlyCollection<TRangeObject> FindIntersecting(TRange range)
		{
			// An object intersects when it starts at or before the query end and ends at or after
			// the query start. Each half is found with one binary search.
			var startPoint = GetStartPoint(range);
			var endPoint = GetEndPoint(range);

			int nEndIndex;
			int nCompare = ListUtility.BinarySearchForKey(m_aRangeObjectStarts, endPoint, CompareToEndpoint, out nEndIndex);
			// This adjusts the search result to the last start at or before the end point. The
			// exact adjustment depends on what BinarySearchForKey returns in nCompare.
			nEndIndex += (nCompare - 1);

			HashSet<int> setEndIndexes = new HashSet<int>();
			// Every start up to that index qualifies because the array is sorted by start point.
			for ( ; nEndIndex >= 0; --nEndIndex)
			{
				setEndIndexes.Add(m_aRangeObjectStarts[nEndIndex].Index);
			}

			HashSet<int> setStartIndexes = new HashSet<int>();

			// nEndIndex is reused here to hold the first end at or after the start point.
			ListUtility.BinarySearchForKey(m_aRangeObjectEnds, startPoint, CompareToEndpoint, out nEndIndex);

			for (; nEndIndex < m_aRangeObjectEnds.Length; ++nEndIndex)
			{
				setStartIndexes.Add(m_aRangeObjectEnds[nEndIndex].Index);
			}

			// The objects left are those that satisfy both bounds. HashSet order is not defined,
			// so the result order is not defined either.
			setEndIndexes.IntersectWith(setStartIndexes);

			return GetObjectsFromIndexes(setEndIndexes);
		}

		protected abstract TRangeEndpoint GetStartPoint(TRange range);

		protected abstract TRangeEndpoint GetEndPoint(TRange range);

		protected RangeIntersectionEvaluatorBase(ReadOnlyCollection<TRangeObject> listRangeObjects, Func<TRangeObject, TRange> fnGetRangeObject)
		{
			if (listRangeObjects == null)
				throw new ArgumentNullException(nameof(listRangeObjects));
			if (fnGetRangeObject == null)
				throw new ArgumentNullException(nameof(fnGetRangeObject));

			// The collection is kept as given and indexed by position. The sorted arrays hold
			// those indexes, so the collection must not change after construction.
			m_listObjects = listRangeObjects;
			m_fnGetRangeObject = fnGetRangeObject;

			m_aRangeObjectStarts = new RangeObjectIndexWithEndpoint[m_listObjects.Count];
			m_aRangeObjectEnds = new RangeObjectIndexWithEndpoint[m_listObjects.Count];

			for (int i = 0; i < m_listObjects.Count; ++i)
			{
				var range = m_fnGetRangeObject(m_listObjects[i]);
				m_aRangeObjectStarts[i] = new RangeObjectIndexWithEndpoint(i, GetStartPoint(range));
				m_aRangeObjectEnds[i] = new RangeObjectIndexWithEndpoint(i, GetEndPoint(range));
			}

			var comparer = new EndpointComparer();
			// Both arrays are sorted by endpoint only. Ties keep no defined order, which is fine
			// because results come from set intersection.
			Array.Sort(m_aRangeObjectStarts, comparer);
			Array.Sort(m_aRangeObjectEnds, comparer);
		}

		ReadOnlyCollection<TRangeObject> GetObjectsFromIndexes(IEnumerable<int> listIndexes) => listIndexes.Select(index => m_listObjects[index]).ToList().AsReadOnly();

		static int CompareToEndpoint(RangeObjectIndexWithEndpoint withEndpoint, TRangeEndpoint endpoint) => withEndpoint.Endpoint.CompareTo(endpoint);

		[DebuggerDisplay("{Endpoint} [{Index}]")]
		struct RangeObjectIndexWithEndpoint
		{
			public RangeObjectIndexWithEndpoint(int nIndex, TRangeEndpoint endpoint)
			{
				Index = nIndex;
				Endpoint = endpoint;
			}

			public readonly int Index;
			public readonly TRangeEndpoint Endpoint;
		}

		sealed class EndpointComparer : IComparer<RangeObjectIndexWithEndpoint>
		{
			public int Compare(RangeObjectIndexWithEndpoint x, RangeObjectIndexWithEndpoint y) => x.Endpoint.CompareTo(y.Endpoint);
		}

		readonly ReadOnlyCollection<TRangeObject> m_listObjects;
		readonly Func<TRangeObject, TRange> m_fnGetRangeObject;
		readonly RangeObjectIndexWithEndpoint[] m_aRangeObjectStarts;
		readonly RangeObjectIndexWithEndpoint[] m_aRangeObjectEnds;
	}
}
