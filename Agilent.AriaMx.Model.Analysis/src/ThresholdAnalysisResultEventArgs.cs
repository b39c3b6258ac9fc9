/*
 * Analysis result event arguments that add a flag asking for the threshold to be recalculated,
 * plus a target name.
 */
namespace Agilent.AriaMx.Model.Analysis
{
    public class ThresholdAnalysisResultEventArgs : AnalysisResultEventArgs
    {
        public ThresholdAnalysisResultEventArgs(AnalysisResultType analysisResultType)
            : base(analysisResultType)
        {}
	

        public ThresholdAnalysisResultEventArgs(AnalysisResultType analysisResultType, bool hasErrors, string errorMessage, bool recalculateThreshold)
            : base(analysisResultType, hasErrors, errorMessage)
        {
            RecalculcateThreshold = recalculateThreshold;
        }


	    public bool RecalculcateThreshold { get; set; }
        /// <summary>
        /// Neither constructor sets Target, so it stays null until assigned.
        /// </summary>
        public string Target { get; set; }
    }
}
