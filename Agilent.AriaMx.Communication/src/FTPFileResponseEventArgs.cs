using System;

namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// Event args class that stores the instrument file send response information.
    /// </summary>
    public class FTPFileResponseEventArgs : EventArgs
    {
        /// <summary>
        /// FileStatus is passed through as a raw integer code with no validation.
        /// </summary>
        public FTPFileResponseEventArgs(string serverIPAddress, string filePath, int fileStatus)
        {
            InstrumentIPAddress = serverIPAddress;
            FilePath = filePath;
            FileStatus = fileStatus;
        }

        public string InstrumentIPAddress { get; private set; }
        public string FilePath { get; private set; }
        public int FileStatus { get; private set; }
    }
}
