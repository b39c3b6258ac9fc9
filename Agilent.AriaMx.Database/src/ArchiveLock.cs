/*
 * Maps one row of ArchiveLock, a standalone entity that takes part in no relationships. It
 * requires an integer key, a user name and a primary database name. Two nullable booleans and
 * three nullable timestamps are optional and start null. Each setter reports to the context's
 * change tracker, and new rows enter the context through ArchiveEntities.AddToArchiveLock. The key
 * setter is the only one that skips notification when the value is unchanged.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;
namespace Agilent.AriaMx.Database
{
    /// <summary>
    /// IsReference true follows the same data-contract settings as the other archive entities, even
    /// though this type has no relationships.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference = true)]
    [EdmEntityType(NamespaceName="Agilent.AriaMx.Database", Name="ArchiveLock")]
    public class ArchiveLock : EntityObject
    {
        #region Factory Method
        /// <summary>
        /// Create a new ArchiveLock object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="userName">Initial value of the UserName property.</param>
        /// <param name="primaryDatabase">Initial value of the PrimaryDatabase property.</param>
        public static ArchiveLock CreateArchiveLock(int id, string userName, string primaryDatabase)
        {
            // For example, CreateArchiveLock(1, "user", "Main") fills the three required columns,
            // while OperationType, IsStarted and all three timestamps stay null.
            ArchiveLock archiveLock = new ArchiveLock();
            archiveLock.Id = id;
            archiveLock.UserName = userName;
            archiveLock.PrimaryDatabase = primaryDatabase;
            return archiveLock;
        }
        #endregion
        /// <summary>
        /// Backing field for the entity key; the factory is the usual place it gets set.
        /// </summary>
        private int _Id;
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember()]
        public int Id
        {
            get
            {
                return this._Id;
            }
            set
            {
                // Reassigning the same key value raises no change notification because of this
                // guard.
                if (_Id != value)
                {
                    ReportPropertyChanging("Id");
                    this._Id = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("Id");
                }
            }
        }
        /// <summary>
        /// Nullable boolean, so it has three states: null, true or false. The meaning of each state
        /// is left to the callers.
        /// </summary>
        private Nullable<bool> _OperationType;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public Nullable<bool> OperationType
        {
            get
            {
                return this._OperationType;
            }
            set
            {
                ReportPropertyChanging("OperationType");
                // Every assignment is reported as a change, including one that repeats the current
                // value.
                this._OperationType = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("OperationType");
            }
        }
        /// <summary>
        /// Nullable flag that starts null, so code that reads it has to treat null separately from
        /// false.
        /// </summary>
        private Nullable<bool> _IsStarted;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public Nullable<bool> IsStarted
        {
            get
            {
                return this._IsStarted;
            }
            set
            {
                ReportPropertyChanging("IsStarted");
                this._IsStarted = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("IsStarted");
            }
        }
        /// <summary>
        /// Optional timestamp stored as given, null included.
        /// </summary>
        private Nullable<global::System.DateTime> _StartTimeStamp;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public Nullable<global::System.DateTime> StartTimeStamp
        {
            get
            {
                return this._StartTimeStamp;
            }
            set
            {
                ReportPropertyChanging("StartTimeStamp");
                this._StartTimeStamp = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("StartTimeStamp");
            }
        }
        /// <summary>
        /// Stored as a nullable DateTime, the same as the other timestamps here.
        /// </summary>
        private Nullable<global::System.DateTime> _ApproximateTimeRequired;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public Nullable<global::System.DateTime> ApproximateTimeRequired
        {
            get
            {
                return this._ApproximateTimeRequired;
            }
            set
            {
                ReportPropertyChanging("ApproximateTimeRequired");
                this._ApproximateTimeRequired = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ApproximateTimeRequired");
            }
        }
        /// <summary>
        /// Optional timestamp; the entity keeps whatever value was last assigned and updates no
        /// time by itself.
        /// </summary>
        private Nullable<global::System.DateTime> _LastAccess;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public Nullable<global::System.DateTime> LastAccess
        {
            get
            {
                return this._LastAccess;
            }
            set
            {
                ReportPropertyChanging("LastAccess");
                this._LastAccess = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("LastAccess");
            }
        }
        private string _UserName;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public string UserName
        {
            get
            {
                return this._UserName;
            }
            set
            {
                ReportPropertyChanging("UserName");
                // False makes SetValidValue throw a ConstraintException when the user name is
                // null.
                this._UserName = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("UserName");
            }
        }
        private string _PrimaryDatabase;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public string PrimaryDatabase
        {
            get
            {
                return this._PrimaryDatabase;
            }
            set
            {
                ReportPropertyChanging("PrimaryDatabase");
                // Required like UserName: null throws, while any non-null string, even an empty
                // one, is stored.
                this._PrimaryDatabase = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("PrimaryDatabase");
            }
        }
    }
}
