/*
 * Maps one row of ArchiveExperiment_Master, the parent record keyed by ExperimentID. It holds a
 * name, a user, an integer status, an optional creation time, an optional byte payload and an
 * optional flag. The factory fills the four non-nullable columns and leaves the rest null. Each
 * setter reports the change to the context's tracker. The row owns a collection of
 * ArchiveExperimentModifiedData entries, reached through the same relationship that each child
 * exposes as its single master reference.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;
namespace Agilent.AriaMx.Database
{
    /// <summary>
    /// IsReference true keeps the reference back from each child data row from looping during
    /// data-contract serialization.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference = true)]
    [EdmEntityType(NamespaceName="Agilent.AriaMx.Database", Name="ArchiveExperiment_Master")]
    public class ArchiveExperiment_Master : EntityObject
    {
        #region Factory Method
        /// <summary>
        /// Create a new ArchiveExperiment_Master object.
        /// </summary>
        /// <param name="experimentID">Initial value of the ExperimentID property.</param>
        /// <param name="experimentName">Initial value of the ExperimentName property.</param>
        /// <param name="userName">Initial value of the UserName property.</param>
        /// <param name="status">Initial value of the Status property.</param>
        public static ArchiveExperiment_Master CreateArchiveExperiment_Master(string experimentID, string experimentName, string userName, int status)
        {
            // For example, CreateArchiveExperiment_Master("E1", "Run", "user", 0) sets the key
            // "E1" and Status 0, and leaves CreationDateTime, NonModifiableData and IsHCP null.
            ArchiveExperiment_Master archiveExperiment_Master = new ArchiveExperiment_Master();
            archiveExperiment_Master.ExperimentID = experimentID;
            archiveExperiment_Master.ExperimentName = experimentName;
            archiveExperiment_Master.UserName = userName;
            archiveExperiment_Master.Status = status;
            return archiveExperiment_Master;
        }
        #endregion
        private string _ExperimentID;
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember()]
        public string ExperimentID
        {
            get
            {
                return this._ExperimentID;
            }
            set
            {
                // The guard means reassigning the current key raises no change notification.
                if (_ExperimentID != value)
                {
                    ReportPropertyChanging("ExperimentID");
                    // False rejects a null key, so SetValidValue throws a ConstraintException
                    // instead of storing it.
                    this._ExperimentID = StructuralObject.SetValidValue(value, false);
                    ReportPropertyChanged("ExperimentID");
                }
            }
        }
        private string _ExperimentName;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public string ExperimentName
        {
            get
            {
                return this._ExperimentName;
            }
            set
            {
                ReportPropertyChanging("ExperimentName");
                // Required column: a null name throws a ConstraintException here, while an empty
                // string is accepted.
                this._ExperimentName = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("ExperimentName");
            }
        }
        private Nullable<global::System.DateTime> _CreationDateTime;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public Nullable<global::System.DateTime> CreationDateTime
        {
            get
            {
                return this._CreationDateTime;
            }
            set
            {
                ReportPropertyChanging("CreationDateTime");
                // A nullable DateTime is stored as given; leaving it null keeps the column empty.
                this._CreationDateTime = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("CreationDateTime");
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
                this._UserName = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("UserName");
            }
        }
        /// <summary>
        /// Non-nullable integer that the factory requires; a new entity holds 0 until assigned.
        /// </summary>
        private int _Status;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public int Status
        {
            get
            {
                return this._Status;
            }
            set
            {
                ReportPropertyChanging("Status");
                // Reported as a change on every assignment, even when the value is unchanged.
                this._Status = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Status");
            }
        }
        private byte[] _NonModifiableData;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public byte[] NonModifiableData
        {
            get
            {
                // Read through StructuralObject.GetValidValue instead of returning the field
                // directly.
                return StructuralObject.GetValidValue(_NonModifiableData);
            }
            set
            {
                ReportPropertyChanging("NonModifiableData");
                // True allows the payload to be null, which is also its default.
                this._NonModifiableData = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("NonModifiableData");
            }
        }
        /// <summary>
        /// Three-state flag: null, true or false, with null as the default.
        /// </summary>
        private Nullable<bool> _IsHCP;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public Nullable<bool> IsHCP
        {
            get
            {
                return this._IsHCP;
            }
            set
            {
                ReportPropertyChanging("IsHCP");
                this._IsHCP = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("IsHCP");
            }
        }
        #region Navigation Properties
        [XmlIgnore]
        [SoapIgnore]
        [DataMember()]
        [EdmRelationshipNavigationProperty("Agilent.AriaMx.Database", "FK_ArchiveExperimentModifiedData_ArchiveExperiment_Masterr", "ArchiveExperimentModifiedData")]
        public EntityCollection<ArchiveExperimentModifiedData> ArchiveExperimentModifiedData
        {
            get
            {
                // Returns the live collection of child rows. Adding one sets that child's master
                // reference to this row, and lazy loading fills the collection on first access
                // when the row is attached.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<ArchiveExperimentModifiedData>("Agilent.AriaMx.Database.FK_ArchiveExperimentModifiedData_ArchiveExperiment_Masterr", "ArchiveExperimentModifiedData");
            }
            set
            {
                // Null is ignored, so the current collection remains in place.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<ArchiveExperimentModifiedData>("Agilent.AriaMx.Database.FK_ArchiveExperimentModifiedData_ArchiveExperiment_Masterr", "ArchiveExperimentModifiedData", value);
                }
            }
        }
        #endregion
    }
}
