/*
 * Adds selection and connection flags to a database description for display.
 */
namespace Agilent.AriaMx.Infrastructure
{
    public class AttachedDatabaseInfo : DatabaseInfo
    {
        public bool IsSelected { get; set; }
        public bool IsConnected { get; set; }
        /// <summary>
        /// Copies host, name and archive flag from an existing description; both flags start false.
        /// </summary>
        public AttachedDatabaseInfo(DatabaseInfo databaseInfo) : base(databaseInfo.Host, databaseInfo.DatabaseName, databaseInfo.IsArchive)
        {
        }
    }
}
