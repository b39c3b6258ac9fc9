using System;

namespace Agilent.AriaMx.Infrastructure.AuditTrailServices
{
    /// <summary>
    /// Specifies the service for Manage Audit Trail based on the class design.
    /// </summary>
    public interface IAuditTrailService : IDisposable
    {
        /// <summary>
        /// Creates a new Experiment Auditor object.
        /// </summary>
        /// <param name="key">Experiment Auditor key.</param>
        /// <returns>Returns Experiment Auditor object matching key.</returns>
        IExperimentAuditor CreateExperimentAuditor(string key);

        /// <summary>
        /// Removes old Experiment Auditor object matching key value.
        /// </summary>
        /// <param name="key">Experiment Auditor key.</param>
        void RemoveExperimentAuditor(string key);

        /// <summary>
        /// Returns true if Experiment Auditor object with given key exists.
        /// </summary>
        /// <param name="key">Experiment Auditor key.</param>
        /// <returns>Returns true if the Experiment Auditor with given key exists.</returns>
        bool ExperimentAuditorExists(string key);

        /// <summary>
        /// Returns Experiment Auditor object with matching key.
        /// </summary>
        /// <param name="key">Experiment Auditor key.</param>
        /// <returns>Returns Experiment Auditor object mathcing key.</returns>
        IExperimentAuditor GetExperimentAuditor(string key);

        /// <summary>
        /// System Auditor instance.
        /// </summary>
        ISystemAuditor SystemAuditorInstance { get; }
    }
}
