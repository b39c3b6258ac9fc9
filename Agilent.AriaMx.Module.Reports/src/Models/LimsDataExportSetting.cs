/*
 * Holds the settings for LIMS data export: single or multiple files, tabular plot layout, field
 * delimiter, file format, and four file name parts, each an enum choice with its own custom text.
 * The constructor fills the option lists offered to views. Those lists, the derived delimiter
 * character and the delimiter enable flag are all kept out of XML. Setting ExportFileFormat to Csv
 * forces a comma delimiter and disables the delimiter choice, and any other format re-enables it.
 * Every setter except ExportFileFormatList raises PropertyChanged only on a real change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Agilent.AriaMx.Infrastructure;
using System.Xml.Serialization;
using Agilent.AriaMx.Module.Reports.Enum;

namespace Agilent.AriaMx.Module.Reports.Models
{
    /// <summary>
    /// This class defines item information for LIMS data export
    /// </summary>
    public class LimsDataExportSetting : INotifyPropertyChanged, ICloneable
    {
        #region Members
        /// <summary>
        /// The defaults are single file, tabular layout and comma delimiter.
        /// </summary>
        private bool m_singleFile = true;
        private bool m_plotTabularFormatV = true;
        private DataFieldDelimiterType m_DelimiterType = DataFieldDelimiterType.Comma;
        /// <summary>
        /// The default file name parts are AriaMx, ProjectName, None and RunCompletionDateTime, in
        /// slot order.
        /// </summary>
        private ExportFileNameFieldType m_fileNameField1 = ExportFileNameFieldType.AriaMx;
        private ExportFileNameFieldType m_fileNameField2 = ExportFileNameFieldType.ProjectName;
        private ExportFileNameFieldType m_fileNameField3 = ExportFileNameFieldType.None;
        private ExportFileNameFieldType m_fileNameField4 = ExportFileNameFieldType.RunCompletionDateTime;
        /// <summary>
        /// Custom texts start empty rather than null, so callers can read them without a null
        /// check.
        /// </summary>
        private string m_fileNameCustomizedField1 = String.Empty;
        private string m_fileNameCustomizedField2 = String.Empty;
        private string m_fileNameCustomizedField3 = String.Empty;
        private string m_fileNameCustomizedField4 = String.Empty;
        private List<string> m_fileDelimiterOptions = new List<string>();
        private ObservableCollection<string> m_fileNameFieldOptions = new ObservableCollection<string>();
        /// <summary>
        /// It has no initializer, so it starts at the enum member with value 0. IsDelimiterEnabled
        /// still starts true whatever that member is.
        /// </summary>
        private LimsExportFileFormat m_exportFileFormat;
        private List<string> m_exportFileFormatList = new List<string>();
        private bool m_isDelimiterEnabled = true;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public LimsDataExportSetting()
        {
            // The file name choices are filled once per instance from the enum's string list.
            // Clone also builds a new instance, so each copy gets its own list.
            var listOptions = EnumConverterEx.GetValuesStringList(typeof(ExportFileNameFieldType), true, true);
            foreach (var item in listOptions)
            {
                m_fileNameFieldOptions.Add(item);
            }
            // The delimiter choices are filled the same way, from DataFieldDelimiterType.
            listOptions = EnumConverterEx.GetValuesStringList(typeof(DataFieldDelimiterType), true, true);
            foreach (var item in listOptions)
            {
                m_fileDelimiterOptions.Add(item);
            }

            // The format list holds lowercase enum names, so Csv becomes "csv". Adding through the
            // getter raises no notification.
            foreach (var type in System.Enum.GetValues(typeof(LimsExportFileFormat)))
            {
                ExportFileFormatList.Add(type.ToString().ToLower());
            }
        }
        #endregion

        #region Properties
        public bool SingleFile
        {
            get { return m_singleFile; }

            set
            {
                if (m_singleFile != value)
                {
                    m_singleFile = value;
                    OnPropertyChanged("SingleFile");
                }
            }
        }

        public bool PlotTabularFormatV
        {
            get { return m_plotTabularFormatV; }

            set
            {
                if (m_plotTabularFormatV != value)
                {
                    m_plotTabularFormatV = value;
                    OnPropertyChanged("PlotTabularFormatV");
                }
            }
        }
        public DataFieldDelimiterType DelimiterType
        {
            get { return m_DelimiterType; }

            set
            {
                if (m_DelimiterType != value)
                {
                    m_DelimiterType = value;
                    OnPropertyChanged("DelimiterType");
                }
            }
        }
        /// <summary>
        /// It is derived from DelimiterType on each read and excluded from XML, so only
        /// DelimiterType is stored.
        /// </summary>
        [XmlIgnore]
        public char DelimiterChar
        {
            get
            {
                // Comma is the fallback: any DelimiterType other than Semicolon, including Comma,
                // gives ','.
                char val = ',';
                switch (this.DelimiterType)
                {
                    case DataFieldDelimiterType.Semicolon:
                        val = ';';
                        break;



                }
                return val;
            }
        }
        /// <summary>
        /// The four name slots are independent, and nothing stops the same field type from being
        /// chosen in more than one slot.
        /// </summary>
        public ExportFileNameFieldType FileNameField1
        {
            get { return m_fileNameField1; }

            set
            {
                if (m_fileNameField1 != value)
                {
                    m_fileNameField1 = value;
                    OnPropertyChanged("FileNameField1");
                }
            }
        }
        public ExportFileNameFieldType FileNameField2
        {
            get { return m_fileNameField2; }

            set
            {
                if (m_fileNameField2 != value)
                {
                    m_fileNameField2 = value;
                    OnPropertyChanged("FileNameField2");
                }
            }
        }
        public ExportFileNameFieldType FileNameField3
        {
            get { return m_fileNameField3; }

            set
            {
                if (m_fileNameField3 != value)
                {
                    m_fileNameField3 = value;
                    OnPropertyChanged("FileNameField3");
                }
            }
        }
        public ExportFileNameFieldType FileNameField4
        {
            get { return m_fileNameField4; }

            set
            {
                if (m_fileNameField4 != value)
                {
                    m_fileNameField4 = value;
                    OnPropertyChanged("FileNameField4");
                }
            }
        }
        /// <summary>
        /// Each custom text pairs with the FileNameField of the same number. It is stored as given,
        /// with no trimming or validation.
        /// </summary>
        public string FileNameCustomizedField1
        {
            get { return m_fileNameCustomizedField1; }

            set
            {
                if (m_fileNameCustomizedField1 != value)
                {
                    m_fileNameCustomizedField1 = value;
                    OnPropertyChanged("FileNameCustomizedField1");
                }
            }
        }
        public string FileNameCustomizedField2
        {
            get { return m_fileNameCustomizedField2; }

            set
            {
                if (m_fileNameCustomizedField2 != value)
                {
                    m_fileNameCustomizedField2 = value;
                    OnPropertyChanged("FileNameCustomizedField2");
                }
            }
        }

        public string FileNameCustomizedField3
        {
            get { return m_fileNameCustomizedField3; }

            set
            {
                if (m_fileNameCustomizedField3 != value)
                {
                    m_fileNameCustomizedField3 = value;
                    OnPropertyChanged("FileNameCustomizedField3");
                }
            }
        }
        public string FileNameCustomizedField4
        {
            get { return m_fileNameCustomizedField4; }

            set
            {
                if (m_fileNameCustomizedField4 != value)
                {
                    m_fileNameCustomizedField4 = value;
                    OnPropertyChanged("FileNameCustomizedField4");
                }
            }
        }
        /// <summary>
        /// The same list instance is returned on every read. It has no setter and is not
        /// serialized.
        /// </summary>
        [XmlIgnore]
        public List<string> FileDelimiterOptions
        {
            get
            {
                return m_fileDelimiterOptions;
            }
        }
        /// <summary>
        /// It is an ObservableCollection, so a bound list updates if items are added after the
        /// constructor.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<string> FileNameFieldOptions
        {
            get
            {
                return m_fileNameFieldOptions;
            }
        }

        /// <summary>
        /// The side effects run only when the format actually changes. Assigning the current value
        /// leaves DelimiterType and IsDelimiterEnabled alone.
        /// </summary>
        public LimsExportFileFormat ExportFileFormat
        {
            get { return m_exportFileFormat; }

            set
            {
                if (m_exportFileFormat != value)
                {
                    m_exportFileFormat = value;
                    OnPropertyChanged("ExportFileFormat");
                    // Csv fixes the delimiter, so DelimiterType is reset to Comma before the
                    // choice is disabled. Both go through their setters and notify.
                    if (m_exportFileFormat == LimsExportFileFormat.Csv)
                    {
                        DelimiterType = DataFieldDelimiterType.Comma;
                        IsDelimiterEnabled = false;
                    }
                    else
                    {
                        // Leaving Csv re-enables the choice but keeps the current DelimiterType,
                        // which is still Comma if it was forced earlier.
                        IsDelimiterEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// It is not serialized, so after loading from XML it depends on the ExportFileFormat
        /// setter having run with a changed value.
        /// </summary>
        [XmlIgnore]
        public bool IsDelimiterEnabled
        {
            get { return m_isDelimiterEnabled; }

            set
            {
                if (m_isDelimiterEnabled != value)
                {
                    m_isDelimiterEnabled = value;
                    OnPropertyChanged("IsDelimiterEnabled");
                }
            }
        }

        [XmlIgnore]
        public List<string> ExportFileFormatList
        {
            get { return m_exportFileFormatList; }
            // Unlike the other setters, this one has no equality check, so it raises a
            // notification on every assignment, even of the same list.
            set
            {
                m_exportFileFormatList = value;
                OnPropertyChanged("ExportFileFormatList");
            }
        }

        #endregion



        #region "INotifyPropertyChanged implementation"
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is read twice, so a handler removed on another thread between the check and
        /// the call is not guarded against here.
        /// </summary>
        protected void OnPropertyChanged(string strPropertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(strPropertyName));
            }
        }
        #endregion

        #region "ICloneable Implementation"
        public object Clone()
        {
            // DelimiterType is set before ExportFileFormat. If the format is Csv and differs from
            // the new instance's default, the format setter then forces Comma and disables the
            // delimiter. IsDelimiterEnabled is not copied directly.
            return new LimsDataExportSetting()
            {
                SingleFile = this.SingleFile,
                DelimiterType = this.DelimiterType,
                PlotTabularFormatV = this.PlotTabularFormatV,
                FileNameField1 = this.FileNameField1,
                FileNameField2 = this.FileNameField2,
                FileNameField3 = this.FileNameField3,
                FileNameField4 = this.FileNameField4,
                FileNameCustomizedField1 = this.FileNameCustomizedField1,
                FileNameCustomizedField2 = this.FileNameCustomizedField2,
                FileNameCustomizedField3 = this.FileNameCustomizedField3,
                FileNameCustomizedField4 = this.FileNameCustomizedField4,
                ExportFileFormat = this.ExportFileFormat
            };
        }
        #endregion
    }
}
