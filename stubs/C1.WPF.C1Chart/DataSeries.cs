// A stand-in for the C1 WPF chart library, written for this project: series that keep their
// values and looks; nothing is drawn, so no plot element is ever made for them.
using System;
using System.Windows;
using System.Windows.Media;

namespace C1.WPF.C1Chart
{
    /// <summary>
    /// A series of values with its looks.
    /// </summary>
    public class DataSeries
    {
        /// <summary>
        /// Makes an empty series.
        /// </summary>
        public DataSeries()
        {
            Values = new DoubleCollection();
        }

        /// <summary>
        /// Raised when a plot element of the series is made; the sender is the PlotElement.
        /// </summary>
        public event EventHandler PlotElementLoaded;

        /// <summary>
        /// The chart data that holds the series, or null.
        /// </summary>
        public object Parent { get; internal set; }

        /// <summary>
        /// The Y values.
        /// </summary>
        public DoubleCollection Values { get; set; }

        /// <summary>
        /// The name of the series.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Any object the caller keeps with the series.
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// The kind of plot of this series.
        /// </summary>
        public ChartType ChartType { get; set; }

        /// <summary>
        /// How gaps and visibility are shown.
        /// </summary>
        public SeriesDisplay Display { get; set; }

        /// <summary>
        /// The symbol shape.
        /// </summary>
        public Marker SymbolMarker { get; set; }

        /// <summary>
        /// The symbol size.
        /// </summary>
        public Size SymbolSize { get; set; }

        /// <summary>
        /// The symbol fill.
        /// </summary>
        public Brush SymbolFill { get; set; }

        /// <summary>
        /// The symbol outline thickness.
        /// </summary>
        public double SymbolStrokeThickness { get; set; }

        /// <summary>
        /// The fill of the connecting line.
        /// </summary>
        public Brush ConnectionFill { get; set; }

        /// <summary>
        /// The brush of the connecting line.
        /// </summary>
        public Brush ConnectionStroke { get; set; }

        /// <summary>
        /// The thickness of the connecting line.
        /// </summary>
        public double ConnectionStrokeThickness { get; set; }

        /// <summary>
        /// The dash pattern of the connecting line.
        /// </summary>
        public DoubleCollection ConnectionStrokeDashes { get; set; }
    }

    /// <summary>
    /// A series with X values.
    /// </summary>
    public class XYDataSeries : DataSeries
    {
        /// <summary>
        /// Makes an empty series.
        /// </summary>
        public XYDataSeries()
        {
            XValues = new DoubleCollection();
        }

        /// <summary>
        /// The X values.
        /// </summary>
        public DoubleCollection XValues { get; set; }
    }

    /// <summary>
    /// A series with high and low values per point.
    /// </summary>
    public class HighLowSeries : XYDataSeries
    {
        /// <summary>
        /// Makes an empty series.
        /// </summary>
        public HighLowSeries()
        {
            HighValues = new DoubleCollection();
            LowValues = new DoubleCollection();
        }

        /// <summary>
        /// The high values.
        /// </summary>
        public DoubleCollection HighValues { get; set; }

        /// <summary>
        /// The low values.
        /// </summary>
        public DoubleCollection LowValues { get; set; }
    }

    /// <summary>
    /// A series with high, low, open and close values per point.
    /// </summary>
    public class HighLowOpenCloseSeries : HighLowSeries
    {
        /// <summary>
        /// Makes an empty series.
        /// </summary>
        public HighLowOpenCloseSeries()
        {
            OpenValues = new DoubleCollection();
            CloseValues = new DoubleCollection();
        }

        /// <summary>
        /// The open values.
        /// </summary>
        public DoubleCollection OpenValues { get; set; }

        /// <summary>
        /// The close values.
        /// </summary>
        public DoubleCollection CloseValues { get; set; }
    }

    /// <summary>
    /// A drawn part of a series.
    /// </summary>
    public class PlotElement : FrameworkElement
    {
        /// <summary>
        /// The outline brush.
        /// </summary>
        public Brush Stroke { get; set; }

        /// <summary>
        /// The fill brush.
        /// </summary>
        public Brush Fill { get; set; }

        /// <summary>
        /// The data point the element shows.
        /// </summary>
        public DataPoint DataPoint { get; set; }
    }

    /// <summary>
    /// The connecting line of a series.
    /// </summary>
    public class Lines : PlotElement
    {
    }

    /// <summary>
    /// One point of a series.
    /// </summary>
    public class DataPoint
    {
        /// <summary>
        /// The series of the point.
        /// </summary>
        public DataSeries Series { get; set; }

        /// <summary>
        /// The index of the point in its series.
        /// </summary>
        public int PointIndex { get; set; }
    }
}
