namespace Agilent.AriaMx.Communication.CommunicatorService
{
    /// <summary>
    /// This enumeration specifies the different status types supported
    /// </summary>
    public enum StatusType
    {
        /// <summary>
        ///  OK status type received
        /// </summary>
        S_OK = 1,
        /// <summary>
        /// Error status type received
        /// </summary>
        S_ERR = 2,
        /// <summary>
        /// if timedout
        /// </summary>
        S_TIMEDOUT = 3
    }
}
