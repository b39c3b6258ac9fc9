/*
 * Immutable result of an assay-ownership request: the constructor stores three flags once, and
 * get-only properties expose them, so a response cannot change after it is built.
 */
namespace Agilent.AriaMx.Communication
{
    public class AssayOwnerResponse : IAssayOwnerReponse
    {
        private bool _assayOwner;
        private bool _fileError;
        private bool _idMismatch;

        public AssayOwnerResponse(bool success, bool fileerror, bool idmismatch)
        {
            // The constructor's success argument is what Success returns.
            _assayOwner = success;
            _fileError = fileerror;
            _idMismatch = idmismatch;
        }

        public bool Success{ get { return _assayOwner; } }
        public bool AssayFileError { get { return _fileError; } }
        public bool AssayIDMismatch { get { return _idMismatch; } }
    }
}
