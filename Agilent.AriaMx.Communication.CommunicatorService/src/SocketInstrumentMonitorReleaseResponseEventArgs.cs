/*
 * Immutable event payload for one response, identified by ServerIPAddress, that carries two flags,
 * Release and Success. All three values are set only in the constructor, and no property has a
 * setter.
 */
using System;

namespace Agilent.AriaMx.Communication.CommunicatorService
{
    public class SocketInstrumentMonitorReleaseResponseEventArgs : EventArgs
    {

        private string m_serverIPAdd;
        private bool m_release;
        private bool m_success;

        /// <summary>
        /// Stores the arguments as given; neither flag is derived from the other.
        /// </summary>
        public SocketInstrumentMonitorReleaseResponseEventArgs(string serverIPAddress, bool release, bool success)
        {
            m_serverIPAdd = serverIPAddress;
            m_release = release;
            m_success = success;
        }

        public string ServerIPAddress
        {
            get { return m_serverIPAdd; }
        }

        public bool Release
        {
            get { return m_release; }
        }

        public bool Success
        {
            get { return m_success; }
        }
    }
}
