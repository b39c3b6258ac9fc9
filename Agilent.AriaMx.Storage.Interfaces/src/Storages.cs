namespace Agilent.AriaMx.Storage
{
    /// <summary>
    /// Storage option to specify how to treat the passed in object.
    /// Passed in objects can either be normal experiment objects
    /// or object that is for experiment-templates object.
    /// </summary>
    public enum StorageOption
    {
        /// <summary>
        /// Specify object should be stored as an experiment object.
        /// </summary>
        Experiment,

        /// <summary>
        /// Specify object should be stored as an experiment-template object.
        /// </summary>
        Template,

        /// <summary>
        /// Specify the recently used list keeps both the file and its assay id.
        /// </summary>
        BOTH
    }

  

    /// <summary>
    /// Keep track of the Instrument information that comes with the instrument independent
    /// of all the partial save/load except the StorageOption.All.
    /// </summary>
    public enum StorageSource
    {
        /// <summary>
        /// Source of the PC.
        /// </summary>
        PC,
        /// <summary>
        /// Source of the Instrument.
        /// </summary>
        Instrument
    }


    /// <summary>
    /// Indicates the user config option.
    /// </summary>
    public enum StorageUserConfigOption
    {
        /// <summary>
        /// Indicates the user config option is Open File.
        /// </summary>
        OpenFile,

        /// <summary>
        /// Indicates the user config option is Report template.
        /// </summary>
        ReportTemplate,

        /// <summary>
        /// Indicates the user config option is Added Instrument.
        /// </summary>
        AddedInstrument,

        /// <summary>
        /// Indicates the user config option is Optic Config Filter Set.
        /// </summary>
        OpticConfigFilterSet,

        /// <summary>
        /// Indicates the user config option is Prefer Dialog Setting.
        /// </summary>
        PreferDialogSetting
    }


    /// <summary>
    /// Implemented by StorageServices to handle different part of the experiment
    /// information.
    /// </summary>
    public enum StoragePart
    {
        /// <summary>
        /// Saves or Loads the plate setup info.
        /// </summary>
        PlateSetup,
        /// <summary>
        /// Saves or Loads the thermal profile info.
        /// </summary>
        ThermalProfile,
        /// <summary>
        /// Saves or Loads the analysis info.
        /// </summary>
        Analysis,
        /// <summary>
        /// Saves or loads the instrument (calculated) info.
        /// </summary>
        Instrument,
        /// <summary>
        /// Saves or loads all the information.
        /// </summary>
        All,

        /// <summary>
        /// Saves or Loads notes info.
        /// </summary>       
        Notes,

        /// <summary>
        /// Saves or Loads protocol info.
        /// </summary>   
        ProtocolInfo,

        /// <summary>
        /// Saves or Loads Experiment info.
        /// </summary>  
        ExperimentInfo,

        /// <summary>
        /// loads or saves HRM calibration Plate Data
        /// </summary>  
        HRMCalibrationPlateData
    }
}
