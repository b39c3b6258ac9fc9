/*
 * Defines the payloads used by the plate run module. RunStatusChangedEventArgs carries a run
 * status, a discard-data flag and an IP address, all fixed in its constructor and read-only
 * afterwards. StartStopExperimentEvent is a Prism CompositePresentationEvent whose payload is a
 * PlateRunState, and PlateRunModule is an empty class.
 */
using Microsoft.Practices.Prism.Events;

using Agilent.AriaMx.ModelNew.PlateRun;

namespace Agilent.AriaMx.Module.PlateRun
{
    /// <summary>
    /// RunStatusChangedEventArgs
    /// </summary>
    public class RunStatusChangedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Each value is set here once; the private setters leave no other way to change them.
        /// </summary>
        public RunStatusChangedEventArgs(RunStatus runStatus,
                bool discardData, string ipAddress)
        {
            ChangedRunStatus = runStatus;
            DiscardData = discardData;
            IPAddress = ipAddress;
        }

        public RunStatus ChangedRunStatus
        {
            get;
            private set;
        }

        public bool DiscardData
        {
            get;
            private set;
        }

        public string IPAddress
        {
            get;
            private set;
        }
    }

    public class PlateRunModule
    {
        public PlateRunModule()
        {
            
        }
    }

    public class StartStopExperimentEvent
        : CompositePresentationEvent<PlateRunState>
    {
        public StartStopExperimentEvent()
        {
        }
    }

}
