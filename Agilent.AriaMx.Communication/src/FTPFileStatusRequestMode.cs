/*
 * Selects which check a file-status request asks for: existence, in-use or validation.
 */
namespace Agilent.AriaMx.Communication
{
    public enum FTPFileStatusRequestMode
    {
        FileExistanceCheck = 0,
        FileInUsedCheck = 1,
        ValidationCheck = 2,
    }
}
