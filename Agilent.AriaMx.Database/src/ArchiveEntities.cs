/*
 * Serves as the Entity Framework object context for the archive tables and exposes one ObjectSet
 * per entity type. Each constructor chooses where the connection comes from, fixes the default
 * container name to ArchiveEntities and then turns on lazy loading, so navigation properties fetch
 * related rows on first access. The entity-set properties create their ObjectSet on first read and
 * cache it for the life of the context. The AddTo methods queue new objects into the matching set,
 * and the next SaveChanges call inserts them.
 */
using System.Data.Objects;
using System.Data.EntityClient;
using System.Data.Objects.DataClasses; 
namespace Agilent.AriaMx.Database
{
    public class ArchiveEntities : ObjectContext
    {
        /// <summary>
        /// The "name=" prefix tells the base class to read the named connection string from the
        /// application configuration.
        /// </summary>
        public ArchiveEntities()
            : base("name=ArchiveEntities", "ArchiveEntities")
        {
            this.ContextOptions.LazyLoadingEnabled = true;
        }
        /// <summary>
        /// The caller supplies the connection string; the container name stays fixed, so only the
        /// connection can vary.
        /// </summary>
        public ArchiveEntities(string connectionString)
            : base(connectionString, "ArchiveEntities")
        {
            this.ContextOptions.LazyLoadingEnabled = true;
        }
        /// <summary>
        /// Builds the context on a connection the caller already created instead of opening one
        /// from configuration.
        /// </summary>
        public ArchiveEntities(EntityConnection connection)
            : base(connection, "ArchiveEntities")
        {
            this.ContextOptions.LazyLoadingEnabled = true;
        }
        /// <summary>
        /// These cache fields start null, and each is filled the first time its property getter
        /// runs.
        /// </summary>
        private ObjectSet<ArchiveAuditTrail> _ArchiveAuditTrail;
        private ObjectSet<ArchiveExperiment_Master> _ArchiveExperiment_Master;
        private ObjectSet<ArchiveExperimentModifiedData> _ArchiveExperimentModifiedData;
        private ObjectSet<Transactions> _Transactions;
        private ObjectSet<ArchiveLock> _ArchiveLock;
        #region Entity Sets
        public ObjectSet<ArchiveAuditTrail> ArchiveAuditTrail
        {
            get
            {
                // Creating the set only once means every read returns the same ObjectSet instance.
                // The string passed to CreateObjectSet has to match an entity set name in the
                // ArchiveEntities container.
                if ((_ArchiveAuditTrail == null))
                {
                    _ArchiveAuditTrail = base.CreateObjectSet<ArchiveAuditTrail>("ArchiveAuditTrail");
                }
                return _ArchiveAuditTrail;
            }
        }
        public ObjectSet<ArchiveExperiment_Master> ArchiveExperiment_Master
        {
            get
            {
                if ((_ArchiveExperiment_Master == null))
                {
                    _ArchiveExperiment_Master = base.CreateObjectSet<ArchiveExperiment_Master>("ArchiveExperiment_Master");
                }
                return _ArchiveExperiment_Master;
            }
        }
        public ObjectSet<ArchiveExperimentModifiedData> ArchiveExperimentModifiedData
        {
            get
            {
                if ((_ArchiveExperimentModifiedData == null))
                {
                    _ArchiveExperimentModifiedData = base.CreateObjectSet<ArchiveExperimentModifiedData>("ArchiveExperimentModifiedData");
                }
                return _ArchiveExperimentModifiedData;
            }
        }
        public ObjectSet<Transactions> Transactions
        {
            get
            {
                if ((_Transactions == null))
                {
                    _Transactions = base.CreateObjectSet<Transactions>("Transactions");
                }
                return _Transactions;
            }
        }
        public ObjectSet<ArchiveLock> ArchiveLock
        {
            get
            {
                if ((_ArchiveLock == null))
                {
                    _ArchiveLock = base.CreateObjectSet<ArchiveLock>("ArchiveLock");
                }
                return _ArchiveLock;
            }
        }
        #endregion
        #region AddTo Methods
        public void AddToArchiveAuditTrail(ArchiveAuditTrail archiveAuditTrail)
        {
            // Attaches the object in the Added state; nothing reaches the database until
            // SaveChanges runs. The set name has to match the one the ArchiveAuditTrail property
            // uses.
            base.AddObject("ArchiveAuditTrail", archiveAuditTrail);
        }
        public void AddToArchiveExperiment_Master(ArchiveExperiment_Master archiveExperiment_Master)
        {
            base.AddObject("ArchiveExperiment_Master", archiveExperiment_Master);
        }
        public void AddToArchiveExperimentModifiedData(ArchiveExperimentModifiedData archiveExperimentModifiedData)
        {
            base.AddObject("ArchiveExperimentModifiedData", archiveExperimentModifiedData);
        }
        public void AddToTransactions(Transactions transactions)
        {
            base.AddObject("Transactions", transactions);
        }
        public void AddToArchiveLock(ArchiveLock archiveLock)
        {
            // Same pattern as the other AddTo methods; an ArchiveLock added here is inserted on
            // the next save.
            base.AddObject("ArchiveLock", archiveLock);
        }
        #endregion
    }
}
