using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Agilent.AriaMx.Module.Reports
{
    /// <summary>
    /// A grouping record with optional nesting. Count is set independently of Items, so nothing
    /// keeps the two in agreement.
    /// </summary>
    public class GroupResult
    {
        /// <summary>
        /// key for this group
        /// </summary>
        public object Key { get; set; }

        /// <summary>
        /// the count of items in this group (not including subgroups)
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// the items of this group
        /// </summary>
        public IEnumerable Items { get; set; }

        /// <summary>
        /// the subgroups
        /// </summary>
        public IEnumerable<GroupResult> SubGroups { get; set; }

        /// <summary>
        /// overridden method for easier debugging
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Shows the key and count, e.g. "A (3)". A null key gives an empty key part, " (3)".
            return string.Format("{0} ({1})", this.Key, this.Count);
        }
    }
}
