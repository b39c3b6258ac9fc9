/*
 * Event data saying whether an instrument is available, with the server IP address and a client's
 * IP address and process ID, each forwarded from the wrapped IInstrumentAvailableStatus on every
 * read.
 */
using System;

namespace Agilent.AriaMx.Communication {
    public class InstrumentAvailabilityEventArgs : EventArgs {
        private IInstrumentAvailableStatus instrAvail;

        public InstrumentAvailabilityEventArgs(IInstrumentAvailableStatus instravail) {
            instrAvail = instravail;
        }

        public string ServerIPAddress {
            get {
                return instrAvail.ServerIPAddress; 
            }
        }

        /// <summary>
        /// Values fit 0 to 65535, as the type is ushort.
        /// </summary>
        public ushort ClientProcessID {
            get {
                return instrAvail.ClientProcessID;
            }
        }

        public string ClientIPAddress {
            get {
                return instrAvail.ClientIPAddress;
            }
        }
        public bool IsInstrumentAvailable {
            get {
                return instrAvail.IsInstrumentAvailable;
            }
        }
    }
}
