namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Enum for instrument explorer mode
    /// </summary>
    public enum InstrumentExplorerMode
    {
        /// <summary>
        /// None is 0 and so is default(InstrumentExplorerMode).
        /// </summary>
        None,
        SendConfiguration,
        OperationalTest,
        Instrument,
        RunTest,
        Connect
    }
}
