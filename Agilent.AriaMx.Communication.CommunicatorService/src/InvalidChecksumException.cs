using System;

namespace Agilent.AriaMx.Communication.CommunicatorService
{
    /// <summary>
    /// Exception that is thrown when checksum validation fails of the received data. 
    /// </summary>
    public class InvalidChecksumException : Exception
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">message shown when this exception is thrown</param>
        public InvalidChecksumException(string message)
            : base(message)
        {
        }
    }
}
