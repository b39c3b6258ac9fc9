/*
 * Three target states, Empty, Half and Full, numbered 0 to 2.
 */
namespace Agilent.AriaMx.Infrastructure
{
    public enum TargetStatus
    {
        Empty,
        Half,
        Full
    }
}
