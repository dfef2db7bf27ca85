// Stand-in for Facility.Core (an outside library that is not served here): comparisons of DTO data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Facility.Core
{
	/// <summary>
	/// Compares DTOs, lists and field values by value; null is equivalent only to null.
	/// </summary>
	public static class ServiceDataUtility
	{
		/// <summary>
		/// True if the DTOs are equivalent.
		/// </summary>
		public static bool AreEquivalentDtos<T>(T first, T second)
			where T : ServiceDto<T> =>
			first is null ? second is null : first.IsEquivalentTo(second);

		/// <summary>
		/// True if the lists have the same length and their items are equivalent in order.
		/// </summary>
		public static bool AreEquivalentArrays<T>(IReadOnlyList<T> first, IReadOnlyList<T> second, Func<T, T, bool> areEquivalent)
		{
			if (first is null || second is null)
				return first is null && second is null;
			return first.Count == second.Count && first.Zip(second).All(x => areEquivalent(x.First, x.Second));
		}

		/// <summary>
		/// True if the field values are equivalent: DTOs by their properties, JSON by its content,
		/// lists item by item, and anything else by equality.
		/// </summary>
		public static bool AreEquivalentFieldValues<T>(T first, T second) => AreEquivalentObjects(first, second);

		private static bool AreEquivalentObjects(object first, object second)
		{
			if (first is null || second is null)
				return first is null && second is null;
			if (first is JToken firstToken)
				return second is JToken secondToken && JToken.DeepEquals(firstToken, secondToken);
			if (first is string)
				return first.Equals(second);
			if (first is IEnumerable firstItems)
			{
				if (second is not IEnumerable secondItems)
					return false;
				var firstList = firstItems.Cast<object>().ToList();
				var secondList = secondItems.Cast<object>().ToList();
				return firstList.Count == secondList.Count && firstList.Zip(secondList).All(x => AreEquivalentObjects(x.First, x.Second));
			}

			var isEquivalentTo = first.GetType().GetMethod(nameof(ServiceDto<ServiceErrorDto>.IsEquivalentTo), new[] { first.GetType() });
			if (isEquivalentTo is not null)
				return first.GetType() == second.GetType() && (bool) isEquivalentTo.Invoke(first, new[] { second });
			return first.Equals(second);
		}
	}
}
