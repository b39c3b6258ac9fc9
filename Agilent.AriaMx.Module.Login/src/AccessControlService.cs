using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Storage;

namespace Agilent.AriaMx.Module.Login
{
    /// <summary>
    /// Access control of the compliance mode: session user, database hosts, lock, auto-lockout and logout.
    /// </summary>
    [Export(typeof(IAccessControlService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AccessControlService : NotificationObject, IAccessControlService
    {
        /// <summary>
        /// How often the time without input is looked at while auto-lockout is on, in milliseconds.
        /// </summary>
        private const int AUTO_LOCKOUT_CHECK_INTERVAL = 5000;

        private readonly DatabaseHostConfiguration m_databaseHostConfig;
        private readonly IDatabaseStorage m_databaseStorage;
        private readonly IExtendedExperimentService m_experimentService;
        private readonly IEventAggregator m_eventAggregator;
        private readonly Timer m_autoLockoutTimer;
        private bool m_enableAdminFeatures;
        private bool m_isLockEnabled;
        private int m_autoLockoutMinutes;

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessControlService"/> class; the lock follows
        /// UserLockedEvent, and the auto-lockout settings are read again when the general settings change.
        /// </summary>
        [ImportingConstructor]
        public AccessControlService(DatabaseHostConfiguration databaseHostConfig, IStorage storage, IExperimentService experimentService, IEventAggregator eventAggregator)
        {
            m_databaseHostConfig = databaseHostConfig;
            m_databaseStorage = storage;
            m_experimentService = experimentService as IExtendedExperimentService;
            m_eventAggregator = eventAggregator;
            m_eventAggregator.GetEvent<UserLockedEvent>().Subscribe(n => m_isLockEnabled = n, ThreadOption.PublisherThread, true);
            m_eventAggregator.GetEvent<GeneralSettingChangedEvent>().Subscribe(n => ReadAutoLockoutSettings(), ThreadOption.PublisherThread, true);
            m_autoLockoutTimer = new Timer(n => LockWhenIdle());
            ReadAutoLockoutSettings();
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
        /// Locks the application until a user logs in again: the lock is announced, and the main menu shows the
        /// login dialog.
        /// </summary>
        public void LockApplication()
        {
            m_eventAggregator.GetEvent<UserLockedEvent>().Publish(true);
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

        /// <summary>
        /// Reads EnableAutoLockout and AutoLockoutMinutes; the idle time is looked at only while both are set.
        /// </summary>
        private void ReadAutoLockoutSettings()
        {
            bool enabled;
            int minutes;
            bool.TryParse(AriaMxConfigurationManager.Current.GetAppSetting(ApplicationConfigurations.APPKEY_ENABLE_LOCKOUT_MINUTES), out enabled);
            int.TryParse(AriaMxConfigurationManager.Current.GetAppSetting(ApplicationConfigurations.APPKEY_AUTO_LOCKOUT_MINUTES), out minutes);
            m_autoLockoutMinutes = enabled ? minutes : 0;
            m_autoLockoutTimer.Change(m_autoLockoutMinutes > 0 ? AUTO_LOCKOUT_CHECK_INTERVAL : Timeout.Infinite, AUTO_LOCKOUT_CHECK_INTERVAL);
        }

        /// <summary>
        /// Locks the application of a logged-in user after AutoLockoutMinutes without keyboard or mouse input.
        /// </summary>
        private void LockWhenIdle()
        {
            var lastInput = new LASTINPUTINFO { cbSize = (uint)Marshal.SizeOf(typeof(LASTINPUTINFO)) };
            if (m_autoLockoutMinutes > 0 && !m_isLockEnabled && CurrentUserDetails != null && GetLastInputInfo(ref lastInput)
                && unchecked((uint)Environment.TickCount - lastInput.dwTime) >= TimeSpan.FromMinutes(m_autoLockoutMinutes).TotalMilliseconds)
            {
                LockApplication();
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }

        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);
    }
}
