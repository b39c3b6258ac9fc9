/*
 * Kinds of FTP request, stored as ushort with explicit values 0 to 6.
 */
namespace Agilent.AriaMx.Communication
{
    public enum FTPRequestType : ushort
    {
        UploadExperiment = 0,
        DownloadExperiment = 1,
        UserFolder = 2,
        UserList = 3,
        ExperimentInfo = 4,
        PostRunExperimentFile = 5,
        IQTExperimentFile = 6,
    }
}
