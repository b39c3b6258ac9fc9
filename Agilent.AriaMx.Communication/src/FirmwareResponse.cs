/*
 * Read-only record of a firmware version reply, holding the server IP address and four version
 * parts as strings.
 */
namespace Agilent.AriaMx.Communication {

    public class FirmwareResponse : IFirmwareResponse {
        private string _serverIPAddress;
        private string _minorVersion;
        private string _majorVersion;
        private string _yearMonth;
        private string _dayRev;

        /// <summary>
        /// The getters return the fields as stored.
        /// </summary>
        public FirmwareResponse(string serverIPAddress, string majorVersion, string minorVersion, string YearMonth, string DayRev) {
            // Parameter order is address, major, minor, year-month, day-revision; all five are
            // plain strings with no parsing or checks, so swapped major and minor arguments are
            // not detected.
            _serverIPAddress = serverIPAddress;
            _majorVersion = majorVersion;
            _minorVersion = minorVersion;
            _yearMonth = YearMonth;
            _dayRev = DayRev;
        }

        public string ServerIPAddress {
            get {
                return _serverIPAddress;
            }
        }

        public string MajorVersion {
            get {
                return _majorVersion;
            }
        }
        public string MinorVersion {
            get {
                return _minorVersion;
            }
        }
        public string YearMonth {
            get {
                return _yearMonth ;
            }
        }
        public string DayRev {
            get {
                return _dayRev;
            }
        }
    }
}
