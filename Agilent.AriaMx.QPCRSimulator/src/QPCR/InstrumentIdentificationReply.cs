using System.Linq;

namespace Agilent.AriaMx.QPCRSimulator.QPCR
{
    /// <summary>
    /// Class contains server information for an instrument obtained from its response to an instrument identification request
    /// </summary>
    public class InstrumentIdentificationReply
    {
        /// <summary>
        /// Gets or sets instrument identifier
        /// </summary>
        public string InstrumentID { get; set; }
        /// <summary>
        /// Gets or sets instrument serial number
        /// </summary>
        public string InstrumentSerialNumber { get; set; }
        /// <summary>
        /// Gets or sets instrument IP address
        /// </summary>
        public string IPAddress { get; set; }
        /// <summary>
        /// Gets or sets instrument subnet mask
        /// </summary>
        public string SubnetMask { get; set; }
        /// <summary>
        /// Gets or sets instrument gateway
        /// </summary>
        public string Gateway { get; set; }
        /// <summary>
        /// Gets or sets instrument MAC address
        /// </summary>
        public string MACAddress { get; set; }
        /// <summary>
        /// Gets or sets instrument firmware major version
        /// </summary>
        public int FWMajorVersion { get; set; }
        /// <summary>
        /// Gets or sets instrument firmware minor version
        /// </summary>
        public int FwMinorVersion { get; set; }
        /// <summary>
        /// Gets or sets instrument firmware year month release
        /// </summary>
        public int FWYearMonthRelease { get; set; }
        /// <summary>
        /// Gets or sets instrument firmware date revision
        /// </summary>
        public int FWDateRevision { get; set; }
        /// <summary>
        /// Gets or sets the instrument's minimum compatible data collection application major version
        /// </summary>
        public int MinPCMajorVersion { get; set; }
        /// <summary>
        /// Gets or sets the instrument's minimum compatible data collection application minor version
        /// </summary>
        public int MinPCMinorVersion { get; set; }
        /// <summary>
        /// Gets or sets the instrument's minimum compatible data collection application year month release
        /// </summary>
        public int MinPCYearMonthRelease { get; set; }
        /// <summary>
        /// Gets or sets the instrument's minimum compatible data collection application date revsion
        /// </summary>
        public int MinPCDateRevision { get; set; }
    }
}
