/*
 * Event argument types for analysis: one carries no data, and one carries the index of the plate
 * whose threshold fluorescence value changed.
 */
using System;

namespace Agilent.AriaMx.Model.Analysis
{
    public class IgnoreComputeAnalysisResultEventArgs : EventArgs
    {
        public IgnoreComputeAnalysisResultEventArgs()
        { }
    }
    public class ThresholdFluorescenceValueChangedEventArgs : EventArgs
    {
        public ThresholdFluorescenceValueChangedEventArgs(int plateIndex)
        {
            PlateIndex = plateIndex;
        }
        public int PlateIndex { get; set; }
    }
}
