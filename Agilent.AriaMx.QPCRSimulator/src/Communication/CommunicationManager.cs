/*
 * Sits between the network message layer and the simulated instrument controller: each request
 * method forwards to the QPCRSimulatorController and wraps its answer in a reply or status object,
 * stamping the host IP where needed. The constructor subscribes to the controller's run-status and
 * fluorescence events, and the manager raises them again as its own events with itself as sender.
 * StartRun records which client launched the run. When the controller next reports run status,
 * that client's monitor and capture are released before RunCompleteUpdate fires. Dispose detaches
 * both handlers and disposes the controller, after which the manager holds no controller.
 */
using System;
using System.Collections.Generic;
using Agilent.AriaMx.QPCRSimulator.QPCR;
using Agilent.AriaMx.Communication.CommunicatorService;
using Agilent.AriaMx.ModelNew.Generic.ThermalProfile;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;

namespace Agilent.AriaMx.QPCRSimulator.Communication
{
    internal class CommunicationManager
    {
        /// <summary>
        /// Owned by this manager: Dispose disposes it and sets it to null, so no other member can
        /// be used after Dispose.
        /// </summary>
        private QPCRSimulatorController m_QPCRController;
        /// <summary>
        /// Host IP read in the constructor and refreshed by DoDiscover; run-complete events and the
        /// equipment and runtime status replies reuse this cached value.
        /// </summary>
        private string m_InstIPAdd = "";
        /// <summary>
        /// Index of the client that started the current run. It is 0 until StartRun sets it, and -1
        /// after a run-status event has released that client, so later events release no one.
        /// </summary>
        private int m_runTimeClientNum;

        public CommunicationManager(string instrumentID,
            string instrumentSerialNumber,
            UInt16 communicationPortNumber,
            QPCRSimulatorController qpcrObj)
        {
            InstrumentID = instrumentID;
            InstrumentSerialNumber = instrumentSerialNumber;
            CommunicationPort = communicationPortNumber;
            m_runTimeClientNum = 0;
            m_InstIPAdd = CommunicationUtility.GetHostIPAdd();
            CommunicationPort = communicationPortNumber;
            m_QPCRController = qpcrObj;
            // From here until Dispose removes both handlers, the controller holds a reference to
            // this manager through its events.
            m_QPCRController.ExperimentRunStatusUpdate += new EventHandler<ExperimentRunStatusEventArgs>(_QPCRController_ExperimentRunStatusUpdate);
            m_QPCRController.FluorescentDataUpdate += new EventHandler<FluorescentDataAvailableEventArgs>(_QPCRController_FluorescentDataUpdate);
        }


        public void Dispose()
        {
            // A new delegate over the same instance method compares equal to the one added in the
            // constructor, so this removes that subscription.
            m_QPCRController.ExperimentRunStatusUpdate -= new EventHandler<ExperimentRunStatusEventArgs>(_QPCRController_ExperimentRunStatusUpdate);
            m_QPCRController.FluorescentDataUpdate -= new EventHandler<FluorescentDataAvailableEventArgs>(_QPCRController_FluorescentDataUpdate);
            m_QPCRController.Dispose();
            m_QPCRController = null;
        }

        public string InstrumentID { get; set; }

        public string InstrumentSerialNumber { get; set; }

        public ushort DiscoverPort { get; set; }

        public ushort CommunicationPort { get; set; }


        public event EventHandler<RunCompleteEventArgs> RunCompleteUpdate;
        public event EventHandler<FluorescentDataAvailableEventArgs> FluorescenceDataAvailable;
       
        
        void _QPCRController_FluorescentDataUpdate(object sender, FluorescentDataAvailableEventArgs e)
        {
            FireFluorescenceDataAvailableEvent(e);
        }

        private void FireFluorescenceDataAvailableEvent(FluorescentDataAvailableEventArgs e)
        {
            // Re-wraps the controller's values so the event reaches subscribers with this manager
            // as sender rather than the controller.
            FluorescentDataAvailableEventArgs eData = new FluorescentDataAvailableEventArgs(e.DataAvailable,e.FluorescentData);

            // Null when nobody has subscribed; raising is then skipped.
            if (FluorescenceDataAvailable != null)
            {
                FluorescenceDataAvailable(this, eData);
            }
        }



        void _QPCRController_ExperimentRunStatusUpdate(object sender, ExperimentRunStatusEventArgs e)
        {

            // Nothing is released unless the recorded index is non-negative and inside the
            // controller's current list. Example: index 2 with a three-entry list releases entry
            // 2; index -1, or a two-entry list, releases nothing.
            List<QPCRConnectionStatus> clientList = m_QPCRController.GetQPCRConnectionList();
            if (m_runTimeClientNum >= 0 && clientList.Count > m_runTimeClientNum)
            {
                QPCRConnectionStatus QPCRClientStatusEntry = clientList[m_runTimeClientNum];

                 // The monitor is released before the capture, both for the client that started
                 // the run.
                 m_QPCRController.ReleaseMonitor(QPCRClientStatusEntry.ClientIPAdd
                    , QPCRClientStatusEntry.ClientMacAdd, QPCRClientStatusEntry.ClientProcessID, m_runTimeClientNum);

                 m_QPCRController.ReleaseCapture(QPCRClientStatusEntry.ClientIPAdd
                    , QPCRClientStatusEntry.ClientMacAdd, QPCRClientStatusEntry.ClientProcessID, m_runTimeClientNum);
            }

            // Reset here, so a later status event releases nobody until StartRun records a new
            // client.
            m_runTimeClientNum = -1;
            FireRunCompleteEvent(e);
        }

        private void FireRunCompleteEvent(ExperimentRunStatusEventArgs e)
        {
            // The IP sent with the event is the cached m_InstIPAdd, not a fresh lookup.
            RunCompleteEventArgs eRun = new RunCompleteEventArgs(e.CurrentRunStatus, m_InstIPAdd);

            if (RunCompleteUpdate != null)
            {
                RunCompleteUpdate(this, eRun);
            }
        }

        public IDiscoveryMessage DoDiscover(UInt16 discoverPortNumber)
        {
            // Refreshes the cached host IP, which later run-complete events and status replies
            // reuse.
            m_InstIPAdd = CommunicationUtility.GetHostIPAdd();
            // Subnet mask and gateway are fixed values here, not read from the host.
            string subNetMask = "255.255.252.0";
            string gatewayAdd = "203.0.113.1";


            String luaMacAdd = CommunicationUtility.GetMACAddressInString();
            ushort luaCommPort = this.CommunicationPort;
            // The firmware version is the controller's; the minimum PC version is 1.0 of 2024-01-01,
            // revision 1 (YYMM, DDRR), as the program compares it.
            DiscoveryMessage resultMessage = new DiscoveryMessage(this.InstrumentID, this.InstrumentSerialNumber,
                 this.m_InstIPAdd, subNetMask, gatewayAdd,
                luaMacAdd, luaCommPort, Convert.ToInt32(m_QPCRController.MajorVersion), Convert.ToInt32(m_QPCRController.MinorVersion),
                Convert.ToInt32(m_QPCRController.YearMonth), Convert.ToInt32(m_QPCRController.DayRev),
                1, 0,
                2401, 101);

            return resultMessage;
        }


        /// <summary>
        /// Stores the client's state in the controller's connection list under iClientNum and
        /// always reports success; portNum is only echoed back in the reply.
        /// </summary>
        public IConnectStatusMsg ConnectToInstrument(int iClientNum, string serverIP, ushort portNum, string macAdd, ushort processID,
            bool isActive, bool isCapture, bool isMonitor, bool isConnected)
        {
            m_QPCRController.UpdateQPCRConnectionList(iClientNum, serverIP, macAdd, processID, isActive, isCapture, isMonitor, isConnected);

            return new ConnectStatusMsg(serverIP, portNum, true);
        }


        public IConnectStatusMsg DisconnectFromInstrument(int iClientNum, string serverIP, ushort portNum)
        {
            // Clears the client's slot: empty IP and MAC, process ID 0 and every flag false.
            // Success is reported unconditionally.
            m_QPCRController.UpdateQPCRConnectionList(iClientNum, "", "", 0, false, false, false, false);

            return new ConnectStatusMsg(serverIP, portNum, true);
        }

        /// <summary>
        /// isRelease chooses between releasing and acquiring. Capture and monitor are each handled
        /// only when requested, and a part not requested stays false in the reply. Example:
        /// isRelease=false, isCapture=true, isMonitor=false calls only CaptureInstrument and
        /// returns monitorConfirmation false. The primed user name and level reach only
        /// CaptureInstrument.
        /// </summary>
        public IStatusConfirmationResponse DoCaptureMonitorRelease(string IPAdd, string macAdd, ushort processID,
            int iClientNum, bool isCapture, bool isMonitor, bool isRelease, string primedUserName, ushort primedUserLevel)
        {
            bool captureConfirmation = false;
            bool monitorConfirmation = false;

            if (isRelease)
            {
                if (isCapture)
                {
                    captureConfirmation = m_QPCRController.ReleaseCapture(IPAdd, macAdd, processID, iClientNum);
                }

                if (isMonitor)
                {
                    monitorConfirmation = m_QPCRController.ReleaseMonitor(IPAdd, macAdd, processID, iClientNum);
                }
            }
            else
            {
                if (isCapture)
                {
                    captureConfirmation = m_QPCRController.CaptureInstrument(IPAdd, macAdd, processID, iClientNum, primedUserName, primedUserLevel);
                }

                if (isMonitor)
                {
                    monitorConfirmation = m_QPCRController.MonitorInstrument(IPAdd, macAdd, processID, iClientNum);
                }
            }
            StatusConfirmationResponse resultMessage = new StatusConfirmationResponse(IPAdd, isCapture, isMonitor, isRelease,
                captureConfirmation, monitorConfirmation);

            return resultMessage;
        }
        public IStatusConfirmationResponse DoReleaseCapture(string IPAdd, string macAdd, ushort processID, int iClientNum)
        {
            bool captureConfirmation = m_QPCRController.ReleaseCapture(IPAdd, macAdd, processID, iClientNum);
            

            // Reply flags: capture and release set, monitor not requested, so the monitor
            // confirmation is fixed false.
            StatusConfirmationResponse resultMessage = new StatusConfirmationResponse(IPAdd, true, false, true,
                captureConfirmation, false);

            return resultMessage;
        }

        public IStatusConfirmationResponse DoMonitor(string IPAdd, string macAdd, ushort processID, int iClientNum)
        {
            bool monitorConfirmation = m_QPCRController.MonitorInstrument(IPAdd, macAdd, processID, iClientNum);

            // Reply flags: monitor requested without release, so the capture confirmation is fixed
            // false.
            StatusConfirmationResponse resultMessage = new StatusConfirmationResponse(IPAdd, false, true, false,
                false, monitorConfirmation);
            
            return resultMessage;
        }

        public IStatusConfirmationResponse DoReleaseMonitor(string IPAdd, string macAdd, ushort processID, int iClientNum)
        {
            bool monitorConfirmation = m_QPCRController.ReleaseMonitor(IPAdd, macAdd, processID, iClientNum);

            
            // Reply flags: monitor with release set; the capture confirmation is fixed false.
            StatusConfirmationResponse resultMessage = new StatusConfirmationResponse(IPAdd, false, true, true,
                false, monitorConfirmation);

            return resultMessage;
        }

        public EquipmentStatusReply GetCurrentEquipmentStatus(int clientNumber)
        {
            // The controller builds the reply, and only the server IP is filled in here, from the
            // cached address.
            EquipmentStatusReply resultMessage = m_QPCRController.GenerateEquipmentStatusReply(clientNumber);
            resultMessage.ServerIPAddress = this.m_InstIPAdd;
            return resultMessage;
        }

        public RunTimeStatusReply GetCurrentRuntimeStatus()
        {
            RunTimeStatusReply resultMessage = this.m_QPCRController.GenerateRunTimeStatusReply();
            resultMessage.serverIPAddress = this.m_InstIPAdd;
            return resultMessage;
        }

        /// <summary>
        /// Returns one entry per allowed dye. Position i holds the detector value stored under the
        /// 1-based key i+1, or 0 when that key is absent, and keys outside 1..MaxAllowableDye are
        /// ignored. Example: MaxAllowableDye 4 and {1:5, 3:2} give [5, 0, 2, 0].
        /// </summary>
        public List<int> GetDyeConfig()
        {
            int dyeCount = 0;
            // The capacity argument only presizes the list; the loop adds the entries.
            List<int> dyeStatus = new List<int>(this.m_QPCRController.MaxAllowableDye);
            Dictionary<int, int> dyeInfo = this.m_QPCRController.GetDyeDetectorValueConfig();
            for (int i = 0; i < this.m_QPCRController.MaxAllowableDye; i++)
            {
                if (dyeInfo.ContainsKey(i + 1))
                {
                    dyeCount = dyeInfo[i + 1];
                }
                else
                {
                    dyeCount = 0;
                }
                dyeStatus.Add(dyeCount);
            }

            return dyeStatus;
        }

        public int GetWellsType()
        {
            return m_QPCRController.GetWellsType();
        }

        public void GetFirmwareAndControlProgramVersion(out string majorVersion, out string minorVersion,
            out string yearMonth, out string dayRev)
        {
            majorVersion = m_QPCRController.MajorVersion;
            minorVersion = m_QPCRController.MinorVersion;
            yearMonth = m_QPCRController.YearMonth;
            dayRev = m_QPCRController.DayRev;
        }
        public void GetPrimedUserInfo(out string primedUserName, out InstrumentUserLevel primedUserInfo)
        {
            primedUserName = m_QPCRController.PrimedUserName;
            primedUserInfo = m_QPCRController.PrimedUserLevel;

        }


        /// <summary>
        /// Unlike DoDiscover, looks up the host IP afresh and leaves m_InstIPAdd unchanged.
        /// Convert.ToInt32 throws FormatException if a version string is not numeric and gives 0
        /// for null, here and in DoDiscover.
        /// </summary>
        public InstrumentIdentificationReply GetInstrumentIdentification()
        {

            InstrumentIdentificationReply resultMessage = new InstrumentIdentificationReply()
                                {
                                    InstrumentID = this.InstrumentID,
                                    InstrumentSerialNumber = this.InstrumentSerialNumber,
                                    IPAddress = CommunicationUtility.GetHostIPAdd(),
                                    SubnetMask = "255.255.252.0",
                                    Gateway = "203.0.113.1",
                                    MACAddress = CommunicationUtility.GetMACAddressInString(),
                                    FWMajorVersion = Convert.ToInt32(m_QPCRController.MajorVersion),
                                    FwMinorVersion = Convert.ToInt32(m_QPCRController.MinorVersion),
                                    FWYearMonthRelease = Convert.ToInt32(m_QPCRController.YearMonth),
                                    FWDateRevision = Convert.ToInt32(m_QPCRController.DayRev),
                                    MinPCMajorVersion = 1,
                                    MinPCMinorVersion = 0,
                                    MinPCYearMonthRelease = 2401,
                                    MinPCDateRevision = 101
                                };
            return resultMessage;
        }

        /// <summary>
        /// Each entry's client number is its 0-based position in the controller's list, not a value
        /// stored in the entry.
        /// </summary>
        public List<IInstrumentConnectionStatus> GetInstrumentConnectionStatus()
        {
            int clientEntry =0;
            List<IInstrumentConnectionStatus> connectStatusList = new List<IInstrumentConnectionStatus>();
            List<QPCRConnectionStatus> clientList = m_QPCRController.GetQPCRConnectionList();
            IInstrumentConnectionStatus connectionStatus;
            foreach(QPCRConnectionStatus QPCRClientInfo in clientList)
            {
                connectionStatus = new InstrumentConnectionStatus(clientEntry,
                    QPCRClientInfo.IsConnected,QPCRClientInfo.IsActive,QPCRClientInfo.IsCapturedConnection,
                    QPCRClientInfo.ClientIPAdd,QPCRClientInfo.ClientProcessID,QPCRClientInfo.ClientMacAdd);

                    connectStatusList.Add(connectionStatus);
                    clientEntry++;
                
            }
            return connectStatusList;
        }

        public Int64 GetEstimatedRunTime()
        {
            return this.m_QPCRController.GetEstimatedRunTime();
        }

        /// <summary>
        /// Reads the message only when this client holds capture. It copies a 16-byte ID from
        /// offset 3 and a 126-byte name from offset 19, and reads single bytes at offsets 145 and
        /// 146, so the message must be at least 147 bytes long or Array.Copy throws.
        /// </summary>
        public void SetExperimentDefinitions(int iClientNum, byte[] experimentDefMsg)
        {
            bool isCapturedowner = m_QPCRController.IsCapturedOwner(iClientNum);
            if (isCapturedowner)
            {
                byte[] userIDArray = new byte[16];
                byte[] experimentName = new byte[126];

                System.Array.Copy(experimentDefMsg, 3, userIDArray, 0, 16);
                System.Array.Copy(experimentDefMsg, 19, experimentName, 0, 126);

                string experimentID = CommunicationUtility.ConvertByteArrayToString(userIDArray);

                Int64 timeOfRun = CommunicationUtility.FromBigBendianBytesToLong(experimentDefMsg, 145, 1);
                Int64 debugModeobj = CommunicationUtility.FromBigBendianBytesToLong(experimentDefMsg, 146, 1);

            }
        }

        /// <summary>
        /// Converts a protocol model into the controller's thermal profile definition. The ramp
        /// rate is divided by 10 and the melt increment by 100, so 30 becomes 3.0 and 50 becomes
        /// 0.5. A segment is filled only when its interval count is even and non-zero, and
        /// TotalAssignedPlateaus is half that count, so 4 intervals give 2.
        /// </summary>
        public void SetExperimentDefinitions(int iClientNum, IThermalProfileProtocolModel thermalProfileModel, double rampRate, double meltInc)
        {
            int tempVal = -1;
            IThermalProfileDefinition defMessage = new ThermalProfileDefinition();
            defMessage.AssayID = CommunicationUtility.ConvertStringToByteArray(thermalProfileModel.ThermalProfileSetupID);
            defMessage.RampRate = rampRate/10;
            defMessage.MeltStepIncrement = meltInc/100;
            defMessage.TotalAssignedSegments = thermalProfileModel.SegmentCount;
            for (int segCount = 0; segCount < thermalProfileModel.SegmentCount; segCount++)
            {
                // tempVal is the next free plateau slot in this segment; it restarts at 0 for each
                // segment.
                tempVal = 0;
                IThermalProfileProtocolSegment segmentTemp = thermalProfileModel[segCount];
                if (segmentTemp.IntervalList.IntervalCount > 0)
                {
                    if (segmentTemp.IntervalList.IntervalCount%2 == 0)
                    {
                        for (int plaCount = 0; plaCount < segmentTemp.IntervalList.IntervalCount; plaCount++)
                        {
                            IThermalProfileProtocolInterval intervalTemp = segmentTemp.IntervalList[plaCount];
                            if (intervalTemp is ThermalProfileProtocolPlateau)
                            {
                                ThermalProfileProtocolPlateau plateauTemp = intervalTemp as ThermalProfileProtocolPlateau;
                                defMessage.SegmentDefinitions[segCount].PlateauDefinitions[tempVal].Assigned = true;
                                defMessage.SegmentDefinitions[segCount].PlateauDefinitions[tempVal].LeftTemperature = plateauTemp.LeftTemperature;
                                defMessage.SegmentDefinitions[segCount].PlateauDefinitions[tempVal].RightTemperature = plateauTemp.RightTemperature;
                                defMessage.SegmentDefinitions[segCount].PlateauDefinitions[tempVal].HoldTime = plateauTemp.DurationInSeconds;
                                defMessage.SegmentDefinitions[segCount].PlateauDefinitions[tempVal].PlateauDAQ = plateauTemp.IsCollectDataEnabled;
                                // Ramp data collection is flagged only in melt segments, and it
                                // takes the collect-data setting of the interval just before this
                                // plateau.
                                defMessage.SegmentDefinitions[segCount].PlateauDefinitions[tempVal].RampDAQ =
                                    (segmentTemp.SegmentType == SegmentType.Melt && segmentTemp.IntervalList[plaCount - 1].IsCollectDataEnabled);
                                // Any plateau or ramp that collects data marks the whole
                                // definition as needing DAQ, and nothing here clears that flag
                                // once it is set.
                                if (defMessage.SegmentDefinitions[segCount].PlateauDefinitions[tempVal].PlateauDAQ || defMessage.SegmentDefinitions[segCount].PlateauDefinitions[tempVal].RampDAQ)
                                {
                                    defMessage.DAQRequired = true;
                                }
                                tempVal++;
                            }
                        }
                        defMessage.SegmentDefinitions[segCount].Assigned = true;
                        defMessage.SegmentDefinitions[segCount].NumOfCycles = segmentTemp.NumberOfCyclesRequested;
                        defMessage.SegmentDefinitions[segCount].TotalAssignedPlateaus = segmentTemp.IntervalList.IntervalCount/2;
                    }
                }
            }
            // The definition goes to the controller even when no segment was assigned.
            m_QPCRController.SetThermalProfileDefinitions(defMessage);
        }

        public void StartRun(int iClientNum)
        {
            // Recorded before the run starts, so the run-status handler knows which client to
            // release.
            m_runTimeClientNum = iClientNum;
            m_QPCRController.StartRunExperiment();
        }

        public void StopExperiment(RunStatus runStatus)
        {
            m_QPCRController.StopExperiment(runStatus);
        }

        public void PauseRun()
        {
            m_QPCRController.PauseExperiment();
        }

        public void ResumeRun()
        {
           m_QPCRController.ResumeExperiment();
        }
        public void StopDiscoverySocket(ushort DiscoveryPort)
        {
        }

    }
}
