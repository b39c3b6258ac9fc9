/*
 * Builds the communication object and its shared state. The constructor reads a configuration
 * setting and the command-line switches, then picks a TCP communicator service (plus a simulation
 * service when asked) from SocketServiceManager and routes every service event to the same handler
 * methods. The fields hold per-instrument connection data, and hold AutoResetEvents: request code
 * waits on one, and the matching response handler stores its result and signals it. A firmware
 * version check decodes date-coded Build and Revision numbers, and Dispose detaches the handlers.
 * The primed-user handler copies a received user into the stored connection for that address and
 * raises its own event.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Collections;
using System.Net;
using System.IO;
using System.Threading;
using System.Windows;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.Configuration;
using System.Xml.Serialization;
using BK.Util;
using Agilent.AriaMx.Communication.CommunicatorService;
namespace Agilent.AriaMx.Communication
{
    public partial class InstrumentSocket: ISocketService, IInstrumentConnector, IDisposable
    {
        /// <summary>
        /// The constructor is private, so instances come only from inside the class. All setup runs
        /// inside one try block, and its finally step always leaves m_comLoaded in one of three
        /// states: COMNotFound, COMUnRegistered or Initialized. An exception part-way through
        /// leaves any later steps undone, but the object is still built.
        /// </summary>
        private InstrumentSocket()
        {
            try
            {
                // TryParse writes false to its out value when parsing fails. So a missing, empty
                // or non-boolean "EnableComplianceMode" value leaves compliance mode off.
                m_isCFRComplianceMode = false;
                bool.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("EnableComplianceMode"), out m_isCFRComplianceMode);
                // Fills an identity map for filter sets 0 to 5, so each key maps to itself.
                // Dictionary.Add throws on a duplicate key, so this must run only once for each
                // instance.
                m_softwareInstrumentFilterSetMapping.Add(0, 0);
                m_softwareInstrumentFilterSetMapping.Add(1, 1);
                m_softwareInstrumentFilterSetMapping.Add(2, 2);
                m_softwareInstrumentFilterSetMapping.Add(3, 3);
                m_softwareInstrumentFilterSetMapping.Add(4, 4);
                m_softwareInstrumentFilterSetMapping.Add(5, 5);
                m_ariaMxConfigurationService = AriaMxConfigurationManager.Current;
                // Element 0 of GetCommandLineArgs is the program path, so it is scanned with the
                // rest but never matches a switch. Matching is exact and case-sensitive, and each
                // switch is accepted with either a "/" or a "-" prefix.
                string[] command_line = System.Environment.GetCommandLineArgs();
                int commandNum = 0;
                // Only whether this stays -1 matters later. The position it records is not used in
                // any other way.
                int index = -1; // data output command for debug.
                int internalUse = -1;
                // This overrides the field's CPlusPlus_COM initializer, so DotNetSocket is the
                // default. If both socket switches are given, the one that comes later in the
                // arguments wins. For example, "-ComSocket /DotNetSocket" ends as DotNetSocket.
                m_tcpServiceType = CommunicatorServiceType.DotNetSocket;
                for (commandNum = 0; commandNum < command_line.Length; commandNum++)
                {
                    if ((command_line[commandNum] == "/dataout") || (command_line[commandNum] == "-dataout"))
                    {
                        index = commandNum;
                    }
                    else if ((command_line[commandNum] == "/DotNetSocket") || (command_line[commandNum] == "-DotNetSocket"))
                    {
                        m_tcpServiceType = CommunicatorServiceType.DotNetSocket;
                    }
                    else if ((command_line[commandNum] == "/ComSocket") || (command_line[commandNum] == "-ComSocket"))
                    {
                        m_tcpServiceType = CommunicatorServiceType.CPlusPlus_COM;
                    }
                    else if ((command_line[commandNum] == "/internal") || (command_line[commandNum] == "-internal"))
                    {
                        internalUse = commandNum;
                    }
                }
                m_simulationMode = false;
                // "/internal" or "-internal" is the only thing that turns on simulation mode. Any
                // other argument order or position has no effect.
                if (internalUse != -1)
                {
                    m_simulationMode = true;
                }
                // When the manager returns null for the chosen type, no service is stored and no
                // handlers are attached. The dictionary key is the service type, so the primary
                // service and the simulation service can sit side by side.
                ICommunicatorService socketService = SocketServiceManager.GetSocketService(m_tcpServiceType);
                if (socketService != null)
                {
                    m_instrumentCommunicatorService.Add(m_tcpServiceType, socketService);
                    // The same handler methods are attached to the primary service and to the
                    // simulation service. Events from either one therefore update the same fields
                    // and signal the same wait events.
                    socketService.SocketConnectStatusChanged += new EventHandler<SocketConnectEventArgs>(socketService_SocketConnectStatusChanged);
                    socketService.SocketDisconnectStatusChanged += new EventHandler<SocketDisconnectEventArgs>(socketService_SocketDisconnectStatusChanged);
                    socketService.SocketDiscoverStatusChanged += new EventHandler<SocketDiscoverEventArgs>(socketService_SocketDiscoverStatusChanged);
                    socketService.SocketDyeConfigStatusChanged += new EventHandler<SocketDyeConfigStatusResponseEventArgs>(socketService_SocketDyeConfigStatusChanged);
                    socketService.SocketEstimatedRunTimeResponse += new EventHandler<SocketEstimatedRunTimeResponseEventArgs>(socketService_SocketEstimatedRunTimeResponse);
                    socketService.SocketExperimentDataPacketResponse += new EventHandler<SocketExperimentDataPacketEventArgs>(socketService_SocketExperimentDataPacketResponse);
                    socketService.SocketFirmwareResponse += new EventHandler<SocketFirmwareResponseEventArgs>(socketService_SocketFirmwareResponse);
                    socketService.SocketInstrumentCaptureReleaseResponse += new EventHandler<SocketInstrumentCaptureMonitorReleaseResponseEventArgs>(socketService_SocketInstrumentCaptureMonitorReleaseResponse);
                    socketService.SocketInstrumentConnectionStatusChanged += new EventHandler<SocketInstrumentConnectionEventArgs>(socketService_SocketInstrumentConnectionStatusChanged);
                    socketService.SocketRunTimeStatusChanged += new EventHandler<SocketRuntimeStatusEventArgs>(socketService_SocketRunTimeStatusChanged);
                    socketService.SocketWellsTypeResponse += new EventHandler<SocketWellsTypeResponseEventArgs>(socketService_SocketWellsTypeResponse);
                    socketService.SocketMOPEquipmentStatusChanged += new EventHandler<SocketMOPEquipmentStatusEventArgs>(instCommunicatorService_SocketMOPEquipmentStatusChanged);
                    socketService.SocketInstrumentErrorNotification += new EventHandler<SocketInstrumentErrorNotificationEventArgs>(instCommunicatorService_SocketInstrumentErrorNotification);
                    socketService.SocketInstrumentIdentificationResponse += new EventHandler<SocketInstrumentIdentificationEventArgs>(instCommunicatorService_SocketInstrumentIdentificationResponse);
                    socketService.SocketInstrumentMonitorReleaseResponse += new EventHandler<SocketInstrumentMonitorReleaseResponseEventArgs>(instCommunicatorService_SocketInstrumentMonitorReleaseResponse);
                    socketService.SocketFTPEnableResponse += new EventHandler<SocketFTPEnableResponseEventArgs>(instCommunicatorService_SocketFTPEnableResponse);
                    socketService.SocketTCPResponse += new EventHandler<SocketTCPResponseEventArgs>(instCommunicatorService_SocketTCPResponse);
                    socketService.SocketExperimentAbortCompleteNotification += new EventHandler<SocketExperimentAbortCompleteNotificationEventArgs>(instCommunicatorService_SocketExperimentAbortCompleteNotification);
                    socketService.SocketUserLoginResponse += new EventHandler<SocketUserLoginResponseEventArgs>(instCommunicatorService_SocketUserLoginResponse);
                    socketService.SocketPrimedUserResponse += new EventHandler<SocketPrimedUserResponseEventArgs>(instCommunicatorService_SocketPrimedUserResponse);
                    socketService.SocketFTPFileResponse += new EventHandler<SocketFTPFileResponseEventArgs>(instCommunicatorService_SocketFTPFileResponse);
                    socketService.SocketInstrumentBroadcast += new EventHandler<SocketInstrumentBroadcastEventArgs>(instCommunicatorService_SocketInstrumentBroadcast);
                    socketService.SocketPendingFilesStatusChanged += new EventHandler<SocketPendingFilesEventArgs>(instCommunicatorService_SocketPendingFilesStatusChanged);
                    socketService.SocketCopyDeleteExperimentFileResponse += new EventHandler<SocketCopyDeleteExperimentFileResponseEventArgs>(instCommunicatorService_SocketCopyDeleteExperimentFileResponse);
                    socketService.DeleteExperimentConfirmationResponse += new EventHandler<SocketDeleteCurrentExperimentFileResponse>(instCommunicatorService_DeleteExperimentConfirmationResponse);
                    socketService.InstrumentSettingsChangedMessage += new EventHandler<SocketInstrumentSettingsChangedEventArgs>(instCommunicatorService_InstrumentSettingsChangedMessage);
                    socketService.InstrumentSaveCompletedMessage += new EventHandler<SocketInstrumentSaveCompletedEventArgs>(instCommunicatorService_InstrumentSaveCompletedMessage);
                    socketService.RunningExperimentFileNameMessage += new EventHandler<SocketRunningFilenameEventArgs>(instCommunicatorService_RunningExperimentFileNameMessage);
                    socketService.SocketMonitoredUserResponse += new EventHandler<SocketMonitoredUserResponseEventArgs>(instCommunicatorService_SocketMonitoredUserResponse);

                }
                // The simulation service is added in addition to the primary one, not instead of
                // it. It subscribes the handlers listed below, which are a subset of the primary
                // list: SocketTCPResponse, DeleteExperimentConfirmationResponse,
                // InstrumentSettingsChangedMessage, InstrumentSaveCompletedMessage and
                // RunningExperimentFileNameMessage are not attached here.
                if (m_simulationMode)
                {
                    ICommunicatorService socketSimService = SocketServiceManager.GetSocketService(CommunicatorServiceType.Simulation);
                    if (socketSimService != null)
                    {
                        m_instrumentCommunicatorService.Add(CommunicatorServiceType.Simulation, socketSimService);
                        socketSimService.SocketConnectStatusChanged += new EventHandler<SocketConnectEventArgs>(socketService_SocketConnectStatusChanged);
                        socketSimService.SocketDisconnectStatusChanged += new EventHandler<SocketDisconnectEventArgs>(socketService_SocketDisconnectStatusChanged);
                        socketSimService.SocketDiscoverStatusChanged += new EventHandler<SocketDiscoverEventArgs>(socketService_SocketDiscoverStatusChanged);
                        socketSimService.SocketDyeConfigStatusChanged += new EventHandler<SocketDyeConfigStatusResponseEventArgs>(socketService_SocketDyeConfigStatusChanged);
                        socketSimService.SocketEstimatedRunTimeResponse += new EventHandler<SocketEstimatedRunTimeResponseEventArgs>(socketService_SocketEstimatedRunTimeResponse);
                        socketSimService.SocketExperimentDataPacketResponse += new EventHandler<SocketExperimentDataPacketEventArgs>(socketService_SocketExperimentDataPacketResponse);
                        socketSimService.SocketFirmwareResponse += new EventHandler<SocketFirmwareResponseEventArgs>(socketService_SocketFirmwareResponse);
                        socketSimService.SocketInstrumentCaptureReleaseResponse += new EventHandler<SocketInstrumentCaptureMonitorReleaseResponseEventArgs>(socketService_SocketInstrumentCaptureMonitorReleaseResponse);
                        socketSimService.SocketInstrumentConnectionStatusChanged += new EventHandler<SocketInstrumentConnectionEventArgs>(socketService_SocketInstrumentConnectionStatusChanged);
                        socketSimService.SocketRunTimeStatusChanged += new EventHandler<SocketRuntimeStatusEventArgs>(socketService_SocketRunTimeStatusChanged);
                        socketSimService.SocketWellsTypeResponse += new EventHandler<SocketWellsTypeResponseEventArgs>(socketService_SocketWellsTypeResponse);
                        socketSimService.SocketMOPEquipmentStatusChanged += new EventHandler<SocketMOPEquipmentStatusEventArgs>(instCommunicatorService_SocketMOPEquipmentStatusChanged);
                        socketSimService.SocketInstrumentErrorNotification += new EventHandler<SocketInstrumentErrorNotificationEventArgs>(instCommunicatorService_SocketInstrumentErrorNotification);
                        socketSimService.SocketInstrumentIdentificationResponse += new EventHandler<SocketInstrumentIdentificationEventArgs>(instCommunicatorService_SocketInstrumentIdentificationResponse);
                        socketSimService.SocketInstrumentMonitorReleaseResponse += new EventHandler<SocketInstrumentMonitorReleaseResponseEventArgs>(instCommunicatorService_SocketInstrumentMonitorReleaseResponse);
                        socketSimService.SocketFTPEnableResponse += new EventHandler<SocketFTPEnableResponseEventArgs>(instCommunicatorService_SocketFTPEnableResponse);
                        socketSimService.SocketExperimentAbortCompleteNotification += new EventHandler<SocketExperimentAbortCompleteNotificationEventArgs>(instCommunicatorService_SocketExperimentAbortCompleteNotification);
                        socketSimService.SocketUserLoginResponse += new EventHandler<SocketUserLoginResponseEventArgs>(instCommunicatorService_SocketUserLoginResponse);
                        socketSimService.SocketPrimedUserResponse += new EventHandler<SocketPrimedUserResponseEventArgs>(instCommunicatorService_SocketPrimedUserResponse);
                        socketSimService.SocketFTPFileResponse += new EventHandler<SocketFTPFileResponseEventArgs>(instCommunicatorService_SocketFTPFileResponse);
                        socketSimService.SocketInstrumentBroadcast += new EventHandler<SocketInstrumentBroadcastEventArgs>(instCommunicatorService_SocketInstrumentBroadcast);
                        socketSimService.SocketPendingFilesStatusChanged += new EventHandler<SocketPendingFilesEventArgs>(instCommunicatorService_SocketPendingFilesStatusChanged);
                        socketSimService.SocketCopyDeleteExperimentFileResponse += new EventHandler<SocketCopyDeleteExperimentFileResponseEventArgs>(instCommunicatorService_SocketCopyDeleteExperimentFileResponse);
                        socketSimService.SocketMonitoredUserResponse += new EventHandler<SocketMonitoredUserResponseEventArgs>(instCommunicatorService_SocketMonitoredUserResponse);
                    }
                    
                }
                // Runs after both services are registered and their handlers attached, and before
                // data recording is set up.
                InitializeSetting();
                // With "/dataout" or "-dataout", packet recording is switched on for the primary
                // service only. The file is "DatafromInstrument.csv" in the user's Personal
                // special folder, for example <Personal>\DatafromInstrument.csv.
                if (index != -1)
                {
                    string strFile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                    strFile += @"\DatafromInstrument.csv";
                    socketService.RecordDataPacketMode = true;
                    socketService.RecordDataPacketModeFile = strFile;

                }
                // Replaces the field's default DateTime value with the time of construction.
                m_startTime = System.DateTime.Now;
                InstrumentTotalWellsPerPlate = 0;
                // Seeds the runtime message with an idle run state and a thermal-cycling status of
                // zeros. Code that reads m_runtimeMessage therefore has a value even before the
                // first status arrives from an instrument.
                RuntimeStatus rs = new RuntimeStatus(0, new ExperimentStatus(ExperimentRunStatus.RunIdle, false, false, true, false), false, 0, 0);
                m_runtimeMessage = new RuntimeMessage(rs, new ThermalCyclingStatus(0, 0, 0, true, 0, 0, 0));
            }
            catch (FileNotFoundException fnfEx)
            {
                // A missing file during setup is recorded as COMNotFound. The finally block keeps
                // this state rather than replacing it with Initialized.
                m_comLoaded = InstrumentSocketState.COMNotFound;
                Logger.LogToTemp(string.Format("FileNotFound Exception; Error Message: {0} ;\n StackTrace: {1}", fnfEx.Message, fnfEx.StackTrace));
                Logger.Log(fnfEx.StackTrace);
            }
            catch (COMException cex)
            {
                // A COMException is recorded as COMUnRegistered, and the finally block keeps this
                // state.
                m_comLoaded = InstrumentSocketState.COMUnRegistered;
                Logger.LogToTemp(string.Format("COMException; Error Message: {0} ;\n StackTrace: {1}", cex.Message, cex.StackTrace));
                Logger.Log(cex.StackTrace);
            }
            catch (Exception ex)
            {
                // Any other exception is only logged. Because m_comLoaded then holds neither COM
                // failure state, the finally block still marks the object Initialized.
                Logger.LogToTemp(ex.ToString());
                Logger.Log(ex.StackTrace);
            }
            finally
            {
                // Only the two COM failure states survive this step. Every other outcome, a
                // successful run or a generic exception, becomes Initialized.
                if (m_comLoaded != InstrumentSocketState.COMNotFound && m_comLoaded != InstrumentSocketState.COMUnRegistered)
                {
                    m_comLoaded = InstrumentSocketState.Initialized;
                }
            }
        }


        #region Check Firmware For MFR

        /// <summary>
        /// Returns true when currentVersion is the same as or later than minVersion; Major and
        /// Minor are ignored. Build is read as yymm and Revision as ddrr. For example,
        /// 3.1.1401.2901 decodes to 2014-01-29 with revision 1, and 3.1.1401.2903 decodes to the
        /// same day with revision 3, so it passes that minimum.
        /// </summary>
        private bool compareVersion(System.Version minVersion, System.Version currentVersion)
        {
            try
            {
                if(minVersion.ToString() == "0.0.0.0" || 
                   currentVersion.ToString() == "0.0.0.0" ||
                   minVersion.ToString() == "1.0.0.0")
                {
                    return false;
                }

                // Year is Build/100+2000, month is Build%100 and day is Revision/100. A value that
                // gives an invalid date makes the DateTime constructor throw, and the catch then
                // returns false. Examples are month 13 or day 0, or a two-part Version whose Build
                // is -1.
                DateTime minFwVersion = new DateTime(minVersion.Build/100 + 2000, minVersion.Build % 100, minVersion.Revision/100);
                DateTime curFwVersion = new DateTime(currentVersion.Build/100 + 2000, currentVersion.Build % 100 , currentVersion.Revision/100);

                // The last two digits of Revision give the release number within a day; 2901 % 100
                // gives 1.
                int minFwRevision = Convert.ToInt32(minVersion.Revision) % 100;
                int curFwRevision = Convert.ToInt32(currentVersion.Revision) % 100;

                // Any later date passes whatever its revision. A build on the same date passes
                // only when its revision is equal or higher, so revision 0 on 2014-01-29 fails
                // against 2901.
                bool isAfter = (curFwVersion > minFwVersion);
                bool isSameDayAfter = ((curFwVersion == minFwVersion) && (curFwRevision >= minFwRevision));

                if(isAfter)
                    return true;

                if(isSameDayAfter)
                    return true;

                return false;
            }

            catch(Exception ex)
            {
                // Any decoding failure is logged and treated as "not new enough".
                Logger.LogToTemp(ex.ToString());
                Logger.Log(ex.StackTrace);
                return false;
            }
        }

        #endregion
        #region Save to Instrument

        /// <summary>
        /// Passes a save-completed notification on as this class's InstrumentSaveCompleted event,
        /// keeping the address and the completion flag. If nothing is subscribed, it is dropped.
        /// </summary>
        void instCommunicatorService_InstrumentSaveCompletedMessage(object sender, SocketInstrumentSaveCompletedEventArgs e)
        {
            if (InstrumentSaveCompleted != null)
            {
                InstrumentSaveCompleted(this, new InstrumentSaveCompletedEventArgs(e.IPAddress, e.SaveCompleted));
            }
        }
        /// <summary>
        /// Passes a settings-change notification on as InstrumentSettigsChanged, with its type,
        /// address and port. The event name is spelled that way in the class.
        /// </summary>
        void instCommunicatorService_InstrumentSettingsChangedMessage(object sender, SocketInstrumentSettingsChangedEventArgs e)
        {
            if (InstrumentSettigsChanged != null)
            {
                InstrumentSettigsChanged(this, new InstrumentSettingsChangedEventArgs(e.NotificationType, e.IPAddress, e.Port));
            }
        }
        
        /// <summary>
        /// Pauses 100 ms, stores the result and then signals the wait event. m_deleteSuccess must
        /// be written before Set, so that the thread released by the signal reads this response's
        /// result and not an older one.
        /// </summary>
        void instCommunicatorService_DeleteExperimentConfirmationResponse(object sender, SocketDeleteCurrentExperimentFileResponse e)
        {
            Thread.Sleep(100);
            m_deleteSuccess = e.Success;
            m_waitDeleteCurrentExperimentResponse.Set();
        }

        #endregion Save to Instrument

        #region ISocketService Members

        private string m_ext = string.Empty;
        private int m_maxPath = 6;
        private string m_appVersion = string.Empty;

        // new
        private Dictionary<string, PostRunPendingFileTransferInfo> m_postRunPendingFileTransferList = new Dictionary<string, PostRunPendingFileTransferInfo>();
        /// <summary>
        /// Keyed by instrument address string. Each entry lists the FTP request types held for that
        /// instrument.
        /// </summary>
        private Dictionary<string, List<FTPRequestType>> m_currentInstrumentFTPEnableList = new Dictionary<string, List<FTPRequestType>>();

        /// <summary>
        /// Connections are keyed by instrument address string and kept in sorted order by key. The
        /// primed-user handler looks up its connection here and ignores addresses that are missing.
        /// </summary>
        SortedList<string, InstrumentConnection> m_listInstrumentConnections = new SortedList<string, InstrumentConnection>(); 
        Dictionary<string, UserInfo> m_loggedInInstrumentInfo = new Dictionary<string, UserInfo>();
        string m_lastKnownGoodConnectionAddress = "";
        /// <summary>
        /// Starts as the all-zero address string until a connection sets it.
        /// </summary>
        string m_activeInstrumentConnection = "0.0.0.0";
        string m_lastResponseIPAddress = string.Empty;

        // old

        ushort m_discoveryPort = 60710;
        /// <summary>
        /// Starts as Unknown; the constructor's finally block always replaces it.
        /// </summary>
        InstrumentSocketState m_comLoaded = InstrumentSocketState.Unknown;
        InstrumentState m_FTPfileStatus = InstrumentState.FTPFileError;

        /// <summary>
        /// Each AutoResetEvent starts unsignaled. One Set releases a single waiting thread and then
        /// resets on its own. A Set that arrives when nothing is waiting stays pending and
        /// satisfies the next wait at once, even if that wait belongs to a later request.
        /// </summary>
        AutoResetEvent m_waitInstrumentAvailabilityResponse = new AutoResetEvent(false);
        AutoResetEvent m_waitCaptureReleaseResponse = new AutoResetEvent(false);
        AutoResetEvent m_waitMonitorReleaseResponse = new AutoResetEvent(false);
        AutoResetEvent m_waitRunStatusResponse = new AutoResetEvent(false);
        AutoResetEvent m_waitExperimentStatusResponse = new AutoResetEvent(false);
        AutoResetEvent m_waitEstimatedRunTimeResponse = new AutoResetEvent(false);
        AutoResetEvent m_waitAssayOwnerResponse = new AutoResetEvent(false);
        AutoResetEvent m_waitDyeCfgResponse = new AutoResetEvent(false);

        AutoResetEvent m_waitWellsTypeResponse = new AutoResetEvent(false);
        AutoResetEvent m_waitFTPEnableResponse = new AutoResetEvent(false);
        AutoResetEvent m_waitTCPResponse = new AutoResetEvent(false);
        AutoResetEvent m_assayDefinedEvent = new AutoResetEvent(false);
        AutoResetEvent m_waitUserLoginResponse = new AutoResetEvent(false);
        AutoResetEvent m_waitFirmwareVersionResponse = new AutoResetEvent(false);
        AutoResetEvent m_waitFTPFileStatusResponse = new AutoResetEvent(false);
        AutoResetEvent m_waitCopyDeleteExperimentFileResponse = new AutoResetEvent(false);
        /// <summary>
        /// Signaled by the delete-confirmation handler after it stores m_deleteSuccess.
        /// </summary>
        AutoResetEvent m_waitDeleteCurrentExperimentResponse = new AutoResetEvent(false);
        AutoResetEvent m_waitInstrumentIdentification = new AutoResetEvent(false);
        AutoResetEvent m_waitEquipmentStatus = new AutoResetEvent(false);
        AutoResetEvent m_waitReqEquipmentStatus = new AutoResetEvent(false);
        AutoResetEvent m_waitCompatibleVersionInfo = new AutoResetEvent(false);
        AutoResetEvent m_waitRunningExperimentFilename = new AutoResetEvent(false);

        string m_currentFTPRequestUserName = string.Empty;
        int m_currentLoginStatus = -1;

        /// <summary>
        /// The constructor overwrites this before any service is requested, so this initial value
        /// is never used to pick a service.
        /// </summary>
        CommunicatorServiceType m_tcpServiceType = CommunicatorServiceType.CPlusPlus_COM;

        // new properties & variables

        private Dictionary<CommunicatorServiceType, ICommunicatorService> m_instrumentCommunicatorService =
            new Dictionary<CommunicatorServiceType, ICommunicatorService>();

        private string m_instrumentIPAddressToMonitor = string.Empty;
        private string m_experimentFileNameToMonitor = string.Empty;
        private string m_experimentDataPacketFileToMonitor = string.Empty;

        private string m_loginUserPassword = string.Empty;

        /// <summary>
        /// Holds data-packet event args in first-in, first-out order.
        /// </summary>
        Queue<SocketExperimentDataPacketEventArgs> m_dataPacketWhileRequestMonitor = new Queue<SocketExperimentDataPacketEventArgs>();

        /// <summary>
        /// Filled with the identity mapping for keys 0 to 5 in the constructor.
        /// </summary>
        Dictionary<int, int> m_softwareInstrumentFilterSetMapping = new Dictionary<int, int>();

        InstrumentState m_captureReleaseState = InstrumentState.Unavailable;

        List<double> m_meltLeftTemp = new List<double>();

        List<double> m_meltRightTemp = new List<double>();

        /// <summary>
        /// Overwritten with the construction time in the constructor.
        /// </summary>
        DateTime m_startTime = new DateTime();

        /// <summary>
        /// Min Fw Version of final instrument having F515 (3.1 Release), which is released on 29th Jan 2014.
        /// </summary>
        Version MinFW_AriaMx_Final = new Version(3, 1, 1401, 2901);

        /// <summary>
        /// Error message that needs to be displayed to the user.
        /// </summary>
        string m_errorMessage = string.Empty;
        #region record data

        int m_blockSize = 2048;

        MultimapBK<int, double> m_leftTemp1 = new MultimapBK<int, double>();
        MultimapBK<int, double> m_rightTemp1 = new MultimapBK<int, double>();
        MultimapBK<int, double> m_leftTemp2 = new MultimapBK<int, double>();
        MultimapBK<int, double> m_rightTemp2 = new MultimapBK<int, double>();
        MultimapBK<int, double> m_leftTemp3 = new MultimapBK<int, double>();
        MultimapBK<int, double> m_rightTemp3 = new MultimapBK<int, double>();

        #endregion
        #endregion

        #region IDisposable Members
        /// <summary>
        /// The finalizer passes false, and all of Dispose's work sits under the disposing branch.
        /// So finalization alone neither detaches handlers nor releases m_socket.
        /// </summary>
        ~InstrumentSocket()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Finalization is skipped after an explicit Dispose, because the cleanup has already
            // run.
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ICommunicatorService instCommunicatorService;
                // Detaching with a newly created delegate works, because delegate equality
                // compares the target object and the method, not the delegate instance. This loop
                // walks every service stored in the constructor, primary and simulation alike.
                foreach (CommunicatorServiceType serviceType in m_instrumentCommunicatorService.Keys)
                {
                    instCommunicatorService = m_instrumentCommunicatorService[serviceType];
                    instCommunicatorService.SocketConnectStatusChanged -= new EventHandler<SocketConnectEventArgs>(socketService_SocketConnectStatusChanged);
                    instCommunicatorService.SocketDisconnectStatusChanged -= new EventHandler<SocketDisconnectEventArgs>(socketService_SocketDisconnectStatusChanged);
                    instCommunicatorService.SocketDiscoverStatusChanged -= new EventHandler<SocketDiscoverEventArgs>(socketService_SocketDiscoverStatusChanged);
                    instCommunicatorService.SocketDyeConfigStatusChanged -= new EventHandler<SocketDyeConfigStatusResponseEventArgs>(socketService_SocketDyeConfigStatusChanged);
                    instCommunicatorService.SocketEstimatedRunTimeResponse -= new EventHandler<SocketEstimatedRunTimeResponseEventArgs>(socketService_SocketEstimatedRunTimeResponse);
                    instCommunicatorService.SocketExperimentDataPacketResponse -= new EventHandler<SocketExperimentDataPacketEventArgs>(socketService_SocketExperimentDataPacketResponse);
                    instCommunicatorService.SocketFirmwareResponse -= new EventHandler<SocketFirmwareResponseEventArgs>(socketService_SocketFirmwareResponse);
                    instCommunicatorService.SocketInstrumentCaptureReleaseResponse -= new EventHandler<SocketInstrumentCaptureMonitorReleaseResponseEventArgs>(socketService_SocketInstrumentCaptureMonitorReleaseResponse);
                    instCommunicatorService.SocketInstrumentConnectionStatusChanged -= new EventHandler<SocketInstrumentConnectionEventArgs>(socketService_SocketInstrumentConnectionStatusChanged);
                    instCommunicatorService.SocketRunTimeStatusChanged -= new EventHandler<SocketRuntimeStatusEventArgs>(socketService_SocketRunTimeStatusChanged);
                    instCommunicatorService.SocketWellsTypeResponse -= new EventHandler<SocketWellsTypeResponseEventArgs>(socketService_SocketWellsTypeResponse);
                    instCommunicatorService.SocketMOPEquipmentStatusChanged -= new EventHandler<SocketMOPEquipmentStatusEventArgs>(instCommunicatorService_SocketMOPEquipmentStatusChanged);
                    instCommunicatorService.SocketInstrumentErrorNotification -= new EventHandler<SocketInstrumentErrorNotificationEventArgs>(instCommunicatorService_SocketInstrumentErrorNotification);
                    instCommunicatorService.SocketInstrumentIdentificationResponse -= new EventHandler<SocketInstrumentIdentificationEventArgs>(instCommunicatorService_SocketInstrumentIdentificationResponse);
                    instCommunicatorService.SocketInstrumentMonitorReleaseResponse -= new EventHandler<SocketInstrumentMonitorReleaseResponseEventArgs>(instCommunicatorService_SocketInstrumentMonitorReleaseResponse);
                    instCommunicatorService.SocketFTPEnableResponse -= new EventHandler<SocketFTPEnableResponseEventArgs>(instCommunicatorService_SocketFTPEnableResponse);
                    instCommunicatorService.SocketExperimentAbortCompleteNotification -= new EventHandler<SocketExperimentAbortCompleteNotificationEventArgs>(instCommunicatorService_SocketExperimentAbortCompleteNotification);
                    instCommunicatorService.SocketUserLoginResponse -= new EventHandler<SocketUserLoginResponseEventArgs>(instCommunicatorService_SocketUserLoginResponse);
                    instCommunicatorService.SocketPrimedUserResponse -= new EventHandler<SocketPrimedUserResponseEventArgs>(instCommunicatorService_SocketPrimedUserResponse);
                    instCommunicatorService.SocketFTPFileResponse -= new EventHandler<SocketFTPFileResponseEventArgs>(instCommunicatorService_SocketFTPFileResponse);
                    instCommunicatorService.SocketInstrumentBroadcast -= new EventHandler<SocketInstrumentBroadcastEventArgs>(instCommunicatorService_SocketInstrumentBroadcast);
                }

                // m_socket is released only on an explicit Dispose, and only when it is non-null.
                if (m_socket != null)
                {
                    m_socket.AppRelease();
                }
            }
        }
        /// <summary>
        /// A primed user reported for an address with no stored connection is ignored. Otherwise
        /// the stored PrimedUserInfo is reset first, so fields the response does not set do not
        /// keep values from an earlier user.
        /// </summary>
        private void instCommunicatorService_SocketPrimedUserResponse(object sender, SocketPrimedUserResponseEventArgs e)
        {
            if (!m_listInstrumentConnections.ContainsKey(e.InstrumentIPAddress))
            {
                return;

            }
            InstrumentConnection instrumentConnection = m_listInstrumentConnections[e.InstrumentIPAddress];
            instrumentConnection.PrimedUserInfo.ResetUserInfo();
            InstrumentUserLevel usrLevel = InstrumentUserLevel.None;
            // The received level is converted through its string form. Enum.TryParse accepts
            // either a member name or a numeric string, and anything it rejects falls back to
            // None.
            if (!Enum.TryParse<InstrumentUserLevel>(e.UserLevel.ToString(), out usrLevel))
            {
                usrLevel = InstrumentUserLevel.None;
            }
            InstrumentUserType instUserType = InstrumentUserType.Instrument;
            // A user type that does not parse falls back to Instrument, so the CFR flag below then
            // stays false.
            if (!Enum.TryParse<InstrumentUserType>(e.UserType.ToString(), out instUserType))
            {
                instUserType = InstrumentUserType.Instrument;
            }

            instrumentConnection.PrimedUserInfo.UserName = e.UserName;
            instrumentConnection.PrimedUserInfo.UserLevel = usrLevel;
            // True only when the received type parses to the CFR member; any other value, or a
            // failed parse, gives false.
            instrumentConnection.PrimedUserInfo.IsCFRUser = (instUserType == InstrumentUserType.CFR);
            instrumentConnection.PrimedUserInfo.CFRDatabaseName = e.DatabaseName;
            // The event args are built from the values just stored, so subscribers see the parsed
            // level, with its fallback applied, rather than the raw value received.
            PrimedUserResponseEventArgs primedUserArgs = new PrimedUserResponseEventArgs(e.InstrumentIPAddress, instrumentConnection.PrimedUserInfo.UserName, instrumentConnection.PrimedUserInfo.UserLevel, instrumentConnection.PrimedUserInfo.CFRDatabaseName);
            OnPrimedUserResponse(primedUserArgs);
        }
        #endregion
    }
}
