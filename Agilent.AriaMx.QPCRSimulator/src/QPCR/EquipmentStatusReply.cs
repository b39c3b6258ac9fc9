using System.Linq;

namespace Agilent.AriaMx.QPCRSimulator.QPCR
{
    /// <summary>
    /// Class contains server information for an instrument obtained from its response to an instrument availability request
    /// </summary>
    public class EquipmentStatusReply
    {
        /// <summary>
        /// Gets or sets the IP address of the instrument
        /// </summary>
        public string ServerIPAddress { get; set; }
        /// <summary>
        /// Gets or sets whether the instrument is available
        /// </summary>
        public bool InstrumentAvailable { get; set; }
        /// <summary>
        /// Gets or sets whether instrument data is available
        /// </summary>
        public bool DataAvailable { get; set; }
        /// <summary>
        /// Gets or sets whether the instrument's access door is closed
        /// </summary>
        public bool AccessDoorClosed { get; set; }
        /// <summary>
        /// Gets or sets whether the instrument's optical head is positioned to detect plate barcode
        /// </summary>
        public bool HomePosition { get; set; }
        /// <summary>
        /// Gets or sets whether the detector access positon is selected
        /// </summary>
        public bool DetectorAccessPosition { get; set; }
        /// <summary>
        /// Gets or sets whether an instrument is initializing
        /// </summary>
        public bool InstrumentInitializing { get; set; }
        /// <summary>
        /// Gets or sets whether instrument experiment is in progress
        /// </summary>
        public bool ExperimentInProgress { get; set; }
        /// <summary>
        /// Gets or sets whether an assay is defined
        /// </summary>
        public bool AssayDefinition { get; set; }
        /// <summary>
        /// Gets or sets whether instrument is ready for running experiment
        /// </summary>
        public bool ReadyToRun { get; set; }
        /// <summary>
        /// Gets or sets whether an instrument is captured by a client
        /// </summary>
        public bool CapturedClient { get; set; }
        /// <summary>
        /// Gets or sets whether an initialization fault has occured
        /// </summary>
        public bool InstrumentInitFault { get; set; }
        /// <summary>
        /// Gets or sets whether the cooling fan has a fault
        /// </summary>
        public bool ThermalCoolingFanFault { get; set; }
        /// <summary>
        /// Gets or sets whether instrument has detected temperature that is higher the the overheat temperature
        /// </summary>
        public bool TemperatureAlarmSensed { get; set; }
        /// <summary>
        /// Gets or sets whether instrument has detected an open or shorted heat sink thermistor
        /// </summary>
        public bool TemperatureSensingCircuitFault { get; set; }
        /// <summary>
        /// Gets or sets whether a hardware test calibration is in progress
        /// </summary>
        public bool HardwareTestCalibrateInProgress { get; set; }
        /// <summary>
        /// Gets or sets whether a client is primed for taking over the capture
        /// </summary>
        public bool PrimedClient { get; set; }
        /// <summary>
        /// Gets or sets whether an instrument is available to be monitored by a remote client
        /// </summary>
        public bool MonitorAvailable { get; set; }
        /// <summary>
        /// Gets or sets whether a client is monitoring an instrument
        /// </summary>
        public bool MonitoredClient { get; set; }
        /// <summary>
        /// Gets or sets whether an instrument has a fault
        /// </summary>
        public bool InstrumentFault { get; set; }
        /// <summary>
        /// Gets or sets the remaining time in seconds before the run completes
        /// </summary>
        public int RemainingRunTime { get; set; }
        /// <summary>
        /// Gets or sets the number of CFR pending files on the instrument
        /// </summary>
        public int CFRPendingFiles { get; set; }
        /// <summary>
        /// Gets or sets the number of Non CFR pending files on the instrument
        /// </summary>
        public int NonCFRPendingFiles { get; set; }
        /// <summary>
        /// Gets or sets whether or not the instrument is allowed to be monitored
        /// </summary>
        public bool MonitoredAllow { get; set; }

        public string DatabaseName { get; set; }

        public string UserName { get; set; }

        public int UserType { get; set; }

        public int UserLevel { get; set; }
    }
}
