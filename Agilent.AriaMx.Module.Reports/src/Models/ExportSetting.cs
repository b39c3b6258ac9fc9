using System.Collections.ObjectModel;
using System.Xml.Serialization;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Module.Reports.Enum;
using System.ComponentModel;
using System;

namespace Agilent.AriaMx.Module.Reports.Models
{
    /// <summary>
    /// A named export setting. Clone gives a copy whose pages, RDML sections and LIMS settings are
    /// separate instances.
    /// </summary>
    public class ExportSetting : INotifyPropertyChanged, ICloneable
    {
        #region Properties
        /// <summary>
        /// Get or set name of the save setting.
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Get or set type of the save setting.
        /// </summary>
        public ProtocolType ProtocolType
        {
            get;
            set;
        }

        /// <summary>
        /// Get or set report type of the save setting.
        /// </summary>
        public ExportSaveType ExportSaveType
        {
            get { return m_exportSaveType; }
            set
            {
                // Only ExportSaveType raises change notification. Name, ProtocolType and the
                // collection properties are plain.
                if (m_exportSaveType == value)
                {return;}

                m_exportSaveType = value;
                OnPropertyChanged("ExportSaveType");
            }
        }

        /// <summary>
        /// Get or set the list of PageData.
        /// </summary>
        public ObservableCollection<PageData> PageDataCollection { get; set; }

        /// <summary>
        /// Get or set the list of RDML Section Data that holds the definitions of each xml sections.
        /// </summary>
        public ObservableCollection<RdmlSectionData> RdmlSectionDataCollection { get; set; }

        /// <summary>
        /// Get or set the LIMS data export settings
        /// </summary>
        public LimsDataExportSetting LIMSDataExportSettings { get; set; }

        private ExportSaveType m_exportSaveType;

        #endregion Properties

        /// <summary>
        /// Initialize instance of class ExportSetting
        /// </summary>
        public ExportSetting()
        {
            // Clone enumerates these and calls Clone on the LIMS setting. If any of them is set to
            // null, Clone throws.
            PageDataCollection = new ObservableCollection<PageData>();
            RdmlSectionDataCollection = new ObservableCollection<RdmlSectionData>();
            LIMSDataExportSettings = new LimsDataExportSetting();
        }

        #region  INotifyPropertyChanged Implementation
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string strPropertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(strPropertyName));
        }
        #endregion


        #region ICloneable Implementation
        /// <summary>
        /// Create a deep clone of this instance
        /// </summary>
        public object Clone()
        {
            //Create cloned instance.
            ExportSetting clonedInstance = new ExportSetting();
            clonedInstance.Name = Name;
            // The clone is built on a fresh instance, so no PropertyChanged subscribers are
            // carried over.
            clonedInstance.ExportSaveType = ExportSaveType;
            clonedInstance.ProtocolType = ProtocolType;

            //Clone all the properties related with Page settings.
            foreach (var page in PageDataCollection)
            {
                clonedInstance.PageDataCollection.Add(page.Clone() as PageData);
            }

            //Clone all the properties related with RDML settings.
            foreach (var rdml in RdmlSectionDataCollection)
            {
                clonedInstance.RdmlSectionDataCollection.Add(rdml.Clone() as RdmlSectionData);
            }

            // This replaces the LimsDataExportSetting created by the clone's constructor.
            clonedInstance.LIMSDataExportSettings = LIMSDataExportSettings.Clone() as LimsDataExportSetting;

            return clonedInstance;
        }

        #endregion

        private void LimsDataExportSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("LimsDataExportSetting");
        }
    }
}
