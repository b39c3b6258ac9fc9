/*
 * Value holder pairing a plot selection with an enabled flag.
 */
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;

namespace Agilent.AriaMx.Module.Analysis
{
  public struct PlotsSelectionData
  {
    public Plots SelectedPlots { get; set; }
    public bool IsEnabled { get; set; }
  }
}
