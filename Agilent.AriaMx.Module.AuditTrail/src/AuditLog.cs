using System;
using System.Collections.Generic;
 
using Agilent.AriaMx.Infrastructure.AuditTrailServices;

namespace Agilent.AriaMx.Module.AuditTrail
{
    /// <summary>
    /// Cache client log in in-memory structure, not database level.
    /// Each entries represents one log row in our database main tables.
    /// </summary>
    public class AuditLog : IAuditLog
    {
        #region Constants

        /// <summary>
        /// Same block size as in LogRecordFormatter; the two values are separate and must be
        /// changed together.
        /// </summary>
        private const int DB_RECORD_SIZE = 512;

        #endregion

        #region member variable

        /// <summary>
        /// Defines readonly List of type string which holds log list.
        /// </summary>
        private readonly List<string> r_auditLog;

        /// <summary>
        /// Defines readonnly object for locking purpose, while accessing list
        /// </summary>
        readonly object r_lockObj = new object();
        #endregion

        #region Constructors

        /// <summary>
        /// The list is created once and never replaced, so every access can use the one lock
        /// object.
        /// </summary>
        public AuditLog()
        {
            r_auditLog = new List<string>();
        }
        #endregion

        #region methods

        /// <summary>
        /// Add new log into cache.
        /// </summary>
        /// <param name="text">log content</param>
        public void AddLog(string text)
        {
            // Entries keep the order in which they were added, and the formatter joins them in
            // that order.
            lock (r_lockObj)
            {
                r_auditLog.Add(text);
            }           
        }

        /// <summary>
        /// Clear all cached log.
        /// </summary>
        public void ClearLog()
        {
            // Clears only the in-memory cache; anything already formatted by GetAuditLogs is not
            // touched.
            lock (r_lockObj)
            {
                r_auditLog.Clear();
            }            
        }

        /// <summary>
        /// Get audit log from in-memory storage.
        /// </summary>
        /// <returns>
        /// List string of logs
        /// </returns>
        internal IList<string> GetAuditLogs()
        {
            IList<string> result = null;

            // The formatter reads the list inside the lock so that an entry added at the same time
            // cannot change it during enumeration.
            lock (r_lockObj)
            {
                // Returns new 512-character blocks, so the caller can use the result without
                // holding the lock.
                result =  LogRecordFormatter.CreateDelimitedLogRecord(r_auditLog);
            }            

            return result;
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
            if (disposing)
            {                
                // Disposal only empties the cache; the instance can still be used afterwards.
                lock (r_lockObj)
                {
                    r_auditLog.Clear();
                }
            }

        }

        #endregion
    }
}
