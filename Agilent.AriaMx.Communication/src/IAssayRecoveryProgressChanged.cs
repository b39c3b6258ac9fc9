/*
 * Exposes one read-only message size for an assay recovery progress update.
 */
namespace Agilent.AriaMx.Communication
{
    public interface IAssayRecoveryProgressChanged
    {
        #region Public members

        int AssayMessageSize { get; }

        #endregion Public members
    }
}
