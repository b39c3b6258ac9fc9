/*
 * Baseline cycle ranges, plain and adaptive, stored per optical path in
 * IAnalysisCriteria.BaselineCorrectionData; CopyFrom takes another instance's values.
 */
namespace Agilent.AriaMx.Model.Analysis
{
    public interface IAnalysisCriteriaBaselineCorrectionData
    {
        bool IsComputed { get; }
        int StartCycle { get; set; }
        int EndCycle { get; set; }
        int AdaptiveStartCycle { get; set; }
        int AdaptiveEndCycle { get; set; }
        bool IsFromAnalysisTemplate { get; set; }

        void CopyFrom(IAnalysisCriteriaBaselineCorrectionData sourceData);
    }
}
