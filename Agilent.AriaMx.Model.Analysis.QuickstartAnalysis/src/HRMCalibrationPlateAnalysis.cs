/*
 * Sets up analysis for HRM calibration plates, where the base chain is skipped and only melt curve
 * and difference plot results are added.
 */
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Model.Analysis.Results;


namespace Agilent.AriaMx.Model.Analysis.QuickstartAnalysis
{
    public class HRMCalibrationPlateAnalysis : PlateAnalysisBase
    {
        #region Public Methods

        public HRMCalibrationPlateAnalysis(MultiPlateRunScreenSetModel multiPlateRunModel)
            : base(multiPlateRunModel)
        {
            this.AddAnalysisResults(Configuration.ProtocolType.HRMCalibrationPlate);
        }

        #endregion
    }
}
