/*
 * Immutable description of an instrument as announced during discovery. It holds the name, serial
 * number, network settings as strings, the communication port, the firmware version and the
 * minimum client application version the instrument accepts. Every value is fixed by the
 * constructor, and the interface getters return the stored fields unchanged, with no parsing or
 * validation of the address strings.
 */
using System;

namespace Agilent.AriaMx.QPCRSimulator.Communication
{
    class DiscoveryMessage : IDiscoveryMessage
    {
        private string m_instrumentName;
        private string m_instrumentSerialNumber;
        private string m_instrumentIPAddress;
        private string m_instrumentSubnetMask;
        private string m_instrumentGatewayMask;
        private string m_instrumentMACAddress;
        /// <summary>
        /// UInt16 limits the port to 0 through 65535, so callers holding an int must cast, and an
        /// unchecked cast of a larger value wraps silently.
        /// </summary>
        private UInt16 m_instrumentCommunicationPort;
        /// <summary>
        /// Firmware version in four parts; the fields are only held and never compared, so any
        /// version ordering is up to callers.
        /// </summary>
        private int m_FWMajorVersion;
        private int m_FWMinorVersion;
        private int m_FWYearMonthRelease;
        private int m_FWDateRevision;
        /// <summary>
        /// Minimum client application version the instrument accepts, in the same four-part form as
        /// the firmware fields above.
        /// </summary>
        private int m_MinPCMajorVersion;
        private int m_MinPCMinorVersion;
        private int m_MinPCYearMonthRelease;
        private int m_MinPCDateRevision;

        /// <summary>
        /// Arguments are stored by position with no checks. The eight version parameters are all
        /// int and come in a fixed order, so a transposed pair still compiles and is stored as
        /// given. Null strings pass straight through to the getters.
        /// </summary>
        public DiscoveryMessage(string name, string serialNumber, string ipaddress, string subnetmask, string gatewaymask, string macaddress, UInt16 port,
                               int FWMajorVersion, int FWMinorVersion, int FWYearMonthRelease, int FWDateRevision,
                               int MinPCMajorVersion, int MinPCMinorVersion, int MinPCYearMonthRelease, int MinPCDateRevision)
        {
            m_instrumentName = name;
            m_instrumentSerialNumber = serialNumber;
            m_instrumentIPAddress = ipaddress;
            m_instrumentSubnetMask = subnetmask;
            m_instrumentGatewayMask = gatewaymask;
            m_instrumentMACAddress = macaddress;
            m_instrumentCommunicationPort = port;
            m_FWMajorVersion = FWMajorVersion;
            m_FWMinorVersion = FWMinorVersion;
            m_FWYearMonthRelease = FWYearMonthRelease;
            m_FWDateRevision = FWDateRevision;
            m_MinPCMajorVersion = MinPCMajorVersion;
            m_MinPCMinorVersion = MinPCMinorVersion;
            m_MinPCYearMonthRelease = MinPCYearMonthRelease;
            m_MinPCDateRevision = MinPCDateRevision;

        }

        #region IDiscoveryMessage members
        public string InstrumentName
        {
            get { return m_instrumentName; }
        }

        public string InstrumentSerialNumber
        {
            get { return m_instrumentSerialNumber; }
        }

        public string InstrumentIPAddress
        {
            get { return m_instrumentIPAddress; }
        }

        public string InstrumentSubnetMask
        {
            get { return m_instrumentSubnetMask; }
        }

        public string InstrumentGatewayMask
        {
            get { return m_instrumentGatewayMask; }
        }

        public string InstrumentMACAddress
        {
            get { return m_instrumentMACAddress; }
        }

        public UInt16 InstrumentCommunicationPort
        {
            get { return m_instrumentCommunicationPort; }
        }

        public int FWMajorVersion
        {
            get { return m_FWMajorVersion; }
        }

        /// <summary>
        /// Spelled FwMinorVersion, unlike FWMajorVersion, yet it returns the firmware minor field,
        /// so callers must use this exact casing.
        /// </summary>
        public int FwMinorVersion
        {
            get { return m_FWMinorVersion; }
        }

        public int FWYearMonthRelease
        {
            get { return m_FWYearMonthRelease; }
        }

        public int FWDateRevision
        {
            get { return m_FWDateRevision; }
        }

        public int MinPCMajorVersion
        {
            get { return m_MinPCMajorVersion; }
        }

        public int MinPCMinorVersion
        {
            get { return m_MinPCMinorVersion; }
        }

        public int MinPCYearMonthRelease
        {
            get { return m_MinPCYearMonthRelease; }
        }

        public int MinPCDateRevision
        {
            get { return m_MinPCDateRevision; }
        }
    #endregion
    }
}
