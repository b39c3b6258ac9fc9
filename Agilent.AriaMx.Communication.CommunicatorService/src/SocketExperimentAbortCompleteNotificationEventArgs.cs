/*
 * Carries the outcome of a finished instrument abort to event subscribers: which instrument, what
 * kind of abort, and whether run data is discarded. The constructor sets all three values and the
 * getters only read them back.
 */
using System;

namespace Agilent.AriaMx.Communication.CommunicatorService
{
    /// <summary>
    /// Calls when the instrument aborts are complete(either On error, or manually
    /// </summary>
    public class SocketExperimentAbortCompleteNotificationEventArgs : EventArgs
    {
        string m_instrumentIPAddress = "";
        /// <summary>
        /// This default instance is always replaced by the constructor argument, since the class
        /// has only the one constructor.
        /// </summary>
        AbortType m_abortType = new AbortType();
        bool m_isDiscardData = false;

        public SocketExperimentAbortCompleteNotificationEventArgs(string instrumentIPAdress, AbortType abortType, bool isDiscardData)
        {
            m_instrumentIPAddress = instrumentIPAdress;
            m_abortType = abortType;
            m_isDiscardData = isDiscardData;
        }

        public string InstrumentIPAddress
        {
            get
            {
                return m_instrumentIPAddress;
            }
        }
        public AbortType AbortType
        {
            get
            {
                return m_abortType;
            }
        }
        public bool IsDiscardData
        {
            get {
                return m_isDiscardData;
            }
        }
    }
}
