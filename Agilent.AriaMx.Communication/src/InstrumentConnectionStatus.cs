/*
 * Immutable record of one numbered instrument connection: whether it is connected, active and
 * captured, and the client's IP address, process ID and MAC address. All seven values are set by
 * the constructor and only read afterwards.
 */
namespace Agilent.AriaMx.Communication {

    public class InstrumentConnectionStatus : IInstrumentConnectionStatus {
        int _connectionNum;
        bool _connected;
        bool _active;
        bool _captured;
        string _clientIPaddress;
        int _processID;
        string _macAddress;

        /// <summary>
        /// Arguments are positional; connected, active and captured are adjacent booleans, so a
        /// mix-up among them compiles and goes unnoticed.
        /// </summary>
        public InstrumentConnectionStatus(int connectionNum, bool connected, bool active, bool captured, string clientIPaddress, int processID, string macAddress) {
            _connectionNum = connectionNum;
            _connected = connected;
            _active= active;
            _captured= captured;
            _clientIPaddress= clientIPaddress;
            _processID = processID;
            _macAddress = macAddress;
        }

        public int ConnectionNum {
            get {
                return _connectionNum;
            }
        }
        public bool Connected {
            get {
                return _connected;
            }
        }
        public bool Active{
            get {
                return _active;
            }
        }

        public bool Captured {
            get {
                return _captured;
            }
        }

        public string ClientIPAddress {
            get {
                return _clientIPaddress;
            }
        }

        public int ProcessID {
            get {
                return _processID;
            }
        }

        public string ClientMacAddress {
            get {
                return _macAddress;
            }
        }
    }
}
