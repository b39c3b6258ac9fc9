using System;
using Agilent.AriaMx.Infrastructure.AuditTrailServices;

namespace Agilent.AriaMx.Infrastructure.AuditTrailServices
{
    /// <summary>
    /// Specifies System Auditor based on the class design.
    /// </summary>
    public interface ISystemAuditor : IDisposable
    {
        /// <summary>
        /// Writes log entry.
        /// </summary>
        /// <param name="userDetails">User details.</param>
        /// <param name="dataDescription">Audit trail data description.</param>
        void WriteLog(UserDetails userDetails, string dataDescription);
    }
}
