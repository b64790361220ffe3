/*
 * Splits a sequence into consecutive groups of at most maxItems items. For example, 7 items by 3
 * give groups of 3, 3 and 1.
 */
using System.Collections.Generic;
using System.Linq;

namespace CyteNix.Extensions
{
	public static class Extensions
	{
		public static IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> items, int maxItems)
		{
			return items.Select((item, inx) => new { item, inx })
						.GroupBy(x => x.inx / maxItems)
						.Select(g => g.Select(x => x.item));
		}
	}
}
