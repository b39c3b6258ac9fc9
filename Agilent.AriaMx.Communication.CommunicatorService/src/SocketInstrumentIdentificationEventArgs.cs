/*
 * Immutable event payload describing one instrument: its network identity as six strings, its
 * firmware version as four integers, and a minimum PC version as four more integers. The
 * constructor copies every argument into a private field without checking it, so null strings and
 * any integer values pass through unchanged. Each value is then read back through its own
 * getter-only property.
 */
using System;

namespace Agilent.AriaMx.Communication.CommunicatorService
{
    public class SocketInstrumentIdentificationEventArgs : EventArgs
    {
        private string m_serverIPAddress;
        private string m_instrumentName;
        private string m_instrumentSerialNumber;
        private string m_instrumentSubnetMask;
        private string m_instrumentGateway;
        private string m_instrumentMACAddress;

        /// <summary>
        /// Firmware version, kept as four separate integers in the same order as the constructor
        /// arguments.
        /// </summary>
        private int m_FWMajorVersion;
        private int m_FwMinorVersion;
        private int m_FWYearMonthRelease;
        private int m_FWDateRevision;

        /// <summary>
        /// Minimum PC version, split into four integers in the same way as the firmware fields
        /// above.
        /// </summary>
        private int m_MinPCMajorVersion;
        private int m_MinPCMinorVersion;
        private int m_MinPCYearMonthRelease;
        private int m_MinPCDateRevision;

        /// <summary>
        /// Arguments are positional: six strings, then four firmware integers, then four minimum-PC
        /// integers. Neighbouring arguments share a type, so swapping two of them (for example
        /// subnetMask and gateway) still compiles and silently exposes the wrong value.
        /// </summary>
        public SocketInstrumentIdentificationEventArgs(string serverIPAddress, string instrumentName,
                                                        string serialNumber, string subnetMask, string gateway, string MACAddress,
                                                        int FWMajorVersion, int FwMinorVersion, int FWYearMonthRelease, int FWDateRevision,
                                                        int MinPCMajorVersion, int MinPCMinorVersion, int MinPCYearMonthRelease, int MinPCDateRevision)
        {
            m_serverIPAddress = serverIPAddress;
            m_instrumentName = instrumentName;
            m_instrumentSerialNumber = serialNumber;
            m_instrumentSubnetMask = subnetMask;
            m_instrumentGateway = gateway;
            m_instrumentMACAddress = MACAddress;

            m_FWMajorVersion = FWMajorVersion;
            m_FwMinorVersion = FwMinorVersion;
            m_FWYearMonthRelease = FWYearMonthRelease;
            m_FWDateRevision = FWDateRevision;

            m_MinPCMajorVersion = MinPCMajorVersion;
            m_MinPCMinorVersion = MinPCMinorVersion;
            m_MinPCYearMonthRelease = MinPCYearMonthRelease;
            m_MinPCDateRevision = MinPCDateRevision;

        }

        public string ServerIPAddress
        {
            get { return m_serverIPAddress; }
        }

        public string InstrumentName
        {
            get { return m_instrumentName; }
        }

        public string InstrumentSerialNumber
        {
            get { return m_instrumentSerialNumber; }
        }

        public string InstrumentSubnetMask
        {
            get { return m_instrumentSubnetMask; }
        }

        /// <summary>
        /// Returns the constructor's gateway argument, even though the property name differs from
        /// that parameter.
        /// </summary>
        public string InstrumentGatewayIPAddress
        {
            get { return m_instrumentGateway; }
        }

        public string InstrumentMACAddress
        {
            get { return m_instrumentMACAddress; }
        }

        public int FWMajorVersion
        {
            get { return m_FWMajorVersion; }
        }

        /// <summary>
        /// Only this property and its field spell the prefix as "Fw"; the other firmware members
        /// use "FW".
        /// </summary>
        public int FwMinorVersion
        {
            get { return m_FwMinorVersion; }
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
    }
}
