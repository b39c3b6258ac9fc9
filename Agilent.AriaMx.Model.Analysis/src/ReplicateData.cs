using System.Collections.Generic;

namespace Agilent.AriaMx.Model.Analysis
{
    // RQ-ANL-009.d: ReplicateDataSet is a dictionary with the replicate index as a key, and with values of type T.
    public class ReplicateData<T> : Dictionary<int, T>
    {
        /// <summary>
        /// Unlike the base dictionary, reading a missing replicate index returns default(T) instead
        /// of throwing, and setting a value adds or replaces it.
        /// </summary>
        public new T this[int replicateIndex]
        {
            get
            {
                if (ContainsKey(replicateIndex))
                {
                    return base[replicateIndex];
                }

                return default(T);
            }

            set
            {
                if (ContainsKey(replicateIndex))
                {
                    base[replicateIndex] = value;
                }
                else
                {
                    Add(replicateIndex, value);
                }
            }
        }
    }
}
