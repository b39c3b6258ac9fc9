/*
 * Backs a dialog that lists the experiments held in an archive database and restores the checked
 * ones through IStorage. On construction it asks the access control service for database hosts and
 * their archive databases to fill the combo list. When the view loads, the first entry is
 * selected, which looks up the matching host and loads that database's experiments as
 * ExperimentItem objects. Each item reports check changes through a callback, so the view model
 * recomputes a three-state SelectAll and the Restore enabled flag, while SelectAll pushes its
 * value down to the items. Restore hands the checked experiments to storage, reports the outcome
 * through delegates the view must assign, and then reloads the list.
 */
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.AuditTrailServices;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Storage;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using System.Transactions;

namespace Agilent.AriaMx.Module.Archiving
{
    /// <summary>
    /// View model of the restore experiment dialog used for selecting
    /// experiments and restoring from an archive database
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class RestoreExperimentViewModel : NotificationObject
    {
        #region Members
        /// <summary>
        /// Nullable so that null can stand for a mixed state, where some editable items are checked
        /// and some are not.
        /// </summary>
        private bool? m_selectAll = false;

        private ComboBoxItem m_selectedArchiveDatabase;
        private IStorage m_storage;
        private IAccessControlService m_accessControlService;
        private List<ComboBoxItem> m_archiveDatabaseList;
        /// <summary>
        /// Raw experiment list last read from storage for the selected database;
        /// UpdateFilteredExperimentCollection rebuilds the displayed items from it.
        /// </summary>
        private List<ComplianceExperimentInfo> m_experimentList;
        private ObservableCollection<ExperimentItem> m_FilterdexperimentInfoCol;
        /// <summary>
        /// Hosts fetched once in Init; a selected archive database is matched to its host through
        /// the Host value to get the connection credentials.
        /// </summary>
        private List<DatabaseHost> m_hosts;
        /// <summary>
        /// Updated each time SelectedArchiveDatabase changes and reused to reload the list after a
        /// restore.
        /// </summary>
        private DatabaseHost m_selectedRestoreHost;
        private DelegateCommand m_restoreCommand;
        private DelegateCommand m_closeDialogCommand;
        private bool m_showZeroResultSearchmessage;
        private string m_searchMessage;
        private bool m_isProgressEnabled;
        private bool m_isRestoredEnabled;
        private IAuditTrailService m_auditTrailService;
        #endregion

        #region ctor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="storage"></param>
        /// <param name="accessControlService"></param>
        /// <param name="auditTrailService"></param>
        [ImportingConstructor]
        public RestoreExperimentViewModel(IStorage storage,
            IAccessControlService accessControlService,
            IAuditTrailService auditTrailService)
        {
            // The services are stored before Init runs, because Init uses the access control
            // service straight away.
            m_accessControlService = accessControlService;
            m_storage = storage;
            m_auditTrailService = auditTrailService;
            Init();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the restore command
        /// </summary>
        public DelegateCommand RestoreCommand
        {
            get
            {
                // Created on first access and cached, so bindings always receive the same command
                // instance.
                if (m_restoreCommand == null)
                    m_restoreCommand = new DelegateCommand(RestoreExperiments);
                return m_restoreCommand;
            }
        }

        /// <summary>
        /// Get the close dialog command
        /// </summary>
        public DelegateCommand CloseDialogCommand
        {
            get
            {
                // The delegate is captured when the command is first read, so CloseDialogAction
                // must be assigned before the view binds to this property; a later assignment does
                // not change the command.
                if (m_closeDialogCommand == null)
                    m_closeDialogCommand = new DelegateCommand(CloseDialogAction);
                return m_closeDialogCommand;
            }
        }

        /// <summary>
        /// Assigned from within the assembly by the view code that closes the dialog.
        /// </summary>
        public Action CloseDialogAction { get; internal set; }

        /// <summary>
        /// Gets or sets the list of archive databases
        /// </summary>
        public List<ComboBoxItem> ArchiveDatabaseList
        {
            get
            {
                return m_archiveDatabaseList;
            }
            set
            {
                if (m_archiveDatabaseList != value)
                {
                    m_archiveDatabaseList = value;
                    RaisePropertyChanged(() => ArchiveDatabaseList);
                }
            }
        }

        /// <summary>
        /// Gets or sets the filterd experiment list
        /// </summary>
        public ObservableCollection<ExperimentItem> FilterdExperimentInfoCollection
        {
            get { return m_FilterdexperimentInfoCol; }
            // Unlike the other setters, this one raises PropertyChanged even when the same
            // instance is assigned again.
            set
            {
                m_FilterdexperimentInfoCol = value;
                RaisePropertyChanged(() => FilterdExperimentInfoCollection);
            }
        }

        /// <summary>
        /// Gets or sets the selected archive database
        /// </summary>
        public ComboBoxItem SelectedArchiveDatabase
        {
            get
            {
                return m_selectedArchiveDatabase;
            }
            set
            {
                if (m_selectedArchiveDatabase != value)
                {
                    m_selectedArchiveDatabase = value;
                    // The host is resolved before the load because GetArchivedExperimentList needs
                    // its user name and password; List.Find returns the first host whose Host
                    // matches.
                    m_selectedRestoreHost = m_hosts.Find(var => var.Host == m_selectedArchiveDatabase.ArchiveDatabase.Host);
                    // Loading happens inside the setter, so selecting a database immediately
                    // replaces the displayed items and resets the checks.
                    PopulateArchiveDatabaseExperiments(m_selectedRestoreHost);
                    RaisePropertyChanged(() => SelectedArchiveDatabase);
                    RestoreCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the IsSelected property of all the files in the list
        /// </summary>
        public bool? SelectAll
        {
            get { return m_selectAll; }
            set
            {
                // Passing updateChildren true pushes a value set from the view down to the items;
                // VerifyCheckState uses false so that items are not rewritten while the header is
                // being recomputed.
                SetIsChecked(value, true);
            }
        }

        /// <summary>
        /// Indicates whether to show the search message
        /// </summary>
        public bool ShowSearchMessage
        {
            get { return m_showZeroResultSearchmessage; }
            set
            {
                if (m_showZeroResultSearchmessage != value)
                {
                    m_showZeroResultSearchmessage = value;
                    RaisePropertyChanged(() => ShowSearchMessage);
                }
            }
        }

        /// <summary>
        /// Gets the search messge string
        /// </summary>
        public string SearchMessage
        {
            get
            {
                return m_searchMessage;
            }
            set
            {
                if (m_searchMessage != value)
                {
                    m_searchMessage = value;
                    RaisePropertyChanged(() => SearchMessage);
                }
            }
        }

        /// <summary>
        /// Indicates whether progress countrol is active or not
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
                    RaisePropertyChanged(() => IsProgressBarEnabled);
                }
            }
        }

        /// <summary>
        /// Indicates whether restore is enabled or not
        /// </summary>
        public bool IsRestoreEnabled
        {
            get
            {
                return m_isRestoredEnabled;
            }
            set
            {
                if (m_isRestoredEnabled != value)
                {
                    m_isRestoredEnabled = value;
                    RaisePropertyChanged(() => IsRestoreEnabled);
                }
            }
        }
        #endregion

        #region Internal Methods

        /// <summary>
        ///  Gets the show message action
        /// </summary>
        public Func<string, string, MessageBoxCustomButton, MessageBoxCustomIcon, MessageBoxCustomResult> ShowMessageAction;

        /// <summary>
        /// Shows a message together with the list of key/value pairs that storage reports as failed
        /// experiments; the view must assign this before a restore that has failures.
        /// </summary>
        public Action<string, List<KeyValuePair<string,string>>, MessageBoxCustomIcon> ShowRestoreOperationItemsStatusAction;
        #endregion

        #region Private Methods

        /// <summary>
        /// Restores the selected experiments
        /// </summary>
        private void RestoreExperiments()
        {
            // Takes every checked item, including items hidden by a search filter. The sequence is
            // lazy over a list snapshot, so each Count() call enumerates it again.
            IEnumerable<ComplianceExperimentInfo> restoreItems = FilterdExperimentInfoCollection.ToList().FindAll(var => var.IsChecked).Select(n => n.ComplianceExperimentInfo);

            try
            {
                // If no checked items exist or no host matches, the method does nothing and shows
                // no message.
                var host = m_hosts.Find(var => var.Host == SelectedArchiveDatabase.ArchiveDatabase.Host);
                if (restoreItems != null && host != null && restoreItems.Count() > 0)
                {
                    List<KeyValuePair<string, string>> result = null;
                    ArchivalOperationResult archivalResult = (ArchivalOperationResult)m_storage.RestoreExperiments(restoreItems, host.Host, host.Username,
                   host.Password, SelectedArchiveDatabase.ArchiveDatabase.DatabaseName, m_accessControlService.CurrentUserDetails);
                    result = archivalResult.FailedExperiments;

                    // When the database lock was not taken, the lock owner is reported and the
                    // method returns without a summary and without reloading the list.
                    if (!archivalResult.IsDatabaseLockAcquired)
                    {

                        ShowMessageAction(
                            string.Format(LocalizationManager.AcquireDatabaseLockFailed, archivalResult.CurrentLockOwner),
                            LocalizationManager.ArchivalFailedCaption, MessageBoxCustomButton.OK,
                            MessageBoxCustomIcon.Error);
                        return;
                    }

                    // The arguments are succeeded and total counts. For example, 5 checked
                    // experiments with 2 failures give 3 and 5.
                    string message = string.Format(LocalizationManager.RestoreCompleteMessage, restoreItems.Count() - result.Count, restoreItems.Count());
                    // Any failure switches to the status dialog so the failed entries can be
                    // listed; otherwise a plain information box is shown.
                    if (result.Count > 0)
                    {
                        message += Environment.NewLine;
                        message += LocalizationManager.ListOfRestoreFailedLogMessage;
                        ShowRestoreOperationItemsStatusAction(message, result, MessageBoxCustomIcon.Error);
                    }
                    else
                    {
                        ShowMessageAction(message, LocalizationManager.RestoreTitle, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Information);
                    }
                    // Reloading rebuilds every item, so all checks and the SelectAll state return
                    // to false.
                    PopulateArchiveDatabaseExperiments(m_selectedRestoreHost);
                }
            }
            catch (Exception ex)
            {
                // Only a DatabaseStorageException with an inner exception is handled here; the
                // cause is read two levels down, from the inner exception's own inner exception.
                // Anything else is rethrown.
                if (ex is DatabaseStorageException && ex.InnerException != null)
                {
                    var exception = ex.InnerException;
                    //Check unhandled exception for MSDTC service settings and network access issue with transactScope
                    if ((exception.InnerException is SqlException && (exception.InnerException as SqlException).Number == 8501) ||
                        exception.InnerException is TransactionAbortedException)
                    {
                        // SQL error number 8501 or an aborted transaction maps to the MSDTC
                        // service message. TransactionAbortedException derives from
                        // TransactionException, so it must be tested here, before the broader
                        // TransactionException branch below would catch it.
                        ShowMessageAction(LocalizationManager.ArchivalFailedMSDTCServiceIssue,
                           LocalizationManager.ArchivalFailedCaption,MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                    }
                    else if (exception.InnerException is TransactionManagerCommunicationException ||
                             exception.InnerException is TransactionException)
                    {
                        // Other transaction manager or transaction failures map to the MSDTC
                        // network access message.
                        ShowMessageAction(LocalizationManager.ArchivalFailedMSDTCNetworkAccessIssue,
                            LocalizationManager.ArchivalFailedCaption, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                    }
                    else //Generic failure
                    {
                        var storageException = ex as DatabaseStorageException;
                        // The exception may carry partial progress. For example, 4 processed
                        // experiments with 1 failure and 6 checked give arguments of 3 and 6 for
                        // the connection lost message.
                        var result = storageException.StorageExceptionData as ArchivalOperationResult;
                        if (result != null && result.ProcessedExperimentCount > 0)
                        {
                            ShowMessageAction(string.Format(LocalizationManager.RestoreFailedConnectionLost,
                                result.ProcessedExperimentCount - result.FailedExperiments.Count, restoreItems.Count()), LocalizationManager.ArchivalFailedCaption,
                              MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                        }
                        else
                        {
                            ShowMessageAction(
                                        LocalizationManager.RestoreFailedMessage,
                                        LocalizationManager.RestoreFailedCaption, MessageBoxCustomButton.OK,
                                        MessageBoxCustomIcon.Error);
                        }
                        // None of the handled failure branches reloads the experiment list, so the
                        // items keep their current checks.
                        return;
                    }
                }
                else
                {
                    // A bare throw keeps the original stack trace for callers.
                    throw;
                }
            }
        }

        /// <summary>
        /// Populates the archive database experiments
        /// </summary>
        /// <param name="host"></param>
        private void PopulateArchiveDatabaseExperiments(DatabaseHost host)
        {
            try
            {
                // Cleared first, so a failing load leaves no stale list behind;
                // UpdateFilteredExperimentCollection is skipped when the load throws.
                m_experimentList = null;
                m_experimentList =
                    (List<ComplianceExperimentInfo>)m_storage.GetArchivedExperimentList(host.Host, host.Username,
                host.Password, SelectedArchiveDatabase.ArchiveDatabase.DatabaseName);
                UpdateFilteredExperimentCollection();
            }
            catch (Exception ex)
            {
                // Only failures wrapping a SqlException are treated as "cannot connect". The
                // displayed collection is then emptied.
                if (ex.InnerException is SqlException)
                {
                    FilterdExperimentInfoCollection.Clear();
                    // Resets the header checkbox. If it was not already false, this also
                    // recomputes IsRestoreEnabled.
                    SelectAll = false;
                    string message = $"{LocalizationManager.CannotConnectServer} {SelectedArchiveDatabase.ArchiveDatabase.DatabaseName}";
                    string caption = LocalizationManager.ConnectToServer;
                    ShowMessageAction(
                        message,
                        caption, MessageBoxCustomButton.OK,
                        MessageBoxCustomIcon.Error);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Performs the initializarion operations of the viewmodel
        /// </summary>
        private void Init()
        {
            // Created before anything else, so later Clear and Add calls always have a collection
            // to work on.
            FilterdExperimentInfoCollection = new ObservableCollection<ExperimentItem>();
            // A null result leaves ArchiveDatabaseList null, which OnViewLoaded checks for.
            m_hosts = m_accessControlService.FetchDatabaseHosts();
            if (m_hosts != null)
            {
                ArchiveDatabaseList = new List<ComboBoxItem>();
                List<DatabaseInfo> archiveList;
                foreach (DatabaseHost host in m_hosts)
                {
                    archiveList = m_accessControlService.FetchArchiveDatabase(host);
                    if (archiveList != null)
                    {
                        foreach (DatabaseInfo archiveDatabase in archiveList)
                        {
                            // Each archive database of each host becomes one combo item, in host
                            // order; the item keeps the database's Host, which is the only link
                            // back to m_hosts.
                            ArchiveDatabaseList.Add(new ComboBoxItem(archiveDatabase));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Invoked when the view is loaded
        /// </summary>
        internal void OnViewLoaded()
        {
            // Init leaves ArchiveDatabaseList null when no hosts were returned; nothing is
            // selected then.
            if (ArchiveDatabaseList != null && ArchiveDatabaseList.Any())
            {
                // Assigning through the property runs its setter, which loads the experiments of
                // that database.
                SelectedArchiveDatabase = ArchiveDatabaseList.First();
            }
        }

        /// <summary>
        /// Filters the experiment item collection
        /// </summary>
        /// <param name="searchKeyword"></param>
        internal void SearchFiles(string searchKeyword)
        {
            // An empty keyword ends filtering, so every item becomes visible again.
            if (string.IsNullOrEmpty(searchKeyword))
            {
                ShowSearchMessage = false;
                UpdateFilteredExperimentsVisiblity(FilterdExperimentInfoCollection, true);
            }
            else
            {
                // Search is done based on * character
                if (!searchKeyword.EndsWith("*"))
                    searchKeyword += "*";

                // Matching ignores case. For example, "run" becomes "run*" before WildcardToRegex
                // converts it.
                var wildCard = new Regex(ExperimentTreeListViewHelper.WildcardToRegex(searchKeyword), RegexOptions.IgnoreCase);

                // Everything is hidden first and only the matches are shown again. The Where query
                // is lazy and is evaluated by Count() and again by the loop.
                UpdateFilteredExperimentsVisiblity(FilterdExperimentInfoCollection, false);
                var filterExperimentItem = FilterdExperimentInfoCollection.Where(var => wildCard.IsMatch(var.ComplianceExperimentInfo.ExperimentName));
                if (filterExperimentItem.Count() == 0)
                {
                    // The message quotes the keyword after the * was appended.
                    SearchMessage = string.Format(LocalizationManager.ZeroSearchResultMessage, searchKeyword);
                    ShowSearchMessage = true;
                }
                else
                {
                    ShowSearchMessage = false;
                    UpdateFilteredExperimentsVisiblity(filterExperimentItem, true);
                }
            }
        }
        #endregion

        #region Tree operation related code
        /// <summary>
        /// Updates the filtered experiment info collection based on the
        /// filter criteria
        /// </summary>
        private void UpdateFilteredExperimentCollection()
        {
            if (m_experimentList != null && FilterdExperimentInfoCollection != null)
            {
                // Old items are dropped and the header is reset. New items start unchecked, so the
                // header and the items agree.
                FilterdExperimentInfoCollection.Clear();
                SelectAll = false;
                foreach (var dataRow in m_experimentList)
                {
                    // Every item reports its check changes to VerifyCheckState. IsVisible starts
                    // true, so a search filter applied earlier is not kept after a reload.
                    var item = new ExperimentItem(dataRow)
                    {
                        VerifyParentCheckStateAction = VerifyCheckState,
                        IsVisible = true
                    };

                    FilterdExperimentInfoCollection.Add(item);
                }
            }
        }

        /// <summary>
        /// Update the visibility of the experiment items
        /// </summary>
        /// <param name="experimentItems"></param>
        /// <param name="visibility"></param>
        private void UpdateFilteredExperimentsVisiblity(IEnumerable<ExperimentItem> experimentItems, bool visibility)
        {
            if (experimentItems != null)
            {
                foreach (var item in experimentItems)
                    item.IsVisible = visibility;
            }
        }

        private void SetIsChecked(bool? value, bool updateChildren)
        {
            // The early return stops repeated work when VerifyCheckState computes the value the
            // header already has.
            if (value == m_selectAll)
            {
                return;
            }

            m_selectAll = value;
            // A null (mixed) state is never pushed to items. Items are set with updateParent false
            // so they do not call VerifyCheckState once per item.
            if (updateChildren && m_selectAll.HasValue)
            {
                foreach (ExperimentItem its in FilterdExperimentInfoCollection)
                    its.SetIsChecked(m_selectAll.Value, false);
            }

            // The Restore flag is updated before SelectAll's change is announced.
            UpdateRestoreButtonState();
            RaisePropertyChanged(() => this.SelectAll);
        }

        /// <summary>
        /// Verifies checkstate of the selected experiment item
        /// </summary>
        private void VerifyCheckState()
        {
            // The first editable item's value becomes the state, and any editable item that
            // differs makes it null; read-only items are skipped. For example, checked, read-only,
            // checked gives true, while checked, unchecked gives null. An empty list or one with
            // only read-only items leaves null.
            bool? state = null;
            bool hasState = false;
            for (int i = 0; i < FilterdExperimentInfoCollection.Count; ++i)
            {
                if (!FilterdExperimentInfoCollection[i].IsReadonly)
                {
                    bool? value = FilterdExperimentInfoCollection[i].IsChecked;
                    if (!hasState)
                    {
                        state = value;
                        hasState = true;
                    }
                    else if (state != value)
                    {
                        state = null;
                        break;
                    }
                }
            }
            SetIsChecked(state, false);
        }

        /// <summary>
        /// Updates the restore buton state based on the
        /// checkedstate of the expereiment items
        /// </summary>
        private void UpdateRestoreButtonState()
        {
            // Restore is enabled only when items exist and the header is true or mixed. This
            // counts hidden items too, since the collection holds them all.
            if (FilterdExperimentInfoCollection.Count > 0 && (SelectAll == true || SelectAll == null))
            {
                IsRestoreEnabled = true;
            }
            else
                IsRestoreEnabled = false;
        }

        #endregion
    }

    /// <summary>
    /// The individual compliance experinfo item
    /// </summary>
    public class ExperimentItem : NotificationObject
    {
        #region Members
        /// <summary>
        /// Starts false, and SetIsChecked never changes it while the item is read-only.
        /// </summary>
        private bool m_isChecked;
        private bool m_isVisible;
        #endregion

        #region ctor
        /// <summary>
        /// The tooltip is set for the same Reserved or Running statuses that make IsReadonly true.
        /// </summary>
        public ExperimentItem(ComplianceExperimentInfo expInfo)
        {
            ComplianceExperimentInfo = expInfo;

            if ((expInfo.Status == ExperimentStatus.Reserved) || (expInfo.Status == ExperimentStatus.Running))
            {
                this.ToolTip = LocalizationManager.ArchiveReadonlyExperimentToolTip;
            }
            else
                ToolTip = null;

        }

        #endregion

        /// <summary>
        /// Gets or sets the ToolTip content renderd for greyedout
        ///experiment item in the archive tree list
        /// </summary>
        public string ToolTip { get; set; }
        public bool IsVisible
        {
            get { return m_isVisible; }
            set
            {
                if (m_isVisible != value)
                {
                    m_isVisible = value;
                    RaisePropertyChanged(() => IsVisible);
                }
            }
        }

        /// <summary>
        /// Indicates whether experiment is active or not
        /// </summary>
        public bool IsReadonly
        {
            // Recomputed from the experiment's status on every read rather than stored.
            get
            {
                if ((ComplianceExperimentInfo.Status == ExperimentStatus.Reserved) || (ComplianceExperimentInfo.Status == ExperimentStatus.Running))
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Gets or sets the Parent Check update action
        /// </summary>
        public Action VerifyParentCheckStateAction { get; set; }
        /// <summary>
        /// A check change from the view passes updateParent true, so the parent's header state is
        /// recomputed.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return m_isChecked;
            }
            set
            {
                SetIsChecked(value, true);
            }
        }

        /// <summary>
        /// A read-only item ignores every request, including one pushed down from SelectAll.
        /// </summary>
        internal void SetIsChecked(bool value, bool updateParent)
        {
            if (IsReadonly)
            {
                return;
            }
            if (value == m_isChecked)
            {
                return;
            }
            m_isChecked = value;
            // The parent is notified before this item raises its own IsChecked change.
            if (updateParent && VerifyParentCheckStateAction != null)
            {
                VerifyParentCheckStateAction();
            }

            RaisePropertyChanged(() => IsChecked);
        }

        /// <summary>
        /// Gets the compliance experiment info
        /// </summary>
        public ComplianceExperimentInfo ComplianceExperimentInfo { get; private set; }
    }
}
