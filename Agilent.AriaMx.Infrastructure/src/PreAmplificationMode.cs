/*
 * Lists the pre-amplification options; None is 0 and the rest count up from 1 in order.
 */
namespace Agilent.AriaMx.Infrastructure


{
    public enum PreAmplificationMode
    {
        None = 0,
        UDG,
        RT,
        HotStart,
        UDGWithHotStart,
        RTWithHotStart,
        AnnealingAndInitialDenaturation,
        AnnealingAndInitialDenaturationWithCollection,
        Extension,
        ExtensionUsingExternalPrimer,
        ExtensionUsingExternalPrimerWithCollection
    }
}
