/*
 * Lists the five sections of a graph properties panel: general, axis, grid, legend and color.
 */
namespace Agilent.AriaMx.Module.Analysis
{
   public enum GraphPropertiesPanelOption
   {
      GeneralOption,
      AxisOption,
      GridOption,
      LegendOption,
      ColorOption
   }
}
