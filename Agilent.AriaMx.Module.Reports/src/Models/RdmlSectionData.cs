/*
 * Models one report section: its RdmlSection type, a nullable check state, an error flag and a
 * collection of item entries. IsChecked and HasError raise PropertyChanged only when their value
 * really changes, so listeners are not told about repeated assignments of the same value. The
 * display name and the mandatory state are worked out on every read, from the localized enum name
 * and from the items. Clone builds a separate copy whose items are each cloned in turn.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Agilent.AriaMx.Module.Reports.Enum;
using Agilent.AriaMx.Localization;
using System.Xml.Serialization;

namespace Agilent.AriaMx.Module.Reports.Models
{
    /// <summary>
    /// This class contains defination of RdmlSectionData
    /// </summary>
    public class RdmlSectionData : INotifyPropertyChanged, ICloneable
    {
        /// <summary>
        /// This variable holds IsChecked status of current RdmlSection
        /// </summary>
        bool? m_isChecked;

        /// <summary>
        /// This variable holds RdmlSectionItemDataCollection of current RdmlSection
        /// </summary>
        [OptionalField]
        ObservableCollection<RdmlSectionItemData> m_rdmlSectionItemDataCollection;

        bool m_hasError;

        /// <summary>
        /// IsChecked
        /// </summary>
        public bool? IsChecked
        {
            get
            {
                return m_isChecked;
            }
            set
            {
                // For a nullable bool this also treats null to null as unchanged, so a null state
                // can be assigned again without raising the event.
                if (m_isChecked == value)
                {
                    return;
                }
                else
                {
                    m_isChecked = value;
                     // The event is raised after the field is set, so handlers that read IsChecked
                     // see the new value.
                     OnPropertyChanged("IsChecked");
                }
            }
        }

        [XmlIgnore]
        public bool HasError
        {
            get
            {
                return m_hasError;
            }
            set
            {
                if (m_hasError == value)
                {
                    return;
                }
                else
                {
                    m_hasError = value;
                    OnPropertyChanged("HasError");
                }
            }
        }

        [XmlIgnore]
        public bool CanUncheck
        {
            get
            {
                // True as soon as one item reports IsMandatory, for example an item whose
                // RdmlSectionItem is FirstName.
                return this.RdmlSectionItemDataCollection.Any(item => item.IsMandatory);
            }
        }

        [XmlIgnore]
        public string Name
        {
            get
            {
                // The enum member name from ToString, for example the member's own identifier, is
                // used as the lookup key for the localized text.
                return LocalizationManager.GetLocalizedString(SectionType.ToString());
            }
        }

        [XmlIgnore]
        public bool IsMandatory
        {
            get
            {
                // The setter accepts null, so a null collection reads as not mandatory, and so
                // does an empty one.
                if (this.RdmlSectionItemDataCollection != null)
                {
                    return this.RdmlSectionItemDataCollection.Any(sectionItem => sectionItem.IsMandatory);
                }
                return false;
            }
        }

        /// <summary>
        /// SectionType
        /// </summary>
        public RdmlSection SectionType
        {
            get;
            set;
        }

        /// <summary>
        /// RdmlSectionItemDataCollection
        /// </summary>
        public ObservableCollection<RdmlSectionItemData> RdmlSectionItemDataCollection
        {
            get
            {
                return m_rdmlSectionItemDataCollection;
            }
            set
            {
                m_rdmlSectionItemDataCollection = value;
            }
        }

        public RdmlSectionData()
        {
            // Starting with an empty collection lets Clone and callers add items without creating
            // the collection first.
            RdmlSectionItemDataCollection = new ObservableCollection<RdmlSectionItemData>();
        }

        /// <summary>
        /// Raised on change in any property of RdmlSectionData
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This method raises PropertyChanged event on change in any property of RdmlSectionData
        /// </summary>
        /// <param name="strPropertyName">strPropertyName</param>
        protected void OnPropertyChanged(string strPropertyName)
        {
            // The event field is null while nobody is subscribed, so it is only invoked when it
            // has handlers.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(strPropertyName));
        }

        public object Clone()
        {
            // HasError is not copied, so the clone always starts with no error. The new object has
            // no subscribers yet.
            var rdmlSectionData = new RdmlSectionData
            {
                IsChecked = IsChecked,
                SectionType = this.SectionType
            };
            // Each item is cloned rather than shared, so checking an item in the copy leaves the
            // original's item as it was.
            foreach (var item in this.RdmlSectionItemDataCollection)
            {
                rdmlSectionData.RdmlSectionItemDataCollection.Add((RdmlSectionItemData)item.Clone());
            }
            return rdmlSectionData;
        }
    }
}
