// A stand-in for the SciChart 1.x WPF chart library, written for this project: an axis that keeps
// its range and options; nothing is laid out, so it maps no value to a pixel.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Abt.Controls.SciChart
{
    /// <summary>
    /// A numeric axis.
    /// </summary>
    public class NumericAxis : FrameworkElement
    {
        private DoubleRange m_visibleRange = new DoubleRange(0, 1);

        /// <summary>
        /// Makes a linear axis from 0 to 1 with automatic ticks, labels and major grid lines.
        /// </summary>
        public NumericAxis()
        {
            AutoTicks = true;
            DrawLabels = true;
            DrawMajorGridLines = true;
        }

        /// <summary>
        /// Raised when VisibleRange is set to another range.
        /// </summary>
        public event EventHandler<VisibleRangeChangedEventArgs> VisibleRangeChanged;

        /// <summary>
        /// The range shown; setting another range raises VisibleRangeChanged.
        /// </summary>
        public DoubleRange VisibleRange
        {
            get { return m_visibleRange; }
            set
            {
                DoubleRange old = m_visibleRange;
                m_visibleRange = value;
                if (VisibleRangeChanged != null && (old == null || value == null || old.Min != value.Min || old.Max != value.Max))
                {
                    VisibleRangeChanged(this, new VisibleRangeChangedEventArgs(value));
                }
            }
        }

        /// <summary>
        /// Whether the range follows the data.
        /// </summary>
        public bool AutoRange { get; set; }

        /// <summary>
        /// Linear or logarithmic.
        /// </summary>
        public AxisMode AxisMode { get; set; }

        /// <summary>
        /// The format of the labels.
        /// </summary>
        public string TextFormatting { get; set; }

        /// <summary>
        /// The step between major ticks.
        /// </summary>
        public double MajorDelta { get; set; }

        /// <summary>
        /// The most ticks chosen automatically.
        /// </summary>
        public int MaxAutoTicks { get; set; }

        /// <summary>
        /// Whether the ticks are chosen automatically.
        /// </summary>
        public bool AutoTicks { get; set; }

        /// <summary>
        /// Whether the major grid lines are drawn.
        /// </summary>
        public bool DrawMajorGridLines { get; set; }

        /// <summary>
        /// Whether the labels are drawn.
        /// </summary>
        public bool DrawLabels { get; set; }

        /// <summary>
        /// Whether the axis runs backwards.
        /// </summary>
        public bool FlipCoordinates { get; set; }

        /// <summary>
        /// The style of the major grid lines.
        /// </summary>
        public Style MajorGridLineStyle { get; set; }

        /// <summary>
        /// The canvas over the axis where modifiers draw; nothing is laid out, so there is none.
        /// </summary>
        public Canvas ModifierAxisCanvas
        {
            get { return null; }
        }

        /// <summary>
        /// The data of the surface the axis belongs to.
        /// </summary>
        public IDataSeriesSet DataSet { get; internal set; }

        /// <summary>
        /// The pixel position of a value; nothing is laid out, so it is NaN.
        /// </summary>
        public double GetCoordinate(IComparable value)
        {
            return double.NaN;
        }

        /// <summary>
        /// The calculator between pixels and values; nothing is laid out, so there is none.
        /// </summary>
        public ICoordinateCalculator GetCurrentCoordinateCalculator()
        {
            return null;
        }
    }

    /// <summary>
    /// Converts between pixels and values on an axis.
    /// </summary>
    public interface ICoordinateCalculator
    {
        /// <summary>
        /// The value at a pixel position.
        /// </summary>
        IComparable GetDataValue(double coordinate);
    }

    /// <summary>
    /// A range of doubles.
    /// </summary>
    public class DoubleRange
    {
        /// <summary>
        /// Makes the range from min to max.
        /// </summary>
        public DoubleRange(double min, double max)
        {
            Min = min;
            Max = max;
        }

        /// <summary>
        /// The lower end.
        /// </summary>
        public double Min { get; set; }

        /// <summary>
        /// The upper end.
        /// </summary>
        public double Max { get; set; }
    }

    /// <summary>
    /// The new range of an axis.
    /// </summary>
    public class VisibleRangeChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Makes the arguments for the given new range.
        /// </summary>
        public VisibleRangeChangedEventArgs(DoubleRange newVisibleRange)
        {
            NewVisibleRange = newVisibleRange;
        }

        /// <summary>
        /// The range now shown.
        /// </summary>
        public DoubleRange NewVisibleRange { get; private set; }
    }

    /// <summary>
    /// How an axis spaces its values; Log and Logarithmic are the same mode.
    /// </summary>
    public enum AxisMode
    {
        Linear,
        Logarithmic,
        Log = Logarithmic
    }
}
