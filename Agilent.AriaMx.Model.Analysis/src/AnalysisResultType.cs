/*
 * Kinds of analysis result. Each IAnalysisResult reports one through AnalysisType, and
 * IPlateAnalysis keys its AnalysisResults dictionary by it, so a plate analysis holds at most one
 * result per kind.
 */
namespace Agilent.AriaMx.Model.Analysis
{
    public enum AnalysisResultType
    {
        WellAnalysisResult,
        ThresholdAnalysisResult,
        StandardCurveAnalysisResult,
        ScatterPlotAnalysisResult,
        RelativeQuantityAnalysisResult,
        MeltCurveAnalysisResult,
        ErrorBarsAnalysisResult,
        AdaptiveBaselineCorrectionAnalysisResult,
        DifferencePlotsResult,
        TextReportAnalysisResult,
        FinalCallAnalysisResult,
        TmProductPlot,
        CtD,
        CurveResult,
        FeatureExtraction,
        AmpQSBatch,
        CQ,
        ExternalGlobalThresholding,
        ExternalManualThresholding,
        FluorescenceAnalysisResults,
        MeltBatch,
        QuantAnalysisResult,
        Std
    }
}
