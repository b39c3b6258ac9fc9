/*
 * Declares the contract through which the application model drives an instrument and learns its
 * state. Results come back in two ways: direct calls mostly return an InstrumentState, an int
 * code, a string or a bool, and asynchronous notifications arrive through the typed events.
 * Status, progress and fault flags have setters as well as getters, so both implementations and
 * callers can change them. Most operations take the instrument's IP address as a string, while the
 * parameterless properties describe a single server through ServerIP, ServerMAC and ServerPort.
 */
namespace Agilent.AriaMx.Communication
{
    using System;
    using System.Collections.Generic;

    using BK.Util;

    using Agilent.AriaMx.ModelNew.Generic.Plate;
    using Agilent.AriaMx.ModelNew.ThermalProfileSetup;

    /// <summary>
    ///     Main Interface to be used by Main Application Model Object to communicate with Instrument, which can be Actual or Simulated.
    /// </summary>
    public interface ISocketService
    {
        #region Events

        /// <summary>
        /// Every event uses the generic EventHandler&lt;T&gt; pattern, so handlers receive the
        /// sender and a typed argument object. A subscribed handler stays referenced by the service
        /// instance, which keeps the subscriber alive until it detaches with -=.
        /// </summary>
        event EventHandler<PostRunPendingFileTransferStatusEventArgs> PostRunPendingFileTransferStatusChanged;

        event EventHandler<PrimedUserResponseEventArgs> PrimedUserResponse;

        event EventHandler<MonitoredUserResponseEventArgs> MonitoredUserResponse;

        event EventHandler<InstrumentIdentificationResponseEventArgs> InstrumentIdentificationResponse;

        event EventHandler<InstrumentErrorNotificationEventArgs> InstrumentErrorNotification;

        event EventHandler<RuntimeStatusEventArgs> RuntimeStatusChanged;

        event EventHandler<RunCompleteEventArgs> RunCompleteStatusChanged;

        event EventHandler<EquipmentStatusEventArgs> EquipmentStatusChanged;

        event EventHandler<FluorescentDataPacketEventArgs> ExperimentDataChanged;

        event EventHandler<DiscoveryEventArgs> Discovery;

        event EventHandler<DyeConfigurationEventArgs> DyeConfigurationStatusChanged;

        event EventHandler<InstrumentAvailabilityEventArgs> InstrumentAvailabilityStatusChanged;

        event EventHandler<ConnectStatusEventArgs> ConnectStatusChanged;

        event EventHandler<AssayOwnerResponseEventArgs> RequestAssayOwnerResponse;

        event EventHandler<AssayRecoveryChangedEventArgs> AssayRecoveryChanged;

        event EventHandler<AssayRecoveryProgressChangedEventArgs> AssayRecoveryProgressChanged;

        event EventHandler<StatusConfirmationEventArgs> StatusConfirmationResponse;

        event EventHandler<FirmwareResponseEventArgs> FirmwareResponse;

        event EventHandler<ThermalVerificationStatusEventArgs> ThermalVerificationStatus;

        event EventHandler<InstrumentConnectionStatusEventArgs> InstrumentConnectionResponse;

        event EventHandler<RunExperimentEventArgs> StartRunExperimentNotification;

        event EventHandler<FTPFileResponseEventArgs> FTPFileStatusResponse;

        event EventHandler<InstrumentBroadcastEventArgs> InstrumentBroadcastNotification;

        event EventHandler<InstrumentPendingFilesArgs> InstrumentPendingFilesNotification;

        event EventHandler<InstrumentSettingsChangedEventArgs> InstrumentSettingsChangedNotification;

        event EventHandler<InstrumentSaveCompletedEventArgs> InstrumentSaveCompletedNotification;

        #endregion Events

        #region Properties

        /// <summary>
        /// Experiment keys are plain strings throughout: this property, StartRun, SendConfiguration
        /// and UpdateMonitorRunStatus all carry one. Nothing in the interface checks that the key
        /// passed to a call matches this property.
        /// </summary>
        string CurrentRunningExperimentKey { get; set; }
         
        bool LogEvent { get; set; }

        bool LogCommunicationMessage { get; set; }

        /// <summary>
        /// Read-only here. The only member that takes a real-versus-simulated choice is Initialize,
        /// through bUseRealInstrument. IsInstrumentInSimulationMode answers the same kind of
        /// question for one address.
        /// </summary>
        bool IsSimulationMode { get; }

        string ActiveInstrumentConnection { get; set; }

        /// <summary>
        /// These states are typed InstrumentState rather than bool, so callers compare them against
        /// enum members and cannot test them as true or false.
        /// </summary>
        InstrumentState IsRunning { get; }

        InstrumentState Connected { get; }

        InstrumentState InstrumentAvailable { get; }

        string ServerIP { get; }

        string ServerMAC { get; }

        /// <summary>
        /// Every port in this interface is a ushort, which covers 0 to 65535, the full TCP/UDP port
        /// range. Negative or larger values cannot be passed without an explicit cast.
        /// </summary>
        ushort ServerPort { get; }

        InstrumentState HasCapture { get; set; }

        InstrumentState HasMonitor { get; set; }

        /// <summary>
        /// These two members have the same types as the serverIP and serverPort parameters of
        /// DiscoverLastUsed, so a stored pair can be passed to it directly.
        /// </summary>
        ushort LastKnownGoodConnectionPort { get; set; }

        string LastKnownGoodConnectionAddress { get; set; }

        ushort DiscoveryPort { get; set; }

        /// <summary>
        /// InstrumentSocketState.Initialized has the value 0, which makes it
        /// default(InstrumentSocketState). A field of this type that was never assigned therefore
        /// reads as Initialized, not Unknown.
        /// </summary>
        InstrumentSocketState ComLoaded { get; set; }

        string PCHostName { get; }

        string PC_IPAddress { get; }

        string ExperimentFileNameToMonitor { get; }

        string ExperimentDataPacketFileToMonitor { get; }

        int TCPFirmwareVersion { get; }

        /// <summary>
        /// The three numbered left/right pairs all share the type MultimapBK&lt;int, double&gt;,
        /// with int keys and double values. Each pair exposes only a getter.
        /// </summary>
        MultimapBK<int, double> LeftTemperature1 { get; }

        MultimapBK<int, double> RightTemperature1 { get; }

        MultimapBK<int, double> LeftTemperature2 { get; }

        MultimapBK<int, double> RightTemperature2 { get; }

        MultimapBK<int, double> LeftTemperature3 { get; }

        MultimapBK<int, double> RightTemperature3 { get; }

        /// <summary>
        /// Because these properties have only getters, callers cannot replace the
        /// List&lt;double&gt;. They can still add, remove or change elements in the list that is
        /// returned.
        /// </summary>
        List<double> MeltLeftTemperature { get; }

        List<double> MeltRightTemperature { get; }

        DateTime StartTime { get; }

        IRuntimeMessage RuntimeMessageStatus
        {
            get;
        }

        /// <summary>
        /// A settable int. SendConfiguration also receives an estimatedRuntime int, so two paths
        /// carry this value.
        /// </summary>
        int EstimatedRunTime { get; set; }

        ushort TimeOut { get; set; }

        InstrumentState AssayRecoveryInProgress { get; set; }

        bool DataAvailable { get; set; }

        bool PreRunWaiting { get; set; }

        bool Paused { get; set; }

        /// <summary>
        /// Access Door Closed.
        /// </summary>
        bool AccessDoorClosed { get; set; }

        bool HomePositionIsSet { 
            get; set; 
        }

        bool DetectorAccessPositionPresent { get; set; }

        bool InitializeInProgress { get; set; }

        double InitProgress { get; set; }

        double WarmupProgress { get; set; }

        bool AssayDefinitionDefined { get; set; }

        bool ReadyToRun { get; set; }

        /// <summary>
        /// The fault flags are independent bools that can be set, so any combination, including
        /// several faults at once, can be represented.
        /// </summary>
        bool ThermalProfileFault { get; set; }

        bool MotionControlFault { get; set; }

        bool LEDExcitationFault { get; set; }

        bool DataRangeFault { get; set; }

        bool FileStorageFault { get; set; }

        bool InstrumentInitFault { get; set; }

        bool ThermalCoolingFanFault { get; set; }

        bool TemperatureAlarmDetectedFault { get; set; }

        bool TemperatureSensingCircuitFault { get; set; }

        bool AutoReconnect { get; set; }

        int MaxSegment { get; }
        int MaxPlateau { get; }

        long RunTimeResponseRate
        {
            get;
            set;
        }
        
        bool IsRequestingMonitorRun { get; }

        #endregion Properties

        #region Get Methods

        /// <summary>
        /// These queries take an address string and return the per-instrument counterparts of the
        /// IsRunning, Connected, HasCapture, HasMonitor and InstrumentAvailable properties.
        /// SetConnected is the only setter among them.
        /// </summary>
        InstrumentState IsConnected(string serveripaddress);

        void SetConnected(string serveripaddress, InstrumentState state);

        InstrumentState IsCaptured(string serveripaddress);

        InstrumentState IsMonitored(string serveripaddress);

        InstrumentState IsExpRunning(string serveripaddress);

        InstrumentState IsAvailable(string serveripaddress);

        bool IsInstrumentInSimulationMode(string serveripaddress);

        #endregion

        #region Supported Methods
        
        /// <summary>
        /// ConfigureDevice and ResetDefaults have identical parameter lists. The masks are passed
        /// as strings, not as parsed addresses, so their format is not checked by the type.
        /// </summary>
        void ConfigureDevice(string macAddress, string serverIPAddress, string subnetMask, string gatewayMask, ushort connectionPort, ushort discoveryport);

        void ResetDefaults(string macAddress, string serverIPAddress, string subnetMask, string gatewayMask, ushort connectionPort, ushort discoveryport);

        DyeConfigurationStatus RequestDyeConfigurationStatus(string serverIPAddress);

        #endregion

        #region Assay Recovery

        /// <summary>
        /// The recovery calls return int codes instead of InstrumentState. The bool arguments
        /// (DataOnly, RequestPrevious, UserInitiated) select a variant on each call.
        /// </summary>
        int StartAssayRecovery(string assayID, bool DataOnly);

        int RequestNextAssayRecoveryMessage(bool RequestPrevious);

        int WaitForAssayRecoverMessageOrComplete();

        int WaitForAssayRecoveryStart();

        int AbortAssayRecovery(bool UserInitiated);

        #endregion

        # region Initialize

        void Initialize(IThermalProfileProtocolModel thermalProfileModel, bool bUseRealInstrument);

        InstrumentState StartRun();

        /// <summary>
        /// This overload carries the experiment key and plate block type. The parameterless
        /// StartRun takes neither.
        /// </summary>
        InstrumentState StartRun(string experimentKey, PlateBlockType plateBlockType);

        InstrumentState AbortRun(bool discardData);

        InstrumentState PauseRun();

        InstrumentState ResumeRun();

        InstrumentState Load(bool isload);

        #endregion Initialize

        #region Discover, Connect, Disconnect

        void Discover();

        /// <summary>
        /// The parameterless Discover takes no port. This overload takes the port explicitly,
        /// separately from the settable DiscoveryPort property.
        /// </summary>
        void Discover(ushort discoveryport);

        void DiscoverLastUsed(string serverIP, ushort serverPort);

        void DiscoverPendingFiles(ushort discoveryport);

        InstrumentState CaptureMonitorRelease(bool isCapture, bool isMonitor, bool isRelease, string serverIPaddress);

        /// <summary>
        /// The withcapture flag lets a connection request include capture. CaptureMonitorRelease
        /// exposes capture, monitor and release as three separate bools for a given address.
        /// </summary>
        InstrumentState ConnectToSocket(string serverip, ushort serverport, bool withcapture);
            
        int DisconnectFromSocket(string serverip, ushort serverport, bool withreconnect, bool forceDisconnect);

        int DisconnectFromSocket(string serverip);

        int DisconnectFromDiscoverySocket(string serverip, ushort serverport);

        
        #endregion Connect, Disconect

        #region Information

        void RequestInstrumentAvailability(string serverip, ushort serverport);

        /// <summary>
        /// Request a query on Assay Recovery Capture owner.
        /// </summary>
        /// <param name="AssayID">Selected Assay</param>
        void RequestAssayOwner(string AssayID);

        /// <summary>
        /// In Asynchronous Request Mode, this will block the caller until the request have response.
        /// </summary>
        /// <param name="AssayID">Selected Assay</param>
        /// <returns>AssayOwnerResponse class</returns>
        AssayOwnerResponse RequestAssayOwnerWaitforResponse(string AssayID);

        /// <summary>
        /// Request a single packet of data packet raw binary.
        /// This is used for continuous monitor only.
        /// </summary>
        /// <param name="PacketNumber">Packet Number to be requested.</param>
        void RequestDataPacket(ushort PacketNumber);

        InstrumentState RequestFirmware(string serverip, ushort serverport);

        InstrumentState RequestEquipmentStatus(string serverip, ushort serverport, byte StartStop);
        void RequestEstimatedRunTime();

        void AppRelease();

        void EnableThermalVerfication(bool Enable);

        void RequestInstrumentStatus(string serverip, ushort serverport, string serverMac);

        void RequestInstrumentIdentification(string serverip, ushort sererport);

        InstrumentState CheckPlateBlockType(PlateBlockType currentExperimentBlockType, string serverIPAddress);       

        InstrumentState FTPExperimentFileToInstrument(string serverIPAddress, string experimentFileName, string userName);

        void UpdateInstrumentName(string instrumentIPAddress, string instrumentName);

        string GetInstrumentName(string instrumentIPAddress);

        InstrumentState RequestFTPEnable(string instrumentIPAddress, FTPRequestType ftpRequestType, bool isEnableFTP, string userName);

        InstrumentState SendConfiguration(string instrumentIPAddress, string experimentKey, PlateBlockType plateBlockType, string experimentFileName, int estimatedRuntime);

        /// <summary>
        /// Because userList is an out parameter, the implementation must assign it before returning
        /// normally. The caller therefore always receives a value, possibly null or empty, whatever
        /// InstrumentState comes back.
        /// </summary>
        InstrumentState RequestInstrumentUserList(string instrumentIPAddress, out List<UserInfo> userList);        

        InstrumentState RequestUserLogin(string instrumentIPAddress, string userName, string password);

        InstrumentState RequestCFRUserLogin(string instrumentIPAddress, string userName, InstrumentUserLevel userLevel, string databaseName);

        InstrumentState RequestPrimedUser(string instrumentIPAddress);

        InstrumentState RequestMonitoredUser(string instrumentIPAddress);

        bool IsUserLoggedIn(string instrumentIPAddress);

        void UserLogOut(string instrumentIPAddress);

        InstrumentState GetInstrumentLoggedInUserInfo(string instrumentIPAddress, out UserInfo userInfo);

        InstrumentState GetInstrumentPrimedUserInfo(string instrumentIPAddress, out UserInfo userInfo);

        InstrumentState GetInstrumentMonitoredUserInfo(string instrumentIPAddress, out UserInfo userInfo);

        InstrumentState MonitorRun(string instrumentIPAddress, string downloadPath);

        InstrumentState DownloadFileFromInstrument(string instrumentIPAddress, string userName, string fileExtension, bool overwriteFile, out string experimentFileName);

        InstrumentState DownloadExperimentInfo(string instrumentIPAddress, string fullpath);

        InstrumentState ResetMonitorRun(string serverIPAddress);

        void UpdateMonitorRunStatus(string experimentKey, PlateBlockType plateBlockType);

        InstrumentState GetInstrumentExperimentAndTemplateFiles(string instrumentIPAddress, out List<FileData> instrumentFileList);

        /// <summary>
        /// Because newFileName is passed by ref, the caller must initialize it before the call and
        /// must read it afterwards, since the implementation may replace it. The isDeleteFile flag
        /// chooses between the copy and delete modes of this single method.
        /// </summary>
        InstrumentState CopyDeleteFile(string instrumentIPAddress, string sourceFilePath, string destinationFilePath, string fileName, ref string newFileName, bool isDeleteFile);

        InstrumentState UploadTemplateFileToInstrument(string instrumentIPAddress, string templateFullPath, string templateFileName);

        /// <summary>
        /// A Dictionary&lt;int, int&gt; cannot hold duplicate keys, so each filter-set number on
        /// the key side maps to exactly one value. Values may still repeat, for example {1:2, 3:2}.
        /// </summary>
        void MapFilterSetsBetweenInstrumentAndPC(Dictionary<int, int> filterSetsSequence);

        InstrumentState CheckExperimentFileNameExistanceAtInstrumnet(string instrumentIPAddress, string experimentFileName);

        void ListenInstrumentBroadcast(bool activate);

        InstrumentState RequestPostRunFile(string instrumentIPAddress);

        void TransferPostRunPendingFile(string instrumentIPAddress, string downloadFilePath);

        void TransferSinglePostRunPendingFile(string instrumentIPAddress, string downloadFilePath, string experimentSourcePath, UserInfo primedUserInfo);

        void NotifyDeletePostRunPendingFile(string instrumentIPAddress, string experimentFullPath, bool isSingleFile);

        InstrumentState DeleteCurrentExperiment(string instrumentIPAddress);

        InstrumentState DownloadIQTFromInstrument(string instrumentIPAddress, string userName, string filePath, string fileName);

        string AppendNumberToMonitoredExperimentFileName(string experimentFilePath);

        InstrumentState RequestInstrumetWellsType(string instrumentIPAddress);

        InstrumentState MonitorIQT(string instrumentIPAddress, string fileName, string userName);

        bool IsIQTExperiment(string instrumentIPAddress);

        /// <summary>
        /// The indices and SegmentElement parameter have the same types as SegmentNumber,
        /// SegmentElementNumber, SegmentElementType and CycleNumber in IThermalCyclingStatus.
        /// Whether the indices count from zero or one is not fixed here.
        /// </summary>
        InstrumentState RequestMissingData(string instrumentIPAddress, int SegmentIndex, int SegmentElementIndex, SegmentElement SegmentElementType, int CycleIndex, int RampStepIndex);
        
        string RequestRunningExperimentFilename(string instrumentIPAddress);
        
        void StopListenAllBroadcast();

        /// <summary>
        /// The TCP and FTP variants have the same signatures as RequestInstrumentUserList and
        /// FTPExperimentFileToInstrument-style uploads, so a caller can switch transport without
        /// changing arguments.
        /// </summary>
        InstrumentState RequestInstrumentUserListTCP(string instrumentIPAddress, out List<UserInfo> userList);

        InstrumentState RequestInstrumentUserListFTP(string instrumentIPAddress, out List<UserInfo> userList);

        InstrumentState RequestUploadTCP(string instrumentIPAddress, string fileName, string userName);

        InstrumentState RequestUploadFTP(string instrumentIPAddress, string fileName, string userName);
        #endregion       

    }
}
