/*
 * Collects audit text for one experiment in memory and hands it to a ComplianceExperimentInfo as
 * storage-sized records. Write appends each line to a private AuditLog unless IgnoreAuditTrail is
 * set, and ClearLogCache empties it. ComposeExperimentAuditTrail reads the lines through
 * AuditLog.GetAuditLogs, which joins them with newline delimiters and cuts the text into
 * 512-character blocks.
 */
using System;


using Agilent.AriaMx.Infrastructure.AuditTrailServices;

namespace Agilent.AriaMx.Module.AuditTrail
{
    public class ExperimentAuditor : IExperimentAuditor
    {
        #region Member variables

        private IAuditLog m_auditLog;

        #endregion

        #region Constructors

        public ExperimentAuditor(string key)
        {
            m_auditLog = new AuditLog();

            Key = key;
        }

        #endregion

        #region Properties

        public string Key { get; private set; }

        /// <summary>
        /// flag will be used to stop recording audit trail in case of exception in saving experiment
        /// </summary>
        public bool IgnoreAuditTrail { get; set; }

        #endregion

        #region methods

        public void ComposeExperimentAuditTrail(Agilent.AriaMx.Infrastructure.ComplianceExperimentInfo complianceExperimentInfo)
        {
            if(complianceExperimentInfo != null)
            {
                // The cast holds because the constructor is the only place m_auditLog is assigned.
                // Composing does not clear the cache, so a second call repeats earlier lines. For
                // example, a joined text of 600 characters yields two records of 512 and 88
                // characters.
                complianceExperimentInfo.AuditRecords = ((AuditLog)m_auditLog).GetAuditLogs();
            }
            else
            {
                throw new ArgumentNullException("complianceExperimentInfo");
            }
        }       

        public void Write(string log)
        {
            // Lines written while the flag is set are dropped, not deferred.
            if (IgnoreAuditTrail) return;
            m_auditLog.AddLog(log);
        }

        public void ClearLogCache()
        {
            m_auditLog.ClearLog();
        }        

        #endregion

        #region IDisposable Implementation 

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion
    }
}
