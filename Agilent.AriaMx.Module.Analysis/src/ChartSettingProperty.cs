/*
 * Names the chart settings that can be identified one by one: title, font sizes, colors, grid
 * lines, legend, plot coloring, axis markers and axis limits and scaling.
 */
namespace Agilent.AriaMx.Module.Analysis
{
    public enum ChartSettingProperty
    {
        GraphTitle,
        FontSizes,
        BackgroundColor,
        GridLineColor,
        GridLineType,
        LegendList,
        PlotColorsBy,
        LegendPosition,
        ShowGridLinesType,
        ShowLegend,
        AxisMarker,
        IsAutoLimit,
        IsLogarithmic,
        IsReversed,
        Max,
        Min,
        PlotLocationSetting
    }
}
