/*
 * Pairs a plot arrangement mode with a plot child view model.
 */
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;

namespace Agilent.AriaMx.Module.Analysis.Models
{
    public struct PlotWindowLocationData
    {
        public PlotArrangementMode ArrangeMode { get; set; }
        public PlotsChildControlViewModel child { get; set; }
    }
}
