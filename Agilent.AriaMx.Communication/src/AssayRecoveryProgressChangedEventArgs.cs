/*
 * Event data carrying the message size of one assay recovery progress step, read from the wrapped
 * object each time AssayMessageSize is accessed.
 */
using System;

namespace Agilent.AriaMx.Communication {
    public class AssayRecoveryProgressChangedEventArgs : EventArgs {
        private IAssayRecoveryProgressChanged _assayRecovery;

        public AssayRecoveryProgressChangedEventArgs(IAssayRecoveryProgressChanged assayinfo) {
            _assayRecovery = assayinfo;
        }

        public int AssayMessageSize {
            get {
                return _assayRecovery.AssayMessageSize;
            }
        }
    }
}
