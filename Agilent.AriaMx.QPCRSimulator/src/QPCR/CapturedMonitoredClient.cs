using System;

namespace Agilent.AriaMx.QPCRSimulator.QPCR
{
    /// <summary>
    /// Holds information about the client that has captured or monitored an instrument
    /// </summary>
    public class CapturedMonitoredClient : ICapturedMonitoredClient
    {
        private bool m_isCapturedClient;
        private string m_clientIPAddress;
        private UInt16 m_clientProcessID;
        private string m_clientMacAddress;

        /// <summary>
        /// Class constructor initializing data to default values
        /// </summary>
        /// <param name="isCapturedClient">Whether the client is a captured client, false = client then is monitored</param>
        public CapturedMonitoredClient(bool isCapturedClient)
        {
            m_isCapturedClient = isCapturedClient;
            m_clientIPAddress = "";
            m_clientProcessID = 0;
            m_clientMacAddress = "";
        }

        /// <summary>
        /// Class constructor initializing data to user specified values
        /// </summary>
        /// <param name="isCapturedClient">Whether the client is captured by an instrument</param>
        /// <param name="ClientIPAddress">The IP Address of the client</param>
        /// <param name="ClientProcessId">The client's process ID</param>
        /// <param name="ClientMacAddress">The client's harware MAC address</param>
        public CapturedMonitoredClient(bool isCapturedClient, string ClientIPAddress, UInt16 ClientProcessId, string ClientMacAddress)
        {
            m_isCapturedClient = isCapturedClient;
            m_clientIPAddress = ClientIPAddress;
            m_clientProcessID = ClientProcessId;
            m_clientMacAddress = ClientMacAddress;
        }

        #region ICapturedMonitoredClient Members

		/// <summary>
		/// Gets or sets whether an instrument is currently captured by a client
		/// </summary>
		public bool IsCapturedClient
        {
            get { return m_isCapturedClient; }
            set { m_isCapturedClient = value; }
        }

		/// <summary>
		/// Gets or sets the capture and monitoring client's IP address
		/// </summary>
		public string ClientIPAddress
        {
            get { return m_clientIPAddress; }
            set { m_clientIPAddress = value; }
        }
		/// <summary>
		/// Gets or sets the capture or monitoring client's process ID
		/// </summary>
		public UInt16 ClientProcessID
        {
            get { return m_clientProcessID; }
            set { m_clientProcessID = value; }
        }
		/// <summary>
		/// Gets or sets the capture or monitoring client's MAC address
		/// </summary>
		public string ClientMacAddress
        {
            get { return m_clientMacAddress; }
            set { m_clientMacAddress = value; }
        }

		/// <summary>
		/// Method to reset the IP address, MAC address and process ID of the capture or monitoring client
		/// </summary>
		public void ResetClient()
        {
            m_clientIPAddress = "";
            m_clientMacAddress = "";
            m_clientProcessID = 0;
        }
        #endregion
    }

}
