/*
 * Outcome codes of an FTP file request, with explicit values 0 to 5.
 */
namespace Agilent.AriaMx.Communication
{
    public enum FTPRequestStatus
    {
        Error = 0,
        FileNotExists = 1,
        Success = 2,
        FileInUse = 3,
        AccessPermissionDeny = 4,
        FileCannotBeReplace = 5
    }
}
