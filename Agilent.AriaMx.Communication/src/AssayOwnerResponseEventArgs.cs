/*
 * Event data that exposes an assay owner reply's Success, AssayFileError and AssayIDMismatch
 * flags, read from the wrapped response on every access instead of copied.
 */
using System;

namespace Agilent.AriaMx.Communication {
    public class AssayOwnerResponseEventArgs : EventArgs {
        private IAssayOwnerReponse _assayOwner;

        /// <summary>
        /// A null argument is accepted here; each property read then throws NullReferenceException.
        /// </summary>
        public AssayOwnerResponseEventArgs(IAssayOwnerReponse assayowner) {
            _assayOwner = assayowner;
        }
        public bool Success {
            get {
                return _assayOwner.Success;
            }
        }
        public bool AssayFileError {
            get {
                return _assayOwner.AssayFileError;
            }
        }
        public bool AssayIDMismatch {
            get {
                return _assayOwner.AssayIDMismatch;
            }
        }
    }
}
