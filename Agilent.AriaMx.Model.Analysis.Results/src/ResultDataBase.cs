/*
 * Defines the result records the dissociation collections store, built up by inheritance: a plate
 * index, then well and path indexes, then an assigned dye name, plus temperature and fluorescence
 * points.
 */
using System;

namespace Agilent.AriaMx.Model.Analysis.Results
{
    public class ResultDataBase
    {
        private int m_plateIndex;
        public int PlateIndex
        {
            get
            {
                return m_plateIndex;
            }

            set
            {
                // Only negative values are rejected, so zero is a valid plate index. Well and path
                // indexes have no such check.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("Plate index must greater than 0.");
                }

                m_plateIndex = value;
            }
        }
    }

    public class AnalysisResultData : ResultDataBase
    {
        public int WellIndex
        {
            get;
            set;
        }

        public int PathIndex
        {
            get;
            set;
        }
    }

    public class AnalysisResultDataWithDye : AnalysisResultData
    {
        public string AssignedDyeName
        {
            get;
            set;
        }
    }

    public class CycleDataPoint
    {
        public double Temperature { get; set; }

        public double Fluorescence { get; set; }
    }
}
