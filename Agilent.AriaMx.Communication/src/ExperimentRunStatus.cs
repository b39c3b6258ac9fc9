/*
 * Run states of an experiment; the members take the values 0 to 7 in the order listed.
 */
using System;

namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// Experiment Status 
    /// </summary>
    [Flags()]
    public enum ExperimentRunStatus
    {
        RunIdle,
        RunInProgress,
        RunPaused,
        PreRunWaiting,
        RunIncubate,
        RunStorage,
        RunComplete,
        RunAborted
    }
}
