/*
 * Read-only snapshot of one instrument connection: its number, the connected, active and captured
 * flags, and the client's IP address, process ID and MAC address. Values are set once in the
 * constructor and never change, so a changed connection needs a new instance.
 */
namespace Agilent.AriaMx.QPCRSimulator.Communication
{
    class InstrumentConnectionStatus : IInstrumentConnectionStatus
    {
        private int m_connectionNum;
        private bool m_connected;
        private bool m_active;
        private bool m_captured;
        private string m_clientIPAdd;
        private int m_clientProcessID;
        private string m_clientMACAdd;

        /// <summary>
        /// Arguments are copied without checks, so null or empty address strings and any process
        /// ID, including negatives, come back unchanged from the getters.
        /// </summary>
        public InstrumentConnectionStatus(int ConnectionNumber, bool Connected, bool Active, bool Captured, string ClientIPAddress, int ClientProcessID, string ClientMACAddress)
        {
            m_connectionNum = ConnectionNumber;
            m_connected = Connected;
            m_active = Active;
            m_captured = Captured;
            m_clientIPAdd = ClientIPAddress;
            m_clientProcessID = ClientProcessID;
            m_clientMACAdd = ClientMACAddress;
        }

        #region IInstrumentConnectionStatus Members

        public int ConnectionNum
        {
            get { return m_connectionNum; }
        }

        public bool Connected
        {
            get { return m_connected; }
        }

        public bool Active
        {
            get { return m_active; }
        }

        public bool Captured
        {
            get { return m_captured; }
        }

        public string ClientIPAddress
        {
            get { return m_clientIPAdd; }
        }

        public int ProcessID
        {
            get { return m_clientProcessID; }
        }

        public string ClientMacAddress
        {
            get { return m_clientMACAdd; }
        }

        #endregion
    }
}
