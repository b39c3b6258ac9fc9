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
        /// Check if ICollection of T[] first is identical to ICollection of T[] second
        /// </summary>
        /// <typeparam name="T">Type of elements in collection</typeparam>
        /// <param name="first">ICollection of T[] first</param>
        /// <param name="second">ICollection of T[] second</param>
        /// <returns>True if both collection are identical, otherwise False</returns>
        public static bool Execute<T>(ICollection<T> first, ICollection<T> second)
        {
            // The comparison ignores order and treats the contents as sets. {1,1,2} and {1,2,2}
            // count as equal because the counts match and Except drops duplicates.
            return first.Count() == second.Count() && first.Except(second).Count() == 0 && second.Except(first).Count() == 0;
        }
    }
}
