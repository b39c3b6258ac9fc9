namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// User configuration saved by the user configuration storage: whether the manual genotype call
    /// message is still shown.
    /// </summary>
    public class ManualGenotypeCallConfiguration
    {
        /// <summary>
        /// Gets or sets a value indicating whether the manual genotype call message is shown.
        /// </summary>
        public bool IsShowManualGenotypeCallMessage { get; set; }
    }
}
