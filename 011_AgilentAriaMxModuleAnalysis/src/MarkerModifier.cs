using System.ComponentModel;
using Abt.Controls.SciChart;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Chart modifier of the threshold markers; tells its listeners while a marker is being
    /// changed (dragged).
    /// </summary>
    public class MarkerModifier : ChartModifierBase, INotifyPropertyChanged
    {
        private bool m_isMarkerChanging;

        /// <summary>
        /// Raised when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets whether a marker is being changed.
        /// </summary>
        public bool IsMarkerChanging
        {
            get
            {
                return m_isMarkerChanging;
            }
            set
            {
                if (m_isMarkerChanging == value)
                {
                    return;
                }
                m_isMarkerChanging = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsMarkerChanging"));
                }
            }
        }
    }
}
