using System;

namespace Agilent.AriaMx.Communication.CommunicatorService
{

    /// <summary>
    /// Snapshot of an instrument's equipment and run status: door and position flags, tasks in
    /// progress, reservation state, pending file counts and the current user. Every value is set
    /// once in the constructor and read through getters only.
    /// </summary>
    public class SocketMOPEquipmentStatusEventArgs : EventArgs
    {
        private string m_serverIPAddress;
        private bool m_accessDoorClosed;
        private bool m_homePositionIsSet;
        private bool m_detectorAccessPositionPresent;
        private bool m_initializeInProgress;
        private bool m_hardwareTestCalibrateInProgress;
        private bool m_experimentInProgress;
        private bool m_instrumentAvailable;
        private bool m_primedClient;
        private bool m_monitorAvailable;
        private bool m_monitoredClient;
        private bool m_monitoredAllow;
        private bool m_dataAvailable;
        private bool m_assayDefinitionDefined;
        private bool m_readyToRun;
        private bool m_instrumentFault;
        private double m_dataByte;
        private int m_remainingRunTime;
        private int m_CFRFiles;
        private int m_nonCFRFiles;
        private int m_userLevel;
        private string m_userName;
        private int m_userType;
        private string m_databaseName;
        private int m_diagnosticType;

        private bool m_lowDiskSpace;

        private string m_applicationVersion;

        /// <summary>
        /// Takes 26 positional arguments, 15 of them consecutive bools, so a swapped pair compiles
        /// and silently misreports status. Unlike the user reply classes, userType comes before
        /// userLevel here. The parameter homePositionInSet feeds m_homePositionIsSet, which is
        /// returned by HomePositionInSet.
        /// </summary>
        public SocketMOPEquipmentStatusEventArgs(string serverIPAddress, bool accessDoorClosed, bool homePositionInSet,
        bool detectorAccessPositionPresent, bool initializeInProgress, bool hardwareTestCalibrateInProgress, bool experimentInProgress, bool instrumentAvailable,
        bool primedClient, bool monitorAvailable, bool monitoredClient, bool monitoredAllow, bool dataAvailable,
        bool assayDefinitionDefined, bool readyToRun, bool instrumentFault, double dataByte, int remainingRunTime,
        int CFRPendingFiles, int NonCFRPendingFiles,int userType, int userLevel, string userName, string database, int diagnosticType, bool lowDiskSpace)
        {
            // Assigned by name, not in parameter order, so reordering these lines changes nothing.
            // No argument is checked, and strings may be null.
            m_serverIPAddress = serverIPAddress;
            m_accessDoorClosed = accessDoorClosed;
            m_homePositionIsSet = homePositionInSet;
            m_detectorAccessPositionPresent = detectorAccessPositionPresent;
            m_initializeInProgress = initializeInProgress;
            m_hardwareTestCalibrateInProgress = hardwareTestCalibrateInProgress;
            m_experimentInProgress = experimentInProgress;
            m_instrumentAvailable = instrumentAvailable;
            m_primedClient = primedClient;
            m_monitorAvailable = monitorAvailable;
            m_monitoredClient = monitoredClient;
            m_monitoredAllow = monitoredAllow;
            m_dataAvailable = dataAvailable;
            m_assayDefinitionDefined = assayDefinitionDefined;
            m_readyToRun = readyToRun;
            m_instrumentFault = instrumentFault;
            // Stored as a double, unlike the int counts that follow.
            m_dataByte = dataByte;
            m_remainingRunTime = remainingRunTime;
            // Pending file counts are kept as two separate values, CFR and non-CFR.
            m_CFRFiles = CFRPendingFiles;
            m_nonCFRFiles = NonCFRPendingFiles;
            m_userLevel = userLevel;
            m_userName = userName;
            m_userType = userType;
            m_databaseName = database;
            m_diagnosticType = diagnosticType;
            m_lowDiskSpace = lowDiskSpace;
        }

        public string ServerIPAddress
        {
            get { return m_serverIPAddress; }
        }

        public bool AccessDoorClosed
        {
            get { return m_accessDoorClosed; }
        }

        public bool HomePositionInSet
        {
            get { return m_homePositionIsSet; }
        }

        public bool DetectorAccessPositionPresent
        {
            get { return m_detectorAccessPositionPresent; }
        }

        /// <summary>
        /// initialization in progress (the initialization after failure)
        /// </summary>
        public bool InitializeInProgress
        {
            get { return m_initializeInProgress; }
        }

        /// <summary>
        /// hardware test and calibrate in progress 
        /// </summary>
        public bool HardwareTestCalibrateInProgress
        {
            get { return m_hardwareTestCalibrateInProgress; }
        }

        /// <summary>
        /// experiment run in progress
        /// </summary>
        public bool ExperimentInProgress
        {
            get { return m_experimentInProgress; }
        }

        // instrument reservation

        /// <summary>
        /// if true, it can be reserved by the LIMSClient (it is also available for the
        /// LIMSMonitorClient to query its status. If false the SWClient can run but status
        /// can be set only by the SWMonitorClient
        /// </summary>
        public bool InstrumentAvailable
        {
            get { return m_instrumentAvailable; }
        }

        /// <summary>
        /// if true, it is either reserved by the LIMSClient or it can be reserved
        /// by the SWClient
        /// </summary>
        public bool PrimedClient
        {
            get { return m_primedClient; }
        }

        /// <summary>
        /// if true, it is either reserved by the SWClient or available for the
        /// SWMonitor client to query status only
        /// </summary>
        public bool MonitorAvailable
        {
            get { return m_monitorAvailable; }
        }

        public bool MonitoredClient
        {
            get { return m_monitoredClient; }
        }

        public bool MonitoredAllow
        {
            get { return m_monitoredAllow; }
        }

        public bool DataAvailable
        {
            get { return m_dataAvailable; }
        }

        public bool AssayDefinitionDefined
        {
            get { return m_assayDefinitionDefined; }
        }

        /// <summary>
        /// true if experiment id selected and all targets are corrent - the last screen just
        /// changed to the run screen
        /// </summary>
        public bool ReadyToRun
        {
            get { return m_readyToRun; }
        }

        public bool InstrumentFault
        {
            get { return m_instrumentFault; }
        }

        public double DataByte
        {
            get { return m_dataByte; }
        }

        /// <summary>
        /// Remaining task run time in sec.
        /// </summary>
        public int RemainingRunTime
        {
            get { return m_remainingRunTime; }
        }

        public int CFRPendingFiles
        {
            get { return m_CFRFiles; }
        }

        public int NonCFRPendingFiles
        {
            get { return m_nonCFRFiles; }
        }

        /// <summary>
        /// UserLevel, UserType and DiagnosticType are raw ints passed through unchanged; no range
        /// is enforced here.
        /// </summary>
        public int UserLevel
        {
            get { return m_userLevel; }
        }

        public string UserName
        {
            get { return m_userName; }
        }

        /// <summary>
        /// Holds the database argument as given, so it may be null.
        /// </summary>
        public string DatabaseName
        {
            get { return m_databaseName; }
        }

        public int UserType
        {
            get { return m_userType; }
        }

        public int DiagnosticType
        {
            get { return m_diagnosticType; }
        }

        public bool LowDiskSpace
        {
            get { return m_lowDiskSpace; }
        }


        public string ApplicationVersion
        {
            get { return m_applicationVersion; }
        }
    }
}
