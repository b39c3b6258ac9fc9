namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// Firmware version reported by the instrument, split into four text parts.
    /// </summary>
    public interface IFirmwareResponse
    {
        #region Public Properties

        /// <summary>
        /// Gets the server IP address.
        /// </summary>
        /// <value>
        /// The server IP address.
        /// </value>
        string ServerIPAddress { get; }

        /// <summary>
        /// Gets the major version.
        /// </summary>
        /// <value>
        /// The major version.
        /// </value>
        string MajorVersion { get; }

        /// <summary>
        /// Gets the minor version.
        /// </summary>
        /// <value>
        /// The minor version.
        /// </value>
        string MinorVersion { get; }

        /// <summary>
        /// Gets the yearmonth.
        /// </summary>
        /// <value>
        /// The yearmonth.
        /// </value>
        string YearMonth { get; }

        /// <summary>
        /// Gets the dayrev.
        /// </summary>
        /// <value>
        /// The dayrev.
        /// </value>
        string DayRev { get; }

        #endregion
    }
}
