/*
 * Snapshot of an experiment's state built from a run status value and four flags. Only the run
 * status can change after construction, through CurrentExperimentRunStatus; the acquiring, data
 * available, door closed and pause commanded flags stay as passed in. IsPreRunWaiting, IsRunPaused
 * and IsRunComplete are derived from the run status at each read, so setting a new status changes
 * their answers at once.
 */
namespace Agilent.AriaMx.Communication {

    public class ExperimentStatus : IExperimentStatus {
        private ExperimentRunStatus m_experimentRunStatus;
        private bool m_aquiringData;
        private bool m_dataAvalable;
        private bool m_accessDoorClosed;
        private bool m_pauseRunCommanded;

        public ExperimentStatus(ExperimentRunStatus experimentRunStatus, bool aquiringData, bool dataAvalable, bool accessDoorClosed, bool pauseRunCommanded) {
            m_experimentRunStatus = experimentRunStatus;
            m_aquiringData = aquiringData;
            m_dataAvalable = dataAvalable;
            m_accessDoorClosed = accessDoorClosed;
            m_pauseRunCommanded = pauseRunCommanded;
        }

        public ExperimentRunStatus CurrentExperimentRunStatus {
            get {
                return m_experimentRunStatus;
            }
            set {
                m_experimentRunStatus = value;
            }
        }

        public bool IsAquiringData {
            get {
                return m_aquiringData;
            }
        }

        public bool IsDataAvailable {
            get {
                return m_dataAvalable;
            }
        }

        public bool IsPreRunWaiting {
            get {
                // Uses ==, so this is true only when the status is exactly PreRunWaiting; for
                // example, after CurrentExperimentRunStatus is set to RunPaused this turns false
                // and IsRunPaused turns true.
                return (m_experimentRunStatus == ExperimentRunStatus.PreRunWaiting);
            }
        }

        public bool IsRunPaused {
            get {
                return (m_experimentRunStatus == ExperimentRunStatus.RunPaused);
            }
        }

        /// <summary>
        /// Like the checks above, this needs an exact match with RunComplete, since other run
        /// status values can contain its bits.
        /// </summary>
        public bool IsRunComplete {
            get {
                return (m_experimentRunStatus == ExperimentRunStatus.RunComplete);
            }
        }
    }
}
