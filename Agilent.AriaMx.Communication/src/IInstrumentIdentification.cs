using System.Net.Sockets;

namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// Identity and network settings of one instrument.
    /// </summary>
    public interface IInstrumentIdentification
    {
        #region Public Members

        /// <summary>
        /// Gets the name of the instrument.
        /// </summary>
        /// <value>
        /// The name of the instrument.
        /// </value>
        string InstrumentName { get; }

        /// <summary>
        /// Gets the instrument serial number.
        /// </summary>
        /// <value>
        /// The instrument serial number.
        /// </value>
        string InstrumentSerialNumber { get; }

        /// <summary>
        /// Gets the instrument IP address.
        /// </summary>
        /// <value>
        /// The instrument IP address.
        /// </value>
        string InstrumentIPAddress { get; }

        /// <summary>
        /// Gets the instrument subnet mask.
        /// </summary>
        /// <value>
        /// The instrument subnet mask.
        /// </value>
        string InstrumentSubnetMask { get; }

        /// <summary>
        /// Gets the instrument gateway mask.
        /// </summary>
        /// <value>
        /// The instrument gateway mask.
        /// </value>
        string InstrumentGatewayMask { get; }

        /// <summary>
        /// Gets the instrument MAC address.
        /// </summary>
        /// <value>
        /// The instrument MAC address.
        /// </value>
        string InstrumentMACAddress { get; }

        /// <summary>
        /// Gets the instrument communication port.
        /// </summary>
        /// <value>
        /// The instrument communication port.
        /// </value>
        ushort InstrumentCommunicationPort { get; }

        /// <summary>
        /// Gets a value indicating whether this instrument is compatible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instrument is compatible; otherwise, <c>false</c>.
        /// </value>
        bool IsCompatible { get; }

        #endregion Public Members
    }
}
