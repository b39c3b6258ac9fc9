/*
 * Holds one filter entry's name, colour brush and checked state, and raises property-change
 * notifications so bound views update. Each setter returns early when the new value matches the
 * current one, so unchanged values never notify.
 */
using System.Windows.Media;
using Microsoft.Practices.Prism.ViewModel;

namespace Agilent.AriaMx.Module.Analysis
{
    public class FilterElementData : NotificationObject
    {
        public FilterElementData() { }
        private string m_name;
        public string ElementName
        {
            get { return m_name; }
            set
            {
                if (m_name == value) return;
                m_name = value;
                RaisePropertyChanged(() => ElementName);
            }
        }

        private Brush m_colorBrush; 
        public Brush ElementColorBrush
        {
            get
            {
                return m_colorBrush;
            }
            set
            {
                if (m_colorBrush == value)
                { return; }
                // Two distinct brush objects whose ToString results match also count as unchanged,
                // so swapping in such a brush raises no notification.
                if (m_colorBrush != null && value != null && m_colorBrush.ToString().Equals(value.ToString()))
                { return; }

                m_colorBrush = value; RaisePropertyChanged(() => ElementColorBrush);
            } 
        }

        private bool m_isChecked; 
        public bool IsChecked 
        { 
            get
            {
                return m_isChecked;
            }
            set
            {
                if (m_isChecked == value)
                { return; }

                m_isChecked = value; RaisePropertyChanged(() => IsChecked);
            } 
        }
    }
}
