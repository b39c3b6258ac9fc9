// A stand-in for the C1 WPF chart library, written for this project: a chart control that keeps
// its data, view and axes and draws nothing.
using System.ComponentModel;
using System.Windows.Controls;

namespace C1.WPF.C1Chart
{
    /// <summary>
    /// The chart control. It holds its series and view; nothing is drawn.
    /// </summary>
    public class C1Chart : Control, INotifyPropertyChanged
    {
        private ChartType m_chartType;

        /// <summary>
        /// Makes a chart with an empty data collection and a default view.
        /// </summary>
        public C1Chart()
        {
            Data = new ChartData();
            View = new ChartView();
        }

        /// <summary>
        /// Raised when ChartType is set to a new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The default kind of plot for the series.
        /// </summary>
        public ChartType ChartType
        {
            get { return m_chartType; }
            set
            {
                if (m_chartType != value)
                {
                    m_chartType = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("ChartType"));
                    }
                }
            }
        }

        /// <summary>
        /// The series of the chart.
        /// </summary>
        public ChartData Data { get; private set; }

        /// <summary>
        /// The plot area and its axes.
        /// </summary>
        public ChartView View { get; set; }
    }

    /// <summary>
    /// The series of a chart.
    /// </summary>
    public class ChartData
    {
        /// <summary>
        /// Makes an empty collection whose series point back at this object.
        /// </summary>
        public ChartData()
        {
            Children = new DataSeriesCollection(this);
        }

        /// <summary>
        /// The series, in drawing order.
        /// </summary>
        public DataSeriesCollection Children { get; private set; }
    }

    /// <summary>
    /// The series of one chart data object; a series added here has that object as its parent.
    /// </summary>
    public class DataSeriesCollection : System.Collections.ObjectModel.ObservableCollection<DataSeries>
    {
        private readonly ChartData m_owner;

        /// <summary>
        /// Makes an empty collection owned by the given data object.
        /// </summary>
        public DataSeriesCollection(ChartData owner)
        {
            m_owner = owner;
        }

        /// <summary>
        /// Adds a series and makes the owner its parent.
        /// </summary>
        protected override void InsertItem(int index, DataSeries item)
        {
            item.Parent = m_owner;
            base.InsertItem(index, item);
        }

        /// <summary>
        /// Removes a series and clears its parent.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
        }

        /// <summary>
        /// Removes every series and clears their parents.
        /// </summary>
        protected override void ClearItems()
        {
            foreach (DataSeries series in this)
            {
                series.Parent = null;
            }
            base.ClearItems();
        }
    }
}
