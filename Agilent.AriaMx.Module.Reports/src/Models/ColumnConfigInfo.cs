/*
 * Holds one column that can be picked for a report, with the field it shows, its position and
 * whether it is ticked, and notifies bound views when the tick or position changes. The display
 * name is looked up in localized resources on every read and is kept out of XML. Only the checked
 * flag, index and field type are serialized, and Clone copies just those three values into a new
 * instance.
 */
using System;
using System.ComponentModel;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using System.Xml.Serialization;

namespace Agilent.AriaMx.Module.Reports.Models
{
    /// <summary>
    /// This class defines column items available to select for report configuration
    /// </summary>
    public class ColumnConfigInfo : INotifyPropertyChanged, ICloneable
    {
        #region Members
        //wether this item is checked
        private bool m_isChecked = false;
        /// <summary>
        /// A column built without an index starts at -1. The ColumnIndex setter accepts any int and
        /// does no range check.
        /// </summary>
        private int m_columnIndex = -1;
        #endregion

        #region Constructor
        /// <summary>
        /// default constructor
        /// </summary>
        public ColumnConfigInfo()
        {
            // Parameterless construction gives a Well column that is unplaced and unticked.
            // XmlSerializer also needs a public parameterless constructor.
            this.FieldType = ColumnFieldType.Well;
            m_columnIndex = -1;
            m_isChecked = false;
        }
        /// <summary>
        /// constructor
        /// </summary>
        public ColumnConfigInfo(ColumnFieldType type, int index, bool isChecked)
        {
            this.FieldType = type;
            m_columnIndex = index;
            m_isChecked = isChecked;
        }
        #endregion

        #region Properties
        public bool IsChecked
        {
            get { return m_isChecked; }

            set
            {
                // An equal value returns early, so assigning the current value raises no
                // PropertyChanged.
                if (m_isChecked != value)
                {
                    m_isChecked = value;
                    OnPropertyChanged("IsChecked");
                }
            }
        }
        [XmlIgnore]
        public string Name
        {
            get
            {
                // The enum member name is the resource key: FieldType Well looks up "Well". The
                // result is not cached.
                return LocalizationManager.GetLocalizedString(this.FieldType.ToString());
            }

        }
        /// <summary>
        /// Unlike IsChecked and ColumnIndex, changing this raises no notification.
        /// </summary>
        public ColumnFieldType FieldType { get; set; }
        public int ColumnIndex
        {
            get
            {
                return m_columnIndex;
            }
            set
            {
                if (m_columnIndex != value)
                {
                    m_columnIndex = value;
                    OnPropertyChanged("ColumnIndex");
                }
            }
        }
        #endregion

        #region "INotifyPropertyChanged implementation"
        public event PropertyChangedEventHandler PropertyChanged;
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
            // The initializer goes through the setters of a fresh object with no subscribers, so
            // listeners of the original are never notified.
            return new ColumnConfigInfo()
            {
                IsChecked = this.IsChecked,
                ColumnIndex = this.ColumnIndex,
                FieldType = this.FieldType
            };
        }
        #endregion
    }
}
