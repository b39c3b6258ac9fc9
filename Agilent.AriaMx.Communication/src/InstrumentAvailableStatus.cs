/*
 * Immutable record of instrument availability, holding the server IP address, a client process ID
 * and IP address, and an availability flag, all set once by the constructor.
 */
namespace Agilent.AriaMx.Communication {

    public class InstrumentAvailableStatus : IInstrumentAvailableStatus {
        private string _serverIPAddress;
        private ushort _clientProcessID;
        private string _clientIPAddress;
        private bool _avail ;

        /// <summary>
        /// No argument is checked, so null or empty addresses are stored and returned as given.
        /// </summary>
        public InstrumentAvailableStatus(string serverIPAddress,ushort clientProcessID, string clientIPAddress, bool avail) {
            _serverIPAddress= serverIPAddress;
            _clientProcessID = clientProcessID;
            _clientIPAddress = clientIPAddress;
            _avail = avail;
        }

        public string ServerIPAddress {
            get {
                return _serverIPAddress;
            }
        }
        public ushort ClientProcessID {
            get {
                return _clientProcessID;
            }
        }
        public string ClientIPAddress {
            get {
                return _clientIPAddress;
            }
        }
        public bool IsInstrumentAvailable {
            get {
                return _avail;
            }
        }
     }
}
