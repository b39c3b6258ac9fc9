using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Module.Reports.Enum;


namespace Agilent.AriaMx.Module.Reports.Models
{
    /// <summary>
    /// Report header and footer options plus the ordered list of pages. Setters except Name and
    /// ProtocolType raise PropertyChanged only on a real change.
    /// </summary>
    public class ReportSetting : INotifyPropertyChanged, ICloneable
    {
         #region Properties
        /// <summary>
        /// A public const is compiled into the assemblies that use it. Changing the value requires
        /// rebuilding them too.
        /// </summary>
        public const string REPORTING_FILENAME = "ReportSetting.xml";
        /// <summary>
        /// Get or set name of the report setting.
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Get or set type of the report setting.
        /// </summary>
        public ProtocolType ProtocolType
        {
            get;
            set;
        }

        /// <summary>
        /// Get or set report type of the report setting.
        /// </summary>
        public ReportSaveType ReportSaveType
        {
            get { return m_reportSaveType; }
            set
            {
                if (m_reportSaveType == value)
                { return; }

                m_reportSaveType = value;
                OnPropertyChanged("ReportSaveType");
            }
        }

        /// <summary>
        /// Get or set whether to show analysis details or not.
        /// </summary>
        public bool ShowAnalysisSetting
        {
            get { return m_showAnalysisSetting; }
            set
            {
                if (m_showAnalysisSetting == value)
                { return; }
                m_showAnalysisSetting = value;
                OnPropertyChanged("ShowAnalysisSetting");
            }
        }

        /// <summary>
        /// Get or set whether to show experiment name or not.
        /// </summary>
        public bool HasExperimentName
        {
            get { return m_hasExperimentName; }
            set
            {
                if (m_hasExperimentName == value)
                {return;}
                m_hasExperimentName = value;
                OnPropertyChanged("HasExperimentName");
            }
        }

        /// <summary>
        /// Get or set whether to show page number or not.
        /// </summary>
        public bool HasPageNumber
        {
            get { return m_hasPageNumber; }
            set
            {
                if (m_hasPageNumber == value)
                {return;}

                m_hasPageNumber = value;
                OnPropertyChanged("HasPageNumber");
            }
        }

        /// <summary>
        /// Get or set whether to show Run Date or not.
        /// </summary>
        public bool HasRunDate
        {
            get { return m_hasRunDate; }
            set
            {
                if (m_hasRunDate == value)
                {
                    return;
                }
                m_hasRunDate = value;
                OnPropertyChanged("HasRunDate");
            }
        }

        /// <summary>
        /// Get or set whether to show Experiment Type or not.
        /// </summary>
        public bool HasExperimentType
        {
            get { return m_hasExperimentType; }
            set
            {
                if (m_hasExperimentType == value)
                {
                    return;
                }
                m_hasExperimentType = value;
                OnPropertyChanged("HasExperimentType");
            }
        }

        /// <summary>
        /// New instances start with true, while the other flags start false. OptionalField only
        /// lets formatters that honor it accept data lacking this field. Those formatters do not
        /// run field initializers, so the field is then left false.
        /// </summary>
        [OptionalField] // This field was late to get added to the model. For Backward compatibility.
        private bool m_hasExperimentType = true;

        /// <summary>
        /// Get or set whether to show Database host or not.
        /// </summary>
        public bool HasDatabaseHost
        {
            get { return m_hasDatabaseHost; }
            set
            {
                if (m_hasDatabaseHost == value)
                {
                    return;
                }
                m_hasDatabaseHost = value;
                OnPropertyChanged("HasDatabaseHost");
            }
        }

        /// <summary>
        /// Get or set whether to show Instrument Name or not.
        /// </summary>
        public bool HasInstrumentName
        {
            get { return m_hasInstrumentName; }
            set
            {
                if (m_hasInstrumentName == value)
                {
                    return;
                }
                m_hasInstrumentName = value;
                OnPropertyChanged("HasInstrumentName");
            }
        }

        /// <summary>
        /// Get or set whether to show Instrument Type or not
        /// </summary>
        public bool HasInstrumentType
        {
            get { return m_hasInstrumentType; }
            set
            {
                if (m_hasInstrumentType == value)
                {
                    return;
                }
                m_hasInstrumentType = value;
                OnPropertyChanged("HasInstrumentType");
            }
        }

        /// <summary>
        /// Get or set the list of PageData.
        /// </summary>
        public ObservableCollection<PageData> PageDataCollection { get; set; }

        /// <summary>
        /// All of these default to false for a new instance.
        /// </summary>
        private ReportSaveType m_reportSaveType;
        private bool m_showAnalysisSetting;
        private bool m_hasExperimentName;
        private bool m_hasPageNumber;
        private bool m_hasRunDate;
        private bool m_hasInstrumentName;
        private bool m_hasInstrumentType;
        private bool m_hasDatabaseHost;

        #endregion Properties

        /// <summary>
        /// Initialize instance of class ReportSetting
        /// </summary>
        public ReportSetting()
        {
            // Clone enumerates PageDataCollection, so it must stay non-null.
            PageDataCollection = new ObservableCollection<PageData>();
        }

        #region  INotifyPropertyChanged Implementation
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string strPropertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(strPropertyName));
        }
        #endregion

        #region ICloneable implementation
        /// <summary>
        /// Creates deep clone of the report setting model
        /// </summary>
        /// <returns>Cloned report setting instance</returns>
        public object Clone()
        {
            //Create cloned instance.
            ReportSetting clonedInstance = new ReportSetting();
            // Values are assigned through the setters on a fresh instance, which has no
            // subscribers yet, so no notification reaches anyone.
            clonedInstance.Name = Name;
            clonedInstance.ReportSaveType = ReportSaveType;
            foreach (var pageData in PageDataCollection)
            {
                // Pages are cloned one by one so edits to the copy do not change this setting's
                // pages.
                clonedInstance.PageDataCollection.Add(pageData.Clone() as PageData);
            }
            clonedInstance.ProtocolType = ProtocolType;
            clonedInstance.ShowAnalysisSetting = ShowAnalysisSetting;
            clonedInstance.HasExperimentName = HasExperimentName;
            clonedInstance.HasPageNumber = HasPageNumber;
            clonedInstance.HasRunDate = HasRunDate;
            clonedInstance.HasExperimentType = HasExperimentType;
            clonedInstance.HasInstrumentName = HasInstrumentName;
            clonedInstance.HasInstrumentType = HasInstrumentType;
            // HasDatabaseHost is copied only in compliance mode. Otherwise the clone keeps the
            // default false.
            if (ApplicationConfigurations.InComplianceMode)
            {
                clonedInstance.HasDatabaseHost = HasDatabaseHost;
            }
            
            return clonedInstance;
        }

        #endregion

    }
}
