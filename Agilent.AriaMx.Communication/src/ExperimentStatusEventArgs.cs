/*
 * Event data that hands handlers the IExperimentStatus it was built with, unchanged, so a run
 * status set on that object later is seen through this property.
 */
using System;

namespace Agilent.AriaMx.Communication {
    public class ExperimentStatusEventArgs : EventArgs {
        IExperimentStatus experimentStatus;

        public ExperimentStatusEventArgs(IExperimentStatus experimentStatus) {
            this.experimentStatus = experimentStatus;
        }

        public IExperimentStatus ExperimentStatus {
            get {
                return experimentStatus;
            }
        }
    }
}
