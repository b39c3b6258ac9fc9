/*
 * Stores dissociation curve results in two views that Set keeps in step: one map from a combined
 * plate, well and path key to a single result, and one map from the assigned dye name to the list
 * of results for that dye. Set also widens a running minimum and maximum fluorescence across every
 * curve it adds, and the constructor and Clear reset that range to NaN. Callers look results up by
 * position or by dye, ask for one curve's fluorescence range, optionally limited to a temperature
 * window, or check HasData. Dispose clears the maps and sets them to null, and afterwards only
 * Clear and Dispose cope with the null maps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.AriaMx.Math;

namespace Agilent.AriaMx.Model.Analysis.Results
{
    public abstract class DissociationAnalysisDataCollection : IDisposable
    {
        /// <summary>
        /// Holds, for each dye name, the results filed under that dye. Set removes older entries
        /// for a position before adding a new one, so one position appears in only one list.
        /// </summary>
        protected Dictionary<string, List<DissociationPlotsAnalysisData>> m_dissociationPlotsAnalysisDataByAssay;
        /// <summary>
        /// Keyed by AnalysisUtil.GetKey of plate, well and path, and holds the latest result Set
        /// stored for each position.
        /// </summary>
        protected Dictionary<int, DissociationPlotsAnalysisData> m_dissociationPlotsAnalysisDataByPlate;
        protected Dictionary<int, IDoubleVector> m_tmProducts;

        public DissociationAnalysisDataCollection()
        {
            // NaN means no curve has been seen yet, and Set takes the first curve's extremes when
            // it finds NaN here.
            ResetMinMaxFluorescence();
            m_dissociationPlotsAnalysisDataByAssay = new Dictionary<string, List<DissociationPlotsAnalysisData>>();
            m_dissociationPlotsAnalysisDataByPlate = new Dictionary<int, DissociationPlotsAnalysisData>();
            m_tmProducts = new Dictionary<int, IDoubleVector>();
        }

        public double MinimumFluorescence { get; protected set; }

        public double MaximumFluorescence { get; protected set; }

        public bool HasData
        {
            get
            {
                // Becomes true once Set stores any result, and Clear makes it false again.
                return m_dissociationPlotsAnalysisDataByPlate.Count > 0 || m_dissociationPlotsAnalysisDataByAssay.Count > 0;
            }
        }

        public void ResetMinMaxFluorescence()
        {
            MinimumFluorescence = double.NaN;
            MaximumFluorescence = double.NaN;
        }

        public void Clear()
        {
            // Each map is checked for null because Dispose calls Clear and then nulls the maps, so
            // a second Clear or Dispose still runs.
            if (m_dissociationPlotsAnalysisDataByPlate != null)
            {
                m_dissociationPlotsAnalysisDataByPlate.Clear();
            }
            if (m_dissociationPlotsAnalysisDataByAssay != null)
            {
                m_dissociationPlotsAnalysisDataByAssay.Clear();
            }
            if (m_tmProducts != null)
            {
                m_tmProducts.Clear();
            }
            ResetMinMaxFluorescence();
        }

        public DissociationPlotsAnalysisData Get(int plateIndex, int wellIndex, int pathIndex)
        {
            return Get(AnalysisUtil.GetKey(plateIndex, wellIndex, pathIndex));
        }

        public DissociationPlotsAnalysisData Get(int plateWellPathKey)
        {
            // Returns null rather than throwing when no result is stored for the key.
            if (m_dissociationPlotsAnalysisDataByPlate.ContainsKey(plateWellPathKey))
            {
                return m_dissociationPlotsAnalysisDataByPlate[plateWellPathKey];
            }
            else
            {
                return null;
            }
        }

        public DissociationPlotsAnalysisData[] Get(string assayName)
        {
            // Returns a new array copied from the dye's list, so changing it leaves the collection
            // unchanged. It returns null for a null or empty name or an unknown dye.
            if (!string.IsNullOrEmpty(assayName) && m_dissociationPlotsAnalysisDataByAssay.ContainsKey(assayName))
            {
                return m_dissociationPlotsAnalysisDataByAssay[assayName].ToArray();
            }
            else
            {
                return null;
            }
        }

        public bool ContainsKey(int plateIndex, int wellIndex, int pathIndex)
        {
            int key = AnalysisUtil.GetKey(plateIndex, wellIndex, pathIndex);
            return m_dissociationPlotsAnalysisDataByPlate.ContainsKey(key);
        }

        public void Set(DissociationPlotsAnalysisData data)
        {
            // A result without a dye name cannot be filed by dye, so it is dropped and neither map
            // changes.
            if (data == null || string.IsNullOrEmpty(data.AssignedDyeName))
            {
                return;
            }

            int plateWellPathKey = AnalysisUtil.GetKey(data.PlateIndex, data.WellIndex, data.PathIndex);

            List<DissociationPlotsAnalysisData> dissociationPlotsAnalysisDataList;
            string assayName = data.AssignedDyeName;
            if (!m_dissociationPlotsAnalysisDataByAssay.ContainsKey(assayName))
            {
                dissociationPlotsAnalysisDataList = new List<DissociationPlotsAnalysisData>();
                dissociationPlotsAnalysisDataList.Add(data);
                m_dissociationPlotsAnalysisDataByAssay.Add(assayName, dissociationPlotsAnalysisDataList);
            }
            else
            {
                dissociationPlotsAnalysisDataList = m_dissociationPlotsAnalysisDataByAssay[assayName];
                // Within the same dye list, an earlier entry for the same position is found by
                // comparing the three indexes and removed, so setting a position again does not
                // add a second entry.
                int removeIndex = -1;
                for (int i = 0; i < dissociationPlotsAnalysisDataList.Count; ++i)
                {
                    DissociationPlotsAnalysisData temp = dissociationPlotsAnalysisDataList[i];
                    if (temp.PlateIndex == data.PlateIndex && temp.WellIndex == data.WellIndex && temp.PathIndex == data.PathIndex)
                    {
                        removeIndex = i;
                        break;
                    }
                }
                if (removeIndex != -1)
                {
                    dissociationPlotsAnalysisDataList.RemoveAt(removeIndex);
                }
                dissociationPlotsAnalysisDataList.Add(data);
            }

            // A position is replaced here even when the earlier entry was filed under a different
            // dye. That earlier entry is also taken out of its old dye list.
            if (!m_dissociationPlotsAnalysisDataByPlate.ContainsKey(plateWellPathKey))
            {
                m_dissociationPlotsAnalysisDataByPlate.Add(plateWellPathKey, data);
            }
            else
            {
                DissociationPlotsAnalysisData previous = m_dissociationPlotsAnalysisDataByPlate[plateWellPathKey];
                // For example, suppose plate 0, well 3, path 1 was stored under dye B and is now
                // set under dye A. The loop removes the old object from B's list, A's list already
                // holds the new one, and the map entry is then overwritten. Remove matches the
                // previous object by reference.
                foreach (List<DissociationPlotsAnalysisData> otherList in m_dissociationPlotsAnalysisDataByAssay.Values)
                {
                    if (otherList != dissociationPlotsAnalysisDataList)
                    {
                        otherList.Remove(previous);
                    }
                }
                m_dissociationPlotsAnalysisDataByPlate[plateWellPathKey] = data;
            }

            // The running range only widens. An earlier range of 10 to 50 plus a curve from 5 to
            // 40 gives 5 to 50, and replacing a curve never shrinks the range until Clear or
            // ResetMinMaxFluorescence runs.
            if (data.CycleData.Count > 0)
            {
                double curMinFluorescence = data.CycleData.Min(p => p.Value.Fluorescence);
                double curMaxFluorescence = data.CycleData.Max(p => p.Value.Fluorescence);

                if (double.IsNaN(MinimumFluorescence) || MinimumFluorescence > curMinFluorescence)
                {
                    MinimumFluorescence = curMinFluorescence;
                }

                if (double.IsNaN(MaximumFluorescence) || MaximumFluorescence < curMaxFluorescence)
                {
                    MaximumFluorescence = curMaxFluorescence;
                }
            }
        }

        /// <summary>
        /// Gives the fluorescence range of one curve with NaN readings left out. Both outputs stay
        /// NaN when the position is unknown, has no points, or has only NaN readings.
        /// </summary>
        public void GetMinMaxFluorescence(int plateIndex, int wellIndex, int pathIndex, out double minFluorescence, out double maxFluorescence)
        {
            minFluorescence = double.NaN;
            maxFluorescence = double.NaN;
            DissociationPlotsAnalysisData data = Get(plateIndex, wellIndex, pathIndex);
            if (data != null && data.CycleData.Count > 0)
            {
                var cycleData = data.CycleData.Where(p => !double.IsNaN(p.Value.Fluorescence));
                if (cycleData.Count() > 0)
                {
                    minFluorescence = cycleData.Min(p => p.Value.Fluorescence);
                    maxFluorescence = cycleData.Max(p => p.Value.Fluorescence);
                }
            }
        }

        public void GetMinMaxFluorescence(int plateIndex, int wellIndex, int pathIndex, double minTemperature, double maxTemperature, out double minFluorescence, out double maxFluorescence)
        {
            // Equal bounds are treated as no temperature window, and the method falls back to the
            // whole-curve range.
            if (minTemperature == maxTemperature)
            {
                GetMinMaxFluorescence(plateIndex, wellIndex, pathIndex, out minFluorescence, out maxFluorescence);
                return;
            }
            minFluorescence = double.NaN;
            maxFluorescence = double.NaN;
            DissociationPlotsAnalysisData data = Get(plateIndex, wellIndex, pathIndex);
            if (data != null && data.CycleData.Count > 0)
            {
                // Both bounds are inclusive, so a window of 60 to 95 keeps points at exactly 60
                // and 95. A minimum above the maximum admits no point and leaves both outputs NaN.
                var cycleData = data.CycleData.Where(p => !double.IsNaN(p.Value.Fluorescence) && p.Value.Temperature >= minTemperature && p.Value.Temperature <= maxTemperature);
                if (cycleData.Count() > 0)
                {
                    minFluorescence = cycleData.Min(p => p.Value.Fluorescence);
                    maxFluorescence = cycleData.Max(p => p.Value.Fluorescence);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // When disposing is false nothing is done, since the maps hold only managed objects.
            if (disposing)
            {
                Clear();
                m_dissociationPlotsAnalysisDataByAssay = null;
                m_dissociationPlotsAnalysisDataByPlate = null;
                m_tmProducts = null;
            }
        }
    }

    /// <summary>
    /// Holds one curve's result for a position and dye. CycleData maps an int key to a temperature
    /// and fluorescence reading.
    /// </summary>
    public class DissociationPlotsAnalysisData : AnalysisResultDataWithDye

    {
        public Dictionary<int, CycleDataPoint> CycleData { get; set; }
    }
}
