/*
 * Chooses whether a reset covers all items or only the selected ones.
 */
namespace Agilent.AriaMx.Module.Analysis
{
    public enum ResetMode
    {
        All,
        Selected
    }
}
