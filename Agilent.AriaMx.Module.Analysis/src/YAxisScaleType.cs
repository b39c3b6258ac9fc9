/*
 * Chooses a logarithmic or linear Y axis. Log comes first, so it is the default value.
 */
namespace Agilent.AriaMx.Module.Analysis
{
    public enum YAxisScaleType
    {
        Log,
        Linear
    }
}
