namespace Agilent.AriaMx.Infrastructure.AuditTrailServices
{
    /// <summary>
    /// Top-level section named at the start of each audit line.
    /// </summary>
    public enum AuditComponent
    {
        [LocalizeDescription("PlateSetup")]
        PlateSetup,

        [LocalizeDescription("Analysis")]
        Analysis,
    }
}
