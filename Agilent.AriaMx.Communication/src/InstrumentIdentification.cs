/*
 * Holds the fixed identity and network settings of one instrument: name, serial number, IP
 * address, subnet and gateway masks, MAC address, communication port and a compatibility flag. The
 * single constructor takes every value at once, and the get-only properties hand them back
 * unchanged. No field is written anywhere else, so an object never changes after it is built. None
 * of the strings is parsed or validated here.
 */
using System;

namespace Agilent.AriaMx.Communication
{
    public class InstrumentIdentification : IInstrumentIdentification 
    {
        #region private member variables

            /// <summary>
            /// The constructor assigns every field, so these initializers never show through a
            /// property.
            /// </summary>
            private string m_instrumentName = null;
            private string m_instrumentSerialNumber = null;
            private string m_instrumentIPAddress = null;
            private string m_instrumentSubnetMask = null;
            private string m_instrumentGatewayMask = null;
            private string m_instrumentMACAddress = null;
            /// <summary>
            /// A ushort, so the port is limited to 0 through 65535 by its type; no other range
            /// check is made.
            /// </summary>
            private ushort m_instrumentCommunicationPort;
            private bool m_isCompatible = true;

        #endregion
        
        #region public properties

            /// <summary>
            /// this is constructor
            /// </summary>
            public InstrumentIdentification(string name, string serialNumber, string ipaddress , string subnetmask, string gatewaymask,
                string macaddress, ushort port, bool isCompatible)
            {
                m_instrumentName = name;
                m_instrumentSerialNumber = serialNumber;
                // Address strings are stored as given, without parsing, so a malformed or null
                // address is only noticed by code that later uses it.
                m_instrumentIPAddress = ipaddress;
                m_instrumentSubnetMask = subnetmask;
                m_instrumentGatewayMask = gatewaymask;
                m_instrumentMACAddress = macaddress;
                m_instrumentCommunicationPort = port;
                m_isCompatible = isCompatible;
            }
            
            /// <summary>
            /// Get the instrument name
            /// </summary>
            public String InstrumentName
            {
                get {return m_instrumentName;}
            }

            /// <summary>
            /// Get the instrument serial number
            /// </summary>
            public String InstrumentSerialNumber  
            {
                get { return m_instrumentSerialNumber; }
            }

            /// <summary>
            /// Get the instrument ip address
            /// </summary>
            public String InstrumentIPAddress  
            {
                get {return m_instrumentIPAddress;}
            }

            /// <summary>
            /// Get the instrument sun net mask
            /// </summary>
            public String InstrumentSubnetMask  
            {
                get {return m_instrumentSubnetMask;}
            } 
        
            /// <summary>
            /// Get the instrument gateway mask
            /// </summary>
            public String InstrumentGatewayMask  
            {
                get { return m_instrumentGatewayMask; }
            }

            /// <summary>
            /// Get the instrument MAC address
            /// </summary>
            public String InstrumentMACAddress  
            {
                get {return m_instrumentMACAddress;}
            }

            /// <summary>
            /// Get the communication port
            /// </summary>
            public ushort InstrumentCommunicationPort  
            {
                get {return m_instrumentCommunicationPort;}
            }

            /// <summary>
            /// Returns the isCompatible argument; this class does not work out compatibility
            /// itself.
            /// </summary>
            public bool IsCompatible
            {
                get { return m_isCompatible; }
            }
        #endregion
    }
}
