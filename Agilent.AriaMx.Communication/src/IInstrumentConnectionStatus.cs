using System.Net.Sockets;

namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// Connection state of one client connection on the instrument.
    /// </summary>
    public interface IInstrumentConnectionStatus
    {
        #region Public Members

        /// <summary>
        /// Gets the connection num.
        /// </summary>
        /// <value>
        /// The connection num.
        /// </value>
        int ConnectionNum { get; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="IInstrumentConnectionStatus"/> is connected.
        /// </summary>
        /// <value>
        ///   <c>true</c> if connected; otherwise, <c>false</c>.
        /// </value>
        bool Connected { get; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="IInstrumentConnectionStatus"/> is active.
        /// </summary>
        /// <value>
        ///   <c>true</c> if active; otherwise, <c>false</c>.
        /// </value>
        bool Active { get; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="IInstrumentConnectionStatus"/> is captured.
        /// </summary>
        /// <value>
        ///   <c>true</c> if captured; otherwise, <c>false</c>.
        /// </value>
        bool Captured { get; }

        /// <summary>
        /// Gets the client IP address.
        /// </summary>
        /// <value>
        /// The client IP address.
        /// </value>
        string ClientIPAddress { get; }

        /// <summary>
        /// Gets the client process ID.
        /// </summary>
        /// <value>
        /// The client process ID.
        /// </value>
        int ProcessID { get; }

        /// <summary>
        /// Gets the client mac address.
        /// </summary>
        /// <value>
        /// The client mac address.
        /// </value>
        string ClientMacAddress { get; }

        #endregion Public Methods
    }
}
