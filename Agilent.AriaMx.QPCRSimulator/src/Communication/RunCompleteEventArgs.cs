/*
 * Immutable event data that pairs a finished run's RunStatus with the instrument's IP address
 * string; both are fixed at construction and exposed read-only.
 */
using System;
using Agilent.AriaMx.QPCRSimulator.QPCR;


namespace Agilent.AriaMx.QPCRSimulator.Communication
{
    class RunCompleteEventArgs : EventArgs
    {
        private RunStatus m_runCompleteStatus;
        private string m_instrumentIPAddress;

        public RunCompleteEventArgs(RunStatus runCompleteStatus, string instrumentIPAddress)
        {
            m_runCompleteStatus = runCompleteStatus;
            m_instrumentIPAddress = instrumentIPAddress;
        }

        public RunStatus RunCompleteStatus
        {
            get { return m_runCompleteStatus; }
        }

        public string  InstrumentIPAddress
        {
            get { return m_instrumentIPAddress; }
        }
    }
}
