using System.Collections.Generic;

namespace Agilent.AriaMx.Model.Analysis
{
    /// <summary>
    /// Represents a collection of replicate data for all dyes in a curve group
    /// </summary>
    /// <typeparam name="T">double or RawData</typeparam>
    public class DyeReplicateDataSet<T> : Dictionary<string, ReplicateData<T>>
    {
        /// <summary>
        /// The getter inserts an empty ReplicateData for a new dye, so reading creates entries. The
        /// setter is an insert-or-replace, equivalent to the base indexer's set.
        /// </summary>
        public new ReplicateData<T> this[string dyeName]
        {
            get
            {
                if (!ContainsKey(dyeName))
                    base.Add(dyeName, new ReplicateData<T>());
                return base[dyeName];
            }

            set
            {
                if (!ContainsKey(dyeName))
                {
                    base.Add(dyeName, value);
                }
                else
                {
                    base[dyeName] = value;
                }
            }
        }
    }
}
