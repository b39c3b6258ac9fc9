/*
 * Groups a chosen plot kind with selected result data and a highlight flag.
 */
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;

namespace Agilent.AriaMx.Module.Analysis
{
  public class HighlightedResultData
  {
    public Plots CurrentPlot { get; set; }
    public SelectedResultData ResultData { get; set; }
    public bool IsHighlighted { get; set; }
  }
}
