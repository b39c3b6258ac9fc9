namespace Agilent.AriaMx.Communication.CommunicatorService
{
    /// <summary>
    /// /This enumeration specifies the type of user
    /// </summary>
    public enum UserType
    {
        /// <summary>
        /// Used for comparing and invalidating user, no value is stored
        /// </summary>
        None = 0,

        /// <summary>
        /// Instrument User
        /// </summary>
        Instrument = 1,

        /// <summary>
        /// CFR User
        /// </summary>
        CFR = 2
    }
}
