/*
 * Tells apart the two efficiencies settings areas: relative quantity and target information.
 */
namespace Agilent.AriaMx.Module.Analysis
{
    public enum EfficienciesSettingsArea
    {
        RelativeQuantity,
        TargetInformation
    }
}
