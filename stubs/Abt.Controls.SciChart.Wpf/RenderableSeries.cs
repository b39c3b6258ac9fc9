// A stand-in for the SciChart 1.x WPF chart library, written for this project: series that keep
// their data and looks; nothing is drawn, so a hit test never hits.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Abt.Controls.SciChart
{
    /// <summary>
    /// A series shown on a surface.
    /// </summary>
    public interface IRenderableSeries
    {
        /// <summary>
        /// The data of the series.
        /// </summary>
        IDataSeries DataSeries { get; set; }

        /// <summary>
        /// The colour of the series.
        /// </summary>
        Color SeriesColor { get; set; }

        /// <summary>
        /// The line thickness.
        /// </summary>
        int StrokeThickness { get; set; }

        /// <summary>
        /// Whether the series is selected.
        /// </summary>
        bool IsSelected { get; set; }

        /// <summary>
        /// The index of the series' data in the data set of the surface.
        /// </summary>
        int DataSeriesIndex { get; set; }

        /// <summary>
        /// Whether the series is shown.
        /// </summary>
        bool IsVisible { get; }

        /// <summary>
        /// Which series is hit at a point of the surface.
        /// </summary>
        HitTestInfo HitTest(Point point);

        /// <summary>
        /// Which series is hit at a point of the surface, within a small distance if asked.
        /// </summary>
        HitTestInfo HitTest(Point point, bool interpolate);
    }

    /// <summary>
    /// The common part of the series types.
    /// </summary>
    public abstract class BaseRenderableSeries : Control, IRenderableSeries
    {
        /// <summary>
        /// The data of the series.
        /// </summary>
        public IDataSeries DataSeries { get; set; }

        /// <summary>
        /// The colour of the series.
        /// </summary>
        public Color SeriesColor { get; set; }

        /// <summary>
        /// The line thickness.
        /// </summary>
        public int StrokeThickness { get; set; }

        /// <summary>
        /// Whether the series is selected.
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// The index of the series' data in the data set of the surface.
        /// </summary>
        public int DataSeriesIndex { get; set; }

        /// <summary>
        /// Nothing is drawn, so nothing is hit.
        /// </summary>
        public HitTestInfo HitTest(Point point)
        {
            return new HitTestInfo();
        }

        /// <summary>
        /// Nothing is drawn, so nothing is hit.
        /// </summary>
        public HitTestInfo HitTest(Point point, bool interpolate)
        {
            return new HitTestInfo();
        }
    }

    /// <summary>
    /// A series drawn as a line.
    /// </summary>
    public class FastLineRenderableSeries : BaseRenderableSeries
    {
    }

    /// <summary>
    /// A series drawn as point markers.
    /// </summary>
    public class XyScatterRenderableSeries : BaseRenderableSeries
    {
        /// <summary>
        /// The template of each point marker.
        /// </summary>
        public ControlTemplate PointMarkerTemplate { get; set; }
    }

    /// <summary>
    /// The result of a hit test.
    /// </summary>
    public struct HitTestInfo
    {
        /// <summary>
        /// Whether the series was hit.
        /// </summary>
        public bool IsHit { get; set; }

        /// <summary>
        /// The X value of the nearest point.
        /// </summary>
        public System.IComparable XValue { get; set; }

        /// <summary>
        /// The Y value of the nearest point.
        /// </summary>
        public System.IComparable YValue { get; set; }

        /// <summary>
        /// The pixel position of the nearest point.
        /// </summary>
        public Point HitTestPoint { get; set; }
    }
}
