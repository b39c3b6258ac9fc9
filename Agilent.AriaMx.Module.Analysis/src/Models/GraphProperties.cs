/*
 * Groups one graph's settings: plot type, chart setting, properties-panel option, MEA-options flag
 * and threshold control settings, all plainly settable.
 */
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;

namespace Agilent.AriaMx.Module.Analysis.Models
{
    public class GraphProperties
    {
        public Plots PlotType { get; set; }
        public ChartSetting ChartSetting { get; set; }
        public GraphPropertiesPanelOption GraphPropertiesPanelOption { get; set; }
        public bool ShowMEAOptions { get; set; }
        public ThresholdControlSettings ThresholdSettings { get; set; }
    }
}
