/*
 * Holds one chart series: its points, per-point text, the well and dye it came from, and display
 * state such as color, brush, visibility and highlight. It derives from Prism's
 * NotificationObject. Properties with backing fields raise PropertyChanged only when the new value
 * differs, while auto-properties change silently, so bindings see updates only to the first kind.
 */
using System.Collections.Generic;
using System.Windows.Media;
using Microsoft.Practices.Prism.ViewModel;
using Agilent.AriaMx.ModelNew.Generic;
using Agilent.AriaMx.ModelNew.PlateSetup;


namespace Agilent.AriaMx.Infrastructure
{
    public class DataSeriesInfo : NotificationObject
    {
        private bool m_isHighlighted;
        private bool m_isVisible;
        private string m_dataSeriesColor;
        private string m_fluorescenceTerm;
        private string m_details;
        private SolidColorBrush m_dataSeriesBrush;
        private string m_tag;
        private string m_label;


        public int PlateIndex { get; set; }
        public int SeriesIndex { get; set; }
        public int ID { get; set; }

        /// <summary>
        /// Brushes are compared by reference, so assigning a new brush of the same color still
        /// raises a notification.
        /// </summary>
        public SolidColorBrush DataSeriesBrush
        {
            get { return m_dataSeriesBrush; }
            set
            {
                if (m_dataSeriesBrush == value)
                {
                    return;
                }
                m_dataSeriesBrush = value;
                RaisePropertyChanged(() => DataSeriesBrush);
            }
        }

        /// <summary>
        /// Strings compare by value, so setting identical text again raises nothing.
        /// </summary>
        public string DataSeriesColor
        {
            get { return m_dataSeriesColor; }
            set
            {
                if (m_dataSeriesColor == value)
                {
                    return;
                }
                m_dataSeriesColor = value;
                RaisePropertyChanged(() => DataSeriesColor);
            }
        }

        /// <summary>
        /// This is an auto-property, so changing the thickness sends no notification.
        /// </summary>
        public int DataSeriesThickness { get; set; }

        public string Tag
        {
            get { return m_tag; }
            set
            {
                if (m_tag == value)
                {
                    return;
                }
                m_tag = value;
                RaisePropertyChanged(() => Tag);
            }
        }
        public ModelNew.Generic.ChartSetting.SeriesInfo SeriesInfo { get; set; }
        public string Label
        {
            get { return m_label; }
            set
            {
                if (m_label == value)
                {
                    return;
                }
                m_label = value;
                RaisePropertyChanged(() => Label);
            }
        }



        /// <summary>
        /// Neither replacing these lists nor adding points to them is announced through
        /// PropertyChanged.
        /// </summary>
        public List<double> XValues { get; set; }

        public List<double> Values { get; set; }

        /// <summary>
        /// Highlight, visibility and fluorescence term use the same compare-then-notify pattern as
        /// the longer setters above.
        /// </summary>
        public bool IsHighlighted { get { return m_isHighlighted; } set { if (m_isHighlighted == value) { return; } m_isHighlighted = value; RaisePropertyChanged(() => IsHighlighted); } } 
        public bool IsVisible { get { return m_isVisible; } set { if (m_isVisible == value) { return; } m_isVisible = value; RaisePropertyChanged(() => IsVisible); } }
        public string FluorescenceTerm { get { return m_fluorescenceTerm; } set { if (m_fluorescenceTerm == value) { return; } m_fluorescenceTerm = value; RaisePropertyChanged(() => FluorescenceTerm); } }
        public string Details
        {
            get { return m_details; }
            set
            {
                if (m_details == value) { return; }

                m_details = value;
                RaisePropertyChanged(() => Details);
            }
        }

        public List<string> PointDetails { get; set; }
        public List<string> PointLabels { get; set; }
        public string WellIdentifier { get; set; }
        public int Replicate { get; set; }
        public string DyeName { get; set; }
        public int WellIndex { get; set; }
        public int DyeIndex { get; set; }
        public bool IsChecked { get; set; }


        
        public IWellType WellType { get; set; }

        /// <summary>
        /// All four lists start empty rather than null, so callers can add points and text straight
        /// away. Other reference properties such as SeriesInfo and WellType stay null until they
        /// are set.
        /// </summary>
        public DataSeriesInfo()
        {
            XValues = new List<double>();
            Values = new List<double>();
            PointDetails = new List<string>();
            PointLabels = new List<string>();
        }
    }
}
