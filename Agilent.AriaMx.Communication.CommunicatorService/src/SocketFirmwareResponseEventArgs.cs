using System;
using System.Linq;

namespace Agilent.AriaMx.Communication.CommunicatorService
{
    /// <summary>
    /// FWVersion response Notification
    /// This event is triggered when FW version has been read from the instrument . FW version is read soon 
    /// after the instrumentavieability response is received
    /// </summary>
    public class SocketFirmwareResponseEventArgs : EventArgs
    {
        /// <summary>
        /// The version parts are kept as strings. Comparing firmware versions numerically needs
        /// parsing by the caller.
        /// </summary>
        string sIPAdd = "";
        string m_majorVersion="";
        string m_minorVersion="";
        string m_dayRev="";
        string m_yearMonth = "";

        /// <summary>
        /// YearMonth comes before DayRev in the parameter list even though the fields are assigned
        /// in the other order. Callers must follow the parameter order.
        /// </summary>
        public SocketFirmwareResponseEventArgs(string IPAddress, string majorVersion, string minorVersion, string YearMonth, string DayRev)
        {
            sIPAdd = IPAddress;
            m_majorVersion = majorVersion;
            m_minorVersion = minorVersion;
            m_dayRev = DayRev;
            m_yearMonth = YearMonth;
        }

        /// <summary>
        /// Instrument IP address the FW version is read
        /// </summary>
        public string IPAddress
        {
            get
            {
                return sIPAdd;
            }
        }

        public string MajorVersion
        {
            get
            {
                return m_majorVersion;
            }
        }

        public string MinorVersion
        {
            get
            {
                return m_minorVersion;
            }
        }

        public string YearMonth
        {
            get
            {
                return m_yearMonth;
            }
        }

        public string DayRev
        {
            get
            {
                return m_dayRev;
            }
        }
    }
}
