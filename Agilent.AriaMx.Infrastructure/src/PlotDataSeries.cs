using System.Windows.Media;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// The points of one plotted series as they are exported: the plate and target it belongs to,
    /// its label and its X and Y values.
    /// </summary>
    public class PlotDataSeries
    {
        /// <summary>
        /// The index of the plate of the series.
        /// </summary>
        public int PlateIndex { get; set; }

        /// <summary>
        /// The name of the plate of the series.
        /// </summary>
        public string PlateName { get; set; }

        /// <summary>
        /// The label of the series.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// The target of the series.
        /// </summary>
        public string Target { get; set; }

        /// <summary>
        /// The threshold fluorescence (dR) of the series.
        /// </summary>
        public double TFdRValue { get; set; }

        /// <summary>
        /// The X values.
        /// </summary>
        public DoubleCollection XValues { get; set; }

        /// <summary>
        /// The Y values.
        /// </summary>
        public DoubleCollection Values { get; set; }
    }
}
