/*
 * Drives a dialog that finds SQL Server instances on the network, signs in to one, lists its
 * primary and archive databases and records the chosen database in the database host
 * configuration. FetchNetworkDatabaseServersCommand scans the network on a background worker and
 * preselects the server matching the currently connected host. ConnectDatabaseCommand then fetches
 * both database lists with the entered credentials and caches them in fields, so DatabaseType can
 * switch the shown list without reconnecting. AddDatabaseCommand merges the choice into
 * DatabaseHostConfiguration, saves it and closes the dialog. The property setters raise
 * CanExecuteChanged, so command availability follows the server, credentials and database the user
 * has chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Prism.Commands;
using Agilent.AriaMx.Storage;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.CommonControls;
using System.ComponentModel;
using System.Data;
using System.Data.Sql;
using Agilent.AriaMx.Localization;
using System.Net.NetworkInformation;

namespace Agilent.AriaMx.Module.Login
{
    /// <summary>
    /// Implements view model to interact with GUI.
    /// Database add dialog is a view, structure follows MVVM pattern.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class AddDatabaseViewModel : NotificationObject
    {
        /// <summary>
        /// Configuration alias for this machine's SQL Server; replaced by the machine's host name
        /// when matching the connected host, and used to look up existing local entries when
        /// adding.
        /// </summary>
        private const string LOCAL = "(local)";
        private DatabaseHostConfiguration m_databaseHostConfig = null;
        private IExtendedExperimentService m_extExprimentService = null;

        private IStorage m_storage = null;

        /// <summary>
        /// True only when the last connect got a success result from both the primary and the
        /// archive database query.
        /// </summary>
        private bool m_spExecuteSucceed;
        private List<SQLServerInfo> m_sqlServerList = null;
        private List<string> m_databaseList = null;
        private string m_selectedDatabase;
        private string m_username;
        private string m_password;
        private SQLServerInfo m_selectedSQLServer = null;
        private string m_selectedSQLServerText = null;

        private DelegateCommand m_addDatabaseCommand = null;
        private DelegateCommand m_connectDBServerCommand = null;
        private DelegateCommand m_fetchNetworkDatabaseServersCommand = null;
        private string m_progressBarText;
        private DelegateCommand m_closeDialogCommand;

        /// <summary>
        /// Column names read from the DataTable returned by SqlDataSourceEnumerator.GetDataSources.
        /// </summary>
        private readonly string SERVER_NAME = "ServerName";
        private readonly string INSTANCE_NAME = "InstanceName";

        private DatabaseType m_databaseType;
        /// <summary>
        /// One worker is reused for every server scan; its IsBusy flag keeps scans from
        /// overlapping.
        /// </summary>
        private BackgroundWorker m_worker = new BackgroundWorker();
        /// <summary>
        /// Filled through out parameters by FetchDatabaseList; the DatabaseType setter and the
        /// connect completion copy one of them into DatabaseList.
        /// </summary>
        private List<string> m_primaryDatabaseList;
        private List<string> m_archiveDatabaseList;
        private bool m_isProgressEnabled;
        /// <summary>
        /// Set by the view; called with message, title, buttons and icon. Every call here ignores
        /// the returned result.
        /// </summary>
        public Func<string, string, MessageBoxCustomButton, MessageBoxCustomIcon, MessageBoxCustomResult> ShowMessageAction;

        /// <summary>
        /// Connecting needs a non-empty user name and password, so both setters re-evaluate
        /// ConnectDatabaseCommand.
        /// </summary>
        public string Username
        {
            get
            {
                return m_username;
            }

            set
            {
                if (m_username != value)
                {
                    m_username = value;
                    RaisePropertyChanged(() => Username);
                    ConnectDatabaseCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public string Password
        {
            get
            {
                return m_password;
            }

            set
            {
                if (m_password != value)
                {
                    m_password = value;
                    RaisePropertyChanged(() => Password);
                    ConnectDatabaseCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public List<SQLServerInfo> SqlServerList
        {
            get
            {
                return m_sqlServerList;
            }

            set
            {
                m_sqlServerList = value;
                RaisePropertyChanged(() => SqlServerList);
            }
        }

        /// <summary>
        /// Choosing another server resets what belonged to the previous one: clearing
        /// SelectedDatabase disables AddDatabaseCommand and clearing Password disables
        /// ConnectDatabaseCommand until a new password is typed. DatabaseList is not cleared here.
        /// </summary>
        public SQLServerInfo SelectedSQLServer
        {
            get
            {
                return m_selectedSQLServer;
            }

            set
            {
                if (m_selectedSQLServer != value)
                {
                    m_selectedSQLServer = value;
                    RaisePropertyChanged(() => SelectedSQLServer);

                    SelectedDatabase = string.Empty;
                    Password = string.Empty;
                    SpExecuteSucceed = false;
                    ConnectDatabaseCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public string SelectedSQLServerText
        {
            get
            {
                return m_selectedSQLServerText;
            }

            set
            {
                m_selectedSQLServerText = value;
                RaisePropertyChanged(() => SelectedSQLServerText);

                // Text typed by hand that matches no discovered server becomes a new
                // SQLServerInfo, which makes it the selection and clears the database and
                // password. Before the server scan ends there is no list to match.
                var text = SqlServerList == null ? null : SqlServerList.Find(var => var.ServerInstance == value);
                // The match uses ordinal, case-sensitive string equality, so typing a listed name
                // in different letter case also creates a new SQLServerInfo instead of selecting
                // the listed entry.
                if (text == null)
                {
                    SelectedSQLServer = SQLServerInfo.CreateSQLServerInfo(value);
                }
            }
        }

        public List<string> DatabaseList
        {
            get
            {
                return m_databaseList;
            }

            set
            {
                if (m_databaseList != value)
                {
                    m_databaseList = value;
                    RaisePropertyChanged(() => DatabaseList);
                }
            }
        }

        public string SelectedDatabase
        {
            get
            {
                return m_selectedDatabase;
            }

            set
            {
                if (m_selectedDatabase != value)
                {
                    m_selectedDatabase = value;
                    RaisePropertyChanged(() => SelectedDatabase);
                    AddDatabaseCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Created on first read; CanAddDatabase decides whether it is enabled.
        /// </summary>
        public DelegateCommand AddDatabaseCommand
        {
            get
            {
                if (m_addDatabaseCommand == null)
                {
                    m_addDatabaseCommand = new DelegateCommand(AddDatabase, CanAddDatabase);
                }

                return m_addDatabaseCommand;
            }
        }

        /// <summary>
        /// Created on first read; runs FetchDatabaseList and is enabled by CanFetchDatabaseList.
        /// </summary>
        public DelegateCommand ConnectDatabaseCommand
        {
            get
            {
                if (m_connectDBServerCommand == null)
                {
                    m_connectDBServerCommand = new DelegateCommand(FetchDatabaseList, CanFetchDatabaseList);
                }

                return m_connectDBServerCommand;
            }
        }

        public bool SpExecuteSucceed
        {
            get
            {
                return m_spExecuteSucceed;
            }

            set
            {
                if (m_spExecuteSucceed != value)
                {
                    m_spExecuteSucceed = value;
                    RaisePropertyChanged(() => SpExecuteSucceed);
                }
            }
        }

        /// <summary>
        /// Has no CanExecute check, so it stays enabled; FetchNetworkDatabaseServers itself ignores
        /// calls while a scan is running.
        /// </summary>
        public DelegateCommand FetchNetworkDatabaseServersCommand
        {
            get
            {
                if (m_fetchNetworkDatabaseServersCommand == null)
                {
                    m_fetchNetworkDatabaseServersCommand = new DelegateCommand(FetchNetworkDatabaseServers);
                }

                return m_fetchNetworkDatabaseServersCommand;
            }
        }

        /// <summary>
        /// The command captures the CloseDialogAction value present when it is first read; later
        /// assignments of CloseDialogAction do not reach an already created command.
        /// </summary>
        public DelegateCommand CloseDialogCommand
        {
            get
            {
                if (m_closeDialogCommand == null)
                {
                    m_closeDialogCommand = new DelegateCommand(CloseDialogAction);
                }

                return m_closeDialogCommand;
            }
        }

        public Action CloseDialogAction
        {
            get; internal set;
        }

        /// <summary>
        /// Before any connect both cached lists are null, so switching type leaves DatabaseList
        /// null and SelectedDatabase empty.
        /// </summary>
        public DatabaseType DatabaseType
        {
            get
            {
                return m_databaseType;
            }
            
            set
            {
                if (m_databaseType != value)
                {
                    m_databaseType = value;
                    // A type other than Primary or Archive leaves DatabaseList as it was.
                    switch (m_databaseType)
                    {
                        case DatabaseType.Primary:
                            DatabaseList = m_primaryDatabaseList;
                            break;
                        case DatabaseType.Archive:
                            DatabaseList = m_archiveDatabaseList;
                            break;
                    }

                    // The first database is chosen by default, and this also enables
                    // AddDatabaseCommand; with no database of this type nothing stays chosen.
                    if (DatabaseList != null && DatabaseList.Any())
                    {
                        SelectedDatabase = DatabaseList[0];
                    }
                    else
                    {
                        SelectedDatabase = string.Empty;
                    }
                    RaisePropertyChanged(() => DatabaseType);
                }
            }
            
        }

        /// <summary>
        /// Bound to the busy indicator shown during a server scan and during a connect.
        /// </summary>
        public bool IsProgressBarEnabled
        {
            get { return m_isProgressEnabled; }
            set 
            {
                if (m_isProgressEnabled != value)
                {
                    m_isProgressEnabled = value;
                    RaisePropertyChanged(() => IsProgressBarEnabled);
                }
            }
        }

        public string ProgressBarText
        {
            get { return m_progressBarText; }
            set 
            {
                if (m_progressBarText != value)
                {
                    m_progressBarText = value;
                    RaisePropertyChanged(() => ProgressBarText);
                }
            }
        }

        [ImportingConstructor]
        public AddDatabaseViewModel
            (DatabaseHostConfiguration databaseHostConfig, IStorage storage, IExperimentService experimentService)
        {
            m_storage = storage;
            m_databaseHostConfig = databaseHostConfig;
            // The extended service supplies DatabaseInfo.Host, which the server scan uses to
            // preselect the currently connected server.
            m_extExprimentService = experimentService as IExtendedExperimentService;
            DatabaseType = DatabaseType.Primary;

            // "sa" is the built-in SQL Server administrator login, offered as the default user
            // name.
            Username = "sa";
        }

        /// <summary>
        /// Runs SqlDataSourceEnumerator.GetDataSources, a network broadcast that can take several
        /// seconds, on m_worker so the dialog stays responsive, then builds a sorted server list
        /// and picks a default selection.
        /// </summary>
        private void FetchNetworkDatabaseServers()
        {
            DataTable networklist = null;
            // A scan already in progress makes the call return without starting another.
            if (m_worker.IsBusy)
            {
                return;
            }

            SqlDataSourceEnumerator instance = SqlDataSourceEnumerator.Instance;
            ProgressBarText = LocalizationManager.FetchingDatabaseServers;
            IsProgressBarEnabled = true;

            // DoWork only stores the raw DataTable in the captured local; all property updates
            // happen in RunWorkerCompleted.
            m_worker.DoWork += (s, e) =>
            {
                networklist = instance.GetDataSources();
            };

            m_worker.RunWorkerCompleted += (s, e) =>
            {
                List<SQLServerInfo> list = new List<SQLServerInfo>();

                if (networklist != null)
                {
                    foreach (DataRow row in networklist.Rows)
                    {
                        // For a default instance the InstanceName cell holds DBNull, whose
                        // ToString gives an empty string.
                        list.Add(new SQLServerInfo() { ServerName = row[SERVER_NAME].ToString(), InstanceName = row[INSTANCE_NAME].ToString() });
                    }
                }

                // Sorting by ServerInstance gives a stable order in the list and decides which
                // entry is the fallback selection.
                var sortedIPLists = list.OrderBy(n => n.ServerInstance);
                SqlServerList = sortedIPLists.ToList();

                if (SqlServerList.Any())
                {
                    // For example a connected host "(local)\SQLEXPRESS" on a machine named lab-pc
                    // becomes "lab-pc\sqlexpress", which is then compared with each ServerInstance
                    // ignoring case.
                    string connectedHostName = m_extExprimentService.DatabaseInfo.Host.ToLower();
                    if (connectedHostName.Contains(LOCAL))
                    {
                        string hostName = IPGlobalProperties.GetIPGlobalProperties().HostName.ToLower();
                        connectedHostName = connectedHostName.Replace(LOCAL, hostName);
                    }

                    SQLServerInfo serverInfo = SqlServerList.Find((@var) => @var.ServerInstance.Equals(
                        connectedHostName, StringComparison.OrdinalIgnoreCase));

                    if (serverInfo != null)
                    {
                        SelectedSQLServer = serverInfo;
                    }
                    else
                    {
                        // No scanned server matches the connected host, so the first one in sort
                        // order is selected.
                        SelectedSQLServer = SqlServerList[0];
                    }
                }

                // Cleared after the selection so the indicator stays up until the list and default
                // choice are in place.
                IsProgressBarEnabled = false;
            };

            if (!m_worker.IsBusy)
            {
                m_worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Uses a fresh worker per call. It queries the primary and archive databases of the
        /// selected server with the same credentials, then shows the list for the current
        /// DatabaseType and selects its first entry.
        /// </summary>
        private void FetchDatabaseList()
        {
            bool connectStatus = false;

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, e) =>
            {
                ProgressBarText = LocalizationManager.Connecting;
                IsProgressBarEnabled = true;

                try
                {
                    // Because of &&, the archive query runs only when the primary query returns
                    // true; SpExecuteSucceed is true only if both do.
                    SpExecuteSucceed = m_storage.GetSQLServerDatabases(DatabaseType.Primary, SelectedSQLServer.ServerInstance,
                        Username, Password, out m_primaryDatabaseList) && 
                            m_storage.GetSQLServerDatabases(DatabaseType.Archive, SelectedSQLServer.ServerInstance,
                        Username, Password, out m_archiveDatabaseList);
                    // Reached whenever neither call throws, even if a query returned false, so
                    // only an exception leads to the error message below.
                    connectStatus = true;
                }
                catch (Exception err)
                {
                    connectStatus = false;
                }
            };

            worker.RunWorkerCompleted += (s, e) =>
            {
                IsProgressBarEnabled = false;
                // On failure the message names the server instance, and DatabaseList and
                // SelectedDatabase keep their current values.
                if (!connectStatus)
                {
                    string plzContactAdmin = string.Format("{0} {1}", LocalizationManager.CannotConnectServer, SelectedSQLServer.ServerInstance);
                    string title = LocalizationManager.ConnectToServer;
                    ShowMessageAction(plzContactAdmin, title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                    return;
                }

                switch (DatabaseType)
                {
                    case DatabaseType.Primary:
                        DatabaseList = m_primaryDatabaseList;
                        break;
                    case DatabaseType.Archive:
                        DatabaseList = m_archiveDatabaseList;
                        break;
                }

                // Unlike the DatabaseType setter, an empty or null result leaves SelectedDatabase
                // as it was.
                if (DatabaseList != null && DatabaseList.Any())
                {
                    SelectedDatabase = DatabaseList[0];
                }
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Requires a selected server and non-empty user name and password; the setters of all
        /// three raise CanExecuteChanged.
        /// </summary>
        private bool CanFetchDatabaseList()
        {
            if (SelectedSQLServer != null &&
                !string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Finds an existing host entry for the selected server, or creates one, adds the selected
        /// database to it, saves the configuration and closes the dialog. Host matching tries the
        /// local "(local)" form first, then the server instance string.
        /// </summary>
        private void AddDatabase()
        {
            DatabaseHost dbHost = null;
            string actualHost = SelectedSQLServer.ServerName;
            string serverInstance = SelectedSQLServer.ServerInstance;
            string ipAddress = null;
            // When ApplicationConfigurations.TryResolveIpAddress returns true, its out address
            // replaces the server name and the instance string is rebuilt from it, with
            // "\InstanceName" appended for a named instance.
            bool isHostIP = ApplicationConfigurations.TryResolveIpAddress(actualHost, out ipAddress);
            if (isHostIP)
            {
                actualHost = ipAddress;

                if (string.IsNullOrEmpty(SelectedSQLServer.InstanceName))
                {
                    serverInstance = actualHost;
                }
                else
                {
                    serverInstance = actualHost + @"\" + SelectedSQLServer.InstanceName;
                }
            }

            // localhost configured using (local) for default instance
            // or (local)\INSTANCENAME for named instance in configuration file
            string hostName = IPGlobalProperties.GetIPGlobalProperties().HostName.ToLower();
            // Example: on host lab-pc with InstanceName "SQLEXPRESS", configHost becomes
            // "(local)\SQLEXPRESS"; with no instance name it is just "(local)".
            if (actualHost.Equals(hostName, StringComparison.OrdinalIgnoreCase))
            {
                string configHost;

                if (!string.IsNullOrEmpty(SelectedSQLServer.InstanceName))
                {
                    configHost = LOCAL + @"\" + SelectedSQLServer.InstanceName;
                }
                else
                {
                    configHost = LOCAL;
                }

                dbHost = m_databaseHostConfig.DatabaseHosts.Find(
                    (@var) => @var.Host.Equals(configHost, StringComparison.OrdinalIgnoreCase));
            }

            // Falls back to an entry stored under the server instance string, compared ignoring
            // case.
            if (dbHost == null)
            {
                dbHost = m_databaseHostConfig.DatabaseHosts.Find(
                        (@var) => @var.Host.Equals(serverInstance, StringComparison.OrdinalIgnoreCase));
            }

            // [NOTE:] Target server is already exist in the configuration file
            // Check the database list otherwise add new instance into the configuration file
            if (dbHost != null)
            {
                // The same database name under the same host is reported and the method returns
                // without saving or closing the dialog.
                DatabaseInfo dbInfo = dbHost.DatabaseList.Find(db => db.DatabaseName == this.SelectedDatabase);
                if (dbInfo != null)
                {
                    string message = LocalizationManager.DatabaseIsAlreadyAdded;
                    string title = LocalizationManager.AddDatabaseTitle;
                    ShowMessageAction(message, title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
                    return;
                }
                // The new entry reuses the stored host string, so it follows the existing entry's
                // "(local)" or name form; the archive flag comes from DatabaseType.
                dbHost.DatabaseList.Add(new DatabaseInfo(dbHost.Host, SelectedDatabase, 
                    DatabaseType == DatabaseType.Archive));
            }
            else
            {
                // A new host entry keeps the entered user name and password and is stored under
                // serverInstance, never under the "(local)" form.
                var host = new DatabaseHost(serverInstance, Username, Password);
                m_databaseHostConfig.DatabaseHosts.Add(host);
                host.DatabaseList.Add(new DatabaseInfo(host.Host, SelectedDatabase, DatabaseType == DatabaseType.Archive));
            }

            // A failed save is only reported; the entry stays in memory and the dialog still
            // closes below.
            if (!m_databaseHostConfig.Save())
            {
                string content = LocalizationManager.GetLocalizedString("FailedToUpdateConfig");
                string errorMsg = string.Format(content, LocalizationManager.GetLocalizedString("AddDatabaseReferenceSetting"));
                ShowMessageAction(errorMsg, LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
            }

            if (CloseDialogAction != null)
            {
                this.CloseDialogAction();
            }
        }

        /// <summary>
        /// Requires a selected server and a non-empty database name; SelectedDatabase changes raise
        /// CanExecuteChanged for this command.
        /// </summary>
        private bool CanAddDatabase()
        {
            if (SelectedSQLServer != null && !string.IsNullOrEmpty(SelectedDatabase))
            {
                return true;
            }
            return false;
        }
    }
}
