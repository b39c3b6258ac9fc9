namespace Agilent.AriaMx.Module.Qualification
{
    /// <summary>
    /// The instrument the tests of a run are for; the dialog starts a run with none, and the
    /// instrument tests select their instrument themselves.
    /// </summary>
    public class InstrumentDetails
    {
    }
}
