namespace Agilent.AriaMx.QPCRSimulator.QPCR
{
    /// <summary>
    /// Class providing equipment status of the instrument
    /// </summary>
    public class EquipmentStatus : IEquipmentStatus
    {
        private string m_sServerIPAddress;
        private bool m_bInstrumentAvailable;
        private bool m_bDataAvailable;
        private bool m_bAccessDoorClosed;
        private bool m_bHomePosition;
        private bool m_bDetectorAccessPosition;
        private bool m_bInstrumentInitializing;
        private bool m_bExperimentInProgress;
        private bool m_bAssayDefined;
        private bool m_bReady;
        private bool m_hardwareTestCalibrateInProgress;
        private bool m_primedClient;
        private bool m_monitorAvailable;
        private bool m_monitoredClient;
        private bool m_monitoredAllow;
        private bool m_instrumentFault;
        private bool m_bCaptured;
        private bool m_bTemperatureAlarmDetected;
        private bool m_bTemperatureSensingCircuitFault;
        private bool m_bInstrumentInitFault;
        private bool m_bThermalCoolingFanFault;

		/// <summary>
		/// Get or sets the IP address of the instrument
		/// </summary>
		public string ServerIPAddress
        {
            get { return m_sServerIPAddress;  }
            set { m_sServerIPAddress = value; }
        }


		/// <summary>
		/// Gets or sets whether the instrument is available
		/// </summary>
		public bool InstrumentAvailable
        {
            get { return m_bInstrumentAvailable; }
            set { m_bInstrumentAvailable = value; }
        }

		/// <summary>
		/// Gets or sets whether instrument data is available
		/// </summary>
		public bool DataAvailable
        {
            get { return m_bDataAvailable; }
            set { m_bDataAvailable = value; }
        }
		/// <summary>
		/// Gets or sets whether the instrument's access door is closed
		/// </summary>
		public bool AccessDoorClosed
        {
            get { return m_bAccessDoorClosed; }
            set { m_bAccessDoorClosed = value; }
        }
		/// <summary>
		/// Gets or sets whether the instrument's optical head is positioned to detect plate barcode
		/// </summary>
		public bool HomePosition
        {
            get { return m_bHomePosition; }
            set {  m_bHomePosition = value; }
        }

		/// <summary>
		/// Gets or sets whether the detector access positon is selected
		/// </summary>
		public bool DetectorAccessPosition
        {
            get { return m_bDetectorAccessPosition; }
            set { m_bDetectorAccessPosition = value; }
        }
		/// <summary>
		/// Gets or sets whether instrument experiment is in progress
		/// </summary>
		public bool ExperimentInProgress
        {
            get { return m_bExperimentInProgress; }
            set { m_bExperimentInProgress = value; }
        }
		/// <summary>
		/// Gets or sets whether an assay is defined
		/// </summary>
		public bool AssayDefined
        {
            get { return m_bAssayDefined; }
            set { m_bAssayDefined = value; }
        }
		/// <summary>
		/// Gets or sets whether instrument is ready for running experiment
		/// </summary>
		public bool Ready
        {
            get { return m_bReady; }
            set { m_bReady = value; }
        }
		/// <summary>
		/// Gets or sets whether a client is primed for taking over the capture
		/// </summary>
		public bool PrimedClient
        {
            get { return m_primedClient; }
            set { m_primedClient = value; }
        }
		/// <summary>
		/// Gets or sets whether an instrument is available to be monitored by a remote client
		/// </summary>
		public bool MonitorAvailable
        {
            get { return m_monitorAvailable; }
            set { m_monitorAvailable = value; }
        }
		/// <summary>
		/// Gets or sets whether a client is monitoring an instrument
		/// </summary>
		public bool MonitoredClient
        {
            get { return m_monitoredClient; }
            set { m_monitoredClient = value; }
        }

		/// <summary>
		/// Gets or sets whether a hardware test calibration is in progress
		/// </summary>
		public bool HardwareTestCalibrateInProgress
        {
            get { return m_hardwareTestCalibrateInProgress; }
            set { m_hardwareTestCalibrateInProgress = value; }
        }
		/// <summary>
		/// Gets or sets whether an instrument has a fault
		/// </summary>
		public bool InstrumentFault
        {
            get { return m_instrumentFault; }
            set { m_instrumentFault = value; }
        }
		/// <summary>
		/// Gets or sets whether an instrument is captured by a client
		/// </summary>
		public bool Captured
        {
            get { return m_bCaptured; }
            set { m_bCaptured = value; }
        }

		/// <summary>
		/// Gets or sets whether instrument has detected temperature that is higher the the overheat temperature
		/// </summary>
		public bool TemperatureAlarmDetected
        {
            get { return m_bTemperatureAlarmDetected; }
            set { m_bTemperatureAlarmDetected = value; }
        }
		/// <summary>
		/// Gets or sets whether instrument has detected an open or shorted heat sink thermistor
		/// </summary>
		public bool TemperatureSensingCircuitFault
        {
            get { return m_bTemperatureSensingCircuitFault; }
            set { m_bTemperatureSensingCircuitFault = value; }
        }
		/// <summary>
		/// Gets or sets whether an instrument is initializing
		/// </summary>
		public bool InstrumentInitializing
        {
            get { return m_bInstrumentInitializing; }
            set { m_bInstrumentInitializing = value; }
        }
		/// <summary>
		/// Gets or sets whether an initialization fault has occured
		/// </summary>
		public bool InstrumentInitFault
        {
            get { return m_bInstrumentInitFault; }
            set { m_bInstrumentInitFault = value; }
        }
		/// <summary>
		/// Gets or sets whether the cooling fan has a fault
		/// </summary>
		public bool ThermalCoolingFanFault
        {
            get { return m_bThermalCoolingFanFault; }
            set { m_bThermalCoolingFanFault = value; }
        }
		/// <summary>
		/// Gets or sets whether or not the instrument is allowed to be monitored
		/// </summary>
		public bool MonitoredAllow
        {
            get { return m_monitoredAllow; }
            set { m_monitoredAllow = value; }
        }

		/// <summary>
		/// Constructor to set system status member variables to default values
		/// </summary>
		public EquipmentStatus()
        {
            // The empty string means no address has been assigned yet.
            m_sServerIPAddress = "";
            m_bInstrumentAvailable = true;
            m_bDataAvailable = false;
            m_bAccessDoorClosed = true;
            m_bHomePosition = true;
            m_bDetectorAccessPosition = false;
            m_bExperimentInProgress = false;
            m_bAssayDefined = false;
            // Ready starts as true while AssayDefined starts as false; the two flags are not kept
            // consistent with each other.
            m_bReady = true;
            m_hardwareTestCalibrateInProgress = false;
            m_primedClient = false;
            m_monitorAvailable = true;
            m_monitoredClient = false;
            // Monitoring is allowed and available by default, with no monitoring client attached.
            m_monitoredAllow = true;
            m_instrumentFault = false;
            m_bCaptured = false;
            m_bTemperatureAlarmDetected = false;
            m_bTemperatureSensingCircuitFault = false;
            m_bInstrumentInitializing = false;
            m_bInstrumentInitFault = false;
            m_bThermalCoolingFanFault = false;
        }


    }
}
