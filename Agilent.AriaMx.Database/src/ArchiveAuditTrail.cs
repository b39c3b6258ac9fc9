/*
 * Maps one row of the ArchiveAuditTrail entity set to an Entity Framework entity whose setters
 * notify the change tracker before and after each write. A record is built either by the static
 * factory, which fills only the two required columns, or by the context when it materializes query
 * results. The optional ExperimentDataID and Description columns are set afterwards. The record
 * can be tied to one ArchiveExperimentModifiedData row through the navigation properties, which
 * keep no fields of their own and read and write through the relationship manager.
 */
using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;
namespace Agilent.AriaMx.Database
{
    /// <summary>
    /// DataContract with IsReference true writes each shared object once and refers back to it
    /// after that. This is what lets this record and its related modified-data row, which lists it
    /// in a collection, serialize without looping.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference = true)]
    [EdmEntityType(NamespaceName="Agilent.AriaMx.Database", Name="ArchiveAuditTrail")]
    public class ArchiveAuditTrail : EntityObject
    {
        #region Factory Method
        /// <summary>
        /// Create a new ArchiveAuditTrail object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="userName">Initial value of the UserName property.</param>
        public static ArchiveAuditTrail CreateArchiveAuditTrail(int id, string userName)
        {
            // Only Id and UserName are set because they are the two non-nullable scalars. For
            // example, CreateArchiveAuditTrail(7, "admin") gives Id 7 and UserName "admin", while
            // ExperimentDataID, Description and the related row stay null until assigned.
            ArchiveAuditTrail archiveAuditTrail = new ArchiveAuditTrail();
            archiveAuditTrail.Id = id;
            archiveAuditTrail.UserName = userName;
            return archiveAuditTrail;
        }
        #endregion
        /// <summary>
        /// Backing field for the entity key; the context identifies a tracked instance by this
        /// value.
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
                // The equality guard turns reassigning the current key into a no-op, so no change
                // is reported for a key that did not change.
                if (_Id != value)
                {
                    ReportPropertyChanging("Id");
                    this._Id = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("Id");
                }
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
                // False marks the column as non-nullable, so a null user name makes SetValidValue
                // throw a ConstraintException. Unlike Id, this setter reports a change even when
                // the same value is assigned again.
                this._UserName = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("UserName");
            }
        }
        private string _ExperimentDataID;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public string ExperimentDataID
        {
            get
            {
                return this._ExperimentDataID;
            }
            set
            {
                ReportPropertyChanging("ExperimentDataID");
                // True allows null, matching IsNullable on the attribute above; an unset value
                // stays null.
                this._ExperimentDataID = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("ExperimentDataID");
            }
        }
        private string _Description;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public string Description
        {
            get
            {
                return this._Description;
            }
            set
            {
                ReportPropertyChanging("Description");
                this._Description = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Description");
            }
        }
        #region Navigation Properties
        /// <summary>
        /// XmlIgnore and SoapIgnore stop XML and SOAP serializers from walking into the related
        /// row, while DataMember still includes it in data-contract serialization.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember()]
        [EdmRelationshipNavigationProperty("Agilent.AriaMx.Database", "FK_ArchiveAuditTrail_ArchiveExperimentModifiedData", "ArchiveExperimentModifiedData")]
        public ArchiveExperimentModifiedData ArchiveExperimentModifiedData
        {
            get
            {
                // Looks up the single related row by the full relationship name and the target
                // role name. Every ArchiveEntities constructor enables lazy loading, so when this
                // entity is attached the row can be fetched on first access; a detached entity
                // returns whatever was already loaded, or null.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ArchiveExperimentModifiedData>("Agilent.AriaMx.Database.FK_ArchiveAuditTrail_ArchiveExperimentModifiedData", "ArchiveExperimentModifiedData").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ArchiveExperimentModifiedData>("Agilent.AriaMx.Database.FK_ArchiveAuditTrail_ArchiveExperimentModifiedData", "ArchiveExperimentModifiedData").Value = value;
            }
        }
        /// <summary>
        /// Returns the reference object itself, so callers can load the related row explicitly or
        /// inspect its key without reading the row.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMember()]
        public EntityReference<ArchiveExperimentModifiedData> ArchiveExperimentModifiedDataReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ArchiveExperimentModifiedData>("Agilent.AriaMx.Database.FK_ArchiveAuditTrail_ArchiveExperimentModifiedData", "ArchiveExperimentModifiedData");
            }
            set
            {
                // Null is ignored, so assigning null leaves the current reference in place rather
                // than clearing it.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<ArchiveExperimentModifiedData>("Agilent.AriaMx.Database.FK_ArchiveAuditTrail_ArchiveExperimentModifiedData", "ArchiveExperimentModifiedData", value);
                }
            }
        }
        #endregion
    }
}
