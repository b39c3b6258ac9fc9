/*
 * Event arguments that carry one analysis result; the parameterless constructor leaves
 * AnalysisResult null until it is assigned.
 */
using System;

namespace Agilent.AriaMx.Model.Analysis
{
    public class PlateAnalysisEventArgs : EventArgs
    {
        public PlateAnalysisEventArgs(){}

        public PlateAnalysisEventArgs(IAnalysisResult result)
        {
            AnalysisResult = result;
        }

        public IAnalysisResult AnalysisResult { get; set; }
    }
}
