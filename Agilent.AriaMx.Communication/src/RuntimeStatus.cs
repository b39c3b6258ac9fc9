/*
 * Holds one run-status snapshot from the instrument: remaining run time, experiment status, fault
 * flag and counts of CFR and non-CFR files. The constructor sets every value, and only the
 * remaining run time can change after that.
 */
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// Run status as reported by the instrument. Only the remaining run time can be changed after
    /// construction.
    /// </summary>
    public class RuntimeStatus : IRuntimeStatus
    {
        private int m_remainingTime;
        private bool m_instrumentFault;
        private ExperimentStatus m_experimentStatus;
        private int m_CFRFiles;
        private int m_NonCFRFiles;

        /// <summary>
        /// Callers passing arguments by position must follow this order, which differs from the
        /// field order above.
        /// </summary>
        public RuntimeStatus(int remainingRunTime, ExperimentStatus experimentstatus, bool instrumentFault, int CFRFiles, int nonCFRFiles)
        {
            m_remainingTime = remainingRunTime;
            m_experimentStatus = experimentstatus;
            m_instrumentFault = instrumentFault;
            m_CFRFiles = CFRFiles;
            m_NonCFRFiles = nonCFRFiles;
        }

        public int RemainingRunTime
        {
            get { return m_remainingTime; }
            // Lets the remaining run time be updated in place without building a new status
            // object.
            set { m_remainingTime = value; }
        }

        /// <summary>
        /// Exposes the stored object only through its IExperimentStatus interface.
        /// </summary>
        public IExperimentStatus ExperimentStatus
        {
            get { return m_experimentStatus; }
        }

        public bool InstrumentFault
        {
            get { return m_instrumentFault; }
        }

        public int CFRFiles
        {
            get { return m_CFRFiles; }
        }

        public int NonCFRFiles
        {
            get { return m_NonCFRFiles; }
        }
    }
}
