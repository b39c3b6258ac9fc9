using System;
using System.Linq;

namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// A state that is return as a result of a call to Connector API 
    /// </summary>
    public enum InstrumentState
    {
        /// <summary>
        /// Response action is performed
        /// </summary>
        Yes,

        /// <summary>
        /// Request Action is not performed
        /// </summary>
        No,

        /// <summary>
        /// FTP enable for Upload, Download, Instrument User list and File deletion
        /// </summary>
        FTPEnableError,

        /// <summary>
        /// different request from different users
        /// </summary>
        DifferentClientRequest,

        /// <summary>
        /// Operation performed on a device driver long reset or power off.
        /// </summary>
        Error,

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
        /// Instrument timed out during request action
        /// </summary>
        TimedOut,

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
        /// <summary>
        /// Invalid_Packet_Received is returned when the instrument reports success but sends no
        /// data. SendAndWait retries on it.
        /// </summary>
        WaitForExternalEjectButtonPress,
        Invalid_Packet_Received,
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
        IQT_FileError
    }
}
