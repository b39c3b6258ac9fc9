/*
 * Simulates a qPCR instrument controller. It reads its settings and a dye-detector XML file, keeps
 * ten connection slots that record which sockets have captured or are monitoring the instrument,
 * and builds status replies from shared equipment and experiment status objects. Once a thermal
 * profile is set, which also loads mock fluorescence data, StartRunExperiment starts a background
 * thread. That thread moves the temperature one degree per iteration toward each plateau, holds
 * it, advances through plateaus, cycles and segments, and raises FluorescentDataUpdate with mock
 * data packets wherever the profile asks for acquisition. Pause and resume gate the thread through
 * a manual reset event and fold elapsed time into accumulated counters, while stop or completion
 * ends in ExperimentRunStatusUpdate from the thread's finally block.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using System.IO;
using System.Xml.Linq;
using System.Threading;
using System.Configuration;
using System.Reflection;

namespace Agilent.AriaMx.QPCRSimulator.QPCR
{
    /// <summary>
    /// Serves as its own IService with ServiceType reporting IQPCRController, and Init hands the
    /// instance to ServiceLocator.Inject. The status objects are written by the run thread and read
    /// by callers' threads through the properties and Generate methods below.
    /// </summary>
    public class QPCRSimulatorController : IQPCRController, IService
    {

        #region  Constants
        /// <summary>
        /// Every run starts its first ramp from this temperature and steps toward the first
        /// plateau's left temperature of segment 0.
        /// </summary>
        private const int INITIAL_RUN_TEMPERATURE  = 25;
        private const int TEMPERATURE_INCREMENT_STEP =   1;
        /// <summary>
        /// Init creates exactly this many slots, and each method that takes a socket number returns
        /// false or null for numbers at or above it, so the list is never indexed past its end.
        /// </summary>
        private const int MAX_ALLOWABLE_CONNECTIONS =   10;                
        #endregion

        #region  Member Variables  
        /// <summary>
        /// Taken from the PlateBlockType setting or the constructor argument; it is passed to
        /// MockOptics and returned by GetWellsType.
        /// </summary>
        private int MAX_WELLS;
        /// <summary>
        /// Taken from the MaxDyes setting or the constructor argument; it is exposed as
        /// MaxAllowableDye and passed to MockOptics.
        /// </summary>
        private int MAX_OPTICPATH;
        /// <summary>
        /// IsTimeToTriggerDAQ multiplies this by m_dyeNumber and subtracts the product from the
        /// plateau hold time, so it is in the same units as the hold time.
        /// </summary>
        private int m_dyeExposure = 0;
        /// <summary>
        /// Written only by GetEstimatedRunTime. The run thread copies it into RemainingRunTime at
        /// startup, and CalculateRemainingRunTime subtracts elapsed seconds from it. If the
        /// estimate was never requested, it stays 0 and remaining time reads 0 throughout the run.
        /// </summary>
        private long m_estimatedRunTime = 0;
        /// <summary>
        /// Built by Init as a file next to the executing assembly; Init and
        /// LoadDyeDetectorConfigFromXML both read it.
        /// </summary>
        private string m_QPCRSettingFileName;
        private string m_mockDataFileName;
        private string m_instrumentID;
        private string m_instrumentSerialNumber;
        private int m_dyeNumber = 1;
        private string m_majorVersion;
        private string m_minorVersion;
        private string m_yearMonth;
        private string m_dayRev;

        /// <summary>
        /// One shared record for the capturing client. CaptureInstrument overwrites it and
        /// ReleaseCapture resets it; which socket owns it is tracked separately in
        /// m_QPCRConnections.
        /// </summary>
        private ICapturedMonitoredClient m_capturedClient;
        /// <summary>
        /// One shared record for the monitoring client, set by MonitorInstrument and reset by
        /// ReleaseMonitor.
        /// </summary>
        private ICapturedMonitoredClient m_monitoredClient;
        private IEquipmentStatus m_equipmentStatus;
        private IExperimentStatus m_experimentStatus;
        /// <summary>
        /// Indexed directly by socket number, with one slot per allowed connection.
        /// </summary>
        private List<QPCRConnectionStatus> m_QPCRConnections;        
        private IThermalProfileDefinition m_ThermalProfileDefinition;
        /// <summary>
        /// Keyed by each detector's POSITION attribute, so a repeated position in the XML makes the
        /// load throw.
        /// </summary>
        private Dictionary<int, DyeDetector> m_dyeDetectorDic = new Dictionary<int,DyeDetector>();        
        /// <summary>
        /// Created lazily by the first LoadMockFluorescenceData call and reused afterwards;
        /// UpdateFluorescentData depends on it being set.
        /// </summary>
        private MockOptics m_mockOptics;
        private AssayRunTimeCalculator m_runTimeCalculator;
        /// <summary>
        /// Starts signalled so a new run proceeds at once. PauseExperiment resets it, which blocks
        /// the run thread at its next WaitOne, and ResumeExperiment and StopExperiment set it
        /// again.
        /// </summary>
        private ManualResetEvent m_pauseEvent = new ManualResetEvent(true);
        /// <summary>
        /// Used as an interruptible sleep between loop iterations. WaitOne with a timeout normally
        /// times out, but PauseExperiment and StopExperiment Set it so the current wait ends early.
        /// Being auto-reset, each Set releases one wait.
        /// </summary>
        private AutoResetEvent m_experimentTimeIterationEvent = new AutoResetEvent(true);
        /// <summary>
        /// Reset at run start, at the first loop pass and on resume. Seconds since this point plus
        /// m_runAccumulatedTimeBeforePaused give the total run time.
        /// </summary>
        private DateTime m_runStartTime;
        /// <summary>
        /// Set when a plateau temperature is reached and again on resume; hold timing counts from
        /// here.
        /// </summary>
        private DateTime m_plateauStartTime;
        private Thread m_runExperimentThread;
        /// <summary>
        /// Loop condition of the run thread. StopExperiment, Dispose and run completion set it, and
        /// StartRunExperiment clears it.
        /// </summary>
        private bool m_stopExperimentThread = false;        
        public bool m_sendDataPacket = false;
        public bool m_sendEndOfPlateau = false;
        /// <summary>
        /// Reset to 0 for each run and incremented by every packet, ramp packets included.
        /// </summary>
        private int m_dataPacketNum = 0;
        /// <summary>
        /// Counts ramp acquisitions within the current ramp, is zeroed when a plateau is reached,
        /// and numbers ramp packets.
        /// </summary>
        private int m_currentMeltStep = 0;        
        /// <summary>
        /// Sum of run seconds from before each pause, which CalculateRemainingRunTime adds to the
        /// seconds since the latest resume.
        /// </summary>
        private int m_runAccumulatedTimeBeforePaused = 0;        
        /// <summary>
        /// Plateau seconds from before a pause. Each ramp step clears it, so it only carries time
        /// within one plateau.
        /// </summary>
        private int m_plateauAccumulatedTimeBeforePaused = 0;        
        /// <summary>
        /// Seconds since m_plateauStartTime, recomputed on each plateau iteration. This alone
        /// decides when the hold time is over.
        /// </summary>
        private int m_currentPlateauAccumulatedTime = 0;
        /// <summary>
        /// The value reported by ExperimentRunStatusUpdate when the run thread ends: RunStarted at
        /// start, RunCompleted on normal completion, or the value passed to StopExperiment.
        /// </summary>
        private RunStatus m_currentRunStatus = RunStatus.Idle;
        /// <summary>
        /// Set from CaptureInstrument and cleared to String.Empty and None by ReleaseCapture.
        /// </summary>
        private string m_primedUserName = String.Empty;
        private InstrumentUserLevel m_primedUserLevel = InstrumentUserLevel.None;
        #endregion


        #region  constructors
        /// <summary>
        /// Reads the applicationSettings group of the calling assembly's exe configuration. Each
        /// setting falls back to Settings.Default when its element is absent, and the method throws
        /// FileNotFoundException, after logging it, when no config file exists.
        /// </summary>
        public QPCRSimulatorController() 
        {
            // Uses the calling assembly's location, so the config that is opened depends on which
            // assembly invoked this constructor.
            System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(Assembly.GetCallingAssembly().Location);
            if (config.HasFile)
            {                 
                ConfigurationSectionGroup appsettings  = config.GetSectionGroup("applicationSettings");
                // The group and the named section are cast and used without null checks, so a
                // config file lacking them fails here with a NullReferenceException rather than
                // falling back to defaults.
                ClientSettingsSection sectionApp = (ClientSettingsSection)appsettings.Sections["Agilent.AriaMx.QPCRSimulator.Properties.Settings"];
                SettingElement element = sectionApp.Settings.Get("InstrumentID");
                if (element != null)                
                    m_instrumentID = element.Value.ValueXml.InnerText;
                else
                    m_instrumentID = Agilent.AriaMx.QPCRSimulator.Properties.Settings.Default.InstrumentID;

                element = sectionApp.Settings.Get("InstrumentSerialNumber");
                if (element != null)
                    m_instrumentSerialNumber = element.Value.ValueXml.InnerText;
                else
                    m_instrumentSerialNumber = Agilent.AriaMx.QPCRSimulator.Properties.Settings.Default.InstrumentSerialNumber;

                element = sectionApp.Settings.Get("PlateBlockType");
                // Convert.ToInt32 throws FormatException if the configured text is not an integer;
                // the same holds for MaxDyes below.
                if (element != null)
                    MAX_WELLS = Convert.ToInt32(element.Value.ValueXml.InnerText);
                else
                    MAX_WELLS= Agilent.AriaMx.QPCRSimulator.Properties.Settings.Default.PlateBlockType;

                element = sectionApp.Settings.Get("MaxDyes");
                if (element != null)
                    MAX_OPTICPATH = Convert.ToInt32(element.Value.ValueXml.InnerText);
                else
                    MAX_OPTICPATH = Agilent.AriaMx.QPCRSimulator.Properties.Settings.Default.MaxDyes;

                element = sectionApp.Settings.Get("MockDataFilePath");
                if (element != null)
                    m_mockDataFileName = element.Value.ValueXml.InnerText;
                else
                    m_mockDataFileName = Agilent.AriaMx.QPCRSimulator.Properties.Settings.Default.MockDataFilePath;

                m_majorVersion = "4";
                m_minorVersion= "1300";
                m_yearMonth = "0000";
                m_dayRev = "0000";    

                // The two client records differ only by this flag: the true one backs
                // capturedClient and the false one MonitoredClient.
                m_capturedClient = new CapturedMonitoredClient(true);
                m_monitoredClient = new CapturedMonitoredClient(false);
                m_equipmentStatus = new EquipmentStatus();
                m_experimentStatus = new ExperimentStatus();
                m_ThermalProfileDefinition = new ThermalProfileDefinition();
                // Init runs after every field is set, because it finishes by injecting this
                // instance into ServiceLocator.
                Init();
            }
            else
            {
                // generate exception
                FileNotFoundException ex = new FileNotFoundException("QPCR Simulator App Configuratin Settings file does not exists", 
                    Assembly.GetExecutingAssembly().Location);
                Utility.Log(ex);
                // The exception is logged and then thrown, so construction fails and no instance
                // is registered.
                throw ex;
            }
        }

        /// <summary>
        /// Takes every value from its arguments instead of the config file, but still needs the dye
        /// configuration XML, because Init throws without it.
        /// </summary>
        public QPCRSimulatorController(int MaxWells, int MaxOpticPath, string instrumentID, string instrumentSerialNumber,
            string mockDataFilePath, string majorVersion, string minorVersion)
        {
            MAX_WELLS = MaxWells;
            MAX_OPTICPATH = MaxOpticPath;
            m_instrumentID = instrumentID;
            m_instrumentSerialNumber = instrumentSerialNumber;
            m_mockDataFileName= mockDataFilePath;
            m_majorVersion = majorVersion;
            m_minorVersion = minorVersion;
            // The simulated firmware's release (YYMM) and day and revision (DDRR): 2024-01-15, revision 1.
            m_yearMonth = "2401";
            m_dayRev = "1501";

            m_capturedClient = new CapturedMonitoredClient(true);
            m_monitoredClient = new CapturedMonitoredClient(false);
            m_equipmentStatus = new EquipmentStatus();
            m_experimentStatus = new ExperimentStatus();
            m_ThermalProfileDefinition = new ThermalProfileDefinition();   
            Init();
        }

        #endregion

        #region member methods

        /// <summary>
        /// Fails first if the dye configuration XML is missing. It then builds the fixed connection
        /// slots, loads detectors into m_dyeDetectorDic, creates the run-time calculator and
        /// registers the instance. A second call re-reads the XML into the same dictionary, so Add
        /// throws ArgumentException for positions already present.
        /// </summary>
        public void Init()
        {
            string dirPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The directory and file name are joined with a backslash rather than Path.Combine.
            m_QPCRSettingFileName = String.Format("{0}\\Agilent.AriaMx.QPCRSimulatorDyeConfig.xml", dirPath);
            if (!File.Exists(m_QPCRSettingFileName))
            {
                // generate exception
                FileNotFoundException ex = new FileNotFoundException("Dye Configuration file does not exists",
                    m_QPCRSettingFileName);
                Utility.Log(ex);
                throw ex;
            }

            m_QPCRConnections = new List<QPCRConnectionStatus>(MAX_ALLOWABLE_CONNECTIONS);
            // Every slot is filled in advance, so the socket-number methods can index and
            // dereference any slot below the limit without null checks.
            for (int i = 0; i < MAX_ALLOWABLE_CONNECTIONS; i++ )
            {
                QPCRConnectionStatus connection = new QPCRConnectionStatus();
                m_QPCRConnections.Add(connection);
            }

            LoadDyeDetectorConfigFromXML();            
            m_runTimeCalculator = new AssayRunTimeCalculator();
            ServiceLocator.Inject(this);              
        }

        /// <summary>
        /// Flags the run loop to stop, aborts the thread only if it is currently running, and then
        /// drops the references it holds.
        /// </summary>
        public void Dispose()
        {
            if (!m_stopExperimentThread)
                 m_stopExperimentThread = true;

            if (m_runExperimentThread != null)
            {
                // The run thread is a background thread, so its state includes the Background bit.
                // Masking that bit lets a running thread compare equal to Running. A thread
                // blocked in WaitOne reports WaitSleepJoin, is not aborted here, and relies on the
                // stop flag instead.
                if ((m_runExperimentThread.ThreadState & ~ThreadState.Background) == ThreadState.Running)
                {
                    m_runExperimentThread.Abort();            
                }     

                m_runExperimentThread = null;
            }                             
            m_capturedClient = null;
            m_monitoredClient = null;
            m_experimentStatus = null;
            m_experimentStatus = null;
            m_ThermalProfileDefinition = null;
            m_QPCRConnections = null;            
            m_dyeDetectorDic = null;
            m_mockOptics = null;
            m_runTimeCalculator = null;
        }

        public event EventHandler<ExperimentRunStatusEventArgs> ExperimentRunStatusUpdate;
        public event EventHandler<FluorescentDataAvailableEventArgs> FluorescentDataUpdate;

        /// <summary>
        /// The run thread sets this to false at start; no shown code sets it true.
        /// </summary>
        public bool DataPacketAvailable { get; set; }

        /// <summary>
        /// Set to false when a run starts and to true when all segments complete.
        /// </summary>
        public bool InstrumentIdle { get; set; }

        public string InstrumentID
        {
            get { return m_instrumentID; }
        }

        public int MaxAllowableDye
        {
            get { return MAX_OPTICPATH; }
        }

        public ICapturedMonitoredClient capturedClient
        {
            get { return m_capturedClient; }
        }

        public ICapturedMonitoredClient MonitoredClient
        {
            get { return m_monitoredClient; }
        }

        public IEquipmentStatus equipmentStatus
        {
            get { return m_equipmentStatus; }
        }

        public IThermalProfileDefinition thermalProfile
        {
            get { return m_ThermalProfileDefinition; }
        }

        public IExperimentStatus experimentRunStatus
        {
            get { return m_experimentStatus; }
        }

        /// <summary>
        /// The service is registered under the interface type, not under this class.
        /// </summary>
        public Type ServiceType
        {
            get { return typeof(IQPCRController); }
        }
        
        /// <summary>
        /// Together with DyeExposure, used in IsTimeToTriggerDAQ to bring the acquisition threshold
        /// forward by exposure times number.
        /// </summary>
        public int DyeNumber
        {
            get { return m_dyeNumber; }
            set { m_dyeNumber = value; }
        }

        public int DyeExposure
        {
            get { return m_dyeExposure; }
            set { m_dyeExposure = value; }
        }

        public string MajorVersion
        {
            get { return m_majorVersion; }
        }

        public string MinorVersion
        {
            get { return m_minorVersion; }
        }

        public string YearMonth
        {
            get { return m_yearMonth; }
        }

        public string DayRev
        {
            get { return m_dayRev; }
        }

        public string PrimedUserName
        {
            get { return m_primedUserName; }
        }

        public InstrumentUserLevel PrimedUserLevel
        {
            get { return m_primedUserLevel; }
        }

        /// <summary>
        /// Returns the well count taken from PlateBlockType or the MaxWells constructor argument.
        /// </summary>
        public int GetWellsType()
        {
            return MAX_WELLS;
        }

        /// <summary>
        /// Creates MockOptics once with the configured path, well count and dye count, and later
        /// calls reuse that instance. A missing data file is only logged, and execution still
        /// continues to the load call below.
        /// </summary>
        public void LoadMockFluorescenceData()
        {
            if (m_mockOptics == null)
                m_mockOptics = new MockOptics(m_mockDataFileName, MAX_WELLS, MAX_OPTICPATH);

            if (!File.Exists(m_mockDataFileName))
            {                
                // generate exception
                FileNotFoundException ex = new FileNotFoundException("Mock fluorescene data file does not exists",
                    m_mockDataFileName);
                Utility.Log(ex);                
            }

            // Loads data into the existing MockOptics, so each SetThermalProfileDefinitions call
            // reloads the same file.
            m_mockOptics.LoadMockFluorescenceData();
            return;
        }

        public void SetDoorClose(bool DoorClosed)
        {
            m_equipmentStatus.AccessDoorClosed = DoorClosed;
            return;
        }

        public bool IsInstrumentAvailable()
        {
            return m_equipmentStatus.InstrumentAvailable;
        }

        /// <summary>
        /// Reads the captured flag of the given slot; numbers at or above the limit report false.
        /// </summary>
        public bool IsCapturedOwner(int iClientSocketNum)
        {
            if (iClientSocketNum >= MAX_ALLOWABLE_CONNECTIONS)
                return false;

            return m_QPCRConnections[iClientSocketNum].IsCapturedConnection;
        }

        public bool IsMonitoredOwner(int iClientSocketNum)
        {
            if (iClientSocketNum >= MAX_ALLOWABLE_CONNECTIONS)
                return false;

            return m_QPCRConnections[iClientSocketNum].IsMonitoredConnection;
        }

        /// <summary>
        /// Writes the caller into the single captured-client record, marks the instrument
        /// unavailable and stores the primed user, whoever held it before. The slot becomes active,
        /// captured, not monitored and connected.
        /// </summary>
        public bool CaptureInstrument(string clientIPAddress, string clientMacAdd, ushort ProcessID, int iClientSocketNumber, 
            string primedUsername, ushort primedUserLevel)
        {
            if (iClientSocketNumber >= MAX_ALLOWABLE_CONNECTIONS)
                return false;       
            
            m_capturedClient.ClientIPAddress = clientIPAddress;
            m_capturedClient.ClientMacAddress = clientMacAdd;
            m_capturedClient.ClientProcessID = ProcessID;
            m_equipmentStatus.InstrumentAvailable = false;
            m_primedUserName = primedUsername;
            // The enum cast does not check the range, so a number with no matching
            // InstrumentUserLevel member keeps its numeric value.
            m_primedUserLevel = (InstrumentUserLevel)primedUserLevel;
            UpdateQPCRConnectionList(iClientSocketNumber, clientIPAddress, clientMacAdd, ProcessID, 
                true, true, false, true);
            return true;
        }

        /// <summary>
        /// Only the slot currently flagged as captured can release. Any other socket gets false and
        /// nothing changes.
        /// </summary>
        public bool ReleaseCapture(string clientIPAddress, string clientMacAdd, ushort ProcessID, int iClientSocketNumber)
        {
            if (iClientSocketNumber >= MAX_ALLOWABLE_CONNECTIONS)
                return false;

            if (m_QPCRConnections[iClientSocketNumber].IsCapturedConnection)
            {
                 m_capturedClient.ResetClient();
                 m_equipmentStatus.InstrumentAvailable = true;
                 m_primedUserLevel = InstrumentUserLevel.None;
                 m_primedUserName = String.Empty;               
                 // The slot stays active and connected, but its captured and monitored flags are
                 // both cleared.
                 UpdateQPCRConnectionList(iClientSocketNumber, clientIPAddress, clientMacAdd, ProcessID,
                     true, false, false, true);
                 return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike capture, this sets only the slot's monitored flag and leaves the slot's address,
        /// process ID and other flags untouched.
        /// </summary>
        public bool MonitorInstrument(string clientIPAddress, string clientMacAdd, ushort ProcessID, int iClientSocketNumber)
        {
            if (iClientSocketNumber >= MAX_ALLOWABLE_CONNECTIONS)
                return false;

            m_monitoredClient.ClientIPAddress = clientIPAddress;
            m_monitoredClient.ClientMacAddress = clientMacAdd;
            m_monitoredClient.ClientProcessID = ProcessID;
            m_equipmentStatus.MonitorAvailable = false;
            m_equipmentStatus.MonitoredClient = true;
            m_QPCRConnections[iClientSocketNumber].IsMonitoredConnection = true;
            return true;
        }

        /// <summary>
        /// Succeeds only for the slot flagged as monitoring. It resets the monitored-client record
        /// and makes monitoring available again.
        /// </summary>
        public bool ReleaseMonitor(string clientIPAddress, string clientMacAdd, ushort ProcessID, int iClientSocketNumber)
        {
            if (iClientSocketNumber >= MAX_ALLOWABLE_CONNECTIONS) 
                return false;

            if (m_QPCRConnections[iClientSocketNumber].IsMonitoredConnection)
            {
                m_monitoredClient.ResetClient();
                m_equipmentStatus.MonitorAvailable = true;
                m_equipmentStatus.MonitoredClient = false;                
                m_QPCRConnections[iClientSocketNumber].IsMonitoredConnection = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Overwrites every field of one slot with the given values; nothing is merged with the old
        /// state.
        /// </summary>
        public bool UpdateQPCRConnectionList(int iClientSocketNum, string clientIPAddress, string clientMacAdd, ushort ProcessID,
            bool IActive, bool IsCapturedConnection, bool IsMonitoredConnection, bool IsConnected)
        {
            if (iClientSocketNum >= MAX_ALLOWABLE_CONNECTIONS)
                return false;

            m_QPCRConnections[iClientSocketNum].ClientIPAdd = clientIPAddress;
            m_QPCRConnections[iClientSocketNum].ClientMacAdd = clientMacAdd;
            m_QPCRConnections[iClientSocketNum].ClientProcessID = ProcessID;
            m_QPCRConnections[iClientSocketNum].IsActive = IActive;
            m_QPCRConnections[iClientSocketNum].IsCapturedConnection = IsCapturedConnection;
            m_QPCRConnections[iClientSocketNum].IsMonitoredConnection = IsMonitoredConnection;
            m_QPCRConnections[iClientSocketNum].IsConnected = IsConnected;
            return true;
        }

        /// <summary>
        /// Returns the live list held by the controller, so changes made by callers change the
        /// slots directly.
        /// </summary>
        public List<QPCRConnectionStatus> GetQPCRConnectionList()
        {
            return m_QPCRConnections;
        }

        /// <summary>
        /// Builds a new position-to-value dictionary on each call from the detectors loaded by
        /// Init.
        /// </summary>
        public Dictionary<int, int> GetDyeDetectorValueConfig()
        {
            Dictionary<int, int> valueDic = new Dictionary<int, int>();
            foreach (int key in m_dyeDetectorDic.Keys)
            {
                valueDic.Add(key, m_dyeDetectorDic[key].Value);
            }

            return valueDic;
        }

        /// <summary>
        /// Copies equipment flags into a reply for one socket; socket numbers at or above the limit
        /// get null.
        /// </summary>
        public EquipmentStatusReply GenerateEquipmentStatusReply(int iClientSocketNum)
        {
            if (iClientSocketNum >= MAX_ALLOWABLE_CONNECTIONS)
                return null;

            EquipmentStatusReply reply = new EquipmentStatusReply();
            reply.InstrumentAvailable = m_equipmentStatus.InstrumentAvailable;
            reply.DataAvailable = m_equipmentStatus.DataAvailable;
            reply.AccessDoorClosed = m_equipmentStatus.AccessDoorClosed;
            reply.HomePosition = m_equipmentStatus.HomePosition;
            reply.DetectorAccessPosition = m_equipmentStatus.DetectorAccessPosition;
            reply.InstrumentInitializing = m_equipmentStatus.InstrumentInitializing;
            reply.ExperimentInProgress = m_equipmentStatus.ExperimentInProgress;
            reply.AssayDefinition = m_equipmentStatus.AssayDefined;

            // While the instrument is captured, only the socket whose slot holds the capture sees
            // CapturedClient and PrimedClient as true. ReadyToRun is false only while the
            // instrument is captured and an experiment is in progress.
            if (!m_equipmentStatus.InstrumentAvailable)
            {
                reply.CapturedClient = m_QPCRConnections[iClientSocketNum].IsCapturedConnection;
                reply.PrimedClient = reply.CapturedClient;
                if (m_equipmentStatus.ExperimentInProgress)
                    reply.ReadyToRun = false;
                else
                    reply.ReadyToRun = true;
            }
            else
            {
                reply.PrimedClient = false;
                reply.CapturedClient = false;
                reply.ReadyToRun = true;
            }

            // Reports the last stored remaining time without recomputing it;
            // GenerateRunTimeStatusReply is what refreshes it.
            if (m_equipmentStatus.AssayDefined)
                reply.RemainingRunTime = (int)m_experimentStatus.ThermalCyclingStatus.RemainingRunTime;   
            else
                reply.RemainingRunTime = 0;   
             

            reply.HardwareTestCalibrateInProgress = m_equipmentStatus.HardwareTestCalibrateInProgress;
            reply.MonitorAvailable = m_equipmentStatus.MonitorAvailable;
            reply.MonitoredClient = m_equipmentStatus.MonitoredClient;
            reply.InstrumentFault = m_equipmentStatus.InstrumentFault;
            reply.InstrumentInitFault = m_equipmentStatus.InstrumentInitFault;
            reply.TemperatureAlarmSensed = m_equipmentStatus.TemperatureAlarmDetected;
            reply.TemperatureSensingCircuitFault = m_equipmentStatus.TemperatureSensingCircuitFault;
            reply.ThermalCoolingFanFault = m_equipmentStatus.ThermalCoolingFanFault;

            return reply;
        }

        /// <summary>
        /// Refreshes RemainingRunTime unless the run is paused, so the value stays frozen during a
        /// pause. For example, an estimate of 600 s, 50 s accumulated before a pause and 100 s
        /// since resume gives 600 - 150 = 450.
        /// </summary>
        public RunTimeStatusReply GenerateRunTimeStatusReply()
        {
            if (!m_experimentStatus.Paused)
                m_experimentStatus.ThermalCyclingStatus.RemainingRunTime = CalculateRemainingRunTime(m_runStartTime); 

            RunTimeStatusReply reply = new RunTimeStatusReply();
            reply.RemainingRunTime = (int)m_experimentStatus.ThermalCyclingStatus.RemainingRunTime;
            reply.AcquiringData = m_experimentStatus.AcquiringData;
            reply.DataAvailable = m_equipmentStatus.DataAvailable;
            reply.PauseCommanded = m_experimentStatus.PauseRunCommanded;
            reply.AccessDoorClosed = m_equipmentStatus.AccessDoorClosed;
            reply.CurrentSegment = m_experimentStatus.ThermalCyclingStatus.SegmentNumber;
            reply.CurrentCycle = m_experimentStatus.ThermalCyclingStatus.CycleNumber;
            reply.CurrentPlateauNum = m_experimentStatus.ThermalCyclingStatus.PlateauNum;
            reply.isRamp = m_experimentStatus.ThermalCyclingStatus.Ramp;
            reply.LeftTemp = m_experimentStatus.ThermalCyclingStatus.LeftTemperature;
            // experimentRunStatus returns m_experimentStatus, so this reads the same object as the
            // line above.
            reply.RightTemp = experimentRunStatus.ThermalCyclingStatus.RightTemperature;
            
            reply.AssayID = m_ThermalProfileDefinition.AssayID;
            reply.PreRunWaiting = m_experimentStatus.PreRunWaiting;
            reply.RunPaused = m_experimentStatus.Paused;
            
            reply.ThermalProfileFault = m_experimentStatus.ThermalProfileFault;
            reply.MotionControlFault = m_experimentStatus.MotionControlFault;
            reply.LEDFault = m_experimentStatus.LEDFault;
            reply.DataFault = m_experimentStatus.DataRangeFault;
            reply.FileStorageFault = m_experimentStatus.FileStorageFault;
            
            reply.InstInitFault = m_equipmentStatus.InstrumentInitFault;
            reply.CoolingFanFault = m_equipmentStatus.ThermalCoolingFanFault;
            reply.TempAlarmSensed = m_equipmentStatus.TemperatureAlarmDetected;
            reply.TempSensingCircuitFault = m_equipmentStatus.TemperatureSensingCircuitFault;
            // The enum goes into the reply as its integer value.
            reply.RunPauseStatus = (int)m_experimentStatus.RunStatus;
            reply.InstrumentFault = m_equipmentStatus.InstrumentFault; 

            return reply;
        }

        /// <summary>
        /// Ramp packets are numbered by the melt step, and other packets by the run-wide counter.
        /// The counter advances for every packet, ramp ones included. For example, two plateau
        /// packets (0, 1) followed by three ramp packets leave the counter at 5, so the next
        /// plateau packet is numbered 5.
        /// </summary>
        public ExperimentDataPacketReply GenerateExperimentDataPacketReply(UInt16[,] fluorescentData, bool isRamp)
        {
            ExperimentDataPacketReply reply = new ExperimentDataPacketReply();
            if (isRamp)
                reply.DataPacketNum = m_currentMeltStep;
            else
                reply.DataPacketNum = m_dataPacketNum;
            
            reply.AssayID = m_ThermalProfileDefinition.AssayID;
            reply.CurrentSegment = m_experimentStatus.ThermalCyclingStatus.SegmentNumber;
            reply.CurrentCycle = m_experimentStatus.ThermalCyclingStatus.CycleNumber;
            reply.CurrentPlateauNum = m_experimentStatus.ThermalCyclingStatus.PlateauNum;
            // The isRamp argument only chooses the packet number; the reply's own isRamp flag
            // comes from the current thermal status.
            reply.isRamp = m_experimentStatus.ThermalCyclingStatus.Ramp;
            reply.LeftTemp = m_experimentStatus.ThermalCyclingStatus.LeftTemperature;
            reply.RightTemp = m_experimentStatus.ThermalCyclingStatus.RightTemperature;
            reply.fluorescentData = fluorescentData;
            m_dataPacketNum++;
            return reply;
        }

        /// <summary>
        /// Returns the same fixed four bytes on every call, independent of run state.
        /// </summary>
        public byte[] GenerateEndOfPlateauReply()
        {
            return new byte[] {0x01,0x02, 0x41, 0x41};
        }

        /// <summary>
        /// Replaces the profile, marks the assay as defined and loads mock data. It must come
        /// before GetEstimatedRunTime and StartRunExperiment, because the estimate returns 0
        /// without it and the run thread indexes the first segment and plateau.
        /// </summary>
        public void SetThermalProfileDefinitions(IThermalProfileDefinition thermalProfile)
        {
            m_ThermalProfileDefinition = thermalProfile;                    
            //load mock optics after assay is defined
            m_equipmentStatus.AssayDefined = true;
            LoadMockFluorescenceData();
        }

        /// <summary>
        /// Returns 0 and stores 0 unless an assay is defined. The stored result feeds
        /// remaining-time reporting during a run, so it has to be called before StartRunExperiment
        /// for the remaining time to be meaningful.
        /// </summary>
        public long GetEstimatedRunTime()
        {            
            m_estimatedRunTime = 0;
            if (m_equipmentStatus.AssayDefined)
            {                               
                SegmentTypes[] defaultSegmentsDef = GetSegmentTypesForRunTimeCalculator();
                if (defaultSegmentsDef != null)
                {
                    // The calculator receives the copied segment types together with the profile's
                    // segment count, ramp rate and melt step increment.
                    m_runTimeCalculator.SetThermalProfile(defaultSegmentsDef, m_ThermalProfileDefinition.TotalAssignedSegments, 
                        m_ThermalProfileDefinition.RampRate, m_ThermalProfileDefinition.MeltStepIncrement);
                    m_estimatedRunTime = m_runTimeCalculator.GetAssayRunTime();
                }                
            }
            return m_estimatedRunTime;                                               
        }

        /// <summary>
        /// Does nothing while a run thread already exists, so a repeated call neither restarts nor
        /// duplicates the run. The field is cleared again by StopExperiment or by
        /// UpdateExperimentRunStatus at the end of a run.
        /// </summary>
        public void StartRunExperiment()
        {        
            if (m_runExperimentThread == null)
            {
                m_dataPacketNum = 0;
                m_stopExperimentThread = false;
                m_currentRunStatus = RunStatus.RunStarted;
                m_runExperimentThread = new Thread(() => StartRunExperimentThread());
                m_runExperimentThread.IsBackground = true;
                m_runExperimentThread.Start();                             
            }                        
        }

        /// <summary>
        /// Sets both events first so a thread blocked in a timed wait or in the pause gate wakes
        /// up. It then records the status to report, flags the stop and aborts the thread.
        /// Thread.Abort does not wait for the thread to end, so the field may already be null when
        /// the thread's finally block runs; the idle state is therefore set here directly.
        /// </summary>
        public void StopExperiment(RunStatus runStatus)
        {            
            m_experimentTimeIterationEvent.Set();
            m_pauseEvent.Set();

            m_currentRunStatus = runStatus;
            m_stopExperimentThread = true;    
            if (m_runExperimentThread != null)
                m_runExperimentThread.Abort();         
            m_runExperimentThread = null;
            m_equipmentStatus.ExperimentInProgress = false;
            m_experimentStatus.RunStatus = ExperimentRunStatus.Idle;
            m_experimentStatus.Paused = false;
            m_experimentStatus.PauseRunCommanded = false;
        }

        /// <summary>
        /// Wakes the sleeping wait so the loop reaches a pause gate promptly, then closes the gate.
        /// Elapsed seconds since the run and plateau start times are added to the accumulated
        /// counters. Each call adds the time since the last start or resume, so two pauses without
        /// a resume count that span twice.
        /// </summary>
        public void PauseExperiment()
        {
            m_experimentTimeIterationEvent.Set();
            m_pauseEvent.Reset();
            m_experimentStatus.Paused = true;    
            m_experimentStatus.RunStatus = ExperimentRunStatus.RunPaused;
            m_experimentStatus.PauseRunCommanded = true;

            // For example, 100 s accumulated earlier and 40 s since the last resume store 140 s.
            m_runAccumulatedTimeBeforePaused = CalculateAccumulatedRunTime(m_runStartTime) + m_runAccumulatedTimeBeforePaused;                      
            m_plateauAccumulatedTimeBeforePaused = CalculateAccumulatedRunTime(m_plateauStartTime) + m_plateauAccumulatedTimeBeforePaused;
        }

        /// <summary>
        /// Restarts both clocks before opening the gate, so time spent paused is not counted and
        /// the thread never measures elapsed time from the old start. Time before the pause lives
        /// in the accumulated counters.
        /// </summary>
        public void ResumeExperiment()
        {            
            m_plateauStartTime = DateTime.Now;
            m_runStartTime = DateTime.Now;            
            m_pauseEvent.Set();
            m_experimentStatus.Paused = false;
            m_experimentStatus.RunStatus = ExperimentRunStatus.RunInProgress;
            m_experimentStatus.PauseRunCommanded = false;
        }

        /// <summary>
        /// Reads every DETECTOR element anywhere in the document. A missing POSITION or VALUE
        /// attribute throws NullReferenceException, non-numeric text throws FormatException, and a
        /// repeated position throws ArgumentException on Add.
        /// </summary>
        private void LoadDyeDetectorConfigFromXML()
        {
            var dyeConfig = XDocument.Load(m_QPCRSettingFileName);

            var detectorElements = from detectorNode in dyeConfig.Descendants("DETECTOR")
                select new
                {
                  pos = detectorNode.Attribute("POSITION").Value,
                  val = detectorNode.Attribute("VALUE").Value
                };

            foreach (var detectorElement in detectorElements)
            {
                DyeDetector dyeDetector = new DyeDetector();
                dyeDetector.Position = Convert.ToInt32(detectorElement.pos);
                dyeDetector.Value = Convert.ToInt32(detectorElement.val);
                m_dyeDetectorDic.Add(dyeDetector.Position, dyeDetector);
            }
        }

        /// <summary>
        /// Copies the first TotalAssignedSegments segment definitions and the TotalAssignedPlateaus
        /// plateau definitions of each into the calculator's own types. Array sizes follow those
        /// counts, so a count larger than the defined collections throws on indexing.
        /// </summary>
        private SegmentTypes[] GetSegmentTypesForRunTimeCalculator()
        {
            SegmentTypes[] segmentTypesDefinitions = new SegmentTypes[m_ThermalProfileDefinition.TotalAssignedSegments];
            for (int i = 0; i < m_ThermalProfileDefinition.TotalAssignedSegments; i++)
            {
                SegmentTypes segmentType = new SegmentTypes();
                segmentType.Assigned = m_ThermalProfileDefinition.SegmentDefinitions[i].Assigned;
                segmentType.Cycles = m_ThermalProfileDefinition.SegmentDefinitions[i].NumOfCycles;
                segmentType.NumPlateaus = m_ThermalProfileDefinition.SegmentDefinitions[i].TotalAssignedPlateaus;                
                segmentType.PlateauTypes = new PlateauType[m_ThermalProfileDefinition.SegmentDefinitions[i].TotalAssignedPlateaus];
                for (int j = 0; j < m_ThermalProfileDefinition.SegmentDefinitions[i].TotalAssignedPlateaus; j++)
                {
                    PlateauType plateau = new PlateauType();
                    plateau.Assigned = m_ThermalProfileDefinition.SegmentDefinitions[i].PlateauDefinitions[j].Assigned;
                    plateau.LeftSetTemp = m_ThermalProfileDefinition.SegmentDefinitions[i].PlateauDefinitions[j].LeftTemperature;
                    plateau.RightSetTemp = m_ThermalProfileDefinition.SegmentDefinitions[i].PlateauDefinitions[j].RightTemperature;
                    plateau.HoldTime = m_ThermalProfileDefinition.SegmentDefinitions[i].PlateauDefinitions[j].HoldTime;
                    plateau.DaqFlag = m_ThermalProfileDefinition.SegmentDefinitions[i].PlateauDefinitions[j].PlateauDAQ;
                    plateau.MeltRamp = m_ThermalProfileDefinition.SegmentDefinitions[i].PlateauDefinitions[j].RampDAQ;
                    segmentType.PlateauTypes[j] = plateau;
                }

                segmentTypesDefinitions[i] = segmentType;
            }

            return segmentTypesDefinitions;
        }

        /// <summary>
        /// Runs one run on the background thread. Each pass either sets up the first ramp, takes a
        /// one-degree ramp step, or checks a plateau's hold time and advances plateau, cycle or
        /// segment. Each pass then sleeps for a ramp step time or 10 ms. The try has no catch, so
        /// exceptions pass through the finally and end the thread.
        /// </summary>
        private void StartRunExperimentThread()
        {
            bool inAssayStartup = true;
            bool isMeltCurve = false;
            // Set once an acquisition fires. On a plateau it blocks further acquisitions, and
            // reaching a new plateau clears it. Because TriggerDAQ returns true in both branches,
            // a plateau with PlateauDAQ acquires once, when its temperature is reached.
            bool needOneMoreStep = false;
            // iOldTemp is where the current ramp started, and endTemp is its target.
            // GetNextTemperature uses the pair to choose heating or cooling.
            double iOldTemp  = 0;
            double iNewTemp  = 0;
            double currentTemperature = 0;
            double endTemp   = 0;
            double stepTime  = 0;
            int accumulatedPlateauTime = 0;

            InstrumentIdle = false;
            DataPacketAvailable = false;
            m_equipmentStatus.ExperimentInProgress = true;
            m_experimentStatus.RunStatus = ExperimentRunStatus.RunInProgress;
            m_experimentStatus.Paused = false;
            m_experimentStatus.PauseRunCommanded = false;
            m_experimentStatus.ThermalCyclingStatus.ResetThermalCyclingStatus();    
            m_runStartTime = DateTime.Now;
            m_currentPlateauAccumulatedTime = 0;
            m_runAccumulatedTimeBeforePaused = 0;
            try
            {
                while (!m_stopExperimentThread)
                {
                    // Blocks here for as long as the run is paused.
                    m_pauseEvent.WaitOne();
                    // The first pass only sets up the ramp from 25 degrees and the counters; the
                    // temperature first moves on the next pass.
                    if (inAssayStartup == true)
                    {
                        m_currentMeltStep = 0;
                        inAssayStartup = false;
                        // init values
                        m_runStartTime = DateTime.Now;
                        currentTemperature = INITIAL_RUN_TEMPERATURE;
                        iOldTemp = INITIAL_RUN_TEMPERATURE;
                        // Needs at least one segment with one plateau, because an empty profile
                        // throws here.
                        endTemp = m_ThermalProfileDefinition.SegmentDefinitions[0].PlateauDefinitions[0].LeftTemperature;
                        m_experimentStatus.ThermalCyclingStatus.RemainingRunTime = m_estimatedRunTime;
                        m_experimentStatus.ThermalCyclingStatus.SegmentNumber = 0;
                        m_experimentStatus.ThermalCyclingStatus.PlateauNum = 0;
                        m_experimentStatus.ThermalCyclingStatus.CycleNumber = 0;
                        m_experimentStatus.ThermalCyclingStatus.LeftTemperature = currentTemperature;
                        m_experimentStatus.ThermalCyclingStatus.RightTemperature = currentTemperature;
                        m_experimentStatus.ThermalCyclingStatus.Ramp = true;
                    }
                    else
                    {
                        // The temperature is read back from the status on each pass, so the status
                        // object is the only place it is kept between iterations.
                        currentTemperature = m_experimentStatus.ThermalCyclingStatus.LeftTemperature;
                        PlateauDefinition plateau = (PlateauDefinition)m_ThermalProfileDefinition.SegmentDefinitions[m_experimentStatus.ThermalCyclingStatus.SegmentNumber].PlateauDefinitions[m_experimentStatus.ThermalCyclingStatus.PlateauNum];
                        if (m_experimentStatus.ThermalCyclingStatus.Ramp == true)
                        {
                            // Every ramp step clears the plateau timers, so a pause during a ramp
                            // carries no time into the next plateau.
                            m_currentPlateauAccumulatedTime = 0;
                            m_plateauAccumulatedTimeBeforePaused = 0;
                            // With RampDAQ, a packet numbered by the melt step is acquired before
                            // each one-degree step.
                            if (plateau.RampDAQ == true)
                            {
                                m_pauseEvent.WaitOne();
                                needOneMoreStep = false;
                                if (TriggerDAQ(plateau.HoldTime, 0, m_experimentStatus.ThermalCyclingStatus.SegmentNumber, m_experimentStatus.ThermalCyclingStatus.PlateauNum,
                                    m_experimentStatus.ThermalCyclingStatus.CycleNumber, m_currentMeltStep, iNewTemp, m_experimentStatus.ThermalCyclingStatus.Ramp))
                                {
                                    needOneMoreStep = true;
                                    m_currentMeltStep++;
                                }
                            }

                            // Steps one degree toward the target and clamps at it. For example,
                            // from 25 toward 95 the sequence is 26, 27 and so on, and 94.5 becomes
                            // 95 rather than 95.5.
                            iNewTemp = GetNextTemperature(iOldTemp, endTemp, currentTemperature);
                            m_experimentStatus.ThermalCyclingStatus.LeftTemperature = iNewTemp;
                            m_experimentStatus.ThermalCyclingStatus.RightTemperature = iNewTemp;
                           
                            // Exact equality works because GetNextTemperature returns the target
                            // value itself when it clamps. Reaching it ends the ramp and starts
                            // plateau timing.
                            if (iNewTemp == plateau.LeftTemperature)
                            {
                                needOneMoreStep = false;
                                m_currentMeltStep = 0;
                                m_plateauStartTime = DateTime.Now;
                                m_experimentStatus.ThermalCyclingStatus.Ramp = false; 
                                if (plateau.PlateauDAQ == true)
                                {
                                    m_pauseEvent.WaitOne();
                                    if (TriggerDAQ(plateau.HoldTime, 0, m_experimentStatus.ThermalCyclingStatus.SegmentNumber, 
                                        m_experimentStatus.ThermalCyclingStatus.PlateauNum, m_experimentStatus.ThermalCyclingStatus.CycleNumber, 0,
                                        iNewTemp, m_experimentStatus.ThermalCyclingStatus.Ramp))
                                    {
                                        needOneMoreStep = true;
                                    }
                                }
                            }
                          
                        }
                        else
                        {
                            // reaching here for plateaus
                            m_currentMeltStep = 0;
                            // The DAQ check gets seconds since reaching the plateau plus pre-pause
                            // seconds. The hold check below uses only the seconds since reaching
                            // the plateau or since resume. For example, a 30 s hold paused at 20 s
                            // holds another 30 s after resume.
                            m_currentPlateauAccumulatedTime = CalculateAccumulatedRunTime(m_plateauStartTime);
                            accumulatedPlateauTime = m_currentPlateauAccumulatedTime + m_plateauAccumulatedTimeBeforePaused;
                            if (plateau.PlateauDAQ == true && needOneMoreStep == false)
                            {                                
                                m_pauseEvent.WaitOne();
                                if (TriggerDAQ(plateau.HoldTime, accumulatedPlateauTime, 
                                        m_experimentStatus.ThermalCyclingStatus.SegmentNumber, m_experimentStatus.ThermalCyclingStatus.PlateauNum, 
                                        m_experimentStatus.ThermalCyclingStatus.CycleNumber, 0, iNewTemp, m_experimentStatus.ThermalCyclingStatus.Ramp))
                                {
                                    needOneMoreStep = true;
                                }
                            }

                            // CalculateAccumulatedRunTime truncates to whole seconds, so a 5 s
                            // hold ends on the first 10 ms poll at or after 5.0 s.
                            if (m_currentPlateauAccumulatedTime >= plateau.HoldTime)
                            {
                                // Ending the last plateau of a segment moves on to the cycle
                                // check; otherwise the next plateau follows.
                                if (m_experimentStatus.ThermalCyclingStatus.PlateauNum == m_ThermalProfileDefinition.SegmentDefinitions[m_experimentStatus.ThermalCyclingStatus.SegmentNumber].TotalAssignedPlateaus - 1)
                                {
                                    // reset plateau back to first plateau
                                    if (m_experimentStatus.ThermalCyclingStatus.CycleNumber == m_ThermalProfileDefinition.SegmentDefinitions[m_experimentStatus.ThermalCyclingStatus.SegmentNumber].NumOfCycles - 1)
                                    {
                                        // reset cycle back to first cycle
                                        if (m_experimentStatus.ThermalCyclingStatus.SegmentNumber == m_ThermalProfileDefinition.TotalAssignedSegments - 1)
                                        {
                                            // all segments complete                                        
                                            InstrumentIdle = true;
                                            // Sets the stop flag and breaks out at once; the
                                            // finally block then reports RunCompleted.
                                            m_stopExperimentThread = true;
                                            m_currentRunStatus = RunStatus.RunCompleted;                                        
                                            break;
                                        }
                                        else
                                        {
                                            // goto next segment plateau                                        
                                            m_experimentStatus.ThermalCyclingStatus.SegmentNumber += 1;                                                    // go to next segment
                                            m_experimentStatus.ThermalCyclingStatus.PlateauNum = 0;
                                            m_experimentStatus.ThermalCyclingStatus.CycleNumber = 0;
                                            plateau = (PlateauDefinition)m_ThermalProfileDefinition.SegmentDefinitions[m_experimentStatus.ThermalCyclingStatus.SegmentNumber].PlateauDefinitions[m_experimentStatus.ThermalCyclingStatus.PlateauNum];
                                            // The new ramp starts from the current temperature, so
                                            // its direction comes from where the last plateau left
                                            // off.
                                            iOldTemp = currentTemperature;                                    
                                            endTemp = m_ThermalProfileDefinition.SegmentDefinitions[m_experimentStatus.ThermalCyclingStatus.SegmentNumber].PlateauDefinitions[m_experimentStatus.ThermalCyclingStatus.PlateauNum].LeftTemperature;
                                            iNewTemp = GetNextTemperature(iOldTemp, endTemp, currentTemperature);
                                            m_experimentStatus.ThermalCyclingStatus.LeftTemperature = iNewTemp;
                                            m_experimentStatus.ThermalCyclingStatus.RightTemperature = iNewTemp;
                                            // A target within one degree is reached in this same
                                            // pass with no ramp iteration. For example, from 60 to
                                            // 60.5 the plateau begins now, while from 60 to 95 the
                                            // temperature becomes 61 and Ramp stays true.
                                            if (iNewTemp == endTemp)
                                            {
                                                needOneMoreStep = false;
                                                m_currentMeltStep = 0;
                                                m_plateauStartTime = DateTime.Now;
                                                m_experimentStatus.ThermalCyclingStatus.Ramp = false; 
                                                if (plateau.PlateauDAQ && needOneMoreStep == false)
                                                {
                                                    m_pauseEvent.WaitOne();
                                                    if (TriggerDAQ(plateau.HoldTime, 0, m_experimentStatus.ThermalCyclingStatus.SegmentNumber,
                                                          m_experimentStatus.ThermalCyclingStatus.PlateauNum, m_experimentStatus.ThermalCyclingStatus.CycleNumber, 0,
                                                        iNewTemp, m_experimentStatus.ThermalCyclingStatus.Ramp))
                                                    {
                                                        needOneMoreStep = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // we are going to a new segment
                                                m_experimentStatus.ThermalCyclingStatus.Ramp = true;   
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // increment cycle number
                                        m_experimentStatus.ThermalCyclingStatus.CycleNumber += 1;
                                        // Each new cycle restarts at the segment's first plateau
                                        // and ramps there from the current temperature, following
                                        // the same within-one-degree rule as a segment change.
                                        m_experimentStatus.ThermalCyclingStatus.PlateauNum = 0;
                                        plateau = (PlateauDefinition)m_ThermalProfileDefinition.SegmentDefinitions[m_experimentStatus.ThermalCyclingStatus.SegmentNumber].PlateauDefinitions[m_experimentStatus.ThermalCyclingStatus.PlateauNum];
                                        iOldTemp = currentTemperature;                                        
                                        endTemp = m_ThermalProfileDefinition.SegmentDefinitions[m_experimentStatus.ThermalCyclingStatus.SegmentNumber].PlateauDefinitions[m_experimentStatus.ThermalCyclingStatus.PlateauNum].LeftTemperature;
                                        iNewTemp = GetNextTemperature(iOldTemp, endTemp, currentTemperature);
                                        m_experimentStatus.ThermalCyclingStatus.LeftTemperature = iNewTemp;
                                        m_experimentStatus.ThermalCyclingStatus.RightTemperature = iNewTemp;
                                        if (iNewTemp == endTemp)
                                        {
                                            needOneMoreStep = false;
                                            m_currentMeltStep = 0;
                                            m_plateauStartTime = DateTime.Now;
                                            m_experimentStatus.ThermalCyclingStatus.Ramp = false;
                                            if (plateau.PlateauDAQ && needOneMoreStep == false)
                                            {
                                                m_pauseEvent.WaitOne();
                                                if (TriggerDAQ(plateau.HoldTime, 0, m_experimentStatus.ThermalCyclingStatus.SegmentNumber,
                                                      m_experimentStatus.ThermalCyclingStatus.PlateauNum, m_experimentStatus.ThermalCyclingStatus.CycleNumber, 0,
                                                    iNewTemp, m_experimentStatus.ThermalCyclingStatus.Ramp))
                                                {
                                                    needOneMoreStep = true;
                                                }
                                            }

                                        }
                                        else
                                        {
                                            // we are going to a new cycle
                                            m_experimentStatus.ThermalCyclingStatus.Ramp = true; 
                                        }
                                    }
                                }
                                else
                                {
                                    // Moves to the next plateau of the same cycle, reached at once
                                    // if it is within one degree, otherwise by ramping.
                                    m_experimentStatus.ThermalCyclingStatus.PlateauNum += 1;
                                    plateau = (PlateauDefinition)m_ThermalProfileDefinition.SegmentDefinitions[m_experimentStatus.ThermalCyclingStatus.SegmentNumber].PlateauDefinitions[m_experimentStatus.ThermalCyclingStatus.PlateauNum];
                                    iOldTemp = currentTemperature;                                    
                                    endTemp = m_ThermalProfileDefinition.SegmentDefinitions[m_experimentStatus.ThermalCyclingStatus.SegmentNumber].PlateauDefinitions[m_experimentStatus.ThermalCyclingStatus.PlateauNum].LeftTemperature;
                                    iNewTemp = GetNextTemperature(iOldTemp, endTemp, currentTemperature);
                                    m_experimentStatus.ThermalCyclingStatus.LeftTemperature = iNewTemp;
                                    m_experimentStatus.ThermalCyclingStatus.RightTemperature = iNewTemp;
                                    if (iNewTemp == endTemp)
                                    {
                                        needOneMoreStep = false;
                                        m_currentMeltStep = 0;
                                        m_plateauStartTime = DateTime.Now;
                                        m_experimentStatus.ThermalCyclingStatus.Ramp = false;      
                                        if (plateau.PlateauDAQ && needOneMoreStep == false)
                                        {
                                            m_pauseEvent.WaitOne();
                                            if (TriggerDAQ(plateau.HoldTime, 0, m_experimentStatus.ThermalCyclingStatus.SegmentNumber,
                                                  m_experimentStatus.ThermalCyclingStatus.PlateauNum, m_experimentStatus.ThermalCyclingStatus.CycleNumber, 0, 
                                                iNewTemp, m_experimentStatus.ThermalCyclingStatus.Ramp))
                                            {
                                                needOneMoreStep = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // jump to the new plateau
                                        m_experimentStatus.ThermalCyclingStatus.Ramp = true; 
                                    }
                                }
                            }
                        }
                    }

                    // A last pause gate, so a pause raised during the step above holds the thread
                    // before it sleeps.
                    m_pauseEvent.WaitOne();

                    // setup waiting time
                    if (m_experimentStatus.ThermalCyclingStatus.Ramp == true)
                    {
                        // Step time comes from the calculator in seconds and is converted to
                        // milliseconds for the wait. A pause or stop Set ends the wait early.
                        stepTime = m_runTimeCalculator.GetRampStepTime(m_ThermalProfileDefinition.
                            SegmentDefinitions[m_experimentStatus.ThermalCyclingStatus.SegmentNumber].
                            PlateauDefinitions[m_experimentStatus.ThermalCyclingStatus.PlateauNum].RampDAQ, 
                                    iOldTemp, endTemp, iNewTemp, m_experimentStatus.ThermalCyclingStatus.SegmentNumber);

                        // A NaN step time falls back to the 10 ms poll so the loop keeps moving.
                        if (Double.IsNaN(stepTime))
                            m_experimentTimeIterationEvent.WaitOne(10);
                        else
                            m_experimentTimeIterationEvent.WaitOne((Int32)(stepTime * 1000));
                    }                    
                    else
                        m_experimentTimeIterationEvent.WaitOne(10);                    
                }

            }
            finally
            {
                // Runs on normal completion and on Thread.Abort from StopExperiment or Dispose;
                // the status returns to Idle unless a newer run owns it, and listeners are told.
                if (m_runExperimentThread == Thread.CurrentThread)
                {
                    m_equipmentStatus.ExperimentInProgress = false;
                    m_experimentStatus.RunStatus = ExperimentRunStatus.Idle;
                }
                // Raises the status event on the run thread. When this thread is still the current
                // run, it also clears the thread field so a later StartRunExperiment can begin a
                // new run.
                UpdateExperimentRunStatus(m_currentRunStatus);
            }
        }
     
        /// <summary>
        /// Truncates toward zero, so 2.9 s returns 2.
        /// </summary>
        private int CalculateAccumulatedRunTime(DateTime startTime)
        {
            TimeSpan timeover = DateTime.Now - startTime;
            return (int) timeover.TotalSeconds;
        }
        
        /// <summary>
        /// Adds the seconds since startTime to the pre-pause total and subtracts the sum from the
        /// estimate, never going below 0. For example, an estimate of 300 with 120 + 200 elapsed
        /// gives -20, which is clamped to 0.
        /// </summary>
        private long CalculateRemainingRunTime(DateTime startTime)
        {
            TimeSpan timeover = DateTime.Now - startTime;
            long totalRunTime = (long)((timeover.TotalSeconds + m_runAccumulatedTimeBeforePaused));
            long remainingRunTime = m_estimatedRunTime - totalRunTime;
            if (remainingRunTime < 0)
                remainingRunTime = 0;
            return remainingRunTime;
        }

        /// <summary>
        /// Direction comes from the ramp's start and end, and the step from the current value.
        /// Equal start and end take the heating branch and return the end. For example, cooling
        /// from 95 to 60 turns 61.5 into 60.5, and then 60.5 into 59.5, which is clamped to 60.
        /// </summary>
        private double GetNextTemperature(double iBeginTemp, double iEndTemp, double iCurTemp) 
        {
            double iTemp = 0;
            if (iBeginTemp > iEndTemp)
            {
                // cooling capping
                iTemp = iCurTemp -1;
                if (iTemp < iEndTemp)
                    iTemp = iEndTemp;
            }
            else
            {
                // heating capping
                iTemp = iCurTemp + 1;
                if (iTemp > iEndTemp)
                    iTemp = iEndTemp;
            }
            return iTemp;
        }
        
        /// <summary>
        /// The threshold is the hold time minus exposure times number of dyes. For example, hold
        /// 30, exposure 2 and 4 dyes give 22, so 22 accumulated returns true.
        /// </summary>
        private bool IsTimeToTriggerDAQ(int plateauHoldTime, int plateauAccumulatedTime)
        {
            int adjustedHoldTime = m_dyeExposure * m_dyeNumber;
            int finalPlateauHoldTime = plateauHoldTime - adjustedHoldTime;
            if (plateauAccumulatedTime >= finalPlateauHoldTime)            
                return true;
            return false;
        }

        /// <summary>
        /// Both branches acquire and return true. Ramp packets keep the given step number, and
        /// plateau packets use step 0.
        /// </summary>
        private bool TriggerDAQ(int plateauHoldTime, int accumulatedRunTime, int SegmentNumber, int PlateauNum, 
            int cycleNumber, int stepNum, double iNewTemp, bool IsRamp)
        {
            bool startDataAcq = false;
            if (IsRamp) 
            {
                //we are not accounting for begin and end prediction at this moment.
                startDataAcq = true;                
                UpdateFluorescentData(SegmentNumber, PlateauNum, cycleNumber, stepNum, IsRamp);
            }
            else
            {
                startDataAcq = true;                
                stepNum = 0;
                UpdateFluorescentData(SegmentNumber, PlateauNum, cycleNumber, stepNum, IsRamp);
            }

            return startDataAcq;
        }

        /// <summary>
        /// Handlers run synchronously on the calling thread before the idle reset. The reset
        /// happens only when the caller is the current run thread, so a thread that StopExperiment
        /// has already detached leaves state alone.
        /// </summary>
        private void UpdateExperimentRunStatus(RunStatus runStatus)
        {
            ExperimentRunStatusEventArgs args = new ExperimentRunStatusEventArgs(runStatus);
            if (ExperimentRunStatusUpdate != null)
            {
                ExperimentRunStatusUpdate(this, args);
            }
            if (m_runExperimentThread == Thread.CurrentThread)
            {
                m_equipmentStatus.ExperimentInProgress = false;
                m_experimentStatus.RunStatus = ExperimentRunStatus.Idle;
                m_runExperimentThread = null;
            }
        }

        /// <summary>
        /// Marks data available and fetches mock data for the given position from MockOptics, which
        /// SetThermalProfileDefinitions creates through LoadMockFluorescenceData. It then builds a
        /// packet, which advances the packet counter, and raises the event synchronously, so slow
        /// handlers delay the run thread.
        /// </summary>
        private void UpdateFluorescentData(int iSegmentNum, int iPlateauNum, int iCycle, int iStepNum, bool IsRamp)
        {
            m_equipmentStatus.DataAvailable = true;
            UInt16[,] tempFluorescenceData = m_mockOptics.GetFluorescenceData(iSegmentNum, iPlateauNum, iCycle, iStepNum, IsRamp);
            ExperimentDataPacketReply dataPacket = GenerateExperimentDataPacketReply(tempFluorescenceData, IsRamp);       
            FluorescentDataAvailableEventArgs args = new FluorescentDataAvailableEventArgs(true, dataPacket);
            if (FluorescentDataUpdate != null)
            {
                FluorescentDataUpdate(this, args);
            }            
        }

        #endregion

    }
}
