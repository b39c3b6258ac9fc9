using System.Collections.Generic;
using System.Linq;

namespace Agilent.AriaMx.Module.PlateSetup.Behaviours
{
    /// <summary>
    /// This class used to check if 2 collections are identical or equal
    /// </summary>
    public static class CollectionComparer
    {
        /// <summary>
        /// Check if ICollection of T[] foo is identical to ICollection of T[] bar
        /// </summary>
        /// <typeparam name="T">Type of elements in collection</typeparam>
        /// <param name="foo">ICollection of T[] foo</param>
        /// <param name="bar">ICollection of T[] bar</param>
        /// <returns>True if both collection are identical, otherwise False</returns>
        public static bool Execute<T>(ICollection<T> foo, ICollection<T> bar)
        {
            // The comparison ignores order and treats the contents as sets. {1,1,2} and {1,2,2}
            // count as equal because the counts match and Except drops duplicates.
            return foo.Count() == bar.Count() && foo.Except(bar).Count() == 0 && bar.Except(foo).Count() == 0;
        }
    }
}
