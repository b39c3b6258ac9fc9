using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Soap;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Class to represent database hosts found in ApplicaiotnConfiguration.xml
    /// </summary>
    public class DatabaseHost
    {
        // Name of the database host or IP Address
        public string Host { get; private set; }

        // Database username
        public string Username { get; private set; }

        // Database password
        public string Password { get; private set; }

        // List of databases found on the host
        public List<DatabaseInfo> DatabaseList 
        {
            // The list returned is the live list; callers add databases to it directly.
            get { return m_lstDatabaseInfo; }
        }

        /// <summary>
        /// Construct a new database host object
        /// Initializes the database list to an empty list
        /// </summary>
        public DatabaseHost( string host, string userName, string password )
        {
            Host = host;
            Username = userName;
            Password = password;
            // Starts empty so callers can always Add without a null check.
            m_lstDatabaseInfo = new List<DatabaseInfo>();
        }

        // The list of databases found for this host
        private List<DatabaseInfo> m_lstDatabaseInfo;
    }
}
