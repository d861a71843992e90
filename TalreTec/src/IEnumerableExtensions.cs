/*
 * Sorts items by their IHasPriority value, lowest first; other items count as priority zero.
 */
namespace TalreTec;

using System.Collections.Generic;
using System.Linq;

public static class IEnumerableExtensions
{
    public static IEnumerable<TItem> OrderByPriority<TItem>(
        this IEnumerable<TItem> source)
    {
        return source.OrderBy(
            x => (x as IHasPriority)?.Priority ?? 0);
    }
}
