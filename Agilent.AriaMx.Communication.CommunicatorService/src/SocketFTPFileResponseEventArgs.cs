using System;

namespace Agilent.AriaMx.Communication.CommunicatorService
{
    /// <summary>
    /// Data file availability response notification
    /// This event is triggered when the sdcard or NAS storage is ready to past the Run Data file to destination path
    /// </summary>

    public class SocketFTPFileResponseEventArgs : EventArgs
    {
        string m_serverIPAddress = "";
        string m_filePath = "";
        /// <summary>
        /// FileStatus and RequestType are raw codes. Their meanings are not defined in this class.
        /// </summary>
        int m_fileStatus = 0;
        int m_requestType = 0;

        /// <summary>
        /// The serverIPAddress argument is exposed as InstrumentIPAddress, so both names carry the
        /// same value.
        /// </summary>
        public SocketFTPFileResponseEventArgs(string serverIPAddress, string filePath, int fileStatus, int requestType)
        {
            m_serverIPAddress = serverIPAddress;
            m_filePath = filePath;
            m_fileStatus = fileStatus;
            m_requestType = requestType;
        }

        /// <summary>
        /// Instrument Server IP address
        /// </summary>

        public string InstrumentIPAddress
        {
            get
            {
                return m_serverIPAddress;
            }
        }

        /// <summary>
        /// File path and name in the SDCard
        /// </summary>

        public string FilePath
        {
            // The path is returned exactly as passed, with no normalisation.
            get
            {
                return m_filePath;
            }
        }

        /// <summary>
        /// response received for ensuring the status of the file and the file is right
        /// </summary>

        public int FileStatus
        {
            get
            {
                return m_fileStatus;
            }
        }

        public int RequestType
        {
            get {
                return m_requestType;
            }
        }
    }
}
