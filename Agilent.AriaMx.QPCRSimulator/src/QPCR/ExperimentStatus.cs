/*
 * Mutable status record for an experiment run: a run state, several fault flags, pause and
 * acquisition flags, and a nested thermal-cycling status. Every property is a plain get/set over
 * its field with no checks or side effects, so keeping flags consistent, such as Paused versus
 * PauseRunCommanded, is left to whoever sets them.
 */
namespace Agilent.AriaMx.QPCRSimulator.QPCR
{
    public class ExperimentStatus : IExperimentStatus
    {
        private ExperimentRunStatus _RunStatus;
        private bool _ThermalProfileFault;
        private bool _MotionCtrlFault;
        private bool _LEDFault;
        private bool _DataRangeFault;
        private bool _FileStorageFault;
        private bool _AcquiringData;
        private bool _PausedCommanded;
        private bool _PreRunWait;
        private bool _Paused;
        private IThermalCyclingStatus _ThermalCyclingStatus;

        public ExperimentRunStatus RunStatus { get { return _RunStatus; } set { _RunStatus = value; } }
        public bool ThermalProfileFault { get { return _ThermalProfileFault; } set { _ThermalProfileFault = value; } }
        public bool MotionControlFault { get { return _MotionCtrlFault; } set { _MotionCtrlFault = value; } }
        public bool LEDFault { get { return _LEDFault; } set { _LEDFault = value; } }
        public bool DataRangeFault { get { return _DataRangeFault; } set { _DataRangeFault = value; } }
        public bool FileStorageFault { get { return _FileStorageFault; } set { _FileStorageFault = value; } }
        public bool AcquiringData { get { return _AcquiringData; } set { _AcquiringData = value; } }
        public bool PauseRunCommanded { get { return _PausedCommanded; } set { _PausedCommanded = value; } }
        public bool PreRunWaiting { get { return _PreRunWait; } set { _PreRunWait = value; } }
        public bool Paused { get { return _Paused; } set { _Paused = value; } }
        public IThermalCyclingStatus ThermalCyclingStatus { get { return _ThermalCyclingStatus; } set { _ThermalCyclingStatus = value; } }

        public ExperimentStatus()
        {
            // A new instance starts Idle with every fault and activity flag false.
            _RunStatus = ExperimentRunStatus.Idle;
            _ThermalProfileFault = false;
            _MotionCtrlFault = false;
            _LEDFault = false;
            _DataRangeFault = false;
            _FileStorageFault = false;
            _AcquiringData = false;
            _PausedCommanded = false;
            _Paused = false;
            _PreRunWait = false;
            // Each instance gets its own ThermalCyclingStatus, so the property is non-null until a
            // caller assigns null. The setter stores whatever reference it is given, so two
            // statuses can end up sharing one object.
            _ThermalCyclingStatus = new ThermalCyclingStatus();
        }
    }
}
