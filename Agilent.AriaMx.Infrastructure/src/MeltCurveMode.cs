namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Melt curve mode
    /// </summary>
    public enum MeltCurveMode
    {
        /// <summary>
        /// None is 0, so an unset field reads as None.
        /// </summary>
        None,
        Standard,
        HighResolution
    }
}
