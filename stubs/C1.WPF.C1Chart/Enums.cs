// A stand-in for the C1 WPF chart library, written for this project: the option values the code uses.
namespace C1.WPF.C1Chart
{
    /// <summary>
    /// Kinds of plot.
    /// </summary>
    public enum ChartType
    {
        XYPlot,
        Bar,
        Column,
        LineSymbols,
        HighLowOpenClose
    }

    /// <summary>
    /// Symbol shapes.
    /// </summary>
    public enum Marker
    {
        Box,
        Diamond
    }

    /// <summary>
    /// How a series shows missing values and whether it is shown.
    /// </summary>
    public enum SeriesDisplay
    {
        ShowNaNGap,
        Hidden
    }

    /// <summary>
    /// How the distance to a data point is measured.
    /// </summary>
    public enum MeasureOption
    {
        X,
        XY
    }

    /// <summary>
    /// The direction of an axis.
    /// </summary>
    public enum AxisType
    {
        X,
        Y
    }

    /// <summary>
    /// The side of the plot area an axis stands on.
    /// </summary>
    public enum AxisPosition
    {
        Near,
        Far
    }
}
