/*
 * Holds the parameters of a socket connection request: server IP, connection port, server MAC,
 * process ID and whether capture is wanted. Every value is set once in the constructor and is only
 * readable afterwards, so a request cannot change after it is built.
 */
using System;

namespace Agilent.AriaMx.QPCRSimulator
{
    public class ConnectToSocketRequest
    {
        private string m_serverIPAddress;
        private UInt16 m_connectionPort;
        private string m_serverMACAddress;
        private UInt16 m_processID;
        private bool m_withCapture;

        /// <summary>
        /// The process ID is 16-bit here, matching the ushort process IDs that CommunicationManager
        /// passes to the controller.
        /// </summary>
        public ConnectToSocketRequest(string serverIPAddress, UInt16 connectionPort, string serverMACAddress,
            UInt16 ProcessID, bool withcapture)
        {
            m_serverIPAddress = serverIPAddress;
            m_connectionPort = connectionPort;
            m_serverMACAddress = serverMACAddress;
            m_processID = ProcessID;
            m_withCapture = withcapture;
        }

        public string ServerIPAddresss
        {
            get { return m_serverIPAddress; }
        }

        public UInt16 ConnectionPort
        {
            get { return m_connectionPort; }
        }

        public string ServerMACAddress
        {
            get { return m_serverMACAddress; }
        }

        public ushort ProcessID
        {
            get { return m_processID; }
        }

        public bool WithCapture
        {
            get { return m_withCapture; }
        }
    }
}
