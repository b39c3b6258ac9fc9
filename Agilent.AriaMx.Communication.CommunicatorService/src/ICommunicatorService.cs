/*
 * Declares the contract for talking to an instrument: typed events that deliver responses and
 * status changes to subscribers, settable and read-only options, and request methods, many of
 * which take a server IP address and often a port and MAC address. Most methods return an int. It
 * also defines AbortType, a nine-value outcome enum, and IDiscoveryRepliedMessage, a property bag
 * describing one instrument's discovery reply. Because the interface extends IDisposable, whoever
 * creates an implementation owns it and must dispose it. The interface does not tie any request
 * method to the event that reports its answer.
 */
using System;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;

namespace Agilent.AriaMx.Communication.CommunicatorService
{
    /// <summary>
    /// Underlying values follow declaration order, from 0 for Completed to 8 for NoRun; since
    /// Completed is 0, an unassigned AbortType field or default(AbortType) reads as Completed, not
    /// NoRun.
    /// </summary>
    public enum AbortType
    {
        Completed,
        PCAborted,
        InstrumentAborted,
        PCCancel,
        InstrumentCancel,
        StopByError,
        StopByForceCancel,
        AbortFail,
        NoRun
    }

    public interface ICommunicatorService: IDisposable
    {
        //public member functions, including all the event handlers
        event EventHandler<SocketInstrumentConnectionEventArgs> SocketInstrumentConnectionStatusChanged;
        /// <summary>
        /// Every event uses the standard EventHandler&lt;T&gt; shape, so a handler receives the
        /// sender and a typed args object.
        /// </summary>
        event EventHandler<SocketFirmwareResponseEventArgs> SocketFirmwareResponse;
        event EventHandler<SocketEstimatedRunTimeResponseEventArgs> SocketEstimatedRunTimeResponse;
        event EventHandler<SocketDisconnectEventArgs> SocketDisconnectStatusChanged;
        event EventHandler<SocketConnectEventArgs> SocketConnectStatusChanged;
        event EventHandler<SocketDyeConfigStatusResponseEventArgs> SocketDyeConfigStatusChanged;
        event EventHandler<SocketDiscoverEventArgs> SocketDiscoverStatusChanged;
        event EventHandler<SocketExperimentDataPacketEventArgs> SocketExperimentDataPacketResponse;
        event EventHandler<SocketInstrumentCaptureMonitorReleaseResponseEventArgs> SocketInstrumentCaptureReleaseResponse;
        event EventHandler<SocketRuntimeStatusEventArgs> SocketRunTimeStatusChanged;
        event EventHandler<SocketWellsTypeResponseEventArgs> SocketWellsTypeResponse;
        event EventHandler<SocketMOPEquipmentStatusEventArgs> SocketMOPEquipmentStatusChanged;
        event EventHandler<SocketInstrumentErrorNotificationEventArgs> SocketInstrumentErrorNotification;
        event EventHandler<SocketInstrumentIdentificationEventArgs> SocketInstrumentIdentificationResponse;
        event EventHandler<SocketInstrumentMonitorReleaseResponseEventArgs> SocketInstrumentMonitorReleaseResponse;
        event EventHandler<SocketFTPEnableResponseEventArgs> SocketFTPEnableResponse;
        event EventHandler<SocketTCPResponseEventArgs> SocketTCPResponse;
        event EventHandler<SocketExperimentAbortCompleteNotificationEventArgs> SocketExperimentAbortCompleteNotification;
        event EventHandler<SocketUserLoginResponseEventArgs> SocketUserLoginResponse;
        event EventHandler<SocketPrimedUserResponseEventArgs> SocketPrimedUserResponse;
        event EventHandler<SocketMonitoredUserResponseEventArgs> SocketMonitoredUserResponse;
        event EventHandler<SocketFTPFileResponseEventArgs> SocketFTPFileResponse;
        event EventHandler<SocketInstrumentBroadcastEventArgs> SocketInstrumentBroadcast;
        event EventHandler<SocketPendingFilesEventArgs> SocketPendingFilesStatusChanged;
        event EventHandler<SocketCopyDeleteExperimentFileResponseEventArgs> SocketCopyDeleteExperimentFileResponse;
        event EventHandler<SocketDeleteCurrentExperimentFileResponse> DeleteExperimentConfirmationResponse;
        event EventHandler<SocketInstrumentSettingsChangedEventArgs> InstrumentSettingsChangedMessage;
        event EventHandler<SocketInstrumentSaveCompletedEventArgs> InstrumentSaveCompletedMessage;
        event EventHandler<SocketRunningFilenameEventArgs> RunningExperimentFileNameMessage;
        /// <summary>
        /// TimeOut is a ushort, so it ranges from 0 to 65535; the interface does not fix its unit.
        /// </summary>
        ushort TimeOut { get; set; }
        bool AutoReconnect { get; set; } 

        /// <summary>
        /// MaxSegment, MaxPlateau and EstimatedRunTime have no setter here, so callers can only
        /// read them through this interface.
        /// </summary>
        int MaxSegment { get; }
        int MaxPlateau { get; }
        int EstimatedRunTime { get; }
      
        string RecordDataPacketModeFile { get; set; }
        bool RecordDataPacketMode { get; set; }
        /// <summary>
        /// MessageLogMode, MessageLogFilePath and CurrentWellsPerPlate are set-only; a caller that
        /// needs their current value must track it itself, because the interface offers no getter.
        /// </summary>
        bool MessageLogMode {  set; }
        string MessageLogFilePath { set; }
        ushort CurrentWellsPerPlate { set; }

        bool MockMode { get; set; }

        //configure instrument
        int ConfigureInstrument(string macAddress, string serverIPAddress, string subnetMask, string gatewayMask,
                                ushort connectionPort, ushort discoveryport, bool resetDefaults);

        //check dye configuration status from the instrument
        int RequestDyeConfigurationStatus(string serverIPAddress);

        int StartAssayRecovery(string assayID, bool DataOnly);
        int RequestNextAssayRecoveryMessage(bool RequestPrevious);

        /// <summary>
        /// Both wait methods take a ushort timeout, so the longest wait that can be asked for is
        /// 65535 units.
        /// </summary>
        int WaitForAssayRecoverMessageOrComplete(ushort uTimeout);
        int WaitForAssayRecoveryStart(ushort uTimeOut); 
        int AbortAssayRecovery(bool UserInitiated);


        /// <summary>
        /// Unlike most members this returns void, so the interface gives the caller no result code
        /// to check.
        /// </summary>
        void SetExperimentDefinition(string expDefinitionStr);

        //send the thermal profile defintion to instrument
        int PostThermalProfileDefinition(IThermalProfileProtocolModel thermalProfileModel, double rampRate, double meltInc);

        int RequestEstimatedRunTime();


        //send request for instrument availability
        int RequestInstrumentAvailability(string serverIPAddress, ushort connectionPort, string serverMACAddress);

        int RequestAssayOwner(string AssayID, ushort ProcessID);

        /// <summary>
        /// PacketNumber is a ushort, so packet numbers above 65535 cannot be requested.
        /// </summary>
        int RequestDataPacket(ushort PacketNumber);

        int RequestFirmware(string serverIPAddress, ushort connectionPort, string serverMACAddress);

        //Request for Notification Status MOP Equipment
        int RequestEquipmentStatus(string serverIPAddress, ushort connectionPort, byte StartStop);

        int RequestWellsType(string serverIPAddress);  
          
        //Request for status of connection from Instrument
        int RequestInstrumentConectionStatus(string serverIPAddress, ushort connectionPort, string serverMACAddress);

        //Request for Instrument Identification details
        int RequestInstrumentIdentification(string serverIPAddress, ushort connectionPort);

        //Start Run
        int StartRun();

        //Abort Run
        int AbortRun(bool discardData);

        //Pause Run
        int PauseRun();

        //Resume Run
        int ResumeRun();

        int Load(bool isLoad);

        /// <summary>
        /// The payload is passed as a raw byte array, with a separate ushort giving the request
        /// type.
        /// </summary>
        int RequestTcpTransfer(string serverIPAddress, ushort connectionPort, ushort tcpRequestType, byte[] message);

        /// <summary>
        /// Takes only a port, unlike the connection requests, which also take an IP address and
        /// usually a MAC address.
        /// </summary>
        int Discover(ushort DiscoveryPort);

        /// <summary>
        /// Start and stop take the same IP and port pair; StopListenAllBroadcast takes no
        /// arguments.
        /// </summary>
        int StartListenBroadcast(string boardcastIP, ushort boardcastPort);
        int StopListenBroadcast(string boardcastIP, ushort boardcastPort);

        int DiscoverPendingFiles(ushort discoveryport);
        int DiscoverLastUsed(string serverIPAddress, ushort connectionPort, string serverMACAddress, ushort processID);

        /// <summary>
        /// The three flags are independent bools, so the signature itself allows any combination of
        /// capture, monitor and release.
        /// </summary>
        int CaptureMonitorRelease(bool isCapture, bool isMonitor, bool isRelease, string primedUserName, ushort primedUserLevel, string serverIPAddress,
            ushort connectionPort, string serverMACAddress, ushort processID);


        int ReleaseCapture(string serverIPaddress, ushort connectionPort, string serverMACAddress, ushort ProcessID);

        /// <summary>
        /// The withreconnect argument and the AutoReconnect property are separate inputs; the
        /// interface does not say which one takes precedence.
        /// </summary>
        int DisconnectFromSocket(string serverIPAddress, ushort connectionPort, string serverMACAddress, bool withreconnect);

        /// <summary>
        /// ProcessID is a ushort here and in several other requests, such as Monitor and
        /// ReleaseCapture.
        /// </summary>
        int ConnectToSocket(string serverIPAddress, ushort connectionPort, string serverMACAddress, ushort ProcessID, bool withcapture);


        int DisconnectFromDiscoverySocket(string serverIPAddress, ushort connectionPort, string ServerMACAddress);
        int EnableThermalVerfication(bool Enable);
        int Monitor(string serverIPAddress, ushort connectionPort, string serverMACAddress, ushort processID);
        int ReleaseMonitor(string serverIPaddress, ushort connectionPort, string serverMACAddress, ushort ProcessID);
        /// <summary>
        /// Returns void and takes no instrument address, unlike ReleaseCapture and ReleaseMonitor.
        /// </summary>
        void AppRelease();

        int RequestFTPEnable(string serverIPAddress, ushort ftpRequestType, bool isEnableFTP, string userName);


        /// <summary>
        /// The estimated runtime is an int here, the same type as the read-only EstimatedRunTime
        /// property.
        /// </summary>
        int SendConfiguration(string experimentFilename, int estimatedRuntime);

        int RequestUserLogin(string serverIPAddress, string userName, string password);
        int RequestPrimedUser(string serverIPAddress);
        int RequestMonitoredUser(string serverIPAddress);
        int RequestFTPFile(string serverIPAddress, string filePath, int requestType);

        int RequestCFRUserLogin(string serverIPAddress, string userName, int userLevel, string databaseName);
        int NotifyCopyDeleteExperimentFile(string serverIPAddress, int userType, string filePath);
        int DeleteCompletedExperiment(string serverIPAddress);

        //request the missing data
        int RequestMissingData(string instrumentIPAddress, int SegmentIndex, int SegmentElementIndex, int CycleRampStepIndex);

        //request running experiment
        int RequestRunningExperimentFileName(string instrumentIPAddress);

        void StopListenAllBroadcast();
    }

    /// <summary>
    /// Every member has a setter, so an implementation can fill an instance field by field as it
    /// reads a reply.
    /// </summary>
    public interface IDiscoveryRepliedMessage
    {
        //instrument's IP address
        string InstrumentIPAddress { get; set; }

        //instrument's subnet mask
        string InstrumentSubnetMask { get; set; }

        //instrument's gateway mask
        string InstrumentGatewayMask { get; set; }

        //instrument's MAC address
        string InstrumentMACAddress { get; set; }

        //instrument's communication port
        ushort InstrumentCommunicationPort { get; set; }

        //instrument's identification string
        string InstrumentIdentificationString { get; set; }

        //instrument's serial number
        string InstrumentSerialNumber { get; set; }

        //instrument's status
        byte[] InstrumentStatus { get; set; }

        //whether the message received is correct discovery packet, if it is from
        //instrument
        bool IsValidInstrumentReplied { get; set; }

        //firmware version of the instrument
        int FWMajorVersion { get; set; }
        /// <summary>
        /// The firmware version is split into four int parts, so comparing two versions means
        /// comparing part by part; the interface range-checks none of them.
        /// </summary>
        int FWMinorVersion { get; set; }
        int FWYearMonthRelease { get; set; }
        int FWDateRevision { get; set; }

        //minimum supported PC Software version
        int MinPCMajorVersion { get; set; }
        /// <summary>
        /// The minimum PC version uses the same four-part int layout as the firmware version, while
        /// ApplicationVersion below is a string and must be converted before it can be compared
        /// with these parts.
        /// </summary>
        int MinPCMinorVersion { get; set; }
        int MinPCYearMonthRelease { get; set; }
        int MinPCDateRevision { get; set; }

        //PC Software version
        string ApplicationVersion { get; set; }

    }
}
