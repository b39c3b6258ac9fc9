namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// Instrument Type
    /// </summary>
    public enum InstrumentUserType
    {
        None = 0,       // Undefined
        /// <summary>
        /// CFR marks an instrument with CFR-controlled logins, as taken by RequestCFRUserLogin.
        /// </summary>
        Instrument = 1, // normal
        CFR = 2         // CFR enable
    }
}
