namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// Socket Thread State
    /// </summary>
    public enum InstrumentSocketState
    {
        /// <summary>
        /// Thread initialized.
        /// </summary>
        Initialized = 0,

        /// <summary>
        /// Thread state is in unknown state.
        /// </summary>
        Unknown = 1,

        /// <summary>
        /// Communication thread had return COM error.
        /// </summary>
        COMError = 2,

        /// <summary>
        /// Communication thread had return COM unregistered error.
        /// </summary>
        COMUnRegistered = 3,

        /// <summary>
        /// Communication thread had return COM not found error.
        /// </summary>
        COMNotFound = 4
    }
}
