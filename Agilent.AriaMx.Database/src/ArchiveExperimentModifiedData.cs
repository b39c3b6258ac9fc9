/*
 * Maps one row of ArchiveExperimentModifiedData to a change-tracked Entity Framework entity. Each
 * row holds a byte payload along with experiment identifiers, an optional timestamp and a user
 * name. The factory fills the three non-nullable strings, and BaseExperimentDataID, ExpDateTime
 * and Data start null. The entity sits between two one-to-many relationships: it owns a collection
 * of ArchiveAuditTrail records and points to one ArchiveExperiment_Master. Both are reached
 * through the relationship manager, which keeps the two ends of each link in step.
 */
using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;
namespace Agilent.AriaMx.Database
{
    /// <summary>
    /// IsReference true lets data-contract serialization handle the cycle formed by this row, its
    /// audit records and its master, since each of them points back.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference = true)]
    [EdmEntityType(NamespaceName="Agilent.AriaMx.Database", Name="ArchiveExperimentModifiedData")]
    public class ArchiveExperimentModifiedData : EntityObject
    {
        #region Factory Method
        /// <summary>
        /// Create a new ArchiveExperimentModifiedData object.
        /// </summary>
        /// <param name="experimentID">Initial value of the ExperimentID property.</param>
        /// <param name="experimentDataID">Initial value of the ExperimentDataID property.</param>
        /// <param name="userName">Initial value of the UserName property.</param>
        public static ArchiveExperimentModifiedData CreateArchiveExperimentModifiedData(string experimentID, string experimentDataID, string userName)
        {
            // For example, CreateArchiveExperimentModifiedData("E1", "D1", "user") yields a row
            // keyed by "D1" that names "E1" as its experiment; a null argument throws in the
            // matching setter.
            ArchiveExperimentModifiedData archiveExperimentModifiedData = new ArchiveExperimentModifiedData();
            archiveExperimentModifiedData.ExperimentID = experimentID;
            archiveExperimentModifiedData.ExperimentDataID = experimentDataID;
            archiveExperimentModifiedData.UserName = userName;
            return archiveExperimentModifiedData;
        }
        #endregion
        /// <summary>
        /// Not part of the key, so several rows can carry the same ExperimentID while differing in
        /// ExperimentDataID.
        /// </summary>
        private string _ExperimentID;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public string ExperimentID
{
            get
            {
                return this._ExperimentID;
            }
            set
            {
                ReportPropertyChanging("ExperimentID");
                // False rejects null, so this setter throws a ConstraintException before the field
                // changes; an equal value is still reported as a change.
                this._ExperimentID = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("ExperimentID");
            }
        }
        /// <summary>
        /// ExperimentDataID is this entity's key, unlike in ArchiveAuditTrail, where the column of
        /// the same name is optional.
        /// </summary>
        private string _ExperimentDataID;
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember()]
        public string ExperimentDataID
        {
            get
            {
                return this._ExperimentDataID;
            }
            set
            {
                // The guard skips change notification when the key is reassigned its current
                // value.
                if (_ExperimentDataID != value)
                {
                    ReportPropertyChanging("ExperimentDataID");
                    this._ExperimentDataID = StructuralObject.SetValidValue(value, false);
                    ReportPropertyChanged("ExperimentDataID");
                }
            }
        }
        /// <summary>
        /// Optional string that is never part of the key; null is accepted and is the default.
        /// </summary>
        private string _BaseExperimentDataID;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public string BaseExperimentDataID
        {
            get
            {
                return this._BaseExperimentDataID;
            }
            set
            {
                ReportPropertyChanging("BaseExperimentDataID");
                this._BaseExperimentDataID = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("BaseExperimentDataID");
            }
        }
        /// <summary>
        /// Nullable timestamp; SetValidValue passes any value through unchanged, null included.
        /// </summary>
        private Nullable<global::System.DateTime> _ExpDateTime;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public Nullable<global::System.DateTime> ExpDateTime
        {
            get
            {
                return this._ExpDateTime;
            }
            set
            {
                ReportPropertyChanging("ExpDateTime");
                this._ExpDateTime = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ExpDateTime");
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
        /// The payload bytes; they are read through StructuralObject.GetValidValue rather than
        /// returned straight from the field.
        /// </summary>
        private byte[] _Data;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public byte[] Data
        {
            get
            {
                return StructuralObject.GetValidValue(_Data);
            }
            set
            {
                ReportPropertyChanging("Data");
                // True lets Data be cleared to null; each assignment is reported as a change, even
                // when the same array is assigned again.
                this._Data = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Data");
            }
        }
        #region Navigation Properties
        /// <summary>
        /// Collection end of the relationship whose reference end is
        /// ArchiveAuditTrail.ArchiveExperimentModifiedData, so the same link can be built from
        /// either side.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember()]
        [EdmRelationshipNavigationProperty("Agilent.AriaMx.Database", "FK_ArchiveAuditTrail_ArchiveExperimentModifiedData", "ArchiveAuditTrail")]
        public EntityCollection<ArchiveAuditTrail> ArchiveAuditTrail
        {
            get
            {
                // Returns the live collection for this row. Adding an audit record to it sets that
                // record's reference to this row, and lazy loading fills it from the database on
                // first enumeration.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<ArchiveAuditTrail>("Agilent.AriaMx.Database.FK_ArchiveAuditTrail_ArchiveExperimentModifiedData", "ArchiveAuditTrail");
            }
            set
            {
                // Null is ignored, so the existing collection cannot be replaced with nothing.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<ArchiveAuditTrail>("Agilent.AriaMx.Database.FK_ArchiveAuditTrail_ArchiveExperimentModifiedData", "ArchiveAuditTrail", value);
                }
            }
        }
        /// <summary>
        /// Single master row this data belongs to; the relationship name here has to match exactly
        /// the one used by ArchiveExperiment_Master.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember()]
        [EdmRelationshipNavigationProperty("Agilent.AriaMx.Database", "FK_ArchiveExperimentModifiedData_ArchiveExperiment_Masterr", "ArchiveExperiment_Master")]
        public ArchiveExperiment_Master ArchiveExperiment_Master
        {
            get
            {
                // Returns null until a master is assigned or loaded; with lazy loading on, an
                // attached row fetches its master on first read.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ArchiveExperiment_Master>("Agilent.AriaMx.Database.FK_ArchiveExperimentModifiedData_ArchiveExperiment_Masterr", "ArchiveExperiment_Master").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ArchiveExperiment_Master>("Agilent.AriaMx.Database.FK_ArchiveExperimentModifiedData_ArchiveExperiment_Masterr", "ArchiveExperiment_Master").Value = value;
            }
        }
        /// <summary>
        /// Exposes the reference object for explicit loading or key inspection without reading the
        /// master row.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMember()]
        public EntityReference<ArchiveExperiment_Master> ArchiveExperiment_MasterReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ArchiveExperiment_Master>("Agilent.AriaMx.Database.FK_ArchiveExperimentModifiedData_ArchiveExperiment_Masterr", "ArchiveExperiment_Master");
            }
            set
            {
                // Null is ignored, so the current reference stays in place.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<ArchiveExperiment_Master>("Agilent.AriaMx.Database.FK_ArchiveExperimentModifiedData_ArchiveExperiment_Masterr", "ArchiveExperiment_Master", value);
                }
            }
        }
        #endregion
    }
}
