/*
 * Presents one object for all instrument requests by wrapping a TCP instrument link and a UDP
 * discovery helper behind the ICommunicatorService contract. The constructor builds the discovery
 * helper first, then the TCP communicator, and subscribes a private handler to each TCP
 * communicator event; each handler re-raises the matching public event, so instrument answers
 * reach subscribers asynchronously rather than as return values. Most request methods forward
 * their arguments and return the constant 1, while a group of requests with no instrument message
 * returns 1 without contacting anything. Property setters ignore assignments of the current value,
 * and TimeOut and MessageLogMode also push a real change into the TCP communicator. Dispose,
 * reached directly or through AppRelease, disposes the TCP side and then asks the discovery helper
 * to stop broadcast notifications.
 */
using System;
using Agilent.AriaMx.Communication.CommunicatorService;
using Agilent.AriaMx.Configuration;
using System.Threading;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;

namespace Agilent.AriaMx.InstrumentCommunicator

{
    /// <summary>
    /// This class developed as the building block for InstrumentCommunicatorObj.cs
    /// It is an implementation of ICommunicatorService interface.
    /// </summary>
    public class InstrumentCommunicatorObj : ICommunicatorService
    {
        #region Public Events

        /// <summary>
        /// These events are the only path by which replies reach callers, because the request
        /// methods below return before any reply is handled; subscribe before issuing a request so
        /// the forwarding handlers find a listener.
        /// </summary>
        public event EventHandler<SocketInstrumentConnectionEventArgs> SocketInstrumentConnectionStatusChanged;
        public event EventHandler<SocketFirmwareResponseEventArgs> SocketFirmwareResponse;
        public event EventHandler<SocketEstimatedRunTimeResponseEventArgs> SocketEstimatedRunTimeResponse;
        public event EventHandler<SocketDisconnectEventArgs> SocketDisconnectStatusChanged;
        public event EventHandler<SocketConnectEventArgs> SocketConnectStatusChanged;
        public event EventHandler<SocketDyeConfigStatusResponseEventArgs> SocketDyeConfigStatusChanged;
        public event EventHandler<SocketDiscoverEventArgs> SocketDiscoverStatusChanged;
        public event EventHandler<SocketPendingFilesEventArgs> SocketPendingFilesStatusChanged;
        public event EventHandler<SocketExperimentDataPacketEventArgs> SocketExperimentDataPacketResponse;
        public event EventHandler<SocketInstrumentCaptureMonitorReleaseResponseEventArgs> SocketInstrumentCaptureReleaseResponse;
        public event EventHandler<SocketRuntimeStatusEventArgs> SocketRunTimeStatusChanged;
        public event EventHandler<SocketWellsTypeResponseEventArgs> SocketWellsTypeResponse;
        public event EventHandler<SocketMOPEquipmentStatusEventArgs> SocketMOPEquipmentStatusChanged;
        public event EventHandler<SocketInstrumentErrorNotificationEventArgs> SocketInstrumentErrorNotification;
        public event EventHandler<SocketInstrumentIdentificationEventArgs> SocketInstrumentIdentificationResponse;
        public event EventHandler<SocketInstrumentMonitorReleaseResponseEventArgs> SocketInstrumentMonitorReleaseResponse;
        public event EventHandler<SocketExperimentAbortCompleteNotificationEventArgs> SocketExperimentAbortCompleteNotification;
        public event EventHandler<SocketUserLoginResponseEventArgs> SocketUserLoginResponse;
        public event EventHandler<SocketPrimedUserResponseEventArgs> SocketPrimedUserResponse;
        public event EventHandler<SocketMonitoredUserResponseEventArgs> SocketMonitoredUserResponse;
        public event EventHandler<SocketFTPEnableResponseEventArgs> SocketFTPEnableResponse;
        public event EventHandler<SocketTCPResponseEventArgs> SocketTCPResponse;
        public event EventHandler<SocketFTPFileResponseEventArgs> SocketFTPFileResponse;
        public event EventHandler<SocketInstrumentBroadcastEventArgs> SocketInstrumentBroadcast;
        public event EventHandler<SocketCopyDeleteExperimentFileResponseEventArgs> SocketCopyDeleteExperimentFileResponse;
        public event EventHandler<SocketDeleteCurrentExperimentFileResponse> DeleteExperimentConfirmationResponse;
        public event EventHandler<SocketInstrumentSettingsChangedEventArgs> InstrumentSettingsChangedMessage;
        public event EventHandler<SocketInstrumentSaveCompletedEventArgs> InstrumentSaveCompletedMessage;
        public event EventHandler<SocketRunningFilenameEventArgs> RunningExperimentFileNameMessage;
        #endregion

        #region Public Properties

        /// <summary>
        /// Plain stored setting: the setter returns early when the value is unchanged, and for
        /// strings == compares contents, not references, so assigning an equal but distinct string
        /// instance is also skipped.
        /// </summary>
        public string DebugFileName
        {
            get { return m_debugFileName; }
            set
            {
                if (m_debugFileName == value)
                {
                    return;
                }
                m_debugFileName = value;
            }
        }
        public string DefinitionString
        {
            get { return m_definitionString; }
            set
            {
                if (m_definitionString == value)
                {
                    return;
                }
                m_definitionString = value;
            }
        }

        /// <summary>
        /// A real change is also pushed to the TCP communicator; ushort to Int32 always fits, since
        /// 0..65535 lies inside the int range. Because the equality test comes first, assigning the
        /// current value does nothing: on a fresh object TimeOut = 350 returns early, and the TCP
        /// communicator is not told about 350.
        /// </summary>
        public UInt16 TimeOut
        {
            get { return m_timeOut; }
            set
            {
                if (m_timeOut == value)
                {
                    return;
                }
                m_timeOut = value;
                //propagate to tcpCommunicator
                m_tcpCommunicator.TimeOut = Convert.ToInt32(value);
                
            }
            
        }
        public Boolean AutoReconnect
        {
            get { return m_autoReconnect; }
            set
            {
                if (m_autoReconnect == value)
                {
                    return;
                }
                m_autoReconnect = value;
            }
        }
        public Boolean HasCaptured
        {
            get
            {
                return m_hasCaptured;
            }
            set
            {
                if (m_hasCaptured == value)
                {
                    return;
                }
                m_hasCaptured = value;
            }
        }
        /// <summary>
        /// Fixed values with no backing field or setter; MaxPlateau below follows the same pattern
        /// with 4.
        /// </summary>
        public int MaxSegment
        {
            get
            {
                return 6;
            }
        }
        public int MaxPlateau
        {
            get
            {
                return 4;
            }
        }

        /// <summary>
        /// Only stored here: estimated run time replies are forwarded as
        /// SocketEstimatedRunTimeResponse without updating this value, and SendConfiguration does
        /// not set it either.
        /// </summary>
        public int EstimatedRunTime
        {
            get
            {
                return m_estimatedRunTime;
            }
            set
            {
                if (m_estimatedRunTime == value)
                {
                    return;
                }
                m_estimatedRunTime = value;
            }
        }
        public String RecordDataPacketModeFile
        {
           get
           {
               return m_recordDataPacketModeFile;
           }
           set
           {
               if (m_recordDataPacketModeFile == value)
               {
                   return;
               }
               m_recordDataPacketModeFile = value;
           }
        }
        public String MockDataFile
        {
            get
            {
                return m_mockDataFile;
            }
            set
            {
                if (m_mockDataFile == value)
                {
                    return;
                }
                m_mockDataFile = value;
            }
        }
        public Boolean RecordDataPacketMode
        {
            get
            {
                return m_recordDataPacketMode;
            }
            set
            {
                if (m_recordDataPacketMode == value)
                {
                    return;
                }
                m_recordDataPacketMode = value;
            }
        }
        /// <summary>
        /// Pushes the flag to the TCP communicator's IsEnableMessageLog only on a real change. The
        /// constructor writes the field directly as false, so the TCP communicator is not set from
        /// here until the first assignment of true.
        /// </summary>
        public Boolean MessageLogMode
        {
            get
            {
                return m_messageLogMode;
            }
            set
            {
                if (m_messageLogMode == value)
                {
                    return;
                }
                m_messageLogMode = value;
                //propagate to TcpCommunicator;
                m_tcpCommunicator.IsEnableMessageLog = m_messageLogMode;
            }
        }
        public String MessageLogFilePath
        {
            set
            {
                value = String.Empty;
            }
        }

        /// <summary>
        /// Starts from the constructor's totalWell after the ushort cast; later assignments only
        /// change the stored value and are not sent anywhere by this class.
        /// </summary>
        public ushort CurrentWellsPerPlate
        {
            get
            {
                return m_currentWellsPerPlate;
            }
            set
            {
                if (m_currentWellsPerPlate == value)
                {
                    return;
                }
                m_currentWellsPerPlate = value;
            }
        }

        public Boolean DebugMode
        {
            get
            {
                return m_debugMode;
            }
            set
            {
                if (m_debugMode == value)
                {
                    return;
                }
                m_debugMode = value;
            }
        }

        public bool MockMode
        {
            get { return m_mockMode; }
            set
            {
                if (m_mockMode == value)
                {
                    return;
                }
                m_mockMode = value;
            }
        }

        public bool MxMode
        {
            get { return m_mxMode; }
            set
            {
                if (m_mxMode == value)
                {
                    return;
                }
                m_mxMode = value;
            }
        }

        #endregion

        #region constructors

        /// <summary>
        /// totalWell is narrowed with an explicit ushort cast; in the default unchecked context
        /// values outside 0..65535 wrap, so 96 stays 96, 70000 becomes 4464 and -1 becomes 65535.
        /// </summary>
        public InstrumentCommunicatorObj(int totalWell)
        {



            // Defaults are written to fields, not properties, because the TimeOut and
            // MessageLogMode setters dereference m_tcpCommunicator, which is still null here; it
            // also means the 350 timeout is not propagated to the TCP communicator at
            // construction.
            m_autoReconnect = false;
            m_currentWellsPerPlate = (ushort)totalWell;
            m_debugMode = false;
            m_definitionString = String.Empty;
            m_estimatedRunTime = 0;
            m_hasCaptured = false;
            m_timeOut = 350;
            m_messageLogMode = false;
            m_mockDataFile = String.Empty;
            m_mockMode = false;
            m_mxMode = false;
            m_recordDataPacketMode = false;
            m_recordDataPacketModeFile = String.Empty;

            //Create helper for discovery communication.
            InitializeDiscoveryCommunicator();
            
            
            // The field is readonly, so this is its only assignment; every request method and both
            // propagating setters rely on it being non-null from here on.
            m_tcpCommunicator = new TCPCommunicator();
            #region subscribe TCP Communicator Events
                // Each subscription routes one TCP communicator event to a private handler that
                // re-raises the corresponding public event of this class; removing a line stops
                // that kind of reply from reaching subscribers. No handler is ever detached, so
                // the TCP communicator holds a reference to this object for as long as it lives.
                m_tcpCommunicator.MOPEquipmentStatusMessage += new EventHandler<SocketMOPEquipmentStatusEventArgs>(TCPCommunicator_OnMOPEquipmentStatusMessage);
                m_tcpCommunicator.DyeConfigurationStatusResponse += new EventHandler<SocketDyeConfigStatusResponseEventArgs>(TCPCommunicator_OnDyeConfigurationStatusResponse);
                m_tcpCommunicator.FirmwareResponse += new EventHandler<SocketFirmwareResponseEventArgs>(TPCCommunicator_OnFirmwareResponse);
                m_tcpCommunicator.DisconnectResponse += new EventHandler<SocketDisconnectEventArgs>(TCPCommunicator_OnDisconnectResponse);
                m_tcpCommunicator.WellsTypeResponse += new EventHandler<SocketWellsTypeResponseEventArgs>(TCPCommunicator_OnWellsTypeResponse);
                m_tcpCommunicator.CaptureReleaseResponse += new EventHandler<SocketInstrumentCaptureMonitorReleaseResponseEventArgs>(TCPCommunicator_OnCaptureReleaseResponse);
                m_tcpCommunicator.MonitorReleaseResponse += new EventHandler<SocketInstrumentMonitorReleaseResponseEventArgs>(TCPCommunicator_OnMonitorReleaseResponse);
                m_tcpCommunicator.FTPEnableResponse += new EventHandler<SocketFTPEnableResponseEventArgs>(TCPCommunicator_OnFTPEnableResponse);
                m_tcpCommunicator.TCPResponse += new EventHandler<SocketTCPResponseEventArgs>(TCPCommunicator_OnTCPResponse);
                m_tcpCommunicator.InstrumentIdentificationResponse += new EventHandler<SocketInstrumentIdentificationEventArgs>(TCPCommunicator_OnInstrumentIdentificationResponse);
                m_tcpCommunicator.EstimatedRunTimeResponse += new EventHandler<SocketEstimatedRunTimeResponseEventArgs>(TCPCommunicator_OnEstimatedRunTimeResponse);
                m_tcpCommunicator.UserLoginResponse += new EventHandler<SocketUserLoginResponseEventArgs>(TCPCommunicator_OnUserLoginResponse);
                m_tcpCommunicator.PrimeUserResponse += new EventHandler<SocketPrimedUserResponseEventArgs>(TCPCommunicator_OnPrimeUserResponse);
                m_tcpCommunicator.RunTimeStatusMessage += new EventHandler<SocketRuntimeStatusEventArgs>(TCPCommunicator_OnRunTimeStatusMessage);
                m_tcpCommunicator.ExperimentDataPacketMessage += new EventHandler<SocketExperimentDataPacketEventArgs>(TCPCommunicator_OnExperimentDataPacketMessage);
                m_tcpCommunicator.ExperimentAbortCompleteMessage += new EventHandler<SocketExperimentAbortCompleteNotificationEventArgs>(TCPCommunicator_OnExperimentAbortCompleteMessage);
                m_tcpCommunicator.InstrumentErrorNotification += new EventHandler<SocketInstrumentErrorNotificationEventArgs>(TCPCommunicator_OnInstrumentErrorNotification);
                m_tcpCommunicator.ConnectStatusChanged += new EventHandler<SocketConnectEventArgs>(TCPCommunicator_OnConnectStatusChanged);
                m_tcpCommunicator.InstrumentConnectionMessage += new EventHandler<SocketInstrumentConnectionEventArgs>(m_tcpCommunicator_OnInstrumentConnectionMessage);
                m_tcpCommunicator.FTPFileStatusMessage += new EventHandler<SocketFTPFileResponseEventArgs>(TCPCommunicator_OnFTPFileStatusMessage);
                m_tcpCommunicator.CopyDeleteExperimentFileResponse += new EventHandler<SocketCopyDeleteExperimentFileResponseEventArgs>(m_tcpCommunicator_CopyDeleteExperimentFileResponse);
                m_tcpCommunicator.DeleteExperimentConfirmationResponse += new EventHandler<SocketDeleteCurrentExperimentFileResponse>(TCPCommunicator_DeleteExperimentConfirmationResponse);
                m_tcpCommunicator.InstrumentSettingsChangedMessage += new EventHandler<SocketInstrumentSettingsChangedEventArgs>(TCPCommunicator_InstrumentSettingsChangedMessage);
                m_tcpCommunicator.InstrumentSaveCompletedMessage += new EventHandler<SocketInstrumentSaveCompletedEventArgs>(TCPCommunicator_InstrumentSaveCompletedMessage);
                m_tcpCommunicator.RunningFilenameMessage += new EventHandler<SocketRunningFilenameEventArgs>(TCPCommunicator_RunningFilenameMessage);
                m_tcpCommunicator.MonitoredUserResponse += new EventHandler<SocketMonitoredUserResponseEventArgs>(TCPCommunicator_MonitoredUserResponse);

            #endregion
        }

        #endregion

        /// <summary>
        /// Forwards unchanged and returns 1 whatever happens; the value says nothing about
        /// delivery, and any answer comes back through the subscribed events. The same pattern
        /// holds for the other single-call request methods below.
        /// </summary>
        public int NotifyCopyDeleteExperimentFile(String serverIPAddress,int userType,String filePath)
        {
            m_tcpCommunicator.NotifyCopyDeleteExperimentFile(serverIPAddress, userType, filePath);
            return 1;
        }

        public int RequestDyeConfigurationStatus(String serverIPAddress)
        {
            m_tcpCommunicator.RequestDyeConfigurationStatus(serverIPAddress);
            return 1;
        }

        /// <summary>
        /// Only stores the text through DefinitionString, so setting the same string again is a
        /// no-op; nothing is sent to the instrument in this method.
        /// </summary>
        public void SetExperimentDefinition(String expDefinitionStr)
        {
            DefinitionString = expDefinitionStr;
            return;
        }

        /// <summary>
        /// No address is passed, so the target is whatever the TCP communicator uses internally;
        /// StartRun, AbortRun, PauseRun, ResumeRun and SendConfiguration work the same way.
        /// </summary>
        public int RequestEstimatedRunTime()
        {
            m_tcpCommunicator.RequestEstimatedRunTime();
            return 1;
        }

        public int RequestFirmware(String serverIPAddress, ushort connectionPort, String serverMACAddress)
        {
            m_tcpCommunicator.RequestFirmware(serverIPAddress, connectionPort, serverMACAddress);
            return 1;
        }
        /// <summary>
        /// StartStop is passed through as a single byte without checking its value; the resulting
        /// status arrives via SocketMOPEquipmentStatusChanged if the TCP communicator raises it.
        /// </summary>
        public int RequestEquipmentStatus(String serverIPAddress, ushort connectionPort, Byte StartStop)
        {
            m_tcpCommunicator.RequestEquipmentStatus(serverIPAddress, connectionPort, StartStop);
            return 1;
        }

        public int RequestInstrumentIdentification(String serverIPAddress, ushort connectionPort)
        {
            m_tcpCommunicator.RequestInstrumentIdentification(serverIPAddress, connectionPort);
            return 1;
        }

        public int RequestTcpTransfer(String ipAddress, ushort connectionPort, ushort tcpRequestType, Byte[] message)
        {
            m_tcpCommunicator.RequestTcpTransfer(ipAddress, connectionPort, tcpRequestType, message);
            return 1;
        }

        public int StartRun()
        {
            m_tcpCommunicator.RequestStartRun();
            return 1;
        }

        /// <summary>
        /// discardData is passed through unchanged; a completed abort, if reported, surfaces
        /// through SocketExperimentAbortCompleteNotification rather than through this return value.
        /// </summary>
        public int AbortRun(Boolean discardData)
        {
            m_tcpCommunicator.RequestAbortRun(discardData);
            return 1;
        }

        public int PauseRun()
        {
            m_tcpCommunicator.RequestPauseRun();
            return 1;
        }

        public int ResumeRun()
        {
            m_tcpCommunicator.RequestResumeRun();
            return 1;
        }

        /// <summary>
        /// The port is registered in the discovery helper's dictionary outside the try block, so an
        /// exception there reaches the caller; failures in socket setup, queuing or broadcasting
        /// are written to the trace and swallowed, and 1 is returned either way.
        /// </summary>
        public int DiscoverPendingFiles(ushort discoveryPort)
        {
            m_discoveryCommunicator.InsertIntoDiscoveryDictionary(discoveryPort);
            try
            {
                // The UDP socket is set up synchronously first, so it exists before the listener
                // is queued and before the broadcast is sent.
                m_discoveryCommunicator.InitializeUDPSocket(discoveryPort);
                //Assign the ListenToPendingFilesReply as the method that executes
                WaitCallback startListening = new WaitCallback(m_discoveryCommunicator.ListenToPendingFilesReply);
                // The port is boxed as the WaitCallback state object; the listener runs on a
                // thread-pool thread, and queuing does not guarantee it has started before the
                // broadcast below goes out.
                ThreadPool.QueueUserWorkItem(startListening, discoveryPort);

                m_discoveryCommunicator.BroadcastPendingFilesMessage(discoveryPort);

            }
            catch (Exception ex)
            {
                // new StackFrame().GetMethod().Name yields the current method's name, here
                // DiscoverPendingFiles, which is passed to the tracer alongside the exception
                // message.
                Tracer.WriteLine(ex.Message, new System.Diagnostics.StackFrame().GetMethod().Name);
            }
            return 1;
        }

        /// <summary>
        /// All nine arguments, including the three mode flags, go to RequestCapture unchanged; no
        /// combination of isCapture, isMonitor and isRelease is checked here.
        /// </summary>
        public int CaptureMonitorRelease(Boolean isCapture, Boolean isMonitor, Boolean isRelease, String primedUsername, ushort primedUserLevel, String serverIPAddress, ushort connectionPort, String serverMACAddress, ushort processID)
        {
            m_tcpCommunicator.RequestCapture(isCapture, isMonitor, isRelease, primedUsername, primedUserLevel, serverIPAddress, connectionPort, serverMACAddress, processID);
            return 1;
        }

        public int ReleaseCapture(String serverIPaddress, ushort connectionPort, String serverMACAddress, ushort processID)
        {
            HasCaptured = true;
            m_tcpCommunicator.ReleaseCapture(serverIPaddress, connectionPort, serverMACAddress, processID);
            return 1;
        }
        /// <summary>
        /// Only the address and port reach the TCP communicator; serverMACAddress and withreconnect
        /// are not passed on, and AutoReconnect is not consulted.
        /// </summary>
        public int DisconnectFromSocket(String serverIPAddress, ushort connectionPort, String serverMACAddress, Boolean withreconnect)
        {
            m_tcpCommunicator.RequestDisconnectFromInstrument(serverIPAddress, connectionPort);
            return 1;
        }

        /// <summary>
        /// Only serverIPAddress and connectionPort are passed to ConnectToInstrument, so the MAC
        /// address, process ID and withcapture flag have no effect here; the constant 1 does not
        /// mean the connection succeeded.
        /// </summary>
        public int ConnectToSocket(String serverIPAddress, ushort connectionPort, String serverMACAddress, ushort ProcessID, Boolean withcapture)
        {
            m_tcpCommunicator.ConnectToInstrument(serverIPAddress, connectionPort);            
            return 1;
        }

        public int Discover(ushort discoveryPort)
        {
            // As in DiscoverPendingFiles, the reply listener is started before the broadcast (one per
            // port); discovery replies surface through OnInstrumentDiscovery, which was subscribed
            // when the discovery communicator was created.
            m_discoveryCommunicator.InsertIntoDiscoveryDictionary(discoveryPort);
            // Unlike DiscoverPendingFiles, the listener is started on the calling thread rather
            // than queued on the thread pool; as there, the dictionary insert sits outside the try
            // and every other exception is traced and swallowed.
            try
            {
               m_discoveryCommunicator.InitializeUDPSocket(discoveryPort);
               m_discoveryCommunicator.ListenToInstrumentDiscoveryReply(discoveryPort);
               m_discoveryCommunicator.BroadcastDiscoveryMessage(discoveryPort);
            }
            catch (Exception ex)
            {
                Tracer.WriteLine(ex.Message, new System.Diagnostics.StackFrame().GetMethod().Name);
            }

            return 1;
        }

        /// <summary>
        /// The result is CanClose converted with Convert.ToInt32; if CanClose is a Boolean that
        /// gives 1 for true and 0 for false. This method itself closes no socket.
        /// </summary>
        public int DisconnectFromDiscoverySocket(String serverIPAddress, ushort connectionPort, String ServerMACAddress)
        {
            return Convert.ToInt32(m_discoveryCommunicator.CanClose);
        }

        public int Monitor(String serverIPAddress, ushort connectionPort, String serverMACAddress, ushort processID)
        {
            m_tcpCommunicator.RequestMonitor(serverIPAddress, connectionPort, serverMACAddress, processID);
            return 1;
        }

        public int ReleaseMonitor(String serverIPAddress, ushort connectionPort, String serverMACAddress, ushort ProcessID)
        {
            m_tcpCommunicator.ReleaseMonitor(serverIPAddress, connectionPort, serverMACAddress, ProcessID);
            return 1;
        }

        public int RequestWellsType(String serverIPAddress)
        {
            m_tcpCommunicator.RequestWellsType(serverIPAddress);
            return 1;
        }

        public int RequestFTPEnable(String serverIPAddress, ushort ftpRequestType, Boolean isEnableFTP, String userName)
        {
            m_tcpCommunicator.RequestFTPEnable(serverIPAddress, ftpRequestType, isEnableFTP, userName);
            return 1;
        }

        /// <summary>
        /// Sends the file name and the caller's estimate; the EstimatedRunTime property is not
        /// updated from estimatedRuntime, so the two can differ.
        /// </summary>
        public int SendConfiguration(String experimentFilename, int estimatedRuntime)
        {
            m_tcpCommunicator.SendConfiguration(experimentFilename, estimatedRuntime);
            return 1;
        }

        public int RequestUserLogin(String serverIPAddress, String userName, String password)
        {
            m_tcpCommunicator.RequestUserLogin(serverIPAddress, userName, password);
            return 1;
        }

        /// <summary>
        /// Variant of RequestUserLogin that carries a user level and database name in place of a
        /// password; the reply, like the plain login, is expected through SocketUserLoginResponse.
        /// </summary>
        public int RequestCFRUserLogin(String serverIPAddress, String userName, int userLevel, String databaseName)
        {
            m_tcpCommunicator.RequestCFRUserLogin(serverIPAddress, userName, userLevel, databaseName);
            return 1;
        }

        public int RequestPrimedUser(String serverIPAddress)
        {
            m_tcpCommunicator.RequestPrimedUser(serverIPAddress);
            return 1;
        }

        public int RequestMonitoredUser(String serverIPAddress)
        {
            m_tcpCommunicator.RequestMonitoredUser(serverIPAddress);
            return 1;
        }

        public int RequestFTPFile(String serverIPAddress, String filePath, Int32 requestType)
        {
            m_tcpCommunicator.RequestFTPFile(serverIPAddress, filePath, requestType);
            return 1;
        }

        /// <summary>
        /// The call depends only on the discovery helper: it invokes StopDiscovery, whereas
        /// StopListenAllBroadcast and Dispose invoke StopListenBroadcastNotification instead.
        /// </summary>
        public int StopListenBroadcast(String boardcastIP, ushort boardcastPort)
        {
            m_discoveryCommunicator.StopDiscovery();
            return 1;
        }

        public int DeleteCompletedExperiment(String serverIPAddress)
        {
            m_tcpCommunicator.RequestDeleteCompletedExperiment(serverIPAddress);
            return 1;
        }

        /// <summary>
        /// The three indices are forwarded as given with no range check here, so negative or
        /// out-of-range values reach the TCP communicator unchanged.
        /// </summary>
        public int RequestMissingData(String instrumentIPAddress, int SegmentIndex, int SegmentElementIndex, int CycleRampStepIndex)
        {
            m_tcpCommunicator.RequestMissingData(instrumentIPAddress, SegmentIndex, SegmentElementIndex, CycleRampStepIndex);
            return 1;
        }

        public int RequestRunningExperimentFileName(String instrumentIPAddress)
        {
            m_tcpCommunicator.RequestRunningExperimentName(instrumentIPAddress);
            return 1;
        }

        #region Private Fields

        /// <summary>
        /// Set to 350 by the constructor; its unit is whatever the TCP communicator's TimeOut uses,
        /// and the TCP communicator only receives it on a later real change.
        /// </summary>
        private ushort m_timeOut;

        private Boolean m_autoReconnect;
        private ushort m_currentWellsPerPlate;
        private Boolean m_debugMode;
        private String m_definitionString;

        private int m_estimatedRunTime;

        private Boolean m_hasCaptured;
        //Following Field Not on MX framwork will be Added Housing factory 
        private String m_debugFileName;
        private Boolean m_messageLogMode;
        private String m_mockDataFile;
        private Boolean m_mockMode;
        private Boolean m_mxMode;
        private Boolean m_recordDataPacketMode;
        private String m_recordDataPacketModeFile;

        /// <summary>
        /// Not readonly because InitializeDiscoveryCommunicator assigns it, and readonly fields may
        /// be assigned only in a constructor or field initializer.
        /// </summary>
        private DiscoveryCommunicator m_discoveryCommunicator;
        private readonly TCPCommunicator m_tcpCommunicator;
        #endregion


        #region Private raise events

        /// <summary>
        /// Raises the event with null EventArgs, so a handler reached from here must not
        /// dereference its e argument; the null check makes a missing subscriber harmless.
        /// </summary>
        private void OnSocketInstrumentConnectionStatusChanged()
        {
            if (SocketInstrumentConnectionStatusChanged != null)
                SocketInstrumentConnectionStatusChanged(this, null);
        }

        private void OnSocketInstrumentErrorNotification()
        {
            if (SocketInstrumentErrorNotification != null)
                SocketInstrumentErrorNotification(this, null);
        }

        #endregion

        #region private methods
        /// <summary>
        /// Create a new instance of discovery communicator.
        /// </summary>
        private void InitializeDiscoveryCommunicator()
        {
            // The discovery and pending-files handlers are attached right after creation, so they
            // are in place before the first Discover or DiscoverPendingFiles call registers a
            // port.
            m_discoveryCommunicator = new DiscoveryCommunicator();
            m_discoveryCommunicator.OnInstrumentDiscovery += new EventHandler<InstrumentDiscoveryArgs>(InstrumentCommunicatorObj_OnInstrumentDiscovery);
            m_discoveryCommunicator.OnInstrumentPendingFiles += m_discoveryCommunicator_OnInstrumentPendingFiles;
            
        }

        /// <summary>
        /// Wraps the helper's MessageReceived in new SocketPendingFilesEventArgs and re-raises with
        /// this as sender; with no subscriber the wrapper is built and then dropped.
        /// </summary>
        void m_discoveryCommunicator_OnInstrumentPendingFiles(object sender, InstrumentPendingFilesArgs e)
        {
                         
            SocketPendingFilesEventArgs eventArgs = new SocketPendingFilesEventArgs(e.MessageReceived);
            if (SocketPendingFilesStatusChanged != null)
            {
                SocketPendingFilesStatusChanged(this, eventArgs);
            }
        }

        

        /// <summary>
        /// The explicit cast to IDiscoveryRepliedMessage throws InvalidCastException when
        /// MessageReceived is another type, and that exception propagates back into the discovery
        /// helper's raising code; a null MessageReceived casts to null and is wrapped as is.
        /// </summary>
        void InstrumentCommunicatorObj_OnInstrumentDiscovery(object sender, InstrumentDiscoveryArgs e)
        {
            SocketDiscoverEventArgs eventArgs = new SocketDiscoverEventArgs((IDiscoveryRepliedMessage)e.MessageReceived);
            if (SocketDiscoverStatusChanged != null)
            {
                SocketDiscoverStatusChanged(this, eventArgs);
            }
        }

        /// <summary>
        /// Copies the delegate to a local before the null check, so an unsubscribe on another
        /// thread between the check and the call cannot leave the invoked reference null.
        /// </summary>
        private void TPCCommunicator_OnFirmwareResponse(object sender, SocketFirmwareResponseEventArgs e)
        {
            EventHandler<SocketFirmwareResponseEventArgs> handler = SocketFirmwareResponse;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// From here on each handler passes the TCP communicator's EventArgs instance through
        /// without copying, so subscribers see the same object the communicator raised.
        /// </summary>
        private void TCPCommunicator_OnDyeConfigurationStatusResponse(object sender, SocketDyeConfigStatusResponseEventArgs e)
        {
            SocketDyeConfigStatusChanged(this, e);
        }

        void TCPCommunicator_OnMOPEquipmentStatusMessage(object sender, SocketMOPEquipmentStatusEventArgs e)
        {
            SocketMOPEquipmentStatusChanged(this, e);
        }
        void TCPCommunicator_OnDisconnectResponse(object sender, SocketDisconnectEventArgs e)
        {
            SocketDisconnectStatusChanged(this, e);
        }
        void TCPCommunicator_OnConnectStatusChanged(object sender, SocketConnectEventArgs e)
        {
            SocketConnectStatusChanged(this, e);
        }

        void TCPCommunicator_OnWellsTypeResponse(object sender, SocketWellsTypeResponseEventArgs e)
        {
            SocketWellsTypeResponse(this, e);
        }

        void TCPCommunicator_OnCaptureReleaseResponse(object sender, SocketInstrumentCaptureMonitorReleaseResponseEventArgs e)
        {
            SocketInstrumentCaptureReleaseResponse(this, e);
        }

        void TCPCommunicator_OnMonitorReleaseResponse(object sender, SocketInstrumentMonitorReleaseResponseEventArgs e)
        {
            SocketInstrumentMonitorReleaseResponse(this, e);
        }

        void TCPCommunicator_OnFTPEnableResponse(object sender, SocketFTPEnableResponseEventArgs e)
        {
            SocketFTPEnableResponse(this, e);
        }

        void TCPCommunicator_OnTCPResponse(object sender, SocketTCPResponseEventArgs e)
        {
            SocketTCPResponse(this, e);
        }

        void TCPCommunicator_OnInstrumentIdentificationResponse(object sender, SocketInstrumentIdentificationEventArgs e)
        {
            SocketInstrumentIdentificationResponse(this, e);
        }

        void TCPCommunicator_OnEstimatedRunTimeResponse(object sender, SocketEstimatedRunTimeResponseEventArgs e)
        {
            SocketEstimatedRunTimeResponse(this, e);
        }

        void TCPCommunicator_OnUserLoginResponse(object sender, SocketUserLoginResponseEventArgs e)
        {
            SocketUserLoginResponse(this, e);
        }

        void TCPCommunicator_OnPrimeUserResponse(object sender, SocketPrimedUserResponseEventArgs e)
        {
            SocketPrimedUserResponse(this, e);
        }

        void TCPCommunicator_OnRunTimeStatusMessage(object sender, SocketRuntimeStatusEventArgs e)
        {
            SocketRunTimeStatusChanged(this, e);
        }

        /// <summary>
        /// This handler and every one below pass the TCP communicator's sender through instead of
        /// this, so subscribers of these events receive whatever sender the TCP communicator
        /// supplied.
        /// </summary>
        void TCPCommunicator_OnExperimentDataPacketMessage(object sender, SocketExperimentDataPacketEventArgs e)
        {
            SocketExperimentDataPacketResponse(sender, e);
        }

        void TCPCommunicator_OnExperimentAbortCompleteMessage(object sender, SocketExperimentAbortCompleteNotificationEventArgs e)
        {
            SocketExperimentAbortCompleteNotification(sender, e);
        }

        void TCPCommunicator_OnInstrumentErrorNotification(object sender, SocketInstrumentErrorNotificationEventArgs e)
        {
            SocketInstrumentErrorNotification(sender, e);
        }

        void m_tcpCommunicator_OnInstrumentConnectionMessage(object sender, SocketInstrumentConnectionEventArgs e)
        {
            SocketInstrumentConnectionStatusChanged(sender, e);
        }

        void TCPCommunicator_OnFTPFileStatusMessage(object sender, SocketFTPFileResponseEventArgs e)
        {
            SocketFTPFileResponse(sender, e);
        }

        void m_tcpCommunicator_CopyDeleteExperimentFileResponse(object sender, SocketCopyDeleteExperimentFileResponseEventArgs e)
        {
            SocketCopyDeleteExperimentFileResponse(sender, e);
        }
     
        void TCPCommunicator_InstrumentSettingsChangedMessage(object sender, SocketInstrumentSettingsChangedEventArgs e)
        {
            InstrumentSettingsChangedMessage(sender, e);
        }

        void TCPCommunicator_InstrumentSaveCompletedMessage(object sender, SocketInstrumentSaveCompletedEventArgs e)
        {
            InstrumentSaveCompletedMessage(sender, e);
        }

        void TCPCommunicator_DeleteExperimentConfirmationResponse(object sender, SocketDeleteCurrentExperimentFileResponse e)
        {
            DeleteExperimentConfirmationResponse(sender,e);
        }

        void TCPCommunicator_RunningFilenameMessage(object sender, SocketRunningFilenameEventArgs e)
        {
            RunningExperimentFileNameMessage(sender,e);
        }

        void TCPCommunicator_MonitoredUserResponse(object sender, SocketMonitoredUserResponseEventArgs e)
        {
            SocketMonitoredUserResponse(sender, e);
        }
        #endregion

        #region StartListenBraocadcast

        /// <summary>
        /// Returns 0, unlike the other requests, and runs ListenToPendingFilesReply on the calling
        /// thread without first registering the port or opening a socket as DiscoverPendingFiles
        /// does; boardcastIP is not passed on.
        /// </summary>
        public int StartListenBroadcast(String boardcastIP, ushort boardcastPort)
        {
            m_discoveryCommunicator.ListenToPendingFilesReply(boardcastPort);
            return 0;
        }

        void m_broadcastCommunicator_SocketInstrumentBroadcast(object sender, SocketInstrumentBroadcastEventArgs e)
        {
            SocketInstrumentBroadcast(this, e);
        }
        #endregion

        #region StopListenBroadcast
        /// <summary>
        /// Performs the same discovery-side step as Dispose but leaves the TCP communicator
        /// untouched, so instrument requests keep working afterwards.
        /// </summary>
        public void StopListenAllBroadcast()
        {
            m_discoveryCommunicator.StopListenBroadcastNotification();
        }
        #endregion

        #region Requests the instrument link has no message for

        /// <summary>
        /// The encoder has no message for the requests of this region, so, as in the simulator, they
        /// only report 1 and the instrument is not asked.
        /// </summary>
        public int ConfigureInstrument(String macAddress, String serverIPAddress, String subnetMask, String gatewayMask, ushort connectionPort, ushort discoveryport, Boolean resetDefaults)
        {
            return 1;
        }

        public int StartAssayRecovery(String assayID, Boolean DataOnly)
        {
            return 1;
        }

        public int RequestNextAssayRecoveryMessage(Boolean RequestPrevious)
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

        public int AbortAssayRecovery(Boolean UserInitiated)
        {
            return 1;
        }

        /// <summary>
        /// The instrument gets its run from the configuration file (SendConfiguration), not from the
        /// profile model.
        /// </summary>
        public int PostThermalProfileDefinition(IThermalProfileProtocolModel thermalProfileModel, double rampRate, double meltInc)
        {
            return 1;
        }

        public int RequestInstrumentAvailability(String serverIPAddress, ushort connectionPort, String serverMACAddress)
        {
            return 1;
        }

        public int RequestAssayOwner(String AssayID, ushort ProcessID)
        {
            return 1;
        }

        public int RequestDataPacket(ushort PacketNumber)
        {
            return 1;
        }

        public int RequestInstrumentConectionStatus(String serverIPAddress, ushort connectionPort, String serverMACAddress)
        {
            return 1;
        }

        public int Load(Boolean isLoad)
        {
            return 1;
        }

        public int DiscoverLastUsed(String serverIPAddress, ushort connectionPort, String serverMACAddress, ushort processID)
        {
            return 1;
        }

        public int EnableThermalVerfication(Boolean Enable)
        {
            return 1;
        }

        #endregion

        #region Release

        /// <summary>
        /// Delegates to Dispose, so both release paths perform the same shutdown steps in the same
        /// order.
        /// </summary>
        public void AppRelease()
        {
            Dispose();
        }

        /// <summary>
        /// Closes the instrument connections and the discovery sockets.
        /// </summary>
        public void Dispose()
        {
            // The TCP side is disposed first and the discovery helper second; if the TCP Dispose
            // throws, StopListenBroadcastNotification does not run. StopDiscovery is not called
            // here.
            m_tcpCommunicator.Dispose();
            m_discoveryCommunicator.StopListenBroadcastNotification();
        }

        #endregion
    }
}
