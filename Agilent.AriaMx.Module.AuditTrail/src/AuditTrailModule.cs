namespace Agilent.AriaMx.Module.AuditTrail
{
    using Microsoft.Practices.Prism.Modularity;
    using Microsoft.Practices.Prism.Regions;

    /// <summary>
    /// Declares no members, so instances carry only what object itself provides.
    /// </summary>
    public class AuditTrailModule
    {
    }
}
