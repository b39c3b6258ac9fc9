/*
 * Stores analysis data vectors per plate, well and path, plus a collection that keys them by an
 * int built by AnalysisUtil.GetKey from those three indices. The collection's indexer is the
 * single route for adding, replacing and removing entries: assigning null removes an entry, and
 * any other value must carry the same indices it is stored under. Both classes offer Clone. The
 * collection's clone copies each entry's vector into a new DataDoubleVector and re-inserts it
 * through the indexer, so the copy shares no vectors with the original.
 */
using System;
using System.Collections.Generic;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;

namespace Agilent.AriaMx.Model.Analysis.Results
{
    public class WellAnalysisResultData : AnalysisResultDataWithDye
    {
        public WellAnalysisResultData() : base() 
        {
        }

        /// <summary>
        /// Sets the inherited index and dye properties; the vector reference is stored as passed,
        /// not copied.
        /// </summary>
        public WellAnalysisResultData(int plateIndex, int wellIndex, int pathIndex, string assignedDyeName, IDataDoubleVector value) 
        {
            this.PlateIndex = plateIndex;
            this.WellIndex = wellIndex;
            this.PathIndex = pathIndex;
            this.AssignedDyeName = assignedDyeName;
            this.Data = value;
        }

        public IDataDoubleVector Data
        {
            get;
            set;
        }

        public WellAnalysisResultData Clone()
        {
            // A null Data stays null in the clone; otherwise values are copied one by one in
            // enumeration order.
            DataDoubleVector data = null;
            if (this.Data != null)
            {
                data = new DataDoubleVector();
                foreach (double value in this.Data)
                {
                    data.Add(value);
                }
            }

            return new WellAnalysisResultData(this.PlateIndex, this.WellIndex, this.PathIndex, this.AssignedDyeName, data);
        }
    }

    public class WellAnalysisResultDataCollection
    {
        public WellAnalysisResultDataCollection()
        {
            m_wellAnalysisResultDataList = new Dictionary<int, WellAnalysisResultData>();
        }

        public bool HasData
        {
            get
            {
                return m_wellAnalysisResultDataList.Count > 0;
            }
        }

        public WellAnalysisResultData this[int plateIndex, int wellIndex, int pathIndex] 
        {
            set 
            {
                // Assigning null removes the entry, so the dictionary never holds null values;
                // removing an absent key simply does nothing.
                if (value == null)
                {
                    int key = AnalysisUtil.GetKey(plateIndex, wellIndex, pathIndex);
                    m_wellAnalysisResultDataList.Remove(key);
                    return;
                }

                // The value's own indices must match the indexer arguments, e.g. this[0, 5, 1] =
                // data with WellIndex 4 throws, which keeps each key consistent with its entry.
                if (plateIndex != value.PlateIndex || wellIndex != value.WellIndex || pathIndex != value.PathIndex)
                    throw new ArgumentException("Value of one of the member variable of WellAnalysisResultData object is invalid");

                int tKey = AnalysisUtil.GetKey(plateIndex, wellIndex, pathIndex);

                // Adds or replaces, so assigning twice to the same indices keeps the later value.
                if (m_wellAnalysisResultDataList.ContainsKey(tKey))
                    m_wellAnalysisResultDataList[tKey] = value;
                else
                    m_wellAnalysisResultDataList.Add(tKey, value);
            }

            get
            {
                int tKey = AnalysisUtil.GetKey(plateIndex, wellIndex, pathIndex);

                // A missing entry yields null rather than throwing.
                return m_wellAnalysisResultDataList.ContainsKey(tKey) ? m_wellAnalysisResultDataList[tKey] : null;
            }
        }

        public void Clear()
        {
            m_wellAnalysisResultDataList.Clear();
        }

        public WellAnalysisResultDataCollection Clone()
        {
            WellAnalysisResultDataCollection wellAnalysisResultDataCollection = new WellAnalysisResultDataCollection();

            WellAnalysisResultData wellAnalysisResultData, wellAnalysisResultDataClone;
            foreach (int key in m_wellAnalysisResultDataList.Keys)
            {
                wellAnalysisResultData = m_wellAnalysisResultDataList[key];

                // Stored entries are never null because the setter removes on null, so a clone is
                // always produced here.
                wellAnalysisResultDataClone = null;
                if (wellAnalysisResultData != null)
                {
                    wellAnalysisResultDataClone = wellAnalysisResultData.Clone();
                }

                wellAnalysisResultDataCollection[wellAnalysisResultDataClone.PlateIndex, 
                    wellAnalysisResultDataClone.WellIndex, wellAnalysisResultDataClone.PathIndex] = wellAnalysisResultDataClone;
            }

            return wellAnalysisResultDataCollection;
        }

        private Dictionary<int, WellAnalysisResultData> m_wellAnalysisResultDataList;
    }
}
