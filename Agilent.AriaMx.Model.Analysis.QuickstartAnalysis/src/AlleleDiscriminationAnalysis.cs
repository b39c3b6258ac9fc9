/*
 * Sets up analysis for allele discrimination runs, choosing the extra results from the protocol of
 * the first plate in the run.
 */
using Agilent.AriaMx.Model.Analysis.Results;

using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.ExceptionHandling;
using Agilent.AriaMx.ModelNew.PlateRun;

namespace Agilent.AriaMx.Model.Analysis.QuickstartAnalysis
{
    public class AlleleDiscriminationAnalysis : PlateAnalysisBase
    {
        public AlleleDiscriminationAnalysis(MultiPlateRunScreenSetModel multiPlateRunModel)
            : base(multiPlateRunModel)
        {
            this.AddAnalysisResults(m_multiPlateRunModel[0].CurrentProtocolType);

            // Only protocols that add a scatter plot get this link, which gives the final call
            // result the same scatter plot instance that is held in the results dictionary.
            if (this.AnalysisResults.ContainsKey(AnalysisResultType.ScatterPlotAnalysisResult))
            {
                ((FinalCallAnalysisResult)AnalysisResults[AnalysisResultType.FinalCallAnalysisResult]).ScatterPlotAnalysisResult =
                    ((ScatterPlotAnalysisResult)AnalysisResults[AnalysisResultType.ScatterPlotAnalysisResult]);
            }
        }
    }
}
