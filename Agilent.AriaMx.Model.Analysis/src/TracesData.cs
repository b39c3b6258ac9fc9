/*
 * Pairs a data series color with an experiment name.
 */
using System.Xml.Serialization;

namespace Agilent.AriaMx.Model.Analysis
{
    public class TracesData
    {
        public string DataSeriesColor { get; set; }
        public string ExperimentName { get; set; }
    }
}
