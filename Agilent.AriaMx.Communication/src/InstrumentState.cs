namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// Instrument Running State for Connect/Disconnect/Capture/Release/Monitor/Experiment etc.
    /// An instrument in following scenario
    /// 1. Connect but not Captured - It's open for discovery, and good for listening the broadcast from instrument for other user captured instrument.
    /// 2. Captured but not Monitoring - This mean, other instrument will be informed via broadcast mechanism about it's being captured. It's good for doing config and user stuffs.
    /// 3. Monitoring - Active for monitoring exp running, and falsh file downloads for post run analysis.
    /// 4. Release - Revert from case 2, back to connect status.
    /// 5. Disconect - Revert from case 1, back to discover status, which mean it will remove from any network activities.
    /// </summary>
    public enum InstrumentState
    {
        /// <summary>
        /// Return based on the state of instrument: No
        /// </summary>
        No = 0,

        /// <summary>
        /// Return based on the state of instrument: Yes
        /// </summary>
        Yes = 1,

        /// <summary>
        /// Return based on the state of instrument: Pending
        /// </summary>
        Pending = 2,

        /// <summary>
        /// Return based on the state of instrument: Timedout
        /// </summary>
        TimedOut = 3,

        /// <summary>
        /// Return based on the state of instrument: Unavailable
        /// </summary>
        Unavailable,

        /// <summary>
        /// Return based on the state of instrument: LostConnection
        /// </summary>
        LostConnection,

        /// <summary>
        /// Access Door is opened.
        /// </summary>
        DoorOpened,

        /// <summary>
        /// Failed in Homeposition
        /// </summary>
        HomePositionFailed,

        /// <summary>
        /// Failed in Detector Access
        /// </summary>
        DetectorAccessFailed,

        /// <summary>
        /// Failed in ready to run.
        /// </summary>
        ReadyToRunFailed,

        /// <summary>
        /// Experiment Definition error.<br/>
        /// This is a general error for startrun.<br/>
        /// Case : There is bug in our PC software used to crash if empty or no sample string is been sent to instrument.<br/>
        /// To overcome this, we implement new flag at instrument, which will return this specific error, after we catch the error. 
        /// </summary>
        ExperimentDefinitionError,

        /// <summary>
        /// Initialize is in progress.
        /// </summary>
        InitializeInProgress,

        /// <summary>
        /// Plate type of the experiment is incompitible with the instrument.<br/>
        /// Entire process of Experiment setup is need to be aborted.
        /// </summary>
        PlateTypeMismatch,

        /// <summary>
        /// Optic configuration mismatch.<br/>
        /// Entire process of Experiment setup is need to be aborted.
        /// </summary>
        OpticConfigurationMismatch,

        /// <summary>
        /// Send experiment configuration failed.
        /// </summary>
        SendConfigurationError,

        /// <summary>
        /// Failed in concern FTP enable/disable process.
        /// </summary>
        FTPEnableError,

        /// <summary>
        /// There is no file at instrument sent back from instrument.
        /// </summary>
        FTPFileError,

        /// <summary>
        /// FTP file access is not granted.
        /// </summary>
        FTPAccessDeny,

        /// <summary>
        /// Experiment has aborted from PC.
        /// </summary>
        ExperimentAbortedFromPC,

        /// <summary>
        /// Experiment has aborted from instrument itself.<br/>
        /// This mean that user aborted when saving is about to run - It's still in the process of Pre-Condition/Prime.<br/>
        /// Software flow on Prime mode is an automatic transition from Prime into Run, which make this scenario only happen at the transition.
        /// </summary>
        ExperimentAbortedFromInstrument,

        /// <summary>
        /// Experiment was completed.
        /// </summary>
        ExperimentCompleted,

        /// <summary>
        /// Experiment has been canceled on Prime from PC.
        /// </summary>
        ExperimentCancelPrimeFromPC,

        /// <summary>
        /// Experiment has been canceled on Prime from Instrument.<br/>
        /// This will revert back to Connect status.
        /// </summary>
        ExperimentCancelPrimeFromInstrument,

        /// <summary>
        /// Experiment had stops by a fatal error due to either CRITICAL_ERROR or 10 observation failures.
        /// </summary>
        ExperimentStopByError,

        /// <summary>
        /// User login failed due to invalid password.
        /// </summary>
        InvalidPassword,

        /// <summary>
        /// User login failed due to invalid user name.
        /// </summary>
        InvalidUserName,

        /// <summary>
        /// Failed to download the file from instrument.
        /// </summary>
        FailedToDownloadFile,

        /// <summary>
        /// Download file not exists in the specified path.
        /// </summary>
        DownloadFileNotExists,

        /// <summary>
        /// Experiment file not exist in the specified location.
        /// </summary>
        ExperimentFileNotExists,

        /// <summary>
        /// Failed to delate file.
        /// </summary>
        FailedToDeleteFile,

        /// <summary>
        /// File exists.
        /// </summary>
        FileExists,

        /// <summary>
        /// FTP file status is Ok.
        /// </summary>
        FTPFileOk,

        /// <summary>
        /// FTP file is opened for editing.
        /// </summary>
        FTPFileOpened,

        /// <summary>
        /// FTP file is being saved.
        /// </summary>
        FTPFileSavingInProgress,

        /// <summary>
        /// FTP file is being running
        /// </summary>
        FTPFileRunning,

        /// <summary>
        /// Experiment is paused.
        /// </summary>
        ExperimentPaused,

        /// <summary>
        /// Filename is too long. maximum of 260 characters.
        /// </summary>
        FileNameTooLong     = 36,

       /// <summary>
       /// If the command is received while the instrument 
       /// is running the runtime diagnostics, the instrument will 
       /// terminate the runtime diagnostics and respond that 
       /// an error occurred.
       /// </summary>
        Error               = 37,
        /// <summary>
        /// This is the response from the 
        /// instrument stating that runtime diagnostics have been 
        /// stopped by the stop command.
        /// </summary>
        StopByForceCancel   = 38,
        /// <summary>
        /// There is not enough disk space
        /// on this computer to capture this instrument. Free up
        /// some disk space and try again.
        /// </summary>
        Capture_LowDiskSpace = 39,
        /// <summary>
        /// User type does not exist
        /// </summary>
        Capture_UserType_NotExist = 40,
        /// <summary>
        /// User folder does not exist
        /// </summary>
        Capture_UserFolder_NotExist = 41,
        /// <summary>
        /// Instrument is not available to be captured. Instrument is in
        /// a preliminary state.
        /// </summary>
        Capture_Unavailable,
        /// <summary>
        /// The instrument is available to be captured by a client. The
        /// USERNAME variable will be filled with the username of the
        /// client owning the instrument if any
        /// </summary>
        Capture_Available,
        /// <summary>
        /// The instrument has been captured by the client but the client is
        /// not the owner of the capture. The USERNAME variable will be
        /// filled with the username of the client owning the instrument.
        /// </summary>
        Capture_NotOwner,
        /// <summary>
        /// The instrument is in the 
        /// middle of running a diagnostic.
        /// </summary>
        Capture_Diagnostic,
        /// <summary>
        /// There is not enough disk space
        /// on this computer to monitor this instrument. Free up
        /// some disk space and try again.
        /// </summary>
        Monitor_LowDiskSpace = 46,
        /// <summary>
        /// User type does not exist
        /// </summary>
        Monitor_UserType_NotExist = 47,
        /// <summary>
        /// User folder does not exist
        /// </summary>
        Monitor_UserFolder_NotExist = 48,
        /// <summary>
        /// Instrument is not available to be monitored. Instrument is in
        /// a preliminary state.
        /// </summary>
        Monitor_Unavailable = 49,
        /// <summary>
        /// The instrument is available to be monitored by a client. The
        /// USERNAME variable will be filled with the username of the
        /// client owning the instrument if any
        /// </summary>
        Monitor_Available = 50,
        /// <summary>
        /// The instrument has been monitory by the client but the client is
        /// not the owner of the monitor. The USERNAME variable will be
        /// filled with the username of the client owning the instrument.
        /// </summary>
        Monitor_NotOwner = 51,
        /// <summary>
        /// The instrument is in the 
        /// middle of running a diagnostic.
        /// </summary>
        Monitor_Diagnostic = 52,
        /// <summary>
        /// A release of the instrument by the client owner was successful.
        /// </summary>
        Release_Available = 53,

        /// <summary>
        /// Instrument currently running diagnostics.
        /// </summary>
        Running_Diagnostic = 54,

        /// <summary>
        /// FTP file access deny for downloading
        /// </summary>
        FTPFile_Access_Deny_Download = 55,

        /// <summary>
        /// Cannot delet file at local directory
        /// </summary>
        Local_Cannot_Delete_File = 56,

        /// <summary>
        /// Invalid Packet Received
        /// </summary>
        Invalid_Packet_Received = 57,

        // The values below come from the result states of the Connector API.
        /// <summary>
        /// different request from different users
        /// </summary>
        DifferentClientRequest,

        /// <summary>
        /// Temperature is high.
        /// </summary>
        TemperatureHigh,

        /// <summary>
        /// qPCR Door is Open.
        /// </summary>
        DoorOpen,

        /// <summary>
        /// Starting is in Progress.
        /// </summary>
        StartingInProgress,

        /// <summary>
        /// Hardware is not detected.
        /// </summary>
        HardwareNotDetected,

        /// <summary>
        /// Instrument is loading firmware
        /// </summary>
        FirmwareLoading,

        /// <summary>
        /// Instrument receive an invalid experiment file.
        /// </summary>
        ExperimentError,

        /// <summary>
        /// During Connection if instrument have other client
        /// </summary>
        OtherClient,

        ///<summary>
        /// DyeCalibration Not Capable
        ///</summary> 
        DyeCalibrationNotCapable,

        ///<summary>
        /// IncompatibleFirmware
        /// </summary>
        IncompatibleFirmware,

        /// <summary>
        /// Run is aborted due to fatal failures in  Instrument after Start Run
        /// </summary>
        Aborted,

        /// <summary>
        /// Instrument stoped due to error during thermal profile execution
        /// </summary>
        ThermalProfilePauseRunTime,

        /// <summary>
        /// Instrument stoped due to error
        /// </summary>
        InstrumentPauseRunTime,

        /// <summary>
        /// Instrument successfully paused
        /// </summary>
        Paused,

        /// <summary>
        /// Instrument successfully resumed
        /// </summary>
        Resumed,

        /// <summary>
        /// Instrument successfully Initliized
        /// </summary>
        Intialized,

        /// <summary>
        /// The Instrument failed to send the specified part of the specified file  
        /// </summary>
        FailToUpload,

        /// <summary>
        /// The Instrument failed to recieve the specified part of the specificed file
        /// </summary>
        FailToDownload,

        /// <summary>
        /// Maximum upload file size exceeds
        /// </summary>
        UploadFileSizeExceeded,

        /// <summary>
        /// Upload File doesn't exists
        /// </summary>
        UploadFileDoestNotExists,

        /// <summary>
        /// Invalid experiment file
        /// </summary>
        InvalidExperimentFile,

        /// <summary>
        /// Specified file has been successfully transferred to instrument
        /// </summary>
        UploadDone,
        
        /// <summary>
        /// Specified file has been successfully transferred to drive
        /// </summary>
        DownloadDone,

        /// <summary>
        /// The instrument failed to Download or upload File will be overwrite any existing file
        /// </summary>
        FileAlreadyExists,

        /// <summary>
        /// Instrument
        /// </summary>
        ProtocolError,

        /// <summary>
        /// No instrument wih ip address found
        /// </summary>
        InstrumentNotFound,

        /// <summary>
        /// Run-control and instrument-busy results follow.
        /// </summary>
        StartPauseRun,
        AbortPausedRun,
        PausePauseError,
        DuplicateRunningError,
        InstrumentBusy,
        QueryTraceTimedOut,
        InstrumentAborted,
        InstrumentCompleted,
        //Dye related Status codes
        MinStrengthRequired,
        RefIsNotSet,
        SignalStrengthError,
        NotDetected,
        NoTimeRemain,
        JunkSolution,
        //Addition for DyeCalibration
        ROIViewDataMatch,
        ROIViewDataNotMatch,

        //QTrace issues,
        FilmePositionError,

        //Instrument used disk storage is greater than 98%
        LowDiskSpace,

        //Maximum 50GB of experiment data storage is reached, disk free space is greater than 3GB
        ExperimentStorageFull,

        //The experiment file is corrupted
        ExperimentFileCorrupted,

        //Thermal profile verification error
        ThermalVerificationError,
		
        //Thermal profile is not compatible with instrument
        InstrumentHardwareNotCompatible,

        //Firmware is not compatible with this software version
        FirmwareIsNotCompatible,
        WaitForExternalEjectButtonPress,
        //this is not actual error, just a sign for us to know that tube loaded positions have matched with this run
        //Thus, the GUI can run successfully
        TubeMatched,
        
        //IQT status
        IQT_ForceAbort,
        /// <summary>
        /// IQT results mirror the IIQTStatus flags.
        /// </summary>
        IQT_NormalAbort,
        IQT_GoodStarting,
        IQT_BadStarting,
        IQT_PartiallyGood,
        IQT_RampTimeout,
        IQT_UnloadSuccess,
        IQT_UnloadFailure,
        IQT_RampingProgress,
        IQT_FileTransfer,
        IQT_FileError,

        /// <summary>
        /// A reply could not be read although the instrument is still connected.
        /// </summary>
        ParseError,

        /// <summary>
        /// Starting value of the capture and monitor states, before any request.
        /// </summary>
        Started,

        /// <summary>
        /// Starting value of the assay recovery state: no recovery is pending.
        /// </summary>
        Complete,

        /// <summary>
        /// File-explorer and login results the module reports (016).
        /// </summary>
        CopyDeleteFileFail,
        FileBusy,
        FTPConnectionFail,
        FTPTransferFileLocking,
        FolderBackupFailed,
        FTPDeleteTemplateFileFail,
        Uninitialized,

        /// <summary>
        /// Start-of-run results the plate-run screen reports (036).
        /// </summary>
        Loading,
        CouldnotCreateExperimentFile,
        Exception,
        UnableRunExperiment
    }
}
