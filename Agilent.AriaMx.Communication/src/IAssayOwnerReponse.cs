/*
 * Read-only result flags of an assay owner reply: overall success and two error conditions.
 */
namespace Agilent.AriaMx.Communication
{
    public interface IAssayOwnerReponse
    {
        #region Public Members

        bool Success { get; }
        bool AssayFileError { get; }
        bool AssayIDMismatch { get; }

        #endregion Public Members
    }
}
