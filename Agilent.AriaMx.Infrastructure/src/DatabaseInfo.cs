/*
 * Describes one database by host, name and archive flag, and builds a display string that joins
 * host and name with a backslash.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Forms;

namespace Agilent.AriaMx.Infrastructure
{
    public class DatabaseInfo
    {
        public string Host { get; private set; }
        public string DatabaseName { get; private set; }
        public bool IsArchive { get; private set; }
        public string DatabaseDetails
        {
            get
            {
                // A host containing the "(local)" alias is shown with the machine's lower-cased
                // host name instead. For example, "(local)" with database "Runs" on machine "MyPC"
                // gives "mypc\Runs". A null Host throws at Contains.
                string local = "(local)";
                if (Host.Contains(local))
                {
                    string hostName = IPGlobalProperties.GetIPGlobalProperties().HostName.ToLower();
                    return Host.Replace(local, hostName) + "\\" + this.DatabaseName;
                }
                return Host + "\\" + DatabaseName;
            }
        }
        public DatabaseInfo(string host, string databaseName, bool archive)
        {
            Host = host;
            DatabaseName = databaseName;
            IsArchive = archive;
        }
    }
}
