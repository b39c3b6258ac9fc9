/*
 * Maps one row of Transactions, a standalone Entity Framework entity with no navigation
 * properties. It records an experiment ID and name, a user and a database name, all required, plus
 * an optional boolean Type and an optional timestamp. The factory fills the integer key and the
 * four required strings, and each setter reports to the context's change tracker. New rows are
 * queued through ArchiveEntities.AddToTransactions and written on the next save.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;
namespace Agilent.AriaMx.Database
{
    /// <summary>
    /// Carries the same data-contract settings as the other archive entities so it serializes the
    /// same way.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference = true)]
    [EdmEntityType(NamespaceName="Agilent.AriaMx.Database", Name="Transactions")]
    public class Transactions : EntityObject
    {
        #region Factory Method
        /// <summary>
        /// Create a new Transactions object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="experimentID">Initial value of the ExperimentID property.</param>
        /// <param name="experimentName">Initial value of the ExperimentName property.</param>
        /// <param name="userName">Initial value of the UserName property.</param>
        /// <param name="databaseName">Initial value of the DatabaseName property.</param>
        public static Transactions CreateTransactions(int id, string experimentID, string experimentName, string userName, string databaseName)
        {
            // For example, CreateTransactions(3, "E1", "Run", "user", "Main") sets all five
            // required values, while Type and TransactionDateTime stay null.
            Transactions transactions = new Transactions();
            transactions.Id = id;
            transactions.ExperimentID = experimentID;
            transactions.ExperimentName = experimentName;
            transactions.UserName = userName;
            transactions.DatabaseName = databaseName;
            return transactions;
        }
        #endregion
        /// <summary>
        /// Backing field for the integer key that identifies the tracked row.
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
                // The guard skips change notification when the key is reassigned its current
                // value.
                if (_Id != value)
                {
                    ReportPropertyChanging("Id");
                    this._Id = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("Id");
                }
            }
        }
        /// <summary>
        /// Not a key and not linked to ArchiveExperiment_Master by any relationship here; it is a
        /// plain required string.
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
                // False rejects null with a ConstraintException; unlike Id, an equal value still
                // triggers change notification.
                this._ExperimentID = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("ExperimentID");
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
                // Required: null throws here, while an empty string is accepted.
                this._ExperimentName = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("ExperimentName");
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
        /// Nullable boolean with three states, null by default; the meaning of each value is left
        /// to the callers.
        /// </summary>
        private Nullable<bool> _Type;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public Nullable<bool> Type
        {
            get
            {
                return this._Type;
            }
            set
            {
                ReportPropertyChanging("Type");
                this._Type = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Type");
            }
        }
        /// <summary>
        /// Optional timestamp stored as given; the entity does not fill it in on its own.
        /// </summary>
        private Nullable<global::System.DateTime> _TransactionDateTime;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public Nullable<global::System.DateTime> TransactionDateTime
        {
            get
            {
                return this._TransactionDateTime;
            }
            set
            {
                ReportPropertyChanging("TransactionDateTime");
                this._TransactionDateTime = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("TransactionDateTime");
            }
        }
        /// <summary>
        /// Required string, so the factory has to supply it.
        /// </summary>
        private string _DatabaseName;
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public string DatabaseName
        {
            get
            {
                return this._DatabaseName;
            }
            set
            {
                ReportPropertyChanging("DatabaseName");
                // False makes SetValidValue throw a ConstraintException when the database name is
                // null.
                this._DatabaseName = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("DatabaseName");
            }
        }
    }
}
