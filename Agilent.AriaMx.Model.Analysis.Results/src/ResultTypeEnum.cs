namespace Agilent.AriaMx.Model.Analysis.Results
{
    /// <summary>
    /// Quantitation results types. Currently these are used for RQC analysis.
    /// </summary>
    public enum ResultType
    {
        /// <summary>
        /// Relative quantitation series. The average, plus and minus standard deviation values are
        /// separate results, not flags on RQC.
        /// </summary>
        RQC,
        RQCCtAverage,
        RQCAvgPlusStandardDeviation,
        RQCAvgMinusStandardDeviation,
        CalibratorStandardDeviation,
        NormalizerStandardDeviation,
        CalibratorCvValues,
        NormalizerCvValues,
    }
    /// <summary>
    /// The result types used in the Derived Statistics scatter plot.
    /// </summary>
    public enum ScatterPointType
    {
        /// <summary>
        /// The prefixes R, dR, Rn and dRn name the fluorescence form a statistic is computed from.
        /// </summary>
        dRCtValue,
        dRnCtValue,
        RLastFluoroscence,
        dRLastFluoroscence,
        RnLastFluoroscence,
        dRnLastFluoroscence,
        RLastByRFirstFluoroscence,
        RPre,
        RPost,
        RnPre,
        RnPost,
        RPostMinusRPre,
        RnPostMinusRnPre,
        RPostByRPre
    }
    
}
