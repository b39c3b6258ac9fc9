/*
 * Event data that exposes a firmware reply's server address and four version strings, forwarding
 * each read to the wrapped IFirmwareResponse so nothing is copied at construction.
 */
using System;

namespace Agilent.AriaMx.Communication {
    public class FirmwareResponseEventArgs : EventArgs {
        private IFirmwareResponse _firmwareResponseEventArgs;

        /// <summary>
        /// A null argument is stored as is; every property then throws NullReferenceException when
        /// read.
        /// </summary>
        public FirmwareResponseEventArgs(IFirmwareResponse firmwareResponse) {
            _firmwareResponseEventArgs = firmwareResponse;
        }

        public string ServerIPAddress {
            get {
                return _firmwareResponseEventArgs.ServerIPAddress;
            }
        }

        public string MajorVersion {
            get {
                return _firmwareResponseEventArgs.MajorVersion;
            }
        }
        public string MinorVersion {
            get {
                return _firmwareResponseEventArgs.MinorVersion;
            }
        }
        public string YearMonth {
            get {
                return _firmwareResponseEventArgs.YearMonth;
            }
        }
        public string DayRev {
            get {
                return _firmwareResponseEventArgs.DayRev;
            }
        }
    }
}
