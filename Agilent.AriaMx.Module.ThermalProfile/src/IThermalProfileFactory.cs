/*
 * Contract that returns a ThermalProfileControlViewModel for a requested ThermalProfileType.
 */
namespace Agilent.AriaMx.Module.ThermalProfile
{
    public interface IThermalProfileFactory
    {
        ThermalProfileControlViewModel GetThermalProfile(ThermalProfileType thermalProfileType);
    }
}
