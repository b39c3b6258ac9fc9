namespace Agilent.DalbeLix.Module.AuditTrail
{
    using Agilent.DalbeLix.Framework;
    using Agilent.DalbeLix.Infrastructure;
    using Agilent.DalbeLix.Infrastructure.ExperimentServices;
    using Agilent.DalbeLix.Infrastructure.Interfaces;
    using Agilent.DalbeLix.Infrastructure.ModuleServices;
    using Microsoft.Practices.Prism.Modularity;
    using Microsoft.Practices.Prism.Regions;

    /// <summary>
    /// Declares no members or base type, so the class holds no state and adds no behaviour itself.
    /// </summary>
    public class AuditTrailModule
    {
    }
}
