/*
 * Declares eleven members, valued 0 through 10 in declaration order, naming settings and actions
 * for allele discrimination.
 */
namespace Agilent.AriaMx.Module.Analysis
{
    public enum AlleleDiscriminationSettingsProperty
    {
        UseCt,
        LastCycle,
        AlleleAGroupName,
        AlleleBGroupName,
        AlleleBothGroupName,
        ResetGenotypes,
        DisplayAll,
        GenotypeCallNone,
        GenotypeCallAuto,
        GenotypeCallManual,
        SetExcludedDataPoint
    }
}
