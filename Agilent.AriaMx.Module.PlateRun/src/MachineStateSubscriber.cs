/*
 * Defines the run commands (start, stop, pause, resume) and the statuses by which a run can begin,
 * finish, abort, cancel priming or fail.
 */
namespace Agilent.AriaMx.Module.PlateRun
{
    public enum ExperimentOperation
    {
        Start,
        Stop,
        Pause,
        Resume
    }

    public enum RunStatus
    {
        /// <summary>
        /// Values are implicit from zero, so reordering members changes their integer values.
        /// </summary>
        RunStart,
        RunComplete,
        RunAbortedFromPC,
        RunAbortedFromInstrument,
        RunError,
        CancelPrimeAtInstrument,
        CancelPrimeAtPC,
        CancelPrimeByError,
        FailToDownload,
        ConnectionLost
    }
}
