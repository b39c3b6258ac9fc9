/*
 * Immutable set of five experiment fault flags, each fixed at construction and returned by a
 * read-only property.
 */
namespace Agilent.AriaMx.Communication {

    public class ExperimentErrorStatus : IExperimentErrorStatus {
        private bool bThermalProfileFault;
        private bool bMotionControlFault;
        private bool bLEDExcitationFault;
        private bool bDataRangeFault;
        private bool bFileStorageFault;

        /// <summary>
        /// Arguments are positional booleans in the order thermal, motion, LED, data range, file
        /// storage; data range comes before file storage here, unlike the property order below, so
        /// callers must match this order or the two faults swap silently.
        /// </summary>
        public ExperimentErrorStatus(bool thermalProfileFault, bool motionControlFault, bool lEDExcitationFault, bool dataRangeFault, bool fileStorageFault) {
            bThermalProfileFault = thermalProfileFault;
            bMotionControlFault = motionControlFault;
            bLEDExcitationFault = lEDExcitationFault;
            bDataRangeFault = dataRangeFault;
            bFileStorageFault = fileStorageFault;
        }

        public bool ThermalProfileFault {
            get {
                return bThermalProfileFault;
            }
        }

        public bool MotionControlFault {
            get {
                return bMotionControlFault;
            }
        }

        public bool LEDExcitationFault {
            get {
                return bLEDExcitationFault;
            }
        }

        public bool FileStorageFault {
            get {
                return bFileStorageFault;
            }
        }

        public bool DataRangeFault {
            get {
                return bDataRangeFault;
            }
        }
    }
}
