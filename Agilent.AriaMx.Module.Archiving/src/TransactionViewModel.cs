/*
 * Builds rows of archive and restore events per experiment for display, switching between the
 * primary database and a chosen archive database. At construction it gathers the archive databases
 * of every database host into a combo list and loads the primary logs, which become the initial
 * TransactionLogs. Switching DatabaseType to Archive selects the first archive database, and that
 * selection's setter loads that database's log entries and pairs them per experiment. SearchFiles
 * filters by toggling IsVisible on the rows instead of replacing the list. The view supplies
 * ShowMessageAction and UpdateTransactionLogColumnsAction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Storage;
using Microsoft.Practices.Prism.ViewModel;

namespace Agilent.AriaMx.Module.Archiving {

    #region TransactionViewModel

    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class TransactionViewModel : NotificationObject {

        #region Private Members

        private IStorage m_storage;

        private IAccessControlService m_accessControlService;

        private DatabaseType m_databaseType;

        /// <summary>
        /// Holds one item per archive database across all hosts, in host order. It stays null if no
        /// hosts are returned.
        /// </summary>
        private List<ComboBoxItem> m_archiveDatabaseList;

        private ComboBoxItem m_selectedArchiveDatabase;

        private bool m_showZeroResultSearchmessage = false;

        private bool m_isArchiveLogsVisible = false;

        private string m_searchMessage;

        /// <summary>
        /// Holds the list currently shown. It is the same object as m_primaryTransactionLogs or
        /// m_archiveTransactionLogs, so visibility changes made by a search also change the cached
        /// list.
        /// </summary>
        private List<TransactionLog> m_transactionLogs;

        /// <summary>
        /// Loaded once at construction and reused each time DatabaseType switches back to Primary.
        /// </summary>
        private List<TransactionLog> m_primaryTransactionLogs;

        /// <summary>
        /// Rebuilt from storage every time an archive database is selected.
        /// </summary>
        private List<TransactionLog> m_archiveTransactionLogs;

        /// <summary>
        /// Kept so that the connection credentials of an archive database can be found by its host
        /// name.
        /// </summary>
        private List<DatabaseHost> m_databaseHosts;

        #endregion Private Members

        #region Public Memebers

        /// <summary>
        /// Reports a failed connection while archive logs are being read. The failure path calls it
        /// directly, so the view must set it before an archive database is selected.
        /// </summary>
        public Func<string, string, MessageBoxCustomButton, MessageBoxCustomIcon, MessageBoxCustomResult> ShowMessageAction;

        public Action UpdateTransactionLogColumnsAction;

        #endregion Public Memebers

        #region Public Properties

        public List<TransactionLog> TransactionLogs {
            get {
                return m_transactionLogs;
            }
            set {
                if (m_transactionLogs != value) {
                    m_transactionLogs = value;
                    RaisePropertyChanged(() => TransactionLogs);
                }
            }
        }

        public bool IsArchiveLogVisible {
            get {
                return m_isArchiveLogsVisible;
            }
            set {
                if (m_isArchiveLogsVisible != value) {
                    m_isArchiveLogsVisible = value;
                    // The column update runs before the change notification, and it already sees
                    // the new value through IsArchiveLogVisible.
                    if (UpdateTransactionLogColumnsAction != null)
                    {
                        UpdateTransactionLogColumnsAction.Invoke();
                    }
                    RaisePropertyChanged(() => IsArchiveLogVisible);
                }
            }
        }

        public List<ComboBoxItem> ArchiveDatabaseList {
            get {
                return m_archiveDatabaseList;
            }
            set {
                if (m_archiveDatabaseList != value) {
                    m_archiveDatabaseList = value;
                    RaisePropertyChanged(() => ArchiveDatabaseList);
                }
            }
        }

        public ComboBoxItem SelectedArchiveDatabase {
            get { return m_selectedArchiveDatabase; }
            // Has no equality check, so selecting the same item again reloads its logs from
            // storage every time.
            set {
                m_selectedArchiveDatabase = value;
                if(m_selectedArchiveDatabase!=null && m_selectedArchiveDatabase.ArchiveDatabase != null)
                {
                    FetchArchiveDatabaseTransactionLogs(m_selectedArchiveDatabase.ArchiveDatabase);
                }
                RaisePropertyChanged(() => SelectedArchiveDatabase);
            }
        }

        public DatabaseType DatabaseType {
            get { return m_databaseType; }
            set {
                if (m_databaseType != value) {
                    m_databaseType = value;
                    // Clears the shown list first so the bound view drops the old rows. In Archive
                    // mode with no archive databases, the list stays null.
                    TransactionLogs = null;
                    switch (m_databaseType) {
                        case DatabaseType.Primary:
                            {
                                // Sets every primary row visible again so a filter from an earlier
                                // search does not carry over.
                                UpdateFilteredExperimentsVisiblity(m_primaryTransactionLogs, true);
                                TransactionLogs = m_primaryTransactionLogs;
                                IsArchiveLogVisible = false;
                                break;
                            }

                        case DatabaseType.Archive:
                            {
                                if (ArchiveDatabaseList != null && ArchiveDatabaseList.Any()) {
                                    // Assigning the first item runs the SelectedArchiveDatabase
                                    // setter, which loads that database's logs.
                                    SelectedArchiveDatabase = ArchiveDatabaseList[0];
                                }
                                IsArchiveLogVisible = true;
                                break;
                            }
                    }
                    // Any switch hides the zero-result message, but SearchMessage keeps its old
                    // text.
                    ShowSearchMessage = false;
                    RaisePropertyChanged(() => DatabaseType);
                }
            }
        }

        public bool ShowSearchMessage {
            get {
                return m_showZeroResultSearchmessage;
            }
            set {
                if (m_showZeroResultSearchmessage != value) {
                    m_showZeroResultSearchmessage = value;
                    RaisePropertyChanged(() => ShowSearchMessage);
                }
            }
        }

        public string SearchMessage {
            get {
                return m_searchMessage;
            }
            set {
                if (m_searchMessage != value) {
                    m_searchMessage = value;
                    RaisePropertyChanged(() => SearchMessage);
                }
            }
        }

        #endregion Public Properties

        #region Constructor

        [ImportingConstructor]
        public TransactionViewModel(IStorage storage, IAccessControlService accessControlService) {
            m_storage = storage;
            m_accessControlService = accessControlService;
            Init();
        }

        #endregion Constructor

        #region Private Methods

        private void Init() {
            m_databaseHosts = m_accessControlService.FetchDatabaseHosts();
            if (m_databaseHosts != null) {
               // Every host's archive databases go into one flat list. A host that returns null
               // contributes nothing.
               ArchiveDatabaseList = new List<ComboBoxItem>();
                foreach (var databaseHost in m_databaseHosts) {
                    var archiveDatabaseLis=m_accessControlService.FetchArchiveDatabase(databaseHost);
                    if (archiveDatabaseLis != null) {
                        foreach (var archiveDatabase in archiveDatabaseLis) {
                            ArchiveDatabaseList.Add(new ComboBoxItem(archiveDatabase));
                        }
                    }
                }
            }
            FetchPrimaryDatabaseTransactionLogs(m_accessControlService.DatabaseInfo);
            // Primary mode is the default because DatabaseType starts at its default value and the
            // primary list is shown first.
            TransactionLogs = m_primaryTransactionLogs; 
        }

        private void FetchArchiveDatabaseTransactionLogs(DatabaseInfo databaseInfo) {
            // Works from SelectedArchiveDatabase, not from its argument, so that property must
            // already be set. The host entry is matched by name and supplies the username and
            // password for the storage call.
            var host = m_databaseHosts.Find(var => var.Host == SelectedArchiveDatabase.ArchiveDatabase.Host);
            if (m_archiveTransactionLogs != null) {
                m_archiveTransactionLogs.Clear();
                m_archiveTransactionLogs = null;
            }
            m_archiveTransactionLogs = new List<TransactionLog>();
            TransactionLogs = null;
            try
            {
                List<ArchiveTransactionLog> ArchiveTransactionLogs = m_storage.GetAllArchiveDatabaseTransactionLogs(host.Host, host.Username, host.Password, SelectedArchiveDatabase.ArchiveDatabase.DatabaseName) as List<ArchiveTransactionLog>;
                // Distinct on an anonymous type compares both fields by value, so each id and name
                // pair gives one group.
                var experimentsInfo = ArchiveTransactionLogs.Select(n => new { ExperimentId = n.ExperimentId, ExperimentName = n.ExperimentName }).Distinct();
                foreach (var experimentId in experimentsInfo)
                {
                    // Each experiment's entries are sorted by time so that consecutive entries
                    // form pairs in chronological order.
                    var experimentTransactionLogs = ArchiveTransactionLogs.Where(t => t.ExperimentId == experimentId.ExperimentId).OrderBy(t => t.TransactionDateTime).ToList();
                    TransactionLog transactionLog = null;
                    for (int i = 0; i < experimentTransactionLogs.Count(); i++)
                    {
                        // Even positions start a new row and the next entry fills the same row.
                        // For example, archive 09:00, restore 10:00, archive 11:00 gives row one
                        // with archive 09:00 and restore 10:00, and row two with archive 11:00
                        // only. Which fields an entry fills depends on IsArchived, not on its
                        // position.
                        if (i % 2 == 0)
                        {
                            transactionLog = new TransactionLog() { IsVisible = true };
                            m_archiveTransactionLogs.Add(transactionLog);
                            transactionLog.ExperimentId = experimentId.ExperimentId;
                            transactionLog.ExperimentName = experimentId.ExperimentName;
                        }
                        if (experimentTransactionLogs[i].IsArchived)
                        {
                            transactionLog.PrimaryDatabaseName = experimentTransactionLogs[i].DatabaseName;
                            transactionLog.ArchiveDateTime = experimentTransactionLogs[i].TransactionDateTime;
                        }
                        else
                        {
                            transactionLog.RestoreDatabaseName = experimentTransactionLogs[i].DatabaseName;
                            transactionLog.RestoreDateTime = experimentTransactionLogs[i].TransactionDateTime;
                        }
                    }
                }
                // Assigned only after every row is built. If reading fails, the shown list stays
                // null.
                TransactionLogs = m_archiveTransactionLogs;
            }
            catch (Exception exception)
            {
                // Only a failure whose inner exception is a SqlException becomes a warning naming
                // the database. Any other exception is rethrown with throw, which keeps its stack
                // trace.
                if (exception.InnerException is System.Data.SqlClient.SqlException)
                {
                    string restoreMessage = string.Format("{0} {1}", LocalizationManager.CannotConnectServer,
                        SelectedArchiveDatabase.ArchiveDatabase.DatabaseName);
                    string restoreTitle = LocalizationManager.ConnectToServer;
                    ShowMessageAction(restoreMessage, restoreTitle, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);                   
                }
                else
                    throw;
            }
        }

        private void FetchPrimaryDatabaseTransactionLogs(DatabaseInfo databaseInfo) {
            // If the storage result is null or not a List of PrimaryTransactionLog, as yields null
            // and the primary list stays empty but non-null.
            List<PrimaryTransactionLog> primaryTransactionLogs = m_storage.GetAllPrimaryDatabaseTransactionLogs() as List<PrimaryTransactionLog>;
            m_primaryTransactionLogs = new List<TransactionLog>();
            if( primaryTransactionLogs!=null )
            {
                TransactionLog transactionLog = null;
                foreach( PrimaryTransactionLog primaryTransactionLog in primaryTransactionLogs )
                {
                    // Each primary entry becomes exactly one row, with no pairing, and starts
                    // visible.
                    transactionLog = new TransactionLog() { IsVisible = true };
                    transactionLog.ExperimentId = primaryTransactionLog.ExperimentId;
                    transactionLog.ExperimentName = primaryTransactionLog.ExperimentName;
                    transactionLog.ArchiveDatabaseName = primaryTransactionLog.ArchiveDatabaseName;
                    transactionLog.ArchiveDateTime = primaryTransactionLog.ArchiveDateTime;
                    m_primaryTransactionLogs.Add( transactionLog );
                }
            }
        }

        #endregion Private Methods

        #region Internal Methods

        internal void SearchFiles( string searchKeyword )
        {
            System.Collections.Generic.IEnumerable<TransactionLog> filteredExperimentItems;
            // A null or empty keyword removes the filter by making every row of the shown list
            // visible.
            if ( String.IsNullOrEmpty( searchKeyword ) )
            {
                ShowSearchMessage = false;
                UpdateFilteredExperimentsVisiblity(TransactionLogs, true);
                return;
            }

            // A trailing asterisk is added unless one is present, so PCR becomes PCR*. The
            // converted pattern is then matched case-insensitively against ExperimentName. The
            // zero-result message also shows the keyword with the asterisk.
            if ( !searchKeyword.EndsWith( "*" ) )
            {
                searchKeyword += "*";
            }
            var wildCard = new System.Text.RegularExpressions.Regex( ExperimentTreeListViewHelper.WildcardToRegex( searchKeyword ), System.Text.RegularExpressions.RegexOptions.IgnoreCase );
            if (TransactionLogs != null)
            {
                // Every row is hidden first and matches are then made visible, so with no match
                // all rows stay hidden behind the message.
                UpdateFilteredExperimentsVisiblity(TransactionLogs, false);
                filteredExperimentItems = TransactionLogs.Where(var => wildCard.IsMatch(var.ExperimentName));
                // The Where query is deferred, so Count and the later visibility update each run
                // the regex over the rows.
                if (filteredExperimentItems.Count() == 0)
                {
                    SearchMessage = string.Format( LocalizationManager.ZeroSearchResultMessage, searchKeyword );
                    ShowSearchMessage = true;
                }
                else
                {
                    ShowSearchMessage = false;
                    UpdateFilteredExperimentsVisiblity(filteredExperimentItems, true);
                }
            }
            else
            {
                // When no list is loaded, any non-empty search reports zero results.
                SearchMessage = string.Format( LocalizationManager.ZeroSearchResultMessage, searchKeyword );
                ShowSearchMessage = true;
            }
        }

        private void UpdateFilteredExperimentsVisiblity(IEnumerable<TransactionLog> experimentItems, bool visibility)
        {
            // A null collection is ignored. Otherwise every row gets the same IsVisible value.
            if (experimentItems != null) {
                foreach (TransactionLog experimentItem in experimentItems) {
                    experimentItem.IsVisible = visibility;
                }
            }
        }
        #endregion Internal Methods

    }

    #endregion TransactionViewModel
}
