using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Infrastructure;



namespace Agilent.AriaMx.Storage
{
    /// <summary>
    /// Exception that is the parent of any storage exception.  This is an exception in saving/loading/archiving.
    /// </summary>
    [Serializable]
    public class DatabaseStorageException : Exception
    {
        /// <summary>
        /// Data specific to the type of storage exception.
        /// </summary>
        public object StorageExceptionData
        {
            set;
            get;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseStorageException" /> class.
        /// </summary>
        public DatabaseStorageException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseStorageException" /> class.
        /// </summary>
        /// <param name="message">Message to report belonging to this exception.</param>
        public DatabaseStorageException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseStorageException" /> class.
        /// </summary>
        /// <param name="format">Format message to report belonging to this exception.</param>
        /// <param name="args">Arguments referred to by the format specifiers in format.</param>
        public DatabaseStorageException(string format, params object[] args)
            : base(string.Format(format, args))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseStorageException" /> class.
        /// </summary>
        /// <param name="message">Message to report belonging to this exception.</param>
        /// <param name="innerException">The exception that is the cause of this exception.</param>
        public DatabaseStorageException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseStorageException" /> class.
        /// </summary>
        /// <param name="format">Format message to report belonging to this exception.</param>
        /// <param name="innerException">The exception that is the cause of this exception.</param>
        /// <param name="args">Arguments referred to by the format specifiers in format.</param>
        public DatabaseStorageException(string format, Exception innerException, params object[] args)
            : base(string.Format(format, args), innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseStorageException" /> class.
        /// </summary>
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        protected DatabaseStorageException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }








    /// <summary>
    /// To hold archive operation result.
    /// </summary>
    public class ArchivalOperationResult
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is database lock acquired.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is database lock acquired; otherwise, <c>false</c>.
        /// </value>
        public bool IsDatabaseLockAcquired { get; set; }

        /// <summary>
        /// Gets or sets the name of the current lock owner.
        /// </summary>
        /// <value>
        /// The name of the current lock owner.
        /// </value>
        public string CurrentLockOwner { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether current operation is locking or unlocking operation.
        /// </summary>
        /// <value>
        /// <c>true</c> if lock operation; otherwise, <c>false</c>.
        /// </value>
        public bool CurrentLockOperation { get; set; }

        /// <summary>
        /// Gets or sets the failed experiments list with ID and a boolean indicator whether we failed to unlock or failed to archive.
        /// </summary>
        /// <value>
        /// The failed experiments.
        /// </value>
        public List<KeyValuePair<string, string>> FailedExperiments { get; set; }

        /// <summary>
        /// Gets or sets the processed experiments.
        /// </summary>
        /// <value>
        /// The archived experiment count.
        /// </value>
        public int ProcessedExperimentCount { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ArchivalOperationResult"/> class.
        /// </summary>
        public ArchivalOperationResult()
        {
        }
    }



    /// <summary>
    /// Class which determines HCP mru file info.
    /// </summary>
    
        public class HCPFileInfo
        {
            /// <summary>
            /// XmlSerializer needs a public parameterless constructor to build each MruHCPFile
            /// entry when the list is deserialized.
            /// </summary>
            public HCPFileInfo() { }

            /// <summary>
            /// Mru file name.
            /// </summary>        
            public string Name { get; set; }

            /// <summary>
            /// Mru file path.
            /// </summary>        
            public string Path { get; set; }

            /// <summary>
            /// Mru file ModifiedDate.
            /// </summary>        
            public DateTime LastOpenedDateTime { get; set; }
        }

    /// <summary>
    /// Class defining MRu list.
    /// </summary>
    [Serializable]
    public class MostRecentUsedHCPFile
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MostRecentUsedHCPFile" /> class.
        /// </summary>
        public MostRecentUsedHCPFile()
        {
            
        }

        /// <summary>
        /// Set or get the Mru File list.
        /// </summary>
         [XmlArrayItem("MruHCPFile")]
        public List<HCPFileInfo> MostRecentUsedHCPFileList { get; set; }
    }


    


    /// <summary>
    /// Contains data type independent shared variables of different kind of storage object.
    /// </summary>
    public class StorageData
    {
        /// <summary>
        /// The schema filename.
        /// </summary>
        public const string SCHEMA_FILENAME = "SchemaNumber.xml";

        /// <summary>
        /// The application schema number
        /// </summary>
        public const int APP_SCHEMA_NUMBER = 8;

        /// <summary>
        /// .SPM (Sequence Package)
        /// </summary>
        public const string SPM_EXT = ".SPM";

        /// <summary>
        /// .rels
        /// </summary>
        public const string RELS_EXT = ".rels";

        /// <summary>
        /// .CSV
        /// </summary>
        public const string INSTRUMENT_EXT = ".csv";

        /// <summary>
        /// file extension .txt file
        /// </summary>
        public const string TEXT_EXT = ".txt";

        /// <summary>
        /// file extension .xls file
        /// </summary>
        public const string XLS_EXT = ".xls";

        /// <summary>
        /// file extension .xlsx file
        /// </summary>
        public const string XLSX_EXT = ".xlsx";

        /// <summary>
        /// file extension .pdf file
        /// </summary>
        public const string PDF_EXT = ".pdf";

        /// <summary>
        /// file extension .xml file
        /// </summary>
        public const string XML_EXT = ".xml";

        /// <summary>
        /// maximum characters of experiment file name
        /// </summary>
        public const int EXPERIMENT_FILE_NAME_MAX_LENGTH = 90;        

        #region static public fields

        /// <summary>
        /// .EDX (Experiment Data Exchange)
        /// </summary>
        public static string EXPERIMENT_EXT = LocalizationManager.ExperimentExt;

        /// <summary>
        /// .ETF (Experiment Template File)
        /// </summary>
        public static string TEMPLATE_EXT = LocalizationManager.TemplateExt;

        /// <summary>
        /// .AP2  (Aria MX 2 Project)
        /// </summary>
        public static string PROJECT_EXT = LocalizationManager.ProjectExt;

        /// <summary>
        /// Shared Filters for the Open/Save file dialog.
        /// </summary>
        public static string s_fileDialogSingleExperimentOnlyFilter = string.Format("{0} (*{1})|*{1}", LocalizationManager.GetLocalizedString("AriaMxExperimentFiles"), EXPERIMENT_EXT);
        public static string s_fileDialogProjectExperimentOnlyFilter = string.Format("{0} (*{1})|*{1}", LocalizationManager.GetLocalizedString("AriaMxProjectFiles"), PROJECT_EXT);
        /// <summary>
        /// Static fields initialize in textual order, so every extension and filter used here must
        /// be declared above it. Each dialog filter is a "Label (*ext)|*ext" pair, with more pairs
        /// joined by '|'. In the combined last entry the label lists extensions with ',' and the
        /// pattern with ';', so one choice matches both kinds. For example, with extensions .a and
        /// .b that entry reads "Label (*.a,*.b)|*.a;*.b".
        /// </summary>
        public static string s_fileDialogExperimentFilter = string.Format("{0} (*{1})|*{1}|{2} (*{3})|*{3}|{4} (*{1},*{3})|*{1};*{3}", LocalizationManager.GetLocalizedString("AriaMxExperimentFiles"), EXPERIMENT_EXT, LocalizationManager.GetLocalizedString("AriaMxProjectFiles"), PROJECT_EXT, LocalizationManager.GetLocalizedString("AriaMxFiles"));
        public static string s_fileDialogExperimentTemplateFilter = string.Format("{0} (*{1})|*{1}|{2} (*{3})|*{3}", LocalizationManager.GetLocalizedString("AriaMxExperimentFiles"), EXPERIMENT_EXT, LocalizationManager.GetLocalizedString("AriaMxTemplateFiles"), TEMPLATE_EXT);
        public static string s_fileDialogTemplateFilter = string.Format("{0} (*{1})|*{1}", LocalizationManager.GetLocalizedString("AriaMxTemplateFiles"), TEMPLATE_EXT);
        /// <summary>
        /// Format indices are reused: {1}, {3} and {5} each appear in their own entry and again in
        /// the combined entry. Adding an extension means updating both places and renumbering the
        /// later labels.
        /// </summary>
        public static string s_fileDialogExperimentAndTemplateFilter = string.Format("{0} (*{1})|*{1}|{2} (*{3})|*{3}|{4} (*{5})|*{5}|{6} (*{1},*{3},*{5})|*{1};*{3};*{5}", LocalizationManager.GetLocalizedString("AriaMxExperimentFiles"), EXPERIMENT_EXT, LocalizationManager.GetLocalizedString("AriaMxProjectFiles"), PROJECT_EXT, LocalizationManager.GetLocalizedString("AriaMxTemplateFiles"), TEMPLATE_EXT, LocalizationManager.GetLocalizedString("AriaMxFiles"));
        public static string s_fileDialogInstrumentFilter = string.Format("{0} (*{1})|*{1}", LocalizationManager.GetLocalizedString("AriaMxInstrumentFiles"), INSTRUMENT_EXT);       
        public static string s_fileDialogWellNameFilter = string.Format("{0} (*{1})|*{1}|{2} (*{3})|*{3}|{4} (*{5})|*{5}", LocalizationManager.GetLocalizedString("TextFiles"), TEXT_EXT, LocalizationManager.GetLocalizedString("XlsxFiles"), XLSX_EXT, LocalizationManager.GetLocalizedString("XlsFiles"), XLS_EXT);
        /// <summary>
        /// This filter takes its labels from LocalizationManager properties rather than
        /// GetLocalizedString. The CSV entry uses INSTRUMENT_EXT, which is ".csv".
        /// </summary>
        public static string s_importLimsFileFilter = string.Format("{0} (*{1})|*{1}|{2} (*{3})|*{3}|{4} (*{1};*{3})|*{1};*{3}", LocalizationManager.TextFiles, TEXT_EXT, LocalizationManager.CsvFiles, INSTRUMENT_EXT, LocalizationManager.TextAndCsvFiles);
        #endregion
    }

    /// <summary>
    /// Version class for storage class.
    /// </summary>
    public class FileVersion : IXmlSerializable
    {
        /// <summary>
        /// The version filename.
        /// </summary>
        public const string VERSION_FILENAME = "Version.xml";

        /// <summary>
        /// Initializes a new instance of the <see cref="FileVersion" /> class.
        /// </summary>
        public FileVersion()
        {
            // These are the values used when creating a new object and the ones kept by ReadXml
            // when an element is missing. Source defaults to PC and Version to the literal file-format version.
            Source = StorageSource.PC;
            Version = "1.4.0";
            // This stamps the version of the running application, so a saved file records the
            // build that wrote it.
            ApplicationVersion = ApplicationConfigurations.GetVersion();
        }

        /// <summary>
        /// Gets or sets the source of the instrument.
        /// </summary>
        /// <value>
        /// The source of the instrument.
        /// </value>
        public StorageSource Source { get; set; }

        /// <summary>
        /// Gets or sets the file format version.
        /// </summary>
        /// <value>
        /// The file format version.
        /// </value>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the application version.
        /// </summary>
        /// <value>
        /// The application version.
        /// </value>
        public string ApplicationVersion { get; set; }

        /// <summary>
        /// Reads XML.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public void ReadXml(XmlReader reader)
        {
            // Reads to the end of the reader and matches elements only by local name, so the order
            // in which WriteXml emits them does not matter for reading.
            while (reader.Read())
            {
                // Source and Version are read up to their end tag, so the next Read steps past it.
                if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "Source")
                {
                    Source = (StorageSource)Enum.Parse(typeof(StorageSource), reader.ReadString());
                }
                else if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "Version")
                {
                    Version = reader.ReadString();
                }
                else if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "ApplicationVersion")
                {
                    // ReadElementString consumes the whole element, including its end tag.
                    ApplicationVersion = reader.ReadElementString("ApplicationVersion");
                }
            }
        }

        /// <summary>
        /// For IXmlSerialization interface.
        /// </summary>
        /// <returns>null.</returns>
        public XmlSchema GetSchema()
        {
            // Returning null is the usual return for IXmlSerializable.GetSchema.
            return null;
        }

        /// <summary>
        /// Writes XML.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void WriteXml(XmlWriter writer)
        {
            // The root element is written by the caller. This writes three child elements in the
            // order Source, Version, ApplicationVersion.
            writer.WriteStartElement("Source");
            // The enum is written by name, for example "PC" or "Instrument".
            writer.WriteString(Source.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("Version");
            writer.WriteString(Version);
            writer.WriteEndElement();

            writer.WriteStartElement("ApplicationVersion");
            writer.WriteString(ApplicationVersion);
            writer.WriteEndElement();
        }
    }
}


namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Update is when a report is closed.
    /// </summary>
    public class UpdateMostRecentlyUsedFilesEvent : Microsoft.Practices.Prism.Events.CompositePresentationEvent<object>
    {

    }
}
