/*
 * A runtime report bundling runtime and thermal cycling status with CFR and non-CFR file counts.
 */
namespace Agilent.AriaMx.Communication
{
    public interface IRuntimeMessage
    {
        IRuntimeStatus RuntimeStatus { get; }
        IThermalCyclingStatus ThermalProfileStatus { get; }
        int CFRFiles { get; }
        int NonCFRFiles { get; }
    }
}
