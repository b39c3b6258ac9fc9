/*
 * Reports the instrument's reply to a capture, monitor or release request, keyed by the
 * instrument's IP address. The request-kind flags, the success flags and the raw integer status
 * codes all come from the constructor and are only read back through getters, so one instance
 * describes a single response and never changes.
 */
using System;

namespace Agilent.AriaMx.Communication.CommunicatorService
{
    public class SocketInstrumentCaptureMonitorReleaseResponseEventArgs : EventArgs
    {
        string m_serverIPAdd = "";
        /// <summary>
        /// The three request-kind flags are stored independently, and nothing here forces exactly
        /// one of them to be true, so a reader should check each one.
        /// </summary>
        bool m_isCapture = false;
        bool m_isMonitor = false;
        bool m_isRelease = false;
        bool m_captureSuccess = false;
        bool m_monitorSuccess = false;
        /// <summary>
        /// Status codes are kept as the raw integers passed in and are not interpreted in this
        /// class; the zero defaults are always replaced by the constructor.
        /// </summary>
        int m_captureStatus = 0;
        int m_monitorStatus = 0;

        public SocketInstrumentCaptureMonitorReleaseResponseEventArgs(string serverIPAddress,
            bool isCapture, bool isMonitor, bool isRelease, bool captureSuccess, bool monitorSuccess,
            int captureStatus, int monitorStatus)
        {
            m_serverIPAdd = serverIPAddress;
            m_isCapture = isCapture;
            m_isMonitor = isMonitor;
            m_isRelease = isRelease;
            m_captureSuccess = captureSuccess;
            m_monitorSuccess = monitorSuccess;
            m_captureStatus = captureStatus;
            m_monitorStatus = monitorStatus;
        }

        public string ServerIPAddress
        {
            get
            {
                return m_serverIPAdd;
            }
        }
        public bool IsCapture
        {
            get
            {
                return m_isCapture;
            }
        }

        public bool IsMonitor
        {
            get
            {
                return m_isMonitor;
            }
        }

        public bool IsRelease
        {
            get
            {
                return m_isRelease;
            }
        }
        public bool CaptureSuccess
        {
            get
            {
                return m_captureSuccess;
            }
        }

        public bool MonitorSuccess
        {
            get
            {
                return m_monitorSuccess;
            }
        }

        public int CaptureStatus
        {
            get
            {
                return m_captureStatus;
            }
        }

        public int MonitorStatus
        {
            get
            {
                return m_monitorStatus;
            }
        }
    }
}
