/*
 * Sets up analysis for instrument qualification test runs with the fluorescent probe protocol
 * setup: the base chain plus a standard curve result.
 */
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.ModelNew.PlateRun;

namespace Agilent.AriaMx.Model.Analysis.QuickstartAnalysis
{
    public class InstrumentQualificationTestAnalysis : PlateAnalysisBase
    {
        public InstrumentQualificationTestAnalysis(MultiPlateRunScreenSetModel multiPlateRunModel)
            : base(multiPlateRunModel)
        {
            this.AddAnalysisResults(Configuration.ProtocolType.QPCRFluorescentProbe);
        }
    }
}
