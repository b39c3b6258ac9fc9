/*
 * Supplies the recent-experiment lists and the open command to the view. File-system entries come
 * from the MRU storage; in compliance mode, database entries for the current user come from
 * IStorage. Selections in the two lists exclude each other, and the open command publishes
 * OpenRecentExperimentEvent paired with Key after checking that the chosen file or database
 * experiment still exists. Event-aggregator subscriptions reload the lists on MRU updates and user
 * login. A DisposeGettingStartedPanelEvent carrying this instance's Key removes the subscriptions,
 * calls back into the view and clears the selections. The view must set the callback delegates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Storage;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using System.Windows;
using System.IO;

namespace Agilent.AriaMx.Module.RecentExperiments
{
    /// <summary>
    /// NonShared gives each importer its own instance, with its own lists, selections and event
    /// subscriptions.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared), Export]
    public class RecentExperimentsViewModel : QPCRViewModelBase
    {
        #region Fields

        ObservableCollection<ExperimentFileInfo> m_recentExperiments;
        private ObservableCollection<ComplianceExperimentInfo> m_databaseRecentExperiments;
        ExperimentFileInfo m_selectedExperiment;
        private ComplianceExperimentInfo m_selectedDatabaseExperiment;
        IMruFilesStorage m_mruStorageManager;
        /// <summary>
        /// Tokens are kept so UnsubscribeEventAggregatorEvents can detach each subscription, and
        /// they are nulled afterwards.
        /// </summary>
        SubscriptionToken m_updateMostRecentlyUsedFilesToken, m_disposeGettingStartedPanelEventToken, m_userLoginToken;

        private ViewMode m_viewMode;
        /// <summary>
        /// Assigned only in compliance mode; every use of it is on a compliance-only path.
        /// </summary>
        private IStorage m_Storage;

        #endregion Fields

        #region Constructor

        [ImportingConstructor]
        public RecentExperimentsViewModel(IEventAggregator eventAggregator, IExperimentService experimentService, IMruFilesStorage mruStorageManager)
            : base(eventAggregator, experimentService)
        {
            m_viewMode = ViewMode.Both;
            m_mruStorageManager = mruStorageManager;
            // The same service seen through the extended interface; CurrentUserDetails is read
            // from it below and when loading database experiments.
            ExperimentService = experimentService as IExtendedExperimentService;
            if (IsComplianceMode)
            {
                m_Storage = ServiceLocator.Current.GetInstance<IStorage>();
            }
            // The first MRU entry is preselected so the open command can run at once.
            m_recentExperiments = new ObservableCollection<ExperimentFileInfo>(LoadRecentExperiments());
            if (m_recentExperiments.Any())
                SelectedExperiment = m_recentExperiments.First();
            // Without a logged-in user the database list stays null until the UserLoginEvent
            // subscription loads it. When the list does load here and is non-empty, selecting its
            // first entry clears the file selection just made.
            if (IsComplianceMode && ExperimentService.CurrentUserDetails != null)
            {
                LoadDatabaseRecentExperiments();
            }
        }
        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets experimentService 
        /// </summary>
        public IExtendedExperimentService ExperimentService
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the action to refresh the list view so that user can see item swap
        /// </summary>
        public System.Action RefreshListViewAction
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the action that unsubscribes the view's events
        /// </summary>
        public System.Action UnsubscribeViewEvents
        {
            get;
            set;
        }
        /// <summary>
        /// Gets the command to open most recent experiment
        /// </summary>
        public ICommand OpenRecentExperimentCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the selected experiment from list
        /// </summary>
        public ExperimentFileInfo SelectedExperiment
        {
            get
            {
                return m_selectedExperiment;
            }
            set
            {
                // The equality check ends the mutual clearing. Setting SelectedExperiment to X
                // sets SelectedDatabaseExperiment to null. That setter sees a null value and does
                // not touch SelectedExperiment again. Setting null here leaves the other selection
                // as it is.
                if (value == m_selectedExperiment)
                    return;
                m_selectedExperiment = value;
                if (value != null)
                {
                    SelectedDatabaseExperiment = null;
                }

                RaisePropertyChanged(() => SelectedExperiment);
            }
        }

        public ComplianceExperimentInfo SelectedDatabaseExperiment
        {
            get
            {
                return m_selectedDatabaseExperiment;
            }
            set
            {
                if (value == m_selectedDatabaseExperiment)
                    return;
                m_selectedDatabaseExperiment = value;
                if (value != null)
                {
                    SelectedExperiment = null;
                }
                RaisePropertyChanged(() => SelectedDatabaseExperiment);
            }
        }
        /// <summary>
        /// Gets the read only collection of recent experiments
        /// </summary>
        public ReadOnlyObservableCollection<ExperimentFileInfo> RecentExperiments
        {
            // Each read wraps whatever collection m_recentExperiments currently refers to, so a
            // raised change after the MRU handler replaces the field gives bindings the new list.
            get { return new ReadOnlyObservableCollection<ExperimentFileInfo>(m_recentExperiments); }
        }

        public ObservableCollection<ComplianceExperimentInfo> DatabaseRecentExperiments
        {
            get { return m_databaseRecentExperiments; }
            set
            {
                // Reference comparison: only a replaced collection raises a change; edits inside
                // the collection notify through ObservableCollection itself.
                if (m_databaseRecentExperiments != value)
                {
                    m_databaseRecentExperiments = value;
                    RaisePropertyChanged(() => DatabaseRecentExperiments);
                }
            }
        }

        public bool IsComplianceMode
        {
            // Read from the static configuration on every access, so the view's checks follow the
            // same flag used when the grids were built.
            get { return ApplicationConfigurations.InComplianceMode; }
        }

        public ViewMode ViewMode
        {
            get { return m_viewMode; }
            set
            {
                if (m_viewMode != value)
                {
                    m_viewMode = value;
                    RaisePropertyChanged(() => ViewMode);
                }
            }
        }
        #endregion Properties

        protected override void InitializeCommands()
        {
            // Compliance mode prefers the file-system selection over the database one. A file that
            // no longer exists on disk gives a not-found message, and nothing is published.
            OpenRecentExperimentCommand = new RelayCommand(n =>
            {
                if (IsComplianceMode)
                {
                    ExperimentFileInfo selectedFile = null;
                    if (SelectedExperiment != null)
                    {
                        if (System.IO.File.Exists(SelectedExperiment.FullPath))
                        {
                            // The compliance flags are set on the object returned by Clone, not on
                            // the selected list item.
                            selectedFile = SelectedExperiment.Clone();
                            selectedFile.ComplainceModeOperationsOnFileSystem = true;
                            selectedFile.StopPostRunExperimentLoading = true;
                            selectedFile.ComplianceShowPostRunLoadingMsg = true;
                        }
                        else
                        {
                            if (ShowErrorMessageAction != null)
                            {
                                ShowErrorMessageAction(string.Format("{0}{1}({2})", LocalizationManager.FileCannotBeFound, System.Environment.NewLine, SelectedExperiment.FullPath));
                            }
                        }

                    }
                    else if (SelectedDatabaseExperiment != null)
                    {
                        try
                        {
                            // If the experiment is gone, the list is reloaded after the message,
                            // which replaces the collection and selects its first entry again.
                            if (!m_Storage.IsExperimentPresent(SelectedDatabaseExperiment.ExperimentId, true))
                            {
                                ShowErrorMessageAction(string.Format("{0}{1}({2})", LocalizationManager.ExperimentCannotBeFound, System.Environment.NewLine,
                                    SelectedDatabaseExperiment.ExperimentName));
                                LoadDatabaseRecentExperiments();
                                return;
                            }
                        }
                        catch (DatabaseStorageException)
                        {
                            // A lost database connection shows a modal error owned by the main
                            // window and stops without publishing.
                            MessageBoxCustom msgCustom = new MessageBoxCustom(LocalizationManager.DatabaseConnectionLostMessage,
                                LocalizationManager.DatabaseConnectionLostCaption, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);

                            msgCustom.Dialog.Owner = Application.Current.MainWindow;
                            msgCustom.ShowDialog();
                            return;
                        }
                        selectedFile = SelectedDatabaseExperiment.Copy();
                        selectedFile.ComplainceModeOperationsOnFileSystem = false;
                    }
                    if (selectedFile != null)
                    {
                        m_eventAggregator.GetEvent<OpenRecentExperimentEvent>().Publish(new KeyValuePair<string, ExperimentFileInfo>(Key, selectedFile));
                    }
                }
                else
                {
                    // Existence is checked again on execute because the file can vanish after
                    // CanExecute last returned true.
                    if (System.IO.File.Exists(SelectedExperiment.FullPath))
                    {
                        m_eventAggregator.GetEvent<OpenRecentExperimentEvent>().Publish(new KeyValuePair<string, ExperimentFileInfo>(Key, SelectedExperiment));
                    }
                    else
                    {
                        if (ShowErrorMessageAction != null)
                        {
                            ShowErrorMessageAction(string.Format("{0}{1}({2})", LocalizationManager.FileCannotBeFound, System.Environment.NewLine, SelectedExperiment.FullPath));
                        }
                    }
                }
            }, n =>
            {
                // In compliance mode any selection enables the command and existence is checked on
                // execute; otherwise the selected file must report IsFileExist.
                if (IsComplianceMode)
                {
                    if (SelectedExperiment != null)
                        return true;
                    else if (SelectedDatabaseExperiment != null)
                        return true;
                    else
                        return false;
                }
                else
                    return (SelectedExperiment != null && SelectedExperiment.IsFileExist);
            });
        }

        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();
            // Rebuilds the file-system list from storage and signals RecentExperiments so bindings
            // pick up the new collection; the selection is not reset.
            m_updateMostRecentlyUsedFilesToken = m_eventAggregator.GetEvent<UpdateMostRecentlyUsedFilesEvent>().Subscribe(n =>
            {
                m_recentExperiments = new ObservableCollection<ExperimentFileInfo>(LoadRecentExperiments());
                RaisePropertyChanged(() => this.RecentExperiments);
            });

            // Filtered to this instance's Key and run on the UI thread. Passing true keeps a
            // strong reference in Prism, so the explicit unsubscribe below is what ends it.
            m_disposeGettingStartedPanelEventToken = m_eventAggregator.GetEvent<DisposeGettingStartedPanelEvent>().Subscribe(n =>
            {
                UnsubscribeEventAggregatorEvents();
            }, ThreadOption.UIThread, true, n => n == Key);

            if (IsComplianceMode)
            {
                // Subscribed only in compliance mode, matching the only case where database
                // experiments exist.
                m_userLoginToken = m_eventAggregator.GetEvent<UserLoginEvent>().Subscribe( user =>
                {
                    LoadDatabaseRecentExperiments();
                });
            }
        }

        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();
            // Each token is unsubscribed and nulled, so a second call skips the subscriptions
            // already removed.
            if (m_updateMostRecentlyUsedFilesToken != null)
            {
                m_eventAggregator.GetEvent<UpdateMostRecentlyUsedFilesEvent>().Unsubscribe(m_updateMostRecentlyUsedFilesToken);
                m_updateMostRecentlyUsedFilesToken = null;
            }

            if (m_disposeGettingStartedPanelEventToken != null)
            {
                m_eventAggregator.GetEvent<DisposeGettingStartedPanelEvent>().Unsubscribe(m_disposeGettingStartedPanelEventToken);
                m_disposeGettingStartedPanelEventToken = null;
            }
            if (m_userLoginToken != null)
            {
                m_eventAggregator.GetEvent<UserLoginEvent>().Unsubscribe(m_userLoginToken);
                m_userLoginToken = null;
            }

            if (UnsubscribeViewEvents != null)
            {
                // The view's unsubscribe callback runs at most once, because the delegate is
                // cleared after the call.
                UnsubscribeViewEvents();
                UnsubscribeViewEvents = null;
            }
            ResetProperties();
        }

        private void ResetProperties()
        {
            // Cleared in place so lists bound to the existing collection empty; it stays null if
            // database experiments were never loaded.
            if(DatabaseRecentExperiments != null)
                DatabaseRecentExperiments.Clear();
            SelectedDatabaseExperiment = null;
            SelectedExperiment = null;
        }

        /// <summary>
        /// Returns an empty list when there is no MRU storage manager. Invalid entries are cleaned
        /// before the configuration is loaded, and paths whose conversion yields null are skipped.
        /// </summary>
        public List<ExperimentFileInfo> LoadRecentExperiments()
        {
            List<ExperimentFileInfo> experimentFileInfoList = new List<ExperimentFileInfo>();
            ExperimentFileInfo experimentFileInfo;
            if (m_mruStorageManager != null)
            {
                m_mruStorageManager.CleanUpInvalidFileList();
                m_mruStorageManager.LoadConfig(StorageUserConfigOption.OpenFile);
                foreach (string path in m_mruStorageManager.MruFileList)
                {
                    experimentFileInfo = path.ConvertToExperimentFileInfo();
                    if (experimentFileInfo != null)
                    {
                        experimentFileInfoList.Add(experimentFileInfo);
                    }

                }
            }
            return experimentFileInfoList;
        }
        private void LoadDatabaseRecentExperiments()
        {
             // The result is cast to List, so it must be that concrete type. m_Storage and
             // CurrentUserDetails must be set, which the callers guarantee by running only in
             // compliance mode or after login.
             List<ComplianceExperimentInfo> recentComplianceExperiments = (List<ComplianceExperimentInfo>)m_Storage.LoadRecentExperiments(ExperimentService.CurrentUserDetails);
             DatabaseRecentExperiments = new ObservableCollection<ComplianceExperimentInfo>(recentComplianceExperiments);

             // Selecting the first database entry also clears any file-system selection through
             // the mutual-exclusion setters.
             if(DatabaseRecentExperiments.Any())
                SelectedDatabaseExperiment = DatabaseRecentExperiments.First();
        }
    }
}
