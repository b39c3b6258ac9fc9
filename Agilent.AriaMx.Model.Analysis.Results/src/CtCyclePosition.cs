namespace Agilent.AriaMx.Model.Analysis.Results
{
    /// <summary>
    /// Denotes the PCR Cycle before/on/after the Ct value.
    /// </summary>
    public enum CtCyclePosition
    {
        /// <summary>
        /// Only the cycles directly before, on and after Ct are distinguished.
        /// </summary>
        CycleBeforeCt,
        CycleOnCt,
        CycleAfterCt
    }
}
