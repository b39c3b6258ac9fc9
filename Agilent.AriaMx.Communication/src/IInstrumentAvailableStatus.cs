using System.Net.Sockets;

namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// Availability of the instrument, with the client process and address.
    /// </summary>
    public interface IInstrumentAvailableStatus
    {
        #region Public Members

        /// <summary>
        /// Gets the server IP address.
        /// </summary>
        /// <value>
        /// The server IP address.
        /// </value>
        string ServerIPAddress { get; }

        /// <summary>
        /// Gets the client process ID.
        /// </summary>
        /// <value>
        /// The client process ID.
        /// </value>
        ushort ClientProcessID { get; }

        /// <summary>
        /// Gets the client IP address.
        /// </summary>
        /// <value>
        /// The client IP address.
        /// </value>
        string ClientIPAddress { get; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="IInstrumentAvailableStatus"/> is instrument available.
        /// </summary>
        /// <value>
        ///   <c>true</c> if instrument available; otherwise, <c>false</c>.
        /// </value>
        bool IsInstrumentAvailable { get; }

        #endregion Public Members
    }
}
