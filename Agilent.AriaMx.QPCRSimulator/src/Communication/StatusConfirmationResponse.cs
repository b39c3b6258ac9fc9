/*
 * Read-only reply built once from the server's IP address, three flags naming the request kind
 * (capture, monitor, release) and two success flags. The getters return the constructor values
 * unchanged. Nothing ties the kind flags together, so more than one can be true.
 */
using Agilent.AriaMx.Communication;

namespace Agilent.AriaMx.QPCRSimulator.Communication
{
    class StatusConfirmationResponse : IStatusConfirmationResponse
    {
        private string m_serverIPAddress;
        private bool m_isCapture;
        private bool m_isMonitor;
        private bool m_isRelease;
        private bool m_captureSuccess;
        private bool m_monitorSuccess;

        public StatusConfirmationResponse(string serverIPAddress, bool isCapture, bool isMonitor, bool isRelease,
            bool captureSuccess, bool monitorSuccess)
        {
            m_serverIPAddress = serverIPAddress;
            m_isCapture = isCapture;
            m_isMonitor = isMonitor;
            m_isRelease = isRelease;
            m_captureSuccess = captureSuccess;
            m_monitorSuccess = monitorSuccess;
        }

        #region IStatusConfirmationResponse Members

        public string ServerIPAddress
        {
            get { return m_serverIPAddress; }
        }

        public bool IsCapture
        {
            get { return m_isCapture; }
        }

        public bool IsMonitor
        {
            get { return m_isMonitor; }
        }

        public bool IsRelease
        {
            get { return m_isRelease; }
        }

        public bool CaptureSuccess
        {
            get { return m_captureSuccess; }
        }

        public bool MonitorSuccess
        {
            get { return m_monitorSuccess; }
        }

        /// <summary>
        /// Fixed at 0 for every instance, as is MonitorStatus below; neither status code depends on
        /// the constructor arguments, so only CaptureSuccess and MonitorSuccess carry an outcome.
        /// </summary>
        public int CaptureStatus
        {
            get { return 0; }
        }

        public int MonitorStatus
        {
            get { return 0; }
        }

        #endregion
    }
}
