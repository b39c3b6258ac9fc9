/*
 * Sets up self-test analysis with the fluorescent probe protocol setup, so it gets the base chain
 * plus a standard curve result.
 */
using Agilent.AriaMx.Model.Analysis.Results;

using Agilent.AriaMx.ModelNew.PlateRun;

namespace Agilent.AriaMx.Model.Analysis.QuickstartAnalysis
{
    public class SelfTestAnalysis : PlateAnalysisBase
    {
        public SelfTestAnalysis(MultiPlateRunScreenSetModel multiPlateRunModel)
            : base(multiPlateRunModel)
        {
            this.AddAnalysisResults(Configuration.ProtocolType.QPCRFluorescentProbe);
        }
    }
}
