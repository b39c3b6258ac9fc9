/*
 * Keeps a registry of experiment auditors keyed by string and serves the audit viewer's database
 * queries. Creating, removing, checking and fetching auditors all run under one lock and reject a
 * null or empty key; creation refuses a duplicate key and removal disposes the auditor it takes
 * out. For display, it loads experiment information from storage and turns an experiment's stored
 * logs into per-snapshot groups with reformatted descriptions. One shared instance is exported.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.AuditTrailServices;
using System.Collections.ObjectModel;
using Agilent.AriaMx.Storage;
using System.Xaml;
using Telerik.Reporting.Processing;
using System.Collections;
using System.Data;
using Agilent.AriaMx.CommonControls;

namespace Agilent.AriaMx.Module.AuditTrail
{
    /// <summary>
    /// Service implementation for AuditTrail.
    /// </summary>
    [Export(typeof(IAuditTrailService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AuditTrailService : IAuditTrailService, IDisposable
    {
         #region Member Variables

        private readonly ISystemAuditor r_systemAuditor;
        private readonly Dictionary<string, IExperimentAuditor> r_expirementAuditors;
        private readonly IStorage r_storageManager;
        /// <summary>
        /// Guards r_expirementAuditors; each auditor method holds it so concurrent callers see a
        /// consistent dictionary.
        /// </summary>
        private readonly object r_lockObj = new object();

        #endregion  // Member Variables
 
        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="AuditTrailService"/>.
        /// </summary>
        /// <param name="systemAuditor">System auditor</param>
        /// <param name="storageManager">store manager</param>
        [ImportingConstructor]
        private AuditTrailService (ISystemAuditor systemAuditor, IStorage storageManager )
        {
            this.r_expirementAuditors = new Dictionary<string, IExperimentAuditor>();
            this.r_systemAuditor = systemAuditor;
            r_storageManager = storageManager;
        }
        #endregion  // Constructors

        #region IAuditTrailService Members

        /// <summary>
        /// Get experiment auditor instance for a given key.
        /// </summary>
        /// <param name="key">Unique key associated with experiment.</param>
        /// <returns><see cref="IExperimentAuditor"/> instance.</returns>
        public IExperimentAuditor CreateExperimentAuditor(string key)
        {
            lock (this.r_lockObj)
            {
                if (String.IsNullOrEmpty(key))
                {
                    throw new ArgumentException("key");
                }

                if (this.r_expirementAuditors.ContainsKey(key))
                {
                    // A key can be registered only once; it must be removed before it can be
                    // created again.
                    throw new InvalidOperationException(string.Format("Key {0} already exists in dictionary.",key));
                }

                var auditor = new ExperimentAuditor(key);
                this.r_expirementAuditors.Add(key, auditor);

                return auditor;
            }
        }

        /// <summary>
        /// Remove experiment auditor from audit container.
        /// </summary>
        /// <param name="key">key</param>
        public void RemoveExperimentAuditor(string key)
        {
            lock (this.r_lockObj)
            {
                if (String.IsNullOrEmpty(key))
                {
                    throw new ArgumentException("key");
                }

                if (!this.r_expirementAuditors.ContainsKey(key))
                {
                    throw new KeyNotFoundException(string.Format("Key {0} does not exists in dictionary.", key));
                }
                var auditor = this.r_expirementAuditors[key];
                // The auditor leaves the dictionary before it is disposed, so no caller can fetch
                // it from here once disposal begins.
                this.r_expirementAuditors.Remove(key);
                auditor.Dispose();                
            }
        }

        /// <summary>
        /// Experiment auditor exists in container.
        /// </summary>
        /// <param name="key">key</param>
        /// <returns>True if experiment auditor exists else false.</returns>
        public bool ExperimentAuditorExists(string key)
        {
            lock (this.r_lockObj)
            {
                if (String.IsNullOrEmpty(key))
                {
                    throw new ArgumentException("key");
                }
                return this.r_expirementAuditors.ContainsKey(key);
            }
        }

        /// <summary>
        /// Unlike ExperimentAuditorExists, a missing key throws KeyNotFoundException instead of
        /// returning false.
        /// </summary>
        public IExperimentAuditor GetExperimentAuditor(string key)
        {
            lock (this.r_lockObj)
            {
                if (String.IsNullOrEmpty(key))
                {
                    throw new ArgumentException("key");
                }

                if (!this.r_expirementAuditors.ContainsKey(key))
                {
                    throw new KeyNotFoundException(string.Format("Key {0} does not exists in dictionary.", key));
                }

                return this.r_expirementAuditors[key];
            }
        }

        public ISystemAuditor SystemAuditorInstance
        {
            get
            {
                return this.r_systemAuditor;
            }
        }

        internal ObservableCollection<ComplianceExperimentInfo> GetExperimentsFromDatabase()
        {
            // The 'as' cast yields null if storage returns any collection type other than
            // ObservableCollection<ComplianceExperimentInfo>.
            return r_storageManager.GetAllExperimentInformationFromDatabase() as ObservableCollection<ComplianceExperimentInfo>;
        }

        internal IList<LogResult> GetExperimentAuditLogs (HierarchicalDataInfo<ExperimentDataInfo> experimentNode)
        {
            // The direct cast requires storage to return a List<LogResult>; any other type throws
            // InvalidCastException.
            var logs = (List<LogResult>) r_storageManager.GetExperimentAuditLogs(experimentNode.Data.ComplianceExperimentInfo.ExperimentId);
            return PopulateLogDescription(experimentNode, logs);
        }

        /// <summary>
        /// Groups the logs by snapshot: for each child snapshot in order, the logs whose timestamp
        /// equals the snapshot date go to LogRecordFormatter with the user name and full name taken
        /// from the first of them. Logs matching no snapshot are dropped, and a snapshot without
        /// logs adds nothing.
        /// </summary>
        private List<LogResult> PopulateLogDescription (HierarchicalDataInfo<ExperimentDataInfo> experimentNode, List<LogResult> auditLogs)
        {
            List<LogResult> resultList = new List<LogResult>();
            foreach (HierarchicalDataInfo<ExperimentDataInfo> snapshot in experimentNode.Children)
            {
                // For example, with snapshots A and B and five logs, two stamped with A's date,
                // two with B's and one with neither, the result holds four entries, A's before
                // B's.
                IEnumerable<LogResult> currentSnapshotLogs = auditLogs.Where(lg => lg.Timestamp == snapshot.Data.ComplianceExperimentInfo.Date);
                List<LogResult> tempList = new List<LogResult>(currentSnapshotLogs);
                if (tempList.Count > 0)
                {
                    var userName = tempList[0].Username;
                    var userFullName = tempList[0].UserFullName;
                    resultList.AddRange(LogRecordFormatter.RemoveDelimitersFromLog(tempList, snapshot, userName, userFullName));
                }
            }
            return resultList;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Dispose audit trail service.
        /// </summary>
        public void Dispose()
        {
            // Dispose(bool) has an empty body, so auditors still registered are disposed only
            // through RemoveExperimentAuditor.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose audit trail service.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion
    }
}
