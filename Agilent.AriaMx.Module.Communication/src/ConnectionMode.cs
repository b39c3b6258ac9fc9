namespace Agilent.AriaMx.Module.Communication
{
    /// <summary>
    /// Mode byte sent with an equipment status request; the number follows the instrument's
    /// mode flag for monitoring (capture 1, monitor 2, release 3).
    /// </summary>
    public enum ConnectionMode : byte
    {
        /// <summary>
        /// Monitor the instrument.
        /// </summary>
        MONITOR = 2
    }
}
