namespace Agilent.AriaMx.Model.Analysis
{
    /// <summary>
    /// Contains the different modes of doing relative quantification analysis.
    /// Currently, supports DeltaCt, Livak(DeltaDeltaCt), Pfaffl and multiple normalizer analysis modes.
    /// </summary>
    public enum RQAnalysisMode
    {
        /// <summary>
        /// The modes of relative quantification analysis.
        /// </summary>
        DeltaCt,
        Livak,
        Pfaffl,
        MultiNormalizers,
        ActualConcentration
    }
}
