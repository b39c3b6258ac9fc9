using Agilent.AriaMx.ModelNew.Generic;
using Agilent.AriaMx.ModelNew.PlateRun;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Infomration about the plot.
    /// </summary>
    public class PlotInfo
    {
        /// <summary>
        /// The key.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// The plot type.
        /// </summary>
        public ModelNew.Generic.ChartSetting.Plots PlotType { get; set; }

        /// <summary>
        /// The plot key.
        /// </summary>
        public string PlotKey { get; set; }

        /// <summary>
        /// The major screen.
        /// </summary>
        public MajorScreen MajorScreen { get; set; }
    }
}
