/*
 * Lets a user pick an archive database and tick experiments, then copies the ticked ones to that
 * database through the storage service and reports the outcome. The constructor loads the database
 * hosts, each host's archive databases and the experiment list, and wraps each experiment in an
 * ExperimentItem. A tri-state SelectAll value and the items' check states feed each other:
 * SelectAll pushes a value down to every item, and item changes call VerifyCheckState to recompute
 * it. The archive button is enabled from the selected database, the editable items and SelectAll.
 * Search only changes item visibility, never check state.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Windows;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.AuditTrailServices;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Storage;
using Agilent.AriaMx.Localization;
using System.Data.SqlClient;
using System.Transactions;

namespace Agilent.AriaMx.Module.Archiving
{
    /// <summary>
    /// NonShared makes MEF build a new view model for each import, so every dialog starts with its
    /// own selection and experiment list.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ArchiveExperimentViewModel : NotificationObject
    {
        
        /// <summary>
        /// Holds either a real archive database entry or the "create new" entry, whose
        /// ArchiveDatabase is null.
        /// </summary>
        private ComboBoxItem m_selectedArchiveDatabase;  
        private IStorage m_storage;
        private IAccessControlService m_accessControlService;
        private List<ComboBoxItem> m_archiveDatabaseList;
        /// <summary>
        /// Source list from storage; the observable collection below is rebuilt from it after
        /// loading and after each archive run.
        /// </summary>
        private List<ComplianceExperimentInfo> m_experimentList;
        private ObservableCollection<ExperimentItem> m_FilterdexperimentInfoCol;
        /// <summary>
        /// Hosts from the access control service; ArchiveExperiments looks up credentials here by
        /// the selected database's host name.
        /// </summary>
        private List<DatabaseHost> m_hosts;
        private DelegateCommand m_archiveCommand;
        private DelegateCommand m_closeDialogCommand;
        /// <summary>
        /// Tri-state: true or false when every item agrees, null when checks are mixed.
        /// </summary>
        private bool? m_selectAll = false;
        private bool m_showZeroResultSearchmessage;   
        private string m_searchMessage;
        private bool m_isArchiveEnabled;
        private IAuditTrailService m_auditTrailService;
        /// <summary>
        /// ArchiveExperiments calls these two delegates without a null check, so they need to be
        /// set before the archive command runs.
        /// </summary>
        public Func<string, string, MessageBoxCustomButton, MessageBoxCustomIcon, MessageBoxCustomResult> ShowMessageAction;
        public Action<string, List<KeyValuePair<string, string>>, MessageBoxCustomIcon> ShowArchiveOperationItemsStatusAction;
        internal Action OpenCreateArchiveDatabaseDialog;
        public bool IsArchiveEnabled
        {
            get { return m_isArchiveEnabled; }
            set
            {
                if(m_isArchiveEnabled != value)
                {
                    m_isArchiveEnabled = value;
                    RaisePropertyChanged(() => IsArchiveEnabled);
                }
            }
        }
        /// <summary>
        /// Assigning from the UI goes through SetIsChecked with updateChildren true, so the value
        /// is pushed to every item.
        /// </summary>
        public bool? SelectAll
        {
            get
            {
                return m_selectAll;
            }

            set
            {
                SetIsChecked(value, true);
            }
        } 
        public bool ShowSearchMessage
        {
            get
            {
                return m_showZeroResultSearchmessage;
            }
            set
            {
                if(m_showZeroResultSearchmessage != value)
                {
                    m_showZeroResultSearchmessage = value;
                    RaisePropertyChanged(() => ShowSearchMessage);
                }
            }
        }
         public string SearchMessage
        {
            get { return m_searchMessage; }
            set
            {
                if (m_searchMessage != value)
                {
                    m_searchMessage = value; RaisePropertyChanged(() => SearchMessage);
                }
            }
        }
        public DelegateCommand ArchiveCommand
        {
            get
            {
                if (m_archiveCommand == null)
                {
                    m_archiveCommand = new DelegateCommand(ArchiveExperiments);
                }
                return m_archiveCommand;
            }
        }
        public DelegateCommand CloseDialogCommand
        {
            get
            {
                if (m_closeDialogCommand == null)
                {
                    // The command stores whichever CloseDialogAction is assigned when it is first
                    // read, so a later reassignment is not seen by it.
                    m_closeDialogCommand = new DelegateCommand(CloseDialogAction);
                }
                return m_closeDialogCommand;
            }
        }
        public Action CloseDialogAction { get; internal set; }
        public List<ComboBoxItem> ArchiveDatabaseList
        {
            get { return m_archiveDatabaseList; }
            set
            {
                if(m_archiveDatabaseList != value)
                {
                    m_archiveDatabaseList = value;
                    RaisePropertyChanged(() => ArchiveDatabaseList);
                }
            }
        }
         public ObservableCollection<ExperimentItem> FilterdExperimentInfoCollection
        {
            get { return m_FilterdexperimentInfoCol; }
            set
            {
                m_FilterdexperimentInfoCol = value;
                RaisePropertyChanged(() => FilterdExperimentInfoCollection);
            }
        }
        public ComboBoxItem SelectedArchiveDatabase
        {
            get { return m_selectedArchiveDatabase; }
            set
            {
                if(m_selectedArchiveDatabase != value)
                {
                    m_selectedArchiveDatabase = value;
                    // The button state is recomputed before the "create new" action fires; that
                    // entry has no ArchiveDatabase, so archiving is disabled while it is selected.
                    UpdateArchiveButtonState();
                    RaisePropertyChanged(() => SelectedArchiveDatabase);

                    //Create a new database selection should not be considered as a valid selection
                    if(m_selectedArchiveDatabase != null && m_selectedArchiveDatabase.ArchiveDatabase == null && m_selectedArchiveDatabase.UserAction != null)
                    {
                        m_selectedArchiveDatabase.UserAction.Invoke();
                    }
                }
            }
        }
        /// <summary>
        /// MEF supplies the three services; Init uses them right away, so the dialog's data is
        /// loaded during construction.
        /// </summary>
        [ImportingConstructor]
        public ArchiveExperimentViewModel(IStorage storage, IAccessControlService accessControlService, IAuditTrailService auditTrailService)
        {
            m_accessControlService = accessControlService;
            m_storage = storage;
            m_auditTrailService = auditTrailService;
            Init();
        }

        /// <summary>
        /// If FetchDatabaseHosts returns null, the database list stays null and no experiments are
        /// loaded.
        /// </summary>
        private void Init()
        {
            // Created first because setting SelectedArchiveDatabase below runs
            // UpdateArchiveButtonState, which enumerates this collection.
            FilterdExperimentInfoCollection = new ObservableCollection<ExperimentItem>();
            m_hosts = m_accessControlService.FetchDatabaseHosts();
            if(m_hosts != null)
            {
                ArchiveDatabaseList = new List<ComboBoxItem>();
                List<DatabaseInfo> temp;
                foreach (var item in m_hosts)
                {
                    temp = m_accessControlService.FetchArchiveDatabase(item);
                    if(temp != null)
                    {
                        foreach (var databaseInfo in temp)
                        {
                            ArchiveDatabaseList.Add(new ComboBoxItem(databaseInfo));
                        }
                    }
                }
                if (ArchiveDatabaseList.Any())
                {
                    // Selecting before the "create new" entry is appended keeps that entry from
                    // becoming the default selection and running its action; with no databases
                    // nothing is selected.
                    SelectedArchiveDatabase = ArchiveDatabaseList.First();
                }
                ArchiveDatabaseList.Add(new ComboBoxItem { DisplayText = LocalizationManager.CreateNew, UserAction = CreateNewArchiveDatabase });
                // The "as" cast gives null if storage returns another collection type, and
                // UpdateFilteredExperimentCollection then leaves the collection empty.
                m_experimentList = m_storage.GetAllExperimentMasterInformationFromDatabase() as List<ComplianceExperimentInfo>;
                UpdateFilteredExperimentCollection();
            }
        }
        private void ArchiveExperiments()
        {
            // Checked items are taken from the whole collection, including items hidden by a
            // search; Select is lazy, so each Count() call below enumerates the checked snapshot
            // again.
            IEnumerable<ComplianceExperimentInfo> selectedComplianceExperimentData = FilterdExperimentInfoCollection.ToList().FindAll(var => var.IsChecked).Select(n=>n.ComplianceExperimentInfo);
            try
            {
                // Credentials come from the host whose name matches the selected database's host;
                // nothing is archived if no host matches or nothing is checked.
                var selectedHost = m_hosts.Find(var => var.Host == SelectedArchiveDatabase.ArchiveDatabase.Host);
                if (selectedComplianceExperimentData != null && selectedHost != null && selectedComplianceExperimentData.Count() > 0)
                {
                    List<KeyValuePair<string, string>> failedExperements = null;
                    ArchivalOperationResult operationExecutionResult;
                    operationExecutionResult = (ArchivalOperationResult)m_storage.ArchiveExperiments(selectedComplianceExperimentData, selectedHost.Host, selectedHost.Username, selectedHost.Password, SelectedArchiveDatabase.ArchiveDatabase.DatabaseName, m_accessControlService.CurrentUserDetails);
                    failedExperements = operationExecutionResult.FailedExperiments;

                    // When the storage layer could not take the lock, the current owner is shown
                    // and the list is not reloaded.
                    if (!operationExecutionResult.IsDatabaseLockAcquired)
                    {
                        ShowMessageAction(string.Format(LocalizationManager.AcquireDatabaseLockFailed, operationExecutionResult.CurrentLockOwner), LocalizationManager.ArchivalFailedCaption, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                        return;
                    }
                    // Success count is selected minus failed: 5 selected with 2 failures formats
                    // as 3 of 5.
                    var messageToAudit = string.Format(LocalizationManager.ArchivalCompleteMessage, selectedComplianceExperimentData.Count() - failedExperements.Count, selectedComplianceExperimentData.Count());
                    if (failedExperements.Count > 0)
                    {
                        messageToAudit += Environment.NewLine;
                        messageToAudit += LocalizationManager.ListOfArchiveFailedLogMessage;
                        ShowArchiveOperationItemsStatusAction(messageToAudit, failedExperements, MessageBoxCustomIcon.Error);
                    }
                    else
                    {
                        ShowMessageAction(messageToAudit, LocalizationManager.ArchiveTitle, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Information);
                    }
                    // Reloading rebuilds every item, which clears all checks and resets SelectAll
                    // to false.
                    m_experimentList = m_storage.GetAllExperimentMasterInformationFromDatabase() as List<ComplianceExperimentInfo>;
                    UpdateFilteredExperimentCollection();
                }
            }
            catch(Exception ex)
            {
                //Handle DTC errors separately
                if(ex is DatabaseStorageException && ex.InnerException != null)
                {
                    // The distinguishing cause sits two levels below the DatabaseStorageException.
                    var anotherLevelInnerException =  ex.InnerException;
                    // Precedence groups this as (SqlException with number 8501) or
                    // TransactionAbortedException, and both map to the MSDTC service message.
                    if(anotherLevelInnerException.InnerException is SqlException
                        && ((SqlException)anotherLevelInnerException.InnerException).Number == 8501
                        || anotherLevelInnerException.InnerException is TransactionAbortedException)
                    {
                        ShowMessageAction(LocalizationManager.ArchivalFailedMSDTCServiceIssue, LocalizationManager.ArchivalFailedCaption, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error); 
                    }
                    else if(anotherLevelInnerException.InnerException is TransactionManagerCommunicationException 
                        || anotherLevelInnerException.InnerException is TransactionException)
                    {
                        ShowMessageAction(LocalizationManager.ArchivalFailedMSDTCNetworkAccessIssue, LocalizationManager.ArchivalFailedCaption, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error); 
                    }
                    else
                    {
                        var databaseStorageException = ex as DatabaseStorageException;
                        var results = databaseStorageException.StorageExceptionData as ArchivalOperationResult;
                        // With partial progress the message reports processed minus failed out of
                        // selected: 4 processed, 1 failed, 10 selected gives 3 of 10.
                        if(results != null && results.ProcessedExperimentCount > 0)
                        {
                            ShowMessageAction(string.Format(LocalizationManager.ArchiveFailedConnectionLost, results.ProcessedExperimentCount - results.FailedExperiments.Count, selectedComplianceExperimentData.Count()), LocalizationManager.ArchivalFailedCaption, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                        }
                        else
                        {
                            ShowMessageAction(LocalizationManager.ArchiveFailedMessage, LocalizationManager.ArchivalFailedCaption, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                        }
                    }
                }
                else
                {
                    // Any exception that is not a DatabaseStorageException with an inner exception
                    // goes back to the caller unchanged.
                    throw;
                }
            }
           
        }
       private void CreateNewArchiveDatabase()
        {
            if(OpenCreateArchiveDatabaseDialog != null)
            {
                OpenCreateArchiveDatabaseDialog();
            }
        }

        /// <summary>
        /// A null or empty keyword clears the message and makes every item visible again.
        /// </summary>
        internal void SearchFiles(string searchKeyword)
        {
            if (string.IsNullOrEmpty(searchKeyword))
            {
                ShowSearchMessage = false;
                UpdateFilteredExperimentsVisiblity(FilterdExperimentInfoCollection, true);
                return;
            }
            // A trailing "*" is appended when missing, so "PCR" is searched as "PCR*".
            if (!searchKeyword.EndsWith("*"))
            {
                searchKeyword += "*";
            }
            // Matching ignores case; the wildcard text is turned into a pattern by the helper.
            System.Text.RegularExpressions.Regex wildCard = new System.Text.RegularExpressions.Regex(ExperimentTreeListViewHelper.WildcardToRegex(searchKeyword), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            //hide all the nodes
            UpdateFilteredExperimentsVisiblity(FilterdExperimentInfoCollection, false);
            // All items were hidden just before, so only matches become visible; with zero matches
            // every item stays hidden and the message is shown.
            var filteredNode = FilterdExperimentInfoCollection.Where(var => wildCard.IsMatch(var.ComplianceExperimentInfo.ExperimentName));
            if(filteredNode.Count() == 0)
            {
                SearchMessage = string.Format(LocalizationManager.ZeroSearchResultMessage, searchKeyword);
                ShowSearchMessage = true;
                return;
            }
            ShowSearchMessage = false;
            UpdateFilteredExperimentsVisiblity(filteredNode, true);
        }



        private void UpdateFilteredExperimentCollection()
        {
            if(m_experimentList != null && FilterdExperimentInfoCollection != null)
            {
                FilterdExperimentInfoCollection.Clear();
                // Resetting here runs over the just-cleared collection, so it only resets the
                // header state and the button.
                SelectAll = false;
                foreach (var itemString in m_experimentList)
                {
                    // Each item gets VerifyCheckState as a callback so its check changes can
                    // recompute SelectAll.
                    FilterdExperimentInfoCollection.Add(new ExperimentItem(itemString) { VerifyParentCheckStateAction = VerifyCheckState, IsVisible = true });
                }
            }
        }
        private void UpdateFilteredExperimentsVisiblity(IEnumerable<ExperimentItem> experimentItems, bool visibility)
        {
            if (experimentItems != null)
            {
                foreach (var item in experimentItems)
                {
                    item.IsVisible = visibility;
                }
            }
        }
        private void SetIsChecked(bool? value, bool updateChildren)
        {
            // Returning on an unchanged value ends the loop between the header and items when
            // VerifyCheckState sets the same state back.
            if (value == m_selectAll)
            {
                return;
            }
            m_selectAll = value;
            // A null (mixed) value is never pushed down, and VerifyCheckState passes false so its
            // result only updates the header.
            if (updateChildren && m_selectAll.HasValue)
            {
                foreach (ExperimentItem item in FilterdExperimentInfoCollection)
                {
                    item.SetIsChecked(m_selectAll.Value, false);
                }
            }
            UpdateArchiveButtonState();
            RaisePropertyChanged(() => SelectAll);
        }
        private void VerifyCheckState()
        {
            bool? state = null;
            // The first item sets the starting state; any later editable item that differs sets
            // null and stops the loop, so true, true, false gives null.
            for (int i = 0; i < FilterdExperimentInfoCollection.Count; i++)
            {
                //Read-only items are not considered while calculating the check-all state
                if (!FilterdExperimentInfoCollection[i].IsReadonly)
                {
                    bool? current = FilterdExperimentInfoCollection[i].IsChecked;
                    if (i == 0)
                    {
                        state = current;
                    }
                    else if (state != current)
                    {
                        state = null;
                        break;
                    }
                }
            }
            SetIsChecked(state, false);
        }
        private void UpdateArchiveButtonState()
        {
            //Enable if one or more or all items are selected irrespective of search or previous selection
            if (SelectedArchiveDatabase != null && SelectedArchiveDatabase.ArchiveDatabase != null)
            {
                // Read-only items do not count, so a list with only read-only items keeps the
                // button disabled.
                if(FilterdExperimentInfoCollection.Where(n=>!n.IsReadonly).ToList().Count > 0)
                {
                    // True means all agree checked and null means some are, so either implies at
                    // least one checked item; false disables.
                    if (SelectAll == true || SelectAll == null)
                    {
                        IsArchiveEnabled = true;
                        return;
                    }
                }
            }

            IsArchiveEnabled = false; ;
        }
    }
}
