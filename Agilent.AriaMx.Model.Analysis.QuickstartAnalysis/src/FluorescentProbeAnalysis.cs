/*
 * Sets up analysis for fluorescent probe qPCR runs; on top of the base chain it adds only a
 * standard curve, with no melt curve.
 */
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.ModelNew.PlateRun;

namespace Agilent.AriaMx.Model.Analysis.QuickstartAnalysis
{
    public class FluorescentProbeAnalysis : PlateAnalysisBase
    {
        #region Public Methods

        public FluorescentProbeAnalysis(MultiPlateRunScreenSetModel multiPlateRunModel)
            : base(multiPlateRunModel)
        {
            this.AddAnalysisResults(Configuration.ProtocolType.QPCRFluorescentProbe);
        }

        #endregion
    }
}
