using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Agilent.AriaMx.Communication.CommunicatorService;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.QPCRSimulator;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.ModelNew.Generic.Plate;
namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// Implements the socket service for instrument communication
    /// </summary>
    public partial class InstrumentSocket : ISocketService, IInstrumentConnector, IDisposable
    {


        #region Communication Event Handlers
        /// <summary>
        /// Event handler for SocketMonitoredUserResponse. This method tries to populate the monitored user information
        /// when the initial UDP communication between the PC client and the instrument determines
        /// that an user is logged in from another PC.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">The info containing user name and user level info in String format</param>
        private void instCommunicatorService_SocketMonitoredUserResponse(object sender, CommunicatorService.SocketMonitoredUserResponseEventArgs e)
        {
            // UDP responses for an IP that has no tracked connection are ignored.
            if (!m_listInstrumentConnections.ContainsKey(e.InstrumentIPAddress))
                return;

            InstrumentConnection instrumentConnection = m_listInstrumentConnections[e.InstrumentIPAddress];
            // The old user info is cleared before it is refilled, so no field from a previous user
            // is kept if parsing fails.
            instrumentConnection.MonitoredUserInfo.ResetUserInfo();

            InstrumentUserLevel userLevel = InstrumentUserLevel.None;
            // The level and type arrive as values that are parsed through their string form.
            // Anything that does not parse falls back to None for the level and Instrument for the
            // type, so an unknown type is never treated as CFR.
            if (!Enum.TryParse(e.UserLevel.ToString(), out userLevel))
                userLevel = InstrumentUserLevel.None;

            InstrumentUserType userType = InstrumentUserType.Instrument;
            if (!Enum.TryParse(e.UserType.ToString(), out userType))
                userType = InstrumentUserType.Instrument;

            instrumentConnection.MonitoredUserInfo.UserName = e.UserName;
            instrumentConnection.MonitoredUserInfo.UserLevel = userLevel;
            instrumentConnection.MonitoredUserInfo.IsCFRUser = userType == InstrumentUserType.CFR ? true : false;
            instrumentConnection.MonitoredUserInfo.CFRDatabaseName = e.DatabaseName;
            MonitoredUserResponseEventArgs args = new MonitoredUserResponseEventArgs(e.InstrumentIPAddress,
                instrumentConnection.MonitoredUserInfo.UserName, instrumentConnection.MonitoredUserInfo.UserLevel,
                instrumentConnection.MonitoredUserInfo.CFRDatabaseName);

            OnMonitoredUserResponse(args);

        }

        /// <summary>
        /// Event handler for Fluorescent data sent by the instrument
        /// </summary>
        /// <param name="aObject">none </param>
        /// <param name="e">Fluorescent data args</param>
        private void DCAMComm_FluorescentDataReceived(object aObject, FluorescentDataReceiveEventArgs e)
        {
            int DataStartIndex = 3;
            int dccCount = 4;
            int dataIndex = -1;
            int count = 0;
            int dccEndIndex = -1;
            ushort dataShort = 0;
            int WellCount = 96;
            byte[] data = e.Message;
            byte[] dataBytes = new byte[2];
            // Packet layout: 30 header bytes, then 4 dye blocks of 1 index byte plus 96 two-byte
            // wells (193 bytes each), then 2 trailing bytes, so 30 + 4*193 + 2 = 804 bytes.
            // Shorter packets are logged and dropped before any index is read.
            var expectedBytesToBeRead = 30 + (dccCount * (WellCount * 2 + 1)) + 2;

            if (data.Length < expectedBytesToBeRead)
            {
                if (m_logEvent)
                {
                    string Message = string.Format("DCAM_FluroscentDataReceived : Total bytes received = {0}, expected size = {1} ", data.Length, expectedBytesToBeRead);
                    Agilent.AriaMx.Util.Logger.LogToFile(Message);
                }
                return;
            }
            dataBytes[0] = data[DataStartIndex];
            dataBytes[1] = data[DataStartIndex + 1];
            // Multi-byte fields are read through ReverseShort, so byte order is swapped from the
            // wire order. When the packet is a melt read, this first field is reused below as the
            // melt point temperature.
            ushort TotalNumberofDCCinPacket = ReverseShort(dataBytes);
            byte SegmentNum = data[DataStartIndex + 20];
            byte CyclenNum = data[DataStartIndex + 21];
            dataBytes[0] = data[DataStartIndex + 22];
            dataBytes[1] = data[DataStartIndex + 23];
            double LeftTemperature = ReverseShort(dataBytes);
            dataBytes[0] = data[DataStartIndex + 24];
            dataBytes[1] = data[DataStartIndex + 25];
            double RightTemperature = ReverseShort(dataBytes);
            byte bMeltOn = data[DataStartIndex + 26];
            // The high bit of this byte flags a melt read, and the low nibble holds the ADC bit
            // resolution. For example, 0x8C means melt with 12-bit resolution.
            bool isMelt = (bMeltOn & 0x80) == 0x80;
            byte adcBitResolution = (byte)((bMeltOn & 0x0F));
            ushort[] iFamData = new ushort[WellCount];
            ushort[] iHexData = new ushort[WellCount];
            ushort[] iRoxData = new ushort[WellCount];
            ushort[] iTexData = new ushort[WellCount];
            int dccIndex;
            //Parse the DCC datapacket from the instrument
            for (dccIndex = 0; dccIndex < dccCount; dccIndex++)
            {
                count = 0;
                ushort[] iData = new ushort[WellCount];
                // Each dye block starts 27 bytes past DataStartIndex and is 193 bytes long, so
                // block 2 starts at 3 + 27 + 2*193 = 416.
                dataIndex = DataStartIndex + 27 + dccIndex * (WellCount * 2 + 1);
                // The first byte of each block says which dye the block belongs to (0..3), not the
                // block's position. Blocks can therefore arrive in any order, and an index outside
                // 0..3 is parsed but discarded.
                dccEndIndex = data[dataIndex];
                for (int i = 1; i < 1 + (WellCount * 2); i = i + 2)
                {
                    dataBytes[0] = data[dataIndex + i];
                    dataBytes[1] = data[dataIndex + i + 1];
                    dataShort = ReverseShort(dataBytes);
                    iData[count] = dataShort;
                    count++;
                }
                // Any dye with no matching block keeps its zero-filled array, so the matrix for
                // that dye is all zeros.
                if (dccEndIndex == 0)
                    iFamData = iData;
                else if (dccEndIndex == 1)
                    iHexData = iData;
                else if (dccEndIndex == 2)
                    iRoxData = iData;
                else if (dccEndIndex == 3)
                    iTexData = iData;
            }
            if (m_logEvent)
            {
                string Message = string.Format("DCAM_FluroscentDataReceived : Segment {0}, Cycle {1}", SegmentNum, CyclenNum);
                Agilent.AriaMx.Util.Logger.LogToFile(Message);
            }
            if (m_logEvent)
            {
                string msgFAM = "Dye#1 : ";
                string msgHEX = "Dye#2 : ", msgROX = "Dye#3 : ", msgTexRed = "Dye#4 : ";
                string allElemts = "";
                for (int i = 0; i < WellCount; i++)
                {
                    allElemts = string.Format("{0}", iFamData[i]);
                    msgFAM = msgFAM + allElemts + ",";
                    allElemts = string.Format("{0}", iHexData[i]);
                    msgHEX = msgHEX + allElemts + ",";
                    allElemts = string.Format("{0}", iRoxData[i]);
                    msgROX = msgROX + allElemts + ",";
                    allElemts = string.Format("{0}", iTexData[i]);
                    msgTexRed = msgTexRed + allElemts + ",";
                }
                Agilent.AriaMx.Util.Logger.LogToFile(msgFAM);
                Agilent.AriaMx.Util.Logger.LogToFile(msgHEX);
                Agilent.AriaMx.Util.Logger.LogToFile(msgROX);
                Agilent.AriaMx.Util.Logger.LogToFile(msgTexRed);
            }


            int Rows = 0, Cols = 0;
            // The matrix shape comes from the plate setup rather than from WellCount.
            // InitializeMatrix is given the 96 values whatever Rows and Cols are.
            GetRowsColsForPlateSetup(out Rows, out Cols);

            FluorescentDataMatrix[] _fluorescentData = new FluorescentDataMatrix[4];
            _fluorescentData[0] = new FluorescentDataMatrix(Rows, Cols);
            _fluorescentData[1] = new FluorescentDataMatrix(Rows, Cols);
            _fluorescentData[2] = new FluorescentDataMatrix(Rows, Cols);
            _fluorescentData[3] = new FluorescentDataMatrix(Rows, Cols);

            _fluorescentData[0].InitializeMatrix(iFamData, Rows, Cols);
            _fluorescentData[1].InitializeMatrix(iHexData, Rows, Cols);
            _fluorescentData[2].InitializeMatrix(iRoxData, Rows, Cols);
            _fluorescentData[3].InitializeMatrix(iTexData, Rows, Cols);

            if (m_thermalProfileProtocolModel != null)
            {
                // When a protocol model is loaded, the cycle number from the packet is replaced: 0
                // for a pre-read setup and 1 otherwise. It is only kept as received when
                // IsPreReadSetup is null or no model is loaded.
                if (m_thermalProfileProtocolModel.IsPreReadSetup != null)
                {
                    if ((bool)m_thermalProfileProtocolModel.IsPreReadSetup == true)
                        CyclenNum = 0;
                    else
                        CyclenNum = 1;
                }
            }


            //if MELT is not true, as in EXPONENTIAL or PREREAD, isMelt must always be false
            var meltPointTemperature = (isMelt == false) ? 0 : TotalNumberofDCCinPacket;

            #region Format the event argument for distribution
            FluorescentDataPacketEventArgs fscDataPacketArgs = new FluorescentDataPacketEventArgs(
                SegmentNum, CyclenNum, LeftTemperature, RightTemperature, isMelt, adcBitResolution, (ushort)meltPointTemperature, _fluorescentData, false);
            #endregion;

            // Both block temperatures are appended for every packet, not only for melt packets.
            m_meltLeftTemp.Add(LeftTemperature);
            m_meltRightTemp.Add(RightTemperature);

            OnDataPacketChanged(fscDataPacketArgs);


        }
        #endregion



        #region Other Event Handlers
        /// <summary>
        /// Removes disconnected instrument from list
        /// </summary>
        /// <param name="IPAddress">IP address of the instrument that was removed</param>
        private void RemoveDisconnectedInstrumentFromList(string IPAddress)
        {
            if (string.IsNullOrEmpty(IPAddress)) return;

            // Removing the connection may throw if the dictionary is changed concurrently; that is
            // swallowed so that the pending transfer and FTP entries below are still cleaned up.
            try
            {
                if (m_listInstrumentConnections.ContainsKey(IPAddress))
                {
                    m_listInstrumentConnections.Remove(IPAddress);
                }
            }
            catch { }
            if (m_postRunPendingFileTransferList.ContainsKey(IPAddress))
            {
                PostRunPendingFileTransferInfo pendinFileTransferInfo = m_postRunPendingFileTransferList[IPAddress];
                // A post-run transfer still in progress is cancelled before its entry is dropped,
                // so no transfer is left running for an instrument that is no longer tracked.
                if (pendinFileTransferInfo.IsTransferingPostRunFile)
                {
                    pendinFileTransferInfo.CancelPostRunFileTransfer();
                }
                m_postRunPendingFileTransferList.Remove(IPAddress);
            }

            if (m_currentInstrumentFTPEnableList.ContainsKey(IPAddress))
                m_currentInstrumentFTPEnableList.Remove(IPAddress);
        }

        #endregion

        #region Private Utility Functions

        /// <summary>
        /// Initializes the settings for DCAM
        /// </summary>
        private void InitializeSetting()
        {
            ushort timeoutInTicks;
            // The ?? default only applies when the setting is missing. A value that is present but
            // does not parse leaves timeoutInTicks at 0 rather than 450.
            ushort.TryParse(m_ariaMxConfigurationService.GetAppSetting("TimeOut") ?? "450", out timeoutInTicks);
            this.TimeOut = timeoutInTicks;
            bool logEvent = false;
            bool.TryParse(m_ariaMxConfigurationService.GetAppSetting("LogEvent"), out logEvent);
            this.LogEvent = logEvent;
            bool logCommMsg = false;
            bool.TryParse(m_ariaMxConfigurationService.GetAppSetting("LogCommunicationMessage"), out logCommMsg);
            this.LogCommunicationMessage = logCommMsg;
            // The configured value is scaled by 10. For example, the default 450 becomes 4500,
            // which is stored both as the response wait and back into TimeOut. Convert.ToUInt16
            // throws if the result exceeds 65535, which happens when the setting is above 6553.
            m_communicationResponseTimeOut = TimeOut * 10;
            TimeOut = Convert.ToUInt16(m_communicationResponseTimeOut);

            int connectTimeoutInSec;
            int.TryParse(m_ariaMxConfigurationService.GetAppSetting("CommunicationTimeout") ?? "3000", out connectTimeoutInSec);
            m_communicationTimeout = connectTimeoutInSec;

            int connectRetry;
            int.TryParse(m_ariaMxConfigurationService.GetAppSetting("CommunicationRetry") ?? "3", out connectRetry);
            m_communicationRetry = connectRetry;

            m_appVersion = m_ariaMxConfigurationService.GetAppSetting("ApplicationVersion");
            // The data file extension follows the configured application version: AMXD when it is
            // missing or equals "AriaMx", and ADXD for anything else.
            if (string.IsNullOrEmpty(m_appVersion) || m_appVersion.Equals("AriaMx"))
                m_ext = "AMXD";
            else
                m_ext = "ADXD";
        }

        /// <summary>
        /// Gets the communicator service for the instrument
        /// </summary>
        /// <param name="serverIPAddress">Specifies the server IP address</param>
        /// <returns>ICommunicatorService object or null</returns>
        private CommunicatorService.ICommunicatorService GetCommunicatorService(string serverIPAddress)
        {
            InstrumentConnection instConnection;
            // A connection whose communicator type has no registered service also yields null, so
            // callers must null-check the result.
            m_listInstrumentConnections.TryGetValue(serverIPAddress, out instConnection);
            CommunicatorService.ICommunicatorService communicatorService = null;
            if (instConnection != null)
                m_instrumentCommunicatorService.TryGetValue(instConnection.CommunicatorType, out communicatorService);
            instConnection = null;

            return communicatorService;
        }
        #endregion

        #region ISocketService Members
        /// <summary>
        /// Gets the singleton instance of the Instrument Socket
        /// </summary>
        /// <returns>InstrumentSocket object or null</returns>
        public static InstrumentSocket GetInstrumentSocket()
        {
            // The instance is created lazily and without a lock, so concurrent first calls could
            // each construct one.
            if (m_socket == null)
            {
                m_socket = new InstrumentSocket();
            }

            if (m_socket != null)
            {
                // The singleton is only handed out once every registered communicator service
                // exists. An empty registry or any null entry returns null even though the
                // instance was created.
                if (m_socket.m_instrumentCommunicatorService.Count == 0)
                    return null;

                foreach (var serviceType in m_socket.m_instrumentCommunicatorService.Keys)
                {
                    if (m_socket.m_instrumentCommunicatorService[serviceType] == null)
                        return null;
                }

                return m_socket;
            }
            return null;
        }
        /// <summary>
        /// Checks if instrument server is connected
        /// </summary>
        /// <param name="serveripaddress">Specifies IP Address of the instrument</param>
        /// <returns>True:Connected. False:Disconnected</returns>
        public InstrumentState IsConnected(string serveripaddress)
        {
            InstrumentConnection instConnection;
            m_listInstrumentConnections.TryGetValue(serveripaddress, out instConnection);
            if (instConnection != null)
                return instConnection.Connected;
            return InstrumentState.No;
        }

        /// <summary>
        /// Sets the connection state
        /// </summary>
        /// <param name="serveripaddress">IP address of the instrument</param>
        /// <param name="state">Connection state</param>
        public void SetConnected(string serveripaddress, InstrumentState state)
        {
            InstrumentConnection instConnection;
            m_listInstrumentConnections.TryGetValue(serveripaddress, out instConnection);

            if (instConnection != null)
                instConnection.Connected = state;
        }

        /// <summary>
        /// Returns if the instrument is captured by user
        /// </summary>
        /// <param name="serveripaddress">Specifies IP Address of the instrument</param>
        /// <returns>True:Captured. False:Not Captured</returns>
        public InstrumentState IsCaptured(string serveripaddress)
        {
            // Only the active connection can report capture. For every other IP the answer is No
            // regardless of HasCapture.
            if (serveripaddress.CompareTo(ActiveInstrumentConnection) == 0)
                return HasCapture;
            return InstrumentState.No;
        }

        /// <summary>
        /// Checks if an user has monitored the instrument
        /// </summary>
        /// <param name="serveripaddress">Instrument ip address</param>
        /// <returns>True: Under monitor, False:</returns>
        public InstrumentState IsMonitored(string serveripaddress)
        {
            // The active connection always counts as monitored. Other IPs rely on the
            // MonitoredClient flag in their last equipment status, and are No when no status has
            // arrived yet.
            if (ActiveInstrumentConnection == serveripaddress)
                return InstrumentState.Yes;
            InstrumentConnection instConnection;
            m_listInstrumentConnections.TryGetValue(serveripaddress, out instConnection);
            if (instConnection != null && instConnection.EquipmentStatus != null)
            {
                if (instConnection.EquipmentStatus.MonitoredClient == false)
                    return InstrumentState.No;
                else
                    return InstrumentState.Yes;

            }
            return InstrumentState.No;
        }

        /// <summary>
        /// Returns if an experiment is running
        /// </summary>
        /// <param name="serveripaddress">Specifies IP Address of the instrument</param>
        /// <returns>True:Running. False:Not Running</returns>
        public InstrumentState IsExpRunning(string serveripaddress)
        {
            InstrumentConnection instConnection;
            m_listInstrumentConnections.TryGetValue(serveripaddress, out instConnection);
            if (instConnection != null)
                return instConnection.IsRunning;

            return InstrumentState.No;
        }

        /// <summary>
        /// Checks if instrument server is available
        /// </summary>
        /// <param name="serveripaddress">Specifies IP Address of the instrument</param>
        /// <returns>True:Available. False:Another User using Instrument</returns>
        public InstrumentState IsAvailable(string serveripaddress)
        {
            InstrumentConnection instConnection = null;
            m_listInstrumentConnections.TryGetValue(serveripaddress, out instConnection);

            if (instConnection != null)
                return instConnection.InstrumentAvailable;
            return InstrumentState.No;
        }

        /// <summary>
        /// Returns if the instrument is in simulation mode
        /// </summary>
        /// <param name="serveripaddress">Specifies IP Address of the instrument</param>
        /// <returns>True:Simulated</returns>
        public bool IsInstrumentInSimulationMode(string serveripaddress)
        {
            InstrumentConnection instConnection = null;
            m_listInstrumentConnections.TryGetValue(serveripaddress, out instConnection);
            if (instConnection != null)
                return (instConnection.CommunicatorType == CommunicatorServiceType.Simulation);
            else
                return false;
        }

        /// <summary>
        /// Checks the user login state for instrument
        /// </summary>
        /// <param name="instrumentIPAddress">IP address of the instrument</param>
        /// <returns> True if user logged in</returns>
        public bool IsUserLoggedIn(string instrumentIPAddress)
        {
            return m_loggedInInstrumentInfo.ContainsKey(instrumentIPAddress);
        }

        /// <summary>
        /// Logs the user out of instrument session
        /// </summary>
        /// <param name="instrumentIPAddress">IP address of the instrument</param>
        public void UserLogOut(string instrumentIPAddress)
        {
            if (m_loggedInInstrumentInfo.ContainsKey(instrumentIPAddress))
            {
                m_loggedInInstrumentInfo.Remove(instrumentIPAddress);
            }

            //After sending the log out command we must reset the socket
            //because the instrument will close the socket from its end
            InstrumentConnection instConnection;
            // The connection is looked up before disconnecting because its port is needed to
            // reconnect. An IP that is not tracked leaves instConnection null, and no reconnect
            // is attempted.
            m_listInstrumentConnections.TryGetValue(instrumentIPAddress, out instConnection);
            // The instrument closes its socket after logout, so the PC side is torn down and
            // reopened here to stay usable.
            DisconnectFromSocket(instrumentIPAddress);
            if (instConnection != null)
                ConnectToSocket(instrumentIPAddress, instConnection.ServerPort, false);
        }

        /// <summary>
        /// Gets the user info of a logged in instrument
        /// </summary>
        /// <param name="instrumentIPAddress">IP address of the instrument</param>
        /// <param name="userInfo">Instrument user info</param>
        /// <returns>Memory allocation state</returns>
        public InstrumentState GetInstrumentLoggedInUserInfo(string instrumentIPAddress, out UserInfo userInfo)
        {
            // userInfo is always assigned, even on the No path, so callers get an empty object
            // rather than null.
            userInfo = new UserInfo();
            if (m_loggedInInstrumentInfo.ContainsKey(instrumentIPAddress))
            {
                userInfo = m_loggedInInstrumentInfo[instrumentIPAddress];
                return InstrumentState.Yes;
            }
            return InstrumentState.No;
        }

        /// <summary>
        /// Gets the primed user info for instrument
        /// </summary>
        /// <param name="instrumentIPAddress">IP address of the instrument</param>
        /// <param name="userInfo">Instrument user info</param>
        /// <returns>Memory allocation state</returns>
        public InstrumentState GetInstrumentPrimedUserInfo(string instrumentIPAddress, out UserInfo userInfo)
        {
            userInfo = new UserInfo();
            InstrumentConnection instConnection = null;
            m_listInstrumentConnections.TryGetValue(instrumentIPAddress, out instConnection);
            if (instConnection != null)
            {
                userInfo = instConnection.PrimedUserInfo;
                return InstrumentState.Yes;
            }
            return InstrumentState.No;
        }

        /// <summary>
        /// Gets the user info of an user that is monitoring the instrument
        /// </summary>
        /// <param name="instrumentIPAddress">IP address of the instrument</param>
        /// <param name="userInfo">Monitoring user info</param>
        /// <returns>Memory allocation state</returns>
        public InstrumentState GetInstrumentMonitoredUserInfo(string instrumentIPAddress, out UserInfo userInfo)
        {
            userInfo = new UserInfo();
            InstrumentConnection instConnection = null;
            m_listInstrumentConnections.TryGetValue(instrumentIPAddress, out instConnection);
            if (instConnection != null)
            {
                userInfo = instConnection.MonitoredUserInfo;
                return InstrumentState.Yes;
            }

            return InstrumentState.No;
        }

        /// <summary>
        /// Reconfigures network connection of the instrument
        /// </summary>
        /// <param name="macAddress">Existing MAC address of the instrument</param>
        /// <param name="serverIPAddress">Existing Server IP address of the instrument</param>
        /// <param name="subnetMask">New Subnet mask for the network</param>
        /// <param name="gatewayMask">New Gateway mask for the network</param>
        /// <param name="connectionPort">New TCP port for connection</param>
        /// <param name="discoveryport">New UDP port for discovery</param>
        public void ConfigureDevice(string macAddress, string serverIPAddress, string subnetMask,
            string gatewayMask, ushort connectionPort, ushort discoveryport)
        {
            CommunicatorService.ICommunicatorService communicatorService = GetCommunicatorService(serverIPAddress);
            if (communicatorService != null)
            {
                communicatorService.ConfigureInstrument(macAddress, serverIPAddress, subnetMask, gatewayMask, connectionPort, discoveryport, false);
                DiscoveryPort = discoveryport;
            }
        }

        /// <summary>
        /// Get the Dye Configuration Status from the Instrument (i.e dye that are in path 1 and Dye that are in path 2)
        /// </summary>
        /// <param name="serverIPAddress">specifies the ipaddress of the instrument</param>
        /// <returns>DyeConfigurationStatus object</returns>
        public DyeConfigurationStatus RequestDyeConfigurationStatus(string serverIPAddress)
        {
            int retVal = (int)GeneralResponse.Error;
            //Fill in the criteria for dye (-1) not found
            m_dyeConfigurationStatus = null;
            CommunicatorService.ICommunicatorService communicatorService = GetCommunicatorService(serverIPAddress);
            if (communicatorService != null)
            {
                // The wait handle is reset before sending, otherwise a stale signal would end the
                // wait immediately.
                m_waitDyeCfgResponse.Reset();

                retVal = communicatorService.RequestDyeConfigurationStatus(serverIPAddress);

                if (retVal == (int)GeneralResponse.NoError || retVal == (int)GeneralResponse.Warning)
                {
                    // The result of WaitOne is not checked; a timeout is detected only because
                    // m_dyeConfigurationStatus stays null.
                    m_waitDyeCfgResponse.WaitOne(m_communicationResponseTimeOut, false);

                    if (m_dyeConfigurationStatus != null)
                    {
                        return m_dyeConfigurationStatus;
                    }
                }
            }

            // On any failure, timeout or missing service, one -1 per path (m_maxPath entries) is
            // returned, meaning "dye not found", instead of null.
            List<int> criteria = new List<int>();
            for (int i = 0; i < m_maxPath; i++)
            {
                criteria.Add(-1);
            }

            return new DyeConfigurationStatus(criteria);
        }

        /// <summary>
        /// Reconfigures network connection of the instrument to Defaults
        /// </summary>
        /// <param name="macAddress">Existing MAC address of the instrument</param>
        /// <param name="serverIPAddress">Existing Server IP address of the instrument</param>
        /// <param name="subnetMask">Default Subnet mask for the network</param>
        /// <param name="gatewayMask">Default Gateway mask for the network</param>
        /// <param name="connectionPort">Default TCP port for connection</param>
        /// <param name="discoveryport">Default UDP port for discovery</param>
        public void ResetDefaults(string macAddress, string serverIPAddress, string subnetMask,
            string gatewayMask, ushort connectionPort, ushort discoveryport)
        {
            CommunicatorService.ICommunicatorService communicatorService = GetCommunicatorService(serverIPAddress);
            if (communicatorService != null)
            {
                communicatorService.ConfigureInstrument(macAddress, serverIPAddress, subnetMask, gatewayMask, connectionPort, discoveryport, true);
                // After a reset to defaults, the local discovery port is forced to 60710 rather
                // than to the discoveryport argument.
                DiscoveryPort = 60710;
            }
        }

        /// <summary>
        /// Interface method to start assay recovery
        /// </summary>
        /// <returns>int value to reflect error status of message posting</returns>
        public int StartAssayRecovery(string assayID, bool DataOnly)
        {
            CommunicatorService.ICommunicatorService communicatorService = GetCommunicatorService(this.ActiveInstrumentConnection);
            if (communicatorService != null)
            {
                return communicatorService.StartAssayRecovery(assayID, DataOnly);
            }
            // With no communicator service this returns 0, which callers cannot tell apart from a
            // value the service might return. The same applies to the other assay recovery
            // wrappers below.
            return 0;
        }

        /// <summary>
        /// Function to request next message in assay recovery sequence
        /// Needed because assay recovery uses an asynchronous communication model and this will
        /// ask the instrument for a new message, which will trigger an event which is monitored in MainWindow
        /// to allow reading of it.
        /// </summary>
        /// <param name="RequestPrevious">bool whether or not this is just a request to get the previous message
        /// presumably because we had a communication error</param>
        /// <returns>int value reflecting the error status from the message posting</returns>
        public int RequestNextAssayRecoveryMessage(bool RequestPrevious)
        {
            CommunicatorService.ICommunicatorService communicatorService = GetCommunicatorService(this.ActiveInstrumentConnection);
            if (communicatorService != null)
            {
                return communicatorService.RequestNextAssayRecoveryMessage(RequestPrevious);
            }
            return 0;
        }

        /// <summary>
        /// Function for waiting for an assay recovery message or the completion of the recovery process
        /// </summary>
        /// <returns></returns>
        public int WaitForAssayRecoverMessageOrComplete()
        {
            CommunicatorService.ICommunicatorService communicatorService = GetCommunicatorService(this.ActiveInstrumentConnection);
            if (communicatorService != null)
            {
                return communicatorService.WaitForAssayRecoverMessageOrComplete(TimeOut);
            }
            return 0;
        }

        /// <summary>
        /// Function for waiting for assay recovery to start after posting message
        /// </summary>
        /// <returns></returns>
        public int WaitForAssayRecoveryStart()
        {
            CommunicatorService.ICommunicatorService communicatorService = GetCommunicatorService(this.ActiveInstrumentConnection);
            if (communicatorService != null)
            {
                return communicatorService.WaitForAssayRecoveryStart(TimeOut);
            }
            return 0;
        }

        /// <summary>
        /// Interface function for aborting the assay recovery
        /// </summary>
        /// <returns></returns>
        public int AbortAssayRecovery(bool UserInitiated)
        {
            CommunicatorService.ICommunicatorService communicatorService = GetCommunicatorService(this.ActiveInstrumentConnection);
            if (communicatorService != null)
            {
                return communicatorService.AbortAssayRecovery(UserInitiated);
            }
            return 0;
        }

        public void Initialize(IThermalProfileProtocolModel thermalProfileModel, bool bUseRealInstrument)
        {
            string[] commandLineArgs = Environment.GetCommandLineArgs();

            #region /mock /ip /port /mockheadersize /log /corruptdata - check if to use mock
            string ipAddress = "";
            ushort port = 0;
            string mockHeaderSize = "64";
            string assayType = "";
            string corruptData = "";
            string logArg = "";

            int argIndex = Array.FindIndex(commandLineArgs, arg => arg == "/mock" || arg == "-mock");
            // The incoming flag is overwritten: only the presence of /mock or -mock on the command
            // line decides mock mode.
            bUseRealInstrument = argIndex < 0;

            // The dash forms are matched only as the exact text "-ip:", and the port search also
            // matches "-ip:". For either of those, Split(':')[1] is empty, and Convert.ToUInt16 on
            // an empty string throws.
            argIndex = Array.FindIndex(commandLineArgs, arg => arg.StartsWith("/ip:") || arg == "-ip:");
            if (argIndex >= 0)
                ipAddress = commandLineArgs[argIndex].Split(':')[1];

            argIndex = Array.FindIndex(commandLineArgs, arg => arg.StartsWith("/port:") || arg == "-ip:");
            if (argIndex >= 0)
                port = Convert.ToUInt16(commandLineArgs[argIndex].Split(':')[1]);

            argIndex = Array.FindIndex(commandLineArgs, arg => arg.StartsWith("/mockheadersize:") || arg == "-mockheadersize:");
            bool hasMockHeaderSize = argIndex >= 0;
            // The whole argument, including its switch, is kept, because it is passed through
            // unchanged to the experiment definition below.
            if (hasMockHeaderSize)
                mockHeaderSize = commandLineArgs[argIndex];

            argIndex = Array.FindIndex(commandLineArgs, arg => arg.StartsWith("/log:") || arg == "-log:");
            bool hasLog = argIndex >= 0;
            if (hasLog)
                logArg = commandLineArgs[argIndex];

            argIndex = Array.FindIndex(commandLineArgs, arg => arg.StartsWith("/corruptdata:") || arg == "-corruptdata:");
            bool hasCorruptData = argIndex >= 0;
            if (hasCorruptData)
                corruptData = commandLineArgs[argIndex];

            string[] assayTypeArgs = { "ALLELEDISCRIMINATION", "COMPARITIVEQUANTMULTIPLEX", "COMPARITIVEQUANT", "QPCR4", "QPCR5", "QPCR10", "SYBRGREEN2FOLD", "SYBRGREENUNIFORM" };
            argIndex = Array.FindIndex(commandLineArgs, arg => assayTypeArgs.Any(type => arg == "/" + type || arg == "-" + type));
            bool hasAssayType = argIndex >= 0;
            if (hasAssayType)
                assayType = commandLineArgs[argIndex];

            bool animate = commandLineArgs.Any(arg => arg == "/animate" || arg == "-animate");

            m_thermalProfileProtocolModel = (ThermalProfileProtocolModel)thermalProfileModel;

            // The definition string starts with the quoted mock.dat path in the current directory.
            // Segments, plateaus and options are then appended as space-separated switches.
            string strPath = "\"" + Directory.GetCurrentDirectory() + "\\mock.dat\" "; // (3) Name of the new file definitions

            for (int i = 0; i < thermalProfileModel.SegmentCount; i++)
            {
                ThermalProfileProtocolSegment profileProtocolSegment = (ThermalProfileProtocolSegment)thermalProfileModel.GetSegment(i);
                // /c:segment:cycles sets the requested cycle count for each segment.
                strPath += " /c:" + i.ToString() + ":" + profileProtocolSegment.NumberOfCyclesRequested + " ";

                int Intervalindex = 0, plateauID = 0, flags = 0;
                foreach (ThermalProfileProtocolInterval profileProtocolInterval in profileProtocolSegment.IntervalList)
                {
                    // Intervals are assumed to alternate ramp then plateau. Even positions set the
                    // collection flag (128 when collecting), and odd positions are cast to a
                    // plateau, which throws if the order is broken.
                    if (Intervalindex % 2 == 0)
                    {
                        flags = (profileProtocolInterval.CollectionType != CollectionType.None) ? 128 : 0;
                    }
                    else
                    {
                        var profileProtocolPlateauLeft = (ThermalProfileProtocolPlateau)profileProtocolInterval;
                        var DurationInSeconds = profileProtocolPlateauLeft.DurationInSeconds;
                        var LeftTemperature = profileProtocolPlateauLeft.LeftTemperature;
                        if (profileProtocolInterval.CollectionType != CollectionType.None)
                            flags |= 1;
                        // /e:segment:plateau:seconds:left:right:flags. The plateau ID counts
                        // plateaus only, restarting at 0 in every segment.
                        strPath += "/e:" + i.ToString() + ":" + plateauID + ":" + DurationInSeconds + ":";
                        strPath += profileProtocolPlateauLeft.LeftTemperature + ":";
                        strPath += profileProtocolPlateauLeft.RightTemperature + ":" + flags + " ";
                        plateauID++;
                    }
                    Intervalindex++;
                }
            }

            #region build strPath with 2 variables meltincrement and fast ramp
            int meltIncrement;
            // This value is read from AriaMxConfigurationManager.Current, while the ramp rates
            // below use the injected service.
            int.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("MeltIncrement") ?? "20", out meltIncrement);

            int newRampRate;

            try
            {
                int fastRampValue, normalRampValue;

                int.TryParse(m_ariaMxConfigurationService.GetAppSetting("FastRampRate") ?? "25", out fastRampValue);
                int.TryParse(m_ariaMxConfigurationService.GetAppSetting("NormalRampRate") ?? "15", out normalRampValue);

                // The ramp rate defaults to 25 for fast and 15 for normal, both when a setting is
                // missing and when the lookup throws SettingsPropertyNotFoundException.
                newRampRate = thermalProfileModel.IsFastRamping ? fastRampValue : normalRampValue;
            }
            catch (SettingsPropertyNotFoundException)
            {
                newRampRate = thermalProfileModel.IsFastRamping ? 25 : 15;
            }

            int acquisitionRate = 10;
            int scanRate = 10;

            int length = thermalProfileModel.ThermalProfileSetupID.Length;

            strPath += " /id:" + thermalProfileModel.ThermalProfileSetupID + " /scan:" + scanRate
                + " /stab:" + acquisitionRate + " /r:" + newRampRate + " /maxrate:25 /m:" + meltIncrement + " /f ";
            #endregion
            if (!bUseRealInstrument) strPath += "/mock ";
            #region Check CommandLine args to find the exact script to be used

            if (hasAssayType) strPath += assayType + " ";
            if (hasMockHeaderSize) strPath += mockHeaderSize + " ";
            if (hasCorruptData) strPath += corruptData + " ";
            if (hasLog) strPath += logArg + " ";
            if (animate) strPath += "/animate ";
            #endregion

            // Without an active tracked connection nothing is sent, although the model above has
            // already been stored.
            if (!m_listInstrumentConnections.ContainsKey(this.ActiveInstrumentConnection)) return;
            // /ip: and /port: on the command line override the active connection's endpoint before
            // any connect.
            if (ipAddress != "")
                m_listInstrumentConnections[this.ActiveInstrumentConnection].ServerIP = ipAddress;
            if (port != 0)
                m_listInstrumentConnections[this.ActiveInstrumentConnection].ServerPort = port;
            // A connection is only opened when the state is No. Other states, such as Pending, are
            // left alone.
            if (m_listInstrumentConnections[this.ActiveInstrumentConnection].Connected == InstrumentState.No)
                ConnectToSocket(m_listInstrumentConnections[this.ActiveInstrumentConnection].ServerIP,
                m_listInstrumentConnections[this.ActiveInstrumentConnection].ServerPort,
                true, m_listInstrumentConnections[this.ActiveInstrumentConnection].CommunicatorType);

            CommunicatorService.ICommunicatorService communicatorService = GetCommunicatorService(this.ActiveInstrumentConnection);
            if (communicatorService != null)
                communicatorService.SetExperimentDefinition(strPath);



            #endregion
        }

        public InstrumentState StartRun()
        {
            // The parameterless overload runs with an empty experiment key and the 5X block, so
            // its run is not tagged with any experiment.
            return StartRun("", PlateBlockType._5X);
        }

        /// <summary>
        /// Starts a run on the instrument after all criterias are met
        /// </summary>
        public InstrumentState StartRun(string runExperimentKey, PlateBlockType currentRunPlateBlockType)
        {
            #region Criterias to be Met
            //1. instrument must be connected
            if (!this.m_listInstrumentConnections.ContainsKey(this.ActiveInstrumentConnection))
                return InstrumentState.LostConnection;
            CommunicatorService.ICommunicatorService communicatorService = GetCommunicatorService(this.ActiveInstrumentConnection);
            if (communicatorService == null) return InstrumentState.No;

            // The key is cleared up front and is set again just before the start command, so the
            // first data packet of the run is kept; every failed return leaves it empty.
            this.CurrentRunningExperimentKey = string.Empty;
            InstrumentConnection instConnection = this.m_listInstrumentConnections[this.ActiveInstrumentConnection];
            // In mock mode, capture and connection are forced to Yes, so the capture request below
            // is skipped.
            if (communicatorService.MockMode)
            {
                this.HasCapture = InstrumentState.Yes;
                instConnection.Connected = InstrumentState.Yes;
            }
            if (instConnection.Connected == InstrumentState.Yes)
            {
                //2. Instrument must be available and not running and the PC must have captured it
                bool capturePerformed = false;
                //if communicatorService.MockMode = true no need to request for capture at the instrument
                if (!communicatorService.MockMode && this.HasCapture != InstrumentState.Yes)
                {
                    if (instConnection.InstrumentAvailable != InstrumentState.Yes)
                        return InstrumentState.Unavailable;

                    // CaptureMonitorRelease waits for the capture response itself; a capture that
                    // is refused or not answered abandons the start with the state it gives.
                    InstrumentState captureState = this.CaptureMonitorRelease(true, true, false, this.ActiveInstrumentConnection);
                    if (captureState == InstrumentState.Yes)
                        capturePerformed = true;
                    else
                        return captureState;
                }

                if ((this.HasCapture == InstrumentState.Yes) || capturePerformed)
                {
                    //3. Check Door status and Home position
                    if (instConnection.EquipmentStatus.AccessDoorClosed == false)
                        return InstrumentState.DoorOpened;

                    if (instConnection.EquipmentStatus.HomePosition == false)
                    {
                        // When the block is not at home, a Load(false) is sent before reporting
                        // the failure. This is sent through m_socket rather than this instance.
                        m_socket.Load(false);
                        return InstrumentState.HomePositionFailed;
                    }
                    if (instConnection.EquipmentStatus.DetectorAccessPosition == true)
                        return InstrumentState.DetectorAccessFailed;

                    //4. after all things are met transmit the Experiment definition
                    if (m_simulationMode)
                    {
                        long postStatus = -1;
                        int attemptsCount = 0;

                        //4A: If its not a Paused Experiment, post the thermal parameters
                        if (!Paused)
                        {
                            // This is cleared before posting so that only a fresh response from
                            // the instrument can set it again.
                            this.AssayDefinitionDefined = false;
                            int rate = this.GetRampRate(m_thermalProfileProtocolModel.IsFastRamping);
                            int increment = this.GetMeltIncrement();

                            postStatus = communicatorService.PostThermalProfileDefinition(m_thermalProfileProtocolModel, rate, increment);
                            //give a chance to post command line. Timeout scenario
                            instConnection.IsRunning = InstrumentState.Pending;

                            // The post is retried up to 5 times. The same counter then limits the
                            // response wait that follows, so failed posts use up the budget for
                            // waiting.
                            while (postStatus != (long)GeneralResponse.NoError && attemptsCount < 5)
                            {
                                postStatus = communicatorService.PostThermalProfileDefinition(m_thermalProfileProtocolModel, rate, increment);
                                attemptsCount++;
                            }

                            //after posting, wait until the instrument responds back before proceeding
                            while ((!AssayDefinitionDefined || !ReadyToRun) && attemptsCount < 5)
                            {
                                instConnection.IsRunning = InstrumentState.Pending;
                                if (!m_waitExperimentStatusResponse.WaitOne(TimeOut * 2, false))
                                    attemptsCount++;
                                else
                                    continue;
                            }

                            if (!AssayDefinitionDefined)
                                return InstrumentState.ExperimentDefinitionError;

                            if (!ReadyToRun || attemptsCount >= 5)
                                return InstrumentState.ReadyToRunFailed;

                            postStatus = communicatorService.RequestEstimatedRunTime();
                            // The estimated run time response is waited for but not required; a
                            // timeout does not stop the run.
                            m_waitEstimatedRunTimeResponse.WaitOne(TimeOut * 2, false);

                            m_leftTemp1.Clear();
                            m_leftTemp2.Clear();
                            m_leftTemp3.Clear();
                            m_rightTemp1.Clear();
                            m_rightTemp2.Clear();
                            m_rightTemp3.Clear();
                        }

                        // The counters are reset so that the start command gets its own 5 tries,
                        // independent of the definition phase.
                        postStatus = -1;
                        attemptsCount = 0;
                        //only runs in this method are considered amplification as far as experiment data is concerned
                        //all other calls simply set it to a new default
                        this.CurrentRunningExperimentKey = runExperimentKey;
                        this.CurrentExperimentPlateBlockType = currentRunPlateBlockType;
                        //4B: start the experiment on the instrument console
                        while (postStatus != (long)GeneralResponse.NoError && attemptsCount < 5)
                        {
                            postStatus = communicatorService.StartRun();
                            if (postStatus == (long)GeneralResponse.NoError)
                                m_listInstrumentConnections[this.ActiveInstrumentConnection].IsRunning = InstrumentState.Pending;
                            else
                                attemptsCount++;
                        }

                        if (attemptsCount >= 5)
                        {
                            this.CurrentRunningExperimentKey = string.Empty;
                            return InstrumentState.TimedOut;
                        }

                        //5. Wait for Run Start Response
                        if (m_waitRunStatusResponse.WaitOne(TimeOut * 10, false))
                        {
                            RunTimeResponseRate = 0;
                            m_isRunAbortedFromPC = false;

                            RunExperimentEventArgs notificationEventArgs = new RunExperimentEventArgs(this.CurrentRunningExperimentKey);
                            OnStartRunExperimentNotification(notificationEventArgs);

                            return InstrumentState.Yes;
                        }
                        else
                        {
                            this.CurrentRunningExperimentKey = string.Empty;
                            return InstrumentState.TimedOut;
                        }
                    }
                }
                else
                {
                    // The capture attempt did not yield capture, so the state recorded by the
                    // capture/release handling is returned.
                    return m_captureReleaseState;
                }
            }
            else
            {
                return InstrumentState.LostConnection;
            }
            return InstrumentState.LostConnection;
            #endregion
        }


        #endregion

    }
}
