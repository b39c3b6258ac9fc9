using Agilent.AriaMx.ModelNew.Generic.ChartSetting;

namespace Agilent.AriaMx.Module.Analysis.Models
{
    /// <summary>
    /// Data to update the legend list item.
    /// </summary>
    public struct UpdatedLegendListItem
    {
        /// <summary>
        /// Get or set the legend information.
        /// </summary>
        public LegendListInfo Legend { get; set; }

        /// <summary>
        /// Get or set the chart setting key.
        /// </summary>
        public ChartSettingKey ChartKey { get; set; }

        /// <summary>
        /// Get or set the value whether the chart is reset or not.
        /// </summary>
        public bool IsReset { get; set; }
    }
}
