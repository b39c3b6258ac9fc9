namespace Agilent.AriaMx.Configuration
{
    /// <summary>
    /// The share of the signal of another filter set that a filter set sees (one Crosstalk element
    /// with filtersetName, Percentage and DefaultValue attributes).
    /// </summary>
    public class CrosstalkCorrectionInfo
    {
        /// <summary>
        /// Gets or sets the display name of the other filter set, e.g. "ROX".
        /// </summary>
        public string FiltersetName { get; set; }

        /// <summary>
        /// Gets or sets the correction in percent.
        /// </summary>
        public double Percentage { get; set; }

        /// <summary>
        /// Gets or sets the factory correction in percent, the one a reset goes back to.
        /// </summary>
        public double DefaultValue { get; set; }
    }
}
