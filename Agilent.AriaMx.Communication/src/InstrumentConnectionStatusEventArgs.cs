/*
 * Event data that exposes the seven values of an IInstrumentConnectionStatus: connection number,
 * connected, active and captured flags, and the client's IP address, process ID and MAC address.
 * Each property reads the wrapped object when accessed, so no copy is taken at construction.
 */
using System;

namespace Agilent.AriaMx.Communication {
    public class InstrumentConnectionStatusEventArgs : EventArgs {
        private IInstrumentConnectionStatus _instrumentconnectionstatusEventArgs;

        /// <summary>
        /// A null status is accepted here; every property read then throws NullReferenceException.
        /// </summary>
        public InstrumentConnectionStatusEventArgs(IInstrumentConnectionStatus connstatus) {
            _instrumentconnectionstatusEventArgs = connstatus;
        }

        public int ConnectionNum {
            get {
                return _instrumentconnectionstatusEventArgs.ConnectionNum;
            }
        }
        public bool Connected {
            get {
                return _instrumentconnectionstatusEventArgs.Connected;
            }
        }

        public bool Active {
            get {
                return _instrumentconnectionstatusEventArgs.Active;
            }
        }

        public bool Captured {
            get {
                return _instrumentconnectionstatusEventArgs.Captured;
            }
        }

        public string ClientIPAddress {
            get {
                return _instrumentconnectionstatusEventArgs.ClientIPAddress;
            }
        }

        public int ProcessID {
            get {
                return _instrumentconnectionstatusEventArgs.ProcessID;
            }
        }

        public string ClientMacAddress {
            get {
                return _instrumentconnectionstatusEventArgs.ClientMacAddress;
            }
        }
    }
}
