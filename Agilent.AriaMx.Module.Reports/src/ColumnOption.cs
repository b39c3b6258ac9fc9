/*
 * Holds the display state of one report column: its header text, the row property it reads, its
 * order, width, visibility, check state and edit state. Most setters compare the new value with
 * the stored one and raise PropertyChanged with the property's name only when it really changes,
 * so bound views refresh without redundant notifications. Index, ShowByDefault, ColumnWidth and
 * TypeOfField are plain auto-properties that never notify.
 */
using System;
using System.ComponentModel;
using Agilent.AriaMx.Infrastructure;

namespace Agilent.AriaMx.Module.Reports
{
    public class ColumnOption : INotifyPropertyChanged, IColumnHeaderDataItem
    {
        public string Name
        {
            get { return m_name; }
            set
            {
                // String equality is by value, so assigning an equal string from another instance
                // raises nothing.
                if (m_name == value)
                {
                    return;
                }

                m_name = value;
                // The name passed must match the property exactly, or bindings listening for Name
                // will not refresh.
                OnPropertyChanged("Name");
            } 
        }

        public string WrappedHeader
        {
            get { return m_wrappedHeader; }
            set
            {
                if (m_wrappedHeader == value)
                {
                    return;
                }

                m_wrappedHeader = value;
                OnPropertyChanged("WrappedHeader");
            }
        }

        public bool IsChecked
        {
            get { return m_isChecked; }
            set
            {
                if (m_isChecked == value)
                {
                    return;
                }

                m_isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        public string PropertyField
        {
            get { return m_propertyField; }
            set
            {
                if (m_propertyField == value)
                {
                    return;
                }

                m_propertyField = value;
                OnPropertyChanged("PropertyField");
            }
        }

        public int DisplayIndex
        {
            get { return m_displayIndex; }
            set
            {
                if (m_displayIndex == value)
                {
                    return;
                }

                m_displayIndex = value;
                OnPropertyChanged("DisplayIndex");
            }
        }

        public double Width
        {
            get { return m_width; }
            set
            {
                // NaN never equals itself, so assigning NaN when the width is already NaN still
                // stores it and raises Width again.
                if (m_width == value)
                {
                    return;
                }

                m_width = value;
                OnPropertyChanged("Width");
            }
        }

        public int Index { get; set; }

        public bool ShowByDefault { get; set; }

        public bool IsVisible
        {
            get { return m_isVisible; }
            set
            {
                if (m_isVisible == value)
                {
                    return;
                }

                m_isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        /// <summary>
        /// This is separate from Width, and changing it raises no notification, so bindings to
        /// ColumnWidth do not update on their own.
        /// </summary>
        public double ColumnWidth { get; set; }

        public ColumnFieldType TypeOfField { get; set; }

        public bool IsEditable
        {
            get { return m_isEditable; }
            set
            {
                if (m_isEditable == value)
                {return;}

                m_isEditable = value;
                OnPropertyChanged("IsEditable");
            }
        }

        private string m_name;
        private bool m_isChecked;
        private string m_propertyField;
        private int m_displayIndex;
        private double m_width;
        private bool m_isVisible;
        private string m_wrappedHeader;
        /// <summary>
        /// Columns start editable, while the other backing fields start at their defaults (null,
        /// false or 0).
        /// </summary>
        private bool m_isEditable = true;

        #region INotifyPropertyChanged Member

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // The null check is needed because the event has no subscribers until a binding or
            // handler attaches.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
