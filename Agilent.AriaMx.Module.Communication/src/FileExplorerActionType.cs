/*
 * Lists the file explorer actions: fetching a file list, downloading, uploading and importing an
 * experiment.
 */
namespace Agilent.AriaMx.Module.Communication
{
    public enum FileExplorerActionType
    {  
        DownloadFileList,
        DownloadFile,
        UploadFile,
        ImportCurruptExperiment
    }
}
