// A stand-in for the SciChart 1.x WPF chart library, written for this project: a chart surface
// that keeps its axes, series, data and modifier and draws nothing.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Abt.Controls.SciChart
{
    /// <summary>
    /// The chart surface. It holds its axes, series, data set and modifier; nothing is drawn, so
    /// Rendered is never raised.
    /// </summary>
    public class SciChartSurface : Control
    {
        private IDataSeriesSet m_dataSet;
        private ChartModifierBase m_chartModifier;

        /// <summary>
        /// Makes a surface with no axes, series or modifier.
        /// </summary>
        public SciChartSurface()
        {
            RenderableSeries = new ObservableCollection<IRenderableSeries>();
            GridLinesPanel = new GridLinesPanel();
        }

        /// <summary>
        /// Raised after the surface has drawn itself.
        /// </summary>
        public event EventHandler Rendered;

        /// <summary>
        /// The X axis.
        /// </summary>
        public NumericAxis XAxis { get; set; }

        /// <summary>
        /// The Y axis.
        /// </summary>
        public NumericAxis YAxis { get; set; }

        /// <summary>
        /// The series shown.
        /// </summary>
        public ObservableCollection<IRenderableSeries> RenderableSeries { get; set; }

        /// <summary>
        /// The data of the series; the axes are given it too.
        /// </summary>
        public IDataSeriesSet DataSet
        {
            get { return m_dataSet; }
            set
            {
                m_dataSet = value;
                if (XAxis != null)
                {
                    XAxis.DataSet = value;
                }
                if (YAxis != null)
                {
                    YAxis.DataSet = value;
                }
            }
        }

        /// <summary>
        /// The modifier (or group of modifiers) of the surface; setting it detaches the
        /// old one and attaches the new one.
        /// </summary>
        public ChartModifierBase ChartModifier
        {
            get { return m_chartModifier; }
            set
            {
                if (m_chartModifier != null)
                {
                    m_chartModifier.Detach();
                }
                m_chartModifier = value;
                if (value != null)
                {
                    value.Attach(this);
                }
            }
        }

        /// <summary>
        /// When the surface draws after a change.
        /// </summary>
        public RenderPriority RenderPriority { get; set; }

        /// <summary>
        /// The panel behind the series that holds the grid lines.
        /// </summary>
        public GridLinesPanel GridLinesPanel { get; private set; }

        /// <summary>
        /// The style of the grid lines panel.
        /// </summary>
        public Style GridLinesPanelStyle { get; set; }

        /// <summary>
        /// Holds back drawing until the returned object is disposed; nothing is drawn, so it
        /// holds back nothing.
        /// </summary>
        public IDisposable SuspendUpdates()
        {
            return new UpdateSuspender();
        }

        /// <summary>
        /// Fits both axes to the data; nothing is laid out, so the ranges stay as they are.
        /// </summary>
        public void ZoomExtents()
        {
        }

        /// <summary>
        /// Fits the Y axis to the data; nothing is laid out, so the range stays as it is.
        /// </summary>
        public void ZoomExtentsY()
        {
        }

        /// <summary>
        /// Asks for the surface to be drawn again; nothing is drawn.
        /// </summary>
        public void InvalidateElement()
        {
        }

        /// <summary>
        /// Prepares the surface once it is loaded; there is nothing to prepare.
        /// </summary>
        public void OnLoad()
        {
        }

        /// <summary>
        /// Whether a point lies inside the surface.
        /// </summary>
        public bool IsPointWithinBounds(Point point)
        {
            return point.X >= 0 && point.Y >= 0 && point.X <= ActualWidth && point.Y <= ActualHeight;
        }

        /// <summary>
        /// The object SuspendUpdates returns.
        /// </summary>
        private sealed class UpdateSuspender : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }

    /// <summary>
    /// The panel behind the series that holds the grid lines.
    /// </summary>
    public class GridLinesPanel : Canvas
    {
    }

    /// <summary>
    /// When a surface draws after a change.
    /// </summary>
    public enum RenderPriority
    {
        Normal,
        Immediate
    }
}
