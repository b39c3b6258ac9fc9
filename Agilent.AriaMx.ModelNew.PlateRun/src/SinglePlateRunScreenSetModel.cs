using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using Agilent.AriaMx.Communication;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.PlateRunData;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;

namespace Agilent.AriaMx.ModelNew.PlateRun
{
    /// <summary>
    /// interface to handle all our current models; plate setup, run, thermal profile setup, raw data, etc.
    /// </summary>
    public interface IPlateRunScreenSetModel
    {
        /// <summary>
        /// get/set the object that holds our plate setup information
        /// </summary>
        PlateSetupScreenModel PlateSetupScreenModel { get; set; }
        /// <summary>
        /// get/set the object that holds our thermal profile setup information
        /// </summary>
        ThermalProfileSetupScreenModel ThermalProfileSetupScreenModel { get; }
        /// <summary>
        /// get/set the object that holds our plate run information
        /// </summary>
        IPlateRunInstrumentData PlateRunInstrumentData { get; }
        /// <summary>
        /// get/set the object that holds our raw data information
        /// </summary>
        AnalysisSettings AnalysisScreenModel { get; }
        /// <summary>
        /// get/set the current protocol type
        /// </summary>
        ProtocolType CurrentProtocolType { get; set; }
        /// <summary>
        /// get/set the original protocol type
        /// </summary>
        ProtocolType OriginalProtocolType { get; set; }
        /// <summary>
        /// Ger the Specific Well Type of the Wells that will be used for the Experiment
        /// Internal Control Standard n LQC per thesis  
        /// </summary>
        SpecificWellType SpecificWellType { get; set; }
        /// <summary>
        /// get the socket handler pointer to talk to the instrument
        /// </summary>
        ISocketService InstrumentConnector { get; }
        /// <summary>
        /// interface to Name
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// interface to Note
        /// </summary>
        string Note { get; set; }
        /// <summary>
        /// interface to experiment key
        /// </summary>
        string ExperimentKey { get; set; }
    }

    /// <summary>
    /// enum to handle our major screen definitions
    /// </summary>
    public enum MajorScreen
    {
        PlateSetup = 0,
        ThermalProfileSetup = 1,
        Run = 2,
        RawData = 3,
        Analysis = 4,
        Graphic = 5,
        GenerateReport = 6,
        ExportData = 7,
        None = 8,
        ExperimentScreen = 9,
        Unknown,
        Analysis_AnalysisCriteria,
        ExportData_Results,
        Instrument_PlateSetup,
        Instrument_ThermalProfile,
        Run_Status,
        Analysis_GraphicalDisplays,
        GenerateReport_Results,
        Run_RawDataPlots,
        OpticalSetup
    };

    /// <summary>
    /// enum to handle our storage location
    /// </summary>
    public enum StorageSource
    {
        PC,
        Instrument
    }

    public enum PlateRunState
    {
        Started,
        Paused,
        Idle,
        NotReadyToRun,
        Holding,
        Completed,
        Saving,
        Stopped,
        NotStarted,
        PostRun,
        Failure,
        QueuedForRun,
        Aborted,
        Cancelled,
        Normal,
        NotRunning,
        Aborting,
        QualificationTest,
        Resumed,
        /// <summary>
        /// A finished run whose results are being computed anew from its data.
        /// </summary>
        NewAnalyzed
    }

    public enum SpecificWellType
    {
        None = 0,
        Standard = 1,
        Calibrator = 2,
        AlleleMixed = 3,
        NO_RT = 4,
        UserDefined = 5,
        Unknown
    }

    /// <summary>
    /// One experiment's plate layout, thermal profile, run data, analysis settings and protocol
    /// info. Layout grid-size changes are forwarded into the run data, and only the note text takes
    /// part in its own XML serialization.
    /// </summary>
    public class SinglePlateRunScreenSetModel : IPlateRunScreenSetModel, IDisposable, IXmlSerializable
    {
        public const string NOTEFILENAME = "Notes.xml";
        public const string EXPERIMENTNOTE_KEY = "ExperimentNote";

        #region "PlateSetup Object"

        private PlateSetupScreenModel m_plateSetupScreenModel;

        #endregion "PlateSetup Object"

        #region "Thermal Profile Setup Object"

        private ThermalProfileSetupScreenModel m_thermalProfileSetupScreenModel;

        #endregion "Thermal Profile Setup Object"

        #region "Plate Run Object"

        private IPlateRunInstrumentData m_plateRunInstrumentData;

        #endregion "Plate Run Object"

        #region "Raw Data Object"

        private AnalysisSettings m_analysisScreenModel;

        #endregion "Raw Data Object"

        #region "Socket Object"

        private ISocketService m_instrumentSocket;

        #endregion "Socket Object"

        #region "Protocol Type"

        private ProtocolInfo m_currentProtocol;
        private ProtocolInfo m_originalProtocol;

        #endregion "Protocol Type"

        #region ExperimentInfo

        private ExperimentInfo m_experimentInfo;

        #endregion

        #region File Section

        // A new plate has not been run.
        private PlateRunState m_currentPlateRunState = PlateRunState.NotStarted;

        private string m_name;
        private string m_note;
        private string m_experimentKey;
        private string m_fullPath;
        private bool m_largeFileSize;

        #endregion "File Section"

        #region Constructors

        /// <summary>
        /// Constructor to default
        /// </summary>
        public SinglePlateRunScreenSetModel(): this(new PlateSetupScreenModel(), new ThermalProfileSetupScreenModel())

        {
            if ((m_plateSetupScreenModel != null) && (m_plateRunInstrumentData != null))
            {
                m_plateSetupScreenModel.PlateProtocol.ElementChanged -= PlateProtocol_ElementChanged;
                m_plateSetupScreenModel.PlateProtocol.ElementChanged += PlateProtocol_ElementChanged;
            }
        }

        /// <summary>
        /// Constructor to setup default protocol type
        /// </summary>
        public SinglePlateRunScreenSetModel(IPlateSetupScreenModel plateSetupScreenModel, ThermalProfileSetupScreenModel thermalProfileSetupScreenModel)
        {
            m_instrumentSocket = InstrumentSocket.GetInstrumentSocket();
            // With "as", any other IPlateSetupScreenModel implementation leaves this field null.
            // The event subscription below is then skipped and the analysis settings receive a
            // null layout.
            m_plateSetupScreenModel = plateSetupScreenModel as PlateSetupScreenModel;
            m_plateRunInstrumentData = new PlateRunInstrumentData();

            m_thermalProfileSetupScreenModel = thermalProfileSetupScreenModel;
          
            m_analysisScreenModel = new AnalysisSettings();

            m_currentProtocol = new ProtocolInfo();
            m_originalProtocol = new ProtocolInfo();

            m_experimentInfo = new ExperimentInfo();

            SpecificWellType = SpecificWellType.None;

            //the analysis screen should have the reference, so on load it can setup the color controls for the
            //overlay
            AnalysisScreenModel.PlateSetupScreenModel = this.m_plateSetupScreenModel;

            // Subscribe only when both ends exist, because the handler writes into
            // m_plateRunInstrumentData.
            if ((m_plateSetupScreenModel != null) && (m_plateRunInstrumentData != null))
            {
                m_plateSetupScreenModel.PlateProtocol.ElementChanged += PlateProtocol_ElementChanged;
            }
        }

        /// <summary>
        /// Constructor to handle when we flip screen sets, and to make certain
        /// we do not lose the Plate Setup information
        /// </summary>
        /// <param name="plateSetupScreenModel">plate setup screen model</param>
        /// <param name="thermalProfileSetupScreenModel">thermal profile screen model</param>
        /// <param name="plateRunInstrumentData">plate run instrument data</param>
        /// <param name="analysisScreenModel">analysis screen model</param>
        /// <param name="experimentInfo">experiment info</param>
        public SinglePlateRunScreenSetModel(IPlateSetupScreenModel plateSetupScreenModel,
                                            ThermalProfileSetupScreenModel thermalProfileSetupScreenModel,
                                            PlateRunInstrumentData plateRunInstrumentData,
                                            AnalysisSettings analysisScreenModel, ExperimentInfo experimentInfo)
        {
            m_instrumentSocket = InstrumentSocket.GetInstrumentSocket();
            m_plateSetupScreenModel = plateSetupScreenModel as PlateSetupScreenModel;
            m_plateRunInstrumentData = plateRunInstrumentData;

            m_thermalProfileSetupScreenModel = thermalProfileSetupScreenModel;
            m_analysisScreenModel = analysisScreenModel;
            m_experimentInfo = experimentInfo;

            m_currentProtocol = new ProtocolInfo();
            m_originalProtocol = new ProtocolInfo();

            SpecificWellType = SpecificWellType.None;

            //the analysis screen should have the reference, so on load it can setup the color controls for the
            //overlay
            if (analysisScreenModel != null)
            {
                analysisScreenModel.PlateSetupScreenModel = this.m_plateSetupScreenModel;
            }


            // Run data passed in may be null. In that case grid-size changes are not forwarded.
            if (( m_plateSetupScreenModel != null) && (m_plateRunInstrumentData != null))
            {
                m_plateSetupScreenModel.PlateProtocol.ElementChanged += PlateProtocol_ElementChanged;
            }
        }

        #endregion "Constructors"

        #region Public Attributes

        /// <summary>
        /// get/set the object that holds the plate setup information
        /// </summary>
        public PlateSetupScreenModel PlateSetupScreenModel
        {
            get { return m_plateSetupScreenModel; }
            set
            {
                if (m_plateSetupScreenModel != null)
                {
                    m_plateSetupScreenModel.PlateProtocol.ElementChanged -= PlateProtocol_ElementChanged;
                }

                m_plateSetupScreenModel = value;

                if (m_analysisScreenModel != null)
                {
                    m_analysisScreenModel.PlateSetupScreenModel = m_plateSetupScreenModel;
                }

                if ((m_plateSetupScreenModel != null) && (m_plateRunInstrumentData != null))
                {
                    m_plateSetupScreenModel.PlateProtocol.ElementChanged += PlateProtocol_ElementChanged;
                }
            }
        }

        /// <summary>
        /// get/set the object that holds the thermal profile setup information
        /// </summary>
        public ThermalProfileSetupScreenModel ThermalProfileSetupScreenModel
        {
            get { return m_thermalProfileSetupScreenModel; }
        }

        /// <summary>
        /// get/set the object that holds the analysis information
        /// </summary>
        public AnalysisSettings AnalysisScreenModel
        {
            get { return m_analysisScreenModel; }
        }

        /// <summary>
        /// get the socket conneciton information
        /// </summary>
        public ISocketService InstrumentConnector
        {
            get { return m_instrumentSocket; }
        }

        /// <summary>
        /// get/set object that contains the plate run information
        /// Wells that aren't ON, and other 'settings', but not the actual result data
        /// </summary>
        public IPlateRunInstrumentData PlateRunInstrumentData
        {
            get { return m_plateRunInstrumentData; }
            set { m_plateRunInstrumentData = value; }
        }

        /// <summary>
        /// get/set the current ProtocolType information
        /// </summary>
        public ProtocolType CurrentProtocolType
        {
            get { return m_currentProtocol.CurrentProtocolType; }
            set
            {
                m_currentProtocol.CurrentProtocolType = value;

                // Allele discrimination forces smoothing off. Switching to another type later does
                // not turn smoothing back on, so it stays off until something else sets it.
                if ((m_analysisScreenModel != null) && (m_currentProtocol.CurrentProtocolType == ProtocolType.AlleleDiscrimination))
                {
                    m_analysisScreenModel.AnalysisCriteria.UseSmoothing = false;
                }
            }
        }

        /// <summary>
        /// get/set the current ProtocolInfo information
        /// </summary>
        public ProtocolInfo CurrentProtocolInfo
        {
            get { return m_currentProtocol; }
            set 
            { 
                m_currentProtocol = value;

                // Same smoothing rule as CurrentProtocolType. A null ProtocolInfo is accepted here
                // and skips the check.
                if ((m_currentProtocol != null) && (m_analysisScreenModel != null) && (m_currentProtocol.CurrentProtocolType == ProtocolType.AlleleDiscrimination))
                {
                    m_analysisScreenModel.AnalysisCriteria.UseSmoothing = false;
                }
            }
        }

        /// <summary>
        /// get/set the experiment info
        /// </summary>
        public ExperimentInfo ExperimentInfo
        {
            get { return m_experimentInfo; }
            set { m_experimentInfo = value; }
        }

        /// <summary>
        /// get/set the original protocol type
        /// </summary>
        public ProtocolType OriginalProtocolType
        {
            get { return m_originalProtocol.CurrentProtocolType; }
            set
            {
                // Once the original protocol is StandardCurveAlleleExperimental, it is locked and
                // later assignments are silently ignored. The same rule guards
                // OriginalProtocolInfo, so neither the type nor the whole object can replace it.
                if ((m_originalProtocol != null) && (m_originalProtocol.CurrentProtocolType == ProtocolType.StandardCurveAlleleExperimental))
                {
                    return;
                }

                m_originalProtocol.CurrentProtocolType = value;

                // Same smoothing rule applies when the original protocol becomes allele
                // discrimination.
                if (m_originalProtocol.CurrentProtocolType == ProtocolType.AlleleDiscrimination)
                {
                    m_analysisScreenModel.AnalysisCriteria.UseSmoothing = false;
                }
            }
        }

        /// <summary>
        /// get/set the current ProtocolInfo information
        /// </summary>
        public ProtocolInfo OriginalProtocolInfo
        {
            get { return m_originalProtocol; }
            set
            {

                // Same lock as OriginalProtocolType. A stored StandardCurveAlleleExperimental
                // protocol object cannot be swapped out, even for null.
                if ((m_originalProtocol != null) && (m_originalProtocol.CurrentProtocolType == ProtocolType.StandardCurveAlleleExperimental))
                {
                    return;
                }

                m_originalProtocol = value;

                // Smoothing is turned off only when the replacement is non-null and is allele
                // discrimination.
                if ((m_originalProtocol != null) && (m_originalProtocol.CurrentProtocolType == ProtocolType.AlleleDiscrimination))
                {
                    m_analysisScreenModel.AnalysisCriteria.UseSmoothing = false;
                }
            }
        }

        /// <summary>
        /// get/set the PlateRunState
        /// </summary>
        public PlateRunState CurrentPlateRunState
        {
            get { return m_currentPlateRunState; }
            set
            {
                // Assigning the current state again is a no-op.
                if (m_currentPlateRunState == value)
                {
                    return;
                }

                m_currentPlateRunState = value;

            }
        }

        /// <summary>
        /// get/set the specific well type
        /// Internal Control Standard n LQC per thesis
        /// </summary>
        public SpecificWellType SpecificWellType { get; set; }

        public bool IsThresholdUpdatedOnLoad { get; set; }

        /// <summary>
        /// get/set the name of the experiment (currently GUID)
        /// </summary>
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        /// <summary>
        /// get/set the file name and path 
        /// (file name will be Name_xxx where xxx will be expanded only on save)
        /// </summary>
        public string FullPath
        {
            get { return m_fullPath; }
            set { m_fullPath = value; }
        }

        /// <summary>
        /// returns whether the file we parsed to parse the partial data is too large
        /// </summary>
        public bool IsLargeFileSize
        {
            get { return m_largeFileSize; }
            set { m_largeFileSize = value; }
        }

        /// <summary>
        /// get/set the experiment key
        /// </summary>
        public string ExperimentKey
        {
            get { return m_experimentKey; }
            set
            {
                // Unchanged keys return early. A new key is copied into the analysis criteria so
                // both places hold the same value.
                if (m_experimentKey == value)
                {
                    return;
                }

                m_experimentKey = value;

                // The analysis settings may be null when built through the five-argument
                // constructor, so the copy is skipped in that case.
                if ((AnalysisScreenModel != null) &&
                    (AnalysisScreenModel.AnalysisCriteria != null))
                {
                    AnalysisScreenModel.AnalysisCriteria.ExperimentKey = value;
                }
            }
        }

        [XmlElement("Note")]
        /// <summary>
        /// get/set the note text
        /// </summary>
        public string Note
        {
            get { return m_note; }
            set { m_note = value; }
        }

        #endregion "Public Attributes"

        #region "Helper Functions"

        private void PlateProtocol_ElementChanged(object sender, ElementChangedEventArgs e)
        {
            // This event resets the plate data structure in PlateRunInstrumentData object.
            // This event was not moved to PlateRunInstrumentData class because of its
            // dependency on PlateSetupScreenModel class:
            // -keep direction of dependency from PlateSetupScreenModel to PlateRunInstrumentData,
            // -to avoid creating circular dependency from PlateRunInstrumentData (which is in PlateRunData.dll) back
            // to PlateSetupScreenModel (which is in PlateSetup.dll),
            // -to avoid modifying size of plate run data grids before confirmation from user,-->
            // cannot move the event
            if (e is GridSizeChangedEventArgs)
            {
                GridSizeChangedEventArgs gridSizeChangedEventArgs = e as GridSizeChangedEventArgs;

                // Passes both the old and new dimensions plus the start indices, so the run data
                // can rebuild its grids to the new size from that offset.
                m_plateRunInstrumentData.ResetPlateRunInstrumentDataStructure(gridSizeChangedEventArgs.OldWidth, gridSizeChangedEventArgs.OldHeight, 
                    gridSizeChangedEventArgs.NewWidth, gridSizeChangedEventArgs.NewHeight, gridSizeChangedEventArgs.StartWidthIndex, 
                    gridSizeChangedEventArgs.StartHeightIndex);
            }
        }

        #endregion "Helper Functions"

        #region IDisposable Members

        /// <summary>
        /// dispose object
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Dispose(true) has already released everything, so finalization is not needed.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // When called with false, managed members are not touched, so child objects are only
            // released through Dispose().
            if (!disposing)
                return; // nothing to do

            // dispose of objects

            if (m_plateSetupScreenModel != null)
            {
                // Unsubscribe before disposing so that no later layout change calls the handler
                // into disposed run data.
                m_plateSetupScreenModel.PlateProtocol.ElementChanged -= PlateProtocol_ElementChanged;
                m_plateSetupScreenModel.Dispose();
            }

            if (m_plateRunInstrumentData != null)
            {
                m_plateRunInstrumentData.Dispose();
                // Cleared so a second Dispose call skips the run data instead of disposing it
                // twice.
                m_plateRunInstrumentData = null;
            }

            if (m_thermalProfileSetupScreenModel != null)
            {
                m_thermalProfileSetupScreenModel.Dispose();
            }

            if (m_analysisScreenModel != null)
            {
                m_analysisScreenModel.Dispose();
            }
        }

        #endregion

        #region Serialization

        /// <summary>
        /// No schema is supplied. XmlSerializer only requires the method to exist for
        /// IXmlSerializable.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }


        public void ReadXml(XmlReader reader)
        {
            // Reads to the end of the input and keeps the last NoteText found. If there is none,
            // the existing note is left unchanged.
            while (reader.Read())
            {
                if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "NoteText")
                {
                    // ReadElementString moves the reader past the end of the element, so the loop
                    // continues after it.
                    m_note = reader.ReadElementString("NoteText");
                }                
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // The element is always written. A null Note produces an empty element, which reads
            // back as an empty string rather than null.
            writer.WriteStartElement("NoteText");
            writer.WriteString(Note);
            writer.WriteEndElement();
        }
       
        #endregion

    }


    /// <summary>
    /// Contains current ProtocolType and AppVersion information
    /// </summary>
    [XmlRoot("Protocol")]
    public class ProtocolInfo : IXmlSerializable
    {
        public const string PROTOCOLINFO_FILENAME = "ProtocolInfo.xml";

        /// <summary>
        /// A default protocol is relative quantitation, with no specific well type and application
        /// version 0.
        /// </summary>
        public ProtocolInfo() : this(ProtocolType.ComparativeQuantitation)
        {
        }

        public ProtocolInfo(ProtocolType protocolType)
        {
            CurrentProtocolType = protocolType;

            SpecificWellType = SpecificWellType.None;

            AppVersion = 0;
        }

        public ProtocolType CurrentProtocolType { get; set; }

        public int AppVersion { get; set; }

        public SpecificWellType SpecificWellType { get; set; }

        public bool IsAlleleDiscriminationFluorescenceProbe { get; set; }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Steps past the wrapper start element onto the inner ProtocolInfo element that
            // WriteXml emits.
            reader.Read();

            if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "ProtocolInfo")
            {

                try
                {
                    // ProtocolType must be present and must match an enum name exactly, because
                    // the parse is case-sensitive. A missing or unknown value throws, the catch
                    // below keeps the defaults, and any assignment made before the failure stays
                    // in place.
                    CurrentProtocolType = (ProtocolType)Enum.Parse(typeof(ProtocolType), reader["ProtocolType"], false);
                    // A missing ApplicationVersion converts to 0. Non-numeric text throws and
                    // stops the remaining attributes from being read.
                    AppVersion = Convert.ToInt32(reader["ApplicationVersion"]);
                    // Optional attribute. Files without it keep SpecificWellType.None.
                    if (reader.MoveToAttribute("SpecificWellType"))
                    {
                        SpecificWellType = (SpecificWellType)Enum.Parse(typeof(SpecificWellType), reader["SpecificWellType"], false);
                    }
                    // Optional attribute. Files without it keep false.
                    if (reader.MoveToAttribute("IsAlleleDiscriminationFluorescenceProbe"))
                    {
                        IsAlleleDiscriminationFluorescenceProbe = bool.Parse(reader["IsAlleleDiscriminationFluorescenceProbe"]);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error reading Experiment attributes - " + e.Message);
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("ProtocolInfo");
            // Enum and bool values are written by name ("True"/"False"), which is the form that
            // Enum.Parse and bool.Parse read back.
            writer.WriteAttributeString("ProtocolType", CurrentProtocolType.ToString());
            writer.WriteAttributeString("ApplicationVersion", AppVersion.ToString());
            writer.WriteAttributeString("SpecificWellType", this.SpecificWellType.ToString());
            writer.WriteAttributeString("IsAlleleDiscriminationFluorescenceProbe", IsAlleleDiscriminationFluorescenceProbe.ToString());
            writer.WriteEndElement();
        }
    }


}
