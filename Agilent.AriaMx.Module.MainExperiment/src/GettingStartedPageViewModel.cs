/*
 * View model for the getting started page. It tracks which header group is selected (new
 * experiment, saved experiment or new project) and which sub item under it is selected. Sub item
 * setters turn their header flag on and remember the last New Experiment sub page, so that
 * returning to that header restores it. Commands call delegates supplied from outside to pick a
 * file or database experiment, then publish OpenRecentExperimentEvent. Aggregator subscriptions
 * made in InitializeAggregateEvents stay until UnsubscribeEventAggregatorEvents releases them, and
 * that method then runs DisposeAction.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq.Expressions;
using System.IO;
using System.Runtime.CompilerServices;

using Microsoft.Practices.Prism.Events;

using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Module.MainExperiment.Events;
using Agilent.AriaMx.Storage;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Module.MainExperiment
{
    /// <summary>
    /// NonShared creation policy makes MEF build a separate instance for each import, so every
    /// tab's page has its own selection state and subscriptions.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class GettingStartedPageViewModel : QPCRViewModelBase
    {
        /// <summary>
        /// Selection flags are bound to the page's header and sub item controls; setters only ever
        /// switch a header flag on, and switching a sub item off leaves its header unchanged.
        /// </summary>
        private bool m_isNewExperimentSelected;
        private bool m_isSavedExperimentSelected;
        private bool m_isNewProjectSelected;
        private bool m_setSelectionAsDefault;
        private bool m_isExperimentTypesSelected;
        private bool m_isMyTemplatesSelected;
        private bool m_isImportFromLimsFileSelected;
        private bool m_isAdvancedDesignSelected;
        private bool m_isRecentExperimentsSelected;
        private bool m_isHomePageVisible;
        private bool m_isViewVisible;
        private bool m_isLimsVisible;
        private ComplianceExperimentInfo m_selectedExperimentInfo;
        private IExtendedExperimentService m_extendedExperimentService;
        private IStorage m_storageManager;
        private bool m_isMEASelected;
        /// <summary>
        /// Header group recorded at the end of the previous UpdateSelectedView call, also written
        /// by the Recent Experiments and MEA setters; comparing it with the current group decides
        /// whether the New Experiment sub page must be restored.
        /// </summary>
        private NewExperimentMode m_lastHeaderGroupPanel;
        private NewExperimentMode m_currentHeaderGroupPanel;
        /// <summary>
        /// Written by every New Experiment sub item setter when it turns on, and read when the user
        /// comes back to the New Experiment header.
        /// </summary>
        private NewExperimentMode m_lastNewExperimentNavigatedPage = NewExperimentMode.ExperimentTypes; //by default the new experiments's ExperimentTypes page will be displayed
        /// <summary>
        /// Held only for callers; nothing else in this class reads it.
        /// </summary>
        private NewExperimentMode m_newExperimentMode;
        /// <summary>
        /// Subscription tokens are non-null only while subscribed; they are set back to null on
        /// unsubscribe, which makes a repeated unsubscribe a no-op.
        /// </summary>
        private SubscriptionToken m_unsubsribeEventArregatorEventToken;
        private SubscriptionToken m_disposeGettingStartedPanelEventToken;
        private SubscriptionToken m_addRemoveExperimentEventToken;

        [ImportingConstructor]
        public GettingStartedPageViewModel(IEventAggregator eventAggregator, IExperimentService experimentService,
            IStorage storageManager, IUserConfigStorage userConfigManager)
            : base(eventAggregator, experimentService)
        {
            // Initial selection is the New Experiment header with the Experiment Types sub item;
            // the fields are set directly, so no change notification is raised here.
            m_isNewExperimentSelected = true;
            m_isExperimentTypesSelected = true;

            // The "as" cast leaves this null when the service does not implement the extended
            // interface, and OpenDatabaseExperimentCommand reads its key.
            m_extendedExperimentService = experimentService as IExtendedExperimentService;

            m_storageManager = storageManager;

            // A null configuration leaves IsHomePageVisible at its default of false.
            var homeConfiguration = userConfigManager.LoadConfig<HomePageConfiguration>();
            if (homeConfiguration != null)
            {
                IsHomePageVisible = homeConfiguration.IsHomePageShowOnStartUp;
            }

            //LIMS is hidden for this application version or in Compliance mode, otherwise visible
            if (ApplicationConfigurations.ApplicationVersion == LocalizationManager.YQBio || ApplicationConfigurations.InComplianceMode)
            {
                IsLimsVisible = false;
            }
            else
            {
                IsLimsVisible = true;
            }
        }

        #region Properties

        /// <summary>
        /// "new" hides the base member of the same name, so bindings to this type get this command,
        /// which parses its parameter as a NewExperimentMode name.
        /// </summary>
        public new ICommand UpdateViewCommand { get; private set; }
        public ICommand OpenExperimentCommand { get; private set; }
        public ICommand OpenDatabaseExperimentCommand { get; private set; }
        public ICommand GettingStartedHelpCommand { get; set; }
        public ICommand MEAHelpCommand { get; set; }

        /// <summary>
        /// Supplied from outside to pick a database experiment; a null or empty result means
        /// nothing was chosen and no open event is published.
        /// </summary>
        public Func<string> OpenDatabaseExperiment { get; internal set; }

        /// <summary>
        /// Invoked as the last step of UnsubscribeEventAggregatorEvents, on every call of it.
        /// </summary>
        public Action DisposeAction { get; set; }

        /// <summary>
        /// Stores the value without raising a change notification, so bindings do not see updates.
        /// </summary>
        public NewExperimentMode NewExperimentMode
        {
            get { return m_newExperimentMode; }
            set
            {
                if (value == m_newExperimentMode) return;
                m_newExperimentMode = value;
            }
        }

        public bool SetSelectionAsDefault
        {
            get { return m_setSelectionAsDefault; }
            set
            {
                if (value == m_setSelectionAsDefault) return;
                m_setSelectionAsDefault = value;
                RaisePropertyChanged(() => SetSelectionAsDefault);
            }
        }

        public bool IsNewExperimentSelected
        {
            get { return m_isNewExperimentSelected; }
            set
            {
                if (value == m_isNewExperimentSelected) return;
                m_isNewExperimentSelected = value;
                RaisePropertyChanged(() => IsNewExperimentSelected);
            }
        }

        public bool IsSavedExperimentSelected
        {
            get { return m_isSavedExperimentSelected; }
            set
            {
                if (value == m_isSavedExperimentSelected) return;
                m_isSavedExperimentSelected = value;
                RaisePropertyChanged(() => IsSavedExperimentSelected);
            }
        }

        public bool IsNewProjectSelected
        {
            get { return m_isNewProjectSelected; }
            set
            {
                if (value == m_isNewProjectSelected) return;
                m_isNewProjectSelected = value;
                RaisePropertyChanged(() => IsNewProjectSelected);
            }
        }


        /// <summary>
        /// Sub item pattern shared by the setters below: when the flag turns on, the New Experiment
        /// header is selected and this page becomes the one restored later; turning it off changes
        /// only the flag.
        /// </summary>
        public bool IsExperimentTypesSelected
        {
            get { return m_isExperimentTypesSelected; }
            set
            {
                if (value == m_isExperimentTypesSelected) return;
                m_isExperimentTypesSelected = value;

                //this is a sub item and hence header items are also updated
                if (m_isExperimentTypesSelected)
                {
                    IsNewExperimentSelected = true;
                    m_lastNewExperimentNavigatedPage = NewExperimentMode.ExperimentTypes;
                }

                RaisePropertyChanged(() => IsExperimentTypesSelected);
            }
        }

        public bool IsMyTemplatesSelected
        {
            get { return m_isMyTemplatesSelected; }
            set
            {
                if (value == m_isMyTemplatesSelected) return;
                m_isMyTemplatesSelected = value;

                //this is a sub item and hence header items are also updated
                //this navigation page needs to be sent to the NewExperimentViewModel to load the pre-Defined CFR templates from a saved experiment file 
                if (m_isMyTemplatesSelected)
                {
                    if (ApplicationConfigurations.InComplianceMode)
                    {
                        // In compliance mode the CFR template load request is published with the
                        // selected experiment key before the header is updated.
                        m_eventAggregator.GetEvent<LoadCFRTemplatesOnNavigationEvent>().Publish(m_experimentService.SelectedExperimentKey);
                    }

                    IsNewExperimentSelected = true;
                    m_lastNewExperimentNavigatedPage = NewExperimentMode.MyTemplates;
                }

                RaisePropertyChanged(() => IsMyTemplatesSelected);
            }
        }

        public bool IsImportFromLimsFileSelected
        {
            get { return m_isImportFromLimsFileSelected; }
            set
            {
                if (value == m_isImportFromLimsFileSelected) return;
                m_isImportFromLimsFileSelected = value;

                //this is a sub item and hence header items are also updated
                if (m_isImportFromLimsFileSelected)
                {
                    IsNewExperimentSelected = true;
                    m_lastNewExperimentNavigatedPage = NewExperimentMode.ImportFromLimsFile;
                }

                RaisePropertyChanged(() => IsImportFromLimsFileSelected);
            }
        }

        public bool IsAdvancedDesignSelected
        {
            get { return m_isAdvancedDesignSelected; }
            set
            {
                if (value == m_isAdvancedDesignSelected) return;
                m_isAdvancedDesignSelected = value;

                //this is a sub item and hence header items are also updated
                if (m_isAdvancedDesignSelected)
                {
                    IsNewExperimentSelected = true;
                    m_lastNewExperimentNavigatedPage = NewExperimentMode.AdvancedDesign;
                }

                RaisePropertyChanged(() => IsAdvancedDesignSelected);
            }
        }

        public bool IsRecentExperimentsSelected
        {
            get { return m_isRecentExperimentsSelected; }
            set
            {
                if (value == m_isRecentExperimentsSelected)
                    return;
                m_isRecentExperimentsSelected = value;

                // Recording SavedExperiment as the last header group before selecting the header
                // keeps a later UpdateSelectedView(NewExperiment) call from seeing the same group
                // and skipping the sub page restore.
                if (m_isRecentExperimentsSelected)
                {
                    m_lastHeaderGroupPanel = NewExperimentMode.SavedExperiment;
                    IsSavedExperimentSelected = true;
                }
                RaisePropertyChanged(() => IsRecentExperimentsSelected);
            }
        }

        public bool IsMEASelected
        {
            get { return m_isMEASelected; }
            set
            {
                if (value == m_isMEASelected)
                    return;
                m_isMEASelected = value;

                if (m_isMEASelected)
                {
                    // Same ordering as Recent Experiments: the last header group becomes
                    // NewProject before the header flag turns on.
                    m_lastHeaderGroupPanel = NewExperimentMode.NewProject;
                    IsNewProjectSelected = true;
                }
                RaisePropertyChanged(() => IsMEASelected);

                // Published on every real change, with true or false, after the property
                // notification; repeated sets of the same value return early and publish nothing.
                m_eventAggregator.GetEvent<UpdateExperimentDisplayNameEvent>().Publish(value);
            }
        }

        public Func<string> OpenExperimentFunction { get; set; }

        public bool IsComplianceMode
        {
            get
            {
                return ApplicationConfigurations.InComplianceMode;
            }
        }

        public ComplianceExperimentInfo SelectedExperimentInfo
        {
            get
            {
                return m_selectedExperimentInfo;
            }
            set
            {
                m_selectedExperimentInfo = value;
                RaisePropertyChanged(() => SelectedExperimentInfo);
            }
        }

        public ObservableCollection<ComplianceExperimentInfo> ExperimentInfoCollection
        {
            // Every read queries the database again and returns a fresh collection, so bindings
            // should not poll this. The "as" cast yields null if the storage returns another
            // collection type.
            get { return m_storageManager.GetAllExperimentInformationFromDatabase() as ObservableCollection<ComplianceExperimentInfo>; }
        }

        public bool IsHomePageVisible
        {
            get { return m_isHomePageVisible; }
            set
            {
                if (value == m_isHomePageVisible)
                    return;
                m_isHomePageVisible = value;
                RaisePropertyChanged(() => IsHomePageVisible);
            }
        }

        public bool IsViewVisible
        {
            get { return m_isViewVisible; }
            set
            {
                if (value == m_isViewVisible) return;
                m_isViewVisible = value;

                // Help state is refreshed only when the view becomes visible, choosing between the
                // MEA and general getting started help pages.
                if (value)
                {
                    UpdateHelpProviderState();
                }

                RaisePropertyChanged(() => IsViewVisible);
            }
        }

        public bool IsLimsVisible
        {
            get { return m_isLimsVisible; }
            set
            {
                if (value == m_isLimsVisible) return;
                m_isLimsVisible = value;

                RaisePropertyChanged(() => IsLimsVisible);
            }
        }

        #endregion Properties

        #region initialization

        protected override void InitializeCommands()
        {
            base.InitializeCommands();

            // The command parameter must be non-null; its string form goes to
            // UpdateSelectedView(string), which ignores text that is not a NewExperimentMode name.
            UpdateViewCommand = new RelayCommand(
                n => UpdateSelectedView(n.ToString()),
                n => true);

            // No CanExecute is given, so the command is always enabled; with no
            // OpenExperimentFunction set, executing it does nothing.
            OpenExperimentCommand = new RelayCommand(
               n =>
               {
                   if (OpenExperimentFunction != null)
                   {
                       //add this so that experiment viewmodel does not try to load again.
                       //even a double loading of a filename does not make sense
                       //will hit and trial  trigger the file open command twice or three times
                       if (IsComplianceMode)
                       {
                           // File drop is disabled while the open dialog delegate runs and is
                           // enabled again afterwards, so a dropped file cannot start a second
                           // load while one is being picked.
                           m_eventAggregator.GetEvent<ExperimentFileDropEnabledEvent>().Publish(false);
                           string fileName = OpenExperimentFunction();
                           m_eventAggregator.GetEvent<ExperimentFileDropEnabledEvent>().Publish(true);
                           if (!string.IsNullOrEmpty(fileName))
                           {
                               // Compliance mode opens in a first stage: file system operations
                               // on, post-run loading stopped, and the post-run loading message
                               // shown.
                               ExperimentFileInfo fileInfo = new ExperimentFileInfo()
                               {
                                   ComplainceModeOperationsOnFileSystem = true, //for 2nd stage loading false
                                   StopPostRunExperimentLoading = true,  //for 2nd stage loading false
                                   ComplianceShowPostRunLoadingMsg = true,//for 2nd stage loading false
                                   FullPath = fileName,
                                   Filename = Path.GetFileNameWithoutExtension(fileName),
                                   Date =  File.GetLastWriteTime(fileName)
                               };

                               // The compliance branch keys the event with this page's Key, while
                               // the other branch uses the service's selected experiment key.
                               m_eventAggregator.GetEvent<OpenRecentExperimentEvent>().Publish(
                                   new KeyValuePair<string, ExperimentFileInfo>(Key, fileInfo));
                           }
                       }
                       else
                       {
                           m_eventAggregator.GetEvent<ExperimentFileDropEnabledEvent>().Publish(false);
                           string fileName = OpenExperimentFunction();
                           m_eventAggregator.GetEvent<ExperimentFileDropEnabledEvent>().Publish(true);
                           if (!string.IsNullOrEmpty(fileName))
                           {
                               ExperimentFileInfo fileInfo = new ExperimentFileInfo()
                               {
                                   FullPath = fileName,
                                   Filename = Path.GetFileNameWithoutExtension(fileName),
                                   Date = File.GetLastWriteTime(fileName)
                               };

                               m_eventAggregator.GetEvent<OpenRecentExperimentEvent>().Publish(
                                   new KeyValuePair<string, ExperimentFileInfo>(m_experimentService.SelectedExperimentKey, fileInfo));
                           }
                       }
                   }
               });

            // The string returned by the delegate only decides whether to publish; the payload is
            // SelectedExperimentInfo, not the returned name, so the delegate is expected to set
            // that property.
            OpenDatabaseExperimentCommand = new RelayCommand(n =>
            {
                if (OpenDatabaseExperiment != null)
                {
                    m_eventAggregator.GetEvent<ExperimentFileDropEnabledEvent>().Publish(false);
                    string fileName = OpenDatabaseExperiment();
                    m_eventAggregator.GetEvent<ExperimentFileDropEnabledEvent>().Publish(true);
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        m_eventAggregator.GetEvent<OpenRecentExperimentEvent>().Publish(
                            new KeyValuePair<string, ExperimentFileInfo>(m_extendedExperimentService.SelectedExperimentKey, SelectedExperimentInfo));
                    }
                }
            });

            // Both help commands pass their typed Pages parameter straight to HelpProvider,
            // differing only in which control binds them.
            GettingStartedHelpCommand = new RelayCommand<Pages>(n =>
            {
                HelpProvider.SetState(n);
            });

            MEAHelpCommand = new RelayCommand<Pages>(n =>
            {
                HelpProvider.SetState(n);
            });
        }
        #endregion initialization

        #region Event Aggregator Events
        protected override void InitializeAggregateEvents()
        {
            // The filter lets only requests whose payload equals this page's Key through, so other
            // tabs' pages keep their subscriptions; the true argument keeps a strong reference to
            // the handler until it is unsubscribed.
            m_unsubsribeEventArregatorEventToken =
                m_eventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Subscribe(
                    n =>
                    {
                        UnsubscribeEventAggregatorEvents();
                    },
                    ThreadOption.UIThread, true, n => n == Key);

            // A dispose request for this page's key tears down its subscriptions the same way,
            // which also runs DisposeAction.
            m_disposeGettingStartedPanelEventToken =
                m_eventAggregator.GetEvent<DisposeGettingStartedPanelEvent>().Subscribe(
                    n =>
                    {
                        UnsubscribeEventAggregatorEvents();
                    },
                    ThreadOption.UIThread, true, n => n == Key);

            // File > New Experiment and Import from LIMS, taken by the page of the selected tab (the tab hub selects the tab it adds
            // for it before it sends the request on).
            m_addRemoveExperimentEventToken =
             m_eventAggregator.GetEvent<AddRemoveExperimentEvent>().Subscribe(
                 action =>
                 {
                     if (action == ExperimentAction.ImportFromLimsDataFile)
                     {
                         // The page switches to the LIMS import sub item. That also selects the
                         // New Experiment header and records LIMS import as the last sub page.
                         IsImportFromLimsFileSelected = true;
                     }
                     else if (action == ExperimentAction.Add)
                     {
                         // Add returns the page to the Experiment Types sub item, which also
                         // selects the New Experiment header; any other action is ignored.
                         IsExperimentTypesSelected = true;
                     }
                 },
            ThreadOption.UIThread, true, n => Key == m_experimentService.SelectedExperimentKey);
        }

        /// <summary>
        /// Base subscriptions are released first, then each token held here; DisposeAction runs
        /// even when the aggregator is null and runs again on every repeated call.
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();

            if (m_eventAggregator != null)
            {
                if (m_unsubsribeEventArregatorEventToken != null)
                {
                    m_eventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().
                        Unsubscribe(m_unsubsribeEventArregatorEventToken);
                    m_unsubsribeEventArregatorEventToken = null;
                }

                if (m_disposeGettingStartedPanelEventToken != null)
                {
                    m_eventAggregator.GetEvent<DisposeGettingStartedPanelEvent>().
                        Unsubscribe(m_disposeGettingStartedPanelEventToken);
                    m_disposeGettingStartedPanelEventToken = null;
                }

                if (m_addRemoveExperimentEventToken != null)
                {
                    m_eventAggregator.GetEvent<AddRemoveExperimentEvent>().
                        Unsubscribe(m_addRemoveExperimentEventToken);
                    m_addRemoveExperimentEventToken = null;
                }

            }

            if (DisposeAction != null)
            {
                DisposeAction();
            }
        }

        #endregion Event Aggregator Events

        #region public methods
        /// <summary>
        /// Publishes an open request keyed with this page's Key, with the display name taken from
        /// the file name without extension; nothing happens when there is no aggregator, and the
        /// name is not checked for being empty.
        /// </summary>
        public void OpenExistingExperiment(string filename)
        {
            if (m_eventAggregator == null)
            {
                return;
            }

            m_eventAggregator.GetEvent<OpenRecentExperimentEvent>().Publish(
                new KeyValuePair<string, ExperimentFileInfo>(Key,
                    new ExperimentFileInfo()
                    {
                        FullPath = filename,
                        Filename = Path.GetFileNameWithoutExtension(filename),
                        Date = File.GetLastWriteTime(filename)
                    }));
        }

        #endregion public methods

        #region Help

        /// <summary>
        /// TryParse overwrites the initial value and is case-sensitive; "SavedExperiment" selects
        /// Recent Experiments, a numeric string such as "1" is also accepted as the matching enum
        /// value, and unparsable text is ignored.
        /// </summary>
        public void UpdateSelectedView(string value)
        {
            NewExperimentMode mode = NewExperimentMode.NewExperiment;
            var success = Enum.TryParse(value, out mode);
            if (success)
            {
                UpdateSelectedView(mode);
            }
        }

        /// <summary>
        /// The current group is recorded first, so the New Experiment case can tell whether the
        /// user arrived from another header group.
        /// </summary>
        public void UpdateSelectedView(NewExperimentMode mode)
        {
            m_currentHeaderGroupPanel = mode;
            //this is a UI selection convention
            switch (mode)
            {
                case NewExperimentMode.NewExperiment:
                    //update the last sub item in the new experiments list
                    if (m_currentHeaderGroupPanel != m_lastHeaderGroupPanel)
                    {
                        if (m_lastNewExperimentNavigatedPage == NewExperimentMode.ExperimentTypes)
                        {
                            // If the flag is already true, the setter returns early and raises no
                            // notification.
                            IsExperimentTypesSelected = true;
                        }
                        else if (m_lastNewExperimentNavigatedPage == NewExperimentMode.MyTemplates)
                        {
                            IsMyTemplatesSelected = true;
                        }
                        else if (m_lastNewExperimentNavigatedPage == NewExperimentMode.AdvancedDesign)
                        {
                            IsAdvancedDesignSelected = true;
                        }
                        else if (m_lastNewExperimentNavigatedPage == NewExperimentMode.RecentlyOpened)
                        {
                            IsRecentExperimentsSelected = true;
                        }
                        else if (m_lastNewExperimentNavigatedPage == NewExperimentMode.ImportFromLimsFile)
                        {
                            IsImportFromLimsFileSelected = true;
                        }
                    }

                    break;

                case NewExperimentMode.SavedExperiment:
                    // The Recent Experiments setter also writes m_lastHeaderGroupPanel, which the
                    // last line of this method then sets to the same value.
                    IsRecentExperimentsSelected = true;
                    break;

                case NewExperimentMode.NewProject:
                    IsMEASelected = true;
                    break;

                // Only the recorded header groups change for this mode; no selection flag is
                // touched.
                case NewExperimentMode.MultipleExperimentAnalysis:
                    break;

            }
            // Recording the group here is what makes the next New Experiment call restore the sub
            // page only after a different group was shown.
            m_lastHeaderGroupPanel = mode;
        }

        /// <summary>
        /// Reads the MEA flag at call time, so the help page follows the selection that held when
        /// the view became visible.
        /// </summary>
        private void UpdateHelpProviderState()
        {
            if (IsMEASelected)
            {
                HelpProvider.SetState(Pages.GettingStartedMEAPage);
            }
            else
            {
                HelpProvider.SetState(Pages.GettingStarted);
            }
        }

        #endregion helps
    }
}
