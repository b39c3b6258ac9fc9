/*
 * Three fill states, none, first cycle or last cycle, as plain enum values.
 */
namespace Agilent.AriaMx.Module.ThermalProfile
{
    public enum ProgressRegionFillState
    {
        None,
        FirstCycle,
        LastCycle
    }
}
