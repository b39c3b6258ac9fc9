using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Localization;
using System;

namespace Agilent.AriaMx.Module.Reports.Models
{
    /// <summary>
    /// One report page entry: whether it is included, its position, its type and its column
    /// settings.
    /// </summary>
    public class PageData : INotifyPropertyChanged, ICloneable
    {
        #region Properties
        /// <summary>
        /// Is this page included in the report.
        /// </summary>
        public bool IsChecked
        {
            get { return m_isChecked; }
            set
            {
                if (m_isChecked == value) { return; }
                m_isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// Get the localized name of the page type.
        /// </summary>
        [XmlIgnore] // The values need to be Localized, so, serializing again will make the string unreadable
        public string Name 
        {
            // Looked up from the PageType enum name on every read. PageType raises no
            // notification, so a change of PageType does not notify bindings on Name.
            get { return LocalizationManager.GetLocalizedString(PageType.ToString()); }
        }
        
        /// <summary>
        /// Get or set IsEditable property. TRUE indicates the page has an edit dialog (its column
        /// settings or properties), which OpenEditDialogCommand opens; every page can be removed.
        /// </summary>
        [XmlIgnore]
        public bool IsEditable 
        {
            get { return m_isEditable; }
            set 
            { 
                // Unlike the other setters, this one raises PropertyChanged even when the value is
                // unchanged.
                m_isEditable = value;
                OnPropertyChanged("IsEditable");
            }        
        }

        /// <summary>
        /// Get or set the page type of the report page.
        /// </summary>
        public PageType PageType { get; set; }

        /// <summary>
        /// Get or set the page index of the report page.
        /// </summary>
        public int PageIndex
        {
            get { return m_pageIndex; }
            set
            {
                if (m_pageIndex == value)
                { return; }

                m_pageIndex = value;
                OnPropertyChanged("PageIndex");
            }
        }

        /// <summary>
        /// Get or set the collection of column config info.
        /// </summary>
        public ObservableCollection<ColumnConfigInfo> ColumnConfigInfoCollection { get; set; }

        private bool m_isChecked;
        private int m_pageIndex;
        private bool m_isEditable;

        #endregion Properties

        /// <summary>
        /// Initialize instance of class PageData
        /// </summary>
        public PageData()
        {
            // Clone enumerates this collection, so it must not be null.
            ColumnConfigInfoCollection = new ObservableCollection<ColumnConfigInfo>();
        }

        #region INotifyPropertyChanged Implementation
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string strPropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(strPropertyName));
            }
        }
        #endregion


        #region ICloneable Implementation
        /// <summary>
        /// Create a deep clone of PageData.
        /// </summary>
        /// <returns>Clone of PageData.</returns>
        public object Clone()
        {
            //Clone of PageData.
            PageData clonePageData = new PageData();

            //Set common properties for PageData Class.
            clonePageData.IsChecked = this.IsChecked;
            clonePageData.PageIndex = this.PageIndex;
            clonePageData.PageType = this.PageType;

            //Set all ColumnConfigInfo parameters for Clone of ColumnConfigInfoCollection.
            foreach (var column in ColumnConfigInfoCollection)
            {
                // Each ColumnConfigInfo is cloned, so editing the copy's columns leaves the source
                // untouched.
                clonePageData.ColumnConfigInfoCollection.Add(column.Clone() as ColumnConfigInfo);
            }

            return clonePageData;
        }

        #endregion

        /// <summary>
        /// Changes inside ColumnConfigInfoCollection raise nothing on PageData. This lets callers
        /// signal them. Listeners must match the literal name "ColumnSettingChanged", which is not
        /// a property.
        /// </summary>
        public void OnColumnSettingChanged()
        {
            OnPropertyChanged("ColumnSettingChanged");
        }
    }
}
