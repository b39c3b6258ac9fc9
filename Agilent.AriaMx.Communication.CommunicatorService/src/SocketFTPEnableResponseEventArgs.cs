using System;
using Agilent.AriaMx.Communication;

namespace Agilent.AriaMx.Communication.CommunicatorService
{
    /// <summary>
    /// Data file availability response notification
    /// This event is triggered when the sdcard or NAS storage is ready to past the Run Data file to destination path
    /// </summary>

    public class SocketFTPEnableResponseEventArgs : EventArgs
    {
        string m_serverIPAddress="";        
        /// <summary>
        /// A raw code whose values are not defined in this class.
        /// </summary>
        int m_ftpType = 0;
        string m_userName = "";
        /// <summary>
        /// Has no initializer but is always set by the constructor.
        /// </summary>
        bool m_success;

        /// <summary>
        /// Takes no file path; it only reports whether the transfer was enabled and for which user
        /// and type.
        /// </summary>
        public SocketFTPEnableResponseEventArgs(string serverIPAddress, int FTPType, string userName,bool success)
        {
            m_serverIPAddress = serverIPAddress;
            m_ftpType = FTPType;
            m_userName = userName;
            m_success = success;
        }

        public string ServerIPAddress
        {
            get
            {
                return m_serverIPAddress;
            }
        }

        public int FTPType
        {
            get
            {
                return m_ftpType;
            }
        }

        public string UserName
        {
            get
            {
                return m_userName;
            }
        }

        public bool Success
        {
            get
            {
                return m_success;
            }
        }
    }
}
