namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// Instrument Status Confirmation
    /// </summary>
    public interface IStatusConfirmationResponse
    {
        /// <summary>
        /// Instrument IP address
        /// </summary>
        string ServerIPAddress { get; }

        /// <summary>
        /// Is Status Confirmation request Release Confirmation
        /// </summary>
        bool Release { get; }

        /// <summary>
        /// Is Status Confirmation request Success
        /// </summary>
        bool Success { get; }

    }

}
