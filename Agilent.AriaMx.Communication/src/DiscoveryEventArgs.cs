/*
 * Event data for one discovered instrument, exposing its name, serial number, network settings,
 * communication port and compatibility flag. Every property forwards to the stored identification,
 * so each value is whatever that object holds at the moment it is read.
 */
using System;

namespace Agilent.AriaMx.Communication {
    public class DiscoveryEventArgs : EventArgs {
        private IInstrumentIdentification m_instrumentIdentification;

        /// <summary>
        /// The argument is cast to the concrete InstrumentIdentification class, so any other
        /// IInstrumentIdentification implementation throws InvalidCastException here; null passes
        /// the cast but makes every later property read throw NullReferenceException.
        /// </summary>
        public DiscoveryEventArgs(IInstrumentIdentification instrumentIdentification) {
            m_instrumentIdentification = (InstrumentIdentification)instrumentIdentification;
        }

        public string InstrumentName {
            get {
                return m_instrumentIdentification.InstrumentName;
            }
        }

        public string InstrumentSerialNumber {
            get {
                return m_instrumentIdentification.InstrumentSerialNumber;
            }
        }

        public string InstrumentIPAddress {
            get {
                return m_instrumentIdentification.InstrumentIPAddress;
            }
        }

        public string InstrumentSubnetMask {
            get {
                return m_instrumentIdentification.InstrumentSubnetMask;
            }
        }

        public string InstrumentGatewayMask {
            get {
                return m_instrumentIdentification.InstrumentGatewayMask;
            }
        }
        public string InstrumentMACAddress {
            get {
                return m_instrumentIdentification.InstrumentMACAddress;
            }
        }

        /// <summary>
        /// A ushort, so the port lies in 0 to 65535.
        /// </summary>
        public ushort InstrumentCommunicationPort {
            get {
                return m_instrumentIdentification.InstrumentCommunicationPort;
            }
        }

        public bool IsCompatible {
            get {
                return m_instrumentIdentification.IsCompatible;
            }
        }
    }
}
