/*
 * Read-only flags and a file size reported when assay recovery changes: start, abort, timeout and
 * two error conditions.
 */
namespace Agilent.AriaMx.Communication
{
    public interface IAssayRecoveryChanged
    {
        #region Public Members

        bool AssayStart { get; }
        int AssayFileSize { get; }
        bool AssayAbort { get; }
        bool AssayTimeout { get; }
        bool AssayFileError { get; }
        bool AssayIDMismatch { get; }

        #endregion Public Members
    }
}
