/*
 * Enumerates the states an instrument can report; None comes first, so it is the enum's default
 * value.
 */
namespace Agilent.AriaMx.Module.Communication
{
    public enum InstrumentStatus
    {
        None,
        Waiting,
        AvailableForRun,
        RunningBy,
        Error,
        HardwareInitializing,
        NotFound,
        MonitorBy,
        NotCompatible,
        QualificationCalibrationDiagnostic
    }
}
