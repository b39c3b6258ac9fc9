/*
 * Packs one snapshot of instrument state, reported for a server address, into read-only
 * properties: door and position flags, run and initialization progress, fault flags, pending file
 * counts, user and database details, disk space and application version. Two constructors fill
 * overlapping but different sets of fields. Any field a constructor does not set keeps the initial
 * value declared with it, mostly false, 0 or null. Fields are assigned only inside the
 * constructors, so a built object never changes. Both constructors take many positional bools in a
 * row, so a call that swaps two of them still compiles but produces wrong flags.
 */
using System;

namespace   Agilent.AriaMx.Communication
{
    /// <summary>
    /// Put all the equipment status information 
    /// </summary>
    public class EquipmentStatus : IEquipmentStatus
    {
        #region private member variables
        
            /// <summary>
            /// Each initializer below is the value a property returns when the chosen constructor
            /// skips that field.
            /// </summary>
            private string m_serverIPAddress = null;
            private bool m_instrumentAvailable = false;
            private bool m_dataAvailable = false;
            private bool m_accessDoorClosed = false;
            private bool m_homePosition = false;
            private bool m_detectorAccessPosition = false;
            private bool m_initializeInProgress = false;
            private bool m_experimentInProgress = false;
            private bool m_assayDefined = false;
            private bool m_ready = false;
            private bool m_hardwareTestCalibrateInProgress = false;
            private bool m_primedClient = false;
            private bool m_monitorAvailable = false;
            private bool m_monitoredClient = false;
            private bool m_monitoredAllow = false;
            private bool m_instrumentFault = false;
            private double m_dataByte = 0;
            private int m_remainingRunTime = 0;
            private bool m_captured = false;

            /// <summary>
            /// These four fault flags are set only by the first constructor; the second leaves them
            /// false.
            /// </summary>
            private bool m_instrumentInitFault = false;
            private bool m_thermalCoolingFanFault = false;
            private bool m_temperatureAlarmDetected = false;
            private bool m_temperatureSensingCircuitFault = false;

            /// <summary>
            /// Read back through CFRPendingFiles and NonCFRPendingFiles; both constructors copy
            /// them straight from their arguments with no range check, so negative counts pass
            /// through.
            /// </summary>
            private int m_CFRFiles = 0;
            private int m_NonCFRFiles = 0;
            private int m_userLevel = 0;
            private string m_userName = null;
            private int m_userType = 0;
            private string m_databaseName = null;
            /// <summary>
            /// Has no initializer, so it holds the enum's zero value until a constructor sets it;
            /// both constructors do set it.
            /// </summary>
            private InstrumentDiagnosticType m_diagnosticType;
            private bool m_lowDiskSpace = false;
            private string m_applicationVersion = null;
        #endregion

        #region public properties

        /// <summary>
        /// Sets the four detailed fault flags, Captured and the user, file and disk fields, but not
        /// HardwareTestCalibrateInProgress, PrimedClient, MonitorAvailable, MonitoredClient,
        /// MonitoredAllow, InstrumentFault or RemainingRunTime, which therefore read false or 0 on
        /// objects built here.
        /// </summary>
        public EquipmentStatus(string serverIPAddress, bool instrumentAvailable, bool dataAvailable, bool accessDoorClosed, bool homePosition, bool detectorAccessPosition,
           bool initializeinProgress, bool experimentInProgress, bool captured, bool assayDefined, bool ready, bool instrumentInitFault, bool thermalCoolingFanFault, bool temperatureAlarmDetected,
            bool temperatureSensingCircuitFault, double databyte, int CFRFiles, int NonCFRFiles, int userType, int userLevel, string userName, string databaseName, 
            InstrumentDiagnosticType diagnosticType,        
            bool lowDiskSpace,  string applicationVersion)
        {
            m_serverIPAddress = serverIPAddress;
            m_instrumentAvailable = instrumentAvailable;
            m_dataAvailable = dataAvailable;
            m_accessDoorClosed = accessDoorClosed;
            m_homePosition = homePosition;
            m_detectorAccessPosition = detectorAccessPosition;
            m_experimentInProgress = experimentInProgress;
            m_initializeInProgress = initializeinProgress;
            m_captured = captured;
            m_assayDefined = assayDefined;
            m_ready = ready;
            m_instrumentInitFault = instrumentInitFault;
            m_thermalCoolingFanFault = thermalCoolingFanFault;
            m_temperatureAlarmDetected = temperatureAlarmDetected;
            m_temperatureSensingCircuitFault = temperatureSensingCircuitFault;
            // The double is stored exactly as passed; nothing here rounds or checks it.
            m_dataByte = databyte;
            m_CFRFiles = CFRFiles;
            m_NonCFRFiles = NonCFRFiles;
            // The parameter list takes userType before userLevel; both are ints, so swapping them
            // at a call site compiles and silently exchanges the two values.
            m_userLevel = userLevel;
            m_userType = userType;
            m_userName = userName;
            m_databaseName = databaseName;
            m_diagnosticType = diagnosticType;
            m_lowDiskSpace = lowDiskSpace;
            m_applicationVersion = applicationVersion;
        }

            /// <summary>
            /// Sets the monitoring, priming, hardware-test, InstrumentFault and RemainingRunTime
            /// fields that the first constructor skips, but not Captured or the four detailed fault
            /// flags, so ThermalCoolingFanFault, TemperatureAlarmDetected,
            /// TemperatureSensingCircuitFault and Captured read false for objects built here.
            /// </summary>
            public EquipmentStatus(string serverIPAddress, bool AccessDoorClosed, bool HomePositionIsSet, bool DetectorAccessPositionPresent, bool InitializeInProgress,
                bool HardwareTestCalibrateInProgress, bool ExperimentInProgress, bool InstrumentAvailable, bool PrimedClient, bool MonitorAvailable, bool MonitoredClient,
                bool MonitoredAllow, bool DataAvailable, bool AssayDefinitionDefined, bool ReadyToRun, bool InstrumentFault, double databyte, int RemainingRunTime,
                int CFRFiles, int NonCFRFiles, int UserType, int UserLevel, string UserName, string DatabaseName, InstrumentDiagnosticType DiagnosticType, 
                bool LowDiskSpace, string ApplicationVersion)
            {
                // Parameters come in a different order from the first constructor; for example,
                // AccessDoorClosed is second here but fourth there. Moving a call between the two
                // overloads therefore means reordering every argument.
                m_serverIPAddress = serverIPAddress;
                m_accessDoorClosed = AccessDoorClosed;
                m_homePosition = HomePositionIsSet;
                m_detectorAccessPosition = DetectorAccessPositionPresent;
                m_initializeInProgress = InitializeInProgress;
                m_hardwareTestCalibrateInProgress = HardwareTestCalibrateInProgress;
                m_experimentInProgress = ExperimentInProgress;
                m_instrumentAvailable = InstrumentAvailable;
                m_primedClient = PrimedClient;
                m_monitorAvailable = MonitorAvailable;
                m_monitoredClient = MonitoredClient;
                m_monitoredAllow = MonitoredAllow;
                m_dataAvailable = DataAvailable;
                m_assayDefined = AssayDefinitionDefined;
                m_ready = ReadyToRun;
                m_instrumentFault = InstrumentFault;
                m_dataByte = databyte;
                // Stored with no check, so a negative or zero run time passes through unchanged.
                m_remainingRunTime = RemainingRunTime;
                m_CFRFiles = CFRFiles;
                m_NonCFRFiles = NonCFRFiles;
                m_userLevel = UserLevel;
                m_userName = UserName;
                m_userType = UserType;
                m_databaseName = DatabaseName;
                m_diagnosticType = DiagnosticType;
                m_lowDiskSpace = LowDiskSpace;
                m_applicationVersion = ApplicationVersion;
            }

            /// <summary>
            /// Returns the address string given to the constructor; it is not parsed or validated
            /// here and may be null.
            /// </summary>
            public String ServerIPAddress
            {
                get {return m_serverIPAddress;}
            }

            /// <summary>
            /// flag to indicate if the instrument is available
            /// </summary>
            public bool InstrumentAvailable
            {
                get {return m_instrumentAvailable;}
            }

            /// <summary>
            /// Data available
            /// </summary>
            public bool DataAvailable
            {
                get {return m_dataAvailable;}
            }

            /// <summary>
            /// This is flag for access door closed
            /// </summary>
            public bool AccessDoorClosed
            {
                get {return m_accessDoorClosed;}
            }

            /// <summary>
            /// This is flag for home door position
            /// </summary>
            public bool HomePosition
            {
                get {return m_homePosition;}
            }

            /// <summary>
            /// This is flag for detector access position
            /// </summary>
            public bool DetectorAccessPosition
            {
                get {return m_detectorAccessPosition;}
            }     

            /// <summary>
            /// This is flag for initialization
            /// </summary>
            public bool InitializeInProgress
            {
                get {return m_initializeInProgress;}
            }

            /// <summary>
            /// This is flag for experiment running
            /// </summary>
            public bool ExperimentInProgress
            {
                get {return m_experimentInProgress;}
            }

            /// <summary>
            /// This is flag for Captured
            /// </summary>
            public bool Captured
            {
                // Set only by the first constructor; reads false on objects built by the second.
                get {return m_captured;}
            }

            /// <summary>
            /// This is flag for Assay definition file defined
            /// </summary>
            public bool AssayDefined
            {
                get {return m_assayDefined;}
            }

            /// <summary>
            /// This is flag for Readt
            /// </summary>
            public bool Ready
            {
                get {return m_ready;}
            }

            /// <summary>
            /// This is flag for Thermal Fault
            /// </summary>
            public bool ThermalCoolingFanFault
            {
                get { return m_thermalCoolingFanFault; }
            }

            /// <summary>
            /// This is flag for Thermal Fault
            /// </summary>
            public bool TemperatureAlarmDetected
            {
                get { return m_temperatureAlarmDetected; }
            }

            /// <summary>
            /// This is flag for Thermal Fault
            /// </summary>
            public bool TemperatureSensingCircuitFault
            {
                get { return m_temperatureSensingCircuitFault; }
            }
        
            /// <summary>
            /// Returns the double passed as databyte in either constructor, unchanged; the class
            /// attaches no unit to it.
            /// </summary>
            public double DataByte
            {
                get { return m_dataByte; }
            }

            /// <summary>
            /// This is flag for hardware and calibrate in progess
            /// </summary>
            public bool HardwareTestCalibrateInProgress
            {
                // Like PrimedClient, MonitorAvailable and MonitoredClient, this is set only by the
                // second constructor and reads false otherwise.
                get {return m_hardwareTestCalibrateInProgress;}
            }

            /// <summary>
            /// This is flag for high level authorization has been given by Aria
            /// </summary>
            public bool PrimedClient
            {
                get {return m_primedClient;}
            }

            /// <summary>
            /// This is flag for monitorAvailable has been given by Aria
            /// </summary>
            public bool MonitorAvailable
            {
                get {return m_monitorAvailable;}
            }

            /// <summary>
            /// This is flag for monitor client allowed
            /// </summary>
            public bool MonitoredClient
            {
                get {return m_monitoredClient;}
            }

            /// <summary>
            /// This is flag for Instrument Fault
            /// </summary>
            public bool InstrumentFault
            {
                // Set only by the second constructor; objects from the first constructor always
                // read false here, even when a detailed fault flag is true.
                get {return m_instrumentFault;}
            }

            /// <summary>
            /// Remaining Run Time in seconds
            /// </summary>
            public int RemainingRunTime
            {
                get {return m_remainingRunTime;}
            }

            /// <summary>
            /// Non CRF pending files
            /// </summary>
            public int NonCFRPendingFiles
            {
                get {return m_NonCFRFiles;}
            }

            /// <summary>
            /// CFR pending files
            /// </summary>
            public int CFRPendingFiles
            {
                get {return m_CFRFiles;}
            }

            /// <summary>
            /// Returns the raw int given as userType; no mapping to a named type happens here.
            /// </summary>
            public int UserType
            {
                get { return m_userType; }
            }

            /// <summary>
            /// Returns the raw int given as userLevel, independent of UserType; no ordering or
            /// range is enforced.
            /// </summary>
            public int UserLevel
            {
                get {return m_userLevel;}
            }

            /// <summary>
            /// May be null, since the constructors copy the argument without a check and the field
            /// starts as null.
            /// </summary>
            public string UserName
            {
                get { return m_userName; }
            }

            
            /// <summary>
            /// Like UserName, passed through from the constructor with no check, so it can be null
            /// or empty.
            /// </summary>
            public string DatabaseName
            {
                get {return m_databaseName;}
            }

            
            /// <summary>
            /// Set only by the second constructor; objects from the first constructor always read
            /// false here.
            /// </summary>
            public bool MonitoredAllow
            {
                get {return m_monitoredAllow;}
            }

            /// <summary>
            /// Set by both constructors, so unlike most fields it never falls back to an
            /// initializer.
            /// </summary>
            public InstrumentDiagnosticType DiagnosticType
            {
                get { return m_diagnosticType; }
            }

            /// <summary>
            /// Set by both constructors straight from the argument; this class does not measure
            /// disk space itself.
            /// </summary>
            public bool LowDiskSpace
            {
                get { return m_lowDiskSpace; }
            }

            /// <summary>
            /// Kept as the caller's string with no parsing or check; null is possible.
            /// </summary>
            public string ApplicationVersion
            {
                get { return m_applicationVersion; }
            }

        #endregion
    }
}
