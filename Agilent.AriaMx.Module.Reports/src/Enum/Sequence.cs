namespace Agilent.AriaMx.Module.Reports.Enum
{
    /// <summary>
    /// The sequence of a target shown in the RDML target section.
    /// </summary>
    public enum Sequence
    {
        /// <summary>
        /// Forward primer
        /// </summary>
        ForwardPrimer,

        /// <summary>
        /// Reverse primer
        /// </summary>
        ReversePrimer,

        /// <summary>
        /// First probe
        /// </summary>
        Probe1,

        /// <summary>
        /// Second probe
        /// </summary>
        Probe2,

        /// <summary>
        /// Amplicon
        /// </summary>
        Amplicon
    }
}
