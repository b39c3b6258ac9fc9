namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// TCP Request Type
    /// </summary>
    public enum TCPRequestType : ushort
    {
        /// <summary>
        /// Values are sent as ushort on the wire, so the order of members defines their codes; add
        /// new ones only at the end.
        /// </summary>
        UploadExperiment = 0,   // Upload Experiment.
        DownloadExperiment,     // Download experiment.
        UserFolder,             // User folder.
        UserList,               // User list.
        ExperimentInfo,         // Experiment Status information
        PostRunExperimentFile,  // Post run rxp file request
        IQTExperimentFile,      // IQT Experiment file
        Delete,                 // Delete file
        Download,               // Download file
        Upload                  // Upload file
    }
}
