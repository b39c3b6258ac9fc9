/*
 * Models one selectable entry inside a report section, identified by its RdmlSectionItem value.
 * The check state is kept in a field, but the getter reports mandatory items as checked whatever
 * is stored. Whether an item is mandatory comes from a fixed switch on the enum, and the display
 * name comes from the localized enum name. Clone copies the reported check state and the item
 * value.
 */
using System;
using System.ComponentModel;
using Agilent.AriaMx.Module.Reports.Enum;
using Agilent.AriaMx.Localization;
using System.Xml.Serialization;
using System.Windows;

namespace Agilent.AriaMx.Module.Reports.Models
{
    /// <summary>
    /// This class contains defination of RdmlSectionItemData
    /// </summary>
    public class RdmlSectionItemData : INotifyPropertyChanged, ICloneable
    {
        /// <summary>
        /// This variable holds IsChecked status of current RdmlSectionItemInfo
        /// </summary>
        bool m_isChecked;

        [XmlIgnore]
        public bool IsMandatory
        {
            get
            {
                return IsItemMandatory(RdmlSectionItem);
            }
        }

        /// <summary>
        /// IsChecked
        /// </summary>
        public bool IsChecked
        {
            get
            {
                // For example, after IsChecked is set to false on a FirstName item, the getter
                // still returns true while the field holds false.
                if (IsMandatory)
                {
                    return true;
                }
                else
                {
                    return m_isChecked;
                }
            }
            set
            {
                // The comparison uses the stored field, not the getter, so setting a mandatory
                // item to false still changes the field and raises the event.
                if (m_isChecked == value)
                {
                    return;
                }
                else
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
                return LocalizationManager.GetLocalizedString(RdmlSectionItem.ToString());
            }
        }

        /// <summary>
        /// RdmlSectionItem
        /// </summary>
        public RdmlSectionItem RdmlSectionItem
        {
            get;
            set;
        }

        /// <summary>
        /// Raised on change in any property of RdmlSectionItemData
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This method raises PropertyChanged event on change in any property of RdmlSectionItemData
        /// </summary>
        /// <param name="strPropertyName">strPropertyName</param>
        protected void OnPropertyChanged(string strPropertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(strPropertyName));
        }

        public object Clone()
        {
            // IsChecked is read through the getter, so the copy of a mandatory item has its field
            // stored as true even if the original's field was false.
            return new RdmlSectionItemData
            {
                IsChecked = IsChecked,
                RdmlSectionItem = RdmlSectionItem
            };
        }

        private static bool IsItemMandatory(RdmlSectionItem rdmlSectionItem)
        {
            // Only FirstName and LastName are mandatory. Every other value returns false,
            // including a value that matches no defined member.
            switch (rdmlSectionItem)
            {
                case RdmlSectionItem.FirstName:
                case RdmlSectionItem.LastName:
                    return true;
                default:
                    return false;
            }
        }
    }
}
