namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// Instrument User Level
    /// </summary>
    public enum InstrumentUserLevel
    {
        /// <summary>
        /// Numbers match the user level codes the instrument uses; the text after each gives its
        /// name on the instrument.
        /// </summary>
        None = 0,           // 0   Undefined (undefined)
        Administrator = 1,  // 1   Administrator (admin)
        User = 2,           // 2   General (general)
        Guest = 3,          // 3   Guest (guest)
        IQT = 4,            // 4   IQT(iqz)
        Operator,           // level of a logged-in user who is not a CFR user
        CFRGuest            // guest on the local simulated instrument in CFR compliance mode
    }
}
