namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Specifies whether user is waiting
    /// </summary>
    public enum WaitingMode
    {
        /// <summary>
        /// NotWaiting is 0, so default(WaitingMode) is NotWaiting.
        /// </summary>
        NotWaiting,
        WaitProcessing,
        WaitSaving
    }
}
