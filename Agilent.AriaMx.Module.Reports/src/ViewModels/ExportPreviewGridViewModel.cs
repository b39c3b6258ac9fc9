/*
 * Builds and maintains the export preview for one experiment Key. It turns page selections into
 * report page views, keeps the list of pages currently included, and reports every inclusion or
 * removal to the view through the UpdateExportGrid callback. Selections arrive through an
 * aggregator event or, after a new screen set model, from a fixed default set of four pages; each
 * is routed by page type to a lazily created view, either a single page or a plot view holding
 * several pages. Other events answer page-count requests, re-sync or clear a plot view's pages,
 * and mark the export data section as loaded, which decides whether newly created views fetch
 * their data at once. Cleanup unsubscribes, removes every page from the grid and cleans each child
 * view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;

using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Module.Reports.CustomControls;
using Agilent.AriaMx.Module.Reports.Events;
using Agilent.AriaMx.Module.Reports.MEA;
using Agilent.AriaMx.Module.Reports.Models;
using Agilent.AriaMx.Module.Reports.Report;
using Agilent.AriaMx.Util;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.CommonControls;

namespace Agilent.AriaMx.Module.Reports.ViewModels
{
    /// <summary>
    /// MEF creates a new instance for every import, so each export preview has its own page list,
    /// child views and subscriptions.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class ExportPreviewGridViewModel : ResultPageViewModelBase
    {
        #region Members
        /// <summary>
        /// Pages currently included in the export preview, in the order they were first added. A
        /// page appears at most once because UpdateCollectionAndExportGrid checks Contains before
        /// appending, and each page of a plot view is an entry of its own.
        /// </summary>
        private LinkedList<ReportPage> m_exportViewCollection = new LinkedList<ReportPage>();
        /// <summary>
        /// Assigned by the view and called with the page, true to add or false to remove it, and
        /// whether to scroll to it. It is invoked after the collection changes and skipped while
        /// null, so changes made before it is assigned reach only the collection.
        /// </summary>
        public Action<ReportPage, bool, bool> UpdateExportGrid;

        /// <summary>
        /// This and the child views below are created on the first selection of their page type,
        /// reused for later selections, and cleaned and dropped in Cleanup.
        /// </summary>
        private PlateSetupExportView m_plateSetupExportView;
        private ThermalProfileExportView m_thermalProfileExportView;
        private MultipleReportPageView m_amplificationPlotsExportView;
        private MultipleReportPageView m_relativeQuantityPlotsExportView;
        private MultipleReportPageView m_alleleDeterminationPlotsExportView;
        private MultipleReportPageView m_standardCurvePlotsExportView;
        private MultipleReportPageView m_meltDifferentialPlotsExportView;
        private MultipleReportPageView m_meltRawDerivativeCurvePlotsExportView;
        private MultipleReportPageView m_populationDistributionCurvePlotsExportView;

        private SubscriptionToken m_exportDataItemSelectionEventToken = null;

        private TabularResultExportView m_tabularResultExportView;

        /// <summary>
        /// Both notes fields hold the same view type; the PageType set on each view model at
        /// creation is what tells them apart.
        /// </summary>
        private ExperimentNotesExportView m_experimentNotesExportView;
        private ExperimentNotesExportView m_projectNotesExportView;
        private SubscriptionToken m_exportDataSectionLoadedSection;
        /// <summary>
        /// True once the export data section has signalled it loaded for this Key, and reset to
        /// false for each new screen set model. While it is false, views created in
        /// ItemsPanelSelectionEventHandler don't fetch data and plot views aren't refreshed.
        /// </summary>
        private bool m_isExportDataSectionLoaded = false;
        private SubscriptionToken m_modifyExportPagesEventToken;
        private SubscriptionToken m_setExportPageCountEventToken;
        #endregion
        /// <summary>
        /// Only passes the dependencies to the base; the event subscriptions are made in
        /// InitializeAggregateEvents.
        /// </summary>
        [ImportingConstructor]
        public ExportPreviewGridViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container) : base(eventAggregator, service, container)
        {
            
        }

        #region Properties
        /// <summary>
        /// Set by MEF through property injection after the importing constructor has run.
        /// </summary>
        [Import]
        public Infrastructure.IExcel ExcelService { get; set; }

        /// <summary>
        /// Set by the view; it is invoked through the main window dispatcher at idle priority once
        /// the export data section has loaded.
        /// </summary>
        public Action ScrollToFirstPage { get; set; }


        #endregion
        #region Methods
        /// <summary>
        /// Subscribes four events, each filtered to this instance's Key. Passing true keeps the
        /// subscriber referenced strongly by Prism, so the handlers stay alive until
        /// UnsubscribeEventAggregatorEvents removes them.
        /// </summary>
        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();

            // Answers a page-count request for this Key with the number of pages now in
            // m_exportViewCollection that send export data. An empty export reports 0; the blank
            // report page that a plot page set shows when it has no plots sends nothing, so it is
            // not counted.
            m_setExportPageCountEventToken = m_eventAggregator.GetEvent<GetExportPageCountEvent>().Subscribe((n) =>
            {
                this.m_eventAggregator.GetEvent<ExportPageCountAvailableEvent>().Publish(new KeyValuePair<string, int>(Key, m_exportViewCollection.Count(page => !(page is PlotsPageReportView))));
            }, ThreadOption.PublisherThread, true, (n) =>
            {
                return n == Key;
            });
            // Lets other code re-sync or clear the pages of one plot view. The filter also
            // requires the Export results module, so requests aimed at another results module with
            // the same Key are ignored here.
            m_modifyExportPagesEventToken = m_eventAggregator.GetEvent<UpdateResultPages>().Subscribe((n) =>
            {
                HandleReportPagesCollectionModified(n.PageType, n.AddInUI); 
            }, ThreadOption.PublisherThread, true, (n) =>
            {
                return n.Key == Key && n.ResultsModule == Infrastructure.ReportServices.ResultsModule.Export;
            });
            // Handled on the UI thread because a selection can create WPF views.
            m_exportDataItemSelectionEventToken = m_eventAggregator.GetEvent<ExportDataItemSelectionEvent>().Subscribe((n) =>
            {
                ItemsPanelSelectionEventHandler(n.Value);
            }, ThreadOption.UIThread, true, (n) =>
            {
                return n.Key == Key;
            });
            // Marks the section loaded, so later selections fetch data as soon as a view is
            // created.
            m_exportDataSectionLoadedSection = ((CompositePresentationEvent<string>)m_eventAggregator.GetEvent<ExportDataSectionLoadedEvent>()).Subscribe((n) =>
            {
                m_isExportDataSectionLoaded = true;
                // Queued at ApplicationIdle so scrolling runs after pending layout and rendering
                // work. ScrollToFirstPage is checked inside the queued action, so its value when
                // the action runs is what counts.
                Application.Current.MainWindow.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() =>
               {
                   if (ScrollToFirstPage != null)
                   {
                       ScrollToFirstPage();
                   }
               })); 
            }, ThreadOption.UIThread, true, (n) =>
            {
                return n == Key;
            });

        }

        /// <summary>
        /// The base unsubscribes first; then each token here is released and set to null, so a
        /// repeated call skips the ones already removed.
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();
            // Without an aggregator this early return also skips emptying the page list below.
            if (m_eventAggregator == null)
            {
                return;
            }
            if (this.m_exportDataItemSelectionEventToken != null)
            {
                this.m_eventAggregator.GetEvent<ExportDataItemSelectionEvent>().Unsubscribe(this.m_exportDataItemSelectionEventToken);
                this.m_exportDataItemSelectionEventToken = null;
            }
            if (this.m_exportDataSectionLoadedSection != null)
            {
                this.m_eventAggregator.GetEvent<ExportDataSectionLoadedEvent>().Unsubscribe(this.m_exportDataSectionLoadedSection);
                this.m_exportDataSectionLoadedSection = null;
            }
            if (this.m_modifyExportPagesEventToken != null)
            {
                this.m_eventAggregator.GetEvent<UpdateResultPages>().Unsubscribe(this.m_modifyExportPagesEventToken);
                this.m_modifyExportPagesEventToken = null;
            }
            if (this.m_setExportPageCountEventToken != null)
            {
                this.m_eventAggregator.GetEvent<GetExportPageCountEvent>().Unsubscribe(this.m_setExportPageCountEventToken);
                this.m_setExportPageCountEventToken = null;
            }
            // Every page is reported to the grid as removed, without scrolling, before the list is
            // emptied; clearing first would leave nothing to report and the grid would keep the
            // pages.
            if (this.m_exportViewCollection != null)
            {
                if (UpdateExportGrid != null)
                {
                    foreach (ReportPage page in this.m_exportViewCollection)
                    {
                        UpdateExportGrid(page, false, false);
                    }
                }
                this.m_exportViewCollection.Clear();               
            }
        }

        /// <summary>
        /// Applies the default selection for a new model. With a complete analysis model, the four
        /// checked pages PlateSetup 0, TemperatureProfile 1, AnalysisResult 2 and ExperimentNotes 3
        /// are added in that order; if any link of the model chain is null, the list is empty and
        /// nothing is added.
        /// </summary>
        protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
            base.PostUpdateForNewMultiPlateRunScreenSetModel();
            // The new model's export data section has not signalled loaded yet, so the views
            // created for the defaults don't fetch their data here.
            m_isExportDataSectionLoaded = false;
            List<PageData> defaultPageDataCollection = GetDefaultPageDataCollection();
            foreach (PageData pageData in defaultPageDataCollection)
            {
                ItemsPanelSelectionEventHandler(pageData);
            }
        }
        /// <summary>
        /// Does its work only while IsCleaned is false, and calls base.Cleanup last, after the
        /// child view models have been released.
        /// </summary>
        protected override void Cleanup(bool isCleaning)
        {
            if (!IsCleaned)
            {
                if (isCleaning)
                {
                    // Unsubscribing first removes every page from the grid and empties the list
                    // before the views that own those pages are cleaned.
                    UnsubscribeEventAggregatorEvents();

                    if (m_plateSetupExportView != null)
                    {
                        m_plateSetupExportView.ViewModel.Cleanup();
                        m_plateSetupExportView = null;
                    }
                    if (m_thermalProfileExportView != null)
                    {
                        m_thermalProfileExportView.ViewModel.Cleanup();
                        m_thermalProfileExportView = null;
                    }
                    if (m_amplificationPlotsExportView != null)
                    {
                        m_amplificationPlotsExportView.ViewModel.Cleanup();
                        m_amplificationPlotsExportView = null;
                    }
                    if (m_relativeQuantityPlotsExportView != null)
                    {
                        m_relativeQuantityPlotsExportView.ViewModel.Cleanup();
                        m_relativeQuantityPlotsExportView = null;
                    }
                    if (m_alleleDeterminationPlotsExportView != null)
                    {
                        m_alleleDeterminationPlotsExportView.ViewModel.Cleanup();
                        m_alleleDeterminationPlotsExportView = null;
                    }
                    if (m_standardCurvePlotsExportView != null)
                    {
                        m_standardCurvePlotsExportView.ViewModel.Cleanup();
                        m_standardCurvePlotsExportView = null;
                    }
                    if (m_meltDifferentialPlotsExportView != null)
                    {
                        m_meltDifferentialPlotsExportView.ViewModel.Cleanup();
                        m_meltDifferentialPlotsExportView = null;
                    }
                    if (m_meltRawDerivativeCurvePlotsExportView != null)
                    {
                        m_meltRawDerivativeCurvePlotsExportView.ViewModel.Cleanup();
                        m_meltRawDerivativeCurvePlotsExportView = null;
                    }
                    if (m_tabularResultExportView != null)
                    {
                        m_tabularResultExportView.ViewModel.Cleanup();
                        m_tabularResultExportView = null;
                    }
                    if (m_experimentNotesExportView != null)
                    {
                        m_experimentNotesExportView.ViewModel.Cleanup();
                        m_experimentNotesExportView = null;
                    }
                    if (m_projectNotesExportView != null)
                    {
                        m_projectNotesExportView.ViewModel.Cleanup();
                        m_projectNotesExportView = null;
                    }
                    if (m_populationDistributionCurvePlotsExportView != null)
                    {
                        m_populationDistributionCurvePlotsExportView.ViewModel.Cleanup();
                        m_populationDistributionCurvePlotsExportView = null;
                    }
                }

                base.Cleanup(isCleaning);
            }
        }

        /// <summary>
        /// Each null check guards the access that follows it. Returning an empty list rather than
        /// null lets the caller loop without a check.
        /// </summary>
        private List<PageData> GetDefaultPageDataCollection()
        {
            List<PageData> resultDataCollection = new List<PageData>();
            if (m_multiPlateRunScreenSetModel == null || m_multiPlateRunScreenSetModel.AnalysisModel == null
                || m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis == null
                || m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults == null)
            {
                return resultDataCollection;
            }

            resultDataCollection.Add(new PageData()
            {
                PageType = PageType.PlateSetup,
                IsChecked = true,
                PageIndex = 0
            });

            resultDataCollection.Add(new PageData()
            {
                PageType = PageType.TemperatureProfile,
                IsChecked = true,
                PageIndex = 1
            });

            resultDataCollection.Add(new PageData()
            {
                PageType = PageType.AnalysisResult,
                IsChecked = true,
                PageIndex = 2
            });

            resultDataCollection.Add(new PageData()
            {
                PageType = PageType.ExperimentNotes,
                IsChecked = true,
                PageIndex = 3
            });

            return resultDataCollection;
        }

        /// <summary>
        /// Routes one selection by page type. Plate setup, temperature profile, analysis result and
        /// both notes types set pageView and are added or removed at the end according to
        /// IsChecked, with scrolling. Plot types leave pageView null and sync all of their pages
        /// through UpdateReportPages instead. A page type matched by no case does nothing.
        /// </summary>
        private void ItemsPanelSelectionEventHandler(PageData pageData)
        {
            ReportPage pageView = null;
            switch (pageData.PageType)
            {
                case PageType.PlateSetup:
                    // The view is created once. Its data is fetched at creation only if the
                    // section has already loaded, while the column setting is applied on every
                    // selection, unchecking included.
                    if (m_plateSetupExportView == null)
                    {
                        m_plateSetupExportView = this.GetInstanceWithSameKey<PlateSetupExportView>(m_experimentService);
                        if (m_isExportDataSectionLoaded)
                        {
                            m_plateSetupExportView.ViewModel.GetPlateSetupData();
                        }
                    }
                    // Runs on every selection, so a changed column configuration reaches the view
                    // even when the page is being removed.
                    m_plateSetupExportView.ViewModel.UpdateExportDataColumnSetting(pageData.ColumnConfigInfoCollection);
                    pageView = m_plateSetupExportView;
                    break;
                case PageType.TemperatureProfile:
                    if (m_thermalProfileExportView == null)
                    {
                        m_thermalProfileExportView = this.GetInstanceWithSameKey<ThermalProfileExportView>(m_experimentService);
                        if (m_isExportDataSectionLoaded)
                        {
                            m_thermalProfileExportView.ViewModel.GetThermalProfileData();
                        }
                    }
                    m_thermalProfileExportView.ViewModel.UpdateExportDataColumnSetting(pageData.ColumnConfigInfoCollection);
                    pageView = m_thermalProfileExportView;
                    break;
                case PageType.AnalysisResult:
                    if (m_tabularResultExportView == null)
                    {
                        m_tabularResultExportView = this.GetInstanceWithSameKey<TabularResultExportView>(m_experimentService);
                        if (m_isExportDataSectionLoaded)
                        {
                            m_tabularResultExportView.ViewModel.GetTabularResultData();
                        }
                    }
                    m_tabularResultExportView.ViewModel.UpdateExportDataColumnSetting(pageData.ColumnConfigInfoCollection);
                    pageView = m_tabularResultExportView;
                    break;
                case PageType.AmplificationPlots:
                    if (m_amplificationPlotsExportView == null)
                    {
                        // GetMultipleReportPageView gives the plot view its own view model, page
                        // type and localized name.
                        m_amplificationPlotsExportView = this.GetMultipleReportPageView(pageData.PageType);
                    }
                    // AddedInUI records the checkbox; UpdateReportPages reads it to decide whether
                    // the view's pages are added or removed, and copies this PageIndex onto each
                    // of them.
                    m_amplificationPlotsExportView.ViewModel.AddedInUI = pageData.IsChecked;
                    m_amplificationPlotsExportView.PageIndex = pageData.PageIndex;
                    // Refreshes only when the set is included and the section has loaded;
                    // unchecking skips the refresh, and the existing pages are then removed as
                    // they stand.
                    if (m_amplificationPlotsExportView.ViewModel.AddedInUI && m_isExportDataSectionLoaded)
                    {
                        m_amplificationPlotsExportView.ViewModel.Refresh();
                    }

                    // Passing true lets only the first page of the set scroll into view.
                    UpdateReportPages(m_amplificationPlotsExportView, true);
                    break;
                case PageType.RelativeQuantityPlots:
                    if (m_relativeQuantityPlotsExportView == null)
                    {
                        m_relativeQuantityPlotsExportView = this.GetMultipleReportPageView(pageData.PageType);
                    }
                    m_relativeQuantityPlotsExportView.ViewModel.AddedInUI = pageData.IsChecked;
                    m_relativeQuantityPlotsExportView.PageIndex = pageData.PageIndex;
                    if (m_relativeQuantityPlotsExportView.ViewModel.AddedInUI && m_isExportDataSectionLoaded)
                    {
                        m_relativeQuantityPlotsExportView.ViewModel.Refresh();
                    }
                    UpdateReportPages(m_relativeQuantityPlotsExportView, true);
                    break;
                case PageType.AllelePlots:
                    if (m_alleleDeterminationPlotsExportView == null)
                    {
                        m_alleleDeterminationPlotsExportView = this.GetMultipleReportPageView(pageData.PageType);
                    }
                    m_alleleDeterminationPlotsExportView.ViewModel.AddedInUI = pageData.IsChecked;
                    m_alleleDeterminationPlotsExportView.PageIndex = pageData.PageIndex;
                    if (m_alleleDeterminationPlotsExportView.ViewModel.AddedInUI && m_isExportDataSectionLoaded)
                    {
                        m_alleleDeterminationPlotsExportView.ViewModel.Refresh();
                    }
                    UpdateReportPages(m_alleleDeterminationPlotsExportView, true);
                    break;
                case PageType.EndpointPlots:
                    if (m_standardCurvePlotsExportView == null)
                    {
                        m_standardCurvePlotsExportView = this.GetMultipleReportPageView(pageData.PageType);
                    }
                    m_standardCurvePlotsExportView.ViewModel.AddedInUI = pageData.IsChecked;
                    m_standardCurvePlotsExportView.PageIndex = pageData.PageIndex;
                    if (m_standardCurvePlotsExportView.ViewModel.AddedInUI && m_isExportDataSectionLoaded)
                    {
                        m_standardCurvePlotsExportView.ViewModel.Refresh();
                    }
                    UpdateReportPages(m_standardCurvePlotsExportView, true);
                    break;
                case PageType.MeltDifferentialPlots:
                    if (m_meltDifferentialPlotsExportView == null)
                    {
                        m_meltDifferentialPlotsExportView = this.GetMultipleReportPageView(pageData.PageType);
                    }
                    m_meltDifferentialPlotsExportView.ViewModel.AddedInUI = pageData.IsChecked;
                    m_meltDifferentialPlotsExportView.PageIndex = pageData.PageIndex;
                    if (m_meltDifferentialPlotsExportView.ViewModel.AddedInUI && m_isExportDataSectionLoaded)
                    {
                        m_meltDifferentialPlotsExportView.ViewModel.Refresh();
                    }
                    UpdateReportPages(m_meltDifferentialPlotsExportView, true);
                    break;
                case PageType.MeltRawDerivativePlots:
                    if (m_meltRawDerivativeCurvePlotsExportView == null)
                    {
                        m_meltRawDerivativeCurvePlotsExportView = this.GetMultipleReportPageView(pageData.PageType);
                    }
                    m_meltRawDerivativeCurvePlotsExportView.ViewModel.AddedInUI = pageData.IsChecked;
                    m_meltRawDerivativeCurvePlotsExportView.PageIndex = pageData.PageIndex;
                    if (m_meltRawDerivativeCurvePlotsExportView.ViewModel.AddedInUI && m_isExportDataSectionLoaded)
                    {
                        m_meltRawDerivativeCurvePlotsExportView.ViewModel.Refresh();
                    }
                    UpdateReportPages(m_meltRawDerivativeCurvePlotsExportView, true);
                    break;
                case PageType.PopulationDistribution:
                    if (m_populationDistributionCurvePlotsExportView == null)
                    {
                        m_populationDistributionCurvePlotsExportView = this.GetMultipleReportPageView(pageData.PageType);
                    }
                    m_populationDistributionCurvePlotsExportView.ViewModel.AddedInUI = pageData.IsChecked;
                    m_populationDistributionCurvePlotsExportView.PageIndex = pageData.PageIndex;
                    if (m_populationDistributionCurvePlotsExportView.ViewModel.AddedInUI && m_isExportDataSectionLoaded)
                    {
                        m_populationDistributionCurvePlotsExportView.ViewModel.Refresh();
                    }
                    UpdateReportPages(m_populationDistributionCurvePlotsExportView, true);
                    break;
                // PageType and the localized ItemName are set only when the view is created; they
                // are what separate project notes from experiment notes.
                case PageType.ProjectNotes:
                    if (m_projectNotesExportView == null)
                    {
                        m_projectNotesExportView = this.GetInstanceWithSameKey<ExperimentNotesExportView>(m_experimentService);
                        m_projectNotesExportView.ViewModel.PageType = pageData.PageType;
                        m_projectNotesExportView.ViewModel.ItemName = LocalizationManager.GetLocalizedString(pageData.PageType.ToString());
                    }
                    m_projectNotesExportView.ViewModel.AddedInUI = pageData.IsChecked;
                    m_projectNotesExportView.PageIndex = pageData.PageIndex;
                    // Unlike the plate setup, temperature profile and analysis result views, notes
                    // data is fetched on every checked selection once the section has loaded, not
                    // only at creation.
                    if (m_projectNotesExportView.ViewModel.AddedInUI && m_isExportDataSectionLoaded)
                    {
                        m_projectNotesExportView.ViewModel.GetExperimentNotesData();
                    }
                    m_projectNotesExportView.ViewModel.UpdateExportDataColumnSetting(pageData.ColumnConfigInfoCollection);
                    pageView = m_projectNotesExportView;
                    break;
                case PageType.ExperimentNotes:
                    if (m_experimentNotesExportView == null)
                    {
                        m_experimentNotesExportView = this.GetInstanceWithSameKey<ExperimentNotesExportView>(m_experimentService);
                        m_experimentNotesExportView.ViewModel.PageType = pageData.PageType;
                        m_experimentNotesExportView.ViewModel.ItemName = LocalizationManager.GetLocalizedString(pageData.PageType.ToString());
                    }
                    m_experimentNotesExportView.ViewModel.AddedInUI = pageData.IsChecked;
                    m_experimentNotesExportView.PageIndex = pageData.PageIndex;
                    if (m_experimentNotesExportView.ViewModel.AddedInUI && m_isExportDataSectionLoaded)
                    {
                        m_experimentNotesExportView.ViewModel.GetExperimentNotesData();
                    }
                    m_experimentNotesExportView.ViewModel.UpdateExportDataColumnSetting(pageData.ColumnConfigInfoCollection);
                    pageView = m_experimentNotesExportView;
                    break;
            }
            // pageView stays null for plot types, which already updated their pages, and for
            // unmatched types.
            if (pageView != null)
            {
                // Single-page views get their PageIndex here, while plot pages get theirs in
                // UpdateReportPages.
                pageView.PageIndex = pageData.PageIndex;
                UpdateCollectionAndExportGrid(pageView, pageData.IsChecked, true);
            }
        }

        /// <summary>
        /// Creates a plot view and a separate PlotsPagesViewModel, both obtained with the same Key
        /// as this instance. The view model is set to the Export results module, and the view's
        /// edit button is hidden.
        /// </summary>
        private MultipleReportPageView GetMultipleReportPageView(PageType pageType)
        {
            MultipleReportPageView multipleReportPageView = this.GetInstanceWithSameKey<MultipleReportPageView>(m_experimentService);
            multipleReportPageView.ViewModel = this.GetInstanceWithSameKey<PlotsPagesViewModel>(m_experimentService);
            multipleReportPageView.ViewModel.PageType = pageType;
            multipleReportPageView.ViewModel.ItemName = LocalizationManager.GetLocalizedString(pageType.ToString());
            multipleReportPageView.ViewModel.ResultsModule = ResultsModule.Export;
            multipleReportPageView.IsEditButtonVisible = false;

            return multipleReportPageView;
        }

        /// <summary>
        /// GetReportPage yields null for a non-plot type or for a plot view not yet created, and
        /// the request is then ignored. An add request re-syncs the pages only if the view is
        /// included, without scrolling. A remove request takes all its pages out but leaves
        /// AddedInUI unchanged, so a later add request re-adds them.
        /// </summary>
        private void HandleReportPagesCollectionModified(PageType pageType, bool toAddInView)
        {
            MultipleReportPageView reportPagesView = this.GetReportPage(pageType);
            if (reportPagesView == null)
            {
                return;
            }
            if (toAddInView)
            {
                if (reportPagesView.ViewModel.AddedInUI)
                {
                    UpdateReportPages(reportPagesView, false);
                }
            }
            else
            {
                ClearReportPages(reportPagesView);
            }
        }

        /// <summary>
        /// Example: a view with three pages and scrollToPage true gives calls (p1, added, true),
        /// (p2, added, false), (p3, added, false); with AddedInUI false the same three calls remove
        /// them. An empty ReportPages makes no calls.
        /// </summary>
        private void UpdateReportPages(MultipleReportPageView pagesView, bool scrollToPage)
        {
            if (pagesView == null)
            {
                return;
            }
            bool firstPage = scrollToPage;
            foreach (ReportPage page in pagesView.ViewModel.ReportPages)
            {
                // All pages of one plot set share the view's PageIndex.
                page.PageIndex = pagesView.PageIndex;
                UpdateCollectionAndExportGrid(page, pagesView.ViewModel.AddedInUI, firstPage);
                if (firstPage)
                {
                    firstPage = false;
                }
            }
        }

        /// <summary>
        /// Only takes the pages out of the preview and the grid; the view's own ReportPages and its
        /// AddedInUI flag are left as they are.
        /// </summary>
        private void ClearReportPages(MultipleReportPageView pagesView)
        {
            foreach (ReportPage page in pagesView.ViewModel.ReportPages)
            {
                UpdateCollectionAndExportGrid(page, false, false);
            }
        }

        /// <summary>
        /// Adding appends at the end, so list position follows the order of addition, not
        /// PageIndex. Removing a page that is not in the list changes nothing, since
        /// LinkedList.Remove just returns false. The callback runs in both cases even when the list
        /// did not change; re-selecting an included page reports it as added again.
        /// </summary>
        private void UpdateCollectionAndExportGrid(ReportPage page, bool isAdded, bool scrollToPage)
        {
            if (isAdded)
            {
                if (!m_exportViewCollection.Contains(page))
                {
                    m_exportViewCollection.AddLast(page);
                }
            }
            else
            {
                m_exportViewCollection.Remove(page);
            }
            if (UpdateExportGrid != null)
            {
                UpdateExportGrid(page, isAdded, scrollToPage);
            }
        }

        /// <summary>
        /// Maps the seven plot page types to their views. Any other type gives null, and so does a
        /// plot type whose view has not been created yet.
        /// </summary>
        private MultipleReportPageView GetReportPage(PageType pageType)
        {
            switch (pageType)
            {
                case PageType.AmplificationPlots:
                    return m_amplificationPlotsExportView;
                case PageType.MeltDifferentialPlots:
                    return m_meltDifferentialPlotsExportView;
                case PageType.MeltRawDerivativePlots:
                    return m_meltRawDerivativeCurvePlotsExportView;
                case PageType.EndpointPlots:
                    return m_standardCurvePlotsExportView;
                case PageType.RelativeQuantityPlots:
                    return m_relativeQuantityPlotsExportView;
                case PageType.AllelePlots:
                    return m_alleleDeterminationPlotsExportView;
                case PageType.PopulationDistribution:
                    return m_populationDistributionCurvePlotsExportView;
            }
            return null;
        }
        #endregion

    }
}
