using System;
using System.Collections.Generic;
using System.IO;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx;
using Agilent.AriaMx.Communication.CommunicatorService;
using Agilent.AriaMx.ModelNew.Generic.Plate;
using BK.Util;

namespace Agilent.AriaMx.Communication
{
    public partial class InstrumentSocket : ISocketService, IInstrumentConnector, IDisposable
    {
        #region Events

        /// <summary>
        /// The start run experiment notification
        /// </summary>
        public event EventHandler<RunExperimentEventArgs> StartRunExperimentNotification
        {
            // The add and remove accessors forward to the events declared in InstrumentSocket.cs,
            // so handlers are kept on those events, which the On... methods raise.
            add { SendRunExperimentResponse += value; }
            remove { SendRunExperimentResponse -= value; }
        }

        /// <summary>
        /// The FTP file status response
        /// </summary>
        public event EventHandler<FTPFileResponseEventArgs> FTPFileStatusResponse
        {
            add { FTPFileResponse += value; }
            remove { FTPFileResponse -= value; }
        }

        /// <summary>
        /// The broadcast instrument notification event
        /// </summary>
        public event EventHandler<InstrumentBroadcastEventArgs> InstrumentBroadcastNotification
        {
            add { InstrumentBroadcast += value; }
            remove { InstrumentBroadcast -= value; }
        }

        /// <summary>
        /// The event that is used to notify the system management of changes to the instrument settings.
        /// </summary>
        public event EventHandler<InstrumentSettingsChangedEventArgs> InstrumentSettingsChangedNotification
        {
            add { InstrumentSettigsChanged += value; }
            remove { InstrumentSettigsChanged -= value; }
        }

        /// <summary>
        /// The event that is used to notify that a previous file save operation has completed.
        /// </summary>
        public event EventHandler<InstrumentSaveCompletedEventArgs> InstrumentSaveCompletedNotification
        {
            add { InstrumentSaveCompleted += value; }
            remove { InstrumentSaveCompleted -= value; }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the name of the current experiment file.
        /// </summary>
        /// <value>The name of the current experiment file.</value>
        public string CurrentRunningExperimentKey { get; set; }

        /// <summary>
        /// Is the system requesting a monitor run regardless of instrument response or timeout
        /// </summary>
        public bool IsRequestingMonitorRun { get; private set; }

        /// <summary>
        /// Monitor Experiment Full Path
        /// </summary>
        public string ExperimentFileNameToMonitor 
        {
            get { return m_experimentFileNameToMonitor; } 
        }

        /// <summary>
        /// The data packet file to monitor
        /// </summary>
        public string ExperimentDataPacketFileToMonitor
        {
            get { return m_experimentDataPacketFileToMonitor; }
        }

        /// <summary>
        /// Did we need to log an Event
        /// </summary>
        public bool LogEvent
        {
            get { return m_logEvent; }
            set { m_logEvent = value; }
        }

        /// <summary>
        /// Did we have to log a communications message
        /// </summary>
        public bool LogCommunicationMessage
        {
            get { return m_logCommunicationMessage; }
            set 
            { 
                m_logCommunicationMessage = value;

                // Every communicator service in the map gets the same log mode and log folder, so
                // toggling this affects all channels at once; with an empty map only the flag is
                // stored.
                ICommunicatorService comms;
                foreach (CommunicatorServiceType type in m_instrumentCommunicatorService.Keys)
                {
                    comms = m_instrumentCommunicatorService[type];
                    comms.MessageLogMode = m_logCommunicationMessage;
                    // The folder is built under the user's temp path, so each Windows account logs
                    // to its own location; a path like C:\Users\x\AppData\Local\Temp\ becomes
                    // C:\Users\x\AppData\Local\Temp\Agilent AriaMx\CommunicationLog.
                    comms.MessageLogFilePath = string.Format(@"{0}Agilent AriaMx\CommunicationLog", Path.GetTempPath());
                }
            }
        }

        /// <summary>
        /// Is this a simulation mode
        /// </summary>
        public bool IsSimulationMode
        {
            get { return m_simulationMode; }
        }

        /// <summary>
        /// IP or MAC address of the active connection
        /// </summary>
        public string ActiveInstrumentConnection
        {
            get { return m_activeInstrumentConnection; }
            set
            {
                m_activeInstrumentConnection = value;
            }
        }

        /// <summary>
        /// Indicates if the instrument of the active connection is running
        /// </summary>
        public InstrumentState IsRunning
        {
            get
            {
                InstrumentConnection connection = null;
                // ActiveInstrumentConnection is used as the dictionary key, so if it is null
                // TryGetValue throws instead of falling through to InstrumentState.No.
                m_listInstrumentConnections.TryGetValue(ActiveInstrumentConnection, out connection);

                // An unknown or inactive address reports No rather than failing, so callers can
                // poll before any connection is registered.
                if (connection != null)
                    return connection.IsRunning;

                else
                    return InstrumentState.No;
            }
        }

        /// <summary>
        /// Indicates if this Instrument Device is Connected Or Not 
        /// </summary>
        public InstrumentState Connected
        {
            get
            {
                InstrumentConnection connection = null;
                // Same lookup rule as IsRunning: a missing entry reads as not connected.
                m_listInstrumentConnections.TryGetValue(ActiveInstrumentConnection, out connection);

                if (connection != null)
                    return connection.Connected;

                else
                    return InstrumentState.No;
            }
        }

        /// <summary>
        /// Indicates if this Instrument Device Available 
        /// </summary>
        public InstrumentState InstrumentAvailable
        {
            get
            {
                InstrumentConnection connection = null;
                // Same lookup rule as IsRunning: a missing entry reads as not available.
                m_listInstrumentConnections.TryGetValue(ActiveInstrumentConnection, out connection);

                if (connection != null)
                    return connection.InstrumentAvailable;

                else
                    return InstrumentState.No;
            }
        }

        /// <summary>
        /// Gets the server ip.
        /// </summary>
        /// <value>The server ip.</value>
        public string ServerIP
        {
            // The server IP is the active connection key itself, so it holds whatever was stored
            // there, which may be a MAC address rather than an IP.
            get { return ActiveInstrumentConnection; }
        }

        /// <summary>
        /// Gets the server mac address.
        /// </summary>
        /// <value>The server mac.</value>
        public string ServerMAC
        {
            get 
            {
                InstrumentConnection connection = null;
                // A missing entry yields an empty string rather than null, so callers can format
                // it without a null check.
                m_listInstrumentConnections.TryGetValue(ActiveInstrumentConnection, out connection);

                if (connection != null)
                    return connection.ServerMAC;

                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Gets the server port.
        /// </summary>
        /// <value>The server port.</value>
        public UInt16 ServerPort
        {
            get 
            {
                InstrumentConnection connection = null;
                // A missing entry yields port 0, which callers must treat as no port rather than
                // as a real endpoint.
                m_listInstrumentConnections.TryGetValue(ActiveInstrumentConnection, out connection);

                if (connection != null)
                    return connection.ServerPort;

                else
                    return 0;
            }
        }

        /// <summary>
        /// Is this instrument representing a single capture system?
        /// </summary>
        public InstrumentState HasCapture
        {
            get { return m_hasCapture; }
            set { m_hasCapture = value; }
        }

        /// <summary>
        /// Is this a system that has capture and monitor capability?
        /// </summary>
        public InstrumentState HasMonitor
        {
            get { return m_hasMonitor; }
            set { m_hasMonitor = value; }
        }

        /// <summary>
        /// Get the Last Known Good Connection Port
        /// </summary>
        public UInt16 LastKnownGoodConnectionPort
        {
            get { return m_lastKnownGoodConnectionPort; }
            set { m_lastKnownGoodConnectionPort = value; }
        }

        /// <summary>
        /// Last Known Good Connection Address
        /// </summary>
        public string LastKnownGoodConnectionAddress
        {
            get { return m_lastKnownGoodConnectionAddress; }
            set { m_lastKnownGoodConnectionAddress = value; }
        }

        /// <summary>
        /// Discovery Port
        /// </summary>
        public UInt16 DiscoveryPort
        {
            get { return m_discoveryPort; }
            set { m_discoveryPort = value; }
        }

        /// <summary>
        /// Has the TCP/IP Loaded
        /// </summary>
        public InstrumentSocketState ComLoaded
        {
            get { return m_comLoaded; }
            set { m_comLoaded = value; }
        }

        /// <summary>
        /// The host name of this computer.
        /// </summary>
        public string PCHostName
        {
            // The DNS host name is queried on each read, so repeated reads can be costly and
            // reflect a rename at once.
            get { return System.Net.Dns.GetHostName(); }
        }

        /// <summary>
        /// Gets the server pc ip address.
        /// </summary>
        /// <value>The server PC ip address.</value>
        public string PC_IPAddress
        {
            // The address is looked up on each read rather than cached.
            get { return GetHostIPAdd(); }
        }

        /// <summary>
        /// Note the firmware this is certifed with
        /// </summary>
        public string FirmwareVersion
        {
            get
            {
                return m_firmwareVersion;
            }
            set
            {
                // The version is parsed before the equality check, so a malformed string throws
                // here and leaves the stored text unchanged; a null value throws as well.
                m_fwVer = new Version(value);

                // Setting the same text again still re-parses it above but does not reassign the
                // stored string.
                if (m_firmwareVersion == value)
                    return;

                m_firmwareVersion = value;

            }
        }

        /// <summary>
        /// IP Address
        /// </summary>
        public string IPAddress
        {
            get { return m_ipAddress; }
            set
            {
                // Assigning the same address is a no-op.
                if (m_ipAddress == value)
                    return;

                m_ipAddress = value;
      
            }
        }

        /// <summary>
        /// The TCP Firmware Version (FW Version), Used to Derive Breaking Changes To Data Access
        /// </summary>
        public int TCPFirmwareVersion
        {
            // This value is fixed by the constant, not by what the connected instrument reports in
            // FirmwareVersion.
            get { return TCP_FIRMWARE_VERSION; }
        }

        #region Temperature

        /// <summary>
        /// Gets the left temperature1.
        /// </summary>
        /// <value>The left temperature1.</value>
        public MultimapBK<Int32, double> LeftTemperature1
        {
            // The live collection is returned, so callers that change it change the stored
            // readings.
            get { return m_leftTemp1; }
        }

        /// <summary>
        /// Gets the right temperature1.
        /// </summary>
        /// <value>The right temperature1.</value>
        public MultimapBK<Int32, double> RightTemperature1
        {
            get { return m_rightTemp1; }
        }

        /// <summary>
        /// Gets the left temperature2.
        /// </summary>
        /// <value>The left temperature2.</value>
        public MultimapBK<Int32, double> LeftTemperature2
        {
            get { return m_leftTemp2; }
        }

        /// <summary>
        /// Gets the right temperature2.
        /// </summary>
        /// <value>The right temperature2.</value>
        public MultimapBK<Int32, double> RightTemperature2
        {
            get { return m_rightTemp2; }
        }

        /// <summary>
        /// Gets the left temperature3.
        /// </summary>
        /// <value>The left temperature3.</value>
        public MultimapBK<Int32, double> LeftTemperature3
        {
            get { return m_leftTemp3; }
        }

        /// <summary>
        /// Gets the right temperature3.
        /// </summary>
        /// <value>The right temperature3.</value>
        public MultimapBK<Int32, double> RightTemperature3
        {
            get { return m_rightTemp3; }
        }

        /// <summary>
        /// Gets the left temperature for melt capture.
        /// </summary>
        /// <value>The left melt temperature.</value>
        public List<double> MeltLeftTemperature
        {
            // The live list is returned, so callers that change it change the stored melt
            // readings.
            get { return m_meltLeftTemp; }
        }

        /// <summary>
        /// Gets the right temperature for melt capture.
        /// </summary>
        /// <value>The right melt temperature.</value>
        public List<double> MeltRightTemperature
        {
            get { return m_meltRightTemp; }
        }

        /// <summary>
        /// Last Used Start Time
        /// </summary>
        public DateTime StartTime
        {
            get { return m_startTime; }
        }
        #endregion

        #region Runtime & Timeout Properties

        /// <summary>
        /// Gets the runtime test message status.
        /// </summary>
        /// <value>The runtime message status.</value>
        public IRuntimeMessage RuntimeMessageStatus
        {
            get { return m_runtimeMessage; }
        }

        /// <summary>
        /// Estimated run time hint
        /// </summary>
        public int EstimatedRunTime
        {
            get { return m_estimatedRunTimeInSecs; }
            set { m_estimatedRunTimeInSecs = value; }
        }

        /// <summary>
        /// TimeOut
        /// </summary>
        public UInt16 TimeOut
        {
            get { return m_timeOut; }
            set 
            {
                m_timeOut = value;

                // The timeout is pushed to every communicator service so that all channels share
                // one value; services added later do not pick it up until this is set again.
                foreach(CommunicatorServiceType type in m_instrumentCommunicatorService.Keys)
                {
                    m_instrumentCommunicatorService[type].TimeOut = value;
                } 

            }

        }

        #endregion

        /// <summary>
        /// Assay Recovery In Progress, Regarding an Unstable Communications
        /// </summary>
        public InstrumentState AssayRecoveryInProgress
        {
            get { return this.m_assayRecoveryInProgress; }
            set { this.m_assayRecoveryInProgress = value; }
        }

        public ExperimentRunStatus CurrentExperimentRunStatus { get; set; }

        #region IInstrumentConnector Members

        /// <summary>
        /// The flags below mirror fields of the instrument status data as named in each comment,
        /// and they are only as current as the last status that was applied to them.
        /// </summary>
        public bool DataAvailable { get; set; }

        // data.state_run_values.pre_run_waiting - activeCalibration executing
        public bool PreRunWaiting { get; set; }

        // data.state_run_values.paused, data.state_calibrate_values.paused
        public bool Paused { get; set; }

        // data.series_values.accessdoor_position_closed
        public bool AccessDoorClosed { get; set; }

        // data.instrument_values.home_position_is_set
        public bool HomePositionIsSet { get; set; }

        // data.series_values.detectoraccess_position_present
        public bool DetectorAccessPositionPresent { get; set; }

        // data.state_init_values.init_inprogress
        public bool InitializeInProgress { get; set; }


        // data.state_init_values.init_percentdone
        public double InitProgress { get; set; }

        // data.state_warmup_values.warmup_percentdone
        public double WarmupProgress { get; set; }

        // data.state_assaydefined_values.assaydef_defined
        public bool AssayDefinitionDefined { get; set; }

        // data.state_readytorun_values.readytorun
        public bool ReadyToRun { get; set; }

        // data.series_values.warning_thermal_profile
        public bool ThermalProfileFault { get; set; }

        // data.series_values.warning_motorcontrol
        public bool MotionControlFault { get; set; }

        // data.series_values.warning_ledcontrol
        public bool LEDExcitationFault { get; set; }

        // data.series_values.warning_datarange
        public bool DataRangeFault { get; set; }

        // data.series_values.warning_filestorage
        public bool FileStorageFault { get; set; }

        // data.series_values.warning_init_failure
        public bool InstrumentInitFault { get; set; }

        // data.series_values.warning_thermal_fan
        public bool ThermalCoolingFanFault { get; set; }

        // data.series_values.warning_thermal_alarm
        public bool TemperatureAlarmDetectedFault { get; set; }

        // data.series_values.warning_thermal_sensorcircuit
        public bool TemperatureSensingCircuitFault { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [automatic reconnect].
        /// </summary>
        /// <value><c>true</c> if [automatic reconnect]; otherwise, <c>false</c>.</value>
        public bool AutoReconnect
        {
            get
            {
                // Without a TCP service this reads false, and the setter below silently ignores
                // the value, so a setting made before the service exists is lost.
                return m_instrumentCommunicatorService.ContainsKey(m_tcpServiceType) && m_instrumentCommunicatorService[m_tcpServiceType].AutoReconnect;
            }
            set
            {
                if (m_instrumentCommunicatorService.ContainsKey(m_tcpServiceType))
                    m_instrumentCommunicatorService[m_tcpServiceType].AutoReconnect = value;
            }
        }

        public int MaxSegment
        {
            get
            {
                // Zero means no TCP service is registered, not that the instrument allows no
                // segments.
                if (m_instrumentCommunicatorService.ContainsKey(m_tcpServiceType))
                    return m_instrumentCommunicatorService[m_tcpServiceType].MaxSegment;
                else
                    return 0;
            }
        }

        public int MaxPlateau
        {
            get
            {
                // Zero means no TCP service is registered, not that the instrument allows no
                // plateaus.
                if (m_instrumentCommunicatorService.ContainsKey(m_tcpServiceType))
                    return m_instrumentCommunicatorService[m_tcpServiceType].MaxPlateau;
                else
                    return 0;
            }
        }
        #endregion

        /// <summary>
        /// Gets the last TCP Message Roundtrip time
        /// </summary>
        public long RunTimeResponseRate { get; set; }
        /// <summary>
        /// Gets or sets the instrument total wells per plate.
        /// </summary>
        /// <value>The instrument total wells per plate.</value>
        public int InstrumentTotalWellsPerPlate { get; set; }

        public PlateBlockType CurrentExperimentPlateBlockType { get; set; }

        #endregion
    }
}
