/*
 * Groups of results that IPlateAnalysis adds or removes together.
 */
namespace Agilent.AriaMx.Model.Analysis
{
    public enum AnalysisResultsGroup
    {
        StandardCurve,
        ScatterPlot,
        RelativeQuantityAndErrorBars,
        MeltCurveAndDifferencePlots,
        TextReport,
        Global
    }
}
