/*
 * Six thermal profile kinds; the view below requests the Setup kind from its factory.
 */
namespace Agilent.AriaMx.Module.ThermalProfile
{
    public enum ThermalProfileType
    {
        Setup,
        Run,
        Analysis,
        EditableMini,
        PlateRun,
        Default
    }

}
