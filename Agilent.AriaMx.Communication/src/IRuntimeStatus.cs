
/*
 * Runtime status: settable remaining run time, experiment status and an instrument fault flag.
 */
namespace Agilent.AriaMx.Communication
{
    public interface IRuntimeStatus
    {
        int RemainingRunTime { get; set; }
        IExperimentStatus ExperimentStatus { get; }
        bool InstrumentFault { get; }
    }
}
