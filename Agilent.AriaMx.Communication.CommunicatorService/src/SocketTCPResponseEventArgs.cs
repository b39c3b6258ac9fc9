/*
 * Event data carrying a server IP address, an FTP type number, a success flag and a list of raw
 * response messages. The constructor sets these once, and the class exposes them through read-only
 * properties.
 */
using System;
using System.Collections.Generic;

namespace Agilent.AriaMx.Communication.CommunicatorService
{
    public class SocketTCPResponseEventArgs : EventArgs
    {
        private string m_serverIPAddress;
        private int m_ftpType;
        private string m_userName;
        private bool m_success;
        private List <byte[]> m_responseMessage;

        public SocketTCPResponseEventArgs (string serverIPAddress, int FTPType, bool success, List<byte[]> responseMessage)
        {
            m_serverIPAddress = serverIPAddress;
            m_ftpType = FTPType;            
            m_success = success;
            // The list is stored by reference, so handlers and the code that raised the event
            // share the same list and its byte arrays.
            m_responseMessage = responseMessage;
        }
        public string ServerIPAddress
        {
            get { return m_serverIPAddress; }
        }

        public int FTPType
        {
            get { return m_ftpType; }
        }

        public string UserName
        {
            get { return m_userName; }
        }

        public bool Success
        {
            get { return m_success; }
        }

        public List<byte[]> ResponseMessage
        {
            get { return m_responseMessage; }
        }
    }
}
