/*
 * Read-only event data holding an instrument state, a discard-data flag and an IP address, all
 * fixed by the constructor.
 */
using System;

namespace Agilent.AriaMx.Communication {
    public class RunCompleteEventArgs : EventArgs {
        private InstrumentState _status;
        private bool _discardData;
        private string _ipAddress;

        /// <summary>
        /// Values are stored as given with no checks, so a null ipAddress gives a null IPAddress.
        /// </summary>
        public RunCompleteEventArgs(InstrumentState status, bool discardData, string ipAddress) {
            _status = status;
            _discardData = discardData;
            _ipAddress = ipAddress;
        }

        public InstrumentState Status {
            get {
                return _status;
            }
        }

        public bool DiscardData {
            get {
                return _discardData;
            }
        }
        
        public string IPAddress {
            get {
                return _ipAddress;
            }
        }
    }
}
