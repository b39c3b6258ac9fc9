/*
 * Event data that carries a raw received message as a byte array, which can be replaced after
 * construction.
 */
using System;

namespace Agilent.AriaMx.Communication {

    public class FluorescentDataReceiveEventArgs : EventArgs {
        private byte[] _Message;

        /// <summary>
        /// Leaves Message null until a value is assigned.
        /// </summary>
        public FluorescentDataReceiveEventArgs() {
        }

        public FluorescentDataReceiveEventArgs(byte[] message) {
            _Message = message;
        }

        public byte[] Message {
            get {
                return _Message;
            }
            set {
                _Message = value;
            }
        }
    }
}
