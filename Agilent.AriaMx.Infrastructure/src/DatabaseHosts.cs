using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Soap;
using System.IO;
using System.Collections.Generic;

namespace Agilent.AriaMx.Infrastructure
{
    // Serialization Code below:

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public partial class DatabaseHosts
    {
        private DatabaseHostsDatabaseHost[] databaseHostField;

        [System.Xml.Serialization.XmlElementAttribute("DatabaseHost")]
        public DatabaseHostsDatabaseHost[] DatabaseHost
        {
            get
            {
                return this.databaseHostField;
            }
            set
            {
                this.databaseHostField = value;
            }
        }

        /// <summary>
        /// Serialize a single host and database.
        /// </summary>
        public static string SerializeDatabaseHostConfiguration( string host, string database, string username, string password)
        {
            DatabaseHost databaseHost = new DatabaseHost(host, username, password);
            databaseHost.DatabaseList.Add(new DatabaseInfo(host, database, false));
            return SerializeDatabaseHostConfiguration(databaseHost);
        }

        /// <summary>
        /// Serialize out a single database host with all databases contained in database host
        /// </summary>
        public static string SerializeDatabaseHostConfiguration(DatabaseHost databaseHost)
        {
            List<DatabaseHost> lstDatabaseHosts = new List<DatabaseHost>();
            lstDatabaseHosts.Add(databaseHost);

            return SerializeDatabaseHostConfiguration(lstDatabaseHosts);
        }

        /// <summary>
        /// Serialize out a list of database hosts with all databases contained in each database host
        /// </summary>
        public static string SerializeDatabaseHostConfiguration(List<DatabaseHost> lstDatabaseHosts)
        {
            DatabaseHosts databaseHosts = new DatabaseHosts();
            databaseHosts.DatabaseHost = GetDatabaseHostsArray(lstDatabaseHosts);

            XmlSerializer serializer = new XmlSerializer(databaseHosts.GetType());

            StringBuilder builder = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(builder, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add( string.Empty, string.Empty );
                serializer.Serialize(writer, databaseHosts, ns);
                writer.Close();
            }

            return builder.ToString();
        }
        
        private static DatabaseHostsDatabaseHost[] GetDatabaseHostsArray( List<DatabaseHost> databaseHosts )
        {
            DatabaseHostsDatabaseHost[] hostsArray = new DatabaseHostsDatabaseHost[databaseHosts.Count];

            if (databaseHosts.Count > 0)
            {
                int nHostIndex = 0;
                foreach (DatabaseHost databaseHost in databaseHosts)
                {
                    hostsArray[nHostIndex] = new DatabaseHostsDatabaseHost();
                    hostsArray[nHostIndex].Database = GetDatabaseArray(databaseHost);
                    hostsArray[nHostIndex].Host = databaseHost.Host;
                    hostsArray[nHostIndex].Username = databaseHost.Username;
                    hostsArray[nHostIndex].Password = databaseHost.Password;

                    ++nHostIndex;
                }
            }
            return hostsArray;
        }

        private static DatabaseHostsDatabaseHostDatabase[] GetDatabaseArray(DatabaseHost dbHost)
        {
            DatabaseHostsDatabaseHostDatabase[] dbDatabaseArray = new DatabaseHostsDatabaseHostDatabase[dbHost.DatabaseList.Count];


            if (dbHost.DatabaseList.Count > 0)
            {
                int nDatabaseIndex = 0;
                foreach (DatabaseInfo databaseInfo in dbHost.DatabaseList)
                {
                    dbDatabaseArray[nDatabaseIndex] = new DatabaseHostsDatabaseHostDatabase();
                    dbDatabaseArray[nDatabaseIndex].DatabaseName = databaseInfo.DatabaseName;
                    dbDatabaseArray[nDatabaseIndex].IsArchive = databaseInfo.IsArchive;
                    dbDatabaseArray[nDatabaseIndex].IsArchiveSpecified = databaseInfo.IsArchive;

                    ++nDatabaseIndex;
                }
            }

            return dbDatabaseArray;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public partial class DatabaseHostsDatabaseHost
    {
        private DatabaseHostsDatabaseHostDatabase[] databaseField;

        private string hostField;

        private string usernameField;

        private string passwordField;

        [System.Xml.Serialization.XmlElementAttribute("Database")]
        public DatabaseHostsDatabaseHostDatabase[] Database
        {
            get
            {
                return this.databaseField;
            }
            set
            {
                this.databaseField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Host
        {
            get
            {
                return this.hostField;
            }
            set
            {
                this.hostField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Username
        {
            get
            {
                return this.usernameField;
            }
            set
            {
                this.usernameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Password
        {
            get
            {
                return this.passwordField;
            }
            set
            {
                this.passwordField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public partial class DatabaseHostsDatabaseHostDatabase
    {
        private string databaseNameField;
        private string databaseAliasField;

        private bool isArchiveField;

        private bool isArchiveFieldSpecified;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DatabaseName
        {
            get
            {
                return this.databaseNameField;
            }
            set
            {
                this.databaseNameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DatabaseAlias
        {
            get
            {
                return this.databaseAliasField;
            }
            set
            {
                this.databaseAliasField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsArchive
        {
            get
            {
                return this.isArchiveField;
            }
            set
            {
                this.isArchiveField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsArchiveSpecified
        {
            get
            {
                return this.isArchiveFieldSpecified;
            }
            set
            {
                this.isArchiveFieldSpecified = value;
            }
        }
    }
}
