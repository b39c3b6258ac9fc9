/*
 * Backs the report-generation screen by keeping an ordered list of report pages in
 * m_reportViewCollection that mirrors what the report grid shows. Selection events from the items
 * panel go through HandleItemsPanelSelectionEvent, which creates page views on first use and
 * passes them to UpdateCollectionAndReportGrid. That method inserts or removes each page by its
 * PageIndex and tells the view through the UpdateReportGrid callback. Visibility and header events
 * store their value in m_currentReportSetting or the title fields and push it to the pages already
 * listed; pages added later copy the same stored values. For export, ImageAmountInReportEvent
 * counts the expected images into m_imageList, GenerateReportsImageEvent asks each page for image
 * data, and ReturnReportImageEvent passes each image to the PDF or PowerPoint service with a
 * running index. Cleanup unsubscribes everything before it drops the views and the shared
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.ServiceLocation;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Module.Reports.Report;
using Agilent.AriaMx.Module.Reports.Events;
using Agilent.AriaMx.Module.Reports.Models;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Module.Reports.CustomControls;
using Agilent.AriaMx.Module.Reports.Enum;
using Agilent.AriaMx.Module.Reports.MEA;
using Agilent.AriaMx.Module.Reports.Interfaces;
using System.Windows.Threading;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Module.Reports.ViewModels
{
    /// <summary>
    /// NonShared gives each MEF import its own instance, with its own page list and subscriptions;
    /// the event filters below compare against this instance's Key so that each instance reacts
    /// only to its own experiment.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class ReportGridViewModel : ResultPageViewModelBase
    {
        #region Private Properties

        /// <summary>
        /// Composite format string: {0} is filled with ItemCount and {1} with PageCount by the
        /// ReportStatus getter; the ReportStatus setter replaces this string itself, not a
        /// formatted result.
        /// </summary>
        private string m_reportStatus = LocalizationManager.TotalItems + ": {0} | " +
                                                 LocalizationManager.TotalPages + ": {1}";

        /// <summary>
        /// Last value received from ReportSaveTypeChangedEvent; it selects whether image counts and
        /// returned images go to the PDF service or the PowerPoint service.
        /// </summary>
        private ReportSaveType m_reportSaveType;
        /// <summary>
        /// Raw slider position; SliderValue maps 1, 2 and 3 to the Single, Two and Four panel
        /// modes.
        /// </summary>
        private int m_sliderValue;
        /// <summary>
        /// Layout mode of the grid: in Single mode each sub-page of a multi-page view is its own
        /// entry in the collection, while other modes stack sub-pages inside the owning view's
        /// StackPanel.
        /// </summary>
        private PanelMode m_panelMode;
        /// <summary>
        /// Rearrange mode flag; while it is true the edit buttons on cover, tabular and notes pages
        /// are hidden.
        /// </summary>
        private bool m_allowRearrange;
        /// <summary>
        /// Mirrors the checked state of the tabular results item, so layout changes and
        /// ModifyTabularResultPagesEvent re-add tabular pages only while that item is selected.
        /// </summary>
        private bool m_isTabularResultViewAdded;
        /// <summary>
        /// Set by GenerateReportSectionLoadedEvent and reset by
        /// PostUpdateForNewMultiPlateRunScreenSetModel; while false, selecting a page adds it to
        /// the collection but does not ask it to render its image or refresh its content.
        /// </summary>
        private bool m_generateReportSectionLoaded;

        /// <summary>
        /// Cached experiment details that back the private properties below; each property setter
        /// pushes a changed value to every page already in the collection.
        /// </summary>
        private string m_experimentType;
        private string m_titleRunDateHeader;
        private string m_runStartDate;
        private string m_experimentName;
        private string m_instrumentName;
        private string m_instrumentType;
        private string m_databaseHost;

        /// <summary>
        /// Holds the current header, footer and analysis-setting visibility flags; the visibility
        /// event handlers update it, and SetReportSetting and SetCurrentSettings copy it onto pages
        /// as they are added.
        /// </summary>
        private readonly ReportSetting m_currentReportSetting = new ReportSetting();

        /// <summary>
        /// Backing field for PdfService, resolved from the service locator on first read.
        /// </summary>
        private IPdf m_pdfService;

        /// <summary>
        /// Pages currently in the report grid, kept in PageIndex order by
        /// UpdateCollectionAndReportGrid. Depending on PanelMode it holds either a multi-page
        /// container or that container's individual sub-pages. It is set to null in Cleanup, and
        /// the methods that check for null return early after that.
        /// </summary>
        private List<ReportPage> m_reportViewCollection = new List<ReportPage>();

        /// <summary>
        /// Subscription tokens kept so that UnsubscribeEventAggregatorEvents can detach each
        /// handler; a null token means that subscription was never made or is already removed.
        /// </summary>
        private SubscriptionToken m_reportImageAmountToken;
        private SubscriptionToken m_returnPlotImageToken;
        private SubscriptionToken m_generateReportImageToken;
        private SubscriptionToken m_pdfReportGeneratedEventToken;
        private SubscriptionToken m_indexChangeEventToken;
        private SubscriptionToken m_scrollToCoverPageEventToken;
        private SubscriptionToken m_reportPageLoadedEventToken;
        private SubscriptionToken m_modifyTabularResultPagesEventToken;
        private SubscriptionToken m_itemsPanelSelectionEventToken;
        private SubscriptionToken m_experimentNameVisibilityChangeEventToken;
        private SubscriptionToken m_runDateVisibilityChangeEventToken;
        private SubscriptionToken m_pageNumberVisibilityChangeEventToken;
        private SubscriptionToken m_showAnalysisSettingEventToken;
        private SubscriptionToken m_reportSaveTypeChangedEventToken;
        private SubscriptionToken m_experimentTypeVisibilityChangeEventToken;
        private SubscriptionToken m_modifyReportPagesEventToken;
        private SubscriptionToken m_saveExperimentCompletedEventToken;
        private SubscriptionToken m_databaseHostVisibilityChangeEventToken;
        private SubscriptionToken m_instrumentNameVisibilityChangeEventToken;
        private SubscriptionToken m_instrumentTypeVisibilityChangeEventToken;
        /// <summary>
        /// Backing field for the imported TabularResultsView property.
        /// </summary>
        public TabularResultsItemView m_tabularResultsView;

        /// <summary>
        /// Header labels set by the Update*Header methods and copied onto pages whenever they are
        /// added or refreshed.
        /// </summary>
        private string m_titleExperimentHeader;
        private string m_titleDatabaseHostHeader;
        private string m_titleInstrumentNameHeader;
        private string m_titleInstrumentTypeHeader;

        private ICommand m_closeRearrangeCommand;
        

        /// <summary>
        /// One entry per image expected during export, each holding a PageType name. GetTotalImages
        /// rebuilds this list, and each accepted returned image removes one matching entry, so a
        /// type with two expected pages appears twice.
        /// </summary>
        private List<string> m_imageList = new List<string>();
        /// <summary>
        /// One-based running index assigned to each exported image; GenerateReportsImageEvent
        /// resets it to 1 and each added image increments it.
        /// </summary>
        private int m_plotCount = 1;

        /// <summary>
        /// Resolved when the instance is constructed; its DatabaseInfo.Host supplies the database
        /// host shown in compliance mode.
        /// </summary>
        private IAccessControlService m_accessControlService = ServiceLocator.Current.GetInstance<IAccessControlService>();

        /// <summary>
        /// Callback set by the view with (page, isAdded, updateScroll); it runs after every insert
        /// or removal in the collection so the visible grid stays in step with it.
        /// </summary>
        public Action<ReportPage, bool, bool> UpdateReportGrid;

        /// <summary>
        /// Callback set by the view to redraw the grid; it runs after a PDF report is generated and
        /// after each PowerPoint slide is sent.
        /// </summary>
        public Action RefreshReportGrid;

        /// <summary>
        /// Callback set by the view to scroll back to the first page; it runs when rearrange mode
        /// toggles and through ScrollToFirstPage.
        /// </summary>
        public Action ScrollToCoverPage;

        #endregion


        #region Constructor

        /// <summary>
        /// Nothing is set up here; the command and the event subscriptions are created in the
        /// InitializeCommands and InitializeAggregateEvents overrides.
        /// </summary>
        [ImportingConstructor]
        public ReportGridViewModel(IEventAggregator eventAggregator,
            IExperimentService service, IExperimentsContainer container) :
            base(eventAggregator, service, container)
        {
            
        }

        #endregion

        #region Properties

        /// <summary>
        /// The guard skips the fan-out when the value is unchanged; otherwise SetExperimentType
        /// writes the new value to every page in the collection.
        /// </summary>
        private string ExperimentType
        {
            get { return m_experimentType; }
            set
            {
                if (m_experimentType == value)
                {
                    return;
                }
                m_experimentType = value;
                SetExperimentType(ExperimentType);
            }
        }

        /// <summary>
        /// Held as an already formatted date string; UpdateRunDate writes it to RunDate on plain
        /// pages, RunStartDate on containers and RunStartDateTime on the tabular view.
        /// </summary>
        private string RunStartDate
        {
            get { return m_runStartDate; }
            set
            {
                if (m_runStartDate == value)
                {
                    return;
                }
                m_runStartDate = value;
                UpdateRunDate();
            }
        }

        /// <summary>
        /// Written by RefreshExperimentDetails; when the value changes, UpdateExperimentName copies
        /// it to every listed page.
        /// </summary>
        private string ExperimentName
        {
            get { return m_experimentName; }
            set
            {
                if (m_experimentName == value)
                {
                    return;
                }
                m_experimentName = value;
                UpdateExperimentName();
            }
        }

        /// <summary>
        /// Set in compliance mode from the access control service; UpdateDatabaseHost copies a
        /// changed value to the listed pages.
        /// </summary>
        private string DatabaseHost
        {
            get { return m_databaseHost; }
            set
            {
                if (m_databaseHost == value)
                {
                    return;
                }
                m_databaseHost = value;
                UpdateDatabaseHost();
            }
        }

        /// <summary>
        /// Taken from the first plate run's instrument in RefreshExperimentDetails; a changed value
        /// is pushed to the listed pages.
        /// </summary>
        private string InstrumentName
        {
            get { return m_instrumentName; }
            set
            {
                if (m_instrumentName == value)
                {
                    return;
                }
                m_instrumentName = value;
                UpdateInstrumentName();
            }
        }

        /// <summary>
        /// Set to the localized application name in RefreshExperimentDetails; a changed value is
        /// pushed to the listed pages.
        /// </summary>
        private string InstrumentType
        {
            get { return m_instrumentType; }
            set
            {
                if (m_instrumentType == value)
                {
                    return;
                }
                m_instrumentType = value;
                UpdateInstrumentType();
            }
        }


        /// <summary>
        /// Exposes the base class aggregator so the view can publish or subscribe with the same
        /// instance.
        /// </summary>
        public IEventAggregator EventAggrigator
        {
            get { return m_eventAggregator; }
        }

        /// <summary>
        /// Toggling rearrange mode hides edit buttons on the cover page and the tabular view, and
        /// on whichever notes container applies: experiment notes for a single experiment, project
        /// notes for multiple experiments. Each change then scrolls to the cover page.
        /// </summary>
        public bool AllowRearrange
        {
            get { return m_allowRearrange; }
            set
            {
                if (m_allowRearrange == value)
                {
                    return;
                }
                m_allowRearrange = value;
                CoverPageView.IsEditButtonVisible = !m_allowRearrange;
                TabularResultsView.IsEditButtonVisible = !m_allowRearrange;
                if (!IsMultipleExperimentsType && ExperimentNotesReportPages != null)
                {
                    ExperimentNotesReportPages.ViewModel.IsEditButtonVisible = !m_allowRearrange;
                }
                if (IsMultipleExperimentsType && ProjectNotesReportPages != null)
                {
                    ProjectNotesReportPages.ViewModel.IsEditButtonVisible = !m_allowRearrange;
                }
                if (ScrollToCoverPage != null)
                {
                    ScrollToCoverPage.Invoke();
                }
                RaisePropertyChanged(() => AllowRearrange);
            }
        }

        /// <summary>
        /// Bound by the view; InitializeCommands sets it to a command that leaves rearrange mode.
        /// </summary>
        public ICommand CloseRearrangeCommand
        {
            get { return m_closeRearrangeCommand; }
            set
            {
                if (m_closeRearrangeCommand == value)
                {
                    return;
                }
                m_closeRearrangeCommand = value;
                RaisePropertyChanged(() => CloseRearrangeCommand);
            }
        }
       

        #endregion

        #region Report Page Views

        /// <summary>
        /// Single-view report pages, each created on its first selection in
        /// HandleItemsPanelSelectionEvent and released in Cleanup.
        /// </summary>
        private CoverPageReportView CoverPageView { get; set; }

        private ThermalProfileReportView ThermalProfileView { get; set; }

        private PlateSetupReportView PlateSetupView { get; set; }

        private RawDataPlotsReportView RawDataPlotsReportView { get; set; }

        private InstrumentErrorReportView InstrumentErrorReportView{ get; set; }

        private AnalysisCriteriaReportView AnalysisCriteriaReportView { get; set; }

        private ConsolidatedPlotsReportView ConsolidatedPlotsReportView { get; set; }

        /// <summary>
        /// Containers that hold one or more sub-pages; GetReportPage maps a PageType to the
        /// matching container so that fan-out and layout code can find it.
        /// </summary>
        private MultipleReportPageView ExperimentNotesReportPages { get; set; }

        private MultipleReportPageView ProjectNotesReportPages { get; set; }

        private MultipleReportPageView AmplificationPlotsReportPages { get; set; }

        private MultipleReportPageView AllelePlotsReportPages { get; set; }

        private MultipleReportPageView RelativeQuantityPlotsReportPages { get; set; }

        private MultipleReportPageView MeltRawDerivativePlotsReportPages { get; set; }

        private MultipleReportPageView MeltDifferentialPlotsReportPages { get; set; }

        private MultipleReportPageView StandardPlotsReportPages { get; set; }

        private MultipleReportPageView PopulationDistributionReportPages { get; set; }

        /// <summary>
        /// The tabular results view is supplied by MEF rather than created on selection; the
        /// TabularResults branch of HandleItemsPanelSelectionEvent does nothing when it is absent.
        /// </summary>
        [Import]
        private TabularResultsItemView TabularResultsView
        {
            get { return m_tabularResultsView; }
            set
            {
                if (m_tabularResultsView == value)
                {
                    return;
                }
                m_tabularResultsView = value;
            }
        }

        /// <summary>
        /// Export target used when the save type is PowerPoint.
        /// </summary>
        [Import]
        private IPowerPoint PowerPointService { get; set; }

        /// <summary>
        /// Resolved from the service locator on first read and cached. Cleanup assigns null, so a
        /// later read would resolve it again.
        /// </summary>
        public IPdf PdfService
        {
            get
            {
                if (m_pdfService != null)
                {
                    return m_pdfService;
                }
                m_pdfService = ServiceLocator.Current.GetInstance<IPdf>();
                return m_pdfService;
            }
            set
            {
                m_pdfService = value;
            }
        }
#endregion

        #region Report Page Info

        /// <summary>
        /// Sums GetPageCount over every listed page, so one container holding several pages adds
        /// its whole count.
        /// </summary>
        private int PageCount
        {
            get
            {
                var pageCount = 0;
                foreach (IReportPage page in m_reportViewCollection)
                {
                    pageCount += page.GetPageCount();
                }

                return pageCount;
            }
        }

        /// <summary>
        /// Counts distinct PageType values rather than entries, so sub-pages of one type count
        /// once; for example, types [CoverPage, AmplificationPlots, AmplificationPlots] give 2.
        /// </summary>
        public int ItemCount
        {
            get
            {
                var list = m_reportViewCollection.Select(p => p.PageType).ToList();
                var count = 0;
                if (list.Count > 0)
                {
                    count = list.Distinct().ToList().Count;
                }
                return count;
            }
        }

        /// <summary>
        /// Getter fills the format string with live counts; for example, 3 item types spread over 7
        /// pages produce the localized "total items: 3 | total pages: 7".
        /// </summary>
        public string ReportStatus
        {
            get { return String.Format(m_reportStatus, ItemCount, PageCount); }
            set
            {
                m_reportStatus = value;
                RaisePropertyChanged("ReportStatus");
            }
        }

        /// <summary>
        /// Always stores the value and raises the change; values other than 1, 2 or 3 leave
        /// PanelMode as it is.
        /// </summary>
        public int SliderValue
        {
            get { return m_sliderValue; }
            set
            {
                m_sliderValue = value;
                RaisePropertyChanged("SliderValue");

                switch (value)
                {
                    case 1:
                        PanelMode = PanelMode.Single;
                        break;
                    case 2:
                        PanelMode = PanelMode.Two;
                        break;
                    case 3:
                        PanelMode = PanelMode.Four;
                        break;
                }
            }
        }

        /// <summary>
        /// Switching the mode re-lays out every multi-page container present in the collection and,
        /// if it is selected, the tabular view, without scrolling.
        /// </summary>
        public PanelMode PanelMode
        {
            get { return m_panelMode; }
            set
            {
                if (m_panelMode == value)
                {
                    return;
                }
                m_panelMode = value;
                RaisePropertyChanged("PanelMode");

                // Distinct types make sure each container is re-laid out once even when several of
                // its sub-pages are listed.
                var list = m_reportViewCollection.Select(p => p.PageType).ToList();
                if (list.Count > 0)
                {
                    foreach (var pageType in list.Distinct())
                    {
                        // Returns null for single-view types such as CoverPage, which need no
                        // re-layout.
                        var pageView = GetReportPage(pageType);
                        if (pageView != null)
                        {
                            UpdateReportPages(pageView, false);
                        }
                    }
                }

                if (m_isTabularResultViewAdded)
                {
                    UpdateTabularResultView(false);
                }
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// The command can run only while rearrange mode is on, and running it turns rearrange mode
        /// off.
        /// </summary>
        protected override void InitializeCommands()
        {
            base.InitializeCommands();
            CloseRearrangeCommand = new RelayCommand(param => { AllowRearrange = false; }, param => AllowRearrange);
        }

        /// <summary>
        /// Every subscription except ReturnReportImageEvent passes a filter on this instance's Key
        /// and keeps a strong subscriber reference, so the handlers stay attached until
        /// UnsubscribeEventAggregatorEvents removes them by token.
        /// </summary>
        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();

            #region ModifyTabularResultPages 

            // A true payload re-lays out the tabular pages if they are selected; false takes them
            // out of the grid.
            m_modifyTabularResultPagesEventToken =
                m_eventAggregator.GetEvent<ModifyTabularResultPagesEvent>().Subscribe(n =>
                {
                    HandleTabularReportPagesCollectionModified(n.Value);
                }, ThreadOption.PublisherThread, true, n => n.Key == Key);

            #endregion

            #region ModifyReportPages Event
            // Reacts only to page changes raised for this key by the report-generation module.
            m_modifyReportPagesEventToken =
                m_eventAggregator.GetEvent<UpdateResultPages>().Subscribe(n =>
                {
                    HandleReportPagesCollectionModified(n.PageType, n.AddInUI);
                }, ThreadOption.PublisherThread, true, 
                n => n.Key == Key && n.ResultsModule == ResultsModule.ReportGeneration);

            #endregion

            #region PageIndexChanged Event

            // The payload pairs a PageType with a target position. All listed entries of that type
            // are moved to that position, and then every entry from that position on gets its
            // PageIndex renumbered. For example, [Cover, Plate, Thermal] with (Thermal, 1) becomes
            // [Cover, Thermal, Plate], with Thermal at 1 and Plate at 2. When several entries
            // share the type, each one is inserted at the same position in turn, which reverses
            // their relative order.
            m_indexChangeEventToken = m_eventAggregator.GetEvent<PageIndexChangedEvent>()
                .Subscribe(n =>
                {
                    var viewCollection = m_reportViewCollection;
                    var settings = viewCollection.Where(setting =>
                        (setting as IReportPage).PageType == n.Value.Key).ToList();
                    for (int i = 0; i < settings.Count; i++)
                    {
                        m_reportViewCollection.Remove(settings[i]);
                        m_reportViewCollection.Insert(n.Value.Value, settings[i]);
                        for (int j = n.Value.Value; j < m_reportViewCollection.Count; j++)
                        {
                            var reportPage = m_reportViewCollection[j];
                            // Containers and the tabular view keep the index on the owning view,
                            // so the owning view's PageIndex is updated instead of the entry's
                            // own.
                            var plotPageView = GetReportPage(reportPage.PageType);

                            if (plotPageView != null)
                            {
                                plotPageView.PageIndex = j;
                            }
                            else if (reportPage.PageType == PageType.TabularResults)
                            {
                                TabularResultsView.PageIndex = j;
                            }
                            else
                            {
                                reportPage.PageIndex = j;
                            }
                        }    
                    }
                    
                }, ThreadOption.PublisherThread, true,
                    n => n.Key == Key);
            #endregion

            #region ScrollToCoverPage

            // This event's payload is the key string itself, so the filter compares it directly.
            m_scrollToCoverPageEventToken = m_eventAggregator.GetEvent<ScrollToCoverPageEvent>()
                .Subscribe(n => { ScrollToFirstPage(); },
                        ThreadOption.UIThread, true,
                    n => n == Key);
            #endregion

            #region ItemsPanelSelectionEvent
            // Handled on the UI thread because a selection creates views and changes StackPanel
            // children.
            m_itemsPanelSelectionEventToken = m_eventAggregator.GetEvent<ItemsPanelSelectionEvent>()
                .Subscribe(n =>
                {
                    HandleItemsPanelSelectionEvent(n.Value);

                }, ThreadOption.UIThread, true,
                    n => n.Key == Key);
            #endregion

            #region ExperimentNameVisibilityChangeEvent
            // Each visibility event below stores its flag in the current settings and applies it
            // to the pages already listed.
            m_experimentNameVisibilityChangeEventToken = m_eventAggregator.GetEvent<ExperimentNameVisibilityChangeEvent>()
                .Subscribe(n =>
                {
                    UpdateExperimentNameVisibility(n.Value);
                },
                        ThreadOption.UIThread, true,
                    n => n.Key == Key);
            #endregion

            #region ExperimentTypeVisibilityChangeEvent
            // The stored flag is forced to false for multiple-experiment reports inside
            // UpdateExperimentTypeVisibility.
            m_experimentTypeVisibilityChangeEventToken = m_eventAggregator.GetEvent<ExperimentTypeVisibilityChangeEvent>()
                .Subscribe(n =>
                {
                    UpdateExperimentTypeVisibility(n.Value);
                },
                        ThreadOption.UIThread, true,
                    n => n.Key == Key);
            #endregion

            #region RunDateVisibilityChangeEvent
            m_runDateVisibilityChangeEventToken = m_eventAggregator.GetEvent<RunDateVisibilityChangeEvent>()
                .Subscribe(n =>
                {
                    UpdateRunDateVisibility(n.Value);
                },
                ThreadOption.UIThread, true,
                    n => n.Key == Key);
            #endregion

            #region ShowAnalysisSetting
            // Only the plot containers take this flag; see UpdateShowAnalysisSetting.
            m_showAnalysisSettingEventToken = m_eventAggregator.GetEvent<ShowAnalysisSettingEvent>()
                .Subscribe(n =>
                {
                    UpdateShowAnalysisSetting(n.Value);
                },
                        ThreadOption.UIThread, true,
                    n => n.Key == Key);
            #endregion

            #region PageNumberVisibilityChangeEvent
            m_pageNumberVisibilityChangeEventToken = m_eventAggregator.GetEvent<PageNumberVisibilityChangeEvent>()
                .Subscribe(n =>
                {
                    UpdatePageNumberVisiblity(n.Value);
                },
                        ThreadOption.UIThread, true,
                    n => n.Key == Key);
            #endregion

            #region DatabaseHostVisibilityChange
            // The host label can only become visible in compliance mode; see
            // UpdateDatabaseHostVisibility.
            m_databaseHostVisibilityChangeEventToken = m_eventAggregator.GetEvent<DatabaseHostVisibilityChangeEvent>()
                .Subscribe(n =>
                {
                    UpdateDatabaseHostVisibility(n.Value);
                },
                        ThreadOption.UIThread, true,
                    n => n.Key == Key);
            #endregion

            #region InstrumentNameVisibilityChange
            m_instrumentNameVisibilityChangeEventToken = m_eventAggregator.GetEvent<InstrumentNameVisibilityChangeEvent>()
                .Subscribe(n =>
                {
                    UpdateInstrumentNameVisibility(n.Value);
                },
                        ThreadOption.UIThread, true,
                    n => n.Key == Key);
            #endregion

            #region InstrumentTypeVisibilityChange
            m_instrumentTypeVisibilityChangeEventToken = m_eventAggregator.GetEvent<InstrumentTypeVisibilityChangeEvent>()
                .Subscribe(n =>
                {
                    UpdateInstrumentTypeVisibility(n.Value);
                },
                        ThreadOption.UIThread, true,
                    n => n.Key == Key);
            #endregion

            #region ReportSave Type Event

            // Only stores the save type; it takes effect at the next image-count and image-return
            // events.
            m_reportSaveTypeChangedEventToken = m_eventAggregator.GetEvent<ReportSaveTypeChangedEvent>()
             .Subscribe(n =>
             {
                 m_reportSaveType = n.Value;
             },
                        ThreadOption.UIThread, true,
                    n => n.Key == Key);
            #endregion

            #region ReportImageAmount Event

            // Runs only for the GenerateReport screen. It refreshes experiment details and the
            // cover page, then gives the active export service the expected image count;
            // GetTotalImages also rebuilds m_imageList as a side effect.
            m_reportImageAmountToken = m_eventAggregator.GetEvent<ImageAmountInReportEvent>().Subscribe(n =>
            {

                RefreshExperimentDetails();

                if (CoverPageView != null)
                {
                    if (CoverPageView.ViewModel != null)
                    {
                        if (CoverPageView.ViewModel.AddedInUI)
                        {
                            CoverPageView.ViewModel.UpdateCoverPageDetails();
                        }
                    }
                }

                // Recreates the expected-image list if it is missing, so that GetTotalImages has a
                // list to fill.
                if (m_imageList == null)
                {
                    m_imageList = new List<string>();
                }

                switch (m_reportSaveType)
                {
                    // The PDF service receives the raw experiment type, while PowerPoint receives
                    // labelled strings that respect the visibility settings.
                    case ReportSaveType.PDF:
                        if (PdfService != null)
                        {
                            PdfService.ReportImageQuantity(GetTotalImages(), false);
                            PdfService.ExperimentType = m_experimentType;
                        }
                        break;
                    case ReportSaveType.PowerPoint:
                        if (PowerPointService != null)
                        {
                            PowerPointService.ReportImageQuantity(GetTotalImages(), false);
                            // Each PowerPoint header is "label: value" when its visibility flag is
                            // set and an empty string otherwise, so hidden fields print nothing.
                            PowerPointService.ExperimentType = m_currentReportSetting.HasExperimentType
                                ? string.Format("{0}: {1}", LocalizationManager.ExperimentType, ExperimentType)
                                : string.Empty;
                            PowerPointService.InstrumentName = m_currentReportSetting.HasInstrumentName
                                ? string.Format("{0}: {1}", LocalizationManager.InstrumentName, InstrumentName)
                                : string.Empty;
                            PowerPointService.InstrumentType = m_currentReportSetting.HasInstrumentType
                              ? string.Format("{0}: {1}", LocalizationManager.InstrumentType, InstrumentType)
                              : string.Empty;
                            PowerPointService.DatabaseHost = m_currentReportSetting.HasDatabaseHost
                              ? string.Format("{0}: {1}", LocalizationManager.DatabaseHost, DatabaseHost)
                              : string.Empty;
                            
                        }
                        break;
                }

            }, ThreadOption.PublisherThread, true,
                n => n.Key == Key && n.Value == MajorScreen.GenerateReport);

            #endregion

            #region ReturnPlotImage

            // This subscription has no filter. An image is accepted only while its PageType name
            // is still in m_imageList, and each accepted image removes one entry, so extra images
            // of a type beyond the expected count are dropped. For example, with
            // ["ExperimentNotes", "ExperimentNotes"] expected, a third notes image is ignored.
            m_returnPlotImageToken =
                m_eventAggregator.GetEvent<ReturnReportImageEvent>().Subscribe(n =>
                    {
                        if (m_imageList.Contains(n.Value.PageType.ToString()))
                        {
                            switch (m_reportSaveType)
                            {
                                case ReportSaveType.PDF:
                                    AddToPdf(n.Value);
                                    break;
                                case ReportSaveType.PowerPoint:
                                    AddToPowerPoint(n.Value);
                                    break;
                            }
                            m_imageList.Remove(n.Value.PageType.ToString());
                            
                        }
                    }
                );

            #endregion

            #region GenerateReportImage

            // Resets the running index to 1, then asks each listed page in grid order for image
            // data in the current save format; the images come back through
            // ReturnReportImageEvent.
            m_generateReportImageToken = m_eventAggregator.GetEvent<GenerateReportsImageEvent>()
                .Subscribe(n =>
                {
                    m_plotCount = 1;
                    foreach (IReportPage reportPage in m_reportViewCollection)
                    {
                        reportPage.GetImageData(m_reportSaveType);
                    }
                }, ThreadOption.PublisherThread, true,
                    n => n.Key == Key && n.Value == MajorScreen.GenerateReport);

            #endregion

            #region PdfReportGeneratedEvent

            // Redraws the grid once the PDF has been written.
            m_pdfReportGeneratedEventToken = m_eventAggregator.GetEvent<PdfReportGeneratedEvent>()
                .Subscribe(n =>
                {
                    if (RefreshReportGrid != null)
                    {
                        RefreshReportGrid.Invoke();
                    }

                }, ThreadOption.UIThread, true,
                    n => n.Key == Key);

            #endregion

            #region GenerateReportSectionLoaded Event

            // Marks the section as loaded, so later selections render their content immediately,
            // and scrolls to the first page once the UI is idle.
            m_reportPageLoadedEventToken = m_eventAggregator
                                           .GetEvent<GenerateReportSectionLoadedEvent>().Subscribe(n =>
                                           {
                                               RefreshExperimentDetails();
                                               m_generateReportSectionLoaded = true;
                                               ScrollToFirstPage();
                                           },
                                       ThreadOption.UIThread, true, n => Key == n);

            #endregion

            #region SaveExperimentSucccessEvent
            // Ignored after cleanup; otherwise it reloads experiment details and, if the cover
            // page is shown, rebuilds and relayouts it to pick up the saved name and date.
            m_saveExperimentCompletedEventToken = m_eventAggregator
                                                    .GetEvent<SaveExperimentSucccessEvent>()
                                                    .Subscribe(n =>
                                                    {
                                                        if (IsCleaned)
                                                        {
                                                            return;
                                                        }
                                                        RefreshExperimentDetails();
                                                        if (CoverPageView != null)
                                                        {
                                                            if (CoverPageView.ViewModel != null)
                                                            {
                                                                if (CoverPageView.ViewModel.AddedInUI)
                                                                {
                                                                    CoverPageView.ViewModel.UpdateCoverPageDetails();
                                                                    CoverPageView.UpdateLayout();
                                                                }
                                                            }
                                                        }
                                                        
                                                    },
                                        ThreadOption.PublisherThread, true, n => Key == n.Key);
            #endregion


        }

        /// <summary>
        /// Runs after a new plate-run model is assigned. It sets experiment type and header labels
        /// to match single-experiment or multiple-experiment reports, makes sure the experiment
        /// notes container exists, and clears the loaded flag until
        /// GenerateReportSectionLoadedEvent arrives again.
        /// </summary>
        protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
            base.PostUpdateForNewMultiPlateRunScreenSetModel();

            if (m_multiPlateRunScreenSetModel != null && m_plateRunScreenSetModel != null)
            {
                ExperimentType = ApplicationConfigurations.GetExperimentType(m_multiPlateRunScreenSetModel);
                // Multiple-experiment reports label the name as a project name and the date as an
                // analysis date instead of a run date.
                var experimentNameHeader = IsMultipleExperimentsType ? 
                    LocalizationManager.ProjectName + ":" : LocalizationManager.ExperimentNameColon;
                UpdateExperimentNameHeader(experimentNameHeader);
                var runDateHeader = IsMultipleExperimentsType ?
                    LocalizationManager.AnalysisDate : LocalizationManager.RunDate;
                runDateHeader = runDateHeader + ":";
                UpdateRunDateHeader(runDateHeader);

                var instrumentNameHeader = LocalizationManager.InstrumentNameColon;
                UpdateInstrumentNameHeader(instrumentNameHeader);

                var instrumentTypeHeader = LocalizationManager.InstrumentTypeColon;
                UpdateInstrumentTypeHeader(instrumentTypeHeader);

                // Outside compliance mode the database host header is empty, and the host value is
                // not read here.
                if (ApplicationConfigurations.InComplianceMode)
                {
                    DatabaseHost = m_accessControlService.DatabaseInfo.Host;
                    var databaseHostHeader = LocalizationManager.DatabaseHostColon; 
                    UpdateDatabaseHostHeader(databaseHostHeader);
                                      
                }
                else
                {
                    var databaseHostHeader = string.Empty;
                    UpdateDatabaseHostHeader(databaseHostHeader);
                }

            }

            // The experiment notes container is created here ahead of any selection, with drop
            // enabled and its edit button hidden.
            if (ExperimentNotesReportPages == null)
            {
                ExperimentNotesReportPages = this.GetInstanceWithSameKey<MultipleReportPageView>(m_experimentService);
                ExperimentNotesReportPages.ViewModel = this.GetInstanceWithSameKey<ExperimentNotesPagesViewModel>(m_experimentService);
                ExperimentNotesReportPages.IsEditButtonVisible = false;
                ExperimentNotesReportPages.AllowDrop = true;
                ExperimentNotesReportPages.ViewModel.ItemName = LocalizationManager.GetLocalizedString(PageType.ExperimentNotes.ToString());
                ExperimentNotesReportPages.ViewModel.ResultsModule = ResultsModule.ReportGeneration;
            }

            // Pages selected before the section reloads are added without rendering their content.
            m_generateReportSectionLoaded = false;
        }


        /// <summary>
        /// Returns at once if cleanup already ran. Unsubscribing comes first because it needs both
        /// m_eventAggregator and m_reportViewCollection to remove pages from the grid, and both are
        /// set to null further down. Each created view then has its view model cleaned and its
        /// reference dropped before the base cleanup runs.
        /// </summary>
        protected override void Cleanup(bool isCleaning)
        {

            if (IsCleaned)
            {
                return;
            }
            if (isCleaning)
            {
                UnsubscribeEventAggregatorEvents();

                if (CoverPageView != null)
                {
                    CoverPageView.ViewModel.Cleanup();
                    CoverPageView = null;
                }

                if (ThermalProfileView != null)
                {
                    ThermalProfileView.ViewModel.Cleanup();
                    ThermalProfileView = null;
                }

                if (PlateSetupView != null)
                {
                    PlateSetupView.ViewModel.Cleanup();
                    PlateSetupView = null;
                }

                if (RawDataPlotsReportView != null)
                {
                    RawDataPlotsReportView.ViewModel.Cleanup();
                    RawDataPlotsReportView = null;
                }

                if (InstrumentErrorReportView != null)
                {
                    InstrumentErrorReportView.ViewModel.Cleanup();
                    InstrumentErrorReportView = null;
                }

                if (AnalysisCriteriaReportView != null)
                {
                    AnalysisCriteriaReportView.ViewModel.Cleanup();
                    AnalysisCriteriaReportView = null;
                }

                if (ConsolidatedPlotsReportView != null)
                {
                    ConsolidatedPlotsReportView.ViewModel.Cleanup();
                    ConsolidatedPlotsReportView = null;
                }

                if (ExperimentNotesReportPages != null)
                {
                    ExperimentNotesReportPages.ViewModel.Cleanup();
                    ExperimentNotesReportPages = null;
                }

                if (ProjectNotesReportPages != null)
                {
                    ProjectNotesReportPages.ViewModel.Cleanup();
                    ProjectNotesReportPages = null;
                }

                if (AmplificationPlotsReportPages != null)
                {
                    AmplificationPlotsReportPages.ViewModel.Cleanup();
                    AmplificationPlotsReportPages = null;
                }

                if (AllelePlotsReportPages != null)
                {
                    AllelePlotsReportPages.ViewModel.Cleanup();
                    AllelePlotsReportPages = null;
                }

                if (RelativeQuantityPlotsReportPages != null)
                {
                    RelativeQuantityPlotsReportPages.ViewModel.Cleanup();
                    RelativeQuantityPlotsReportPages = null;
                }

                if (MeltRawDerivativePlotsReportPages != null)
                {
                    MeltRawDerivativePlotsReportPages.ViewModel.Cleanup();
                    MeltRawDerivativePlotsReportPages = null;
                }

                if (MeltDifferentialPlotsReportPages != null)
                {
                    MeltDifferentialPlotsReportPages.ViewModel.Cleanup();
                    MeltDifferentialPlotsReportPages = null;
                }

                if (StandardPlotsReportPages != null)
                {
                    StandardPlotsReportPages.ViewModel.Cleanup();
                    StandardPlotsReportPages = null;
                }

                if (TabularResultsView != null)
                {
                    TabularResultsView.ViewModel.Cleanup();
                    TabularResultsView = null;
                }

                if (PopulationDistributionReportPages != null)
                {
                    PopulationDistributionReportPages.ViewModel.Cleanup();
                    PopulationDistributionReportPages = null;
                }

                // Releases both export services; PdfService would be looked up again if read
                // later.
                PowerPointService = null;
                PdfService = null;
                
                m_eventAggregator = null;
                m_reportViewCollection = null;
                m_currentReportSetting.PageDataCollection = null;
            }

            base.Cleanup(isCleaning);

        }

                
        #endregion

        #region Public Methods

        /// <summary>
        /// Queued at ApplicationIdle on the main window's dispatcher, so the scroll runs after
        /// pending layout work has finished.
        /// </summary>
        private void ScrollToFirstPage()
        {
            Application.Current.MainWindow.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                new Action(() =>
                {
                    if (ScrollToCoverPage != null)
                    {
                        ScrollToCoverPage.Invoke();
                    }
                }));
        }

        /// <summary>
        /// Same three-way dispatch as the other fan-out methods: containers take the value on their
        /// view model, tabular entries on the shared tabular view model, and any other page on
        /// itself.
        /// </summary>
        private void SetExperimentType(string experimentType)
        {
            foreach (var reportPage in m_reportViewCollection)
            {
                var page = reportPage as MultipleReportPageView;
                if (page != null)
                {
                    page.ViewModel.ExperimentType = experimentType;
                }
                else if (reportPage.PageType == PageType.TabularResults)
                {
                    TabularResultsView.ViewModel.ExperimentType = experimentType;
                }
                else
                {
                    reportPage.ExperimentType = experimentType;
                }
            }
        }

        /// <summary>
        /// Pushes the cached experiment name to every listed page using the container, tabular or
        /// plain-page dispatch.
        /// </summary>
        private void UpdateExperimentName()
        {
            foreach (var reportPage in m_reportViewCollection)
            {
                var page = reportPage as MultipleReportPageView;
                if (page != null)
                {
                    page.ViewModel.ExperimentName = ExperimentName;
                }
                else if (reportPage.PageType == PageType.TabularResults)
                {
                    TabularResultsView.ViewModel.ExperimentName = ExperimentName;
                }
                else
                {
                    reportPage.ExperimentName = ExperimentName;
                }
            }
        }

        /// <summary>
        /// Pushes the formatted run date; the tabular view model uses its RunStartDateTime property
        /// for it.
        /// </summary>
        private void UpdateRunDate()
        {
            foreach (var reportPage in m_reportViewCollection)
            {
                var page = reportPage as MultipleReportPageView;
                if (page != null)
                {
                    page.ViewModel.RunStartDate = RunStartDate;
                }
                else if (reportPage.PageType == PageType.TabularResults)
                {
                    TabularResultsView.ViewModel.RunStartDateTime = RunStartDate;
                }
                else
                {
                    reportPage.RunDate = RunStartDate;
                }
            }
        }

        /// <summary>
        /// Pushes the database host to every listed page using the same dispatch.
        /// </summary>
        private void UpdateDatabaseHost()
        {
            foreach (var reportPage in m_reportViewCollection)
            {
                var page = reportPage as MultipleReportPageView;
                if (page != null)
                {
                    page.ViewModel.DatabaseHost = DatabaseHost;
                }
                else if (reportPage.PageType == PageType.TabularResults)
                {
                    TabularResultsView.ViewModel.DatabaseHost = DatabaseHost;
                }
                else
                {
                    reportPage.DatabaseHost = DatabaseHost;
                }
            }
        }

        /// <summary>
        /// Pushes the instrument name to every listed page.
        /// </summary>
        private void UpdateInstrumentName()
        {
            foreach (var reportPage in m_reportViewCollection)
            {
                var page = reportPage as MultipleReportPageView;
                if (page != null)
                {
                    page.ViewModel.InstrumentName = InstrumentName;
                }
                else if (reportPage.PageType == PageType.TabularResults)
                {
                    TabularResultsView.ViewModel.InstrumentName = InstrumentName;
                }
                else
                {
                    reportPage.InstrumentName = InstrumentName;
                }
            }
        }

        /// <summary>
        /// Pushes the instrument type to every listed page.
        /// </summary>
        private void UpdateInstrumentType()
        {
            foreach (var reportPage in m_reportViewCollection)
            {
                var page = reportPage as MultipleReportPageView;
                if (page != null)
                {
                    page.ViewModel.InstrumentType = InstrumentType;
                }
                else if (reportPage.PageType == PageType.TabularResults)
                {
                    TabularResultsView.ViewModel.InstrumentType = InstrumentType;
                }
                else
                {
                    reportPage.InstrumentType = InstrumentType;
                }
            }
        }

        #region Private Methods

        /// <summary>
        /// Gives the image the next running index, sends it as a slide, redraws the grid, and only
        /// then advances the index, so slides are numbered 1, 2, 3 in arrival order.
        /// </summary>
        private void AddToPowerPoint(ReportPageData data)
        {
            if (PowerPointService != null)
            {
                data.PageIndex = m_plotCount;
                PowerPointService.SendToSlide(data);
                RefreshReportGrid.Invoke();
                m_plotCount++;
            }
        }

        /// <summary>
        /// Collects the entries that follow the tabular block. A TabularResultsReportView skips
        /// ahead by the number of tabular pages, and a TabularResultsItemView is stepped past;
        /// after either one, every later entry is collected. For example, [Cover,
        /// TabularReportView, T2, Plate] with two tabular pages returns [Plate].
        /// </summary>
        private List<ReportPage> RemoveTabularResultFromUI()
        {
            var pages = new List<ReportPage>();
            bool isTabularAdded = false;
            for (int i = 0; i < m_reportViewCollection.Count; )
            {
                if (isTabularAdded)
                {
                    pages.Add(m_reportViewCollection[i]);
                }

                if (m_reportViewCollection[i] is TabularResultsReportView)
                {
                    i = i + TabularResultsView.ViewModel.TabularResultPages.Count;
                    isTabularAdded = true;
                }
                else
                {
                    if (m_reportViewCollection[i] is TabularResultsItemView)
                    {
                        isTabularAdded = true;
                    }
                    i++;
                }
            }

            return pages;
        }

        /// <summary>
        /// Gives the image the next running index, sends it to the PDF page builder, then advances
        /// the index.
        /// </summary>
        private void AddToPdf(ReportPageData data)
        {
            if (PdfService != null)
            {
                data.PageIndex = m_plotCount;
                PdfService.SendToPdfPage(data);
                m_plotCount++;
            }
        }

        /// <summary>
        /// Detaches each stored subscription and nulls its token so that a repeated call skips it.
        /// Afterwards every listed page is removed from the grid through the callback and the
        /// collection is emptied. When called after Cleanup the collection is null and the method
        /// stops after the tokens.
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();

            if (m_modifyReportPagesEventToken != null)
            {
                m_eventAggregator.GetEvent<UpdateResultPages>().Unsubscribe(m_modifyReportPagesEventToken);
                m_modifyReportPagesEventToken = null;
            }

            if (m_modifyTabularResultPagesEventToken != null)
            {
                m_eventAggregator.GetEvent<ModifyTabularResultPagesEvent>().Unsubscribe(m_modifyTabularResultPagesEventToken);
                m_modifyTabularResultPagesEventToken = null;
            }

            if (m_itemsPanelSelectionEventToken != null)
            {
                m_eventAggregator.GetEvent<ItemsPanelSelectionEvent>().Unsubscribe(m_itemsPanelSelectionEventToken);
                m_itemsPanelSelectionEventToken = null;

            }

            if (m_experimentNameVisibilityChangeEventToken != null)
            {
                m_eventAggregator.GetEvent<ExperimentNameVisibilityChangeEvent>().Unsubscribe(m_experimentNameVisibilityChangeEventToken);
                m_experimentNameVisibilityChangeEventToken = null;

            }

            if (m_experimentTypeVisibilityChangeEventToken != null)
            {
                m_eventAggregator.GetEvent<ExperimentTypeVisibilityChangeEvent>().Unsubscribe(m_experimentTypeVisibilityChangeEventToken);
                m_experimentTypeVisibilityChangeEventToken = null;

            }

            if (m_runDateVisibilityChangeEventToken != null)
            {
                m_eventAggregator.GetEvent<RunDateVisibilityChangeEvent>().Unsubscribe(m_runDateVisibilityChangeEventToken);
                m_runDateVisibilityChangeEventToken = null;

            }

            if (m_pageNumberVisibilityChangeEventToken != null)
            {
                m_eventAggregator.GetEvent<PageNumberVisibilityChangeEvent>().Unsubscribe(m_pageNumberVisibilityChangeEventToken);
                m_pageNumberVisibilityChangeEventToken = null;
            }

            if (m_databaseHostVisibilityChangeEventToken != null)
            {
                m_eventAggregator.GetEvent<DatabaseHostVisibilityChangeEvent>().Unsubscribe(m_databaseHostVisibilityChangeEventToken);
                m_databaseHostVisibilityChangeEventToken = null;
            }

            if (m_instrumentNameVisibilityChangeEventToken != null)
            {
                m_eventAggregator.GetEvent<InstrumentNameVisibilityChangeEvent>().Unsubscribe(m_instrumentNameVisibilityChangeEventToken);
                m_instrumentNameVisibilityChangeEventToken = null;

            }

            if (m_instrumentTypeVisibilityChangeEventToken != null)
            {
                m_eventAggregator.GetEvent<InstrumentTypeVisibilityChangeEvent>().Unsubscribe(m_instrumentTypeVisibilityChangeEventToken);
                m_instrumentTypeVisibilityChangeEventToken = null;

            }

            if (m_showAnalysisSettingEventToken != null)
            {
                m_eventAggregator.GetEvent<ShowAnalysisSettingEvent>().Unsubscribe(m_showAnalysisSettingEventToken);
                m_showAnalysisSettingEventToken = null;
            }

            if (m_reportSaveTypeChangedEventToken != null)
            {
                m_eventAggregator.GetEvent<ReportSaveTypeChangedEvent>().Unsubscribe(m_reportSaveTypeChangedEventToken);
                m_reportSaveTypeChangedEventToken = null;
            }

            if (m_reportImageAmountToken != null)
            {
                m_eventAggregator.GetEvent<ImageAmountInReportEvent>().Unsubscribe(m_reportImageAmountToken);
                m_reportImageAmountToken = null;
            }

            if (m_returnPlotImageToken != null)
            {
                m_eventAggregator.GetEvent<ReturnReportImageEvent>().Unsubscribe(m_returnPlotImageToken);
                m_returnPlotImageToken = null;
            }

            if (m_generateReportImageToken != null)
            {
                m_eventAggregator.GetEvent<GenerateReportsImageEvent>().Unsubscribe(m_generateReportImageToken);
                m_generateReportImageToken = null;
            }

            if (m_pdfReportGeneratedEventToken != null)
            {
                m_eventAggregator.GetEvent<PdfReportGeneratedEvent>().Unsubscribe(m_pdfReportGeneratedEventToken);
                m_pdfReportGeneratedEventToken = null;
            }

            if (m_indexChangeEventToken != null)
            {
                m_eventAggregator.GetEvent<PageIndexChangedEvent>().Unsubscribe(m_indexChangeEventToken);
                m_indexChangeEventToken = null;
            }

            if (m_scrollToCoverPageEventToken != null)
            {
                m_eventAggregator.GetEvent<ScrollToCoverPageEvent>().Unsubscribe(m_scrollToCoverPageEventToken);
                m_scrollToCoverPageEventToken = null;
            }

            if (m_reportPageLoadedEventToken != null)
            {
                m_eventAggregator.GetEvent<GenerateReportSectionLoadedEvent>().Unsubscribe(m_reportPageLoadedEventToken);
                m_reportPageLoadedEventToken = null;
            }

            if (m_saveExperimentCompletedEventToken != null)
            {
                m_eventAggregator.GetEvent<SaveExperimentSucccessEvent>().Unsubscribe(m_saveExperimentCompletedEventToken);
                m_saveExperimentCompletedEventToken = null;
            }

            // The collection is null once Cleanup has run, so there are no pages left to remove.
            if (m_reportViewCollection == null) return;
            if (UpdateReportGrid != null)
            {
                foreach (var page in m_reportViewCollection)
                {
                    UpdateReportGrid.Invoke(page, false, false);
                }
            }
            m_reportViewCollection.Clear();
        }

        /// <summary>
        /// For each page type it creates the view on first selection, sets AddedInUI from the
        /// checkbox, and renders content right away only if checked and the section is loaded.
        /// Single-view pages are assigned to `page` and inserted or removed at the end; containers
        /// and the tabular view handle their own layout. The item count and the cover-page
        /// description are updated afterwards.
        /// </summary>
        private void HandleItemsPanelSelectionEvent(PageData pageData)
        {
            ReportPage page = null;
            switch (pageData.PageType)
            {
                case PageType.CoverPage:
                    if (CoverPageView == null)
                    {
                        CoverPageView = this.GetInstanceWithSameKey<CoverPageReportView>(m_experimentService);
                        // Drop is disabled only on the cover page, so it cannot be a drop target
                        // when pages are rearranged.
                        CoverPageView.AllowDrop = false;
                    }

                    CoverPageView.ViewModel.AddedInUI = pageData.IsChecked;

                    if (CoverPageView.ViewModel.AddedInUI && m_generateReportSectionLoaded)
                    {
                        CoverPageView.ViewModel.UpdateCoverPageDetails();
                    }

                    page = CoverPageView;
                    break;
                case PageType.PlateSetup:
                    if (PlateSetupView == null)
                    {
                        PlateSetupView = this.GetInstanceWithSameKey<PlateSetupReportView>(m_experimentService);
                        PlateSetupView.AllowDrop = true;
                    }
                    PlateSetupView.ViewModel.AddedInUI = pageData.IsChecked;

                    if (PlateSetupView.ViewModel.AddedInUI && m_generateReportSectionLoaded)
                    {
                        PlateSetupView.ViewModel.GetPlateSetupImage();
                    }

                    page = PlateSetupView;
                    break;
                case PageType.RawDataPlots:
                    if (RawDataPlotsReportView == null)
                    {
                        RawDataPlotsReportView = this.GetInstanceWithSameKey<RawDataPlotsReportView>(m_experimentService);
                        RawDataPlotsReportView.AllowDrop = true;
                    }
                    RawDataPlotsReportView.ViewModel.AddedInUI = pageData.IsChecked;

                    if (RawDataPlotsReportView.ViewModel.AddedInUI && m_generateReportSectionLoaded)
                    {
                        RawDataPlotsReportView.ViewModel.GetPlotImage();
                    }

                    page = RawDataPlotsReportView;
                    break;
                case PageType.AnalysisCriteria:
                    if (AnalysisCriteriaReportView == null)
                    {
                        AnalysisCriteriaReportView = this.GetInstanceWithSameKey<AnalysisCriteriaReportView>(m_experimentService);
                        AnalysisCriteriaReportView.AllowDrop = true;
                    }

                    AnalysisCriteriaReportView.ViewModel.AddedInUI = pageData.IsChecked;

                    if (AnalysisCriteriaReportView.ViewModel.AddedInUI && m_generateReportSectionLoaded)
                    {
                        AnalysisCriteriaReportView.ViewModel.GetAnalysisCriteriaImage();
                    }

                    page = AnalysisCriteriaReportView;
                    break;
                case PageType.ThermalProfile:
                    if (ThermalProfileView == null)
                    {
                        ThermalProfileView = this.GetInstanceWithSameKey<ThermalProfileReportView>(m_experimentService);
                        ThermalProfileView.AllowDrop = true;
                    }

                    ThermalProfileView.ViewModel.AddedInUI = pageData.IsChecked;

                    if (ThermalProfileView.ViewModel.AddedInUI && m_generateReportSectionLoaded)
                    {
                        ThermalProfileView.ViewModel.GetThermalProfileImage();
                    }

                    page = ThermalProfileView;
                    break;
                case PageType.RelativeQuantityPlots:
                    if (RelativeQuantityPlotsReportPages == null)
                    {
                        // Plot containers share one factory that sets their type, name and module.
                        RelativeQuantityPlotsReportPages = GetMultipleReportPageView(pageData.PageType);
                    }
                    RelativeQuantityPlotsReportPages.ViewModel.AddedInUI = pageData.IsChecked;
                    // Checked multi-page items refresh their pages before layout so
                    // UpdateReportPages sees the current sub-pages.
                    if (pageData.IsChecked && m_generateReportSectionLoaded)
                    {
                        RelativeQuantityPlotsReportPages.ViewModel.Refresh();
                    }
                    SetPageDataValues(RelativeQuantityPlotsReportPages, pageData);
                    break;
                case PageType.AllelePlots:
                    if (AllelePlotsReportPages == null)
                    {
                        AllelePlotsReportPages = GetMultipleReportPageView(pageData.PageType);
                    }
                    AllelePlotsReportPages.ViewModel.AddedInUI = pageData.IsChecked;

                    if (AllelePlotsReportPages.ViewModel.AddedInUI && m_generateReportSectionLoaded)
                    {
                        AllelePlotsReportPages.ViewModel.Refresh();
                    }

                    SetPageDataValues(AllelePlotsReportPages, pageData);
                    break;
                case PageType.EndpointPlots:
                    if (StandardPlotsReportPages == null)
                    {
                        StandardPlotsReportPages = GetMultipleReportPageView(pageData.PageType);
                    }
                    StandardPlotsReportPages.ViewModel.AddedInUI = pageData.IsChecked;

                    if (StandardPlotsReportPages.ViewModel.AddedInUI && m_generateReportSectionLoaded)
                    {
                        StandardPlotsReportPages.ViewModel.Refresh();
                    }

                    SetPageDataValues(StandardPlotsReportPages, pageData);
                    break;
                case PageType.AmplificationPlots:
                    if (AmplificationPlotsReportPages == null)
                    {
                        AmplificationPlotsReportPages = GetMultipleReportPageView(pageData.PageType);
                    }
                    AmplificationPlotsReportPages.ViewModel.AddedInUI = pageData.IsChecked;

                    if (AmplificationPlotsReportPages.ViewModel.AddedInUI && m_generateReportSectionLoaded)
                    {
                        AmplificationPlotsReportPages.ViewModel.Refresh();
                    }

                    SetPageDataValues(AmplificationPlotsReportPages, pageData);
                    break;
                case PageType.MeltDifferentialPlots:
                    if (MeltDifferentialPlotsReportPages == null)
                    {
                        MeltDifferentialPlotsReportPages = GetMultipleReportPageView(pageData.PageType);
                    }
                    MeltDifferentialPlotsReportPages.ViewModel.AddedInUI = pageData.IsChecked;

                    if (MeltDifferentialPlotsReportPages.ViewModel.AddedInUI && m_generateReportSectionLoaded)
                    {
                        MeltDifferentialPlotsReportPages.ViewModel.Refresh();
                    }

                    SetPageDataValues(MeltDifferentialPlotsReportPages, pageData);

                    break;
                case PageType.MeltRawDerivativePlots:
                    if (MeltRawDerivativePlotsReportPages == null)
                    {
                        MeltRawDerivativePlotsReportPages = GetMultipleReportPageView(pageData.PageType);
                    }
                    MeltRawDerivativePlotsReportPages.ViewModel.AddedInUI = pageData.IsChecked;

                    if (MeltRawDerivativePlotsReportPages.ViewModel.AddedInUI && m_generateReportSectionLoaded)
                    {
                        MeltRawDerivativePlotsReportPages.ViewModel.Refresh();
                    }


                    SetPageDataValues(MeltRawDerivativePlotsReportPages, pageData);
                    break;
                case PageType.ConsolidatedPlots:
                    if (ConsolidatedPlotsReportView == null)
                    {
                        ConsolidatedPlotsReportView = this.GetInstanceWithSameKey<ConsolidatedPlotsReportView>(m_experimentService);
                        ConsolidatedPlotsReportView.AllowDrop = true;
                    }
                    ConsolidatedPlotsReportView.ViewModel.AddedInUI = pageData.IsChecked;

                    if (ConsolidatedPlotsReportView.ViewModel.AddedInUI && m_generateReportSectionLoaded)
                    {
                        ConsolidatedPlotsReportView.ViewModel.GetPlotImage();
                    }

                    page = ConsolidatedPlotsReportView;
                    break;
                case PageType.ProjectNotes:
                    if (ProjectNotesReportPages == null)
                    {
                        ProjectNotesReportPages = this.GetInstanceWithSameKey<MultipleReportPageView>(m_experimentService);
                        ProjectNotesReportPages.ViewModel = this.GetInstanceWithSameKey<ExperimentNotesPagesViewModel>(m_experimentService);
                        ProjectNotesReportPages.ViewModel.PageType = PageType.ProjectNotes;
                        ProjectNotesReportPages.IsEditButtonVisible = false;
                        ProjectNotesReportPages.AllowDrop = true;
                        ProjectNotesReportPages.ViewModel.ItemName = LocalizationManager.GetLocalizedString(PageType.ProjectNotes.ToString());
                        ProjectNotesReportPages.ViewModel.ResultsModule = ResultsModule.ReportGeneration;
                    }

                    // The creation branch above has already assigned the container, so this block
                    // runs whenever the ProjectNotes case is reached.
                    if (ProjectNotesReportPages != null)
                    {
                        ProjectNotesReportPages.PageIndex = pageData.PageIndex;
                        ProjectNotesReportPages.ViewModel.AddedInUI = pageData.IsChecked;
                        if (pageData.IsChecked && m_generateReportSectionLoaded)
                        {
                            // Notes pages take the current header settings before they refresh so
                            // the regenerated pages show them.
                            SetCurrentSettings(ProjectNotesReportPages.ViewModel);
                            ProjectNotesReportPages.ViewModel.Refresh();
                        }

                        UpdateReportPages(ProjectNotesReportPages, true);
                    }
                    break;
                case PageType.ExperimentNotes:
                    if (ExperimentNotesReportPages == null)
                    {
                        ExperimentNotesReportPages = this.GetInstanceWithSameKey<MultipleReportPageView>(m_experimentService);
                        ExperimentNotesReportPages.ViewModel =
                            this.GetInstanceWithSameKey<ExperimentNotesPagesViewModel>(m_experimentService);
                        ExperimentNotesReportPages.ViewModel.PageType = PageType.ExperimentNotes;
                        ExperimentNotesReportPages.IsEditButtonVisible = false;
                        ExperimentNotesReportPages.AllowDrop = true;
                        ExperimentNotesReportPages.ViewModel.ItemName = LocalizationManager.GetLocalizedString(PageType.ExperimentNotes.ToString());
                        ExperimentNotesReportPages.ViewModel.ResultsModule = ResultsModule.ReportGeneration;
                    }

                    if (ExperimentNotesReportPages != null)
                    {
                        ExperimentNotesReportPages.PageIndex = pageData.PageIndex;
                        ExperimentNotesReportPages.ViewModel.AddedInUI = pageData.IsChecked;

                        if (pageData.IsChecked && m_generateReportSectionLoaded)
                        {
                            SetCurrentSettings(ExperimentNotesReportPages.ViewModel);
                            ExperimentNotesReportPages.ViewModel.Refresh();
                        }
                    }

                    UpdateReportPages(ExperimentNotesReportPages, true);
                    break;

                // AddedInUI is not set for the instrument error view; its text is loaded only
                // once, when the view is created.
                case PageType.InstrumentError:
                    if (InstrumentErrorReportView == null) 
                    {
                        InstrumentErrorReportView = this.GetInstanceWithSameKey<InstrumentErrorReportView>(m_experimentService);
                        InstrumentErrorReportView.ViewModel.GetInstrumentErrorText();
                        InstrumentErrorReportView.AllowDrop = true;
                    }
                    page = InstrumentErrorReportView;
                    break;
                case PageType.TabularResults:

                    // Returning here also skips the ReportStatus and cover description updates at
                    // the end of the method.
                    if (TabularResultsView == null)
                    {
                        return;
                    }
                    TabularResultsView.AllowDrop = true;
                    TabularResultsView.PageIndex = pageData.PageIndex;
                    TabularResultsView.ViewModel.UpdateReportDataColumnSetting(pageData.ColumnConfigInfoCollection);

                    // Copies every current header setting and value onto the tabular view model
                    // when it is checked, since the fan-out methods only reach pages already in
                    // the collection.
                    if (pageData.IsChecked)
                    {
                        TabularResultsView.ViewModel.IsTitleLabelExperimentNameVisible =
                                m_currentReportSetting.HasExperimentName;
                        TabularResultsView.ViewModel.IsTitleExperimentTypeVisible =
                                m_currentReportSetting.HasExperimentType;
                        TabularResultsView.ViewModel.IsFooterPageNumberVisible = m_currentReportSetting.HasPageNumber;
                        TabularResultsView.ViewModel.IsTitleLabelRunTimeVisible = m_currentReportSetting.HasRunDate;

                        if (ApplicationConfigurations.InComplianceMode)
                        {
                            TabularResultsView.ViewModel.IsTitleLabelDatabaseHostVisible =
                                    m_currentReportSetting.HasDatabaseHost;
                            TabularResultsView.ViewModel.TitleDatabaseHostHeader = m_titleDatabaseHostHeader;
                            TabularResultsView.ViewModel.DatabaseHost = DatabaseHost;
                        }
                        else
                        {
                            TabularResultsView.ViewModel.IsTitleLabelDatabaseHostVisible = false;
                            TabularResultsView.ViewModel.TitleDatabaseHostHeader = string.Empty;
                            TabularResultsView.ViewModel.DatabaseHost = string.Empty;
                        }
    
                        TabularResultsView.ViewModel.IsTitleLabelInstrumentNameVisible =
                                m_currentReportSetting.HasInstrumentName;
                        TabularResultsView.ViewModel.IsTitleLabelInstrumentTypeVisible =
                                m_currentReportSetting.HasInstrumentType;

                        TabularResultsView.ViewModel.TitleExperimentHeader = m_titleExperimentHeader;
                        TabularResultsView.ViewModel.TitleRunDateHeader = m_titleRunDateHeader;
       
                        TabularResultsView.ViewModel.TitleInstrumentNameHeader = m_titleInstrumentNameHeader;
                        TabularResultsView.ViewModel.TitleInstrumentTypeHeader = m_titleInstrumentTypeHeader;

                        TabularResultsView.ViewModel.ExperimentType = ExperimentType;
                        TabularResultsView.ViewModel.RunStartDateTime = RunStartDate;
                        TabularResultsView.ViewModel.ExperimentName = ExperimentName;
                        TabularResultsView.ViewModel.InstrumentName = InstrumentName;
                        TabularResultsView.ViewModel.InstrumentType = InstrumentType;

                    }
                    // Recorded before layout because ReaarangePageNumber and
                    // UpdateTabularResultView read it.
                    m_isTabularResultViewAdded = pageData.IsChecked;
                    if (TabularResultsView.ViewModel.TabularResultPages != null)
                    {
                        // In Single mode each tabular sub-page is taken out of the view's
                        // StackPanel and inserted on its own at the selected index, and only the
                        // first one scrolls; with no sub-pages the view itself is inserted.
                        if (PanelMode == PanelMode.Single)
                        {
                            if (TabularResultsView.ViewModel.TabularResultPages.Count == 0)
                            {
                                UpdateCollectionAndReportGrid(TabularResultsView, pageData.IsChecked, true);
                            }
                            else
                            {
                                for (int i = 0; i < TabularResultsView.ViewModel.TabularResultPages.Count; i++)
                                {
                                    var tabularResult = TabularResultsView.ViewModel.TabularResultPages[i];
                                    if (TabularResultsView.StackPanel.Children.Contains(tabularResult))
                                    {
                                        TabularResultsView.StackPanel.Children.Remove(tabularResult);
                                    }
                                    TabularResultsView.ViewModel.TabularResultPages[i].PageIndex =
                                            pageData.PageIndex;
                                    UpdateCollectionAndReportGrid(TabularResultsView.ViewModel.TabularResultPages[i],
                                        pageData.IsChecked, i == 0);
                                    
                                }
                            }

                        }
                        else
                        {
                            // In other modes the sub-pages are stacked inside the view, and the
                            // view is inserted as one entry.
                            UpdateTabularResultView(true);
                            UpdateCollectionAndReportGrid(TabularResultsView, pageData.IsChecked, true);
                        }
                        if (TabularResultsView.ViewModel.TabularResultPages.Count != 0)
                        {
                            TabularResultsView.ViewModel.CreateTabularResultPages();
                        }
                    }
 
                    break;
                case PageType.PopulationDistribution:
                    if (PopulationDistributionReportPages == null)
                    {
                        PopulationDistributionReportPages = GetMultipleReportPageView(pageData.PageType);
                    }
                    PopulationDistributionReportPages.ViewModel.AddedInUI = pageData.IsChecked;
                    PopulationDistributionReportPages.ViewModel.ItemName = LocalizationManager.GetLocalizedString(PageType.PopulationDistribution.ToString());
                    if (PopulationDistributionReportPages.ViewModel.AddedInUI && m_generateReportSectionLoaded)
                    {
                        PopulationDistributionReportPages.ViewModel.Refresh();
                    }
                    SetPageDataValues(PopulationDistributionReportPages, pageData);
                    break;
                default:
                    break;
            }

            // Only single-view pages reach this point with `page` set; they take the selected
            // index and are then inserted or removed.
            if ((page != null) && (pageData.PageType != PageType.TabularResults) && (pageData.PageType != PageType.ExperimentNotes))
            {
                page.PageIndex = pageData.PageIndex;
                UpdateCollectionAndReportGrid(page, pageData.IsChecked, true);
            }

            RaisePropertyChanged("ReportStatus");

            // Republishes the "Include ..." text so the cover page lists the item types now
            // selected.
            UpdateCoverPageDescription();
            
        }

        /// <summary>
        /// Sets the container's index, applies current settings if checked, then lays it out with
        /// scrolling to its first page; nothing happens when either argument is null.
        /// </summary>
        private void SetPageDataValues(MultipleReportPageView plotsReportPage, PageData pageData)
        {
            if ((plotsReportPage == null) || (pageData == null))
            {
                return;
            }
            plotsReportPage.PageIndex = pageData.PageIndex;
            if (pageData.IsChecked)
            {
                SetCurrentSettings(plotsReportPage.ViewModel);
            }
            UpdateReportPages(plotsReportPage, true);
        }

        /// <summary>
        /// Builds a container backed by PlotsPagesViewModel. The edit button is shown only for
        /// experiment notes in a single-experiment report or for project notes, so for plot types
        /// it stays hidden.
        /// </summary>
        private MultipleReportPageView GetMultipleReportPageView(PageType pageType)
        {
            var pageView = this.GetInstanceWithSameKey<MultipleReportPageView>(m_experimentService);
            pageView.ViewModel = this.GetInstanceWithSameKey<PlotsPagesViewModel>(m_experimentService);
            pageView.ViewModel.PageType = pageType;
            pageView.ViewModel.ItemName = LocalizationManager.GetLocalizedString(pageType.ToString());
            pageView.ViewModel.ResultsModule = ResultsModule.ReportGeneration;
            pageView.IsEditButtonVisible = pageType == PageType.ExperimentNotes && !IsMultipleExperimentsType ||
                                           pageType == PageType.ProjectNotes;
            pageView.AllowDrop = true;
            return pageView;
        }

        /// <summary>
        /// Copies every stored flag, header and value onto a container view model. Outside
        /// compliance mode the database host is blanked and its label hidden, whatever the stored
        /// flag says.
        /// </summary>
        private void SetCurrentSettings(MultiplePagesViewModelBase page)
        {
            if (page == null)
            {
                return;
            }
            page.IsTitleLabelExperimentNameVisible = m_currentReportSetting.HasExperimentName;
            page.IsTitleExperimentTypeVisible = m_currentReportSetting.HasExperimentType;
            page.IsFooterPageNumberVisible = m_currentReportSetting.HasPageNumber;
            page.IsTitleLabelRunTimeVisible = m_currentReportSetting.HasRunDate;

            if (ApplicationConfigurations.InComplianceMode)
            {
                page.IsTitleLabelDatabaseHostVisible = m_currentReportSetting.HasDatabaseHost;
                page.TitleDatabaseHostHeader = m_titleDatabaseHostHeader;
                page.DatabaseHost = DatabaseHost;
            }
            else
            {
                page.IsTitleLabelDatabaseHostVisible = false;
                page.TitleDatabaseHostHeader = string.Empty;
                page.DatabaseHost = string.Empty;
            }     

            page.IsTitleLabelInstrumentNameVisible = m_currentReportSetting.HasInstrumentName;
            page.IsTitleLabelInstrumentTypeVisible = m_currentReportSetting.HasInstrumentType;
            page.IsAnalysisSettingsVisible = m_currentReportSetting.ShowAnalysisSetting;

            page.TitleRunDateHeader = m_titleRunDateHeader;
            page.TitleExperimentHeader = m_titleExperimentHeader;

            page.TitleInstrumentNameHeader = m_titleInstrumentNameHeader;
            page.TitleInstrumentTypeHeader = m_titleInstrumentTypeHeader;

            page.RunStartDate = RunStartDate;
            page.ExperimentName = ExperimentName;
            page.ExperimentType = ExperimentType;
            page.InstrumentName = InstrumentName;
            page.InstrumentType = InstrumentType;
        }

        /// <summary>
        /// Builds "Include " followed by the localized names of the distinct non-cover page types
        /// in grid order, separated by ", ". For example, [Cover, PlateSetup, AmplificationPlots,
        /// AmplificationPlots] gives "Include PlateSetup, AmplificationPlots" in localized form.
        /// With no such pages the text becomes the localized "Include" plus the no-description
        /// text. The result is published with this Key.
        /// </summary>
        private void UpdateCoverPageDescription()
        {
            if (m_reportViewCollection == null)
            {
                return;
            }

            string str = string.Empty;

            var pages = m_reportViewCollection.Where(page => (page as IReportPage).PageType != PageType.CoverPage).ToList();
            if (pages.Count == 0)
            {
                str = LocalizationManager.Include + " " + LocalizationManager.NoDescription;
            }
            else
            {
                str = LocalizationManager.Include + " ";
                bool isFirst = true;
                var pageTypes = pages.Select(p => p.PageType).ToList();
                if (pageTypes.Count > 0)
                {
                    foreach (var pageType in pageTypes.Distinct())
                    {
                        if (!isFirst)
                        {
                            str += ", ";
                        }
                        str += LocalizationManager.GetLocalizedString(pageType.ToString());
                        isFirst = false;
                    }
                }
            }
            m_eventAggregator.GetEvent<CoverPageDescriptionModifiedEvent>().Publish(new KeyValuePair<string, string>(Key, str));
        }

        /// <summary>
        /// True re-lays out the tabular pages only when the tabular item is selected; false removes
        /// them.
        /// </summary>
        private void HandleTabularReportPagesCollectionModified(bool toAddInView)
        {
            if (toAddInView)
            {
                if (m_isTabularResultViewAdded)
                {
                    UpdateTabularResultView(false);
                }
            }
            else
            {
                ClearTabularResultView();
            }
        }

        /// <summary>
        /// Ignores types that have no container. Adding relays out only containers that are
        /// selected; removing clears their sub-pages.
        /// </summary>
        private void HandleReportPagesCollectionModified(PageType pageType, bool toAddInView)
        {
            MultipleReportPageView pageView = GetReportPage(pageType);
            if (pageView == null)
            {
                return;
            }

            if (toAddInView)
            {
                if (pageView.ViewModel.AddedInUI)
                {
                    UpdateReportPages(pageView, false);
                }
            }
            else
            {
                ClearReportPages(pageView);
            }
        }

        /// <summary>
        /// In Single mode each sub-page is removed from the collection and grid; in other modes
        /// sub-pages are only detached from the StackPanel. In both cases the container's own entry
        /// is left as it is.
        /// </summary>
        private void ClearReportPages(MultipleReportPageView pagesView)
        {
            foreach (var reportPage in pagesView.ViewModel.ReportPages)
            {
                if (PanelMode == PanelMode.Single)
                {
                    UpdateCollectionAndReportGrid(reportPage, false, false);
                }
                else
                {
                    if (pagesView.StackPanel.Children.Contains(reportPage))
                    {
                        pagesView.StackPanel.Children.Remove(reportPage);
                    }
                }
            }
        }

        /// <summary>
        /// Core layout for a container. In Single mode, or when it has at most one page, the
        /// container entry is removed and each sub-page is detached from the StackPanel and
        /// inserted on its own if the container is selected. Otherwise the sub-pages are pulled
        /// from the grid and stacked inside the container, and the container is inserted or removed
        /// according to AddedInUI. For example, three amplification pages in Two mode make one
        /// collection entry; in Single mode they make three.
        /// </summary>
        private void UpdateReportPages(MultipleReportPageView pagesView, bool scrollToPage)
        {
            if (pagesView == null) return;

            var isFirstPageToScroll = scrollToPage;
            if (PanelMode == PanelMode.Single || pagesView.ViewModel.ReportPages.Count <= 1)
            {
                // Removes the container entry first so it never sits beside its own sub-pages in
                // Single mode.
                UpdateCollectionAndReportGrid(pagesView, false, isFirstPageToScroll);
                foreach (var reportPage in pagesView.ViewModel.ReportPages)
                {
                    // Edit buttons stay on only for notes pages, and are hidden in rearrange mode.
                    reportPage.IsEditButtonVisible = (reportPage.PageType == PageType.ExperimentNotes && !IsMultipleExperimentsType ||
                                           reportPage.PageType == PageType.ProjectNotes) && !m_allowRearrange;
                    reportPage.IsItemNameVisible = true;
                    // Every sub-page takes the container's index. Because inserts go before the
                    // first entry with a larger index, the sub-pages land after each other in
                    // their original order.
                    reportPage.PageIndex = pagesView.PageIndex;

                    // Removing before re-adding lets an already listed sub-page be reinserted at
                    // its new index.
                    UpdateCollectionAndReportGrid(reportPage, false, false);

                    if (pagesView.StackPanel.Children.Contains(reportPage))
                    {
                        pagesView.StackPanel.Children.Remove(reportPage);
                    }

                    if (pagesView.ViewModel.AddedInUI)
                    {
                        UpdateCollectionAndReportGrid(reportPage, true, isFirstPageToScroll);
                    }

                    // Only the first sub-page asks the grid to scroll.
                    if (isFirstPageToScroll)
                    {
                        isFirstPageToScroll = false;
                    }
                }
                // An empty container still shows its own entry while selected, so the item does
                // not disappear from the grid.
                if (pagesView.ViewModel.ReportPages.Count == 0)
                {
                    UpdateCollectionAndReportGrid(pagesView, pagesView.ViewModel.AddedInUI, false);
                }

            }
            else
            {
                // Walks the sub-pages from last to first, taking each out of the grid and adding
                // it to the StackPanel if it is not there yet, with edit buttons and item names
                // hidden.
                for (int i = pagesView.ViewModel.ReportPages.Count - 1; i >= 0; i--)
                {
                    var reportPage = pagesView.ViewModel.ReportPages[i];

                    UpdateCollectionAndReportGrid(reportPage, false, false);
                    reportPage.IsEditButtonVisible = false;
                    reportPage.IsItemNameVisible = false;
                    if (!pagesView.StackPanel.Children.Contains(reportPage))
                    {
                        pagesView.StackPanel.Children.Add(reportPage);
                    }
                    
                }

                UpdateCollectionAndReportGrid(pagesView, pagesView.ViewModel.AddedInUI, false);
            }
        }

        /// <summary>
        /// Maps a page type to its container; single-view types and TabularResults return null, and
        /// the fan-out methods use that to pick their other branches.
        /// </summary>
        private MultipleReportPageView GetReportPage(PageType pageType)
        {
            switch (pageType)
            {
                case PageType.AmplificationPlots:
                    return AmplificationPlotsReportPages;
                case PageType.MeltDifferentialPlots:
                    return MeltDifferentialPlotsReportPages;
                case PageType.MeltRawDerivativePlots:
                    return MeltRawDerivativePlotsReportPages;
                case PageType.EndpointPlots:
                    return StandardPlotsReportPages;
                case PageType.RelativeQuantityPlots:
                    return RelativeQuantityPlotsReportPages;
                case PageType.AllelePlots:
                    return AllelePlotsReportPages;
                case PageType.PopulationDistribution:
                    return PopulationDistributionReportPages;
                case PageType.ExperimentNotes:
                    return ExperimentNotesReportPages;
                case PageType.ProjectNotes:
                    return ProjectNotesReportPages;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Lays tabular sub-pages out individually: each shows its edit button and name, takes the
        /// tabular view's index, and is moved out of the StackPanel. The tabular view's own entry
        /// is removed, and each sub-page is reinserted only while the tabular item is selected,
        /// with scrolling only on the first.
        /// </summary>
        private void ReaarangePageNumber(bool isFirstPage)
        {
            foreach (var tabularResultView in TabularResultsView.ViewModel.TabularResultPages)
            {
                tabularResultView.IsEditButtonVisible = true;
                tabularResultView.IsItemNameVisible = true;
                tabularResultView.PageIndex = TabularResultsView.PageIndex;

                UpdateCollectionAndReportGrid(TabularResultsView, false, false);

                if (TabularResultsView.StackPanel.Children.Contains(tabularResultView))
                {
                    TabularResultsView.StackPanel.Children.Remove(tabularResultView);
                }

                if (m_isTabularResultViewAdded)
                {
                    UpdateCollectionAndReportGrid(tabularResultView, true, isFirstPage);
                }

                if (isFirstPage)
                {
                    isFirstPage = false;
                }
            }
        }

        /// <summary>
        /// First spreads the tabular sub-pages into the grid; outside Single mode it then stacks
        /// them back inside the tabular view and reinserts that view as one entry.
        /// </summary>
        private void UpdateTabularResultView(bool scrollToPage)
        {
            var isFirstPageToScroll = scrollToPage;
            ReaarangePageNumber(isFirstPageToScroll);

            if (PanelMode != PanelMode.Single)
            {
                for (int i = 0; i <= TabularResultsView.ViewModel.TabularResultPages.Count - 1; i++)
                {
                    var tabularResultView = TabularResultsView.ViewModel.TabularResultPages[i];
                    UpdateCollectionAndReportGrid(tabularResultView, false, false);
                    tabularResultView.IsEditButtonVisible = false;
                    tabularResultView.IsItemNameVisible = false;
                    if (!TabularResultsView.StackPanel.Children.Contains(tabularResultView))
                    {
                        TabularResultsView.StackPanel.Children.Add(tabularResultView);
                    }

                    if (m_isTabularResultViewAdded)
                    {
                        // Inserting the view is repeated for each sub-page, but the Contains check
                        // in UpdateCollectionAndReportGrid keeps it to a single entry.
                        UpdateCollectionAndReportGrid(TabularResultsView, true, false);
                    }
                }
            }
        }

        /// <summary>
        /// Single mode removes each tabular sub-page from the grid; other modes only detach it from
        /// the StackPanel.
        /// </summary>
        private void ClearTabularResultView()
        {
            foreach (var tabularResultView in TabularResultsView.ViewModel.TabularResultPages)
            {
                if (PanelMode == PanelMode.Single)
                {
                    UpdateCollectionAndReportGrid(tabularResultView, false, false);
                }
                else
                {
                    if (TabularResultsView.StackPanel.Children.Contains(tabularResultView))
                    {
                        TabularResultsView.StackPanel.Children.Remove(tabularResultView);
                    }
                }
            }
        }

        /// <summary>
        /// Inserts the page before the first listed entry whose PageIndex is larger, or at the end
        /// if there is none. For example, indices [0, 2, 5] with a new page at 3 give [0, 2, 3, 5],
        /// and a new page at 5 goes after the existing 5. A page already listed is not added twice.
        /// Removal is by reference, and the grid callback runs in every case.
        /// </summary>
        private void UpdateCollectionAndReportGrid(ReportPage page, bool isAdded, bool updateScroll)
        {
            if (isAdded)
            {
                if (!m_reportViewCollection.Contains(page))
                {
                    int newPageIndex = m_reportViewCollection.Count;

                    foreach (var reportPage in m_reportViewCollection)
                    {
                        if (reportPage.PageIndex > page.PageIndex)
                        {
                            newPageIndex = m_reportViewCollection.IndexOf(reportPage);
                            break;
                        }
                    }

                    m_reportViewCollection.Insert(newPageIndex, page);
                }

                // Single-view page types get the current header settings each time they are added,
                // even when already listed; containers and tabular pages get theirs through
                // SetCurrentSettings or the tabular branch.
                if (page.PageType == PageType.AnalysisCriteria || page.PageType == PageType.ConsolidatedPlots ||
                    page.PageType == PageType.InstrumentError || page.PageType == PageType.PlateSetup ||
                    page.PageType == PageType.RawDataPlots || page.PageType == PageType.ThermalProfile)
                {
                    SetReportSetting(page);
                }
            }
            else
            {
                m_reportViewCollection.Remove(page);
            }

            if (UpdateReportGrid != null)
            {
                UpdateReportGrid.Invoke(page, isAdded, updateScroll);
            }
        }

        /// <summary>
        /// Applies the stored flags, headers and experiment values to a single-view page. Outside
        /// compliance mode the database host label is hidden and its text blanked.
        /// </summary>
        private void SetReportSetting(ReportPage page)
        {
            page.IsTitleLabelExperimentNameVisible = m_currentReportSetting.HasExperimentName;
            page.IsTitleExperimentTypeVisible = m_currentReportSetting.HasExperimentType;
            page.IsAnalysisSettingsVisible = m_currentReportSetting.ShowAnalysisSetting;
            page.IsFooterPageNumberVisible = m_currentReportSetting.HasPageNumber;
            page.IsTitleLabelRunTimeVisible = m_currentReportSetting.HasRunDate;

            if (ApplicationConfigurations.InComplianceMode)
            {
                page.IsTitleLabelDatabaseHostVisible = m_currentReportSetting.HasDatabaseHost;
                page.TitleDatabaseHostHeader = m_titleDatabaseHostHeader;
                page.DatabaseHost = DatabaseHost;
            }
            else
            {
                page.IsTitleLabelDatabaseHostVisible = false;
                page.TitleDatabaseHostHeader = string.Empty;
                page.DatabaseHost = string.Empty;
            }

           
            page.IsTitleLabelInstrumentNameVisible = m_currentReportSetting.HasInstrumentName;
            page.IsTitleLabelInstrumentTypeVisible = m_currentReportSetting.HasInstrumentType;

            page.TitleRunDateHeader = m_titleRunDateHeader;
            page.TitleExperimentHeader = m_titleExperimentHeader;

            page.TitleInstrumentNameHeader = m_titleInstrumentNameHeader;
            page.TitleInstrumentTypeHeader = m_titleInstrumentTypeHeader;

            page.ExperimentName = ExperimentName;
            page.RunDate = RunStartDate;
            page.ExperimentType = ExperimentType;
            page.InstrumentName = InstrumentName;
            page.InstrumentType = InstrumentType;
        }

        /// <summary>
        /// Each visibility update stores the flag first, so pages added later pick it up, and then
        /// updates the listed pages other than the cover page.
        /// </summary>
        private void UpdateExperimentNameVisibility(bool isVisible)
        {
            m_currentReportSetting.HasExperimentName = isVisible;
            foreach (var reportPage in m_reportViewCollection.Where(page => page.PageType != PageType.CoverPage))
            {
                var page = GetReportPage(reportPage.PageType);
                if (page != null)
                {
                    page.ViewModel.IsTitleLabelExperimentNameVisible = isVisible;
                }
                else if (reportPage.PageType == PageType.TabularResults)
                {
                    TabularResultsView.ViewModel.IsTitleLabelExperimentNameVisible = isVisible;

                }
                else
                {
                    reportPage.IsTitleLabelExperimentNameVisible = isVisible;
                }
            }
        }

        /// <summary>
        /// The database host label can be shown only in compliance mode; otherwise it is forced
        /// hidden even when the stored flag is true.
        /// </summary>
        private void UpdateDatabaseHostVisibility(bool isVisible)
        {
            m_currentReportSetting.HasDatabaseHost = isVisible;
            foreach (var reportPage in m_reportViewCollection.Where(page => page.PageType != PageType.CoverPage))
            {
                var page = GetReportPage(reportPage.PageType);
                if (page != null)
                {
                    page.ViewModel.IsTitleLabelDatabaseHostVisible =
                        ApplicationConfigurations.InComplianceMode ? m_currentReportSetting.HasDatabaseHost : false;
                }
                else if (reportPage.PageType == PageType.TabularResults)
                {
                    TabularResultsView.ViewModel.IsTitleLabelDatabaseHostVisible =
                        ApplicationConfigurations.InComplianceMode ? m_currentReportSetting.HasDatabaseHost : false;
                }
                else
                {
                    reportPage.IsTitleLabelDatabaseHostVisible =
                        ApplicationConfigurations.InComplianceMode ? m_currentReportSetting.HasDatabaseHost : false;
                }
            }
        }

        /// <summary>
        /// Stores the flag, then applies it to every listed non-cover page through the usual
        /// container, tabular or plain-page dispatch.
        /// </summary>
        private void UpdateInstrumentNameVisibility(bool isVisible)
        {
            m_currentReportSetting.HasInstrumentName = isVisible;
            foreach (var reportPage in m_reportViewCollection.Where(page => page.PageType != PageType.CoverPage))
            {
                var page = GetReportPage(reportPage.PageType);
                if (page != null)
                {
                    page.ViewModel.IsTitleLabelInstrumentNameVisible = m_currentReportSetting.HasInstrumentName;
                }
                else if (reportPage.PageType == PageType.TabularResults)
                {
                    TabularResultsView.ViewModel.IsTitleLabelInstrumentNameVisible = m_currentReportSetting.HasInstrumentName;
                }
                else
                {
                    reportPage.IsTitleLabelInstrumentNameVisible = m_currentReportSetting.HasInstrumentName;
                }
            }
        }

        /// <summary>
        /// Same pattern for the instrument type label.
        /// </summary>
        private void UpdateInstrumentTypeVisibility(bool isVisible)
        {
            m_currentReportSetting.HasInstrumentType = isVisible;
            foreach (var reportPage in m_reportViewCollection.Where(page => page.PageType != PageType.CoverPage))
            {
                var page = GetReportPage(reportPage.PageType);
                if (page != null)
                {
                    page.ViewModel.IsTitleLabelInstrumentTypeVisible = m_currentReportSetting.HasInstrumentType;
                }
                else if (reportPage.PageType == PageType.TabularResults)
                {
                    TabularResultsView.ViewModel.IsTitleLabelInstrumentTypeVisible = m_currentReportSetting.HasInstrumentType;
                }
                else
                {
                    reportPage.IsTitleLabelInstrumentTypeVisible = m_currentReportSetting.HasInstrumentType;
                }
            }
        }

        /// <summary>
        /// Stores the header so that later pages receive it, then relabels the listed non-cover
        /// pages.
        /// </summary>
        private void UpdateExperimentNameHeader(string experimentNameHeader)
        {
            m_titleExperimentHeader = experimentNameHeader;
            foreach (var reportPage in m_reportViewCollection.Where(page => page.PageType != PageType.CoverPage))
            {
                var page = GetReportPage(reportPage.PageType);
                if (page != null)
                {
                    page.ViewModel.TitleExperimentHeader = experimentNameHeader;
                }
                else if (reportPage.PageType == PageType.TabularResults)
                {
                    TabularResultsView.ViewModel.TitleExperimentHeader = experimentNameHeader;
                }
                else
                {
                    reportPage.TitleExperimentHeader = m_titleExperimentHeader;
                }
            }
        }

        /// <summary>
        /// An empty header is stored outside compliance mode, as
        /// PostUpdateForNewMultiPlateRunScreenSetModel passes.
        /// </summary>
        private void UpdateDatabaseHostHeader(string databaseHostHeader)
        {
            m_titleDatabaseHostHeader = databaseHostHeader;
            foreach (var reportPage in m_reportViewCollection.Where(page => page.PageType != PageType.CoverPage))
            {
                var page = GetReportPage(reportPage.PageType);
                if (page != null)
                {
                    page.ViewModel.TitleDatabaseHostHeader = databaseHostHeader;
                }
                else if (reportPage.PageType == PageType.TabularResults)
                {
                    TabularResultsView.ViewModel.TitleDatabaseHostHeader = databaseHostHeader;
                }
                else
                {
                    reportPage.TitleDatabaseHostHeader = m_titleDatabaseHostHeader;
                }
            }
        }

        /// <summary>
        /// Stores the instrument name header and relabels the listed non-cover pages.
        /// </summary>
        private void UpdateInstrumentNameHeader(string instrumentNameHeader)
        {
            m_titleInstrumentNameHeader = instrumentNameHeader;
            foreach (var reportPage in m_reportViewCollection.Where(page => page.PageType != PageType.CoverPage))
            {
                var page = GetReportPage(reportPage.PageType);
                if (page != null)
                {
                    page.ViewModel.TitleInstrumentNameHeader = instrumentNameHeader;
                }
                else if (reportPage.PageType == PageType.TabularResults)
                {
                    TabularResultsView.ViewModel.TitleInstrumentNameHeader = instrumentNameHeader;
                }
                else
                {
                    reportPage.TitleInstrumentNameHeader = m_titleInstrumentNameHeader;
                }
            }
        }

        /// <summary>
        /// Stores the instrument type header and relabels the listed non-cover pages.
        /// </summary>
        private void UpdateInstrumentTypeHeader(string instrumentTypeHeader)
        {
            m_titleInstrumentTypeHeader = instrumentTypeHeader;
            foreach (var reportPage in m_reportViewCollection.Where(page => page.PageType != PageType.CoverPage))
            {
                var page = GetReportPage(reportPage.PageType);
                if (page != null)
                {
                    page.ViewModel.TitleInstrumentTypeHeader = instrumentTypeHeader;
                }
                else if (reportPage.PageType == PageType.TabularResults)
                {
                    TabularResultsView.ViewModel.TitleInstrumentTypeHeader = instrumentTypeHeader;
                }
                else
                {
                    reportPage.TitleInstrumentTypeHeader = m_titleInstrumentTypeHeader;
                }
            }
        }

        /// <summary>
        /// Stores either the run date or the analysis date header and relabels the listed non-cover
        /// pages.
        /// </summary>
        private void UpdateRunDateHeader(string runDateHeader)
        {
            m_titleRunDateHeader = runDateHeader;
            foreach (var reportPage in m_reportViewCollection.Where(page => page.PageType != PageType.CoverPage))
            {
                var page = GetReportPage(reportPage.PageType);
                if (page != null)
                {
                    page.ViewModel.TitleRunDateHeader = runDateHeader;
                }
                else if (reportPage.PageType == PageType.TabularResults)
                {
                    TabularResultsView.ViewModel.TitleRunDateHeader = runDateHeader;
                }
                else
                {
                    reportPage.TitleRunDateHeader = m_titleRunDateHeader;
                }
            }
        }

        /// <summary>
        /// Stores the run date label flag and applies it to every listed non-cover page.
        /// </summary>
        private void UpdateRunDateVisibility(bool isVisible)
        {
            m_currentReportSetting.HasRunDate = isVisible;
            foreach (var reportPage in m_reportViewCollection.Where(page => page.PageType != PageType.CoverPage))
            {
                var page = GetReportPage(reportPage.PageType);
                if (page != null)
                {
                    page.ViewModel.IsTitleLabelRunTimeVisible = isVisible;
                }
                else if (reportPage.PageType == PageType.TabularResults)
                {
                    TabularResultsView.ViewModel.IsTitleLabelRunTimeVisible = isVisible;
                }
                else
                {
                    reportPage.IsTitleLabelRunTimeVisible = isVisible;
                }
            }
        }

        /// <summary>
        /// Stores the footer page number flag and applies it to every listed non-cover page.
        /// </summary>
        private void UpdatePageNumberVisiblity(bool isVisible)
        {
            m_currentReportSetting.HasPageNumber = isVisible;
            foreach (var reportPage in m_reportViewCollection.Where(page => page.PageType != PageType.CoverPage))
            {
                var page = GetReportPage(reportPage.PageType);
                if (page != null)
                {
                    page.ViewModel.IsFooterPageNumberVisible = isVisible;
                }
                else if (reportPage.PageType == PageType.TabularResults)
                {
                    TabularResultsView.ViewModel.IsFooterPageNumberVisible = isVisible;
                }
                else
                {
                    reportPage.IsFooterPageNumberVisible = isVisible;
                }
            }
        }

        /// <summary>
        /// Experiment type cannot be shown in a multiple-experiment report: true combined with a
        /// multiple-experiment report stores false.
        /// </summary>
        private void UpdateExperimentTypeVisibility(bool isVisible)
        {
            m_currentReportSetting.HasExperimentType = isVisible && !IsMultipleExperimentsType;
            foreach (var reportPage in m_reportViewCollection.Where(page => page.PageType != PageType.CoverPage))
            {
                var page = GetReportPage(reportPage.PageType);
                if (page != null)
                {
                    page.ViewModel.IsTitleExperimentTypeVisible = m_currentReportSetting.HasExperimentType;
                }
                else if (reportPage.PageType == PageType.TabularResults)
                {
                    TabularResultsView.ViewModel.IsTitleExperimentTypeVisible = m_currentReportSetting.HasExperimentType;
                }
                else
                {
                    reportPage.IsTitleExperimentTypeVisible = m_currentReportSetting.HasExperimentType;
                }
            }
        }

        /// <summary>
        /// Only plot containers show analysis settings; other page types keep the flag only in the
        /// stored settings, from which SetReportSetting copies it when they are added.
        /// </summary>
        private void UpdateShowAnalysisSetting(bool isVisible)
        {
            m_currentReportSetting.ShowAnalysisSetting = isVisible;

            foreach (var reportPage in m_reportViewCollection)
            {
                switch (reportPage.PageType)
                {
                    case PageType.EndpointPlots:
                    case PageType.AmplificationPlots:
                    case PageType.MeltDifferentialPlots:
                    case PageType.MeltRawDerivativePlots:
                    case PageType.RelativeQuantityPlots:
                    case PageType.AllelePlots:
                    case PageType.PopulationDistribution:
                        var page = GetReportPage(reportPage.PageType);
                        if (page != null)
                        {
                            page.ViewModel.IsAnalysisSettingsVisible = isVisible;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Rebuilds m_imageList and returns the number of images the export should produce. A
        /// tabular item view adds one per tabular page, an experiment notes container adds one per
        /// notes page, and every other entry adds one. For example, cover + tabular with 3 pages +
        /// notes with 2 pages + one plot container gives 1 + 3 + 2 + 1 = 7. An empty collection
        /// returns 0.
        /// </summary>
        internal Int32 GetTotalImages()
        {
            if (m_imageList.Count > 0)
            {
                m_imageList.Clear();
            }

            var pageCount = 0;

            if (m_reportViewCollection.Count > 0)
            {
                foreach (var page in m_reportViewCollection)
                {
                    var tabularResultsItemView = page as TabularResultsItemView;
                    if (tabularResultsItemView != null)
                    {
                        foreach (var tabularResult in tabularResultsItemView.ViewModel.TabularResultPages)
                        {
                            // Each entry records the owning page's type, so returned images are
                            // matched by type and not by individual page.
                            m_imageList.Add(page.PageType.ToString());
                            pageCount++;
                        }
                        continue;
                    }

                    var notesReports = page as MultipleReportPageView;
                    if (notesReports != null)
                    {
                        if (notesReports.ViewModel.PageType == PageType.ExperimentNotes)
                        {
                            // For experiment notes, need to get each page count because they are each page data
                            // Whereas other report pages are MultipleReportPageView with multiple page data
                            foreach (var notesReport in notesReports.ViewModel.ReportPages)
                            {
                                m_imageList.Add(page.PageType.ToString());
                                pageCount++;
                            }
                            continue;
                        }
                    }
                    m_imageList.Add(page.PageType.ToString());
                    pageCount++;
                }
                if (pageCount != 0)
                {
                    return pageCount;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }

        }

        /// <summary>
        /// Reloads experiment details for this Key and assigns them through the properties, whose
        /// setters push only changed values to the pages. The instrument comes from the first plate
        /// run, and the database host is read only when a compliance experiment exists. In
        /// multiple-experiment reports the word for experiment is replaced by the word for project
        /// in the name.
        /// </summary>
        private void RefreshExperimentDetails()
        {
            var scr = m_experimentContainer.GetExperiment(Key) as MultiPlateRunScreenSetModel;
            var plateRun = scr[0];
            InstrumentName = plateRun.ExperimentInfo.Instrument.Name;
            InstrumentType = LocalizationManager.ApplicationName;

            var complianceExperimentInfo = ((IExtendedExperimentContainer)m_experimentContainer).GetComplianceExperiment(Key) as ComplianceExperimentInfo;
            if (complianceExperimentInfo != null)
            {
                DatabaseHost = m_accessControlService.DatabaseInfo.Host;
            }

            var experimentName = m_experimentService.SelectedExperimentName;
            if(IsMultipleExperimentsType)
            {
                experimentName = experimentName.Replace(LocalizationManager.Experiment, LocalizationManager.Project);
            }

            var extendedExperimentService = (IExtendedExperimentService)m_experimentService;
            // In compliance mode the saved date is appended to the name as "dd MMM yyyy  HH:mm:ss"
            // in en-US culture, with two spaces before the time; a MinValue date means no date is
            // appended.
            if (ApplicationConfigurations.InComplianceMode && 
                extendedExperimentService.SelectedExperimentInfo != null)
            {
                var date = extendedExperimentService.SelectedExperimentInfo.Date;
                if (!date.Equals(DateTime.MinValue))
                {
                    ExperimentName = experimentName + " " + extendedExperimentService.SelectedExperimentInfo.Date.ToString("dd MMM yyyy  HH:mm:ss", LocalizationManager.EnUSCulture);

                }
                else
                {
                    ExperimentName = experimentName;
                }
            }
            else
            {
                ExperimentName = experimentName;
            }
            
            // A single-experiment report shows the experiment's start time; a multiple-experiment
            // report shows the current time in the same format.
            var startDate = (m_plateRunScreenSetModel as SinglePlateRunScreenSetModel).ExperimentInfo.Experiment.GetStartTime();
            RunStartDate = IsMultipleExperimentsType ? DateTime.Now.ToString("dd MMM yyyy  HH:mm:ss", LocalizationManager.EnUSCulture) :
                startDate.ToString("dd MMM yyyy  HH:mm:ss", LocalizationManager.EnUSCulture);
            

            ExperimentType = ApplicationConfigurations.GetExperimentType(m_multiPlateRunScreenSetModel);

       
        }

        #endregion

        #endregion
    }
}
