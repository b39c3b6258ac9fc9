using System;

namespace Agilent.AriaMx.Infrastructure.AuditTrailServices
{
    /// <summary>
    /// Specifies Experiment Auditor based on the class design.
    /// </summary>
    public interface IExperimentAuditor : IDisposable
    {
        /// <summary>
        /// Experiment Auditor key.
        /// </summary>
        string Key { get; }

        /// <summary>
        /// Gets or sets a value indicating whether to update AuditTrail information.
        /// </summary>
        bool IgnoreAuditTrail { get; set; }

        /// <summary>
        /// Writes audit trails to a log as well as writes to the experiment file.
        /// </summary>
        /// <param name="log">Log to be written.</param>
        void Write(string log);

        /// <summary>
        /// Compose Experiment Audit Trail.
        /// </summary>
        /// <param name="complianceExperimentInfo">Compliance Experiment Information.</param>
        void ComposeExperimentAuditTrail(ComplianceExperimentInfo complianceExperimentInfo);
        /// <summary>
        /// Clears the auditor's cached log entries; the experiment file is not mentioned by this
        /// member.
        /// </summary>
        void ClearLogCache();
    }
}
