/*
 * Holds how and why an experiment stopped as two strings, both starting empty; Experiment
 * serializes it under its Status element.
 */
namespace Agilent.AriaMx.ModelNew.PlateRun
{
    public class ExperimentStopStatus
    {
        #region Constructor
        public ExperimentStopStatus()
        {
            StopStatus = string.Empty;
            StopReason = string.Empty;
        }
        #endregion

        #region Properties
        public string StopStatus { get; set; }
        public string StopReason { get; set; }
        #endregion
    }
}
