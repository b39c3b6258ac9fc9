/*
 * Experiment status flags plus the current ExperimentRunStatus, which unlike the flags can also be
 * set.
 */
namespace Agilent.AriaMx.Communication
{
    public interface IExperimentStatus
    {
        bool IsAquiringData { get; }
        bool IsDataAvailable { get; }
        bool IsPreRunWaiting { get; }
        bool IsRunPaused { get; }
        bool IsRunComplete { get; }
        ExperimentRunStatus CurrentExperimentRunStatus { get; set;}
    }
}
