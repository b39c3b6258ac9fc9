/*
 * Event data giving a status confirmation reply's server IP address and its Release and Success
 * flags, each forwarded from the wrapped IStatusConfirmationResponse when read.
 */
using System;

namespace Agilent.AriaMx.Communication {
    public class StatusConfirmationEventArgs : EventArgs {
        private IStatusConfirmationResponse _statusconfirmationresponse;

        /// <summary>
        /// No null check; a null response makes every property throw NullReferenceException.
        /// </summary>
        public StatusConfirmationEventArgs(IStatusConfirmationResponse statusconfirmationresponse) {
            _statusconfirmationresponse = statusconfirmationresponse;
        }

        public string ServerIPAddress {
            get {
                return _statusconfirmationresponse.ServerIPAddress;
            }
        }
        
        public bool Release {
            get {
                return _statusconfirmationresponse.Release;
            }
        }
        public bool Success {
            get {
                return _statusconfirmationresponse.Success;
            }
        }
    }
}
