namespace Agilent.AriaMx.ExceptionHandling
{
    /// <summary>
    /// The type of error.
    /// </summary>
    public enum ErrorType
    {
        /// <summary>
        /// A general error
        /// </summary>
        GeneralError,
        /// <summary>
        /// R Error
        /// </summary>
        RError,
        /// <summary>
        /// Rn Error
        /// </summary>
        RnError,
        /// <summary>
        /// DR Error
        /// </summary>
        DRError,
        /// <summary>
        /// DRn Error
        /// </summary>
        DRnError,
        /// <summary>
        /// Threshold Fluroscence Error
        /// </summary>
        ThresholdFluroscenceError,
        /// <summary>
        /// Threshold CT Error
        /// </summary>
        ThresholdCtError,
        /// <summary>
        /// Baseline Correction End Cycle Error
        /// </summary>
        BaselineCorrectionEndCycleError,
        /// <summary>
        /// Baseline Correction Start Cycle Error
        /// </summary>
        BaselineCorrectionStartCycleError,
        /// <summary>
        /// R_QC Experiment Error
        /// </summary>
        RQCExperimentError,
        /// <summary>
        /// R_QC Target Error
        /// </summary>
        RQCTargetError,
        /// <summary>
        /// R_QC CT Average Experiment Error
        /// </summary>
        RQCCtAverageExperimentError,
        /// <summary>
        /// R_QC CT Average Target Error
        /// </summary>
        RQCCtAverageTargetError,
        /// <summary>
        /// R_QC Average Minus Standard Deviation Experiment Error
        /// </summary>
        RQCAvgMinusStandardDeviationExperimentError,
        /// <summary>
        /// R_QC Average Minus Standard Deviation Target Error
        /// </summary>
        RQCAvgMinusStandardDeviationTargetError,
        /// <summary>
        /// R_QC Average Plus Standard Deviation Experiment Error
        /// </summary>
        RQCAvgPlusStandardDeviationExperimentError,
        /// <summary>
        /// R_QC Average Plus Standard Deviation Target Error
        /// </summary>
        RQCAvgPlusStandardDeviationTargetError,
        /// <summary>
        /// Relative Quantity Standard Deviation Experiment Error
        /// </summary>
        RelativeQuantityStandardDeviationExperimentError,
        /// <summary>
        /// Relative Quantity Standard Deviation Target Error
        /// </summary>
        RelativeQuantityStandardDeviationTargetError,
        /// <summary>
        /// Relative Quantity Coefficient of Variance Experiment Error
        /// </summary>
        RelativeQuantityCvExperimentError,
        /// <summary>
        /// Relative Quantity Coefficient of Variance Target Error
        /// </summary>
        RelativeQuantityCvTargetError,
        /// <summary>
        /// Error Bar Error
        /// </summary>
        ErrorBarError,
        /// <summary>
        /// Standard Curve Error
        /// </summary>
        StandardCurveError,
        /// <summary>
        /// Standard Curve Experiment Error
        /// </summary>
        StandardCurveExperimentError,
        /// <summary>
        /// Final Call Error
        /// </summary>
        FinalCallError,
        /// <summary>
        /// Scatter Point Error
        /// </summary>
        ScatterPointError,
        /// <summary>
        /// PValue Error
        /// </summary>
        PValueError,
        /// <summary>
        /// MeltCurve R Error
        /// </summary>
        MeltCurveRError,
        /// <summary>
        /// MeltCurve Rn Error
        /// </summary>
        MeltCurveRnError,
        /// <summary>
        /// MeltCurve R Dash Error
        /// </summary>
        MeltCurveRDashError,
        /// <summary>
        /// MeltCurve Rn Dash Error
        /// </summary>
        MeltCurveRnDashError,
        /// <summary>
        /// Melting Temperature Error
        /// </summary>
        MeltingTemperatureError,
        /// <summary>
        /// Error types of the analysis results (part 023)
        /// </summary>
        ALL,
        AdaptiveEndCycleFound,
        AnalysisComputationErrorType,
        AnalysisInvalid,
        CompuationOfRFailed,
        CompuationOfRampFailed,
        CompuationOfRdashFailed,
        CompuationOfRnDashFailed,
        CompuationOfRnFailed,
        ErrorBarsComputationError,
        NormCVError,
        NormCVErrorForDye,
        NormStDevError,
        NormStDevErrorForDye,
        OneOrMoreWellPathContainsNull,
        OneOrMoreWellPathContainsZero,
        RQCAvgCommonError,
        RQCAvgErrorForDye,
        RQCAvgMinusStdError,
        RQCAvgMinusStdErrorForDye,
        RQCAvgPlusStdError,
        RQCAvgPlusStdErrorForDye,
        RQCErrorForDye,
        RQCommonError,
        ScatterPlotError,
        SomeDyeControlErrorData,
        SomeDyeModelErrorData,
        StandardCurveComputationErrorType,
        THRESHOLD_CALCULATION,
        THRESHOLD_CYCLE,
        ThresholdFluorescenceErrorType
    }
}
