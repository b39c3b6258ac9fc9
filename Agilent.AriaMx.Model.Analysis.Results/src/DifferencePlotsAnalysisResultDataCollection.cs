/*
 * Gives each plate, well and path position a zygosity value by summing fluorescence over that
 * position's stored curve, read from the by-position map the base class fills through Set.
 */
using System.Linq;

namespace Agilent.AriaMx.Model.Analysis.Results
{
    public class DifferencePlotsAnalysisResultDataCollection : DissociationAnalysisDataCollection
    {
        public DifferencePlotsAnalysisResultDataCollection()
        {
        }

        public double GetZygosityValue(int plateIndex, int wellIndex, int pathIndex)
        {
            double zygosityValue = double.NaN;
            int key = AnalysisUtil.GetKey(plateIndex, wellIndex, pathIndex);
            if (m_dissociationPlotsAnalysisDataByPlate.ContainsKey(key))
            {
                var cycleData = m_dissociationPlotsAnalysisDataByPlate[key].CycleData;

                if (cycleData.Count > 0)
                {
                    // The result is the sum over every cycle point, so points of 1.5 and 2.0 give
                    // 3.5. It stays NaN when the position is absent or has no points, and a single
                    // NaN point makes the whole sum NaN.
                    zygosityValue = cycleData.Values.Sum(n => n.Fluorescence);
                }
            }
            return zygosityValue;
        }
    }
}
