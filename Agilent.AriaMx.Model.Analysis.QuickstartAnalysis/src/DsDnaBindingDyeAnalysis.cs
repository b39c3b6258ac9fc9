/*
 * Sets up analysis for dsDNA binding dye qPCR runs, adding a standard curve and melt curve results
 * to the base chain.
 */
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.ModelNew.PlateRun;

namespace Agilent.AriaMx.Model.Analysis.QuickstartAnalysis
{
    public class DsDnaBindingDyeAnalysis : PlateAnalysisBase
    {
        public DsDnaBindingDyeAnalysis(MultiPlateRunScreenSetModel multiPlateRunScreenSetModel)
            : base(multiPlateRunScreenSetModel)
        {
            this.AddAnalysisResults(Configuration.ProtocolType.QPCRdsDNABindingDye);
        }
    }
}
