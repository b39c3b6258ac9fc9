/*
 * Keeps one column's visibility settings: display name, checked state, bound property field,
 * display position and width. Each setter stores only a different value and then raises
 * PropertyChanged, so bound UI follows every real change.
 */
using System.ComponentModel;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Represents the column checkbox to set column visibility
    /// </summary>
    public class ColumnOption : INotifyPropertyChanged
    {
        private string m_name;

        public string Name
        {
            get { return m_name; }
            set
            {
                // Assigning the current value returns early, so a no-op write raises no event.
                // Every setter below follows this pattern.
                if (m_name == value)
                    return;

                m_name = value;
                OnPropertyChanged("Name");
            }
        }

        private bool m_isChecked;

        public bool IsChecked
        {
            get { return m_isChecked; }
            set
            {
                if (m_isChecked == value)
                    return;

                m_isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        private string m_propertyField;

        public string PropertyField
        {
            get { return m_propertyField; }
            set
            {
                if (m_propertyField == value)
                    return;

                m_propertyField = value;
                OnPropertyChanged("PropertyField");
            }
        }

        private int m_displayIndex;

        public int DisplayIndex
        {
            get { return m_displayIndex; }
            set
            {
                if (m_displayIndex == value)
                    return;

                m_displayIndex = value;
                OnPropertyChanged("DisplayIndex");
            }
        }

        private double m_width;

        public double Width
        {
            get { return m_width; }
            set
            {
                // The doubles are compared exactly, so 100.0 against 100.0000001 counts as a
                // change and raises the event.
                if (m_width == value)
                {
                    return;
                }

                m_width = value;
                OnPropertyChanged("Width");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Each setter passes its property name as a string literal, so the literal must match the
        /// property name for listeners that filter on PropertyName. Nothing is raised while there
        /// are no subscribers.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
