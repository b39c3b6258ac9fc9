using System;
using System.Collections;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.Model.Analysis
{
    /// <summary>
    /// Data Structure that holds data for each plate
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class PlateDataSet<T>
    {
        #region Private Variables

        /// <summary>
        /// One flat table. Each value is keyed by a single int combining plate, well and path
        /// index.
        /// </summary>
        Hashtable m_listItems = new Hashtable();

        #endregion

        #region Indexers

        /// <summary>
        /// Get Set data for first plate
        /// </summary>
        /// <param name="wellIndex">Well index</param>
        /// <param name="pathIndex">Index of Data path</param>
        /// <returns>Returns data for the plate</returns>
        public T this[int wellIndex, int pathIndex]
        {
            get
            {
                // The two-index form always refers to plate 0.
                return this[0, wellIndex, pathIndex];
            }
            set
            {
                this[0, wellIndex, pathIndex] = value;
            }
        }

        /// <summary>
        /// Get Set data for the plate
        /// </summary>
        /// <param name="plateIndex">Index of the plate</param>
        /// <param name="wellIndex">Well index</param>
        /// <param name="pathIndex">Index of Data path</param>
        /// <returns>Returns data for the plate</returns>
        public T this[int plateIndex, int wellIndex, int pathIndex]
        {
            get
            {
                // A negative index reads as default(T), while the setter throws for the same
                // input.
                if(plateIndex<0 || wellIndex<0 || pathIndex<0)
                {
                    return default(T);
                }
                // Two different index triples must not produce the same key, or their values would
                // overwrite each other.
                int key = AnalysisUtil.GetKey(plateIndex,wellIndex, pathIndex);
                if (m_listItems.ContainsKey(key))
                {
                    return (T)m_listItems[key];
                }
                else
                {
                    return default(T);
                }
            }
            set
            {
                if (plateIndex < 0 || wellIndex < 0 || pathIndex < 0)
                {
                    throw new ArgumentException("Invalid Index");  
                }
                int key = AnalysisUtil.GetKey(plateIndex, wellIndex, pathIndex);
                if (m_listItems.ContainsKey(key))
                {
                    m_listItems[key] = value;
                }
                else
                {
                    m_listItems.Add(key, value);
                }
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Determines whether Well data is present for the given plate and index
        /// </summary>
        /// <param name="plateIndex">Index of the plate</param>
        /// <param name="wellIndex">Index of the well</param>
        /// <param name="pathIndex">Index of the data path</param>
        /// <returns>Returns whether well data is present for the given plate and index</returns>
        public bool HasValue(int plateIndex, int wellIndex, int pathIndex)
        {
            // There is no negative index check here, unlike in the indexer.
            return m_listItems.ContainsKey(AnalysisUtil.GetKey(plateIndex, wellIndex, pathIndex));
        }
        #endregion
    }
}
