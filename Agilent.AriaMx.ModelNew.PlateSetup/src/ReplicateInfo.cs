using System.Collections;

using Agilent.AriaMx.Math;

namespace Agilent.AriaMx.ModelNew.PlateSetup
{
    /// <summary>
    /// Well indexes keyed by replicate index
    /// </summary>
    public class ReplicateInfo
    {
        #region Fields
        /// <summary>
        /// The keys are boxed ints, so the indexer and ContainsKey must be given int keys; a long
        /// or a string with the same value never matches.
        /// </summary>
        private Hashtable replicateInfo;
        #endregion

        #region Constructor
        public ReplicateInfo()
        {
            replicateInfo = new Hashtable();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Number of replicate indexes
        /// </summary>
        public int Count
        {
            get { return replicateInfo.Count; }
        }

        /// <summary>
        /// Well indexes for the specified replicate index
        /// </summary>
        public IntegerVector this[int replicateIndex]
        {
            // Returns null when the replicate index is absent; the Hashtable indexer does not
            // throw.
            get { return (IntegerVector)replicateInfo[replicateIndex]; }
            set { replicateInfo[replicateIndex] = value; }
        }

        /// <summary>
        /// All replicate indexes
        /// </summary>
        public ICollection ReplicateIndexes
        {
            get { return replicateInfo.Keys; }
        }

        #endregion

        #region Methods

        public void Add(int key, IntegerVector value)
        {
            // Add throws on a duplicate replicate index, while the indexer setter replaces the
            // existing entry.
            replicateInfo.Add(key, value);
        }

        public bool ContainsKey(object key)
        {
            return replicateInfo.ContainsKey(key);
        }

        #endregion
    }
}
