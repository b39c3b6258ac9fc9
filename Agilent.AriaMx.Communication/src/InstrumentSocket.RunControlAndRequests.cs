using System;
using System.Collections.Generic;

using System.Threading;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.ModelNew.Generic.Plate;

using Agilent.AriaMx.Communication.CommunicatorService;



namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// Provides a socket object that is able to communicate with a remote server
    /// </summary>
    public partial class InstrumentSocket : ISocketService, IInstrumentConnector, IDisposable
    {
        #region Public methods

        /// <summary>
        /// AbortRun method is used to abort the run on the instrument that is currently in capture
        /// </summary>
        public InstrumentState AbortRun(Boolean discardData)
        {
            String currentIP = ActiveInstrumentConnection;
            CommunicatorService.ICommunicatorService pcService = GetCommunicatorService(ActiveInstrumentConnection);
            // Without a service for the active address nothing is sent and the result is No; this
            // check comes before the table lookup, so a missing service wins over a missing entry.
            if (pcService == null)
            {
                return InstrumentState.No;
            }
            // An address that has a service but no entry in the connection table is reported as
            // LostConnection.
            if (!m_listInstrumentConnections.ContainsKey(currentIP))
            {
                return InstrumentState.LostConnection;
            }
            // The flag is set before the state checks, so it stays set even when no abort command
            // ends up being sent.
            m_isRunAbortedFromPC = true;
            Int32 result = -1;
            InstrumentConnection con = m_listInstrumentConnections[currentIP];
            if (con.Connected != InstrumentState.Yes)
            {
                return InstrumentState.Yes;
            }

            // An abort is sent while a run is active or still Pending, whereas PauseRun and
            // ResumeRun only accept Yes.
            if (con.IsRunning == InstrumentState.Yes ||
                con.IsRunning == InstrumentState.Pending)
            {
                // Up to three attempts are made, and the first reply of 1 returns Yes at once.
                // Example: replies 2, 2, 2 leave result at 2 and give TimedOut, while replies 0,
                // 2, 0 leave 0 and give No, because only the last reply counts.
                for (int i = 0; result != 1 && i < 3; i++)
                {
                    result = pcService.AbortRun(discardData);
                    if (result == 1)
                    {
                        return InstrumentState.Yes;
                    }
                }
            }

            // result is still -1 when no command was sent, so that case falls through to No.
            if (result == 2)
            {
                return InstrumentState.TimedOut;
            }
            return InstrumentState.No;

        }

        /// <summary>
        /// PauseRun() method is used to pause instrument running instrument
        /// </summary>
        public InstrumentState PauseRun()
        {
            // Unlike AbortRun, the table check comes before the service lookup, so a missing entry
            // gives LostConnection even when no service exists.
            if (!m_listInstrumentConnections.ContainsKey(ActiveInstrumentConnection))
            {
                return InstrumentState.LostConnection;
            }
            CommunicatorService.ICommunicatorService pcService = GetCommunicatorService(ActiveInstrumentConnection);
            if (pcService == null)
            {
                return InstrumentState.No;
            }

            Int32 result = -1;
            if (m_listInstrumentConnections[ActiveInstrumentConnection].Connected != InstrumentState.Yes)
            {
                return InstrumentState.Yes;
            }
            // A pause is only attempted when IsRunning is exactly Yes; a Pending run gets No
            // without any command being sent.
            if (m_listInstrumentConnections[ActiveInstrumentConnection].IsRunning == InstrumentState.Yes)
            {
                // This is the same three-attempt loop as in AbortRun: a reply of 1 returns Yes,
                // and otherwise the last reply decides between TimedOut (2) and No.
                for (int i = 0; result != 1 && i < 3; i++)
                {
                    result = pcService.PauseRun();
                    if (result == 1)
                    {
                        return InstrumentState.Yes;
                    }
                }
            }
            if (result == 2)
            {
                return InstrumentState.TimedOut;
            }
            return InstrumentState.No;
        }

        /// <summary>
        /// ResumeRun() method is used to resume a paused instrument running experiment
        /// </summary>
        public InstrumentState ResumeRun()
        {
            // The checks run in the same order as in PauseRun: table entry, service, connected
            // state, then running state.
            if (!m_listInstrumentConnections.ContainsKey(ActiveInstrumentConnection))
            {
                return InstrumentState.LostConnection;
            }
            CommunicatorService.ICommunicatorService pcService = GetCommunicatorService(ActiveInstrumentConnection);
            if (pcService == null)
            {
                return InstrumentState.No;
            }
            Int32 result = -1;
            if (m_listInstrumentConnections[ActiveInstrumentConnection].Connected != InstrumentState.Yes)
            {
                return InstrumentState.Yes;
            }
            if (m_listInstrumentConnections[ActiveInstrumentConnection].IsRunning == InstrumentState.Yes)
            {
                // A reply of 1 on any of the three attempts returns Yes; after three failures the
                // last reply decides between TimedOut and No.
                for (int i = 0; result != 1 && i < 3; i++)
                {
                    result = pcService.ResumeRun();
                    if (result == 1)
                    {
                        return InstrumentState.Yes;
                    }
                }
            }
            if (result == 2)
            {
                return InstrumentState.TimedOut;
            }
            return InstrumentState.No;          
        }

        /// <summary>
        /// Load() method is used to load and unload the instrument tray
        /// </summary>
        public InstrumentState Load(Boolean isload)
        {
            // Load differs from the run commands: a connection that is not Connected Yes returns
            // No, and the command is sent once with no retry.
            if (!m_listInstrumentConnections.ContainsKey(ActiveInstrumentConnection))
            {
                return InstrumentState.LostConnection;
            }
            Int32 result = -1;
            if (m_listInstrumentConnections[ActiveInstrumentConnection].Connected != InstrumentState.Yes)
            {
                return InstrumentState.No;
            }
            CommunicatorService.ICommunicatorService pcService = GetCommunicatorService(ActiveInstrumentConnection);
            if (pcService == null)
            {
                return InstrumentState.No;
            }
            // Reply 1 maps to Yes, 2 to TimedOut, and any other value to No.
            result = pcService.Load(isload);
            if( result == 1)
            {
                return InstrumentState.Yes;
            }
            else if (result == 2)
            {
                return InstrumentState.TimedOut;
            }
            return InstrumentState.No;
        }

        /// <summary>
        /// Discover method is used to discover instruments available in the network.
        /// </summary>
        public void Discover()
        {
            // Discovery is sent through every registered communicator service, each using the
            // DiscoveryPort property.
            foreach (CommunicatorServiceType key in m_instrumentCommunicatorService.Keys)
            {
                m_instrumentCommunicatorService[key].Discover(DiscoveryPort);
            }            
        }

        /// <summary>
        /// Discover method overload is used to discover instruments available in the network
        /// takes the port to be used for Discovery as input
        /// </summary>
        public void Discover(UInt16 discoveryport)
        {
            // Same as the parameterless Discover, but every service uses the port supplied by the
            // caller.
            foreach (CommunicatorServiceType key in m_instrumentCommunicatorService.Keys)
            {
                m_instrumentCommunicatorService[key].Discover(discoveryport);
            }
        }

        /// <summary>
        /// Discover method is used to discover instruments available in the network
        /// takes IP Address and port of the instrument which is in the current capture
        /// </summary>
        public void DiscoverLastUsed(string serverIP,UInt16 serverPort)
        {
            // The cast keeps only the low 16 bits of the process id; for example, an id of 70000
            // becomes 4464. This value goes to each service together with the MAC and the
            // remembered instrument address.
            UInt16 aPid = (ushort)System.Diagnostics.Process.GetCurrentProcess().Id;
            foreach (CommunicatorServiceType key in m_instrumentCommunicatorService.Keys)
            {
                m_instrumentCommunicatorService[key].DiscoverLastUsed(serverIP, serverPort, ServerMAC, aPid);
            }            
        }
        
        /// <summary>
        /// CaptureMonitorRelease() method is used to send Capture, Monitor or Release command to the instrument.
        /// </summary>
        public InstrumentState CaptureMonitorRelease(Boolean isCapture, Boolean isMonitor, Boolean isRelease, String serverIPaddress)
        {
            // The service is chosen by the given address rather than by
            // ActiveInstrumentConnection, so the command can target an instrument other than the
            // active one.
            CommunicatorService.ICommunicatorService pcService = GetCommunicatorService(serverIPaddress);
            if (pcService == null)
            {
                return InstrumentState.No;
            }

            //Name of the user logged in to The client applicaion
            String primedUsername = string.Empty;
            InstrumentUserLevel primedUserLevel = InstrumentUserLevel.None;
            string cfrDatabaseName= string.Empty;
           
            // User details are sent only with a capture; for monitor or release the name stays
            // empty and the level stays None. With no logged-in entry for the address, the
            // instrument is primed as Guest with no CFR database name.
            if (isCapture)
            {
                //Priming user level should be updated only during Capture
                if (m_loggedInInstrumentInfo.ContainsKey(serverIPaddress))
                {
                    primedUsername = m_loggedInInstrumentInfo[serverIPaddress].UserName;
                    primedUserLevel = m_loggedInInstrumentInfo[serverIPaddress].UserLevel;
                    cfrDatabaseName = m_loggedInInstrumentInfo[serverIPaddress].CFRDatabaseName;
                }
                else
                {
                    primedUsername = "Guest";
                    primedUserLevel = InstrumentUserLevel.Guest;
                }
            }
            // The handle is reset before sending, so only a response that arrives after this point
            // can release the wait below.
            m_waitCaptureReleaseResponse.Reset();
            // Both the user level and the process id are cast to UInt16 for the service call.
            Int64 returnVal = pcService.CaptureMonitorRelease(isCapture, isMonitor, isRelease, primedUsername,(UInt16) primedUserLevel, serverIPaddress, ServerPort, ServerMAC, (UInt16)System.Diagnostics.Process.GetCurrentProcess().Id);

            // Returning here skips the wait, so the handle is left in its reset state.
            if (returnVal == 2) //sendto socket took more than 3 seconds
                return InstrumentState.TimedOut;

            // Blocks for up to m_communicationResponseTimeOut; if the handle is not set in that
            // time, the result is TimedOut whatever the flags are.
            if (m_waitCaptureReleaseResponse.WaitOne(m_communicationResponseTimeOut, false))
            {
                if (isRelease == false)
                {
                    //Case 1: for Monitor

                    bool isMonitorRunning = false;
                    bool isMonitoringOtherInstrument = false;

                    isMonitorRunning = (HasCapture == InstrumentState.Yes);
                    isMonitoringOtherInstrument = (ActiveInstrumentConnection != "0.0.0.0");

                    if (isCapture)
                    {
                        // The primed user details are stored and the PrimedUserResponse event is
                        // raised only when the capture succeeded and the address has a table
                        // entry.
                        if (isMonitorRunning && m_listInstrumentConnections.ContainsKey(serverIPaddress))
                        {
                            //Update the priming user details
                            m_listInstrumentConnections[serverIPaddress].PrimedUserInfo.UserName = primedUsername;
                            m_listInstrumentConnections[serverIPaddress].PrimedUserInfo.UserLevel = primedUserLevel;
                            m_listInstrumentConnections[serverIPaddress].PrimedUserInfo.CFRDatabaseName = cfrDatabaseName;

                            PrimedUserResponseEventArgs primedUserResponseEventArgs = new PrimedUserResponseEventArgs(serverIPaddress,
                                primedUsername, primedUserLevel,cfrDatabaseName);
                            OnPrimedUserResponse(primedUserResponseEventArgs);
                        }
                    }
                    if (isCapture)
                    {
                        if (isMonitor)
                        {
                            if (isMonitorRunning && isMonitoringOtherInstrument)
                            {
                                return InstrumentState.Yes;
                            }
                            return m_captureReleaseState;
                        }
                    }

                    if (isCapture)
                    {
                        if (isMonitorRunning)
                        {
                            return InstrumentState.Yes;
                        }
                        return m_captureReleaseState;
                    }

                    if (isMonitor)
                    {
                        if (isMonitoringOtherInstrument)
                        {
                            return InstrumentState.Yes;
                        }
                        return m_captureReleaseState;
                    }

                    // With neither capture nor monitor set and no release, m_captureReleaseState
                    // is returned unchanged.
                    return m_captureReleaseState;
                }
                else
                {
                    // Case 2 is Release

                    bool isDisconnected = false;
                    bool isDisconnectedFromOtherInstrument = false;

                    // A release counts as done when capture is gone or the instrument reports
                    // itself available again. The table is indexed directly here, so
                    // serverIPaddress must have an entry or a KeyNotFoundException is thrown.
                    isDisconnected = (HasCapture == InstrumentState.No
                        || m_listInstrumentConnections[serverIPaddress].InstrumentAvailable == InstrumentState.Yes);

                    isDisconnectedFromOtherInstrument = (ActiveInstrumentConnection ==
                        "0.0.0.0");

                    // Release outcomes are always plain Yes or No, never m_captureReleaseState:
                    // capture plus monitor needs both tests to pass, capture alone needs
                    // isDisconnected, and monitor alone needs no active instrument.
                    if (isCapture)
                    {
                        if (isMonitor)
                        {
                            if (isDisconnected && isDisconnectedFromOtherInstrument)
                            {
                                return InstrumentState.Yes;
                            }
                            return InstrumentState.No;
                        }
                    }

                    if (isCapture)
                    {
                        if (isDisconnected)
                        {
                            return InstrumentState.Yes;
                        }
                        return InstrumentState.No;
                    }

                    if (isMonitor) //only monitoring release scenario
                    {
                        if (isDisconnectedFromOtherInstrument)
                        {
                            return InstrumentState.Yes;
                        }
                        return InstrumentState.No;
                    }

                    // A release with neither capture nor monitor set always returns No.
                    return InstrumentState.No;
                }
            }
            else
            {
                return InstrumentState.TimedOut;
            }
        }

        /// <summary>
        /// When no run is in progress, the estimate is cleared to 0 and then replaced by the
        /// service's EstimatedRunTime if a service exists for the active address. While a run is in
        /// progress, m_estimatedRunTimeInSecs is left unchanged.
        /// </summary>
        private void ComputeRunTime()
        {
            if (IsRunning != InstrumentState.Yes)
            {
                //Set the run elapsed time to 0, when instrument is not in run condition.
                m_estimatedRunTimeInSecs = 0;
                CommunicatorService.ICommunicatorService pcService = GetCommunicatorService(ActiveInstrumentConnection);
                if (pcService != null)
                {
                    m_estimatedRunTimeInSecs = pcService.EstimatedRunTime;
                }
            }
        }

        /// <summary>
        /// ConnectToSocket method is used to make connection with a specific remote server
        /// </summary>
        public InstrumentState ConnectToSocket(String serverip, UInt16 serverport, Boolean withcapture)
        {
            // An address equal to PC_IPAddress is routed to the Simulation service, and any other
            // address goes to the TCP service type held in m_tcpServiceType.
            CommunicatorServiceType communicatorType = serverip == PC_IPAddress ? CommunicatorServiceType.Simulation : m_tcpServiceType;
            return ConnectToSocket(serverip, serverport, withcapture, communicatorType);           
        }

        /// <summary>
        /// ConnectToSocket method is used to make connection with a specific remote server
        /// </summary>
        private InstrumentState ConnectToSocket(String serverip, UInt16 serverport, Boolean withcapture, CommunicatorServiceType communicatorServiceType)
        {
            // An existing entry always has its pending-disconnect mark cleared. If it is already
            // Connected Yes on the same port, Yes is returned without contacting the service.
            InstrumentConnection con = null;
            m_listInstrumentConnections.TryGetValue(serverip, out con);
            
            if (con != null)
            {
                con.IsPendingDisconnect = false;
                if (con.ServerPort == serverport && con.Connected == InstrumentState.Yes)
                {
                    return InstrumentState.Yes;            
                }
            }

            // If no service of the chosen type is registered, the result is No and the table is
            // left untouched.
            if (m_instrumentCommunicatorService.ContainsKey(communicatorServiceType))
            {
                Int32 result = 0;
                UInt16 aPid = (ushort)System.Diagnostics.Process.GetCurrentProcess().Id;
                // A new entry is made before the request goes out, since the service may report the
                // connection before ConnectToSocket returns; it is taken out again if nothing was sent.
                bool isNewConnection = !m_listInstrumentConnections.ContainsKey(serverip);
                // New entries start as Pending, with no run, the requested port and an empty MAC.
                if (isNewConnection)
                {
                    InstrumentConnection insConnection = new InstrumentConnection();
                    insConnection.CommunicatorType = communicatorServiceType;
                    insConnection.Connected = InstrumentState.Pending;
                    insConnection.IsRunning = InstrumentState.No;
                    insConnection.ServerIP = serverip;
                    insConnection.ServerPort = serverport;
                    insConnection.ServerMAC = "";
                    m_listInstrumentConnections.Add(serverip, insConnection);
                }
                result = m_instrumentCommunicatorService[communicatorServiceType].ConnectToSocket(serverip, serverport, ServerMAC, aPid, withcapture);
                // Only a reply of 1 counts as success; any other reply removes an entry added by
                // this call, while an entry that already existed is kept.
                if (result != 1 && isNewConnection)
                {
                    m_listInstrumentConnections.Remove(serverip);
                }

                if (result == 1)
                {
                    if (isNewConnection)
                    {
                        // For the local simulated instrument a Guest record is added, or an
                        // existing record is overwritten to Guest; CFRGuest is used instead when
                        // m_isCFRComplianceMode is set.
                        if (serverip == PC_IPAddress)
                        {
                            UserInfo userInfo = null;
                            m_loggedInInstrumentInfo.TryGetValue(serverip, out userInfo);
                            if (userInfo != null)
                            {
                                userInfo.UserName = "Guest";
                                userInfo.UserLevel = m_isCFRComplianceMode
                                    ? InstrumentUserLevel.CFRGuest
                                    : InstrumentUserLevel.Guest;
                            }
                            else
                            {
                                UserInfo guestUserInfo = new UserInfo()
                                {
                                    UserName = "Guest",
                                    UserLevel = m_isCFRComplianceMode
                                    ? InstrumentUserLevel.CFRGuest
                                    : InstrumentUserLevel.Guest
                                };
                                m_loggedInInstrumentInfo.Add(serverip, guestUserInfo);
                            }
                        }                        
                    }
                    else
                    {
                        // A successful connect to an address that is already known sets its entry
                        // back to Pending.
                        if (con != null)
                        {
                            con.Connected = InstrumentState.Pending;
                        }
                    }

                    // Only a connect with capture makes this address the active one and marks
                    // capture as Pending; in both cases a successful call returns Pending rather
                    // than Yes.
                    if (withcapture)
                    {
                        HasCapture = InstrumentState.Pending;
                        ActiveInstrumentConnection = serverip;
                    }

                    return InstrumentState.Pending;
                }
            }
            return InstrumentState.No;
        }

        /// <summary>
        /// DisconnectFromSocket method is used to close the socket connection to a specific remote server
        /// </summary>
        public Int32 DisconnectFromSocket(String serverip)
        {
            // The public overload never forces a disconnect, so a post-run file transfer that is
            // in progress keeps the connection open.
            return DisconnectFromSocket(serverip, false);
        }

        /// <summary>
        /// DisconnectFromSocket method is used to close the socket connection to a specific remote server
        /// </summary>
        private Int32 DisconnectFromSocket(string serverip, bool forceDisconnect)
        {
            // The port comes from the table entry; an unknown address, or one stored with port 0,
            // returns 0 without calling the service.
            UInt16 serverport = 0;
            InstrumentConnection con = null;
            m_listInstrumentConnections.TryGetValue(serverip, out con);
            if (con != null)
            {
                serverport = m_listInstrumentConnections[serverip].ServerPort;
            }
            if (serverport != 0)
            {
                return DisconnectFromSocket(serverip, serverport, false, forceDisconnect);
            }
            
            return 0;
        }

        /// <summary>
        /// DisconnectFromSocket method is used to close the socket connection to a specific remote server
        /// </summary>
        public Int32 DisconnectFromSocket(String serverip, UInt16 serverport, Boolean withreconnect, bool forceDisconnect)
        {
            //check if there any pending files to be transfered from the instrument
            // do not disconnect if there are any files pending 
            //do not reset IPaddress, port and node info of communicator so that it can be used for getting pending files
            InstrumentConnection con = null;
            m_listInstrumentConnections.TryGetValue(serverip, out con);
            if (con != null)
            {
                // Returning 1 here leaves the entry and the active address unchanged.
                if (!forceDisconnect && m_postRunPendingFileTransferList.ContainsKey(serverip) && m_postRunPendingFileTransferList[serverip].IsTransferingPostRunFile)
                {
                    return 1;
                }
                // The entry is marked disconnected and not running before the service is called.
                // If this was the active instrument, capture is dropped and the active address is
                // set to 0.0.0.0.
                con.Connected = InstrumentState.No;
                con.IsRunning = InstrumentState.No;

                if (serverip.CompareTo(ActiveInstrumentConnection) == 0)
                {
                    HasCapture = InstrumentState.No;
                    ActiveInstrumentConnection = "0.0.0.0";
                }
            }
            // The service is called even when the address has no table entry; its return value is
            // passed through, and 0 means there was no service.
            CommunicatorService.ICommunicatorService pcService = GetCommunicatorService(serverip);
            if (pcService != null)
            {
                return pcService.DisconnectFromSocket(serverip, serverport, ServerMAC, withreconnect);
            }            
            return 0;
        }

        /// <summary>
        /// DisconnectFromDiscoverySocket method is used to close the socket connection to a remote server on discovery socket
        /// </summary>
        public Int32 DisconnectFromDiscoverySocket(String serverip, UInt16 serverport)
        {
            Int32 result;

            // Only the first service the dictionary yields is called, and its result is returned;
            // with no services registered, the result is 1.
            foreach (CommunicatorServiceType key in m_instrumentCommunicatorService.Keys)
            {
                return result = m_instrumentCommunicatorService[key].DisconnectFromDiscoverySocket(serverip, serverport, ServerMAC);
            }
            return 1;
        }

        /// <summary>
        /// RequestInstrumentAvailability method is used to check if a specific socket of instrument is busy with proximity service
        /// </summary>
        public void RequestInstrumentAvailability(string serverip, UInt16 serverport)
        {
            // The request is only sent; this method does not wait for the availability answer.
            CommunicatorService.ICommunicatorService pcService = GetCommunicatorService(serverip);
            if (pcService != null)
            {
                pcService.RequestInstrumentAvailability(serverip, serverport, ServerMAC); 
            } 
        }


        /// <summary>
        /// RequestAssayOwner method is used to check if the experiment is created on the same PC
        /// This function checks if experiment ID exists in the instrument and matches with the experiment loaded on the software.
        /// </summary>
        public void RequestAssayOwner(String AssayID)
        {
            // Sends the assay id with the 16-bit process id and does not wait;
            // RequestAssayOwnerWaitforResponse is the blocking form of this request.
            UInt16 aPid = (ushort)System.Diagnostics.Process.GetCurrentProcess().Id;
            CommunicatorService.ICommunicatorService pcService = GetCommunicatorService(ActiveInstrumentConnection);
            if (pcService != null)
            {
                pcService.RequestAssayOwner(AssayID, aPid);
            }
        }
        /// <summary>
        /// The function which will call the RequestAssayOwner for local run
        /// </summary>
        /// <param name="AssayID"></param>
        /// <returns></returns>
        public AssayOwnerResponse RequestAssayOwnerWaitforResponse(String AssayID)
        {
            UInt16 aPid = (ushort)System.Diagnostics.Process.GetCurrentProcess().Id;
            // The response field is first reset to all false, so a timeout or a missing service
            // returns that all-false response.
            m_assayownerresponse = new AssayOwnerResponse(false, false, false);
            CommunicatorService.ICommunicatorService pcService = GetCommunicatorService(ActiveInstrumentConnection);
            if (pcService != null)
            {
                // The wait that follows lasts fifteen times TimeOut in milliseconds and its result
                // is ignored; for example, a TimeOut of 1000 waits up to 15000 ms. Whatever
                // m_assayownerresponse holds afterwards is returned.
                pcService.RequestAssayOwner(AssayID, aPid);

                //everytime when you touch socket you need to give Communication.TimeOut seconds
                m_waitAssayOwnerResponse.WaitOne(this.TimeOut * 15, false);
            }
            return m_assayownerresponse;
        }
        /// <summary>
        /// RequestDataPacket method is used to ask for a specific data packet based on its number (should be between 1 and TotalNumberOfPackets)
        /// </summary>
        public void RequestDataPacket(UInt16 PacketNumber)
        {
            // The packet number is passed through unchecked, so keeping it between 1 and
            // TotalNumberOfPackets is up to the caller.
            CommunicatorService.ICommunicatorService pcService = GetCommunicatorService(ActiveInstrumentConnection);
            if (pcService != null)
            {
                pcService.RequestDataPacket(PacketNumber);
            }
        }

        /// <summary>
        /// Sends a firmware version request and waits up to m_communicationResponseTimeOut for the
        /// response handle. The result is Yes when the handle is set, TimedOut when it is not, and
        /// No when there is no service or when an exception is thrown and logged.
        /// </summary>
        public InstrumentState RequestFirmware(String serverip, UInt16 serverport)
        {                  
            try
            {
                CommunicatorService.ICommunicatorService pcService = GetCommunicatorService(serverip);
                if (pcService != null)
                {
                    // The handle is reset before sending, so a signal left over from an earlier
                    // response cannot satisfy this wait.
                    m_waitFirmwareVersionResponse.Reset();
                    pcService.RequestFirmware(serverip, serverport, ServerMAC);                    
                    if (m_waitFirmwareVersionResponse.WaitOne(m_communicationResponseTimeOut, false))
                    {
                        return InstrumentState.Yes;
                    }
                    return InstrumentState.TimedOut;
                }
                return InstrumentState.No;

            }
            catch (Exception ex)
            {
                Logger.LogToTemp(ex.ToString());
                return InstrumentState.No;
            }
        }

        /// <summary>
        /// Records the requested address in m_reqEquipStatus_IPAddress, sends StartStop unchanged
        /// and waits up to TimeOut. A signalled handle gives Yes; a timeout or a missing service
        /// gives No.
        /// </summary>
        public InstrumentState RequestEquipmentStatus(String serverip, UInt16 serverport, Byte StartStop)
        {
            CommunicatorService.ICommunicatorService pcService = GetCommunicatorService(serverip);
            if (pcService != null)
            {
                m_reqEquipStatus_IPAddress = serverip;
                pcService.RequestEquipmentStatus(serverip, serverport, StartStop);

                if (m_waitReqEquipmentStatus.WaitOne(this.TimeOut, false))
                    return InstrumentState.Yes;
                else
                    return InstrumentState.No;
            }
            return InstrumentState.No;
        }

        /// <summary>
        /// Only asks the active instrument's service for the estimate; the value is read later
        /// through EstimatedRunTime, as ComputeRunTime does.
        /// </summary>
        public void RequestEstimatedRunTime()
        {
            CommunicatorService.ICommunicatorService pcService = GetCommunicatorService(ActiveInstrumentConnection);
            if (pcService != null)
            {
                pcService.RequestEstimatedRunTime();
            }
        }

        /// <summary>
        /// Makes the same request and wait as CheckPlateBlockType, but compares the reported
        /// InstrumentTotalWellsPerPlate with the fixed value 96.
        /// </summary>
        public InstrumentState RequestInstrumetWellsType(string serverIPAddress)
        {
            Agilent.AriaMx.Communication.CommunicatorService.ICommunicatorService pcService = GetCommunicatorService(serverIPAddress);
            if (pcService == null)
            {
                return InstrumentState.No;
            }
            // The handle is reset first, and the wells count is only compared after the handle is
            // set; a timeout returns TimedOut without any comparison.
            m_waitWellsTypeResponse.Reset();
            pcService.RequestWellsType(serverIPAddress);
            if (m_waitWellsTypeResponse.WaitOne(m_communicationResponseTimeOut, false))
            {
                if (this.InstrumentTotalWellsPerPlate != 96)
                {
                    return InstrumentState.PlateTypeMismatch;
                }
            }
            else
            { 
                return InstrumentState.TimedOut;
            }
            return InstrumentState.Yes;
        }

        /// <summary>
        /// Sends up to three identification requests, each followed by a wait of up to 2000 ms. The
        /// loop stops early only when the handle is set and m_lastResponseIPAddress equals
        /// serverIP, so a response from a different instrument leads to another attempt.
        /// </summary>
        public void RequestInstrumentIdentification(String serverIP, UInt16 connectionPort)
        {
            CommunicatorService.ICommunicatorService pcService = GetCommunicatorService(serverIP);
            if (pcService != null)
            {
                for (int i = 0; i < 3; i++)
                {
                    pcService.RequestInstrumentIdentification(serverIP, connectionPort);
                    if (m_waitInstrumentIdentification.WaitOne(2000, false) && serverIP == m_lastResponseIPAddress)
                        break;
                }
            }
        }

        /// <summary>
        /// AppRelease() method is used to Release all acquired instruments on App Exit
        /// </summary>
        public void AppRelease()
        {
            // Asks every registered service to release its instruments; the connection table is
            // not changed here.
            foreach (CommunicatorServiceType key in m_instrumentCommunicatorService.Keys)
            {
                m_instrumentCommunicatorService[key].AppRelease();
            }
        }

        /// <summary>
        /// Passes the flag to the active instrument's service; no reply is checked.
        /// </summary>
        public void EnableThermalVerfication(Boolean Enable)
        {
            CommunicatorService.ICommunicatorService pcService = GetCommunicatorService(ActiveInstrumentConnection);
            if (pcService != null)
            {
                pcService.EnableThermalVerfication(Enable);
            }
        }

        /// <summary>
        /// Sends the caller's serverMac, not the ServerMAC property that the other requests use.
        /// </summary>
        public void RequestInstrumentStatus(String serverip, UInt16 serverport, String serverMac)
        {
            CommunicatorService.ICommunicatorService pcService = GetCommunicatorService(serverip);
            if (pcService != null)
            {
                pcService.RequestInstrumentConectionStatus(serverip, serverport, serverMac);
            }
        }

        /// <summary>
        /// convert integer to instrument enumeration type
        /// </summary>
        /// <param name="errorCode"></param>
        /// <returns></returns>
        private InstrumentError GetInstrumentErrorCode(Int32 errorCode)
        {
            InstrumentError instrumentError = InstrumentError.Undefined;
            // Enum.TryParse accepts any numeric string, even one that matches no named value, so
            // an unlisted code comes back as that raw number cast to InstrumentError. The
            // Undefined fallback applies only when parsing fails.
            bool result = Enum.TryParse<InstrumentError>(errorCode.ToString(), out instrumentError);
            if (result)
            {
                return instrumentError;
            }
            return InstrumentError.Undefined;
        }

        /// <summary>
        /// Checks if the currently selected experiments plate block type (96/384) matches 
        /// that of the connected instrument
        /// </summary>
        /// <param name="currentExperimentBlockType">plate block type of the current experiments</param>
        /// <param name="serverIPAddress">IP address of the connected instrument</param>
        /// <returns></returns>
        public InstrumentState CheckPlateBlockType(PlateBlockType currentExperimentBlockType, string serverIPAddress)
        {

            // The PlateBlockType value is cast to Int32 and compared with the wells count, so the
            // enum's numeric values must equal the wells per plate. Example: a block type of 96
            // against an instrument reporting 384 gives PlateTypeMismatch.
            Agilent.AriaMx.Communication.CommunicatorService.ICommunicatorService pcService = GetCommunicatorService(serverIPAddress);
            if (pcService == null)
            {
                return InstrumentState.No;
            }
            m_waitWellsTypeResponse.Reset();
            pcService.RequestWellsType(serverIPAddress);
            if (m_waitWellsTypeResponse.WaitOne(m_communicationResponseTimeOut, false))
            {
                if (this.InstrumentTotalWellsPerPlate != (Int32)currentExperimentBlockType)
                {
                    return InstrumentState.PlateTypeMismatch;
                }
            }
            else
            {
                return InstrumentState.TimedOut;
            }
            return InstrumentState.Yes;           
        }

        /// <summary>
        /// convert integer to ExperimentRunStatus enumeration type
        /// </summary>
        /// <param name="runStatus">run status</param>
        /// <returns></returns>
        private ExperimentRunStatus GetExperimentRunStatus(Int32 runStatus)
        {
            // Codes 0 to 5 map in order; any other code, such as -1 or 6, is treated as RunIdle,
            // the same as 0.
            switch (runStatus)
            {
                case 0:
                    return ExperimentRunStatus.RunIdle;
                case 1:
                    return ExperimentRunStatus.RunInProgress;
                case 2:
                    return ExperimentRunStatus.RunPaused;
                case 3:
                    return ExperimentRunStatus.PreRunWaiting;
                case 4:
                    return ExperimentRunStatus.RunIncubate;
                case 5:
                    return ExperimentRunStatus.RunStorage;
                default:
                    return ExperimentRunStatus.RunIdle;
            }
        }

        /// <summary>
        /// writes the saved experiment file to the instrument
        /// </summary>
        /// <param name="serverIPAddress">ip address of the instrument</param>
        /// <param name="experimentFileName">full path of the experiment file</param>
        /// <param name="userName">user credential - to connect to the instrument FTP</param>
        /// <returns></returns>
        public InstrumentState FTPExperimentFileToInstrument(string serverIPAddress, string experimentFileName, string userName)
        {
            // A null or empty address fails with SendConfigurationError before anything else
            // happens; experimentFileName must not be null, because LastIndexOf is called on it.
            if (string.IsNullOrEmpty(serverIPAddress))
            {
                return InstrumentState.SendConfigurationError;
            }
            // The bare file name is the part after the last backslash. Example: C:\Runs\plate1
            // gives plate1, and a name with no backslash is used whole.
            int position = experimentFileName.LastIndexOf('\\');
            string localSourcefilename = experimentFileName;
            if (position != -1)
            {
                localSourcefilename = experimentFileName.Substring(position + 1, experimentFileName.Length - position - 1);
            }
            try
            {
                // When the instrument address is this host's own, the file is copied into the
                // per-process temp folder instead of being uploaded, overwriting any file of the
                // same name. This is the same folder that DownloadSpecificFileFromInstrument
                // returns for the host address.
                if (GetHostIPAdd() == serverIPAddress)
                {
                    string processid = System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
                    string tempPath = string.Format(@"{0}Agilent AriaMx\TempFiles\{1}\", 
                        System.IO.Path.GetTempPath(), processid);
                    if (!System.IO.Directory.Exists(tempPath))
                    {
                        System.IO.Directory.CreateDirectory(tempPath);
                    }
                    string uploadPath = string.Format("{0}{1}", tempPath, localSourcefilename);
                    System.IO.File.Copy(experimentFileName, uploadPath, true);
                }
                else
                {
                    // Remote instruments get an FTP upload into Hard Disk/Ftp File/ under the
                    // caller's user name.
                    FTPHelper.UploadFile(serverIPAddress, "Hard Disk/Ftp File/", userName, "<instrument-ftp-password>", experimentFileName);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the copy or the upload is logged and reported as
                // FTPFileError.
                Logger.LogToTemp(ex.ToString());
                Logger.Log(ex.StackTrace);
                return InstrumentState.FTPFileError;
            }
            return InstrumentState.Yes;
        }

        /// <summary>
        /// Uploads an experiment file with a TCP request instead of FTP, under the bare file name
        /// in Hard Disk/Ftp File/ and with the UploadExperiment request type. The result is Yes
        /// once UploadFile returns, No without a service, and Error on any exception.
        /// </summary>
        public InstrumentState TCPExperimentFileToInstrument(string serverIPAddress, string experimentFileName, string userName)
        {
            if (string.IsNullOrEmpty(serverIPAddress))
            {
                return InstrumentState.SendConfigurationError;
            }

            int position = experimentFileName.LastIndexOf('\\');
            string sourceExperimentFileName = experimentFileName;
            if (position != -1)
            {
                sourceExperimentFileName = experimentFileName.Substring(position + 1, experimentFileName.Length - position - 1);
            }
            CommunicatorService.ICommunicatorService instrumentCommunication = GetCommunicatorService(serverIPAddress);
            try
            {
                if (instrumentCommunication == null)
                {
                    return InstrumentState.No;
                }
                // LoadFile is given the full local path, and its integer result is passed to
                // UploadFile as the file size.
                int fileSize = LoadFile(experimentFileName);

                string target = string.Format("Hard Disk/Ftp File/{0}", sourceExperimentFileName);
                UploadFile(instrumentCommunication, serverIPAddress, sourceExperimentFileName, target, fileSize, TCPRequestType.UploadExperiment);
                return InstrumentState.Yes;
            }
            catch (Exception ex)
            {
                Logger.LogToTemp(ex.ToString());
                Logger.Log(ex.StackTrace);
                return InstrumentState.Error;
            }
            finally
            {
                instrumentCommunication = null;                
            }            
        }

        /// <summary>
        /// Downloads the post run files from instrument to PC
        /// </summary>
        /// <param name="instrumentIPAddress">IP Address of the instument</param>
        /// <param name="userName">Name of user logged in to the software for accessing FTP of instrument</param>
        /// <returns>returns the status instrument state</returns>
        private InstrumentState DownloadPostRunExperimentFilesFromInstrument(string instrumentIPAddress, string userName, bool isCFRMode)
        {
            // Downloads the pending post-run list file (the _CFR variant in CFR mode), parses it
            // with the logged-in user's details, deletes the local copy and stores the entries for
            // the address in m_postRunPendingFileTransferList. Yes means at least one pending
            // file, No means the list was empty, and any other state comes from the download or
            // means Error.
            try
            {
                InstrumentState ans = InstrumentState.Error;
                string downloadFullPath = string.Empty;
                
                string fileName = isCFRMode ? "PendingPostRun_CFR.txt" : "PendingPostRun.txt";
                ans = DownloadSpecificFileFromInstrument(instrumentIPAddress, userName, fileName, out downloadFullPath);
                if (ans != InstrumentState.Yes)
                {
                    return ans;
                }
                if (!System.IO.File.Exists(downloadFullPath))
                {
                    Logger.LogToTemp(string.Format("DownloadPostRunExperimentFilesFromInstrumet : {0}, File not found. {1}", instrumentIPAddress, downloadFullPath));
                    Logger.Log(string.Format("DownloadPostRunExperimentFilesFromInstrumet : {0}, File not found. {1}", instrumentIPAddress, downloadFullPath));
                    return InstrumentState.Error;
                }
                // Parsing needs the user record for the address, so a missing login is an Error
                // even though the file was downloaded; in that case the downloaded file is not
                // deleted.
                if (!m_loggedInInstrumentInfo.ContainsKey(instrumentIPAddress))
                {
                    Logger.LogToTemp(string.Format("DownloadPostRunExperimentFilesFromInstrumet : {0}, Logged in user information does not exists", instrumentIPAddress));
                    Logger.Log(string.Format("DownloadPostRunExperimentFilesFromInstrumet : {0}, Logged in user information does not exists", instrumentIPAddress));
                    return InstrumentState.Error;
                }
                List<PostRunFileInfo> postRunFileInfoList = ReadPostRunFileInfoFromFile(m_loggedInInstrumentInfo[instrumentIPAddress], downloadFullPath,isCFRMode);
                // The temp copy is deleted right after parsing, before the entry count is checked,
                // so each call works from a freshly downloaded list.
                System.IO.File.Delete(downloadFullPath);
                if (postRunFileInfoList.Count > 0)
                {
                    PostRunPendingFileTransferInfo postRunPendingFileTransferInfo;
                    // An existing transfer record is kept, so any state it carries survives and
                    // only its file list is replaced; otherwise a new record takes the parsed list
                    // itself.
                    if (m_postRunPendingFileTransferList.ContainsKey(instrumentIPAddress))
                    {
                        postRunPendingFileTransferInfo = m_postRunPendingFileTransferList[instrumentIPAddress];
                        postRunPendingFileTransferInfo.PostRunPendingFileList.Clear();
                        foreach (PostRunFileInfo postRunFileInfo in postRunFileInfoList)
                        {
                            postRunPendingFileTransferInfo.PostRunPendingFileList.Add(postRunFileInfo);
                        }
                    }
                    else
                    {
                        m_postRunPendingFileTransferList.Add(instrumentIPAddress, new PostRunPendingFileTransferInfo() { PostRunPendingFileList = postRunFileInfoList });
                    }
                    return InstrumentState.Yes;
                }
                else
                {
                    // An empty list returns No and leaves any existing transfer record untouched.
                    return InstrumentState.No;
                }                
            }
            catch (Exception ex)
            {
                Logger.LogToTemp(ex.ToString());
                Logger.Log(ex.StackTrace);
                return InstrumentState.Error;
            }
        }    
      
        /// <summary>
        /// Downloads any file(mentioned in input parameter file name) from instrument
        /// </summary>
        /// <param name="instrumentIPAddress">IP Address of the Instrument from where file needs to be doanloaded</param>
        /// <param name="userName">Name of the user for downloading file from the FTP of the Instrument</param>
        /// <param name="fileName">Name of the file to be dowloaded -  with extension (ex: Experiment_20160701_100000_12345.33075.00110000.Eds)</param>
        /// <param name="downloadFullPath">Full Path of the downloaded file</param>
        /// <returns>Returns InstrumentState whether the file has been downloaded</returns>
        private InstrumentState DownloadSpecificFileFromInstrument(string instrumentIPAddress, string FilePathAtInstrument, string userName, ref string fileName, out string downloadFullPath)
        {
            // downloadFullPath is cleared first, so the connection and FTP failure returns hand
            // back an empty path.
            downloadFullPath = string.Empty;

            // The temp folder is named after the process id, so each running process downloads
            // into its own folder.
            string processid = System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
            string downLoadTempPath = string.Format(@"{0}Agilent AriaMx\TempFiles\{1}\",
                System.IO.Path.GetTempPath(), processid);
            if (!System.IO.Directory.Exists(downLoadTempPath))
            {
                System.IO.Directory.CreateDirectory(downLoadTempPath);
            }
            // The folder is created before the connection check, so it exists even when
            // LostConnection is returned.
            if (IsConnected(instrumentIPAddress) != InstrumentState.Yes)
            {
                return InstrumentState.LostConnection;
            }
            // Firmware builds below TCP_FIRMWARE_VERSION use FTP, and newer builds use a TCP
            // DownloadExperiment request. m_fwVer is a single field and is not looked up per
            // address.
            if (m_fwVer.Build < TCP_FIRMWARE_VERSION)
            {
                try
                {
                    // For this host's own address no transfer takes place, and the temp-folder
                    // path is returned as if the file had been downloaded; callers such as
                    // DownloadPostRunExperimentFilesFromInstrument check that the file exists.
                    if (GetHostIPAdd() != instrumentIPAddress)
                    {
                        // fileName is passed by ref, so the FTP helper can change the name that
                        // ends up in downloadFullPath.
                        FTPRequestStatus ftpStatus = FTPHelper.DownloadFile(instrumentIPAddress,FilePathAtInstrument, userName, "<instrument-ftp-password>", ref fileName, downLoadTempPath, true);
                        if (ftpStatus != FTPRequestStatus.Success)
                        {
                            // A missing remote file is reported separately as
                            // DownloadFileNotExists; every other FTP failure becomes
                            // FailedToDownloadFile.
                            return (ftpStatus == FTPRequestStatus.FileNotExists) ? InstrumentState.DownloadFileNotExists : InstrumentState.FailedToDownloadFile;
                        }
                    }
                    downloadFullPath = string.Format("{0}{1}", downLoadTempPath, fileName);
                    return InstrumentState.Yes;
                }

                catch (Exception ex)
                {
                    Logger.LogToTemp(ex.ToString());
                    Logger.Log(ex);
                    return InstrumentState.FailedToDownloadFile;
                }
            }
            else
            {
                try
                {                    
                    // downloadFullPath first holds the instrument-side path for the request and is
                    // then reused for the local target path.
                    downloadFullPath = string.Format("{0}{1}", FilePathAtInstrument, fileName);
                    byte[] fileData = DownloadFromInstrument(instrumentIPAddress, TCPRequestType.DownloadExperiment, downloadFullPath);
                    downloadFullPath = string.Format("{0}{1}", downLoadTempPath, fileName);
                    // FileMode.Create overwrites any existing file of the same name in the temp
                    // folder.
                    using (System.IO.FileStream fs = new System.IO.FileStream(downloadFullPath, System.IO.FileMode.Create))
                    {
                        fs.Write(fileData, 0, fileData.Length);
                        fs.Flush();
                        fs.Dispose();
                    }                  
                    return InstrumentState.Yes;
                }
                catch (Exception ex)
                {
                    Logger.LogToTemp(ex.ToString());
                    Logger.Log(ex);
                    return InstrumentState.FailedToDownloadFile;
                }
            }
        }

        /// <summary>
        /// Downloads any file(mentioned in input parameter file name) from instrument
        /// </summary>
        /// <param name="instrumentIPAddress">IP Address of the Instrument from where file needs to be doanloaded</param>
        /// <param name="userName">Name of the user for downloading file from the FTP of the Instrument</param>
        /// <param name="fileName">Name of the file to be dowloaded -  with extension (ex: Experiment_20160701_100000_12345.33075.00110000.Eds)</param>
        /// <param name="downloadFullPath">Full Path of the downloaded file</param>
        /// <returns>Returns InstrumentState whether the file has been downloaded</returns>
        private InstrumentState DownloadSpecificFileFromInstrument(string instrumentIPAddress, string userName, string fileName, out string downloadFullPath)
        {
            // Uses the instrument's /Hard Disk/Ftp File/ folder. fileName is a local copy, so a
            // name changed by the FTP helper shows up in downloadFullPath but not in the caller's
            // variable.
            return DownloadSpecificFileFromInstrument(instrumentIPAddress, "/Hard Disk/Ftp File/",
                userName, ref fileName, out downloadFullPath);
        }



        /// <summary>
        /// DownloadFileFromInstrument downloads the specific file from the instrument via FTP
        /// </summary>
        /// <param name="instrumentIPAddress">IP Address of the Instrument from where file needs to be doanloaded</param>
        /// <param name="userName">Name of the user for downloading file from the FTP of the Instrument</param>
        /// <param name="fileExtension">Extension of the file to be dowloaded - Eg: ".Eds"</param>
        /// <param name="experimentFileName">Name of the file that is required to be downloaded</param>
        /// <returns>returns the status whether the file has been downloaded</returns>
        public InstrumentState DownloadFileFromInstrument(string instrumentIPAddress, string userName, string fileExtension, bool overwriteFile, out string experimentFileName)
        {
            // experimentFileName is set to empty first, so failure returns hand back no name.
            experimentFileName = string.Empty;
            string processid = System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
            string downLoadTempPath = string.Format(@"{0}Agilent AriaMx\TempFiles\{1}\", 
                System.IO.Path.GetTempPath(), processid);
            if (!System.IO.Directory.Exists(downLoadTempPath))
            {
                System.IO.Directory.CreateDirectory(downLoadTempPath);
            }
            // The address check comes after the temp folder has been created, and this method
            // makes no connection or firmware check.
            if (string.IsNullOrEmpty(instrumentIPAddress))
            {
                return InstrumentState.FailedToDownloadFile;
            }
            try
            {
                if (GetHostIPAdd() != instrumentIPAddress)
                { 
                    // The FTP helper selects a file by extension and reports its local path
                    // through experimentFileName; overwriteFile is passed through unchanged.
                    FTPRequestStatus ftpStatus = FTPHelper.DownloadFile(instrumentIPAddress, "/Hard Disk/Ftp File/",
                        userName, "<instrument-ftp-password>", fileExtension, downLoadTempPath, overwriteFile, out experimentFileName);
                    if (ftpStatus != FTPRequestStatus.Success)
                    {
                        return (ftpStatus == FTPRequestStatus.FileNotExists) ? InstrumentState.DownloadFileNotExists : InstrumentState.FailedToDownloadFile;
                    }
                }
                // Success is confirmed by checking that the reported file exists locally; an empty
                // name or a missing file gives No.
                if (!string.IsNullOrEmpty(experimentFileName) && System.IO.File.Exists(experimentFileName))
                {
                    return InstrumentState.Yes;
                }
                return InstrumentState.No;
            }
            catch(Exception ex)
            {
                Logger.LogToTemp(ex.ToString());
                Logger.Log(ex);
                return InstrumentState.FailedToDownloadFile;
            }
        }

        /// <summary>
        /// Fetches InstrumentData.xml through DownloadSpecificFileFromInstrument, which chooses FTP
        /// or TCP by firmware build. A failed download resets the monitor run for the address
        /// through ResetMonitorRun and returns Error.
        /// </summary>
        public InstrumentState DownloadFileFromInstrumentTCP(string instrumentIPAddress, string userName, string fileExtension, out string experimentFileName)
        {
            experimentFileName = string.Empty;
            string processid = System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
            string downLoadFullPath = string.Format(@"{0}Agilent AriaMx\TempFiles\{1}\",
                System.IO.Path.GetTempPath(), processid);
            if (!System.IO.Directory.Exists(downLoadFullPath))
            {
                System.IO.Directory.CreateDirectory(downLoadFullPath);
            }
            if (string.IsNullOrEmpty(instrumentIPAddress))
            {
                return InstrumentState.FailedToDownloadFile;
            }
            try
            {
                if (GetHostIPAdd() != instrumentIPAddress)
                {
                    InstrumentState ins = DownloadSpecificFileFromInstrument(instrumentIPAddress,
                        userName, "InstrumentData.xml",
                        out downLoadFullPath);
                    // The returned path is copied into experimentFileName before the result is
                    // checked, so a failed download can still hand back a path.
                    experimentFileName = downLoadFullPath;
                    if (ins != InstrumentState.Yes)
                    {
                        ResetMonitorRun(instrumentIPAddress);
                        return InstrumentState.Error;
                    }
                }
                // Yes requires both a non-empty name and the file being present at the downloaded
                // path; an exception is logged and gives FailedToDownloadFile.
                if (!string.IsNullOrEmpty(experimentFileName) && System.IO.File.Exists(downLoadFullPath))
                {
                    return InstrumentState.Yes;
                }
                return InstrumentState.No;
            }
            catch (Exception ex)
            {
                Logger.LogToTemp(ex.ToString());
                Logger.Log(ex);
                return InstrumentState.FailedToDownloadFile;
            }

        }

        #endregion // Public methods
    }
}
