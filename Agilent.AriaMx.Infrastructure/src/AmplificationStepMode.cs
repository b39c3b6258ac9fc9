/*
 * Names the amplification step layouts; the last two unnumbered members take 3 and 4.
 */
namespace Agilent.AriaMx.Infrastructure
{
    public enum AmplificationStepMode
    {
        None = 0,
        TwoSteps = 1,
        ThreeSteps = 2,
        AnnealingAndExtension,
        AnnealingWithAcquisitionAndExtension
    }
}
