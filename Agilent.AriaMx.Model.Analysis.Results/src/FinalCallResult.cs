/*
 * Two-valued outcome of a final call, either Called or NotCalled.
 */
namespace Agilent.AriaMx.Model.Analysis.Results
{
    public enum FinalCallResult
    {
        Called, NotCalled
    }
}
