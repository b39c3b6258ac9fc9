/*
 * Immutable snapshot of an assay-recovery state change. It holds a start flag, a file size, and
 * abort, timeout, file-error and ID-mismatch flags, all set once by the constructor and read back
 * through get-only properties.
 */
namespace Agilent.AriaMx.Communication
{
    public class AssayRecoveryChanged : IAssayRecoveryChanged
    {
        private bool _start;
        private int _filesize;
        private bool _abort;
        private bool _timeOut;
        private bool _fileError;
        private bool _idMismatch;

        public AssayRecoveryChanged(bool start, int filesize, bool abort, bool timeout, bool fileerror, bool idmismatch)
        {
            _start = start;
            // The size is stored as given, with no check that it is non-negative or consistent
            // with the start flag.
            _filesize = filesize;
            _abort = abort;
            _timeOut = timeout;
            _fileError = fileerror;
            _idMismatch = idmismatch;
        }

        public bool AssayStart { get { return _start; } }
        public int AssayFileSize { get { return _filesize; } }
        public bool AssayAbort { get { return _abort; } }
        public bool AssayTimeout { get { return _timeOut; } }
        public bool AssayFileError { get { return _fileError; } }
        public bool AssayIDMismatch { get { return _idMismatch; } }
    }
}
