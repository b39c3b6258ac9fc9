/*
 * Sets up analysis for comparative quantitation runs, adding relative quantity, error bars and
 * melt curve results on top of the base chain.
 */
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Model.Analysis.Results;

namespace Agilent.AriaMx.Model.Analysis.QuickstartAnalysis
{
    public class ComparativeQuantitationAnalysis : PlateAnalysisBase
    {
        public ComparativeQuantitationAnalysis(MultiPlateRunScreenSetModel multiPlateRunModel)
            : base(multiPlateRunModel)
        {
            this.AddAnalysisResults(Configuration.ProtocolType.ComparativeQuantitation);
        }
    }
}
