/*
 * Declares six data marker selection kinds as a plain enum without explicit values.
 */
namespace Agilent.AriaMx.Module.ThermalProfile
{
    public enum DataMarkerSelectionType
    {
        All,
        Amp,
        Melt,
        First,
        AnyPlateRun,
        FirstData
    }
}
