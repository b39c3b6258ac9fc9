/*
 * Defines the Entity Framework entity classes for five of the context's sets: ArchivedExperiment,
 * AuditTrail, Experiment_Master, ExperimentModifiedData and LockExperiment. Every scalar setter
 * reports the change before and after storing the value, and the owning ObjectContext's change
 * tracker uses those reports to learn which columns to update. Key setters also skip both reports
 * when the value is unchanged. Static Create methods fill only the non-nullable scalars and leave
 * nullable ones null. Navigation properties work through the RelationshipManager by relationship
 * and role name, linking AuditTrail and MRUList rows to ExperimentModifiedData, and
 * ExperimentModifiedData rows to Experiment_Master.
 */
namespace Agilent.AriaMx.Database
{
    using System;
    using System.Data.EntityClient;
    using System.Data.Objects;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    /// <summary>
    /// Entity for one row of the ArchivedExperiment set, keyed by the integer Id and without
    /// navigation properties. IsReference=true makes the DataContractSerializer keep object
    /// identity, so an entity referenced twice in a graph is written once.
    /// </summary>
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="Agilent.AriaMx.Database", Name="ArchivedExperiment")]
    public class ArchivedExperiment : EntityObject
    {
        private int _Id;
        private string _ExperimentID;
        private string _ExperimentName;
        private string _UserName;
        private Nullable<DateTime> _ArchivalDateTime;
        private string _ArchivedDBName;
        /// <summary>
        /// Sets the five non-nullable properties and leaves ArchivalDateTime null; for example,
        /// CreateArchivedExperiment(3, "E1", "Run", "u", "db2") yields an entity with Id 3 and
        /// ArchivalDateTime null until the caller assigns it.
        /// </summary>
        public static ArchivedExperiment CreateArchivedExperiment(int id, string experimentID, string experimentName, string userName, string archivedDBName)
        {
            ArchivedExperiment archivedExperiment = new ArchivedExperiment();
            archivedExperiment.Id = id;
            archivedExperiment.ExperimentID = experimentID;
            archivedExperiment.ExperimentName = experimentName;
            archivedExperiment.UserName = userName;
            archivedExperiment.ArchivedDBName = archivedDBName;
            return archivedExperiment;
        }
    
        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public int Id
        {
            get
            {
                return _Id;
            }
            set
            {
                // The equality guard skips ReportPropertyChanging and ReportPropertyChanged when
                // the same key is assigned again, so re-setting an unchanged key on a tracked
                // entity raises no change; assigning a different key to an attached entity is
                // refused by the change tracker.
                if (_Id != value)
                {
                    this.ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("Id");
                }
            }
        }
    
        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public string ExperimentID
        {
            get
            {
                return _ExperimentID;
            }
            set
            {
                this.ReportPropertyChanging("ExperimentID");
                // Passing false to SetValidValue enforces the IsNullable=false mapping: a null
                // string is refused with an exception before the field is overwritten, although
                // ReportPropertyChanging has already been raised by then.
                _ExperimentID = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("ExperimentID");
            }
        }
    
        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public string ExperimentName
        {
            get
            {
                return _ExperimentName;
            }
            set
            {
                this.ReportPropertyChanging("ExperimentName");
                _ExperimentName = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("ExperimentName");
            }
        }
    
        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public string UserName
        {
            get
            {
                return _UserName;
            }
            set
            {
                this.ReportPropertyChanging("UserName");
                _UserName = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("UserName");
            }
        }
    
        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public Nullable<DateTime> ArchivalDateTime
        {
            get
            {
                return _ArchivalDateTime;
            }
            set
            {
                this.ReportPropertyChanging("ArchivalDateTime");
                // Nullable<DateTime> goes through the value-type SetValidValue overload, so null
                // is stored as is and maps to a NULL column.
                _ArchivalDateTime = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("ArchivalDateTime");
            }
        }
    
        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public string ArchivedDBName
        {
            get
            {
                return _ArchivedDBName;
            }
            set
            {
                this.ReportPropertyChanging("ArchivedDBName");
                _ArchivedDBName = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("ArchivedDBName");
            }
        }
    }
    
    /// <summary>
    /// Entity for an audit entry keyed by integer Id, with an optional link to one
    /// ExperimentModifiedData row through the FK_AuditTrail_ExperimentModifiedData relationship.
    /// </summary>
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="Agilent.AriaMx.Database", Name="AuditTrail")]
    public class AuditTrail : EntityObject
    {
        private int _Id;
        private string _UserName;
        private string _ExperimentDataID;
        private string _Description;
        /// <summary>
        /// Only Id and UserName are required; for example, CreateAuditTrail(7, "u") gives an entry
        /// whose ExperimentDataID, Description and ExperimentModifiedData are all null.
        /// </summary>
        public static AuditTrail CreateAuditTrail(int id, string userName)
        {
            AuditTrail auditTrail = new AuditTrail();
            auditTrail.Id = id;
            auditTrail.UserName = userName;
            return auditTrail;
        }
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public int Id
        {
            get
            {
                return _Id;
            }
            set
            {
                if (_Id != value)
                {
                    this.ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("Id");
                }
            }
        }
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string UserName
        {
            get
            {
                return _UserName;
            }
            set
            {
                this.ReportPropertyChanging("UserName");
                _UserName = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("UserName");
            }
        }
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string ExperimentDataID
        {
            get
            {
                return _ExperimentDataID;
            }
            set
            {
                this.ReportPropertyChanging("ExperimentDataID");
                // Passing true marks ExperimentDataID as nullable, so null is accepted here,
                // unlike UserName above.
                _ExperimentDataID = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("ExperimentDataID");
            }
        }
    
        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                this.ReportPropertyChanging("Description");
                _Description = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Description");
            }
        }
    
        #region Navigation Properties
    
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("Agilent.AriaMx.Database", "FK_AuditTrail_ExperimentModifiedData", "ExperimentModifiedData")]
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        public ExperimentModifiedData ExperimentModifiedData
        {
            get
            {
                // Reading Value returns the related ExperimentModifiedData; with the context's
                // lazy loading on, an attached entity whose reference is not yet loaded may query
                // the database at this point.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ExperimentModifiedData>("Agilent.AriaMx.Database.FK_AuditTrail_ExperimentModifiedData", "ExperimentModifiedData").Value;
            }
            // Assigning sets or replaces the single related row, and assigning null removes the
            // link; the change is written on the next SaveChanges.
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ExperimentModifiedData>("Agilent.AriaMx.Database.FK_AuditTrail_ExperimentModifiedData", "ExperimentModifiedData").Value = value;
            }
        }
    
        /// <summary>
        /// Exposes the EntityReference itself so callers can check IsLoaded or call Load explicitly
        /// instead of relying on lazy loading; Browsable(false) hides it from designers.
        /// </summary>
        [DataMemberAttribute()]
        [BrowsableAttribute(false)]
        public EntityReference<ExperimentModifiedData> ExperimentModifiedDataReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ExperimentModifiedData>("Agilent.AriaMx.Database.FK_AuditTrail_ExperimentModifiedData", "ExperimentModifiedData");
            }
            set
            {
                // A null assignment is ignored, so the reference object cannot be cleared this
                // way; a non-null value is handed to InitializeRelatedReference.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<ExperimentModifiedData>("Agilent.AriaMx.Database.FK_AuditTrail_ExperimentModifiedData", "ExperimentModifiedData", value);
                }
            }
        }
        #endregion
    }
    
    /// <summary>
    /// Entity keyed by the string ExperimentID; one master row can own many ExperimentModifiedData
    /// rows through FK_ExperimentModifiedData_Experiment_Master.
    /// </summary>
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="Agilent.AriaMx.Database", Name="Experiment_Master")]
    public class Experiment_Master : EntityObject
    {
        private string _ExperimentID;
        private string _ExperimentName;
        private Nullable<DateTime> _CreationDateTime;
        private string _UserName;
        private int _Status;
        private byte[] _NonModifiableData;
        private Nullable<bool> _IsHCP;
        /// <summary>
        /// Requires ID, name, user and Status; CreationDateTime, NonModifiableData and IsHCP start
        /// null, and Status gets no range check here, so any int is stored.
        /// </summary>
        public static Experiment_Master CreateExperiment_Master(string experimentID, string experimentName, string userName, int status)
        {
            Experiment_Master experiment_Master = new Experiment_Master();
            experiment_Master.ExperimentID = experimentID;
            experiment_Master.ExperimentName = experimentName;
            experiment_Master.UserName = userName;
            experiment_Master.Status = status;
            return experiment_Master;
        }
    
        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public string ExperimentID
        {
            get
            {
                return _ExperimentID;
            }
            set
            {
                // For a string key, != compares values, so assigning an equal string from another
                // instance also skips the change reports.
                if (_ExperimentID != value)
                {
                    this.ReportPropertyChanging("ExperimentID");
                    _ExperimentID = StructuralObject.SetValidValue(value, false);
                    this.ReportPropertyChanged("ExperimentID");
                }
            }
        }
    
        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public string ExperimentName
        {
            get
            {
                return _ExperimentName;
            }
            set
            {
                this.ReportPropertyChanging("ExperimentName");
                _ExperimentName = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("ExperimentName");
            }
        }
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<DateTime> CreationDateTime
        {
            get
            {
                return _CreationDateTime;
            }
            set
            {
                this.ReportPropertyChanging("CreationDateTime");
                _CreationDateTime = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("CreationDateTime");
            }
        }
    
        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public string UserName
        {
            get
            {
                return _UserName;
            }
            set
            {
                this.ReportPropertyChanging("UserName");
                _UserName = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("UserName");
            }
        }
    
        /// <summary>
        /// Non-nullable int: unlike the DateTime and bool fields, it defaults to 0 when the Create
        /// method is bypassed and the setter is never called.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int Status
        {
            get
            {
                return _Status;
            }
            set
            {
                this.ReportPropertyChanging("Status");
                _Status = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("Status");
            }
        }
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public byte[] NonModifiableData
        {
            get
            {
                // Binary column: the getter passes the field through GetValidValue and the setter
                // uses SetValidValue with true, so null is allowed in both directions.
                return StructuralObject.GetValidValue(_NonModifiableData);
            }
            set
            {
                this.ReportPropertyChanging("NonModifiableData");
                _NonModifiableData = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("NonModifiableData");
            }
        }
    
        /// <summary>
        /// Three-state value: null until set, and the Create method leaves it null.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<bool> IsHCP
        {
            get
            {
                return _IsHCP;
            }
            set
            {
                this.ReportPropertyChanging("IsHCP");
                _IsHCP = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("IsHCP");
            }
        }
        #region Navigation Properties
    
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("Agilent.AriaMx.Database", "FK_ExperimentModifiedData_Experiment_Master", "ExperimentModifiedData")]
        public EntityCollection<ExperimentModifiedData> ExperimentModifiedData
        {
            get
            {
                // Returns the EntityCollection for the relationship; adding or removing
                // ExperimentModifiedData items changes the links that SaveChanges writes for this
                // master.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<ExperimentModifiedData>("Agilent.AriaMx.Database.FK_ExperimentModifiedData_Experiment_Master", "ExperimentModifiedData");
            }
            set
            {
                // As with the reference setters, null is ignored; a non-null collection is passed
                // to InitializeRelatedCollection.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<ExperimentModifiedData>("Agilent.AriaMx.Database.FK_ExperimentModifiedData_Experiment_Master", "ExperimentModifiedData", value);
                }
            }
        }
        #endregion
    }
    
    /// <summary>
    /// Entity keyed by ExperimentDataID rather than ExperimentID, so several rows may share one
    /// ExperimentID; each row has one Experiment_Master and can have many AuditTrail and MRUList
    /// rows.
    /// </summary>
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="Agilent.AriaMx.Database", Name="ExperimentModifiedData")]
    public class ExperimentModifiedData : EntityObject
    {
        private string _ExperimentID;
        private string _ExperimentDataID;
        private string _BaseExperimentDataID;
        private Nullable<DateTime> _ExpDateTime;
        private string _UserName;
        private byte[] _Data;
        /// <summary>
        /// Requires ExperimentID, ExperimentDataID and UserName; BaseExperimentDataID, ExpDateTime,
        /// Data and the navigation links stay null until set.
        /// </summary>
        public static ExperimentModifiedData CreateExperimentModifiedData(string experimentID, string experimentDataID, string userName)
        {
            ExperimentModifiedData experimentModifiedData = new ExperimentModifiedData();
            experimentModifiedData.ExperimentID = experimentID;
            experimentModifiedData.ExperimentDataID = experimentDataID;
            experimentModifiedData.UserName = userName;
            return experimentModifiedData;
        }
    
        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public string ExperimentID
        {
            get
            {
                return _ExperimentID;
            }
            set
            {
                // ExperimentID is not the key in this entity, so there is no equality guard: every
                // assignment reports a change, even when the value is the same.
                this.ReportPropertyChanging("ExperimentID");
                _ExperimentID = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("ExperimentID");
            }
        }
    
        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public string ExperimentDataID
        {
            get
            {
                return _ExperimentDataID;
            }
            set
            {
                if (_ExperimentDataID != value)
                {
                    this.ReportPropertyChanging("ExperimentDataID");
                    _ExperimentDataID = StructuralObject.SetValidValue(value, false);
                    this.ReportPropertyChanged("ExperimentDataID");
                }
            }
        }
    
        /// <summary>
        /// A plain nullable column with no navigation property of its own; no relationship in this
        /// class refers to it.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string BaseExperimentDataID
        {
            get
            {
                return _BaseExperimentDataID;
            }
            set
            {
                this.ReportPropertyChanging("BaseExperimentDataID");
                _BaseExperimentDataID = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("BaseExperimentDataID");
            }
        }
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<DateTime> ExpDateTime
        {
            get
            {
                return _ExpDateTime;
            }
            set
            {
                this.ReportPropertyChanging("ExpDateTime");
                _ExpDateTime = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("ExpDateTime");
            }
        }
    
        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public string UserName
        {
            get
            {
                return _UserName;
            }
            set
            {
                this.ReportPropertyChanging("UserName");
                _UserName = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("UserName");
            }
        }
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public byte[] Data
        {
            get
            {
                // Same nullable binary handling as Experiment_Master.NonModifiableData.
                return StructuralObject.GetValidValue(_Data);
            }
            set
            {
                this.ReportPropertyChanging("Data");
                _Data = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Data");
            }
        }
    
        #region Navigation Properties
    
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("Agilent.AriaMx.Database", "FK_AuditTrail_ExperimentModifiedData", "AuditTrail")]
        public EntityCollection<AuditTrail> AuditTrail
        {
            get
            {
                // Inverse end of AuditTrail.ExperimentModifiedData: both use the same relationship
                // name, so setting the reference on an AuditTrail places it in this collection,
                // and adding it here sets that reference.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<AuditTrail>("Agilent.AriaMx.Database.FK_AuditTrail_ExperimentModifiedData", "AuditTrail");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<AuditTrail>("Agilent.AriaMx.Database.FK_AuditTrail_ExperimentModifiedData", "AuditTrail", value);
                }
            }
        }
    
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("Agilent.AriaMx.Database", "FK_ExperimentModifiedData_Experiment_Master", "Experiment_Master")]
        public Experiment_Master Experiment_Master
        {
            get
            {
                // Reads the owning master through the relationship whose other end is
                // Experiment_Master.ExperimentModifiedData; with lazy loading on, the first read
                // on an attached entity may query for it.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Experiment_Master>("Agilent.AriaMx.Database.FK_ExperimentModifiedData_Experiment_Master", "Experiment_Master").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Experiment_Master>("Agilent.AriaMx.Database.FK_ExperimentModifiedData_Experiment_Master", "Experiment_Master").Value = value;
            }
        }
    
        [DataMemberAttribute()]
        [BrowsableAttribute(false)]
        public EntityReference<Experiment_Master> Experiment_MasterReference
        {
            get
            {
                // Returns the underlying EntityReference, so callers can load or inspect the
                // master link without reading Value.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Experiment_Master>("Agilent.AriaMx.Database.FK_ExperimentModifiedData_Experiment_Master", "Experiment_Master");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Experiment_Master>("Agilent.AriaMx.Database.FK_ExperimentModifiedData_Experiment_Master", "Experiment_Master", value);
                }
            }
        }
    
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("Agilent.AriaMx.Database", "FK_MRUList_ExperimentModifiedData", "MRUList")]
        public EntityCollection<MRUList> MRUList
        {
            get
            {
                // MRUList rows linked to this data row through FK_MRUList_ExperimentModifiedData;
                // like the other collections, changes to it are written on SaveChanges.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<MRUList>("Agilent.AriaMx.Database.FK_MRUList_ExperimentModifiedData", "MRUList");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<MRUList>("Agilent.AriaMx.Database.FK_MRUList_ExperimentModifiedData", "MRUList", value);
                }
            }
        }
        #endregion
    }
    
    /// <summary>
    /// Entity keyed by ExperimentID with no navigation properties, so one context can track at most
    /// one LockExperiment object per experiment ID.
    /// </summary>
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="Agilent.AriaMx.Database", Name="LockExperiment")]
    public class LockExperiment : EntityObject
    {
        private string _ExperimentID;
        private Nullable<DateTime> _OpenedDateTime;
        private string _UserName;
        private string _WorkstationDetails;
        /// <summary>
        /// OpenedDateTime is left null by the factory, so callers must assign it separately.
        /// </summary>
        public static LockExperiment CreateLockExperiment(string experimentID, string userName, string workstationDetails)
        {
            LockExperiment lockExperiment = new LockExperiment();
            lockExperiment.ExperimentID = experimentID;
            lockExperiment.UserName = userName;
            lockExperiment.WorkstationDetails = workstationDetails;
            return lockExperiment;
        }
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public string ExperimentID
        {
            get
            {
                return _ExperimentID;
            }
            set
            {
                if (_ExperimentID != value)
                {
                    this.ReportPropertyChanging("ExperimentID");
                    _ExperimentID = StructuralObject.SetValidValue(value, false);
                    this.ReportPropertyChanged("ExperimentID");
                }
            }
        }
    
        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public Nullable<DateTime> OpenedDateTime
        {
            get
            {
                return _OpenedDateTime;
            }
            set
            {
                this.ReportPropertyChanging("OpenedDateTime");
                _OpenedDateTime = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("OpenedDateTime");
            }
        }
    
        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public string UserName
        {
            get
            {
                return _UserName;
            }
            set
            {
                this.ReportPropertyChanging("UserName");
                _UserName = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("UserName");
            }
        }
    
        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public string WorkstationDetails
        {
            get
            {
                return _WorkstationDetails;
            }
            set
            {
                this.ReportPropertyChanging("WorkstationDetails");
                _WorkstationDetails = StructuralObject.SetValidValue(value, false);
                // Non-nullable like UserName: SetValidValue refuses a null WorkstationDetails, so
                // the factory's argument must not be null.
                this.ReportPropertyChanged("WorkstationDetails");
            }
        }
    }
}
