/*
 * Read-only experiment fault flags covering thermal profile, motion control, LED excitation, file
 * storage and data range.
 */
namespace Agilent.AriaMx.Communication
{
    public interface IExperimentErrorStatus
    {
        bool ThermalProfileFault { get; }
        bool MotionControlFault { get; }
        bool LEDExcitationFault { get; }
        bool FileStorageFault { get; }
        bool DataRangeFault { get; }
    }
}
