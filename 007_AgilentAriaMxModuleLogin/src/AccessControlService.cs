using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.ServiceLocation;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Storage;

namespace Agilent.AriaMx.Module.Login
{
    /// <summary>
    /// Access control of the compliance mode: session user, database hosts, lock and logout.
    /// </summary>
    [Export(typeof(IAccessControlService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AccessControlService : NotificationObject, IAccessControlService
    {
        private readonly DatabaseHostConfiguration m_databaseHostConfig;
        private readonly IDatabaseStorage m_databaseStorage;
        private readonly IExtendedExperimentService m_experimentService;
        private bool m_enableAdminFeatures;
        private bool m_isLockEnabled;

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessControlService"/> class.
        /// </summary>
        [ImportingConstructor]
        public AccessControlService(DatabaseHostConfiguration databaseHostConfig, IStorage storage, IExperimentService experimentService)
        {
            m_databaseHostConfig = databaseHostConfig;
            m_databaseStorage = (IDatabaseStorage)storage;
            m_experimentService = experimentService as IExtendedExperimentService;
        }

        /// <summary>
        /// Gets the database details.
        /// </summary>
        public DatabaseInfo DatabaseInfo
        {
            get { return m_experimentService.DatabaseInfo; }
        }

        /// <summary>
        /// Gets the current user details.
        /// </summary>
        public UserDetails CurrentUserDetails
        {
            get { return m_experimentService.CurrentUserDetails; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to enable admin features or not.
        /// </summary>
        public bool EnableAdminFeatures
        {
            get { return m_enableAdminFeatures; }
            set
            {
                m_enableAdminFeatures = value;
                RaisePropertyChanged(() => EnableAdminFeatures);
            }
        }

        /// <summary>
        /// Gets the database host information from application configuration.
        /// </summary>
        public List<DatabaseHost> DatabaseHosts
        {
            get { return m_databaseHostConfig.DatabaseHosts; }
        }

        /// <summary>
        /// Gets a value indicating whether the application is locked.
        /// </summary>
        public bool IsLockEnabled
        {
            get { return m_isLockEnabled; }
        }

        /// <summary>
        /// Retrieves the primary databases of the host.
        /// </summary>
        public List<DatabaseInfo> FetchPrimaryDatabase(DatabaseHost databaseHost)
        {
            return databaseHost.DatabaseList.Where(database => !database.IsArchive).ToList();
        }

        /// <summary>
        /// Retrieves the archive databases of the host.
        /// </summary>
        public List<DatabaseInfo> FetchArchiveDatabase(DatabaseHost databaseHost)
        {
            return databaseHost.DatabaseList.Where(database => database.IsArchive).ToList();
        }

        /// <summary>
        /// Retrieves the database hosts.
        /// </summary>
        public List<DatabaseHost> FetchDatabaseHosts()
        {
            return m_databaseHostConfig.DatabaseHosts;
        }

        /// <summary>
        /// Locks the application until a user logs in again.
        /// </summary>
        public void LockApplication()
        {
            m_isLockEnabled = true;
            Window dialog = (Window)ServiceLocator.Current.GetInstance<ILoginDialog>();
            dialog.Owner = Application.Current.MainWindow;
            dialog.ShowDialog();
            m_isLockEnabled = false;
        }

        /// <summary>
        /// Logs the user out and closes the primary database connection.
        /// </summary>
        public bool LogoutUser()
        {
            if (!m_databaseStorage.ClosePrimaryDatabaseConnection())
            {
                return false;
            }
            m_experimentService.CurrentUserDetails = null;
            EnableAdminFeatures = false;
            return true;
        }

        /// <summary>
        /// Saves the database host configuration to file.
        /// </summary>
        public bool SaveDatabaseHostConfiguration()
        {
            return m_databaseHostConfig.Save();
        }
    }
}
