using Microsoft.Practices.Prism.Events;
using System.Collections.Generic;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Category of data for population distribution result.
    /// </summary>
    public struct PopulationDistributionResultData
    {
        /// <summary>
        /// Get or set string result.
        /// </summary>
        public string Result { get; set; }

        /// <summary>
        /// Get or set distinct percentage.
        /// </summary>
        public double DistinctPercentage { get; set; }
    }


    /// <summary>
    /// The string key tells which screen or plot the result is for.
    /// </summary>
    public class UpdatePopulationDistributionResultEvent : CompositePresentationEvent<KeyValuePair<string, PopulationDistributionResultData>>
    {
    }
}
