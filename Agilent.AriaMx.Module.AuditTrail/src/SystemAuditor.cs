/*
 * Passes system log writes and reads straight to the injected IStorage, with no caching or
 * formatting of its own. Because of CreationPolicy.Shared, MEF gives every importer of
 * ISystemAuditor the same instance, and the importing constructor receives the storage from the
 * container.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;

using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.AuditTrailServices;
using Agilent.AriaMx.Storage;

namespace Agilent.AriaMx.Module.AuditTrail
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ISystemAuditor))]
    public class SystemAuditor : ISystemAuditor
    {
        #region Member variables

        /// <summary>
        /// data storage instance
        /// </summary>
        private readonly IStorage r_storage;
        
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemAuditor" /> class.
        /// </summary>
        [ImportingConstructor]
        public SystemAuditor(IStorage storage)
        {
            r_storage = storage;
        }

        #endregion

        #region methods

        public void WriteLog(UserDetails userDetails, string dataDescription)
        {
            // Both arguments are forwarded unchanged, with no null check at this level.
            r_storage.WriteSystemLog(userDetails, dataDescription);
        }

        /// <summary>
        /// Get system logs from storage.
        /// </summary>
        /// <returns>
        /// List of system log entries
        /// </returns>
        internal IList<LogResult> GetSystemLogs()
        {
            // The as-cast yields null rather than throwing when the storage's result is not an
            // IList<LogResult>, so callers must handle a null list.
            return r_storage.GetSystemLogs() as IList<LogResult>;
        }
        #endregion

        #region IDisposable Implementation

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion
    }
}
