/*
 * Gives the program an Entity Framework ObjectContext over eleven entity sets. Callers query
 * tables through the typed ObjectSet properties and queue new rows through the AddTo methods. All
 * three constructors name the same default container and switch on lazy loading, so navigation
 * properties on entities tracked by any instance can load related rows when first read. Each
 * ObjectSet is built on first access and cached in a private field for the life of the context.
 * Added objects stay in the Added state inside that context until SaveChanges is called on it.
 */
namespace Agilent.AriaMx.Database
{
    using System.Data.EntityClient;
    using System.Data.Objects;
    using System.Data.Objects.DataClasses;
    
    /// <summary>
    /// Each instance keeps its own identity map and change tracker, so objects fetched through one
    /// instance are written back by that same instance's SaveChanges, not by another context.
    /// </summary>
    public class ComplianceEntity : ObjectContext
    {
        #region Private Fields
    
        /// <summary>
        /// Cache fields behind the ObjectSet properties; each stays null until its property is
        /// first read, and the set-name string used to fill it must match an entity set in the
        /// model's container.
        /// </summary>
        private ObjectSet<ArchivedExperiment> _ArchivedExperiment;

        private ObjectSet<AuditTrail> _AuditTrail;

        private ObjectSet<Experiment_Master> _Experiment_Master;

        private ObjectSet<ExperimentModifiedData> _ExperimentModifiedData;

        private ObjectSet<LockExperiment> _LockExperiment;

        private ObjectSet<MRUList> _MRUList;

        private ObjectSet<UserRoles> _UserRoles;

        private ObjectSet<Users> _Users;
        private ObjectSet<SystemLog> _SystemLog;
        private ObjectSet<PrimaryLock> _PrimaryLock;
        private ObjectSet<Template_Master> _Template_Master;    
        #endregion
        #region Public Constructors
    
        /// <summary>
        /// Reads the connection string named ComplianceEntity from the application configuration;
        /// the second argument is the default container name, which lets the bare set names passed
        /// to CreateObjectSet and AddObject resolve without a container prefix.
        /// </summary>
        public ComplianceEntity()
            : base("name=ComplianceEntity", "ComplianceEntity")
        {
            // Lazy loading is set in every constructor, so a context built any of the three ways
            // behaves the same when a navigation property such as
            // AuditTrail.ExperimentModifiedData is read.
            this.ContextOptions.LazyLoadingEnabled = true;
        }
    
        /// <summary>
        /// Takes an entity connection string, or a name= form, from the caller instead of the
        /// configuration default; the container name stays fixed.
        /// </summary>
        public ComplianceEntity(string connectionString)
            : base(connectionString, "ComplianceEntity")
        {
            this.ContextOptions.LazyLoadingEnabled = true;
        }
    
        /// <summary>
        /// Uses an EntityConnection built by the caller; the container name must still be
        /// ComplianceEntity for the set names below to resolve.
        /// </summary>
        public ComplianceEntity(EntityConnection connection)
            : base(connection, "ComplianceEntity")
        {
            this.ContextOptions.LazyLoadingEnabled = true;
        }
        #endregion
        #region ObjectSet Properties
    
        /// <summary>
        /// Same lazy-create pattern for every set property: the first read calls CreateObjectSet
        /// with the set name and stores the result, and later reads return that stored instance, so
        /// two reads on one context yield the same ObjectSet object.
        /// </summary>
        public ObjectSet<ArchivedExperiment> ArchivedExperiment
        {
            get
            {
                // The null check takes no lock, so the cache relies on the context being used from
                // one thread at a time, as an ObjectContext requires.
                if ((this._ArchivedExperiment == null))
                {
                    this._ArchivedExperiment = base.CreateObjectSet<ArchivedExperiment>("ArchivedExperiment");
                }
                return this._ArchivedExperiment;
            }
        }
    
        public ObjectSet<AuditTrail> AuditTrail
        {
            get
            {
                if ((this._AuditTrail == null))
                {
                    this._AuditTrail = base.CreateObjectSet<AuditTrail>("AuditTrail");
                }
                return this._AuditTrail;
            }
        }
    
        public ObjectSet<Experiment_Master> Experiment_Master
        {
            get
            {
                if ((this._Experiment_Master == null))
                {
                    this._Experiment_Master = base.CreateObjectSet<Experiment_Master>("Experiment_Master");
                }
                return this._Experiment_Master;
            }
        }
    
        public ObjectSet<ExperimentModifiedData> ExperimentModifiedData
        {
            get
            {
                if ((this._ExperimentModifiedData == null))
                {
                    this._ExperimentModifiedData = base.CreateObjectSet<ExperimentModifiedData>("ExperimentModifiedData");
                }
                return this._ExperimentModifiedData;
            }
        }
    
        public ObjectSet<LockExperiment> LockExperiment
        {
            get
            {
                if ((this._LockExperiment == null))
                {
                    this._LockExperiment = base.CreateObjectSet<LockExperiment>("LockExperiment");
                }
                return this._LockExperiment;
            }
        }
    
        public ObjectSet<MRUList> MRUList
        {
            get
            {
                if ((this._MRUList == null))
                {
                    this._MRUList = base.CreateObjectSet<MRUList>("MRUList");
                }
                return this._MRUList;
            }
        }
    
        public ObjectSet<UserRoles> UserRoles
        {
            get
            {
                if ((this._UserRoles == null))
                {
                    this._UserRoles = base.CreateObjectSet<UserRoles>("UserRoles");
                }
                return this._UserRoles;
            }
        }
    
        public ObjectSet<Users> Users
        {
            get
            {
                if ((this._Users == null))
                {
                    this._Users = base.CreateObjectSet<Users>("Users");
                }
                return this._Users;
            }
        }

        public ObjectSet<SystemLog> SystemLog
        {
            get
            {
                if ((this._SystemLog == null))
                {
                    this._SystemLog = base.CreateObjectSet<SystemLog>("SystemLog");
                }
                return this._SystemLog;
            }
        }

        public ObjectSet<PrimaryLock> PrimaryLock
        {
            get
            {
                if ((this._PrimaryLock == null))
                {
                    this._PrimaryLock = base.CreateObjectSet<PrimaryLock>("PrimaryLock");
                }
                return this._PrimaryLock;
            }
        }

        public ObjectSet<Template_Master> Template_Master
        {
            get
            {
                if ((this._Template_Master == null))
                {
                    this._Template_Master = base.CreateObjectSet<Template_Master>("Template_Master");
                }
                return this._Template_Master;
            }
        }    
        #endregion
        #region AddTo Methods
    
        /// <summary>
        /// Each AddTo method attaches the object to the named set in the Added state; nothing
        /// reaches the database until SaveChanges, and the set name must be the one whose entity
        /// type matches the argument.
        /// </summary>
        public void AddToArchivedExperiment(ArchivedExperiment archivedExperiment)
        {
            base.AddObject("ArchivedExperiment", archivedExperiment);
        }
    
        public void AddToAuditTrail(AuditTrail auditTrail)
        {
            base.AddObject("AuditTrail", auditTrail);
        }
    
        public void AddToExperiment_Master(Experiment_Master experiment_Master)
        {
            base.AddObject("Experiment_Master", experiment_Master);
        }
    
        public void AddToExperimentModifiedData(ExperimentModifiedData experimentModifiedData)
        {
            base.AddObject("ExperimentModifiedData", experimentModifiedData);
        }
    
        public void AddToLockExperiment(LockExperiment lockExperiment)
        {
            base.AddObject("LockExperiment", lockExperiment);
        }
    
        public void AddToMRUList(MRUList mRUList)
        {
            base.AddObject("MRUList", mRUList);
        }
    
        public void AddToUserRoles(UserRoles userRoles)
        {
            base.AddObject("UserRoles", userRoles);
        }
    
        public void AddToUsers(Users users)
        {
            base.AddObject("Users", users);
        }
        public void AddToSystemLog(SystemLog systemLog)
        {
            base.AddObject("SystemLog", systemLog);
        }

        public void AddToPrimaryLock(PrimaryLock primaryLock)
        {
            base.AddObject("PrimaryLock", primaryLock);
        }

        /// <summary>
        /// Like the other AddTo methods, this only queues the object; an entity already tracked by
        /// a different context cannot be added to this one.
        /// </summary>
        public void AddToTemplate_Master(Template_Master template_Master)
        {
            base.AddObject("Template_Master", template_Master);
        }
        #endregion
    }
}
