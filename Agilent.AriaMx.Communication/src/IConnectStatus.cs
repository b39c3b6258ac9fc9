using System.Net.Sockets;

namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// Result of connecting to the instrument's server endpoint.
    /// </summary>
    public interface IConnectStatus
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
        /// Gets the server port.
        /// </summary>
        /// <value>
        /// The server port.
        /// </value>
        ushort ServerPort { get; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="IConnectStatus"/> is connected.
        /// </summary>
        /// <value>
        ///   <c>true</c> if connected; otherwise, <c>false</c>.
        /// </value>
        bool Connected { get; }

        /// <summary>
        /// Gets the error.
        /// </summary>
        /// <value>
        /// The error.
        /// </value>
        int Error { get; }

        #endregion Public Members
    }
}
