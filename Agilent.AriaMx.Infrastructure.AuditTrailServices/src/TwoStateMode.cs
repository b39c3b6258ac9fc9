/*
 * Chooses which pair of words TwoStateValueManager writes for a boolean; Standard and NONE have no
 * pair there.
 */
namespace Agilent.AriaMx.Infrastructure.AuditTrailServices
{
    public enum TwoStateMode
    {
        CheckUncheck,
        OnOff,
        EnabledDisabled,
        FluorescenceCq,
        AutoManual,
        HorizontalVertical,
        Log2Fold,
        LockUnlock,
        SelectedOrUnselected,
        ShowOrNot,
        Standard,
        NONE,
        StringValue
    }
}
