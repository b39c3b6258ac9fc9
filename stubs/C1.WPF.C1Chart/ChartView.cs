// A stand-in for the C1 WPF chart library, written for this project: the plot area and its axes;
// nothing is laid out, so no data point is ever found under the mouse.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace C1.WPF.C1Chart
{
    /// <summary>
    /// The plot area of a chart with its axes.
    /// </summary>
    public class ChartView : FrameworkElement
    {
        private readonly ObservableCollection<Axis> m_axes = new ObservableCollection<Axis>();

        /// <summary>
        /// Makes a view with an X and a Y axis.
        /// </summary>
        public ChartView()
        {
            AxisX = new Axis();
            AxisY = new Axis();
        }

        /// <summary>
        /// The main X axis.
        /// </summary>
        public Axis AxisX { get; set; }

        /// <summary>
        /// The main Y axis.
        /// </summary>
        public Axis AxisY { get; set; }

        /// <summary>
        /// Further axes.
        /// </summary>
        public ObservableCollection<Axis> Axes
        {
            get { return m_axes; }
        }

        /// <summary>
        /// The background of the plot area.
        /// </summary>
        public Brush PlotBackground { get; set; }

        /// <summary>
        /// The mouse position in the chart.
        /// </summary>
        public Point GetPosition(MouseEventArgs e)
        {
            return e.GetPosition(null);
        }

        /// <summary>
        /// The index of the point of a series nearest to a position, or -1: nothing is plotted,
        /// so no point is found.
        /// </summary>
        public int DataIndexFromPoint(Point point, int seriesIndex, MeasureOption option, out double distance)
        {
            distance = double.NaN;
            return -1;
        }

        /// <summary>
        /// The position of a data point; nothing is plotted, so it is the origin.
        /// </summary>
        public Point DataIndexToPoint(int seriesIndex, int pointIndex)
        {
            return new Point();
        }

        /// <summary>
        /// The data coordinates of a position; nothing is plotted, so it is the origin.
        /// </summary>
        public Point PointToData(Point point)
        {
            return new Point();
        }
    }

    /// <summary>
    /// One axis of a chart: its range, scale, grid and labels.
    /// </summary>
    public class Axis : FrameworkElement
    {
        /// <summary>
        /// Makes a linear axis with automatic limits at scale 1.
        /// </summary>
        public Axis()
        {
            AutoMin = true;
            AutoMax = true;
            Scale = 1;
            LogBase = double.NaN;
        }

        /// <summary>
        /// X or Y.
        /// </summary>
        public AxisType AxisType { get; set; }

        /// <summary>
        /// The side of the plot area the axis stands on.
        /// </summary>
        public AxisPosition Position { get; set; }

        /// <summary>
        /// The title shown beside the axis.
        /// </summary>
        public object Title { get; set; }

        /// <summary>
        /// The lower limit.
        /// </summary>
        public double Min { get; set; }

        /// <summary>
        /// The upper limit.
        /// </summary>
        public double Max { get; set; }

        /// <summary>
        /// Whether the lower limit follows the data.
        /// </summary>
        public bool AutoMin { get; set; }

        /// <summary>
        /// Whether the upper limit follows the data.
        /// </summary>
        public bool AutoMax { get; set; }

        /// <summary>
        /// The lower limit in use; nothing is laid out, so it is Min.
        /// </summary>
        public double ActualMin
        {
            get { return Min; }
        }

        /// <summary>
        /// The upper limit in use; nothing is laid out, so it is Max.
        /// </summary>
        public double ActualMax
        {
            get { return Max; }
        }

        /// <summary>
        /// The part of the range shown (1 = all).
        /// </summary>
        public double Scale { get; set; }

        /// <summary>
        /// The base of a logarithmic axis, NaN for a linear one.
        /// </summary>
        public double LogBase { get; set; }

        /// <summary>
        /// Whether the axis runs backwards.
        /// </summary>
        public bool Reversed { get; set; }

        /// <summary>
        /// The step between major ticks.
        /// </summary>
        public double MajorUnit { get; set; }

        /// <summary>
        /// The brush of the major grid lines.
        /// </summary>
        public Brush MajorGridStroke { get; set; }

        /// <summary>
        /// The thickness of the major grid lines.
        /// </summary>
        public double MajorGridStrokeThickness { get; set; }

        /// <summary>
        /// The dash pattern of the major grid lines.
        /// </summary>
        public DoubleCollection MajorGridStrokeDashes { get; set; }

        /// <summary>
        /// Category labels of the axis.
        /// </summary>
        public System.Collections.IEnumerable ItemsSource { get; set; }

        /// <summary>
        /// The template of the axis labels.
        /// </summary>
        public DataTemplate AnnoTemplate { get; set; }
    }
}
