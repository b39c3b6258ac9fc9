/*
 * Groups a sequence into a tree with one level per selector. Each node carries its key, its item
 * count, its items and the subgroups for the next level.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Agilent.AriaMx.Module.Reports
{
    public static class GenericEnumerableExtensions
    {
        public static IEnumerable<GroupResult> GroupByMany<TElement>(this IEnumerable<TElement> elements, params Func<TElement, object>[] groupSelectors)
        {
            // With no selectors left the result is null, so the deepest groups have null
            // SubGroups. For example, two selectors give two levels, and the second level's
            // SubGroups are null.
            if (groupSelectors.Length > 0)
            {
                var selector = groupSelectors.First();

                //reduce the list recursively until zero
                var nextSelectors = groupSelectors.Skip(1).ToArray();
                // Select is deferred, so the grouping and the nested calls run only when the
                // results are enumerated.
                return
                    elements.GroupBy(selector).Select(
                    g => new GroupResult
                    {
                        Key = g.Key,
                        Count = g.Count(),
                        Items = g,
                        SubGroups = g.GroupByMany(nextSelectors)
                    });
            }
            else
                return null;
        }
    }
}
