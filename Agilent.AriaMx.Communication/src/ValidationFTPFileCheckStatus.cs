namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// File status of an FTP file status reply to a validation check (FileValid: not validated yet).
    /// </summary>
    public enum ValidationFTPFileCheckStatus
    {
        FileValid = 0,
        FileValidated = 1,
        FilenameTooLong = 2,
        InvalidUserName = 3
    }
}
