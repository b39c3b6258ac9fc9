/*
 * Event data for a connection state: server port and IP address, whether connected, and an integer
 * error, all forwarded from the wrapped IConnectStatus.
 */
using System;

namespace Agilent.AriaMx.Communication {
    public class ConnectStatusEventArgs : EventArgs {
        private IConnectStatus _connectStatus;

        public ConnectStatusEventArgs(IConnectStatus connectstatus) {
            _connectStatus = connectstatus;
        }
        public ushort ServerPort {
            get {
                return _connectStatus.ServerPort;
            }
        }

        public string ServerIPAddress {
            get {
                return _connectStatus.ServerIPAddress;
            }
        }
        public bool Connected {
            get {
                return _connectStatus.Connected;
            }
        }
        /// <summary>
        /// The code is returned raw; this class gives its values no meaning.
        /// </summary>
        public int Error {
            get {
                return _connectStatus.Error;
            }
        }
    }
}
