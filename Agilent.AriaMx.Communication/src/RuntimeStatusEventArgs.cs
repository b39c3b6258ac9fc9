/*
 * Event data exposing a runtime message's thermal profile status, runtime status and two file
 * counts, read from the stored message on each access.
 */
using System;

namespace Agilent.AriaMx.Communication {
    public class RuntimeStatusEventArgs : EventArgs {
        RuntimeMessage runtimeMessage;

        public RuntimeStatusEventArgs(IRuntimeMessage runtimeMsg) {
            // The cast requires the concrete RuntimeMessage class; any other IRuntimeMessage
            // implementation throws InvalidCastException here.
            runtimeMessage = (RuntimeMessage)runtimeMsg;
        }

        public IThermalCyclingStatus ThermalProfileStatus {
            get {
                return runtimeMessage.ThermalProfileStatus;
            }
        }

        public IRuntimeStatus RuntimeStatus {
            get {
                return runtimeMessage.RuntimeStatus;
            }
        }

        public int CFRFiles {
            get {
                return runtimeMessage.CFRFiles;
            }
        }

        public int NonCFRFiles {
            get {
                return runtimeMessage.NonCFRFiles;
            }
        }
    }
}
