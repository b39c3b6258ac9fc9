/*
 * Lets the user pick, edit, save and delete named report presets, and turns the chosen one into a
 * PDF or PowerPoint report for the experiment identified by Key. LoadConfigurations puts an
 * unsaved Default preset first, then adds the stored presets of the current protocol type from
 * IUserConfigStorage. Selecting a preset through SelectedReportSetting rebuilds PageDataCollection
 * from defaults, overlays the preset's page checks, order and columns, and publishes header
 * visibility events to the report viewer. Edits to pages or preset flags set
 * IsCofigurationModified, and switching presets prompts to save unless m_isInternal was set just
 * before. Plot page visibility comes from the shared m_plotVisibilityState list, and
 * m_isRefreshNeeded makes the next section-loaded event rebuild the page list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Module.Reports.Events;
using Agilent.AriaMx.Module.Reports.Models;
using Agilent.AriaMx.Module.Reports.ViewModels;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.UndoRedo;
using Agilent.AriaMx.Module.Reports.Enum;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Storage;
using Agilent.AriaMx.Localization;
using Microsoft.Practices.ServiceLocation;

namespace Agilent.AriaMx.Module.Reports
{
    /// <summary>
    /// View model for configuring and generating reports.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ReportConfigurationViewModel : ResultPageViewModelBase
    {
        #region Private Members

        /// <summary>
        /// Key of the application setting read by IsESignatureEnabled; its value is parsed as a
        /// boolean, and a missing or unparsable value counts as false.
        /// </summary>
        private const string ENABLE_SIGNATURE = "EnableSignature";

        /// <summary>
        /// The command to generate a Report
        /// </summary>
        private ICommand m_generateReportCommand; 

        /// <summary>
        /// The command to open the edit dialog.
        /// </summary>
        private ICommand m_openEditDialogCommand;

        /// <summary>
        /// The command to add a new preference
        /// </summary>        
        private ICommand m_addNewConfigurationCommand;

        /// <summary>
        /// The command to save the preference
        /// </summary>
        private ICommand m_saveConfiguration;       

        /// <summary>
        /// The command to save as a preference
        /// </summary>
        private ICommand m_saveAsConfiguration;

        /// <summary>
        /// The command to delete a preference
        /// </summary>
        private ICommand m_deleteConfiguration;

        /// <summary>
        /// Protocol type of the current plate run, set in
        /// PostUpdateForNewMultiPlateRunScreenSetModel. Only presets with this protocol type are
        /// shown in ReportSettingCollection, while ReportConfiguration keeps presets of every
        /// protocol type.
        /// </summary>
        private ProtocolType m_currentProtocolType;

        /// <summary>
        /// The selected preference
        /// </summary>
        private ReportSetting m_selectedReportSetting;

        /// <summary>
        /// The collection of pages data.
        /// </summary>
        private ObservableCollection<PageData> m_pageDataCollection;

        /// <summary>
        /// The collection of preferences.
        /// </summary>
        private ObservableCollection<ReportSetting> m_reportSettingCollection;

        /// <summary>
        /// The event token for the Report section load event.
        /// </summary>
        private SubscriptionToken m_reportSectionLoadedSection;

        /// <summary>
        /// The event token for the page index change event.
        /// </summary>
        private SubscriptionToken m_indexChangeEventToken;

        /// <summary>
        /// Boolean value indicates whether is refresh needed
        /// </summary>
        private bool m_isRefreshNeeded = true;

        /// <summary>
        /// Worker thread to load preferences
        /// </summary>
        private BackgroundWorker m_loadConfigurationtWorker;

        /// <summary>
        /// The event token for the experiment run stop event.
        /// </summary>
        private SubscriptionToken m_experimentRunStopEventToken;

        /// <summary>
        /// The event token for the selected well type changed event.
        /// </summary>
        private SubscriptionToken m_selectedWellTypeChangedToken;

        /// <summary>
        /// The Plot state collection
        /// </summary>
        private List<PlotVisibilityState> m_plotVisibilityState;

        /// <summary>
        /// Boolean value indicates whether configuration is modified
        /// </summary>
        private bool m_IsCofigurationModified;

        /// <summary>
        /// Reads and writes the persisted ReportConfiguration; each save or delete loads the stored
        /// copy first and writes the whole configuration back.
        /// </summary>
        private IUserConfigStorage m_userConfigManager;

        /// <summary>
        /// Resolved once at construction; its DatabaseInfo.Host is printed in reports in compliance
        /// mode.
        /// </summary>
        private IAccessControlService m_accessControlService = ServiceLocator.Current.GetInstance<IAccessControlService>();
        /// <summary>
        /// Token for UnsubscribeEventHandlersEvent, whose handler detaches the worker and the
        /// analysis handler but leaves the aggregator subscriptions in place.
        /// </summary>
        private SubscriptionToken m_unsubscribeEventHandlersToken;
        /// <summary>
        /// When true, the next SelectedReportSetting assignment skips the save prompt for the
        /// outgoing preset; the setter clears it again, but only when a preset was selected before.
        /// </summary>
        private bool m_isInternal = false;
        /// <summary>
        /// Instrument error page kept across preset changes so its check state survives a switch;
        /// SetCurrentSetting skips it, so it never reaches a stored preset.
        /// </summary>
        private PageData m_instrumentErrorPageData = null;

        #endregion

        #region Events / Delegates

        #endregion        

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="eventAggregator"></param>
        /// <param name="service"></param>
        /// <param name="container"></param>
        /// <param name="userConfigStorage"></param>
        [ImportingConstructor]
        public ReportConfigurationViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container, IUserConfigStorage userConfigStorage) : base(eventAggregator, service, container)
        {            
            // All collections are created here so the setter and event handlers can use them
            // without null checks until Cleanup sets them to null.
            ReportConfiguration = new ReportConfiguration();
            ReportSettingCollection = new ObservableCollection<ReportSetting>();
            PageDataCollection = new ObservableCollection<PageData>();
            m_plotVisibilityState = new List<PlotVisibilityState>();
            m_userConfigManager = userConfigStorage;

            //Add the plot details
            m_plotVisibilityState.Add(new PlotVisibilityState { PageType = PageType.AmplificationPlots });
            // One entry per plot page type, matching the seven cases IsPageSupported looks up.
            // This same list is the payload of GetPlotsVisibilityEvent, so the Visibility values
            // read later are whatever the handlers of that event leave in it.
            m_plotVisibilityState.Add(new PlotVisibilityState { PageType = PageType.MeltDifferentialPlots });
            m_plotVisibilityState.Add(new PlotVisibilityState { PageType = PageType.MeltRawDerivativePlots });
            m_plotVisibilityState.Add(new PlotVisibilityState { PageType = PageType.EndpointPlots });
            m_plotVisibilityState.Add(new PlotVisibilityState { PageType = PageType.RelativeQuantityPlots });
            m_plotVisibilityState.Add(new PlotVisibilityState { PageType = PageType.AllelePlots });
            m_plotVisibilityState.Add(new PlotVisibilityState { PageType = PageType.PopulationDistribution });
        }

        #endregion

        #region Properties
        
        /// <summary>
        /// Experiemnt name Header as Experiemnt / Project
        /// </summary>
        public string ExperimentNameHeader
        {
            // Project (multi-experiment) reports label this field as the project name, single runs
            // as the experiment name.
            get
            {
                if (IsMultipleExperimentsType)
                {
                    return LocalizationManager.ProjectName;
                }
                else
                {
                    return LocalizationManager.ExperimentName;
                }
            }
        }

        /// <summary>
        /// Run date header as Run Date / Analysis Date
        /// </summary>
        public string RunDateHeader
        {
            // Project reports show the analysis date, single runs the run date.
            get
            {
                if (IsMultipleExperimentsType)
                {
                    return LocalizationManager.AnalysisDate;
                }
                else
                {
                    return LocalizationManager.RunDate;
                }
            }
        }

        /// <summary>
        /// Instrument name Header
        /// </summary>
        public string InstrumentNameHeader
        {
            get
            {
                return LocalizationManager.InstrumentName;
            }
        }

        /// <summary>
        /// Instrument type Header
        /// </summary>
        public string InstrumentTypeHeader
        {
            get
            {
                return LocalizationManager.InstrumentType;
            }
        }

        /// <summary>
        /// Database Host Header
        /// </summary>
        public string DatabaseHostHeader
        {
            get
            {
                return LocalizationManager.DatabaseHost;
            }
        }

        /// <summary>
        /// Boolean value indicates the visibility of the experiment Type control
        /// </summary>
        public bool IsExperimentTypeVisible
        {
            get
            {
                // Experiment type applies only to single-experiment reports.
                return !IsMultipleExperimentsType;
            }
        }

        /// <summary>
        /// Database host is offered only in compliance mode; InComplianceMode is compared with
        /// true, so any other value hides it.
        /// </summary>
        public bool IsDatabaseHostVisible
        {
            get
            {
                return ApplicationConfigurations.InComplianceMode == true;
            }
        }

        /// <summary>
        /// The instance of UserCurrentSettings.
        /// </summary>
        public bool UserCurrentSettings { get; set; }

        /// <summary>
        /// Set by the view: shows the save prompt for the named preset and returns true when the
        /// user chooses to save.
        /// </summary>
        public Func<string, bool> SaveConfirmation { get; set; }

        /// <summary>
        /// Set by the view: asks whether to delete the named preset; a false answer or an unset
        /// delegate cancels DeleteReportSetting.
        /// </summary>
        public Func<string, bool> GetDeleteConfirmation { get; set; }

        /// <summary>
        /// Set by the view: receives the names already in use (Default first) and whether the call
        /// comes from Add New, and returns the chosen name; null or empty cancels.
        /// </summary>
        public Func<List<string>, bool, string> GetPreferenceName { get; set; }

        /// <summary>
        /// Set by the view: receives a suggested name and returns the target file path; null or
        /// empty cancels PDF generation.
        /// </summary>
        public Func<string, string> GetFileName { get; set; }

        /// <summary>
        /// Set by the view: checks the current user's details for the e-signature step; false stops
        /// report generation.
        /// </summary>
        public Func<UserDetails, bool> ValidateUser { get; set; }

        /// <summary>
        /// Represent the collection of page dataCollection. 
        /// </summary>
        public ObservableCollection<PageData> PageDataCollection
        {
            get
            {
                return m_pageDataCollection;
            }
            set
            {
                // Assigning the same collection is ignored so no change notification fires; the
                // command and collection setters below follow the same pattern.
                if (m_pageDataCollection == value)
                {
                    return;
                }

                m_pageDataCollection = value;
                RaisePropertyChanged(() => PageDataCollection);
            }
        }

        /// <summary>
        /// Represent the collection of preferences.
        /// </summary>
        public ObservableCollection<ReportSetting> ReportSettingCollection
        {
            get
            {
                return m_reportSettingCollection;
            }
            set
            {
                if (m_reportSettingCollection == value)
                {
                    return;
                }
                
                m_reportSettingCollection = value;
                RaisePropertyChanged(() => ReportSettingCollection);
            }
        }

        /// <summary>
        /// Represent the reportt preferences class.
        /// </summary>
        public ReportConfiguration ReportConfiguration { get; set; }

        /// <summary>
        /// Represent boolean value of the whether current configuration changed or not. 
        /// </summary>
        public bool IsCofigurationModified
        {
            get
            {
                // Always false while the Default preset is selected, so SaveConfiguration stays
                // disabled and no save prompt appears for Default.
                return (m_IsCofigurationModified && (SelectedReportSetting != null && SelectedReportSetting.Name != LocalizationManager.Default));
            }
            set
            {
                // Changes are ignored while Default is selected; the backing flag then keeps its
                // last value, which the getter hides.
                if (m_IsCofigurationModified == value || (SelectedReportSetting != null && SelectedReportSetting.Name == LocalizationManager.Default))
                {
                    return;
                }

                m_IsCofigurationModified = value;
                RaisePropertyChanged(() => IsCofigurationModified);
            }
        }

        /// <summary>
        /// Represent the selected page preference.
        /// </summary>
        public ReportSetting SelectedReportSetting
        {
            get
            {
                return m_selectedReportSetting;
            }
            set
            {
                // The outgoing preset is handled first: offer to save its edits, detach its
                // handler and uncheck its pages.
                if (m_selectedReportSetting != null)
                {
                    if (!m_isInternal)
                    {
                        // The save prompt runs only for user-driven switches; code paths that
                        // replace the selection themselves set m_isInternal first.
                        ValidateAndSaveConfiguration();
                    }
                    m_isInternal = false;

                    m_selectedReportSetting.PropertyChanged -= SelectedReportSetting_PropertyChanged;

                    // The instrument error page is shared across presets, so its check state is
                    // captured before the loop unchecks every page and restored afterwards.
                    bool isEnabled = false;
                    if(m_instrumentErrorPageData != null)
                    {
                        isEnabled = m_instrumentErrorPageData.IsChecked;
                    }

                    foreach (var pageData in PageDataCollection)
                    {
                        // The handler is detached before unchecking so this cleanup does not mark
                        // the configuration as modified; the publish tells the items panel the
                        // page is now unselected.
                        pageData.PropertyChanged -= PageData_PropertyChanged;
                        pageData.IsChecked = false;
                        PublishItemsPanelSelectionEvent(pageData);
                    }

                    if(m_instrumentErrorPageData != null)
                        m_instrumentErrorPageData.IsChecked = isEnabled;
                    
                }

                // Pages of the old preset are dropped even when the new value is null, which
                // leaves PageDataCollection empty.
                PageDataCollection.Clear();
                
                m_selectedReportSetting = value;

                if (m_selectedReportSetting == null)
                {
                    return;
                }

                m_selectedReportSetting.PropertyChanged += SelectedReportSetting_PropertyChanged;

                // Each selection starts from fresh default pages, all checked and numbered in
                // default order; the preset only overlays them.
                ObservableCollection<PageData> pageDataCollection = GetDefaultPageDataCollection();

                // Only single-experiment reports get an instrument error page, and only when the
                // first plate's experiment has entries in ErrorList.
                if(!IsMultipleExperimentsType && HasInstrumentError())
                {
                    if (m_instrumentErrorPageData == null)
                        m_instrumentErrorPageData = new PageData { PageType = PageType.InstrumentError, IsChecked = true };

                    // Placed after the last default page: with default indices 0 to 13 it gets 14.
                    // The default list always holds at least the cover page, so Max has a value.
                    m_instrumentErrorPageData.PageIndex = pageDataCollection.Max(page => page.PageIndex)+1;

                    pageDataCollection.Add(m_instrumentErrorPageData);
                }

                foreach (var pageData in pageDataCollection)
                {
                    // Pages the current analysis cannot show are skipped; with no analysis results
                    // IsPageSupported is false for every type, so nothing is synced or shown.
                    if (IsPageSupported(pageData.PageType))
                    {
                        //This loop synchronizes the settings from the stored preference.
                        foreach (var settingData in
                                    m_selectedReportSetting.PageDataCollection.Where(
                                        data => data.PageType == pageData.PageType))
                        {
                            pageData.IsChecked = settingData.IsChecked;

                            // Columns of a user preset are merged by ColumnIndex: matching columns
                            // take the stored check state, and columns the page lacks are cloned
                            // and appended.
                            if (m_selectedReportSetting.Name != LocalizationManager.Default)
                            {
                                foreach (var updatedCol in settingData.ColumnConfigInfoCollection)
                                {
                                    var col = pageData.ColumnConfigInfoCollection.Where(c => c.ColumnIndex == updatedCol.ColumnIndex).FirstOrDefault();
                                    if (col == null)
                                    {
                                        col = updatedCol.Clone() as ColumnConfigInfo;
                                        pageData.ColumnConfigInfoCollection.Add(col);
                                    }
                                    else
                                    {
                                        col.IsChecked = updatedCol.IsChecked;
                                        if (col.ColumnIndex != updatedCol.ColumnIndex)
                                        {
                                            col.ColumnIndex = updatedCol.ColumnIndex;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // For the Default preset, the setting's columns are replaced by
                                // those of the Default entry in ReportSettingCollection for the
                                // same page type instead of being merged into the page.
                                settingData.ColumnConfigInfoCollection = ReportSettingCollection.Where(rsc => rsc.Name.Equals(LocalizationManager.Default)).FirstOrDefault().PageDataCollection.Where(pdc => pdc.PageType == pageData.PageType).FirstOrDefault().ColumnConfigInfoCollection;
                            }
                            
                            // Stored page order is applied only when the preset lists exactly as
                            // many pages as the fresh list. Example: a preset saved with 12 pages
                            // against 13 fresh pages leaves every page at its default index.
                            if(pageDataCollection.Count == m_selectedReportSetting.PageDataCollection.Count)
                                pageData.PageIndex = settingData.PageIndex;
                        }
                    }
                }

                //Sort the collection based on the index and add them to the observable collection.
                foreach (var pageData in pageDataCollection.OrderBy(p => p.PageIndex))
                {
                    // Unsupported pages are left out, so PageDataCollection can be shorter than
                    // the default list and its PageIndex values can have gaps.
                    if (IsPageSupported(pageData.PageType))
                    {
                        //This publish event enables the item in the items panel based on the check box inside the page collection.
                        PublishItemsPanelSelectionEvent(pageData);

                        // Handlers attach only after the preset has been applied, so the overlay
                        // itself does not set IsCofigurationModified.
                        pageData.PropertyChanged += PageData_PropertyChanged;

                        PageDataCollection.Add(pageData);
                    }
                }

                // Only the temporary list is cleared; its PageData objects now live in
                // PageDataCollection.
                pageDataCollection.Clear();
                pageDataCollection = null;

                // Header and footer visibility events are re-published so the report viewer
                // reflects the newly selected preset.
                PublishExperimentNameVisiblityChangeEvent(m_selectedReportSetting.HasExperimentName);

                PublishExperimentTypeVisiblityChangeEvent(m_selectedReportSetting.HasExperimentType);

                PublishRunDateVisiblityChangeEvent(m_selectedReportSetting.HasRunDate);

                PublishPageNumberVisiblityChangeEvent(m_selectedReportSetting.HasPageNumber);

                PublishShowAnalysisSettingEvent(m_selectedReportSetting.ShowAnalysisSetting);

                PublishReportSaveTypeChangedEvent(m_selectedReportSetting.ReportSaveType);

                PublishInstrumentNameVisibilityChangeEvent(m_selectedReportSetting.HasInstrumentName);

                PublishInstrumentTypeVisibilityChangeEvent(m_selectedReportSetting.HasInstrumentType);

                // The database host event is sent only in compliance mode, matching
                // IsDatabaseHostVisible.
                if(ApplicationConfigurations.InComplianceMode == true)
                {
                    PublishDatabaseHostVisibilityChangeEvent(m_selectedReportSetting.HasDatabaseHost);
                }

                RaisePropertyChanged(() => SelectedReportSetting);
                // Raised because the modified flag's getter depends on which preset is selected.
                RaisePropertyChanged(() => IsCofigurationModified);

                // Brings the report preview back to the cover page after every selection.
                PublishScrollToCoverPageEvent();

            }
        }

        /// <summary>
        /// The command to open the edit dialog.
        /// </summary>
        public ICommand OpenEditDialogCommand
        {
            get
            {
                return m_openEditDialogCommand;
            }
            set
            {
                if (m_openEditDialogCommand == value)
                {
                    return;
                }

                m_openEditDialogCommand = value;
                RaisePropertyChanged(() => OpenEditDialogCommand);
            }
        }

        /// <summary>
        /// The command to add a new preference
        /// </summary>
        public ICommand AddNewConfigurationCommand
        {
            get
            {
                return m_addNewConfigurationCommand;
            }
            set
            {
                if (m_addNewConfigurationCommand == value)
                {
                    return;
                }
                
                m_addNewConfigurationCommand = value;
                RaisePropertyChanged(() => AddNewConfigurationCommand);
            }
        }

        /// <summary>
        /// The command to save the preference
        /// </summary>
        public ICommand SaveConfiguration
        {
            get
            {
                return m_saveConfiguration;
            }
            set
            {
                if (m_saveConfiguration == value)
                {
                    return;
                }
                
                m_saveConfiguration = value;
                RaisePropertyChanged(() => SaveConfiguration);
            }
        }

        /// <summary>
        /// The command to save as a preference
        /// </summary>
        public ICommand SaveAsConfiguration
        {
            get
            {
                return m_saveAsConfiguration;
            }
            set
            {
                if (m_saveAsConfiguration == value)
                {
                    return;
                }
                
                m_saveAsConfiguration = value;
                RaisePropertyChanged(() => SaveAsConfiguration);
            }
        }

        /// <summary>
        /// The command to delete a preference
        /// </summary>
        public ICommand DeleteConfiguration
        {
            get
            {
                return m_deleteConfiguration;
            }
            set
            {
                if (m_deleteConfiguration == value)
                {
                    return;
                }
                
                m_deleteConfiguration = value;
                RaisePropertyChanged(() => DeleteConfiguration);
            }
        }

        /// <summary>
        /// The command to generate a Report
        /// </summary>
        public ICommand GenerateReportCommand
        {
            get
            {
                return m_generateReportCommand;
            }
            set
            {
                if (m_generateReportCommand == value)
                {
                    return;
                }

                m_generateReportCommand = value;
                RaisePropertyChanged(() => GenerateReportCommand);
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Delegate to handle the event of property change in the page data.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PageData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Handles changes on pages in PageDataCollection; the handler is attached only while a
            // page is in that list.
            var pageData = sender as PageData;
            if (pageData == null)
            {
                return;
            }

            // Only check-state changes are forwarded to the items panel, but any property change
            // counts as an edit below.
            if (e.PropertyName == "IsChecked")
            {
                PublishItemsPanelSelectionEvent(pageData);
            }

            // The instrument error page is never saved into presets, so toggling it does not mark
            // the preset as modified.
            if (pageData.PageType != PageType.InstrumentError)
                IsCofigurationModified = true;
        }

        /// <summary>
        /// Delegate to handle the event of property change in the Report setting class.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectedReportSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on the selected preset counts as an edit, including properties
            // that have no viewer event below.
            IsCofigurationModified = true;

            /*
             * These checks will publish the events to the Report viewer if any change in the value
             * of the respective properties in ReportSetting class
             */

            if (e.PropertyName == "HasExperimentName")
            {
                PublishExperimentNameVisiblityChangeEvent(m_selectedReportSetting.HasExperimentName);
            }

            if (e.PropertyName == "HasExperimentType")
            {
                PublishExperimentTypeVisiblityChangeEvent(m_selectedReportSetting.HasExperimentType);
            }

            if (e.PropertyName == "HasRunDate")
            {
                PublishRunDateVisiblityChangeEvent(m_selectedReportSetting.HasRunDate);
            }

            if (e.PropertyName == "HasPageNumber")
            {
                PublishPageNumberVisiblityChangeEvent(m_selectedReportSetting.HasPageNumber);
            }

            if (e.PropertyName == "ShowAnalysisSetting")
            {
                PublishShowAnalysisSettingEvent(m_selectedReportSetting.ShowAnalysisSetting);
            }

            if (e.PropertyName == "ReportSaveType")
            {
                PublishReportSaveTypeChangedEvent(m_selectedReportSetting.ReportSaveType);
            }

            if (e.PropertyName == "HasInstrumentName")
            {
                PublishInstrumentNameVisibilityChangeEvent(m_selectedReportSetting.HasInstrumentName);
            }

            if (e.PropertyName == "HasInstrumentType")
            {
                PublishInstrumentTypeVisibilityChangeEvent(m_selectedReportSetting.HasInstrumentType);
            }

            if (e.PropertyName == "HasDatabaseHost")
            {
                PublishDatabaseHostVisibilityChangeEvent(m_selectedReportSetting.HasDatabaseHost);
            }
        }

        /// <summary>
        /// Delegate to handle the event triggered by analysis Model
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PlateAnalysis_AnalysisResultChanged(object sender, PlateAnalysisEventArgs e)
        {
            // The refresh is deferred: the page list is rebuilt on the next
            // GenerateReportSectionLoadedEvent for this Key.
            m_isRefreshNeeded = true;
        }

        /// <summary>
        /// Delegate to handle the event after thread execution
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LoadConfigurationWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //Load the saved profile or the default settings
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // LoadConfigurations changes bound collections, so it is queued on the UI
                // dispatcher instead of running on the thread that raised the completion.
                LoadConfigurations();
            }));
        }

        #endregion

        #region Base Class Methods

        /// <summary>
        /// Event aggregator Events will be initialized here
        /// </summary>
        protected override void InitializeAggregateEvents()
        {
            // Each subscription below keeps its subscriber alive and filters by this view model's
            // Key; the tokens are released in UnsubscribeEventAggregatorEvents.
            base.InitializeAggregateEvents();
            // Moves each page of the given type to the new index and renumbers the pages after it.
            // Example: with pages at 0 to 6, moving the page at 5 to 2 removes it, inserts it at
            // position 2, and positions 3 to 6 get PageIndex 3 to 6; pages before position 2 keep
            // their indices.
            m_indexChangeEventToken = m_eventAggregator.GetEvent<PageIndexChangedEvent>().Subscribe(
                n =>
                {
                    var settings = PageDataCollection;
                    var pagedatas = settings.Where(setting => setting.PageType == n.Value.Key).ToList();

                    for (int i = 0; i < pagedatas.Count; i++)
                    {
                        PageData pagedata = pagedatas[i];
                        PageDataCollection.Remove(pagedata);
                        pagedata.PageIndex = n.Value.Value;
                        // Insert uses the new PageIndex as a list position, so the index must not
                        // exceed the count after removal.
                        PageDataCollection.Insert(pagedata.PageIndex, pagedata);

                        var index = PageDataCollection.IndexOf(pagedata);
                        if (index != -1)
                        {
                            for (int j = index + 1; j < PageDataCollection.Count; j++)
                            {
                                PageDataCollection[j].PageIndex = j;
                            }
                        }
                    }
                    // Notifies on SelectedReportSetting so bindings re-evaluate after the reorder;
                    // the setter itself is not run.
                    RaisePropertyChanged(() => SelectedReportSetting);
                },
                ThreadOption.PublisherThread,
                true,
                n => n.Key == Key && SelectedReportSetting != null);

            // Rebuilds the page list when the report section loads and a refresh has been flagged
            // by an analysis result change, a well type change or a new plate model.
            m_reportSectionLoadedSection = m_eventAggregator.GetEvent<GenerateReportSectionLoadedEvent>().Subscribe(
                n =>
                {
                    if (m_isRefreshNeeded)
                    {
                        // Plot visibility is refreshed before the rebuild so IsPageSupported sees
                        // the current plots.
                        m_eventAggregator.GetEvent<GetPlotsVisibilityEvent>().Publish(new KeyValuePair<String, List<PlotVisibilityState>>(Key, m_plotVisibilityState));
                        List<PageData> pageCollection = null;

                        // The preset is looked up by name in the displayed list and its pages are
                        // cloned before the rebuild, so this snapshot is not changed by the reset
                        // inside the setter.
                        var preference = ReportSettingCollection.Where(rsc => rsc.Name.Equals(SelectedReportSetting.Name)).FirstOrDefault();

                        if(preference.PageDataCollection != null)
                        {
                            pageCollection = new List<PageData>();
                            foreach (var pageData in preference.PageDataCollection)
                            {
                                pageCollection.Add((PageData)pageData.Clone());
                            }
                        }

                        m_isInternal = true;
                        // Reassigning the same preset with m_isInternal set rebuilds
                        // PageDataCollection without a save prompt.
                        SelectedReportSetting = SelectedReportSetting;

                        if(pageCollection != null)
                        {
                            foreach (var pageData in pageCollection)
                            {
                                var item = PageDataCollection.Where(data => data.PageType == pageData.PageType).FirstOrDefault();
                                if (item != null)
                                {
                                    // Restores check state and columns from the snapshot; these
                                    // changes fire PageData_PropertyChanged, so the modified flag
                                    // is cleared right after.
                                    item.IsChecked = pageData.IsChecked;
                                    item.ColumnConfigInfoCollection = pageData.ColumnConfigInfoCollection;
                                    this.RaisePropertyChanged("PageData");
                                }
                                
                                IsCofigurationModified = false;
                            }
                        }                        
                        // Cleared even when no snapshot was taken, so later section loads skip the
                        // rebuild until another change flags it again.
                        m_isRefreshNeeded = false;
                    }

                    // Raised on every section load, with or without a rebuild, because the value
                    // depends on IsMultipleExperimentsType.
                    RaisePropertyChanged(() => IsExperimentTypeVisible);
                },
                ThreadOption.UIThread,
                true,
                n => n == Key);

            // A stopped or aborted run reloads the presets through the worker; other run states
            // are ignored.
            m_experimentRunStopEventToken = m_eventAggregator.GetEvent<ExperimentRunStopEvent>().Subscribe(
                n =>
                {
                    if (n.Value == PlateRunState.Stopped || n.Value == PlateRunState.Aborted)
                    {
                        // The worker is created lazily and reused; UnsubscribeEvents disposes it
                        // and sets the field to null, after which it is recreated here.
                        if (m_loadConfigurationtWorker == null)
                        {
                            m_loadConfigurationtWorker = new BackgroundWorker();
                            m_loadConfigurationtWorker.WorkerSupportsCancellation = true;
                            m_loadConfigurationtWorker.RunWorkerCompleted += LoadConfigurationWorker_RunWorkerCompleted;
                        }

                        // A reload already in progress is not restarted, so overlapping stop
                        // events cause a single reload.
                        if (!m_loadConfigurationtWorker.IsBusy)
                        {
                            m_loadConfigurationtWorker.RunWorkerAsync();
                        }
                    }
                },
                ThreadOption.UIThread,
                true,
                n => n.Key == Key);

            // A well type change only marks the page list stale; the rebuild waits for the next
            // section load.
            m_selectedWellTypeChangedToken = m_eventAggregator.GetEvent<SelectedWellTypeChangedEvent>().Subscribe(
                n =>
                {
                    m_isRefreshNeeded = true;
                },
                ThreadOption.UIThread,
                true,
                n => n.Key == Key);

            // Handled on the publisher thread so the worker and analysis handler are detached
            // before Publish returns.
            m_unsubscribeEventHandlersToken = m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Subscribe(
                n =>
                {
                    UnsubscribeEvents();
                },
                ThreadOption.PublisherThread,
                true,
                n => n == Key);
        }

        /// <summary>
        /// Event aggregator events will be unsubscribed here
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            // Detaches the worker and analysis handler, then releases each event token; each token
            // is set to null, so a second call skips it.
            base.UnsubscribeEventAggregatorEvents();
            UnsubscribeEvents();

            if (m_indexChangeEventToken != null)
            {
                m_eventAggregator.GetEvent<PageIndexChangedEvent>().Unsubscribe(m_indexChangeEventToken);
                m_indexChangeEventToken = null;
            }
            if (m_experimentRunStopEventToken != null)
            {
                m_eventAggregator.GetEvent<ExperimentRunStopEvent>().Unsubscribe(m_experimentRunStopEventToken);
                m_experimentRunStopEventToken = null;
            }
            if (m_selectedWellTypeChangedToken != null)
            {
                m_eventAggregator.GetEvent<SelectedWellTypeChangedEvent>().Unsubscribe(m_selectedWellTypeChangedToken);
                m_selectedWellTypeChangedToken = null;
            }
            if (m_unsubscribeEventHandlersToken != null)
            {
                m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Unsubscribe(m_unsubscribeEventHandlersToken);
                m_unsubscribeEventHandlersToken = null;
            }
            if (m_reportSectionLoadedSection != null)
            {
                m_eventAggregator.GetEvent<GenerateReportSectionLoadedEvent>().Unsubscribe(m_reportSectionLoadedSection);
                m_reportSectionLoadedSection = null;
            }
        }

        /// <summary>
        /// Detaches from the outgoing plate model's analysis before the base class swaps models.
        /// </summary>
        protected override void PreUpdateForNewMultiPlateRunScreenSetModel()
        {
            base.PreUpdateForNewMultiPlateRunScreenSetModel();
            UnsubscribeEvents();
        }

        protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
            // Called again so the analysis handler is never attached twice to the same analysis.
            UnsubscribeEvents();
            // The new model's page list must be rebuilt on the next section load.
            m_isRefreshNeeded = true;
            if (m_multiPlateRunScreenSetModel != null)
            {
                if (m_plateRunScreenSetModel != null)
                {
                    m_currentProtocolType = m_plateRunScreenSetModel.CurrentProtocolType;
                }
                // Any new analysis result marks the page list stale.
                if (m_multiPlateRunScreenSetModel.AnalysisModel != null && m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null)
                {
                    m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResultChanged += new EventHandler<PlateAnalysisEventArgs>(PlateAnalysis_AnalysisResultChanged);
                }
                
                if (m_loadConfigurationtWorker == null)
                {
                    m_loadConfigurationtWorker = new BackgroundWorker();
                    m_loadConfigurationtWorker.WorkerSupportsCancellation = true;
                    m_loadConfigurationtWorker.RunWorkerCompleted += LoadConfigurationWorker_RunWorkerCompleted;
                }

                // Only RunWorkerCompleted is attached to this private worker, so running it queues
                // LoadConfigurations on the dispatcher once it completes.
                if (!m_loadConfigurationtWorker.IsBusy)
                {
                    m_loadConfigurationtWorker.RunWorkerAsync();
                }

            }
        }

        protected override void InitializeCommands()
        {
            base.InitializeCommands();
            // Offers to save pending edits, asks for a name and adds a preset built from the
            // current pages when UserCurrentSettings is set, or from defaults otherwise; an empty
            // name cancels.
            AddNewConfigurationCommand = new RelayCommand(
                (param) =>
                {
                    //This is to save or discard the current preference if user made modification.
                    ValidateAndSaveConfiguration();

                    //Fetch the preference name from the user

                    var preferenceName = GetPreferenceNameFromUser(true);

                    if (string.IsNullOrEmpty(preferenceName))
                    {
                        return;
                    }

                    AddNewConfiguration(preferenceName, true);

                },
                (param) =>
                {
                    return true;
                });
           
            // Enabled only while a non-Default preset has unsaved edits.
            SaveConfiguration = new RelayCommand(
                (param) =>
                {
                    SaveConfigurations();
                },
                (param) =>
                {
                    return IsCofigurationModified;
                });

            // Save As copies the selected preset under a new name, so it works from Default as
            // well.
            SaveAsConfiguration = new RelayCommand(
                (param) =>
                {
                    var preferenceName = GetPreferenceNameFromUser(false);
                    if (string.IsNullOrEmpty(preferenceName))
                    {
                        return;
                    }
                    SaveAsReportConfiguration(preferenceName);
                },
                (param) =>
                {
                    return true;
                });

            // Default can never be deleted; DeleteReportSetting also refuses the first list entry.
            DeleteConfiguration = new RelayCommand(
                (param) =>
                {
                    DeleteReportSetting(SelectedReportSetting);
                },
                (param) =>
                {
                    return SelectedReportSetting != null && SelectedReportSetting.Name != LocalizationManager.Default;
                });

            // param is the page type name as text; System.Enum.Parse throws for a name that is not
            // a PageType.
            OpenEditDialogCommand = new RelayCommand(
                (param) =>
                {
                    if (param == null) { return; }

                    var pageType = (PageType)System.Enum.Parse(typeof(PageType), param.ToString());
                    var pageData = PageDataCollection.Where(p => p.PageType == pageType).FirstOrDefault();

                    // In the default page list only the cover page, tabular results, project notes
                    // and, for single experiments, experiment notes are editable.
                    if (pageData != null && pageData.IsEditable)
                    {
                        // The page data goes out first, then the request to open the dialog for
                        // that page type.
                        m_eventAggregator.GetEvent<OutputColumnSettingDialogEvent>().Publish(new KeyValuePair<string, KeyValuePair<ResultsModule, PageData>>(Key, new KeyValuePair<ResultsModule, PageData>(ResultsModule.ReportGeneration, pageData)));
                        m_eventAggregator.GetEvent<OpenEditDialogEvent>().Publish(new KeyValuePair<string, KeyValuePair<ResultsModule, PageType>>(Key, new KeyValuePair<ResultsModule, PageType>(ResultsModule.ReportGeneration, pageType)));
                    }
                    
                });

            // Generates the report for the selected preset: in compliance mode pending experiment
            // edits are saved first, then the e-signature check runs, then the save type picks PDF
            // or PowerPoint.
            GenerateReportCommand = new RelayCommand(
                (param) =>
                {
                    if (m_selectedReportSetting == null)
                    {
                        return;
                    }

                    if(ApplicationConfigurations.InComplianceMode == true && IsMultipleExperimentsType == false)
                    {
                        // Unsaved edits are detected through the undo/redo managers of the
                        // selected experiment; if any reports IsChanged, a save is requested.
                        Dictionary<string, IActionManager> undoRedoManagers = m_experimentService.GetUndoRedoManagers(m_experimentService.SelectedExperimentKey);
                        if (undoRedoManagers != null)
                        {
                            bool isChanged = undoRedoManagers.Any(n => n.Value.IsChanged);
                            if (isChanged == true)
                            {
                                // The bool tells the save handler whether this experiment already
                                // has a saved id.
                                m_eventAggregator.GetEvent<SaveCurrentExperimentEvent>().Publish(new KeyValuePair<string,bool>(m_experimentService.SelectedExperimentKey, ((IExtendedExperimentService)m_experimentService).SavedExperimentId.ContainsKey(m_experimentService.SelectedExperimentKey)));
                            }
                        }
                    }

                    // With e-signatures on, a missing validator, a missing access control service
                    // or a failed validation stops generation without a message.
                    bool EsignEnabled = IsESignatureEnabled();
                    if (EsignEnabled)
                    {
                        if (ValidateUser == null)
                        {
                            return;
                        }

                        IAccessControlService service = ServiceLocator.Current.GetInstance<IAccessControlService>();

                        if (service == null)
                        {
                            return;
                        }

                        if (!ValidateUser(service.CurrentUserDetails))
                        {
                            return;
                        }
                    }

                    // Save types other than PDF and PowerPoint do nothing.
                    switch (m_selectedReportSetting.ReportSaveType)
                    {
                        case ReportSaveType.PDF:
                            GeneratePDFReportAndShowProgressBar();
                            break;


                        case ReportSaveType.PowerPoint:
                            GeneratePowerPointReport();
                            break;
                    }
                },
                (param) =>
                {
                    // A report needs at least one checked page other than the cover page.
                    return (SelectedReportSetting != null && PageDataCollection.Any(pageSetting => pageSetting.IsChecked && pageSetting.PageType != PageType.CoverPage));
                });
        }

        /// <summary>
        /// The method clears all the collections if the flow enters this block
        /// </summary>
        /// <param name="isCleaning"></param>
        protected override void Cleanup(bool isCleaning)
        {
          
            // IsCleaned guards against a second cleanup, which would reach the collections set to
            // null below.
            if (!IsCleaned)
            {
                if (isCleaning)
                {
                    UnsubscribeEventAggregatorEvents();
                    UnsubscribeEvents();

                    // Set so clearing the selection does not prompt to save.
                    m_isInternal = true;
                    SelectedReportSetting = null;

                    foreach (ReportSetting rs in ReportSettingCollection)
                    {
                        rs.PageDataCollection.Clear();
                    }

                    ReportSettingCollection.Clear();
                    ReportSettingCollection = null;
                    PageDataCollection.Clear();
                    PageDataCollection = null;

                    // ReportConfiguration holds presets of all protocol types, including ones not
                    // shown, so its lists are cleared separately.
                    foreach (ReportSetting rs in ReportConfiguration.ReportSettingCollection)
                    {
                        rs.PageDataCollection.Clear();
                    }

                    ReportConfiguration.ReportSettingCollection.Clear();
                    ReportConfiguration.ReportSettingCollection = null;
                    ReportConfiguration = null;

                    AddNewConfigurationCommand = null;
                    SaveConfiguration = null;
                    SaveAsConfiguration = null;
                    DeleteConfiguration = null;
                    OpenEditDialogCommand = null;
                    GenerateReportCommand = null;

                    m_plotVisibilityState.Clear();
                    m_plotVisibilityState = null;

                    //Nullify all objects and remove all events
                    m_userConfigManager = null;
                }
            }

            base.Cleanup(isCleaning);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Asks the view whether to save pending edits of the selected preset; the modified flag is
        /// cleared whether the user saves or discards, so the prompt is not repeated.
        /// </summary>
        private void ValidateAndSaveConfiguration()
        {
            if (IsCofigurationModified && SaveConfirmation != null)
            {
                var result = SaveConfirmation(m_selectedReportSetting.Name);

                if (result == true)
                {
                    SaveConfigurations();
                }

                IsCofigurationModified = false;
            }
        }

        /// <summary>
        /// Builds the list of names in use for the naming dialog: Default first, added by hand
        /// because it is never stored in ReportConfiguration, then each preset of the current
        /// protocol type. Null means no dialog is wired.
        /// </summary>
        private string GetPreferenceNameFromUser(bool isSaveAndAdd)
        {
            if (GetPreferenceName == null)
            {
                return null;
            }
            var preferenceList = new List<string>();
            preferenceList.Add(LocalizationManager.Default);
            foreach (var iPreference in ReportConfiguration.ReportSettingCollection)
            {
                if(iPreference.ProtocolType == m_currentProtocolType)
                    preferenceList.Add(iPreference.Name);
            }
            
            var preferenceName = GetPreferenceName(preferenceList, isSaveAndAdd);

            return preferenceName;
        }

        /// <summary>
        /// Releases the reload worker and the analysis handler. A busy worker is asked to cancel,
        /// and its completion handler is detached before disposal so a late completion does not
        /// reload the presets.
        /// </summary>
        private void UnsubscribeEvents()
        {
            if (m_loadConfigurationtWorker != null)
            {
                if (m_loadConfigurationtWorker.IsBusy)
                {
                    m_loadConfigurationtWorker.CancelAsync();
                }
                m_loadConfigurationtWorker.RunWorkerCompleted -= LoadConfigurationWorker_RunWorkerCompleted;
                m_loadConfigurationtWorker.Dispose();
                m_loadConfigurationtWorker = null;
            }
            if (m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.AnalysisModel != null && m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null)
            {
                // A new delegate for the same method and target compares equal, so this removes
                // the handler attached in PostUpdateForNewMultiPlateRunScreenSetModel.
                m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResultChanged -= new EventHandler<PlateAnalysisEventArgs>(PlateAnalysis_AnalysisResultChanged);
            }
        }

        /// <summary>
        /// E-signatures need both the EnableSignature setting parsing to true and compliance mode;
        /// a missing or unparsable setting means off.
        /// </summary>
        private bool IsESignatureEnabled()
        {
            bool isESignatureEnabled = false;
            bool.TryParse(AriaMxConfigurationManager.Current.GetAppSetting(ENABLE_SIGNATURE), out isESignatureEnabled);
            if (!isESignatureEnabled)
            {
                return false;
            }

            if (ApplicationConfigurations.InComplianceMode == true)
            {
                return isESignatureEnabled;
            }
            else
            {
                return false;
            }
       }

        /// <summary>
        /// Builds a PDF of the selected preset for this Key's experiment; errors are shown to the
        /// user instead of being thrown.
        /// </summary>
        private void GeneratePdfReport(string fileName, string experimentName)
        {
            try
            {
                //Ctreate an instance of PDF class
                IPdf Pdf = ServiceLocator.Current.GetInstance<IPdf>();

                if (Pdf != null)
                {
                    var multiPlateRunModel = m_experimentContainer.GetExperiment(Key) as MultiPlateRunScreenSetModel;
                    // Instrument details in the header come from the first plate only.
                    var ExperimentModel = multiPlateRunModel[0];
                    //Create a list of pages which need to be skipped.
                    List<int> ListOfPagesWithoutHeaderFooter = new List<int>();
                    // If the cover page is checked, the first page (index 0) is printed without
                    // header and footer.
                    if (SelectedReportSetting.PageDataCollection.Any(pageData => pageData.PageType == PageType.CoverPage && pageData.IsChecked))
                    {
                        ListOfPagesWithoutHeaderFooter.Add(0);
                    }

                    // The run date defaults to the instrument's recorded run time and is replaced
                    // by the experiment start time when that is not DateTime.MinValue.
                    DateTime expStart = m_plateRunScreenSetModel.PlateRunInstrumentData.ExperimentRunTime;
                    DateTime expStartFromModel = (m_plateRunScreenSetModel as SinglePlateRunScreenSetModel).ExperimentInfo.Experiment.GetStartTime();
                    if (expStartFromModel != DateTime.MinValue)
                        expStart = expStartFromModel;

                    if (m_eventAggregator != null)
                    {                        
                        Pdf.ExperimentKey = Key;
                        // Properties are set after ResetImageAmount; the image count event goes
                        // out before CreateNewInstance and the image generation event after it.
                        Pdf.ResetImageAmount();
                        Pdf.AddConsolidatedPage = false;
                        Pdf.ListOfPagesWithoutHeaderFooter = ListOfPagesWithoutHeaderFooter;
                        Pdf.ExperimentName = experimentName;
                        Pdf.InstrumentName = ExperimentModel.ExperimentInfo.Instrument.Name;
                        Pdf.InstrumentType = LocalizationManager.ApplicationName;
                        if (ApplicationConfigurations.InComplianceMode == true)
                        {
                            Pdf.DatabaseHost = m_accessControlService.DatabaseInfo.Host;
                            Pdf.DatabaseHostHeader = LocalizationManager.DatabaseHostColon;
                            Pdf.IsShowDatabaseHost = SelectedReportSetting.HasDatabaseHost;
                        }
                        else {                    
                            Pdf.DatabaseHost = string.Empty;
                            Pdf.DatabaseHostHeader = string.Empty;
                            Pdf.IsShowDatabaseHost = false;
                        }                        
                        Pdf.FileSavePath = fileName;
                        Pdf.Title = string.Format("{0}: {1}", LocalizationManager.GetLocalizedString("ExperimentName"), experimentName);
                        // Projects print the current time as the analysis date and single runs
                        // print expStart; both use en-US formatting, so month names are not
                        // localized.
                        Pdf.Date = IsMultipleExperimentsType == true ? DateTime.Now.ToString("dd MMM yyyy  HH:mm:ss", LocalizationManager.EnUSCulture) : expStart.ToString("dd MMM yyyy  HH:mm:ss", LocalizationManager.EnUSCulture);
                        Pdf.DateHeader = IsMultipleExperimentsType == true ? LocalizationManager.AnalysisDate + ": " : LocalizationManager.RunDateColon;
                        Pdf.ExperimentNameHeader = IsMultipleExperimentsType == true ? LocalizationManager.ProjectName + ": " : LocalizationManager.ExperimentNameColon;
                        Pdf.InstrumentNameHeader = LocalizationManager.InstrumentNameColon;
                        Pdf.InstrumentTypeHeader = LocalizationManager.InstrumentTypeColon;
                        Pdf.IsShowExperimentName = SelectedReportSetting.HasExperimentName;
                        Pdf.IsShowPageNumber = SelectedReportSetting.HasPageNumber;
                        Pdf.IsShowRunDate = SelectedReportSetting.HasRunDate;
                        // Experiment type is never shown for project reports, whatever the preset
                        // says.
                        Pdf.IsShowExperimentType = SelectedReportSetting.HasExperimentType && !IsMultipleExperimentsType;
                        Pdf.IsShowInstrumentName = SelectedReportSetting.HasInstrumentName;
                        Pdf.IsShowInstrumentType = SelectedReportSetting.HasInstrumentType;
                        // The user has passed the e-signature validation of GenerateReportCommand.
                        Pdf.IsShowESignature = IsESignatureEnabled();
                        // Empty signature text when e-signatures are off.
                        Pdf.ESignature = Pdf.IsShowESignature ? ApplicationConfigurations.GetESignature() : string.Empty;
                        
                        m_eventAggregator.GetEvent<ImageAmountInReportEvent>().Publish(new KeyValuePair<string, MajorScreen>(Key, MajorScreen.GenerateReport));

                        Pdf.CreateNewInstance();
                        
                        m_eventAggregator.GetEvent<GenerateReportsImageEvent>().Publish(new KeyValuePair<string, MajorScreen>(Key, MajorScreen.GenerateReport));
                    }
                }
            }
            catch (DirectoryNotFoundException ex)
            {
                // A missing target folder gets a localized message with the exception text on a
                // new line.
                OnShowErrorMessage(string.Format(LocalizationManager.GetLocalizedString("FolderNotFoundMessage"), Environment.NewLine, ex.Message));
            }
            catch (Exception ex)
            {
                OnShowErrorMessage(ex.Message);
            }
        }

        /// <summary>
        /// Collects the file name, shows the progress bar and queues the PDF build at ContextIdle
        /// priority, so the dispatcher can render the progress bar before the build starts.
        /// </summary>
        private void GeneratePDFReportAndShowProgressBar()
        { 
            if (SelectedReportSetting == null)
            {
                return;
            }

            if (GetFileName == null)
            {
                return;
            }

            var experimentName = m_experimentService.SelectedExperimentName;

            // In compliance mode the suggested name gets the experiment date appended, with
            // underscores in place of the time's colons, since Windows file names cannot contain
            // colons.
            if(ApplicationConfigurations.InComplianceMode == true)
            {
                //The selected experiment information will be null for a new experiment.
                if(((IExtendedExperimentService)m_experimentService).SelectedExperimentInfo != null)
                {
                    var expDate = ((IExtendedExperimentService)m_experimentService).SelectedExperimentInfo.Date;
                    if (!expDate.Equals(DateTime.MinValue))
                    {
                        experimentName = string.Format("{0}_{1}", experimentName, ((IExtendedExperimentService)m_experimentService).SelectedExperimentInfo.Date.ToString("dd MMM yyyy  HH_mm_ss", LocalizationManager.EnUSCulture));
                    }
                }
            }


            // A previously saved experiment file name, without folder and extension, takes
            // precedence over the name built above.
            experimentName = m_experimentService.SavedFileName.ContainsKey(Key) ? Path.GetFileNameWithoutExtension(m_experimentService.SavedFileName[Key]) : experimentName;

            bool EsignEnabled = IsESignatureEnabled();
            string fileName = GetFileName(experimentName);
            // A cancelled file dialog ends here, before the progress bar is shown.
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            m_eventAggregator.GetEvent<ShowProgressBarEvent>().Publish(new KeyValuePair<string, ReprtingProgressData>(Key, new ReprtingProgressData
            {
                ResultModule = ResultsModule.ReportGeneration,
                Text = LocalizationManager.GenerateProgress
            }));
            
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                GeneratePdfReport(fileName, experimentName);
            }), System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Builds a PowerPoint report; unlike the PDF path it runs directly on the calling thread
        /// without a progress bar, and header texts are filled only for items the preset enables.
        /// </summary>
        private void GeneratePowerPointReport()
        {
            try
            {
                //Ctreate an instance of PDF class
                IPowerPoint Pdf = ServiceLocator.Current.GetInstance<IPowerPoint>();

                if (Pdf != null)
                {
                    bool EsignEnabled = IsESignatureEnabled();
                    
                    var multiPlateRunModel = m_experimentContainer.GetExperiment(Key) as MultiPlateRunScreenSetModel;
                    var ExperimentModel = multiPlateRunModel[0];
                    //Create a list of pages which need to be skipped.
                    List<int> ListOfSlidesWithoutHeaderFooter = new List<int>();
                    // As in the PDF path, a checked cover page keeps slide 0 free of header and
                    // footer.
                    if (SelectedReportSetting.PageDataCollection.Any(pageData => pageData.PageType == PageType.CoverPage && pageData.IsChecked))
                    {
                        ListOfSlidesWithoutHeaderFooter.Add(0);
                    }

                    if (m_eventAggregator != null)
                    {
                                                
                        Pdf.ResetImageAmount();                        
                        Pdf.AddConsolidatedSlide = false;
                        Pdf.IsShowHeaderLine = false;
                        Pdf.ListOfSlidesWithoutHeaderFooter = ListOfSlidesWithoutHeaderFooter;

                        if (SelectedReportSetting.HasExperimentName)
                        {
                            var experimentName = m_experimentService.SelectedExperimentName;

                            if (ApplicationConfigurations.InComplianceMode == true)
                            {
                                if (((IExtendedExperimentService)m_experimentService).SelectedExperimentInfo != null)
                                {
                                    var expDate = ((IExtendedExperimentService)m_experimentService).SelectedExperimentInfo.Date;
                                    if (!expDate.Equals(DateTime.MinValue))
                                    {
                                        // The slide title keeps the colons in the time, since it
                                        // is not a file name.
                                        experimentName = string.Format("{0} {1}", experimentName, ((IExtendedExperimentService)m_experimentService).SelectedExperimentInfo.Date.ToString("dd MMM yyyy  HH:mm:ss", LocalizationManager.EnUSCulture));
                                    }
                                }
                            }

                            // A saved file name overrides the built name here too; the label reads
                            // project name for multi-experiment reports.
                            Pdf.Title = string.Format("{0}: {1}", IsMultipleExperimentsType ? LocalizationManager.ProjectName : LocalizationManager.ExperimentName, m_experimentService.SavedFileName.ContainsKey(Key) ? Path.GetFileNameWithoutExtension(m_experimentService.SavedFileName[Key]): experimentName);
                            Pdf.IsShowHeaderLine = true;
                        }
                        else
                        {
                            Pdf.Title = string.Empty;
                        }

                        if (SelectedReportSetting.HasRunDate)
                        {
                            StringBuilder sb = new StringBuilder();
                            sb.Append(IsMultipleExperimentsType ? LocalizationManager.AnalysisDate : LocalizationManager.RunDate);
                            sb.Append(": ");

                            var date = m_plateRunScreenSetModel.PlateRunInstrumentData.ExperimentRunTime;
                            DateTime expStart = (m_plateRunScreenSetModel as SinglePlateRunScreenSetModel).ExperimentInfo.Experiment.GetStartTime();
                            if (expStart != DateTime.MinValue)
                                date = expStart;

                            // Project reports use the current time as the analysis date; the date
                            // text is appended only when it is not default(DateTime).
                            date = IsMultipleExperimentsType ? DateTime.Now : date;
                            if (date != default(DateTime))
                            {
                                sb.Append(date.ToString("dd MMM yyyy  HH:mm:ss", LocalizationManager.EnUSCulture));
                            }
                            Pdf.Date = sb.ToString();
                            Pdf.IsShowHeaderLine = true;
                        }
                        else
                        {
                            Pdf.Date = string.Empty;
                        }

                        if (SelectedReportSetting.HasExperimentType)
                        {
                            Pdf.IsShowHeaderLine = true;
                        }
                        // Instrument name and type texts are set only when the preset enables
                        // them.
                        if (SelectedReportSetting.HasInstrumentName)
                        {
                            Pdf.InstrumentName = string.Format("{0}: {1}", LocalizationManager.InstrumentName, ExperimentModel.ExperimentInfo.Instrument.Name);
                        }                        
                        Pdf.IsShowHeaderLine = true;
                        if (SelectedReportSetting.HasInstrumentType)
                        {
                            Pdf.InstrumentType = string.Format("{0}: {1}", LocalizationManager.InstrumentType, LocalizationManager.ApplicationName);
                        }
                        Pdf.IsShowHeaderLine = true;
                        if (ApplicationConfigurations.InComplianceMode == true)
                        {
                            if (SelectedReportSetting.HasDatabaseHost)
                            {
                                Pdf.DatabaseHost = string.Format("{0}: {1}", LocalizationManager.DatabaseHost, m_accessControlService.DatabaseInfo.Host);
                            }
                            Pdf.IsShowHeaderLine = true;
                        }
                        
                        if (Pdf.IsShowHeaderLine == true)
                        {
                            Pdf.SlideTemplate = TemplateOption.WithHeaderLine;
                        }
                        else
                        {
                            Pdf.Title = string.Empty;
                            Pdf.Date = string.Empty;
                            Pdf.SlideTemplate = TemplateOption.WithoutHeaderLine;
                        }
                        
                        Pdf.ShowPageNumber = SelectedReportSetting.HasPageNumber;
                        // Signature text is filled only with e-signatures enabled; the user was
                        // already validated by GenerateReportCommand.
                        Pdf.ESignature = EsignEnabled ? ApplicationConfigurations.GetESignature() : string.Empty;
                        m_eventAggregator.GetEvent<ImageAmountInReportEvent>().Publish(new KeyValuePair<string, MajorScreen>(Key, MajorScreen.GenerateReport));

                        Pdf.CreateNewInstance();

                        m_eventAggregator.GetEvent<GenerateReportsImageEvent>().Publish(new KeyValuePair<string, MajorScreen>(Key, MajorScreen.GenerateReport));
                        Pdf.ShowPageNumber = true;
                        Pdf.ExperimentType = string.Empty;
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                // COM failures get a fixed localized message; other exceptions show their own
                // text.
                OnShowErrorMessage(LocalizationManager.GetLocalizedString("UnableToGeneratePowerPointReport"));
            }
            catch (Exception ex)
            {
                OnShowErrorMessage(ex.Message);
            }
        }

        /// <summary>
        /// Delete report setting
        /// </summary>
        /// <param name="reportSetting"></param>
        private void DeleteReportSetting(ReportSetting reportSetting)
        {
            // Index 0 holds the Default preset that LoadConfigurations puts first, so it cannot be
            // deleted, and neither can a preset absent from the list (index -1).
            var index = ReportSettingCollection.IndexOf(reportSetting);
            if (index < 1)
                return;

            if (GetDeleteConfirmation == null || GetDeleteConfirmation(reportSetting.Name) == false)
            {
                return;
            }

            m_isInternal = true;
            ReportSettingCollection.Remove(reportSetting);
            ReportConfiguration.ReportSettingCollection.Remove(reportSetting);

            // The stored copy is matched by name only and written back without it.
            ReportConfiguration iPref = m_userConfigManager.LoadConfig<ReportConfiguration>();
            if (iPref != null)
            {
                var setting = iPref.ReportSettingCollection.Where(s => s.Name == reportSetting.Name).FirstOrDefault();
                if (setting != null)
                {
                    iPref.ReportSettingCollection.Remove(setting);
                    m_userConfigManager.SaveConfig<ReportConfiguration>(iPref);
                }
            }
            
            // Set right before the assignment so the deleted preset is not offered for saving.
            m_isInternal = true;
            // The preset just above the deleted one becomes selected; index is at least 1 here, so
            // index - 1 is a valid position.
            SelectedReportSetting = ReportSettingCollection[index - 1];
        }

        /// <summary>
        /// Save preferences as
        /// </summary>
        /// <param name="configurationName"></param>
        private void SaveAsReportConfiguration(string configurationName)
        {
            // The copy takes the current page checks, order and columns, then gets the new name
            // and is stored and selected.
            ReportSetting reportSetting = (ReportSetting)SelectedReportSetting.Clone();

            if (reportSetting != null && reportSetting.PageDataCollection != null)
            {
                SetCurrentSetting(reportSetting);
            }

            reportSetting.Name = configurationName;

            ReportConfiguration.ReportSettingCollection.Add(reportSetting);
            // The copy is shown in the list only when it matches the current protocol type.
            if (reportSetting.ProtocolType == m_currentProtocolType)
            {
                ReportSettingCollection.Add(reportSetting);
            }

            m_isInternal = true;
            SelectedReportSetting = reportSetting;

            // Saves the new preset, which is now the selection.
            SaveConfigurations();
        }

        /// <summary>
        /// Load page configurations.
        /// </summary>
        private void LoadConfigurations()
        {                   
            // Plot visibility is refreshed first so the Default pages built below include only
            // visible plots.
            m_eventAggregator.GetEvent<GetPlotsVisibilityEvent>().Publish(new KeyValuePair<String, List<PlotVisibilityState>>(Key, m_plotVisibilityState));

            if (PageDataCollection != null)
            {
                foreach (var pageData in PageDataCollection)
                {
                    // The handler is still attached when the page is unchecked, so the items panel
                    // is told of the change.
                    pageData.IsChecked = false;
                    pageData.PropertyChanged -= PageData_PropertyChanged;
                }

                PageDataCollection.Clear();
            }

            // Clearing the selection internally skips the save prompt; both preset lists are then
            // emptied.
            m_isInternal = true;
            SelectedReportSetting = null;
            ReportConfiguration.ReportSettingCollection.Clear();
            ReportSettingCollection.Clear();

            // Default is built from defaults and selected but not saved, so it is always first in
            // ReportSettingCollection and absent from ReportConfiguration.
            AddNewConfiguration(LocalizationManager.Default, false);

            ReportConfiguration iPref = m_userConfigManager.LoadConfig<ReportConfiguration>();
            if (iPref != null)
            {                
                // All stored presets are kept in ReportConfiguration, but only those of the
                // current protocol type are shown; Default stays selected.
                foreach (var reportSetting in iPref.ReportSettingCollection)
                {
                    ReportConfiguration.ReportSettingCollection.Add(reportSetting);
                    if (reportSetting.ProtocolType == m_currentProtocolType)
                    {
                        ReportSettingCollection.Add(reportSetting);
                    }
                }
            }
        }

        /// <summary>
        /// True only when the first plate's experiment has at least one entry in ErrorList; any
        /// missing link in the chain gives false.
        /// </summary>
        private bool HasInstrumentError()
        {
            return (m_multiPlateRunScreenSetModel != null && 
                    m_multiPlateRunScreenSetModel.PlateCount > 0 &&
                    m_multiPlateRunScreenSetModel[0] != null &&
                    m_multiPlateRunScreenSetModel[0].ExperimentInfo != null &&
                    m_multiPlateRunScreenSetModel[0].ExperimentInfo.Experiment != null &&
                    m_multiPlateRunScreenSetModel[0].ExperimentInfo.Experiment.ErrorList != null &&
                    m_multiPlateRunScreenSetModel[0].ExperimentInfo.Experiment.ErrorList.Count > 0);
        }

        /// <summary>
        /// Without analysis results no page type is supported. Plot types follow their Visibility
        /// in m_plotVisibilityState; other types, and plot types without an entry, are supported.
        /// </summary>
        private bool IsPageSupported(PageType pageType)
        {
            if (m_multiPlateRunScreenSetModel == null ||
                m_multiPlateRunScreenSetModel.AnalysisModel == null ||
                m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis == null ||
                m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults == null)
            {
                return false;
            }

            //Check the visibility based on the received plot details
            switch (pageType)
            {
                case PageType.AmplificationPlots:
                case PageType.MeltDifferentialPlots:
                case PageType.MeltRawDerivativePlots:
                case PageType.EndpointPlots:
                case PageType.RelativeQuantityPlots:
                case PageType.AllelePlots:
                case PageType.PopulationDistribution:
                    var pagestate = m_plotVisibilityState.Where(p => p.PageType == pageType).FirstOrDefault();
                    if (pagestate != null)
                    {
                        return pagestate.Visibility;
                    }
                    
                    break;
            }
            return true;
        }

        /// <summary>
        /// Defaults enable every header item; the database host is on only in compliance mode.
        /// </summary>
        private ReportSetting GetDefaultConfiguration(ProtocolType protocolType)
        {
            ReportSetting iReportSetting = new ReportSetting
            {                
                PageDataCollection = GetDefaultPageDataCollection(),
                ShowAnalysisSetting = true,
                ReportSaveType = ReportSaveType.PDF,
                HasExperimentName = true,
                HasRunDate = true,
                HasPageNumber = true,                
                HasExperimentType = true,                
                HasInstrumentName = true,
                HasInstrumentType = true
            };
            if (ApplicationConfigurations.InComplianceMode == true)
            {
                iReportSetting.HasDatabaseHost = true;
            }
            else
            {
                iReportSetting.HasDatabaseHost = false;
            }                
            
            iReportSetting.ProtocolType = protocolType;
            return iReportSetting;
        }

        /// <summary>
        /// Builds the fixed page order with optional pages, numbers them from 0 and checks them
        /// all. Example: a single experiment with all plots visible gives cover 0, plate setup 1,
        /// thermal profile 2, raw data 3, analysis criteria 4, seven plot pages 5 to 11, tabular
        /// results 12 and experiment notes 13.
        /// </summary>
        private ObservableCollection<PageData> GetDefaultPageDataCollection()
        {
            ObservableCollection<PageData> pageDataCollection = new ObservableCollection<PageData>();

            //Creating PageData instance for every pages. 
            pageDataCollection.Add(new PageData { PageType = PageType.CoverPage, IsEditable = true });
            if (!IsMultipleExperimentsType)
                pageDataCollection.Add(new PageData { PageType = PageType.PlateSetup });
            if (!IsMultipleExperimentsType && IsPageSupported(PageType.ThermalProfile))
                pageDataCollection.Add(new PageData { PageType = PageType.ThermalProfile });
            if (!IsMultipleExperimentsType)
                pageDataCollection.Add(new PageData { PageType = PageType.RawDataPlots });
            if (!IsMultipleExperimentsType)
                pageDataCollection.Add(new PageData { PageType = PageType.AnalysisCriteria });
            if (IsPageSupported(PageType.AmplificationPlots))
                pageDataCollection.Add(new PageData { PageType = PageType.AmplificationPlots });
            if (IsPageSupported(PageType.MeltDifferentialPlots))
                pageDataCollection.Add(new PageData { PageType = PageType.MeltDifferentialPlots });
            if (IsPageSupported(PageType.MeltRawDerivativePlots))
                pageDataCollection.Add(new PageData { PageType = PageType.MeltRawDerivativePlots });
            if (IsPageSupported(PageType.EndpointPlots))
                pageDataCollection.Add(new PageData { PageType = PageType.EndpointPlots });
            if (IsPageSupported(PageType.RelativeQuantityPlots))
                pageDataCollection.Add(new PageData { PageType = PageType.RelativeQuantityPlots });
            if (IsPageSupported(PageType.AllelePlots))
                pageDataCollection.Add(new PageData { PageType = PageType.AllelePlots });
            if (IsPageSupported(PageType.PopulationDistribution))
                pageDataCollection.Add(new PageData { PageType = PageType.PopulationDistribution });
            pageDataCollection.Add(new PageData { PageType = PageType.TabularResults, IsEditable = true });
            // Project notes appear only for multi-experiment reports; experiment notes always
            // appear but are editable only for single experiments.
            if (IsMultipleExperimentsType)
                pageDataCollection.Add(new PageData { PageType = PageType.ProjectNotes, IsEditable = true });
            pageDataCollection.Add(new PageData { PageType = PageType.ExperimentNotes, IsEditable = !IsMultipleExperimentsType });

            //Intial configuration where all the check boxes enabled in the page configuration.
            int count = 0;
            foreach (var pageData in pageDataCollection)
            {
                pageData.PageIndex = count++;
                pageData.IsChecked = true;
            }

            return pageDataCollection;
        }

        /// <summary>
        /// Save the preferences
        /// </summary>
        private void SaveConfigurations()
        {            
            // Copies the current pages into the selected preset, then merges it into the stored
            // configuration: an entry with the same name and protocol type is updated in place,
            // otherwise the preset is appended. With nothing stored yet, the whole in-memory
            // configuration is written.
            if (m_selectedReportSetting == null || m_selectedReportSetting.PageDataCollection == null)
            {
                return;
            }

            SetCurrentSetting(m_selectedReportSetting);

            ReportConfiguration configuration = m_userConfigManager.LoadConfig<ReportConfiguration>();
            ReportSetting preference;
            if (configuration == null)
            {
                configuration = ReportConfiguration;
            }
            else
            {
                preference = configuration.ReportSettingCollection.Where(setting => 
                    setting.Name == SelectedReportSetting.Name && setting.ProtocolType == SelectedReportSetting.ProtocolType).FirstOrDefault();
                if (preference != null)
                {
                    SetCurrentSetting(preference);
                }
                else
                {
                    configuration.ReportSettingCollection.Add(SelectedReportSetting);
                }
            }

            m_userConfigManager.SaveConfig<ReportConfiguration>(configuration);

            // A completed save clears the modified flag, which disables SaveConfiguration.
            IsCofigurationModified = false;
        }

        /// <summary>
        /// Copies the current page settings into the given report setting.
        /// </summary>
        /// <param name="reportConfiguration"></param>
        private void SetCurrentSetting(ReportSetting reportConfiguration)
        {
            // Copies check state, order and columns from the shown pages into the target preset,
            // creating pages it lacks; the instrument error page is skipped so it never reaches a
            // stored preset.
            foreach (var pageData in PageDataCollection.Where(pData => pData.PageType != PageType.InstrumentError))
            {
                var item = reportConfiguration.PageDataCollection.Where(data => data.PageType == pageData.PageType).FirstOrDefault();
                if(item == null)
                {
                    item = new PageData
                    {
                        IsEditable = pageData.IsEditable,
                        PageIndex = pageData.PageIndex,
                        PageType = pageData.PageType
                    };
                    // A preset saved with fewer pages takes the page at its end.
                    reportConfiguration.PageDataCollection.Insert(System.Math.Min(item.PageIndex, reportConfiguration.PageDataCollection.Count), item);
                }
                item.IsChecked = pageData.IsChecked;
                item.PageIndex = pageData.PageIndex;

                foreach (var updatedCol in pageData.ColumnConfigInfoCollection)
                {
                    // Columns are matched by ColumnIndex; unmatched ones are cloned so the preset
                    // does not share column objects with the shown page.
                    var col = item.ColumnConfigInfoCollection.Where(c => c.ColumnIndex == updatedCol.ColumnIndex).FirstOrDefault();
                    if (col == null)
                    {
                        col = updatedCol.Clone() as ColumnConfigInfo;
                        item.ColumnConfigInfoCollection.Add(col);
                    }
                    else
                    {
                        col.IsChecked = updatedCol.IsChecked;
                        col.ColumnIndex = updatedCol.ColumnIndex;
                    }
                }
            }

            // Header flags always come from the selected preset, so another target receives its
            // values, and when the target is the selection they stay as they are.
            reportConfiguration.ReportSaveType = m_selectedReportSetting.ReportSaveType;
            reportConfiguration.ShowAnalysisSetting = m_selectedReportSetting.ShowAnalysisSetting;
            reportConfiguration.HasExperimentName = m_selectedReportSetting.HasExperimentName;
            reportConfiguration.HasExperimentType = m_selectedReportSetting.HasExperimentType;
            reportConfiguration.HasPageNumber = m_selectedReportSetting.HasPageNumber;
            reportConfiguration.HasRunDate = m_selectedReportSetting.HasRunDate;
            reportConfiguration.HasInstrumentName = m_selectedReportSetting.HasInstrumentName;
            reportConfiguration.HasInstrumentType = m_selectedReportSetting.HasInstrumentType;
            if (ApplicationConfigurations.InComplianceMode == true)
            {
                reportConfiguration.HasDatabaseHost = m_selectedReportSetting.HasDatabaseHost;
            }
            else
            {
                // Outside compliance mode the database host flag is always stored as false.
                reportConfiguration.HasDatabaseHost = false;
            }
        }

        /// <summary>
        /// Add new configuration to the list
        /// </summary>
        /// <param name="configurationName"></param>
        /// <param name="saveToFile"></param>
        private void AddNewConfiguration(string configurationName, bool saveToFile)
        {
            ReportSetting reportConfiguration = null;
            // UserCurrentSettings is one-shot: when set, the new preset copies the current one
            // with its page state and the flag is cleared; otherwise defaults for the current
            // protocol type are used.
            if (UserCurrentSettings)
            {
                reportConfiguration = (ReportSetting)SelectedReportSetting.Clone();
                SetCurrentSetting(reportConfiguration);
                UserCurrentSettings = false;
            }
            else
            {
                reportConfiguration = GetDefaultConfiguration(m_currentProtocolType);
            }
            
            reportConfiguration.Name = configurationName;

            if (String.IsNullOrEmpty(reportConfiguration.Name))
            {
                // Unnamed presets get a numbered name: with three stored presets the name is
                // Preference 3.
                reportConfiguration.Name = "Preference " + ReportConfiguration.ReportSettingCollection.Count;
            }
            
            // saveToFile false, as used for Default, keeps the preset out of ReportConfiguration
            // and storage; it is only shown.
            if (saveToFile)
            {
                ReportConfiguration.ReportSettingCollection.Add(reportConfiguration);
            }
            if (reportConfiguration.ProtocolType == m_currentProtocolType)
            {
                ReportSettingCollection.Add(reportConfiguration);
            }

            // Selecting internally skips the save prompt; callers handle pending edits beforehand
            // or have cleared the selection.
            m_isInternal = true;
            SelectedReportSetting = reportConfiguration;
           
            if (saveToFile)
            {
                SaveConfigurations();
            }
            RaisePropertyChanged(() => ReportSettingCollection);
        }

        /// <summary>
        /// Each publish helper pairs its value with Key, the experiment this view model serves.
        /// </summary>
        private void PublishItemsPanelSelectionEvent(PageData pageData)
        {
            m_eventAggregator.GetEvent<ItemsPanelSelectionEvent>().Publish(new KeyValuePair<string, PageData>(Key, pageData));
        }

        private void PublishExperimentNameVisiblityChangeEvent(bool value)
        {
            m_eventAggregator.GetEvent<ExperimentNameVisibilityChangeEvent>().Publish(new KeyValuePair<string, bool>(Key, value));
        }

        private void PublishExperimentTypeVisiblityChangeEvent(bool value)
        {
            m_eventAggregator.GetEvent<ExperimentTypeVisibilityChangeEvent>().Publish(new KeyValuePair<string, bool>(Key, value));
        }

        private void PublishRunDateVisiblityChangeEvent(bool value)
        {
            m_eventAggregator.GetEvent<RunDateVisibilityChangeEvent>().Publish(new KeyValuePair<string, bool>(Key, value));
        }

        private void PublishPageNumberVisiblityChangeEvent(bool value)
        {
            m_eventAggregator.GetEvent<PageNumberVisibilityChangeEvent>().Publish(new KeyValuePair<string, bool>(Key, value));
        }

        private void PublishInstrumentNameVisibilityChangeEvent(bool value)
        {
            m_eventAggregator.GetEvent<InstrumentNameVisibilityChangeEvent>().Publish(new KeyValuePair<string, bool>(Key, value));
        }

        private void PublishInstrumentTypeVisibilityChangeEvent(bool value)
        {
            m_eventAggregator.GetEvent<InstrumentTypeVisibilityChangeEvent>().Publish(new KeyValuePair<string, bool>(Key, value));
        }

        private void PublishDatabaseHostVisibilityChangeEvent(bool value)
        {
            m_eventAggregator.GetEvent<DatabaseHostVisibilityChangeEvent>().Publish(new KeyValuePair<string, bool>(Key, value));
        }

        private void PublishShowAnalysisSettingEvent(bool value)
        {
            m_eventAggregator.GetEvent<ShowAnalysisSettingEvent>().Publish(new KeyValuePair<string, bool>(Key, value));
        }
        public void PublishReportSaveTypeChangedEvent(ReportSaveType value)
        {
            m_eventAggregator.GetEvent<ReportSaveTypeChangedEvent>().Publish(new KeyValuePair<string, ReportSaveType>(Key, value));
        }

        public void PublishScrollToCoverPageEvent()
        {
            m_eventAggregator.GetEvent<ScrollToCoverPageEvent>().Publish(Key);
        }

        /// <summary>
        /// Requests a preview image for the plate setup screen of this Key.
        /// </summary>
        public void PublishGenerateImageEvent()
        {
            m_eventAggregator.GetEvent<GeneratePreviewImageEvent>().Publish(new KeyValuePair<string, MajorScreen>(Key, MajorScreen.PlateSetup));
        }

        #endregion        
    }
}
