using System.Collections.Generic;
using System.ComponentModel;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// IAccessControlService
    /// </summary>
    public interface IAccessControlService : INotifyPropertyChanged
    {


        /// <summary>
        /// Gets the database details.
        /// </summary>
        DatabaseInfo DatabaseInfo { get; }


        /// <summary>
        /// Gets the current user details.
        /// </summary>
        UserDetails CurrentUserDetails { get; }


        /// <summary>
        /// Gets or sets a value indicating whether to enable admin features or not.
        /// </summary>
        bool EnableAdminFeatures { get; set; }


        /// <summary>
        /// Retrieves the Primary Database of the DatabaseHost passed.
        /// </summary>
        /// <param name="databaseHost">Database Host.</param>
        /// <returns>List of Primary DatabaseInfo</returns>
        List<DatabaseInfo> FetchPrimaryDatabase(DatabaseHost databaseHost);


        /// <summary>
        /// Retrieves the Archive Database of the DatabaseHost passed.
        /// </summary>
        /// <param name="databaseHost">Database Host.</param> 
        /// <returns>List of Archive DatabaseInfo</returns>
        List<DatabaseInfo> FetchArchiveDatabase(DatabaseHost databaseHost);


        /// <summary>
        /// Retrieves the Database Hosts.
        /// </summary>
        /// <returns>List of DatabaseHost</returns>
        List<DatabaseHost> FetchDatabaseHosts();


        /// <summary>
        /// Gets the database host information from application configuration.
        /// </summary>
        List<DatabaseHost> DatabaseHosts { get; }


        /// <summary>
        /// Locks the application.
        /// </summary>
        void LockApplication();

        /// <summary>
        /// Logs the user out of the application.
        /// </summary>
        /// <returns><c>true</c> if user was logged out successfully, <c>false</c> otherwise.</returns>
        bool LogoutUser();

        /// <summary>
        /// Saves the database host configuration to file.
        /// </summary>
        /// <returns><c>true</c> if the configuration was saved successfully, <c>false</c> otherwise.</returns>
        bool SaveDatabaseHostConfiguration();


        /// <summary>
        /// Gets a value indicating whether application lock feature is enabled or not.
        /// </summary>
        bool IsLockEnabled { get; }
    }
}
