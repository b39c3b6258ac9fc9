/*
 * Creates an archive database on a chosen SQL Server and then records it in the access-control
 * service's list of database hosts. FetchNetworkDatabaseServers scans the network on a background
 * worker, fills SqlServerList sorted by instance name and preselects the host the experiment
 * service is connected to. SelectedSQLServerText lets the user pick a server the scan did not
 * return. Choosing another server clears Password; SelectedSQLServer, Username, Password and
 * DatabaseName together gate CreateArchiveDatabaseCommand. On success CreateArchiveDatabase
 * registers the database through AddDatabase, reports the path through ShowMessageAction and calls
 * CloseDialogAction, so the view must assign both delegates before any command runs.
 */
namespace Agilent.AriaMx.Module.Archiving
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Data;
    using System.Data.Sql;
    using System.Linq;
    using System.Text;
    using Agilent.AriaMx.CommonControls;
    using Agilent.AriaMx.Infrastructure;
    using Agilent.AriaMx.Localization;
    using Agilent.AriaMx.Storage;
    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Prism.ViewModel;
    using System.Net.NetworkInformation;

    /// <summary>
    ///  View model for creating Archive database
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class CreateArchiveDatabaseViewModel : NotificationObject, IDisposable
    {
        #region Fields

        /// <summary>
        /// Column header
        /// </summary>
        private readonly string SERVER_NAME = "ServerName";

        /// <summary>
        /// Column header
        /// </summary>
        private readonly string INSTANCE_NAME = "InstanceName";

        /// <summary>
        /// Local string
        /// </summary>
        private const string LOCAL = "(local)";

        /// <summary>
        /// Backgroun worker
        /// </summary>
        private BackgroundWorker m_worker = new BackgroundWorker();

        /// <summary>
        /// Database path
        /// </summary>
        private string m_databasePath;

        /// <summary>
        /// IExtendedExperimentService
        /// </summary>
        private IExtendedExperimentService m_extExprimentService;

        /// <summary>
        /// Storage
        /// </summary>
        private IStorage m_storage;

        /// <summary>
        /// SP execution flag
        /// </summary>
        private bool m_spExecuteSucceed;

        /// <summary>
        /// SQL server list
        /// </summary>
        private List<SQLServerInfo> m_sqlServerList;

        /// <summary>
        /// Database list
        /// </summary>
        private List<string> m_databaseList;

        /// <summary>
        /// Username
        /// </summary>
        private string m_username;

        /// <summary>
        /// Password
        /// </summary>
        private string m_password;

        /// <summary>
        /// SQL server
        /// </summary>
        private SQLServerInfo m_selectedSQLServer;

        /// <summary>
        /// Access control service instance.
        /// </summary>
        private IAccessControlService m_accessControlService;

        /// <summary>
        /// SQL text
        /// </summary>
        private string m_selectedSQLServerText;

        /// <summary>
        /// Fetch network SQL server command
        /// </summary>
        private DelegateCommand m_fetchNetworkDatabaseServersCommand;

        /// <summary>
        /// Close dialog command
        /// </summary>
        private DelegateCommand m_closeDialogCommand;

        /// <summary>
        /// Create archive database command
        /// </summary>
        private DelegateCommand m_createArchiveDatabaseCommand;

        /// <summary>
        /// Database name
        /// </summary>
        private string m_databaseName;

        /// <summary>
        /// Progress bar enabled
        /// </summary>
        private bool m_isProgressEnabled;
        #endregion

        /// <summary>
        /// Action to close dialog view
        /// </summary>
        public Action CloseDialogAction { get; internal set; }

        /// <summary>
        /// Gets or sets the user name.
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
                    this.RaisePropertyChanged(() => this.Username);
                    // CanCreateArchiveDatabase reads this value, so the command must re-check
                    // here, or its enabled state would stay stale; the Password and DatabaseName
                    // setters follow the same rule.
                    this.CreateArchiveDatabaseCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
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
                    this.RaisePropertyChanged(() => this.Password);
                    this.CreateArchiveDatabaseCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the database name.
        /// </summary>
        public string DatabaseName
        {
            get
            {
                return m_databaseName;
            }

            set
            {
                if (m_databaseName != value)
                {
                    m_databaseName = value;
                    this.RaisePropertyChanged(() => this.DatabaseName);
                    this.CreateArchiveDatabaseCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets SQL server
        /// </summary>
        public List<SQLServerInfo> SqlServerList
        {
            get
            {
                return m_sqlServerList;
            }

            set
            {
                // Assigned without an equality check, so each finished scan raises a change even
                // if the new list holds the same servers. The list itself does not notify, so the
                // view only sees new servers through this setter.
                m_sqlServerList = value;
                this.RaisePropertyChanged(() => this.SqlServerList);
            }
        }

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
                    this.RaisePropertyChanged(() => this.SelectedSQLServer);
                    //Change password when the server name is changed.
                    Password = string.Empty;
                    // A new server also resets SpExecuteSucceed. Clearing Password above already
                    // re-checks the command when a password was set; this call covers the case
                    // where it was already empty.
                    SpExecuteSucceed = false;
                    this.CreateArchiveDatabaseCommand.RaiseCanExecuteChanged();
                }
            }
        }
        /// <summary>
        /// Gets or sets SQL server
        /// </summary>
        public string SelectedSQLServerText
        {
            get
            {
                return m_selectedSQLServerText;
            }
            set
            {
                m_selectedSQLServerText = value;
                this.RaisePropertyChanged(() => this.SelectedSQLServerText);
                // The match against each ServerInstance is exact and case-sensitive; with no scan
                // yet, every text counts as unmatched. Text that matches a listed entry leaves the
                // selection unchanged here. Unmatched text, such as "labpc\SQLEXPRESS" typed by
                // hand, builds a new SQLServerInfo, and that selection change clears the password.
                var tempServer = SqlServerList == null ? null : SqlServerList.Find(var => var.ServerInstance == value);
                if (tempServer == null)
                {
                    SelectedSQLServer = SQLServerInfo.CreateSQLServerInfo(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets database list
        /// </summary>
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
                    this.RaisePropertyChanged(() => this.DatabaseList);
                }
            }
        }


        /// <summary>
        /// Gets or sets SpExecuteSucceed flag
        /// </summary>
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
                    this.RaisePropertyChanged(() => this.SpExecuteSucceed);
                }
            }
        }

        /// <summary>
        /// Fetch network database servers command
        /// </summary>
        public DelegateCommand FetchNetworkDatabaseServersCommand
        {
            get
            {
                if (m_fetchNetworkDatabaseServersCommand == null)
                {
                    // Built once on first access and reused on every later read.
                    m_fetchNetworkDatabaseServersCommand = new DelegateCommand(FetchNetworkDatabaseServers);
                }

                return m_fetchNetworkDatabaseServersCommand;
            }
        }

        /// <summary>
        /// Gets close dialog command
        /// </summary>
        public DelegateCommand CloseDialogCommand
        {
            get
            {
                if (m_closeDialogCommand == null)
                {
                    // The delegate held by CloseDialogAction at the first read of this property is
                    // passed in; assigning CloseDialogAction afterwards does not change what this
                    // command runs.
                    m_closeDialogCommand = new DelegateCommand(CloseDialogAction);
                }

                return m_closeDialogCommand;
            }
        }

        /// <summary>
        /// Create archive database command
        /// </summary>
        public DelegateCommand CreateArchiveDatabaseCommand
        {
            get
            {
                // The setters call this getter, so the command already exists once the constructor
                // assigns Username.
                return m_createArchiveDatabaseCommand ?? (m_createArchiveDatabaseCommand = new DelegateCommand(CreateArchiveDatabase, CanCreateArchiveDatabase));
            }
        }

        /// <summary>
        /// Gets or sets progress bar enabled
        /// </summary>
        public bool IsProgressBarEnabled
        {
            get
            {
                return m_isProgressEnabled;
            }
            set
            {
                if (m_isProgressEnabled != value)
                {
                    m_isProgressEnabled = value;
                    this.RaisePropertyChanged(() => this.IsProgressBarEnabled);
                }
            }
        }

        /// <summary>
        /// Show message action
        /// </summary>
        public Func<string, string, MessageBoxCustomButton, MessageBoxCustomIcon, MessageBoxCustomResult> ShowMessageAction;
        /// <summary>
        /// Initializes a new instance of CreateArchiveDatabaseViewModel
        /// </summary>
        /// <param name="storage">Storage instance.</param>
        /// <param name="experimentService">Experiment service instance.</param>
        /// <param name="accessControlService">Access Control service instance.</param>
        [ImportingConstructor]
        public CreateArchiveDatabaseViewModel(IStorage storage, IExperimentService experimentService, IAccessControlService accessControlService)
        {
            m_accessControlService = accessControlService;
            m_storage = storage;
            // Cast with as, so the field is null when the injected service does not implement
            // IExtendedExperimentService. The scan completion handler reads DatabaseInfo from it,
            // so a scan needs such a service.
            m_extExprimentService = experimentService as IExtendedExperimentService;
            // Default SQL Server login name; the assignment goes through the setter, which also
            // creates the create command.
            Username = "sa";
        }

        /// <summary>
        /// Fetch SQL servers
        /// </summary>
        private void FetchNetworkDatabaseServers()
        {
            // Shared by the DoWork and RunWorkerCompleted handlers through the closure. If
            // GetDataSources throws, the worker still raises completion with this still null, and
            // the handler publishes an empty list.
            DataTable dataTable = null;
            if (m_worker.IsBusy)
            {
                // A scan is still running; its completion will fill the list, so this call does
                // nothing.
                return;
            }

            // Shows progress until the completion handler turns it off.
            IsProgressBarEnabled = true;
            m_worker.DoWork += delegate
            {
                // Retrieve the enumerator instance and then the data.
                SqlDataSourceEnumerator instance = SqlDataSourceEnumerator.Instance;
                // Runs on the worker thread. The enumerator queries the network for visible SQL
                // Server instances and returns a table with ServerName and InstanceName columns.
                dataTable = instance.GetDataSources();
            };

            m_worker.RunWorkerCompleted += delegate
            {
                List<SQLServerInfo> sqlServerList = new List<SQLServerInfo>();
                if (dataTable != null)
                {
                    // ToString turns a DBNull cell into an empty string, so a default instance
                    // yields an empty InstanceName.
                    foreach (DataRow row in dataTable.Rows)
                    {
                        sqlServerList.Add(new SQLServerInfo()
                        {
                            ServerName = row[SERVER_NAME].ToString(),
                            InstanceName = row[INSTANCE_NAME].ToString()
                        });
                    }
                }

                // Sorted by the combined server and instance text, which also fixes which entry is
                // chosen as the fallback below.
                var sortedServerList = sqlServerList.OrderBy(n => n.ServerInstance);
                SqlServerList = sortedServerList.ToList();

                // Default to infrastructure database connected database host 
                if (SqlServerList.Any())
                {
                    // The host is lowercased before the "(local)" test, so any casing is caught.
                    // For example, "(LOCAL)\SQLEXPRESS" on a machine named LabPC becomes
                    // "(local)\sqlexpress" and then "labpc\sqlexpress". That matches a scanned
                    // "LABPC\SQLEXPRESS" in the case-insensitive search below.
                    string connectedHostName = m_extExprimentService.DatabaseInfo.Host.ToLower();
                    if (connectedHostName.Contains(LOCAL))
                    {
                        var currentHostName = IPGlobalProperties.GetIPGlobalProperties().HostName.ToLower(); 
                        connectedHostName = connectedHostName.Replace(LOCAL, currentHostName);
                    }
                    var server = SqlServerList.Find(var => var.ServerInstance.Equals(connectedHostName, StringComparison.OrdinalIgnoreCase));
                    if (server != null)
                    {
                        SelectedSQLServer = server;
                    }
                    else
                    {
                        // With no match, the first server in sorted order is preselected. Either
                        // selection clears the password through the SelectedSQLServer setter.
                        SelectedSQLServer = SqlServerList[0];
                    }
                }
                IsProgressBarEnabled = false;
            };

            // If a scan is already running, the method returns above before attaching handlers,
            // so no new run starts.
            if (!m_worker.IsBusy)
            {
                m_worker.RunWorkerAsync();
            }
        }

        private void CreateArchiveDatabase()
        {
            int status = -1;
            try
            {
                // status starts at -1, so only an explicit 0 from storage counts as success.
                // m_databasePath is filled by out and shown in the success message.
                m_storage.CreateArchiveDatabase(SelectedSQLServer.ServerInstance, Username, Password, DatabaseName, ref status, out m_databasePath);

                if (status == 0)
                {
                    // The database is registered before the success message. A failed
                    // configuration save shows its own error and the success message still
                    // follows. An exception thrown here lands in the catch below and is reported
                    // as a connection failure.
                    AddDatabase(DatabaseName);

                    StringBuilder sb = new StringBuilder();
                    // The message uses the success text formatted with the database name and
                    // server instance. It then adds a new line, the path label and the path
                    // returned by storage.
                    sb.AppendFormat(LocalizationManager.CreateArchiveDatabaseSuccess, DatabaseName, SelectedSQLServer.ServerInstance);
                    sb.Append(Environment.NewLine);
                    sb.Append(LocalizationManager.DatabasePath);
                    sb.Append(m_databasePath);
                    ShowMessageAction(sb.ToString(), LocalizationManager.CreateArchiveDatabaseTitle, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Information);
                    // The dialog closes only on success; on failure it stays open so the user can
                    // change input and retry.
                    CloseDialogAction();
                }
                else
                {
                    ShowMessageAction(LocalizationManager.FailedToCreateArchive, LocalizationManager.CreateArchiveDatabaseTitle, MessageBoxCustomButton.OK,
                    MessageBoxCustomIcon.Error);
                }
            }
            catch
            {
                // Every exception from this method ends here, including errors while registering
                // the database. Each is reported as being unable to connect to the selected server
                // instance.
                string message = string.Format("{0} {1}", LocalizationManager.CannotConnectServer, SelectedSQLServer.ServerInstance);
                ShowMessageAction(message, LocalizationManager.CreateArchiveDatabaseTitle, MessageBoxCustomButton.OK,
                MessageBoxCustomIcon.Error);
            }
        }

        private bool CanCreateArchiveDatabase()
        {
            // IsNullOrEmpty lets whitespace-only values through, so a password of spaces still
            // enables the command.
            if (SelectedSQLServer != null && !string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password) && !string.IsNullOrEmpty(DatabaseName))
            {
                return true;
            }
            return false;
        }

        private void AddDatabase(string databaseName)
        {
            DatabaseHost host = null;

            // Starts from the selected entry, for example server "labpc" with instance
            // "labpc\SQLEXPRESS".
            string serverName = SelectedSQLServer.ServerName;
            string serverInstance = SelectedSQLServer.ServerInstance;

            string remoteHost = null;
            // When TryResolveIpAddress returns true, the resolved value replaces the server name
            // and the instance text is rebuilt. With InstanceName "SQLEXPRESS" it becomes the
            // resolved value plus "\SQLEXPRESS"; with an empty InstanceName it is the resolved
            // value alone.
            var result = ApplicationConfigurations.TryResolveIpAddress(serverName, out remoteHost);
            if (result)
            {
                serverName = remoteHost;
                if (string.IsNullOrEmpty(SelectedSQLServer.InstanceName))
                {
                    serverInstance = serverName;
                }
                else
                {
                    serverInstance = string.Concat(serverName, @"\", SelectedSQLServer.InstanceName);
                }
            }

            var currentPCName = IPGlobalProperties.GetIPGlobalProperties().HostName.ToLower();
            // A server on this machine may be stored in the configuration under "(local)" or
            // "(local)\INSTANCE", so that form is searched first. For example, LabPC with instance
            // SQLEXPRESS looks for "(local)\SQLEXPRESS", ignoring case.
            if (serverName.Equals(currentPCName, StringComparison.OrdinalIgnoreCase))
            {
                string configHost = @"(local)";
                if (!string.IsNullOrEmpty(SelectedSQLServer.InstanceName))
                {
                    configHost = @"(local)\" + SelectedSQLServer.InstanceName;
                }
                host = m_accessControlService.DatabaseHosts.Find(var => var.Host.Equals(configHost, StringComparison.OrdinalIgnoreCase));
            }

            if (host == null)
            {
                // Falls back to the full instance name, also ignoring case. This catches remote
                // servers and local ones stored under their real name.
                host = m_accessControlService.DatabaseHosts.Find(var => var.Host.Equals(serverInstance, StringComparison.OrdinalIgnoreCase));
            }
            if (host != null)
            {
                // The duplicate check compares database names exactly and case-sensitively. A
                // duplicate returns at once, so nothing is saved and no error is shown.
                var dbInfo = host.DatabaseList.Find(db => db.DatabaseName == databaseName);
                if (dbInfo != null)
                {
                    return;
                }
                // The entry takes host.Host, the form already stored in the configuration, which
                // may be "(local)\..." rather than the name used to connect.
                host.DatabaseList.Add(new DatabaseInfo(host.Host, databaseName, true));
            }
            else
            {
                // A host not yet in the configuration is added with the login used to create the
                // database. It is keyed by serverInstance, which is the resolved form when
                // resolution succeeded.
                DatabaseHost databaseHost = new DatabaseHost(serverInstance, Username, Password);
                m_accessControlService.DatabaseHosts.Add(databaseHost);
                databaseHost.DatabaseList.Add(new DatabaseInfo(databaseHost.Host, databaseName, true));
            }

            // Save Database host info.
            if (!m_accessControlService.SaveDatabaseHostConfiguration())
            {
                // A failed save is only reported. The entries added above stay in the in-memory
                // lists, and CreateArchiveDatabase still shows its success message afterwards.
                ShowMessageAction(string.Format(LocalizationManager.GetLocalizedString("FailedToUpdateConfig"), LocalizationManager.GetLocalizedString("AddDatabaseReferenceSetting")), LocalizationManager.CreateArchiveDatabaseTitle, MessageBoxCustomButton.OK,
                    MessageBoxCustomIcon.Error);
            }
        }
        /// <summary>
        ///  Dispose method caller.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Follows the standard dispose pattern; this class declares no finalizer, so the call
            // matters only if a derived type adds one.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// implementation to dispose CreateArchiveDatabaseViewModel class.
        /// </summary>
        /// <param name="isDispose">
        /// indicates whether managed object disposed or not.
        /// </param>
        protected virtual void Dispose(bool isDispose)
        {
        }
    }
}
