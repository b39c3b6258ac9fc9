/*
 * Event data for a change in assay recovery: the start flag, file size, and the timeout, file
 * error and ID mismatch flags, each read from the wrapped IAssayRecoveryChanged when accessed.
 */
using System;

namespace Agilent.AriaMx.Communication {
    public class AssayRecoveryChangedEventArgs : EventArgs {
        private IAssayRecoveryChanged _assayRecovery;

        public AssayRecoveryChangedEventArgs(IAssayRecoveryChanged assayinfo) {
            _assayRecovery = assayinfo;
        }
        public bool AssayStart {
            get {
                return _assayRecovery.AssayStart;
            }
        }

        /// <summary>
        /// Passed through unchanged as an int; no unit or range is applied in this class.
        /// </summary>
        public int AssayFileSize {
            get {
                return _assayRecovery.AssayFileSize;
            }
        }
        public bool AssayTimeout {
            get {
                return _assayRecovery.AssayTimeout;
            }
        }
        public bool AssayFileError {
            get {
                return _assayRecovery.AssayFileError;
            }
        }
        public bool AssayIDMismatch {
            get {
                return _assayRecovery.AssayIDMismatch;
            }
        }
    }
}
