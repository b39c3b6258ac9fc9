namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// List the type of existing databases.
    /// </summary>
    public enum DatabaseType
    {
        /// <summary>
        /// Use 'Primary' to store all current transactions.
        /// </summary>
        Primary,

        /// <summary>
        /// Use 'Archive' to store less frequently accessible data.
        /// </summary>
        Archive
    }
}
