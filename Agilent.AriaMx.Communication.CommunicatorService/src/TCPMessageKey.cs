namespace Agilent.AriaMx.Communication.CommunicatorService
{
    /// <summary>
    /// Key of a TCP response: the request code (low four bits) that the instrument answers.
    /// The responses to these keys carry packed parameters.
    /// </summary>
    public enum TCPMessageKey
    {
        GetDyeConfiguration,
        UploadResultsSuccessful,
        UploadConfigurationSuccessful,
        DownloadAssayDefinitionSuccessful,
        UploadRunSummarySuccessful,
        UploadExpDataSegmentSuccessful,
        UploadMeltCurveSuccessful,
        GetFileListSuccessful,
        GetFileListDone
    }
}
