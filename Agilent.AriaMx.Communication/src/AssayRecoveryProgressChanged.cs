/*
 * Immutable assay-recovery progress report holding one message size, which is set in the
 * constructor and read through AssayMessageSize.
 */
namespace Agilent.AriaMx.Communication
{
    public class AssayRecoveryProgressChanged : IAssayRecoveryProgressChanged
    {
        private int _messagesize;

        public AssayRecoveryProgressChanged(int messagesize)
        {
            _messagesize = messagesize;
        }

        public int AssayMessageSize { get { return _messagesize; } }
    }
}
