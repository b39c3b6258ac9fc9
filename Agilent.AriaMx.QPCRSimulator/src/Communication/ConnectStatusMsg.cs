/*
 * Immutable reply to a connect or disconnect request, carrying the server IP, the port and a
 * success flag; all three are fixed in the constructor and read-only afterwards, and
 * CommunicationManager always passes true.
 */
using System;

namespace Agilent.AriaMx.QPCRSimulator.Communication
{
    internal class ConnectStatusMsg : IConnectStatusMsg
    {
        private UInt16 m_serverPort;
        private string m_serverIPAddress;
        private bool m_success;

        public ConnectStatusMsg(string serverIPAddress, UInt16 serverPort, bool success)
        {
            m_serverPort = serverPort;
            m_serverIPAddress = serverIPAddress;
            m_success = success;
        }

        public string ServerIPAddress
        {
            get { return m_serverIPAddress; }
        }

        public UInt16 ServerPort
        {
            get { return m_serverPort; }
        }

        public bool Success
        {
            get { return m_success; }
        }
    }
}
