/*
 * Six Entity Framework entity classes, each deriving from EntityObject, map users, roles, recently
 * used experiment entries, lock records, log entries and templates. Every scalar setter stores
 * into a private field between ReportPropertyChanging and ReportPropertyChanged, so the object
 * context's change tracker sees the old value before it is replaced. Navigation properties keep no
 * state of their own: each call looks up an EntityReference or EntityCollection in the
 * RelationshipManager by relationship name and target role, and the two ends of a relationship
 * must use matching names. The static Create methods fill only the members declared non-nullable
 * and return detached objects that a caller must add to a context before they are tracked.
 */
namespace Agilent.AriaMx.Database
{
#region Entities
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="Agilent.AriaMx.Database", Name="MRUList")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public class MRUList : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new MRUList object.
        /// </summary>
        /// <param name="lastAccessedOn">Initial value of the LastAccessedOn property.</param>
        /// <param name="experimentID">Initial value of the ExperimentID property.</param>
        /// <param name="experimentDataID">Initial value of the ExperimentDataID property.</param>
        /// <param name="userName">Initial value of the UserName property.</param>
        /// <param name="experimentType">Initial value of the ExperimentType property.</param>
        public static MRUList CreateMRUList(global::System.DateTime lastAccessedOn, global::System.String experimentID, global::System.String experimentDataID, global::System.String userName, global::System.String experimentType)
        {
            // Builds a detached MRUList with the five members the model marks non-nullable;
            // ExperimentSubType stays null and no relationship is set. Each assignment goes
            // through the property setter, so a null string for ExperimentID, ExperimentDataID,
            // UserName or ExperimentType throws from SetValidValue, and the half-built object is
            // never returned. Until a caller adds it to a context, its change notifications reach
            // no tracker.
            MRUList mRUList = new MRUList();
            mRUList.LastAccessedOn = lastAccessedOn;
            // ExperimentID, ExperimentDataID and UserName together form the entity key, so two
            // rows may share one or two of them but not all three; for example (E1, D1, user1) and
            // (E1, D2, user1) are distinct entries.
            mRUList.ExperimentID = experimentID;
            mRUList.ExperimentDataID = experimentDataID;
            mRUList.UserName = userName;
            mRUList.ExperimentType = experimentType;
            return mRUList;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.DateTime LastAccessedOn
        {
            get
            {
                return _LastAccessedOn;
            }
            set
            {
                // The changing notice has to come before the field is overwritten: the change
                // tracker reads the current value at this point to keep it as the original, and a
                // PropertyChanging listener still sees the old value.
                this.ReportPropertyChanging("LastAccessedOn");
                // Unlike the key setters below, this one has no equality guard, so assigning the
                // timestamp it already holds still raises both notifications.
                _LastAccessedOn = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                // Raised only after the new value is in the field, so PropertyChanged handlers
                // read the updated value; if SetValidValue threw, neither the store nor this call
                // happens, although the changing notice above has already gone out.
                this.ReportPropertyChanged("LastAccessedOn");
            }
        }
        /// <summary>
        /// Holds DateTime.MinValue until set; an MRUList made with new rather than CreateMRUList
        /// keeps that value unless a caller assigns one.
        /// </summary>
        private global::System.DateTime _LastAccessedOn;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String ExperimentID
        {
            get
            {
                return _ExperimentID;
            }
            set
            {
                // Key members are guarded so that writing the value they already hold raises no
                // notifications. The change tracker does not let a key member of an attached
                // entity change, so without this guard even re-assigning the same ExperimentID to
                // a tracked row would be reported as a key change and rejected. The comparison is
                // ordinal and case-sensitive: replacing "E1" with "e1" passes the guard and counts
                // as a change.
                if (_ExperimentID != value)
                {
                    this.ReportPropertyChanging("ExperimentID");
                    // Passing false marks the member non-nullable: SetValidValue throws for null,
                    // after the changing notice has been raised but before the field or the
                    // changed notice is touched.
                    _ExperimentID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                    this.ReportPropertyChanged("ExperimentID");
                }
            }
        }
        /// <summary>
        /// Null on an object made with new; once a value is stored, the setter offers no way back
        /// to null.
        /// </summary>
        private global::System.String _ExperimentID;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String ExperimentDataID
        {
            get
            {
                return _ExperimentDataID;
            }
            set
            {
                // Same key guard as ExperimentID; with ExperimentID and UserName fixed, each
                // different ExperimentDataID gives a separate MRUList row.
                if (_ExperimentDataID != value)
                {
                    this.ReportPropertyChanging("ExperimentDataID");
                    _ExperimentDataID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                    this.ReportPropertyChanged("ExperimentDataID");
                }
            }
        }
        private global::System.String _ExperimentDataID;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String UserName
        {
            get
            {
                return _UserName;
            }
            set
            {
                // Besides being a key part, this string is kept apart from the Users navigation
                // property below: this setter stores only the string and leaves the relationship
                // untouched, and the Users setter does not write it either.
                if (_UserName != value)
                {
                    this.ReportPropertyChanging("UserName");
                    _UserName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                    this.ReportPropertyChanged("UserName");
                }
            }
        }
        private global::System.String _UserName;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String ExperimentType
        {
            get
            {
                return _ExperimentType;
            }
            set
            {
                // ExperimentType is not a key part, so there is no equality guard: every
                // assignment, even of the current value, raises both notifications.
                this.ReportPropertyChanging("ExperimentType");
                // Still non-nullable: CreateMRUList requires it, and a null here throws.
                _ExperimentType = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("ExperimentType");
            }
        }
        private global::System.String _ExperimentType;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String ExperimentSubType
        {
            get
            {
                return _ExperimentSubType;
            }
            set
            {
                this.ReportPropertyChanging("ExperimentSubType");
                // Passing true lets null through, so ExperimentSubType is the one MRUList string
                // that may be cleared back to null.
                _ExperimentSubType = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("ExperimentSubType");
            }
        }
        /// <summary>
        /// Null until a caller sets it; CreateMRUList never does.
        /// </summary>
        private global::System.String _ExperimentSubType;

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("Agilent.AriaMx.Database", "FK_MRUList_ExperimentModifiedData", "ExperimentModifiedData")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Agilent.AriaMx.Database.ExperimentModifiedData ExperimentModifiedData
        {
            get
            {
                // Resolves the related entity through the RelationshipManager on every read, using
                // relationship FK_MRUList_ExperimentModifiedData and target role
                // ExperimentModifiedData; Value is null when the reference holds no related
                // entity.
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Agilent.AriaMx.Database.ExperimentModifiedData>("Agilent.AriaMx.Database.FK_MRUList_ExperimentModifiedData", "ExperimentModifiedData").Value;
            }
            // Assigning Value re-points the relationship to the given entity and assigning null
            // clears it; the EntityReference object itself stays the same.
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Agilent.AriaMx.Database.ExperimentModifiedData>("Agilent.AriaMx.Database.FK_MRUList_ExperimentModifiedData", "ExperimentModifiedData").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Objects.DataClasses.EntityReference<Agilent.AriaMx.Database.ExperimentModifiedData> ExperimentModifiedDataReference
        {
            get
            {
                // Returns the EntityReference itself rather than its Value, so callers can reach
                // members such as Load, IsLoaded and EntityKey for this relationship; the
                // Browsable(false) attribute keeps it out of property grids.
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Agilent.AriaMx.Database.ExperimentModifiedData>("Agilent.AriaMx.Database.FK_MRUList_ExperimentModifiedData", "ExperimentModifiedData");
            }
            set
            {
                // A null assignment is ignored and leaves the existing reference in place; a
                // non-null one goes to InitializeRelatedReference, which is how an EntityReference
                // restored by DataContract deserialization is bound to this entity.
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Agilent.AriaMx.Database.ExperimentModifiedData>("Agilent.AriaMx.Database.FK_MRUList_ExperimentModifiedData", "ExperimentModifiedData", value);
                }
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("Agilent.AriaMx.Database", "FK_MRUList_Users", "Users")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Agilent.AriaMx.Database.Users Users
        {
            get
            {
                // Resolves the owning Users row through FK_MRUList_Users with role Users; the
                // other end of the same relationship is the MRUList collection on Users, so both
                // sides must keep these names matched.
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Agilent.AriaMx.Database.Users>("Agilent.AriaMx.Database.FK_MRUList_Users", "Users").Value;
            }
            // Within one object context, setting this end also updates the MRUList collection of
            // the Users object on the other end, because the relationship manager keeps both ends
            // in step.
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Agilent.AriaMx.Database.Users>("Agilent.AriaMx.Database.FK_MRUList_Users", "Users").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Objects.DataClasses.EntityReference<Agilent.AriaMx.Database.Users> UsersReference
        {
            get
            {
                // Returns the EntityReference for the Users end; its EntityKey can name the owning
                // user without loading the Users object.
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Agilent.AriaMx.Database.Users>("Agilent.AriaMx.Database.FK_MRUList_Users", "Users");
            }
            set
            {
                // Null is ignored here too, so this property cannot clear the relationship; assign
                // null to Users for that.
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Agilent.AriaMx.Database.Users>("Agilent.AriaMx.Database.FK_MRUList_Users", "Users", value);
                }
            }
        }

        #endregion
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="Agilent.AriaMx.Database", Name="PrimaryLock")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public class PrimaryLock : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new PrimaryLock object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="userName">Initial value of the UserName property.</param>
        public static PrimaryLock CreatePrimaryLock(global::System.Int32 id, global::System.String userName)
        {
            // Builds a detached PrimaryLock with its two non-nullable members; OperationType,
            // IsStarted, StartTimeStamp, ApproximateTimeRequired and LastAccess stay null.
            // PrimaryLock declares no navigation properties, so its UserName is not linked to a
            // Users object through any property here. A null userName throws from the UserName
            // setter after Id has already been set on the discarded object.
            PrimaryLock primaryLock = new PrimaryLock();
            primaryLock.Id = id;
            primaryLock.UserName = userName;
            return primaryLock;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 Id
        {
            get
            {
                return _Id;
            }
            set
            {
                // Guarded like every key setter. On a new object _Id is already 0, so
                // CreatePrimaryLock(0, ...) fails the inequality test and raises no notifications,
                // while CreatePrimaryLock(5, ...) raises both.
                if (_Id != value)
                {
                    this.ReportPropertyChanging("Id");
                    // The Int32 value is stored as passed; nothing in this setter checks its sign
                    // or range.
                    _Id = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("Id");
                }
            }
        }
        /// <summary>
        /// 0 until set.
        /// </summary>
        private global::System.Int32 _Id;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Boolean> OperationType
        {
            get
            {
                return _OperationType;
            }
            set
            {
                this.ReportPropertyChanging("OperationType");
                // OperationType is a nullable bool with three states, null, true and false; all
                // three are accepted, and a PrimaryLock built by the factory starts at null.
                _OperationType = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("OperationType");
            }
        }
        private global::System.Nullable<global::System.Boolean> _OperationType;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Boolean> IsStarted
        {
            get
            {
                return _IsStarted;
            }
            set
            {
                // IsStarted follows the same three-state pattern; because neither nullable flag
                // has an equality guard, setting it to its current value still raises both
                // notifications.
                this.ReportPropertyChanging("IsStarted");
                _IsStarted = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("IsStarted");
            }
        }
        private global::System.Nullable<global::System.Boolean> _IsStarted;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.DateTime> StartTimeStamp
        {
            get
            {
                return _StartTimeStamp;
            }
            set
            {
                // StartTimeStamp stays null until assigned; null and any DateTime are both stored.
                this.ReportPropertyChanging("StartTimeStamp");
                _StartTimeStamp = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("StartTimeStamp");
            }
        }
        private global::System.Nullable<global::System.DateTime> _StartTimeStamp;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.DateTime> ApproximateTimeRequired
        {
            get
            {
                return _ApproximateTimeRequired;
            }
            set
            {
                // ApproximateTimeRequired is typed as a nullable DateTime, so it is set and read
                // as a point in time; nothing in this class relates it to StartTimeStamp.
                this.ReportPropertyChanging("ApproximateTimeRequired");
                _ApproximateTimeRequired = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("ApproximateTimeRequired");
            }
        }
        private global::System.Nullable<global::System.DateTime> _ApproximateTimeRequired;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.DateTime> LastAccess
        {
            get
            {
                return _LastAccess;
            }
            set
            {
                // LastAccess, like the other timestamps, is written only by callers; no setter in
                // this class updates it on its own.
                this.ReportPropertyChanging("LastAccess");
                _LastAccess = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("LastAccess");
            }
        }
        private global::System.Nullable<global::System.DateTime> _LastAccess;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String UserName
        {
            get
            {
                return _UserName;
            }
            set
            {
                // UserName is not a key in PrimaryLock, so unlike MRUList.UserName it has no
                // equality guard and may change on an attached entity; null still throws.
                this.ReportPropertyChanging("UserName");
                _UserName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("UserName");
            }
        }
        private global::System.String _UserName;

        #endregion
    
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="Agilent.AriaMx.Database", Name="SystemLog")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public class SystemLog : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new SystemLog object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="userName">Initial value of the UserName property.</param>
        /// <param name="logEntryTime">Initial value of the LogEntryTime property.</param>
        public static SystemLog CreateSystemLog(global::System.Int32 id, global::System.String userName, global::System.DateTime logEntryTime)
        {
            // Builds a detached SystemLog with Id, UserName and LogEntryTime; Description stays
            // null. LogEntryTime is whatever the caller passes, since nothing here reads the
            // clock.
            SystemLog systemLog = new SystemLog();
            systemLog.Id = id;
            systemLog.UserName = userName;
            systemLog.LogEntryTime = logEntryTime;
            return systemLog;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 Id
        {
            get
            {
                return _Id;
            }
            set
            {
                // Key guard: once the entity is attached, only a write of the Id it already holds
                // gets through without the change tracker treating it as a key change.
                if (_Id != value)
                {
                    this.ReportPropertyChanging("Id");
                    _Id = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("Id");
                }
            }
        }
        private global::System.Int32 _Id;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String UserName
        {
            get
            {
                return _UserName;
            }
            set
            {
                // UserName here is stored independently of the Users navigation property; setting
                // one does not set the other.
                this.ReportPropertyChanging("UserName");
                _UserName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("UserName");
            }
        }
        private global::System.String _UserName;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.DateTime LogEntryTime
        {
            get
            {
                return _LogEntryTime;
            }
            set
            {
                // No equality guard; reassigning LogEntryTime to its current value still raises
                // both notifications.
                this.ReportPropertyChanging("LogEntryTime");
                _LogEntryTime = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("LogEntryTime");
            }
        }
        private global::System.DateTime _LogEntryTime;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Description
        {
            get
            {
                return _Description;
            }
            set
            {
                this.ReportPropertyChanging("Description");
                // Description is the only SystemLog string passed with true, so it alone may be
                // null.
                _Description = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Description");
            }
        }
        private global::System.String _Description;

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("Agilent.AriaMx.Database", "FK_SystemLog_Users", "Users")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Agilent.AriaMx.Database.Users Users
        {
            get
            {
                // Resolves the Users end of FK_SystemLog_Users; the opposite end is the SystemLog
                // collection on Users, and null comes back when no user is related.
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Agilent.AriaMx.Database.Users>("Agilent.AriaMx.Database.FK_SystemLog_Users", "Users").Value;
            }
            // Assigning a Users object links this entry to that user; within the same context the
            // entry then appears in that user's SystemLog collection.
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Agilent.AriaMx.Database.Users>("Agilent.AriaMx.Database.FK_SystemLog_Users", "Users").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Objects.DataClasses.EntityReference<Agilent.AriaMx.Database.Users> UsersReference
        {
            get
            {
                // Exposes the reference object for the same relationship, letting callers check
                // IsLoaded or call Load before reading Users.
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Agilent.AriaMx.Database.Users>("Agilent.AriaMx.Database.FK_SystemLog_Users", "Users");
            }
            set
            {
                // A non-null reference is bound through InitializeRelatedReference; null is
                // dropped without effect.
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Agilent.AriaMx.Database.Users>("Agilent.AriaMx.Database.FK_SystemLog_Users", "Users", value);
                }
            }
        }

        #endregion
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="Agilent.AriaMx.Database", Name="Template_Master")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public class Template_Master : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new Template_Master object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="userName">Initial value of the UserName property.</param>
        public static Template_Master CreateTemplate_Master(global::System.Int32 id, global::System.String name, global::System.String userName)
        {
            // Builds a detached Template_Master with Id, Name and UserName; CreationDateTime and
            // both byte-array members stay null, so a template made here carries no payload until
            // Data or NonModifiableData is assigned.
            Template_Master template_Master = new Template_Master();
            template_Master.Id = id;
            template_Master.Name = name;
            template_Master.UserName = userName;
            return template_Master;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 Id
        {
            get
            {
                return _Id;
            }
            set
            {
                // Guarded key setter, under the same rule as the other Id properties.
                if (_Id != value)
                {
                    this.ReportPropertyChanging("Id");
                    _Id = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("Id");
                }
            }
        }
        private global::System.Int32 _Id;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                // Name is required but not part of the key, and nothing in this class stops two
                // templates from sharing a name.
                this.ReportPropertyChanging("Name");
                _Name = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("Name");
            }
        }
        private global::System.String _Name;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String UserName
        {
            get
            {
                return _UserName;
            }
            set
            {
                this.ReportPropertyChanging("UserName");
                // As in SystemLog, this string and the Users navigation property are written
                // separately.
                _UserName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("UserName");
            }
        }
        private global::System.String _UserName;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.DateTime> CreationDateTime
        {
            get
            {
                return _CreationDateTime;
            }
            set
            {
                // CreationDateTime is not stamped automatically; it stays null unless a caller
                // assigns it.
                this.ReportPropertyChanging("CreationDateTime");
                _CreationDateTime = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("CreationDateTime");
            }
        }
        private global::System.Nullable<global::System.DateTime> _CreationDateTime;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Byte[] NonModifiableData
        {
            get
            {
                // Byte-array getters read through StructuralObject.GetValidValue instead of
                // returning the field directly. Only the setter reports a change, so a caller who
                // edits bytes inside the array should assign the array back through this property
                // for the change tracker to see it.
                return global::System.Data.Objects.DataClasses.StructuralObject.GetValidValue(_NonModifiableData);
            }
            set
            {
                this.ReportPropertyChanging("NonModifiableData");
                // Passing true allows null, so NonModifiableData can be cleared; nothing in this
                // setter restricts when it may be written.
                _NonModifiableData = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("NonModifiableData");
            }
        }
        /// <summary>
        /// Null until set.
        /// </summary>
        private global::System.Byte[] _NonModifiableData;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Byte[] Data
        {
            get
            {
                return global::System.Data.Objects.DataClasses.StructuralObject.GetValidValue(_Data);
            }
            set
            {
                this.ReportPropertyChanging("Data");
                // Data follows the same nullable byte-array pattern as NonModifiableData; the two
                // are stored and reported independently.
                _Data = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Data");
            }
        }
        private global::System.Byte[] _Data;

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("Agilent.AriaMx.Database", "FK_Template_Master_Users", "Users")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Agilent.AriaMx.Database.Users Users
        {
            get
            {
                // Resolves the owning Users object through FK_Template_Master_Users; its opposite
                // end is the Template_Master collection on Users.
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Agilent.AriaMx.Database.Users>("Agilent.AriaMx.Database.FK_Template_Master_Users", "Users").Value;
            }
            // Re-pointing this reference moves the template from one user's Template_Master
            // collection to another's within one context.
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Agilent.AriaMx.Database.Users>("Agilent.AriaMx.Database.FK_Template_Master_Users", "Users").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Objects.DataClasses.EntityReference<Agilent.AriaMx.Database.Users> UsersReference
        {
            get
            {
                // Returns the EntityReference for the owning user, for Load, IsLoaded or EntityKey
                // access.
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Agilent.AriaMx.Database.Users>("Agilent.AriaMx.Database.FK_Template_Master_Users", "Users");
            }
            set
            {
                // Null is ignored; a deserialized reference is bound through
                // InitializeRelatedReference.
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Agilent.AriaMx.Database.Users>("Agilent.AriaMx.Database.FK_Template_Master_Users", "Users", value);
                }
            }
        }

        #endregion
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="Agilent.AriaMx.Database", Name="UserRoles")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public class UserRoles : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new UserRoles object.
        /// </summary>
        /// <param name="roleID">Initial value of the RoleID property.</param>
        /// <param name="role">Initial value of the Role property.</param>
        public static UserRoles CreateUserRoles(global::System.String roleID, global::System.String role)
        {
            // Builds a detached UserRoles with RoleID as key and Role as its required text; no
            // Users are attached, so the Users collection starts empty.
            UserRoles userRoles = new UserRoles();
            userRoles.RoleID = roleID;
            userRoles.Role = role;
            return userRoles;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String RoleID
        {
            get
            {
                return _RoleID;
            }
            set
            {
                // RoleID is the sole key, guarded so that writing an unchanged value raises
                // nothing.
                if (_RoleID != value)
                {
                    this.ReportPropertyChanging("RoleID");
                    _RoleID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                    this.ReportPropertyChanged("RoleID");
                }
            }
        }
        private global::System.String _RoleID;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Role
        {
            get
            {
                return _Role;
            }
            set
            {
                this.ReportPropertyChanging("Role");
                // Role is required but not a key, so it can be changed on an attached entity; null
                // throws.
                _Role = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("Role");
            }
        }
        private global::System.String _Role;

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("Agilent.AriaMx.Database", "FK_Users_Roles", "Users")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Objects.DataClasses.EntityCollection<Agilent.AriaMx.Database.Users> Users
        {
            get
            {
                // Returns the Users on the many side of FK_Users_Roles; only those already loaded
                // or added appear until Load is called. Adding or removing a Users here updates
                // its UserRoles reference within the same context.
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Agilent.AriaMx.Database.Users>("Agilent.AriaMx.Database.FK_Users_Roles", "Users");
            }
            set
            {
                // A null value is ignored; a non-null EntityCollection, such as one restored by
                // DataContract deserialization, is bound to this entity through
                // InitializeRelatedCollection.
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Agilent.AriaMx.Database.Users>("Agilent.AriaMx.Database.FK_Users_Roles", "Users", value);
                }
            }
        }

        #endregion
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="Agilent.AriaMx.Database", Name="Users")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public class Users : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new Users object.
        /// </summary>
        /// <param name="userName">Initial value of the UserName property.</param>
        /// <param name="roleID">Initial value of the RoleID property.</param>
        /// <param name="password">Initial value of the Password property.</param>
        /// <param name="passwordSetDate">Initial value of the PasswordSetDate property.</param>
        public static Users CreateUsers(global::System.String userName, global::System.String roleID, global::System.String password, global::System.DateTime passwordSetDate)
        {
            // Builds a detached Users with the four non-nullable members; FullName, IsEnabled and
            // ApplicationVersion stay null. Setters run in order, so CreateUsers("user1", null,
            // ...) stores UserName and then throws at RoleID, before Password or PasswordSetDate
            // are set, and the object is lost. No UserRoles object is linked; only the RoleID
            // string is set.
            Users users = new Users();
            users.UserName = userName;
            users.RoleID = roleID;
            users.Password = password;
            users.PasswordSetDate = passwordSetDate;
            return users;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String UserName
        {
            get
            {
                return _UserName;
            }
            set
            {
                // UserName is the sole key of Users and is guarded, so reassigning the same name
                // raises no notifications.
                if (_UserName != value)
                {
                    this.ReportPropertyChanging("UserName");
                    _UserName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                    this.ReportPropertyChanged("UserName");
                }
            }
        }
        private global::System.String _UserName;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FullName
        {
            get
            {
                return _FullName;
            }
            set
            {
                this.ReportPropertyChanging("FullName");
                // FullName is passed with true and may be null; the factory leaves it null.
                _FullName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("FullName");
            }
        }
        private global::System.String _FullName;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String RoleID
        {
            get
            {
                return _RoleID;
            }
            set
            {
                // RoleID and the UserRoles navigation property are written separately: this setter
                // stores only the string, and setting UserRoles does not touch it.
                this.ReportPropertyChanging("RoleID");
                _RoleID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("RoleID");
            }
        }
        private global::System.String _RoleID;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Password
        {
            get
            {
                return _Password;
            }
            set
            {
                this.ReportPropertyChanging("Password");
                // Password is a required string stored as passed; null throws like the other
                // required strings.
                _Password = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("Password");
            }
        }
        private global::System.String _Password;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.DateTime PasswordSetDate
        {
            get
            {
                return _PasswordSetDate;
            }
            set
            {
                this.ReportPropertyChanging("PasswordSetDate");
                // The Password setter does not update PasswordSetDate; the two are set by separate
                // calls.
                _PasswordSetDate = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("PasswordSetDate");
            }
        }
        private global::System.DateTime _PasswordSetDate;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Boolean> IsEnabled
        {
            get
            {
                return _IsEnabled;
            }
            set
            {
                this.ReportPropertyChanging("IsEnabled");
                // Null, true and false are all accepted; the factory leaves IsEnabled null, so a
                // new Users holds neither true nor false until one is set.
                _IsEnabled = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("IsEnabled");
            }
        }
        private global::System.Nullable<global::System.Boolean> _IsEnabled;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String ApplicationVersion
        {
            get
            {
                return _ApplicationVersion;
            }
            set
            {
                this.ReportPropertyChanging("ApplicationVersion");
                // ApplicationVersion is passed with true, so null is stored, and the factory
                // leaves it null.
                _ApplicationVersion = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("ApplicationVersion");
            }
        }
        private global::System.String _ApplicationVersion;

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("Agilent.AriaMx.Database", "FK_MRUList_Users", "MRUList")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Objects.DataClasses.EntityCollection<Agilent.AriaMx.Database.MRUList> MRUList
        {
            get
            {
                // Returns the MRUList entries on the many side of FK_MRUList_Users; this is the
                // opposite end of MRUList.Users, so adding an entry here sets that entry's Users
                // reference within the same context.
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Agilent.AriaMx.Database.MRUList>("Agilent.AriaMx.Database.FK_MRUList_Users", "MRUList");
            }
            set
            {
                // Null is ignored; a non-null collection is bound through
                // InitializeRelatedCollection.
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Agilent.AriaMx.Database.MRUList>("Agilent.AriaMx.Database.FK_MRUList_Users", "MRUList", value);
                }
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("Agilent.AriaMx.Database", "FK_Users_Roles", "UserRoles")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Agilent.AriaMx.Database.UserRoles UserRoles
        {
            get
            {
                // Resolves this user's single UserRoles through FK_Users_Roles; the opposite end
                // is UserRoles.Users, and null comes back when no role object is related.
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Agilent.AriaMx.Database.UserRoles>("Agilent.AriaMx.Database.FK_Users_Roles", "UserRoles").Value;
            }
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Agilent.AriaMx.Database.UserRoles>("Agilent.AriaMx.Database.FK_Users_Roles", "UserRoles").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Objects.DataClasses.EntityReference<Agilent.AriaMx.Database.UserRoles> UserRolesReference
        {
            get
            {
                // Returns the EntityReference for the role, so its EntityKey or Load can be used
                // without reading Value.
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Agilent.AriaMx.Database.UserRoles>("Agilent.AriaMx.Database.FK_Users_Roles", "UserRoles");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Agilent.AriaMx.Database.UserRoles>("Agilent.AriaMx.Database.FK_Users_Roles", "UserRoles", value);
                }
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("Agilent.AriaMx.Database", "FK_SystemLog_Users", "SystemLog")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Objects.DataClasses.EntityCollection<Agilent.AriaMx.Database.SystemLog> SystemLog
        {
            get
            {
                // Returns the SystemLog entries on the many side of FK_SystemLog_Users, the
                // opposite end of SystemLog.Users.
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Agilent.AriaMx.Database.SystemLog>("Agilent.AriaMx.Database.FK_SystemLog_Users", "SystemLog");
            }
            set
            {
                // A null assignment leaves the current collection in place.
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Agilent.AriaMx.Database.SystemLog>("Agilent.AriaMx.Database.FK_SystemLog_Users", "SystemLog", value);
                }
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("Agilent.AriaMx.Database", "FK_Template_Master_Users", "Template_Master")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Objects.DataClasses.EntityCollection<Agilent.AriaMx.Database.Template_Master> Template_Master
        {
            get
            {
                // Returns the templates on the many side of FK_Template_Master_Users, the opposite
                // end of Template_Master.Users.
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Agilent.AriaMx.Database.Template_Master>("Agilent.AriaMx.Database.FK_Template_Master_Users", "Template_Master");
            }
            set
            {
                // Null is ignored; a deserialized collection is bound through
                // InitializeRelatedCollection.
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Agilent.AriaMx.Database.Template_Master>("Agilent.AriaMx.Database.FK_Template_Master_Users", "Template_Master", value);
                }
            }
        }

        #endregion
    }

#endregion

    
}
