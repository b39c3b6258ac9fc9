/*
 * Names the threshold fluorescence settings: start cycle, end cycle and sigma multiplier.
 */
namespace Agilent.AriaMx.Module.Analysis
{
    public enum ThresholdFluorescenceSettingsType
    {
        StartCycle,
        EndCycle,
        SigmaMultiplier
    }
}
