// A stand-in for the C1 WPF chart library (its trend line extension), written for this project;
// it draws nothing and fits nothing.
namespace C1.WPF.C1Chart.Extended
{
    /// <summary>
    /// A series drawn as a fitted curve through its points.
    /// </summary>
    public class TrendLine : XYDataSeries
    {
        /// <summary>
        /// The kind of fit.
        /// </summary>
        public FitType FitType { get; set; }
    }

    /// <summary>
    /// Kinds of fit of a trend line.
    /// </summary>
    public enum FitType
    {
        Log
    }
}
