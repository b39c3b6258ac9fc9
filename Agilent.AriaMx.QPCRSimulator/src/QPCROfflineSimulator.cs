using System;
using System.Collections.Generic;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using CommunicatorService = Agilent.AriaMx.Communication.CommunicatorService;

namespace Agilent.AriaMx.QPCRSimulator
{
    /// <summary>
    /// Simulated instrument that implements the communicator service in-process. Requests are
    /// answered by firing the matching Socket event, mostly on the caller's thread. Connect, the
    /// status loop and fluorescence data raise events on other threads.
    /// </summary>
    public class QPCROfflineSimulator : Agilent.AriaMx.Communication.CommunicatorService.ICommunicatorService, IDisposable
    {
        #region Private Fields

        /// <summary>
        /// Every request uses client number 0, so the simulator models one client.
        /// </summary>
        private int m_clientNum = 0;

        private int m_maxWellsPerPlate = 0;
        private int m_maxOpticsPath = 0;

        private string m_instID;
        private string m_instSerialNumber;
        private QPCR.QPCRSimulatorController m_QPCRControllerObj;
        private Communication.CommunicationManager m_commManager;
        private bool m_isDisposed = false;

        //default instrument listening port, should be configurable
        private ushort m_defaultInstCommPort = 52603;

        private bool m_stopStatusUpdate;
        private bool m_doRunTimeStatusUpdate;
        private System.Threading.Thread m_instrumentStatusUpdateThread;
        private System.ComponentModel.BackgroundWorker m_instStatusUpdateCreationBackgroundWorker;

        private int m_estimatedRunTime;
        private int m_maxSegment = 6;
        private int m_maxPlateau = 4;
        private int m_currentWellsPerPlate = 96;

        private ushort m_timeOut;
        private bool m_autoReconnect;

        private bool m_messageLogMode;
        private string m_messageLogFilePath = "";

        private bool m_recordDataPacketMode;
        private string m_recordDataPacketModeFile = "";
        
        #endregion

        #region Constructors

        /// <summary>
        /// Initialize a new instance of the QPCRSimulator that communicates with tcp listening port
        /// </summary>
        /// <param name="InstrumentID">Simulator ID</param>
        /// <param name="InstrumentSerialNumber">Simulator Serial Number</param>
        /// <param name="MaxWellsPerPlate">Total wells supported by simulator</param>
        /// <param name="MaxOpticsPath">Total dye supported by simulator</param>
        /// <param name="mockFluorescenceDataFilePath">Path that contains the folder of csv fluorescence data file</param>
        public QPCROfflineSimulator(
            string InstrumentID,
            string InstrumentSerialNumber,
            int MaxWellsPerPlate,
            int MaxOpticsPath,
            string mockFluorescenceDataFilePath)
        {
            m_maxWellsPerPlate = MaxWellsPerPlate;
            m_maxOpticsPath = MaxOpticsPath;

            m_instID = InstrumentID;
            m_instSerialNumber = InstrumentSerialNumber;

            m_instStatusUpdateCreationBackgroundWorker = new System.ComponentModel.BackgroundWorker();
            m_instStatusUpdateCreationBackgroundWorker.DoWork += InstStatusUpdateCreationBackgroundWorker_DoWork;
            m_instStatusUpdateCreationBackgroundWorker.RunWorkerCompleted += InstStatusUpdateCreationBackgroundWorker_RunWorkerCompleted;

            // The controller program version passed here is major 4, minor 200.
            m_QPCRControllerObj = new QPCR.QPCRSimulatorController(
                MaxWellsPerPlate, MaxOpticsPath, InstrumentID, InstrumentSerialNumber, mockFluorescenceDataFilePath,
                "4", // controller program major version
                "200"); // controller program minor version

            // The manager is given the fixed listening port. Connect requests still pass their own
            // port through.
            m_commManager = new Communication.CommunicationManager(
                InstrumentID,
                InstrumentSerialNumber,
                m_defaultInstCommPort,
                m_QPCRControllerObj);
            m_commManager.RunCompleteUpdate += new EventHandler<Communication.RunCompleteEventArgs>(commManager_RunCompleteUpdate);
            m_commManager.FluorescenceDataAvailable += new EventHandler<QPCR.FluorescentDataAvailableEventArgs>(commManager_FluorescenceDataAvailable);
        }

        #endregion

        /// <summary>
        /// Fires for any instrument connect and disconnect events from other instruments of the server.
        /// </summary>
        public event EventHandler<Agilent.AriaMx.Communication.CommunicatorService.SocketInstrumentConnectionEventArgs> SocketInstrumentConnectionStatusChanged;

        /// <summary>
        /// Fires for when the instrument firmware request communication is completed.
        /// </summary>
        public event EventHandler<Agilent.AriaMx.Communication.CommunicatorService.SocketFirmwareResponseEventArgs> SocketFirmwareResponse;

        /// <summary>
        /// Fires for when the estimated run time  communication is completed.
        /// </summary>
        public event EventHandler<Agilent.AriaMx.Communication.CommunicatorService.SocketEstimatedRunTimeResponseEventArgs> SocketEstimatedRunTimeResponse;

        /// <summary>
        /// Fires for when the disconnect communication is completed.
        /// </summary>
        public event EventHandler<Agilent.AriaMx.Communication.CommunicatorService.SocketDisconnectEventArgs> SocketDisconnectStatusChanged;

        /// <summary>
        /// Fires for when the connect communication is completed.
        /// </summary>
        public event EventHandler<Agilent.AriaMx.Communication.CommunicatorService.SocketConnectEventArgs> SocketConnectStatusChanged;

        /// <summary>
        /// Fires for when the dye configuration communication is completed.
        /// </summary>
        public event EventHandler<Agilent.AriaMx.Communication.CommunicatorService.SocketDyeConfigStatusResponseEventArgs> SocketDyeConfigStatusChanged;

        /// <summary>
        /// Fires for when the discover communication is completed.
        /// </summary>
        public event EventHandler<Agilent.AriaMx.Communication.CommunicatorService.SocketDiscoverEventArgs> SocketDiscoverStatusChanged;

        /// <summary>
        /// Fires for when the data packet is sent from instrument.
        /// </summary>
        public event EventHandler<Agilent.AriaMx.Communication.CommunicatorService.SocketExperimentDataPacketEventArgs> SocketExperimentDataPacketResponse;

        /// <summary>
        /// Fires for when the acquire (monitor) access communication is completed.
        /// </summary>
        public event EventHandler<Agilent.AriaMx.Communication.CommunicatorService.SocketInstrumentCaptureMonitorReleaseResponseEventArgs> SocketInstrumentCaptureReleaseResponse;

        /// <summary>
        /// Fires for any changes to instrument run time status from other instruments.
        /// </summary>
        public event EventHandler<Agilent.AriaMx.Communication.CommunicatorService.SocketRuntimeStatusEventArgs> SocketRunTimeStatusChanged;

        /// <summary>
        /// Fires for when the wells type request communication is completed.
        /// </summary>
        public event EventHandler<Agilent.AriaMx.Communication.CommunicatorService.SocketWellsTypeResponseEventArgs> SocketWellsTypeResponse;

        /// <summary>
        /// Fires during constant status update thread when the equipment status update communication is completed and when the commanded start stop request for equipment is completed.
        /// </summary>
        public event EventHandler<Agilent.AriaMx.Communication.CommunicatorService.SocketMOPEquipmentStatusEventArgs> SocketMOPEquipmentStatusChanged;

        /// <summary>
        /// Fires when the instrument experiences errors and has been sent before.
        /// </summary>
        public event EventHandler<Agilent.AriaMx.Communication.CommunicatorService.SocketInstrumentErrorNotificationEventArgs> SocketInstrumentErrorNotification;

        /// <summary>
        /// Fires for when the instrument identification communication is completed.
        /// </summary>
        public event EventHandler<Agilent.AriaMx.Communication.CommunicatorService.SocketInstrumentIdentificationEventArgs> SocketInstrumentIdentificationResponse;

        /// <summary>
        /// Fires for when the (release) monitor access communication is completed.
        /// </summary>
        public event EventHandler<Agilent.AriaMx.Communication.CommunicatorService.SocketInstrumentMonitorReleaseResponseEventArgs> SocketInstrumentMonitorReleaseResponse;

        /// <summary>
        /// Fires for when the FTP enable communication is completed.
        /// </summary>
        public event EventHandler<Agilent.AriaMx.Communication.CommunicatorService.SocketFTPEnableResponseEventArgs> SocketFTPEnableResponse;

        /// <summary>
        /// Fires for when the TCP communication is completed.
        /// </summary>
        public event EventHandler<Agilent.AriaMx.Communication.CommunicatorService.SocketTCPResponseEventArgs> SocketTCPResponse;

        /// <summary>
        /// Fires for when the TCP file transfer request communication is completed.
        /// </summary>
        public event EventHandler<Agilent.AriaMx.Communication.CommunicatorService.SocketFTPFileResponseEventArgs> SocketFTPFileResponse;

        /// <summary>
        /// Fires for when the experiment started from this was completed.
        /// </summary>
        public event EventHandler<Agilent.AriaMx.Communication.CommunicatorService.SocketExperimentAbortCompleteNotificationEventArgs> SocketExperimentAbortCompleteNotification;

        /// <summary>
        /// Fires for when the users login communication is completed.
        /// </summary>
        public event EventHandler<Agilent.AriaMx.Communication.CommunicatorService.SocketUserLoginResponseEventArgs> SocketUserLoginResponse;

        /// <summary>
        /// Fires for when the primed user request communication is completed.
        /// </summary>
        public event EventHandler<Agilent.AriaMx.Communication.CommunicatorService.SocketPrimedUserResponseEventArgs> SocketPrimedUserResponse;

        /// <summary>
        /// Fires for when the monitored user request communication is completed.
        /// </summary>
        public event EventHandler<Agilent.AriaMx.Communication.CommunicatorService.SocketMonitoredUserResponseEventArgs> SocketMonitoredUserResponse;

        /// <summary>
        /// Fires for any pending files found from the instrument.
        /// </summary>
        public event EventHandler<Agilent.AriaMx.Communication.CommunicatorService.SocketPendingFilesEventArgs> SocketPendingFilesStatusChanged;

        /// <summary>
        /// Fires for when the notify copy/delete experiment file communication is completed.
        /// </summary>
        public event EventHandler<Agilent.AriaMx.Communication.CommunicatorService.SocketCopyDeleteExperimentFileResponseEventArgs> SocketCopyDeleteExperimentFileResponse;

        /// <summary>
        /// Fires for when the notify delete the current experiment file communication is completed.
        /// </summary>
        public event EventHandler<Agilent.AriaMx.Communication.CommunicatorService.SocketDeleteCurrentExperimentFileResponse> DeleteExperimentConfirmationResponse;

        /// <summary>
        /// Fires for any settings changed message from this instrument.
        /// </summary>
        public event EventHandler<Agilent.AriaMx.Communication.CommunicatorService.SocketInstrumentSettingsChangedEventArgs> InstrumentSettingsChangedMessage;

        /// <summary>
        /// Fires for any save completed message from this instrument.
        /// </summary>
        public event EventHandler<Agilent.AriaMx.Communication.CommunicatorService.SocketInstrumentSaveCompletedEventArgs> InstrumentSaveCompletedMessage;

        /// <summary>
        /// Fires for any new instrument detected from query message from this instrument.
        /// </summary>
        public event EventHandler<Agilent.AriaMx.Communication.CommunicatorService.SocketInstrumentBroadcastEventArgs> SocketInstrumentBroadcast;

        /// <summary>
        /// Fires when the communication for current running experiment filename is completed.
        /// </summary>
        public event EventHandler<Agilent.AriaMx.Communication.CommunicatorService.SocketRunningFilenameEventArgs> RunningExperimentFileNameMessage;

        #region Properties

        // for service only (for CFR compliant pending file transfer)
        public ushort TimeOut
        {
            get
            {
                return m_timeOut;
            }
            set
            {
                m_timeOut = value;
            }
        }

        /// <summary>
        /// Only stored; the simulator has no link to re-establish.
        /// </summary>
        public bool AutoReconnect
        {
            get
            {
                return m_autoReconnect;
            }
            set
            {
                m_autoReconnect = value;
            }
        }

        /// <summary>
        /// Returns the total number of Segment this instrument can hold.
        /// </summary>
        public int MaxSegment { get { return m_maxSegment; } }

        /// <summary>
        /// Returns the total number of Plateau this instrument can hold.
        /// </summary>
        public int MaxPlateau { get { return m_maxPlateau; } }

        /// <summary>
        /// Returns the estimated run time.
        /// </summary>
        public int EstimatedRunTime
        {
            get
            {
                return m_estimatedRunTime;
            }
        }

        // used to record raw data 
        public string RecordDataPacketModeFile
        {
            get
            {
                return m_recordDataPacketModeFile;
            }
            set
            {
                m_recordDataPacketModeFile = value;
            }
        }

        public bool RecordDataPacketMode
        {
            get
            {
                return m_recordDataPacketMode;
            }
            set
            {
                m_recordDataPacketMode = value;
            }
        }

        public bool MessageLogMode
        {
            set
            {
                m_messageLogMode = value;
            }
        }

        public string MessageLogFilePath
        {
            set
            {
                m_messageLogFilePath = value;
                // A backslash is appended only when none is found after the first character. The
                // log file name is then added to the end of the path.
                if (m_messageLogFilePath.LastIndexOf('\\', m_messageLogFilePath.Length - 1) <= 0)
                {
                    m_messageLogFilePath = m_messageLogFilePath + "\\";
                }
                m_messageLogFilePath = m_messageLogFilePath + "OfflineSimulatorMsgLog.txt";
            }
        }

        /// <summary>
        /// This value is stored but is not used in the shown paths.
        /// </summary>
        public UInt16 CurrentWellsPerPlate
        {
            set
            {
                m_currentWellsPerPlate = value;
            }
        }

        /// <summary>
        /// Always reads false, and assignments are ignored.
        /// </summary>
        public bool MockMode
        {
            get
            {
                return false;
            }
            set
            {
                //do nothing
            }
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// Background worker to carry out the creation of instrument status update thread.
        /// This is done in the background to avoid blocking the calling thread
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InstStatusUpdateCreationBackgroundWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Connection background worker to fire connection status update event.
        /// This is done in the background to avoid blocking the calling thread.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InstStatusUpdateCreationBackgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // This runs on a thread-pool thread, and the request was packed by ConnectToSocket.
            // Connect, then the connect event, then the status thread, then the optional capture:
            // that order lets subscribers see the connect result before any status or capture
            // event arrives.
            ConnectToSocketRequest request = (e.Argument as ConnectToSocketRequest);

            Communication.IConnectStatusMsg msg = m_commManager.ConnectToInstrument(
                m_clientNum,
                request.ServerIPAddresss,
                request.ConnectionPort,
                request.ServerMACAddress,
                request.ProcessID,
                true,
                request.WithCapture,
                false,
                true);
            this.FireConnectResponseEvent(msg);

            // Reset before the thread starts, so a connect after an earlier disconnect begins a
            // fresh loop instead of exiting at once.
            m_stopStatusUpdate = false;
            m_instrumentStatusUpdateThread = new System.Threading.Thread(() => this.StartInstrumentStatusUpdateThread());
            // A background thread does not keep the process alive if the host exits without
            // calling Dispose.
            m_instrumentStatusUpdateThread.IsBackground = true;
            m_instrumentStatusUpdateThread.Start();

            if (request.WithCapture)
            {
                // The capture is requested as the fixed "Guest" user with level 3, in both capture
                // and monitor mode, using the same client number as the connection.
                this.CaptureMonitorRelease(true, true, false, "Guest", 3,
                    request.ServerIPAddresss, request.ConnectionPort, request.ServerMACAddress, request.ProcessID);
            }
        }

        #endregion

        /// <summary>
        /// Request the dye configuration of the simulated instrument
        /// </summary>
        /// <param name="serverIPAddress"></param>
        /// <returns>1 indicates success</returns>
        public int RequestDyeConfigurationStatus(string serverIPAddress)
        {
            List<int> dyeConfigList = m_commManager.GetDyeConfig();
            FireDyeConfigEvent(dyeConfigList);
            return 1;
        }

        public void SetExperimentDefinition(string expDefinitionStr)
        {
        }

        /// <summary>
        /// call this before calling start run
        /// </summary>
        /// <param name="thermalProfileModel"></param>
        /// <param name="rampRate"></param>
        /// <param name="meltInc"></param>
        /// <returns></returns>
        public int PostThermalProfileDefinition(IThermalProfileProtocolModel thermalProfileModel, double rampRate,double meltInc)
        {
            // Must be called before StartRun, because StartRun does not pass a definition itself.
            m_commManager.SetExperimentDefinitions(m_clientNum, thermalProfileModel, rampRate,meltInc);
            return 1;
        }

        /// <summary>
        /// Request the estimated run time
        /// </summary>
        /// <returns>1 indicates success</returns>
        public int RequestEstimatedRunTime()
        {
            // The manager's estimate is truncated to int. Any fractional part is dropped, not
            // rounded.
            int estimatedTime = (int)m_commManager.GetEstimatedRunTime();
            FireEstimatedRuntimeResponseEvent(estimatedTime);
            return 1;
        }

        /// <summary>
        /// Requests the number of wells of the instrument
        /// </summary>
        /// <param name="serverIPAddress"></param>
        /// <returns></returns>
        public int RequestWellsType(string serverIPAddress)
        {
            // The wells count comes from the manager, not from CurrentWellsPerPlate.
            int totalWells = m_commManager.GetWellsType();
            FireWellTypeEvent(totalWells);
            return 1;
        }

        /// <summary>
        /// One connection-status event fires per entry. An empty list fires no event but still
        /// returns 1.
        /// </summary>
        public int RequestInstrumentConectionStatus(string serverIPAddress, ushort connectionPort, string serverMACAddress)
        {
            List<Communication.IInstrumentConnectionStatus> status = m_commManager.GetInstrumentConnectionStatus();
            foreach (Communication.IInstrumentConnectionStatus item in status)
            {
                FireInstrumentConnectionStatusEvent(item);
            }
            return 1;
        }

        /// <summary>
        /// Request the instrument identification information
        /// </summary>
        /// <param name="serverIPAddress">instrument IPAddress</param>
        /// <param name="connectionPort">instrument listening port</param>
        /// <returns>1 indicates success</returns>
        public int RequestInstrumentIdentification(string serverIPAddress, ushort connectionPort)
        {
            QPCR.InstrumentIdentificationReply reply = m_commManager.GetInstrumentIdentification();
            FireInstrumentIdentificationEvent(reply);
            return 1;
        }

        /// <summary>
        /// Request the simulated instrument to start a run.
        /// </summary>
        /// <returns>1 indicates success</returns>
        public int StartRun()
        {
            // Setting the flag before the run starts means the status loop's next pass already
            // sends runtime status, even if the run raises data at once.
            m_doRunTimeStatusUpdate = true;

            m_commManager.StartRun(m_clientNum);
            return 1;
        }

        /// <summary>
        /// Request the simulated instrument to abort a run that is currently in process.
        /// </summary>
        /// <returns>1 indicates success</returns>
        public int AbortRun(bool discardData)
        {
            // Clearing the flag first stops runtime status before the stop request. The completion
            // handler clears it again when the run-complete update arrives.
            m_doRunTimeStatusUpdate = false;
            m_commManager.StopExperiment(QPCR.RunStatus.RunAbortedFromPC);
            return 1;
        }

        /// <summary>
        /// Request the simulated instrument to pause a run that is currently in process.
        /// </summary>
        /// <returns>1 indicates success</returns>
        public int PauseRun()
        {
            // While paused the status loop falls back to equipment status. ResumeRun switches it
            // back to runtime status.
            m_doRunTimeStatusUpdate = false;
            m_commManager.PauseRun();
            return 1;
        }

        /// <summary>
        /// Request the simulated instrument to resume a run that is paused.
        /// </summary>
        /// <returns>1 indicates success</returns>
        public int ResumeRun()
        {
            m_doRunTimeStatusUpdate = true;
            m_commManager.ResumeRun();
            return 1;
        }

        /// <summary>
        /// Request the simulated instrument to perform a discover function.
        /// </summary>
        /// <returns>1 indicates success</returns>
        public int Discover(ushort DiscoveryPort)
        {
            Communication.IDiscoveryMessage msg = m_commManager.DoDiscover(DiscoveryPort);
            FireDiscoverEvent(msg);
            return 1;
        }

        public int CaptureMonitorRelease(bool isCapture, bool isMonitor, bool isRelease, string primedUserName, ushort primedUserLevel, string serverIPAddress, ushort connectionPort, string serverMACAddress, ushort processID)
        {
            Communication.IStatusConfirmationResponse msg = m_commManager.DoCaptureMonitorRelease(serverIPAddress, serverMACAddress, processID, m_clientNum, isCapture, isMonitor, isRelease, primedUserName, primedUserLevel);
            FireCaptureResponseEvent(msg);
            return 1;
        }

        /// <summary>
        /// Request the simulated instrument to perform a release capture function.
        /// </summary>
        /// <param name="serverIPaddress"></param>
        /// <param name="connectionPort"></param>
        /// <param name="serverMACAddress"></param>
        /// <param name="ProcessID"></param>
        /// <returns>1 indicates success</returns>
        public int ReleaseCapture(string serverIPaddress, ushort connectionPort, string serverMACAddress, ushort ProcessID)
        {
            Communication.IStatusConfirmationResponse msg = m_commManager.DoReleaseCapture(serverIPaddress,serverMACAddress,ProcessID,m_clientNum);
            FireCaptureResponseEvent(msg);
            return 1;
        }

        /// <summary>
        /// Disconnect from instrument
        /// </summary>
        /// <param name="serverIPAddress"></param>
        /// <param name="connectionPort"></param>
        /// <param name="serverMACAddress"></param>
        /// <param name="withreconnect"></param>
        /// <returns>1 indicates success</returns>
        public int DisconnectFromSocket(string serverIPAddress, ushort connectionPort, string serverMACAddress, bool withreconnect)
        {
            Communication.IConnectStatusMsg msg = m_commManager.DisconnectFromInstrument(m_clientNum, serverIPAddress, connectionPort);
            FireDisconnectReponseEvent(msg);
            // Only the flag is set here. The thread ends on its own after its current sleep, and
            // the reference is dropped without waiting for it.
            m_stopStatusUpdate = true;
            if (m_instrumentStatusUpdateThread != null)
            {
                m_instrumentStatusUpdateThread = null;
            }
            return 1;
        }

        /// <summary>
        /// Connect to the instrument tcp listening port
        /// </summary>
        /// <param name="serverIPAddress"></param>
        /// <param name="connectionPort"></param>
        /// <param name="serverMACAddress"></param>
        /// <param name="ProcessID"></param>
        /// <param name="withcapture"></param>
        /// <returns>1 indicates success</returns>
        public int ConnectToSocket(string serverIPAddress, ushort connectionPort, string serverMACAddress, ushort ProcessID, bool withcapture)
        {
            ConnectToSocketRequest request = new ConnectToSocketRequest(
                serverIPAddress,
                connectionPort,
                serverMACAddress,
                ProcessID,
                withcapture);
            // Only one connect can be in flight. A call made while the worker is still busy is
            // dropped silently but still returns 1, so no second connect event fires for it.
            if (!m_instStatusUpdateCreationBackgroundWorker.IsBusy)
            {
                // The connect work runs on the worker, so this method returns before the connect
                // event fires. Callers must wait for SocketConnectStatusChanged rather than use
                // the return value.
                m_instStatusUpdateCreationBackgroundWorker.RunWorkerAsync(request);
            }
            return 1;
        }

        /// <summary>
        /// Request monitor access
        /// </summary>
        /// <param name="serverIPAddress"></param>
        /// <param name="connectionPort"></param>
        /// <param name="serverMACAddress"></param>
        /// <param name="processID"></param>
        /// <returns>1 indicates success</returns>
        public int Monitor(string serverIPAddress, ushort connectionPort, string serverMACAddress, ushort processID)
        {
            Communication.IStatusConfirmationResponse msg = m_commManager.DoMonitor(serverIPAddress, serverMACAddress, processID, m_clientNum);
            FireMonitorResponseEvent(msg);
            return 1;
        }

        /// <summary>
        /// Request release monitor access
        /// </summary>
        /// <param name="serverIPaddress"></param>
        /// <param name="connectionPort"></param>
        /// <param name="serverMACAddress"></param>
        /// <param name="ProcessID"></param>
        /// <returns>1 indicates success</returns>
        public int ReleaseMonitor(string serverIPaddress, ushort connectionPort, string serverMACAddress, ushort ProcessID)
        {
            Communication.IStatusConfirmationResponse msg = m_commManager.DoReleaseMonitor(serverIPaddress, serverMACAddress, ProcessID, m_clientNum);
            FireMonitorResponseEvent(msg);
            return 1;
        }

        public int SendConfiguration(string experimentFilename, int estimatedRuntim)
        {
            return 1;
        }

        /// <summary>
        /// Request user login
        /// </summary>
        /// <param name="serverIPAddress"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns>1 indicates success</returns>
        public int RequestUserLogin(string serverIPAddress, string userName, string password)
        {
            return 1;
        }

        /// <summary>
        /// Request user's login information
        /// </summary>
        /// <param name="serverIPAddress"></param>
        /// <param name="userName"></param>
        /// <param name="userLevel"></param>
        /// <param name="databaseName"></param>
        /// <returns>1 indicates success</returns>
        public int RequestCFRUserLogin(string serverIPAddress, string userName, int userLevel, string databaseName)
        {
            return 1;
        }

        /// <summary>
        /// release all the resources
        /// </summary>
        public void AppRelease()
        {
            // Same as Dispose; any later call on this instance uses the disposed manager.
            this.Dispose();
        }

        /// <summary>
        /// Dispose this instance
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Finalization is suppressed because all cleanup is done in Dispose(true). This class
            // defines no finalizer of its own.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose the instance.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Safe to call more than once; only the first call releases anything. Handlers are
            // detached before the manager is disposed, so no run-complete or data event reaches
            // this instance during teardown.
            if (!this.m_isDisposed)
            {
                if (disposing)
                {
                    // Ends the status loop on its next pass, before the manager and controller go.
                    m_stopStatusUpdate = true;
                    m_commManager.RunCompleteUpdate -= new EventHandler<Communication.RunCompleteEventArgs>(commManager_RunCompleteUpdate);
                    m_commManager.FluorescenceDataAvailable -= new EventHandler<QPCR.FluorescentDataAvailableEventArgs>(commManager_FluorescenceDataAvailable);
                    m_commManager.Dispose();

                    m_QPCRControllerObj.Dispose();
                    m_QPCRControllerObj = null;

                    if (m_instrumentStatusUpdateThread != null)
                    {
                        // Only a thread that is running at this moment is aborted. A thread asleep
                        // in its one-second wait is in WaitSleepJoin state, so it is left to exit
                        // on its own.
                        if ((m_instrumentStatusUpdateThread.ThreadState & ~System.Threading.ThreadState.Background) == System.Threading.ThreadState.Running)
                        {
                            m_instrumentStatusUpdateThread.Abort();
                        }
                        m_instrumentStatusUpdateThread = null;
                    }
                }

                this.m_isDisposed = true;
            }
        }

        public int DisconnectFromDiscoverySocket(string serverIPAddress, ushort connectionPort, string ServerMACAddress)
        {
            return 1;
        }

        /// <summary>
        /// The simulated instrument has no network settings to change.
        /// </summary>
        /// <returns>1 indicates success</returns>
        public int ConfigureInstrument(string macAddress, string serverIPAddress, string subnetMask, string gatewayMask,
                                       ushort connectionPort, ushort discoveryport, bool resetDefaults)
        {
            return 1;
        }

        /// <summary>
        /// Assay recovery is not simulated.
        /// </summary>
        /// <returns>1 indicates success</returns>
        public int StartAssayRecovery(string assayID, bool DataOnly)
        {
            return 1;
        }

        public int RequestNextAssayRecoveryMessage(bool RequestPrevious)
        {
            return 1;
        }

        public int WaitForAssayRecoverMessageOrComplete(ushort uTimeout)
        {
            return 1;
        }

        public int WaitForAssayRecoveryStart(ushort uTimeOut)
        {
            return 1;
        }

        public int AbortAssayRecovery(bool UserInitiated)
        {
            return 1;
        }

        /// <summary>
        /// Request instrument availability
        /// </summary>
        /// <returns>1 indicates success</returns>
        public int RequestInstrumentAvailability(string serverIPAddress, ushort connectionPort, string serverMACAddress)
        {
            return 1;
        }

        /// <summary>
        /// Request the owner of an assay
        /// </summary>
        /// <returns>1 indicates success</returns>
        public int RequestAssayOwner(string AssayID, ushort ProcessID)
        {
            return 1;
        }

        /// <summary>
        /// Request one data packet; the simulator sends its data during the run.
        /// </summary>
        /// <returns>1 indicates success</returns>
        public int RequestDataPacket(ushort PacketNumber)
        {
            return 1;
        }

        /// <summary>
        /// Load or eject the tray
        /// </summary>
        /// <returns>1 indicates success</returns>
        public int Load(bool isLoad)
        {
            return 1;
        }

        /// <summary>
        /// Enable thermal verification
        /// </summary>
        /// <returns>1 indicates success</returns>
        public int EnableThermalVerfication(bool Enable)
        {
            return 1;
        }

        /// <summary>
        /// Performs a discovery on the previously used server.
        /// </summary>
        /// <param name="serverIPAddress"></param>
        /// <param name="connectionPort"></param>
        /// <param name="serverMACAddress"></param>
        /// <param name="processID"></param>
        /// <returns>1 indicates success</returns>
        public int DiscoverLastUsed(string serverIPAddress, ushort connectionPort, string serverMACAddress, ushort processID)
        {
            return 1;
        }

        /// <summary>
        /// Request FTP enablement
        /// </summary>
        /// <param name="serverIPAddress"></param>
        /// <param name="ftpRequestType"></param>
        /// <param name="isEnableFTP"></param>
        /// <param name="userName"></param>
        /// <returns>1 indicates success</returns>
        public int RequestFTPEnable(string serverIPAddress, ushort ftpRequestType, bool isEnableFTP, string userName)
        {
            return 1;
        }

        /// <summary>
        /// Request the transfer of a single file specified by the filePath.
        /// </summary>
        /// <param name="serverIPAddress"></param>
        /// <param name="filePath"></param>
        /// <param name="requestType"></param>
        /// <returns>1 indicates success</returns>
        public int RequestFTPFile(string serverIPAddress, string filePath, int requestType)
        {
            return 1;
        }

        /// <summary>
        /// Request who is currently in the control mode of the instrument
        /// </summary>
        /// <param name="serverIPAddress"></param>
        /// <returns>1 indicates success</returns>
        public int RequestPrimedUser(string serverIPAddress)
        {
            // Defaults apply if the manager leaves the out values unchanged.
            string UserName = string.Empty;
            QPCR.InstrumentUserLevel UserLevel = QPCR.InstrumentUserLevel.None;
            m_commManager.GetPrimedUserInfo(out UserName, out UserLevel);
            FirePrimedUserEevnt(serverIPAddress, UserName, UserLevel);
            return 1;
        }

        /// <summary>
        /// Request who is currently in the monitor mode of the instrument
        /// </summary>
        /// <param name="serverIPAddress"></param>
        /// <returns>1 indicates success</returns>
        public int RequestMonitoredUser(string serverIPAddress)
        {
            string UserName = string.Empty;
            QPCR.InstrumentUserLevel UserLevel = QPCR.InstrumentUserLevel.None;
            // This reports the primed user's information on the monitored-user event.
            m_commManager.GetPrimedUserInfo(out UserName, out UserLevel);
            FireMonitoredUserEevnt(serverIPAddress, UserName, UserLevel);
            return 1;
        }

        /// <summary>
        /// Request the instrument firmware version number
        /// </summary>
        /// <param name="serverIPAddress"></param>
        /// <param name="connectionPort"></param>
        /// <param name="serverMACAddress"></param>
        /// <returns>1 indicates success</returns>
        public int RequestFirmware(string serverIPAddress, ushort connectionPort, string serverMACAddress)
        {
            string majorVersion;
            string minorVersion;
            string yearMonth;
            string dayRev;
            m_commManager.GetFirmwareAndControlProgramVersion(out majorVersion, out minorVersion, out yearMonth, out dayRev);
            FireFirmwareEvent(serverIPAddress, majorVersion, minorVersion, yearMonth, dayRev);
            return 1;
        }

        /// <summary>
        /// Request equipment status
        /// </summary>
        /// <param name="serverIPAddress"></param>
        /// <param name="connectionPort"></param>
        /// <param name="StartStop"></param>
        /// <returns>1 indicates success</returns>
        public int RequestEquipmentStatus(string serverIPAddress, ushort connectionPort, byte StartStop)
        {
            return 1;
        }

        /// <summary>
        /// Request the instrument to let the client know about the cfr file copy/delete completion and file_path
        /// </summary>
        /// <param name="serverIPAddress"></param>
        /// <param name="userType"></param>
        /// <param name="filePath"></param>
        /// <returns>1 indicates success</returns>
        public int NotifyCopyDeleteExperimentFile(string serverIPAddress, int userType, string filePath)
        {
            return 1;
        }

        /// <summary>
        /// Request the instrument to let client know about the deletion of a completed experiment at the end of a run
        /// </summary>
        /// <param name="serverIPAddress"></param>
        /// <returns>1 indicates success</returns>
        public int DeleteCompletedExperiment(string serverIPAddress)
        {
            return 1;
        }

        /// <summary>
        /// Request missing data
        /// </summary>
        /// <param name="instrumentIPAddress"></param>
        /// <param name="SegmentIndex"></param>
        /// <param name="SegmentElementIndex"></param>
        /// <param name="CycleRampStepIndex"></param>
        /// <returns>1 indicates success</returns>
        public int RequestMissingData(string instrumentIPAddress, int SegmentIndex, int SegmentElementIndex, int CycleRampStepIndex)
        {
            return 1;
        }

        /// <summary>
        /// Request TCP transfer
        /// </summary>
        /// <param name="serverIPAddress"></param>
        /// <param name="connectionPort"></param>
        /// <param name="tcpRequestType"></param>
        /// <param name="message"></param>
        /// <returns>1 indicates success</returns>
        public int RequestTcpTransfer(string serverIPAddress, ushort connectionPort, ushort tcpRequestType, byte[] message)
        {
            return 1;
        }

        #region firing events

        /// <summary>
        /// Each fluorescence packet is raised on its own BackgroundWorker. Handlers therefore run
        /// off the producer's thread, and two packets may be delivered at the same time or out of
        /// order. Handlers must marshal to the UI thread themselves.
        /// </summary>
        private void commManager_FluorescenceDataAvailable(object sender, QPCR.FluorescentDataAvailableEventArgs e)
        {
            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
            worker.DoWork += experimentDataBackgroundWorker_DoWork;
            // The worker is not kept in a field, so nothing can cancel it or wait for it to
            // finish.
            worker.RunWorkerAsync(e);
        }
        private void experimentDataBackgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            FireFluorescenceDataAvailableEvent(e.Argument as QPCR.FluorescentDataAvailableEventArgs);
        }

        // called from intrument run complete update
        private void commManager_RunCompleteUpdate(object sender, Communication.RunCompleteEventArgs e)
        {
            m_doRunTimeStatusUpdate = false;
            bool isCompleted = (e.RunCompleteStatus == QPCR.RunStatus.RunCompleted);
            FireExperimentAbortCompleteNotification(isCompleted, e.InstrumentIPAddress);
        }

        private void FireFluorescenceDataAvailableEvent(QPCR.FluorescentDataAvailableEventArgs e)
        {
            // The mock data carries one left and one right temperature. The other four temperature
            // slots are sent as 0, and the trailing arguments are null and false.
            Agilent.AriaMx.Communication.CommunicatorService.SocketExperimentDataPacketEventArgs args =
                new Agilent.AriaMx.Communication.CommunicatorService.SocketExperimentDataPacketEventArgs(
                    e.FluorescentData.DataPacketNum,
                    e.FluorescentData.CurrentSegment,
                    e.FluorescentData.CurrentCycle,
                    e.FluorescentData.LeftTemp,
                    0d,
                    0d,
                    0d,
                    0d,
                    e.FluorescentData.RightTemp,
                    e.FluorescentData.isRamp,
                    e.FluorescentData.CurrentPlateauNum,
                    e.FluorescentData.fluorescentData,
                    null,
                    false);
            if (this.SocketExperimentDataPacketResponse != null)
            {
                this.SocketExperimentDataPacketResponse(this, args);
            }
        }

        private void FireEquipmentStatusEvent(QPCR.EquipmentStatusReply msg)
        {
            // Fields the simulator does not model are sent as 0, an empty string or false.
            Agilent.AriaMx.Communication.CommunicatorService.SocketMOPEquipmentStatusEventArgs args
                = new Agilent.AriaMx.Communication.CommunicatorService.SocketMOPEquipmentStatusEventArgs(
                    msg.ServerIPAddress,
                    msg.AccessDoorClosed,
                    msg.HomePosition,
                    msg.DetectorAccessPosition,
                    msg.InstrumentInitializing,
                    msg.HardwareTestCalibrateInProgress,
                    msg.ExperimentInProgress,
                    msg.InstrumentAvailable,
                    msg.PrimedClient,
                    msg.MonitorAvailable,
                    msg.MonitoredClient,
                    msg.MonitoredAllow,
                    msg.DataAvailable,
                    msg.AssayDefinition,
                    msg.ReadyToRun,
                    msg.InstrumentFault,
                    0d,
                    msg.RemainingRunTime,
                    msg.CFRPendingFiles,
                    msg.NonCFRPendingFiles,
                    0,
                    0,
                    "",
                    "",
                    0,
                    false);
            if (this.SocketMOPEquipmentStatusChanged != null)
            {
                this.SocketMOPEquipmentStatusChanged(this, args);
            }
        }

        private void FireRuntimeStatusEvent(QPCR.RunTimeStatusReply msg)
        {
            // Only the primary left and right temperatures are simulated. The secondary
            // temperatures are always 0.
            Agilent.AriaMx.Communication.CommunicatorService.SocketRuntimeStatusEventArgs args
                = new CommunicatorService.SocketRuntimeStatusEventArgs(new CommunicatorService.RuntimeStatusData
                {
                    ServerIPAddress = msg.serverIPAddress,
                    RemainingRunTime = msg.RemainingRunTime,
                    AcquiringData = msg.AcquiringData,
                    DataAvailable = msg.DataAvailable,
                    AccessDoorClosed = msg.AccessDoorClosed,
                    PauseRunCommanded = msg.PauseCommanded,
                    RunPauseStatus = msg.RunPauseStatus,
                    InstrumentFault = msg.InstrumentFault,
                    DataByte = msg.DataByte,
                    Segment = msg.CurrentSegment,
                    Cycle = msg.CurrentCycle,
                    Plateau = msg.CurrentPlateauNum,
                    IsRamp = msg.isRamp,
                    LeftTemperature = msg.LeftTemp,
                    LeftTemperature1 = 0d,
                    LeftTemperature2 = 0d,
                    RightTemperature = msg.RightTemp,
                    RightTemperature1 = 0d,
                    RightTemperature2 = 0d
                });
            if (this.SocketRunTimeStatusChanged != null)
            {
                this.SocketRunTimeStatusChanged(this, args);
            }
        }

        /// <summary>
        /// Pads the dye list with -1 until it reaches the configured optics path count. For
        /// example, with 2 dyes and a maximum of 5 paths the event carries [d0, d1, -1, -1, -1]. A
        /// list already at or above the maximum is passed as is. The padding is added to the list
        /// that was passed in, because temp refers to that same list.
        /// </summary>
        private void FireDyeConfigEvent(List<int> dyeConfigList)
        {
            List<int> temp = new List<int>();
            temp = dyeConfigList;
            if (dyeConfigList.Count < m_maxOpticsPath)
            {
                for (int i = dyeConfigList.Count; i < m_maxOpticsPath; i++)
                {
                    temp.Add(-1);
                }
            }

            CommunicatorService.SocketDyeConfigStatusResponseEventArgs args = new CommunicatorService.SocketDyeConfigStatusResponseEventArgs(temp);
            if (this.SocketDyeConfigStatusChanged != null)
            {
                this.SocketDyeConfigStatusChanged(this, args);
            }
        }

        private void FireEstimatedRuntimeResponseEvent(int estimatedRuntime)
        {
            CommunicatorService.SocketEstimatedRunTimeResponseEventArgs args = 
                new CommunicatorService.SocketEstimatedRunTimeResponseEventArgs(estimatedRuntime);
            if (this.SocketEstimatedRunTimeResponse != null)
            {
                this.SocketEstimatedRunTimeResponse(this, args);
            }
        }

        private void FireWellTypeEvent(int TotalWells)
        {
            CommunicatorService.SocketWellsTypeResponseEventArgs args
                = new CommunicatorService.SocketWellsTypeResponseEventArgs(TotalWells);
            if (this.SocketWellsTypeResponse != null)
            {
                this.SocketWellsTypeResponse(this, args);
            }
        }

        private void FireInstrumentIdentificationEvent(QPCR.InstrumentIdentificationReply instIdentification)
        {
            CommunicatorService.SocketInstrumentIdentificationEventArgs args = 
                new CommunicatorService.SocketInstrumentIdentificationEventArgs(
                instIdentification.IPAddress, 
                instIdentification.InstrumentID, 
                instIdentification.InstrumentSerialNumber, 
                instIdentification.SubnetMask, 
                instIdentification.Gateway, 
                instIdentification.MACAddress, 
                instIdentification.FWMajorVersion, 
                instIdentification.FwMinorVersion,
                instIdentification.FWYearMonthRelease, 
                instIdentification.FWDateRevision,
                instIdentification.MinPCMajorVersion,
                instIdentification.MinPCMinorVersion,
                instIdentification.MinPCYearMonthRelease,
                instIdentification.MinPCDateRevision);
            if (this.SocketInstrumentIdentificationResponse != null)
            {
                this.SocketInstrumentIdentificationResponse(this, args);
            }
        }

        private void FireInstrumentConnectionStatusEvent(Communication.IInstrumentConnectionStatus instConnection)
        {
            CommunicatorService.SocketInstrumentConnectionEventArgs args = 
                new CommunicatorService.SocketInstrumentConnectionEventArgs(
                    instConnection.ConnectionNum,
                    instConnection.Connected,
                    instConnection.Active,
                    instConnection.Captured,
                    instConnection.ClientIPAddress,
                    instConnection.ProcessID,
                    instConnection.ClientMacAddress);
            if (this.SocketInstrumentConnectionStatusChanged != null)
            {
                this.SocketInstrumentConnectionStatusChanged(this, args);
            }
        }

        /// <summary>
        /// The reply names the program's own application (its ApplicationVersion setting), as an
        /// instrument's discovery reply does.
        /// </summary>
        private void FireDiscoverEvent(Communication.IDiscoveryMessage msg)
        {
            CommunicatorService.SocketDiscoverEventArgs args 
                = new CommunicatorService.SocketDiscoverEventArgs(new CommunicatorService.DiscoveryBroadcastReplyData
                {
                    InstrumentIdentificationString = msg.InstrumentName,
                    InstrumentSerialNumber = msg.InstrumentSerialNumber,
                    InstrumentIPAddress = msg.InstrumentIPAddress,
                    InstrumentSubnetMask = msg.InstrumentSubnetMask,
                    InstrumentGatewayMask = msg.InstrumentGatewayMask,
                    InstrumentMACAddress = msg.InstrumentMACAddress,
                    InstrumentCommunicationPort = msg.InstrumentCommunicationPort,
                    FWMajorVersion = msg.FWMajorVersion,
                    FWMinorVersion = msg.FwMinorVersion,
                    FWYearMonthRelease = msg.FWYearMonthRelease,
                    FWDateRevision = msg.FWDateRevision,
                    MinPCMajorVersion = msg.MinPCMajorVersion,
                    MinPCMinorVersion = msg.MinPCMinorVersion,
                    MinPCYearMonthRelease = msg.MinPCYearMonthRelease,
                    MinPCDateRevision = msg.MinPCDateRevision,
                    ApplicationVersion = Agilent.AriaMx.Configuration.AriaMxConfigurationManager.Current.GetAppSetting("ApplicationVersion")
                });
            if (this.SocketDiscoverStatusChanged != null)
            {
                this.SocketDiscoverStatusChanged(this, args);
            }
        }

        private void FireCaptureResponseEvent(Communication.IStatusConfirmationResponse msg)
        {
            CommunicatorService.SocketInstrumentCaptureMonitorReleaseResponseEventArgs args 
                = new CommunicatorService.SocketInstrumentCaptureMonitorReleaseResponseEventArgs(
                    msg.ServerIPAddress,
                    msg.IsCapture,
                    msg.IsMonitor,
                    msg.IsRelease,
                    msg.CaptureSuccess,
                    msg.MonitorSuccess,
                    msg.CaptureStatus,
                    msg.MonitorStatus);
            if (this.SocketInstrumentCaptureReleaseResponse != null)
            {
                this.SocketInstrumentCaptureReleaseResponse(this, args);
            }
        }

        /// <summary>
        /// The monitor response always reports false for both flags, whatever the manager's reply
        /// held.
        /// </summary>
        private void FireMonitorResponseEvent(Communication.IStatusConfirmationResponse msg)
        {
            CommunicatorService.SocketInstrumentMonitorReleaseResponseEventArgs args 
                = new CommunicatorService.SocketInstrumentMonitorReleaseResponseEventArgs(
                    msg.ServerIPAddress,
                    false,
                    false);
            if (this.SocketInstrumentMonitorReleaseResponse != null)
            {
                this.SocketInstrumentMonitorReleaseResponse(this, args);
            }
        }

        /// <summary>
        /// The boolean success value is mapped to 1 or 0 to fit the event's integer status.
        /// </summary>
        private void FireDisconnectReponseEvent(Communication.IConnectStatusMsg msg)
        {
            CommunicatorService.SocketDisconnectEventArgs args 
                = new CommunicatorService.SocketDisconnectEventArgs(
                    msg.ServerIPAddress,
                    msg.ServerPort,
                    msg.Success ? 1 : 0);
            if (this.SocketDisconnectStatusChanged != null)
            {
                this.SocketDisconnectStatusChanged(this, args);
            }
        }

        private void FireConnectResponseEvent(Communication.IConnectStatusMsg msg)
        {
            CommunicatorService.SocketConnectEventArgs args 
                = new CommunicatorService.SocketConnectEventArgs(
                    msg.ServerIPAddress,
                    msg.ServerPort,
                    msg.Success ? 1 : 0);
            if (this.SocketConnectStatusChanged != null)
            {
                this.SocketConnectStatusChanged(this, args);
            }
        }

        /// <summary>
        /// Raises two events in order: the abort or complete notification, then a
        /// delete-confirmation with Success set to true. The second event is needed because it
        /// drives the copying work that the first one can disable.
        /// </summary>
        private void FireExperimentAbortCompleteNotification(bool isExperimentCompleted, string instrumentIPAddress)
        {
            // A true flag maps to Completed, and false maps to PCAborted. No other abort
            // type is produced here.
            CommunicatorService.AbortType abortType
                = (isExperimentCompleted ? CommunicatorService.AbortType.Completed : CommunicatorService.AbortType.PCAborted);

            CommunicatorService.SocketExperimentAbortCompleteNotificationEventArgs args 
                = new CommunicatorService.SocketExperimentAbortCompleteNotificationEventArgs(
                instrumentIPAddress,
                abortType,
                false);
            if (this.SocketExperimentAbortCompleteNotification != null)
            {
                this.SocketExperimentAbortCompleteNotification(this, args);
            }

            //incase if user is still in completed page, FireExperimentAbortCompleteNotification will change _isExperimentFileGenerationRequired
            //to false. if user click on remove assay, delete compelte event with be hanlded and copy file will not be done.
            //also generate this event, since this event will handle all the copying task.
            CommunicatorService.SocketDeleteCurrentExperimentFileResponse deleteResponseArgs
                = new CommunicatorService.SocketDeleteCurrentExperimentFileResponse();
            deleteResponseArgs.Success = true;

            if (this.DeleteExperimentConfirmationResponse != null)
            {
                this.DeleteExperimentConfirmationResponse(this, deleteResponseArgs);
            }
        }

        private void FireFirmwareEvent(string serverIPAddress, string majorVersion, string minorVersion, string yearMonth, string dayRev)
        {
            CommunicatorService.SocketFirmwareResponseEventArgs args 
                = new CommunicatorService.SocketFirmwareResponseEventArgs(
                    serverIPAddress,
                    majorVersion,
                    minorVersion,
                    yearMonth,
                    dayRev);
            if (this.SocketFirmwareResponse != null)
            {
                this.SocketFirmwareResponse(this, args);
            }
        }

        /// <summary>
        /// User level is passed as the enum's integer value. The trailing status is always 1.
        /// </summary>
        private void FirePrimedUserEevnt(string serverIPAddress, string UserName, QPCR.InstrumentUserLevel userLevel)
        {
            CommunicatorService.SocketPrimedUserResponseEventArgs args 
                = new CommunicatorService.SocketPrimedUserResponseEventArgs(
                    serverIPAddress,
                    UserName,
                    (int)userLevel,
                    1);
            if (this.SocketPrimedUserResponse != null)
            {
                this.SocketPrimedUserResponse(this, args);
            }
        }

        /// <summary>
        /// Same mapping as the primed-user event. The level is the enum's integer value and the
        /// status is always 1.
        /// </summary>
        private void FireMonitoredUserEevnt(string serverIPAddress, string UserName, QPCR.InstrumentUserLevel userLevel)
        {
            CommunicatorService.SocketMonitoredUserResponseEventArgs args
                = new CommunicatorService.SocketMonitoredUserResponseEventArgs(
                    serverIPAddress,
                    UserName,
                    (int)userLevel,
                    1);
            if (this.SocketMonitoredUserResponse != null)
            {
                this.SocketMonitoredUserResponse(this, args);
            }
        }

        private void FireEnableEvent(string serverIPAddress, int FTPType, string userName, bool success)
        {
            if (this.SocketFTPEnableResponse != null)
            {
                this.SocketFTPEnableResponse(this, new CommunicatorService.SocketFTPEnableResponseEventArgs(serverIPAddress, FTPType, userName, success));
            }
        }

        private void FireCopyDeleteExperimentFileResponseEvent(int userType, string experimentFilePath, bool status)
        {
            if (this.SocketCopyDeleteExperimentFileResponse != null)
            {
                this.SocketCopyDeleteExperimentFileResponse(this, new CommunicatorService.SocketCopyDeleteExperimentFileResponseEventArgs(userType, experimentFilePath, status));
            }
        }

        private void OnSocketFTPFileResponse(string serverIPAddress, string filePath, int fileStatus, int requestType)
        {
            if (this.SocketFTPFileResponse != null)
            {
                this.SocketFTPFileResponse(this, new CommunicatorService.SocketFTPFileResponseEventArgs(serverIPAddress, filePath, fileStatus, requestType));
            }
        }

        private void FireInstrumentErrorNotification(string serverIPAddress, Dictionary<int, int> errors)
        {
            CommunicatorService.SocketInstrumentErrorNotificationEventArgs args 
                = new CommunicatorService.SocketInstrumentErrorNotificationEventArgs(
                    serverIPAddress,
                    errors);
            if (this.SocketInstrumentErrorNotification != null)
            {
                this.SocketInstrumentErrorNotification(this, args);
            }
        }

        private void FireInstrumentUserLoginEvent(string serverIPAddress, string userName, int userLevel, int loginStatus)
        {
            CommunicatorService.SocketUserLoginResponseEventArgs args 
                = new CommunicatorService.SocketUserLoginResponseEventArgs(
                    serverIPAddress,
                    userName,
                    userLevel,
                    loginStatus);
            if (this.SocketUserLoginResponse != null)
            {
                this.SocketUserLoginResponse(this, args);
            }
        }

        /// <summary>
        /// Status loop for the connection's lifetime. It sends one status event about every 1000
        /// ms. While a run is active it sends runtime status; otherwise it sends equipment status.
        /// It reads both flags fresh on each pass, so Start, Pause, Resume, Abort and run
        /// completion switch the event type within about one second. Any exception ends the loop
        /// after it is logged, and no more status events follow until the next connect.
        /// </summary>
        private void StartInstrumentStatusUpdateThread()
        {
            try
            {
                // The flag is checked once per pass. After DisconnectFromSocket sets it, at most
                // one more status event can still fire.
                while (!m_stopStatusUpdate)
                {
                    if (m_doRunTimeStatusUpdate)
                    {
                        UpdateRunTimeStatus();
                    }
                    else
                    {
                        UpdateEquipmentStatus(m_clientNum);
                    }
                    // The sleep comes after the update, so the first status event goes out at once
                    // after connect rather than one second later.
                    System.Threading.Thread.Sleep(1000);
                }
            }
            catch (Exception ex)
            {
                Utility.Log(ex);
            }
        }

        private void FireInstrumentSettingsChangedEvent(int notificationType, string ipAddress, ushort port)
        {
            if (this.InstrumentSettingsChangedMessage != null)
            {
                this.InstrumentSettingsChangedMessage(this, new CommunicatorService.SocketInstrumentSettingsChangedEventArgs(notificationType, ipAddress, port));
            }
        }

        private void FireInstrumentSaveCompletedEvent(string ipAddress)
        {
            if (this.InstrumentSaveCompletedMessage != null)
            {
                this.InstrumentSaveCompletedMessage(this, new CommunicatorService.SocketInstrumentSaveCompletedEventArgs(ipAddress, true));
            }
        }

        #endregion

        private void UpdateEquipmentStatus(int ClientNumber)
        {
            QPCR.EquipmentStatusReply msg = this.m_commManager.GetCurrentEquipmentStatus(ClientNumber);
            // A null reply is skipped, so that pass of the loop sends no event.
            if (msg != null)
            {
                this.FireEquipmentStatusEvent(msg);
            }
        }

        private void UpdateRunTimeStatus()
        {
            // Unlike equipment status, this reply is not checked for null before the event is
            // built.
            QPCR.RunTimeStatusReply msg = this.m_commManager.GetCurrentRuntimeStatus();
            this.FireRuntimeStatusEvent(msg);
        }

        /// <summary>
        /// No real broadcast listening happens. One fixed broadcast event is raised at once, with
        /// the values "simulator" and "no boardcast".
        /// </summary>
        public int StartListenBroadcast(string boardcastIP, ushort boardcastPort)
        {
            if (this.SocketInstrumentBroadcast != null)
            {
                this.SocketInstrumentBroadcast(this, new CommunicatorService.SocketInstrumentBroadcastEventArgs("simulator", "no boardcast"));
            }
            return 1;
        }
        public int StopListenBroadcast(string boardcastIP, ushort boardcastPort)
        {
            //do nothing
            return 1;
        }
        public void StopListenAllBroadcast()
        {
            // do nothing
        }

        /// <summary>
        /// Always reports a single empty pending-files result named "simulator", with zero counts.
        /// </summary>
        public int DiscoverPendingFiles(ushort DiscoveryPort)
        {
            CommunicatorService.SocketPendingFilesEventArgs args
                = new CommunicatorService.SocketPendingFilesEventArgs("simulator", "", "", 0, 0, "", 0, 0, 0, "", "");
            if (this.SocketPendingFilesStatusChanged != null)
            {
                this.SocketPendingFilesStatusChanged(this, args);
            }
            return 1;
        }

        /// <summary>
        /// Always reports an empty running file name.
        /// </summary>
        public int RequestRunningExperimentFileName(string instrumentIPAddress)
        {
            CommunicatorService.SocketRunningFilenameEventArgs args
                = new CommunicatorService.SocketRunningFilenameEventArgs(string.Empty);
            if (this.RunningExperimentFileNameMessage != null)
            {
                this.RunningExperimentFileNameMessage(this, args);
            }
            return 1;
        }
    }
}
