/*
 * Keeps the list of database hosts in an application setting, stored as XML that the injected
 * package encrypts and that is then Base64-encoded. The list is loaded lazily on first access of
 * DatabaseHosts and cached. Callers edit that same list in place and call Save to write it back.
 * Because the class is exported as a shared part, every importer sees the same cached list and its
 * edits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Configuration;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Storage;

namespace Agilent.AriaMx.Module.Login
{
    /// <summary>
    /// Holds the database hosts of the appSettings entry "DatabaseHosts" (encrypted, Base64 XML), read and
    /// written through the program's one <see cref="AriaMxConfigurationManager.Current"/>.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DatabaseHostConfiguration
    {
        private const string DATABASE_HOSTS = "DatabaseHosts";
        private readonly IPackage m_package;
        /// <summary>
        /// Null until first read; after that it is the live list that Save serializes, and it is
        /// never reloaded.
        /// </summary>
        private List<DatabaseHost> m_databaseHosts;

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseHostConfiguration"/> class.
        /// </summary>
        [ImportingConstructor]
        public DatabaseHostConfiguration(IPackage package)
        {
            m_package = package;
        }

        /// <summary>
        /// Gets the database hosts, read from the configuration on first use.
        /// </summary>
        public List<DatabaseHost> DatabaseHosts
        {
            get
            {
                // If Load throws, the field stays null, so the next access tries to load again.
                if (m_databaseHosts == null)
                {
                    m_databaseHosts = Load();
                }
                return m_databaseHosts;
            }
        }

        /// <summary>
        /// Writes the database hosts back to the program's settings.
        /// </summary>
        /// <returns><c>true</c> if saved, <c>false</c> otherwise.</returns>
        public bool Save()
        {
            try
            {
                // Reading the property here first loads the stored hosts if nothing was read yet,
                // so saving untouched data writes back what was read.
                string xml = Agilent.AriaMx.Infrastructure.DatabaseHosts.SerializeDatabaseHostConfiguration(DatabaseHosts);
                Stream input = new MemoryStream(Encoding.UTF8.GetBytes(xml));
                Stream output = new MemoryStream();
                // The streams are passed by ref, so the call may replace either one; output is
                // read afterwards and must still be a MemoryStream for the cast below.
                m_package.Encrypt(ref input, ref output);
                string value = Convert.ToBase64String(((MemoryStream)output).ToArray());
                input.Dispose();
                output.Dispose();

                // The configuration file is saved only when the setting was accepted; any
                // exception above also yields false.
                return AriaMxConfigurationManager.Current.SetAppSetting(DATABASE_HOSTS, value) &&
                    AriaMxConfigurationManager.Current.Save(ConfigurationSaveMode.Modified);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private List<DatabaseHost> Load()
        {
            List<DatabaseHost> hosts = new List<DatabaseHost>();
            string value = AriaMxConfigurationManager.Current.GetAppSetting(DATABASE_HOSTS);
            // A missing or empty setting gives an empty list rather than an error.
            if (string.IsNullOrEmpty(value))
            {
                return hosts;
            }

            Stream input = new MemoryStream(Convert.FromBase64String(value));
            Stream output = new MemoryStream();
            m_package.Decrypt(ref input, ref output);
            // Rewinds so deserialization reads the decrypted bytes from the start.
            output.Position = 0;
            XmlSerializer serializer = new XmlSerializer(typeof(DatabaseHosts));
            DatabaseHosts databaseHosts;
            using (StreamReader reader = new StreamReader(output, Encoding.UTF8))
            {
                databaseHosts = (DatabaseHosts)serializer.Deserialize(reader);
            }
            input.Dispose();

            // Either array may be null, as for a document with no host or database elements, so
            // both are checked.
            if (databaseHosts.DatabaseHost != null)
            {
                foreach (DatabaseHostsDatabaseHost hostEntry in databaseHosts.DatabaseHost)
                {
                    DatabaseHost host = new DatabaseHost(hostEntry.Host, hostEntry.Username, hostEntry.Password);
                    if (hostEntry.Database != null)
                    {
                        foreach (DatabaseHostsDatabaseHostDatabase database in hostEntry.Database)
                        {
                            // Each database takes its host name from the enclosing entry, so an
                            // entry "srv1" with two databases yields two DatabaseInfo items for
                            // "srv1".
                            host.DatabaseList.Add(new DatabaseInfo(hostEntry.Host, database.DatabaseName, database.IsArchive));
                        }
                    }
                    hosts.Add(host);
                }
            }
            return hosts;
        }
    }
}
