namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// File status of an FTP file status reply to a download check.
    /// </summary>
    public enum DownloadFTPFileStatus
    {
        FileValid = 0,
        FileOpened = 1,
        FileRunning = 2,
        FileSaving = 3,
        NotExisted = 4
    }
}
