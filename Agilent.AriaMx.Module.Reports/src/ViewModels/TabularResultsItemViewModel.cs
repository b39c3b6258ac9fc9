/*
 * Builds the tabular results section of a print preview. It requests analysis results, filters the
 * rows by the active dye and well-type filters, rebuilds column options with widths from measured
 * text, and splits rows and columns into TabularResultsReportView pages. A report-section-loaded
 * event, or a run that stops or completes, starts a BackgroundWorker. The worker's completion
 * publishes GetAnalysisResultDataEvent, and the matching AnalysisResultDataAvailableEvent runs
 * RefreshData and then CreateTabularResultPages. m_isResultDataModified is a dirty flag: analysis,
 * filter, term-setting, active-plot and HRM events set it, and arriving data clears it. Header and
 * visibility setters push their values to every existing page, and GetNewReportPage copies them
 * onto each new page. Subscriptions are made in InitializeAggregateEvents and removed in
 * UnsubscribeEventAggregatorEvents, which Cleanup calls.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Microsoft.Practices.Prism.Events;

using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Module.Analysis;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Module.Reports.Events;
using Agilent.AriaMx.Module.Reports.Report;
using Agilent.AriaMx.Infrastructure.ReportServices;

using Agilent.AriaMx.Module.Reports.Models;
using ChartSetting = Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Module.Reports.ViewModels
{
    /// <summary>
    /// A ViewModel for the Tabular Results Item in PrintPreview
    /// </summary>
    [Export] // Needed for this to be picked up by MEF so that QPCRViewModelBase gets properly initialized
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class TabularResultsItemViewModel : ResultPageViewModelBase
    {
        /// <summary>
        /// Number of result rows on a page. The first block of rows gets fewer when the target
        /// information table is shown on the first page.
        /// </summary>
        private const int MAX_ROWS = 24;
        /// <summary>
        /// Width budget for a page's columns, compared in GetPageColumnOptionsForEachPage against
        /// the summed ColumnOption.Width values, which come from MeasureTextSize.
        /// </summary>
        private const int PAGE_WIDTH = 740;
        /// <summary>
        /// Padding added to every measured column width in UpdateColumnWidth.
        /// </summary>
        private const int TEXT_OFFSET = 20;
        /// <summary>
        /// Created lazily by GetTabularResultData or by the run-stop handler. Only its
        /// RunWorkerCompleted callback is used, and that callback publishes the data request.
        /// </summary>
        private BackgroundWorker m_updateAnalysisResultWorker;
        private SubscriptionToken m_hrmManualCallCheckStateToken;
        private SubscriptionToken m_displayInformationChangedEventToken;
        private SubscriptionToken m_reportSectionLoadedSection;
        private SubscriptionToken m_experimentRunStopToken;
        private bool m_isFooterPageNumberVisible;
        private bool m_isTitleExperimentTypeVisible;
        private string m_titleDatabaseHostHeader;
        private string m_titleInstrumentNameHeader;
        private string m_titleInstrumentTypeHeader;
        private string m_titleExperimentHeader;
        private string m_titleRunDateHeader;
        private ObservableCollection<Analysis.TargetInfoRowItem> m_targetInformation = new ObservableCollection<Analysis.TargetInfoRowItem>();
        private ObservableCollection<IResultDataRowItem> m_resultDataRowItems = new ObservableCollection<IResultDataRowItem>();
        private ObservableCollection<ColumnOption> m_columnOptions = new ObservableCollection<ColumnOption>();
        /// <summary>
        /// Number of leading checked columns repeated at the start of every horizontal page after
        /// the first one.
        /// </summary>
        private int m_frozenColumnCount;
        /// <summary>
        /// Holds all page views. Every forwarding setter below loops over this collection, so it
        /// must not be null while those setters are used.
        /// </summary>
        private ObservableCollection<TabularResultsReportView> m_tabularResultPages = new ObservableCollection<TabularResultsReportView>();
        /// <summary>
        /// Starts true so that the first report-section load always requests data.
        /// </summary>
        private bool m_isResultDataModified = true;
        /// <summary>
        /// The five title-label flags start hidden. GetNewReportPage copies them to each new page's
        /// view model.
        /// </summary>
        private bool m_isTitleLabelDatabaseHostVisible = false;
        private bool m_isTitleLabelInstrumentNameVisible = false;
        private bool m_isTitleLabelInstrumentTypeVisible = false;
        private bool m_isTitleLabelExperimentNameVisible = false;
        private bool m_isTitleLabelRunTimeVisible = false;
        private string m_itemName;
        private bool m_showTargetInformation;
        private TargetInformationDataControlViewModel m_targetInformationDataControlViewModel;
        private string m_runStartDateTime;
        private string m_runEndDateTime;
        private string m_databaseHost;
        private string m_instrumentName;
        private string m_instrumentType;
        private string m_experimentName;
        private string m_experimentType;
        /// <summary>
        /// Set by GenerateReportSectionLoadedEvent. Run-stop events are ignored while this is
        /// false.
        /// </summary>
        private bool m_isReportingSectionLoaded = false;
        private SubscriptionToken m_openTabularResultEditDialogEventToken;
        private SubscriptionToken m_getTabularResultData;
        /// <summary>
        /// True from the moment a request is published until the matching data arrives. The
        /// data-available subscription filter rejects data this item did not ask for.
        /// </summary>
        private bool m_isDataRequested;
        private SubscriptionToken m_activePlotsChangedToken;
        private ICommand m_editCommand;

        /// <summary>
        /// Initializes a new instance of the TabularResultsItemViewModel class.
        /// </summary>
        /// <param name="eventAggregator">event aggregator</param>
        /// <param name="service">experiment service</param>
        /// <param name="container">experiment container</param>
        [ImportingConstructor]
        public TabularResultsItemViewModel(
            IEventAggregator eventAggregator,
            IExperimentService service,
            IExperimentsContainer container)
            :
            base(eventAggregator, service, container)
        {
        }

        private void PlateAnalysis_AnalysisResultChanged(object sender, Model.Analysis.PlateAnalysisEventArgs e)
        {
            // Only marks the data stale. The data is fetched again at the next report-section
            // load, not at once.
            m_isResultDataModified = true;
        }

        private void FilterModel_FilterChanged(object sender, Model.Analysis.FilterChangedEventArgs e)
        {
            m_isResultDataModified = true;
        }

        private void UpdateAnalysisResultWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Completion may be raised off the UI thread, so the request is marshalled to the
            // application dispatcher. The request carries this item's Key and the TabularResult
            // plot, which the data-available filter checks on the reply.
            Application.Current.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    AnalysisResultData resultData = new AnalysisResultData();
                    resultData.Plot = ChartSetting.Plots.TabularResult;
                    // Set before publishing so that the data-available filter accepts the reply to
                    // this request.
                    m_isDataRequested = true;
                    m_eventAggregator.GetEvent<GetAnalysisResultDataEvent>().Publish(new KeyValuePair<string, AnalysisResultData>(Key, resultData));
                }));
        }

        private void TermSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            m_isResultDataModified = true;
        }

        /// <summary>
        /// Gets and sets the row item to be displayed in grid
        /// </summary>
        public int FrozenColumnCount
        {
            // Read only by GetPageColumnOptionsForEachPage. It raises no change notification, and
            // a new value takes effect at the next page build.
            get
            {
                return m_frozenColumnCount;
            }
                
            set
            {
                if (m_frozenColumnCount == value)
                {
                    return;
                }
                m_frozenColumnCount = value;
            }
        }

        /// <summary>
        /// Gets and sets the flag that indicates whether page number is visible
        /// </summary>
        public bool IsFooterPageNumberVisible
        {
            get { return m_isFooterPageNumberVisible; }
            set
            {
                if (m_isFooterPageNumberVisible == value)
                {
                    return;
                }

                m_isFooterPageNumberVisible = value;

                // Existing pages are updated here. Pages created later get the value in
                // GetNewReportPage.
                foreach (TabularResultsReportView resultpage in TabularResultPages)
                {
                    resultpage.ViewModel.IsFooterPageNumberVisible = IsFooterPageNumberVisible;
                }

                RaisePropertyChanged(() => IsFooterPageNumberVisible);
            }
        }
             
        /// <summary>
        /// Gets and sets the visibility of the Title experiment type
        /// </summary>       
        public bool IsTitleExperimentTypeVisible
        {
            get { return m_isTitleExperimentTypeVisible; }
            set
            {
                if (m_isTitleExperimentTypeVisible == value)
                {
                    return;
                }

                m_isTitleExperimentTypeVisible = value;

                // The item-level flag maps to each page view model's
                // IsTitleLabelExperimentTypeVisible.
                foreach (TabularResultsReportView resultpage in TabularResultPages)
                {
                    resultpage.ViewModel.IsTitleLabelExperimentTypeVisible = IsTitleExperimentTypeVisible;
                }

                RaisePropertyChanged(() => IsTitleExperimentTypeVisible);
            }
        }

        /// <summary>
        /// Sets TitleDatabaseHostHeader
        /// </summary>        
        public string TitleDatabaseHostHeader
        {
            get
            {
                return m_titleDatabaseHostHeader;
            }

            // The value goes to each page view's own property, not its view model, and no
            // PropertyChanged is raised.
            set
            {
                if (m_titleDatabaseHostHeader == value)
                {
                    return;
                }

                m_titleDatabaseHostHeader = value;

                foreach (TabularResultsReportView resultpage in TabularResultPages)
                {
                    resultpage.TitleDatabaseHostHeader = value;
                }
            }
        }

        /// <summary>
        /// Sets TitleInstrumentNameHeader
        /// </summary>        
        public string TitleInstrumentNameHeader
        {
            get
            {
                return m_titleInstrumentNameHeader;
            }

            set
            {
                if (m_titleInstrumentNameHeader == value)
                {
                    return;
                }

                m_titleInstrumentNameHeader = value;

                foreach (TabularResultsReportView resultpage in TabularResultPages)
                {
                    resultpage.TitleInstrumentNameHeader = value;
                }
            }
        }

        /// <summary>
        /// Sets TitleInstrumentTypeHeader
        /// </summary>        
        public string TitleInstrumentTypeHeader
        {
            get
            {
                return m_titleInstrumentTypeHeader;
            }

            set
            {
                if (m_titleInstrumentTypeHeader == value)
                {
                    return;
                }

                m_titleInstrumentTypeHeader = value;

                foreach (TabularResultsReportView resultpage in TabularResultPages)
                {
                    resultpage.TitleInstrumentTypeHeader = value;
                }
            }
        }

        /// <summary>
        /// Sets TitleExperimentHeader
        /// </summary>        
        public string TitleExperimentHeader
        {
            get
            {
                return m_titleExperimentHeader;
            }

            set
            {
                if (m_titleExperimentHeader == value)
                {
                    return;
                }

                m_titleExperimentHeader = value;

                foreach (TabularResultsReportView resultpage in TabularResultPages)
                {
                    resultpage.TitleExperimentHeader = value;
                }
            }
        }

        /// <summary>
        /// Sets TitleRunDateHeader
        /// </summary>        
        public string TitleRunDateHeader
        {
            get
            {
                return m_titleRunDateHeader;
            }

            // Unlike the other header setters, this one has no equality check, so every assignment
            // pushes the value to all pages again.
            set
            {
                m_titleRunDateHeader = value;

                foreach (TabularResultsReportView resultpage in TabularResultPages)
                {
                    resultpage.TitleRunDateHeader = value;
                }
            }
        }

        /// <summary>
        /// Get or sets the visibility of the Database Host in the title block
        /// </summary>       
        public bool IsTitleLabelDatabaseHostVisible
        {
            get { return m_isTitleLabelDatabaseHostVisible; }
            set
            {
                if (m_isTitleLabelDatabaseHostVisible == value)
                {
                    return;
                }

                m_isTitleLabelDatabaseHostVisible = value;

                // Only pages that already exist are updated. New pages pick the flag up in
                // GetNewReportPage.
                foreach (TabularResultsReportView resultpage in TabularResultPages)
                {
                    resultpage.ViewModel.IsTitleLabelDatabaseHostVisible = IsTitleLabelDatabaseHostVisible;
                }

                RaisePropertyChanged(() => IsTitleLabelDatabaseHostVisible);
            }
        }

        /// <summary>
        /// Get or sets the visibility of the Instrument Name in the title block
        /// </summary>       
        public bool IsTitleLabelInstrumentNameVisible
        {
            get { return m_isTitleLabelInstrumentNameVisible; }
            set
            {
                if (m_isTitleLabelInstrumentNameVisible == value)
                {
                    return;
                }

                m_isTitleLabelInstrumentNameVisible = value;

                foreach (TabularResultsReportView resultpage in TabularResultPages)
                {
                    resultpage.ViewModel.IsTitleLabelInstrumentNameVisible = IsTitleLabelInstrumentNameVisible;
                }

                RaisePropertyChanged(() => IsTitleLabelInstrumentNameVisible);
            }
        }
             
        /// <summary>
        /// Gets and sets the visibility of InstrumentType in the title label
        /// </summary>       
        public bool IsTitleLabelInstrumentTypeVisible
        {
            get { return m_isTitleLabelInstrumentTypeVisible; }
            set
            {
                if (m_isTitleLabelInstrumentTypeVisible == value)
                {
                    return;
                }

                m_isTitleLabelInstrumentTypeVisible = value;

                foreach (TabularResultsReportView resultpage in TabularResultPages)
                {
                    resultpage.ViewModel.IsTitleLabelInstrumentTypeVisible = IsTitleLabelInstrumentTypeVisible;
                }

                RaisePropertyChanged(() => IsTitleLabelInstrumentTypeVisible);
            }
        }

        /// <summary>
        /// Gets and sets the visibility Of the experiment name in title block
        /// </summary>       
        public bool IsTitleLabelExperimentNameVisible
        {
            get { return m_isTitleLabelExperimentNameVisible; }
            set
            {
                if (m_isTitleLabelExperimentNameVisible == value)
                {
                    return;
                }

                m_isTitleLabelExperimentNameVisible = value;

                foreach (TabularResultsReportView resultpage in TabularResultPages)
                {
                    resultpage.ViewModel.IsTitleLabelExperimentNameVisible = IsTitleLabelExperimentNameVisible;
                }

                RaisePropertyChanged(() => IsTitleLabelExperimentNameVisible);
            }
        }

        /// <summary>
        /// Gets and sets the visibility of the run time in title block
        /// </summary>       
        public bool IsTitleLabelRunTimeVisible
        {
            get { return m_isTitleLabelRunTimeVisible; }
            set
            {
                if (m_isTitleLabelRunTimeVisible == value)
                {
                    return;
                }

                m_isTitleLabelRunTimeVisible = value;

                foreach (TabularResultsReportView resultpage in TabularResultPages)
                {
                    resultpage.ViewModel.IsTitleLabelRunTimeVisible = IsTitleLabelRunTimeVisible;
                }

                RaisePropertyChanged(() => IsTitleLabelRunTimeVisible);
            }
        }

        /// <summary>
        /// Gets or sets the item name
        /// </summary>
        public string ItemName
        {
            get { return m_itemName; }
            set
            {
                if (m_itemName == value)
                {
                    return;
                }

                m_itemName = value;
                RaisePropertyChanged(() => ItemName);
            }
        }

        /// <summary>
        /// Gets and sets the edit command
        /// </summary>
        public ICommand EditCommand
        {
            get
            {
                return m_editCommand;
            }

            set
            {
                if (m_editCommand == value)
                {
                    return;
                }

                m_editCommand = value;
                RaisePropertyChanged(() => EditCommand);
            }
        }

        /// <summary> 
        /// Gets and sets the flag to indicate whether target information is visible or not.
        /// </summary>  
        public bool ShowTargetInformation
        {
            // Not pushed to pages. CreateTabularResultPages reads it, and only the first page
            // receives it.
            get
            {
                return m_showTargetInformation;
            }

            set
            {
                if (m_showTargetInformation == value)
                {
                    return;
                }

                m_showTargetInformation = value;
                RaisePropertyChanged(() => ShowTargetInformation);
            }
        }

        /// <summary>
        /// Gets or sets TargetInformationDataControlViewModel
        /// </summary>
        [Import]
        private TargetInformationDataControlViewModel TargetInformationDataControlViewModel
        {
            get
            {
                return m_targetInformationDataControlViewModel;
            }

            // Filled by MEF through the Import attribute on this private property. It is set to
            // null during Cleanup, and the equality check makes a repeated null a no-op.
            set
            {
                if (m_targetInformationDataControlViewModel == value)
                {
                    return;
                }

                m_targetInformationDataControlViewModel = value;

                if (m_targetInformationDataControlViewModel != null)
                {
                    // The list instance is shared, not copied, so TargetInformation and every page
                    // that later receives it see the same collection.
                    TargetInformation = m_targetInformationDataControlViewModel.TargetInfoList;
                }
            }
        }

        /// <summary>
        /// Gets and sets collection of TargetInfoData object
        /// </summary>
        public ObservableCollection<Analysis.TargetInfoRowItem> TargetInformation
        {
            get
            {
                return m_targetInformation;
            }

            set
            {
                if (m_targetInformation == value)
                {
                    return;
                }

                m_targetInformation = value;
                RaisePropertyChanged(() => TargetInformation);
            }
        }

        /// <summary>
        /// Gets or sets RowItems
        /// </summary>
        public ObservableCollection<IResultDataRowItem> ResultDataRowItems
        {
            get
            {
                return m_resultDataRowItems;
            }

            set
            {
                if (m_resultDataRowItems == value)
                {
                    return;
                }

                // Replacing the collection does not touch existing pages. Their rows were copied
                // into each page's own collection when the pages were built.
                m_resultDataRowItems = value;

                RaisePropertyChanged(() => ResultDataRowItems);
            }
        }

        /// <summary>
        /// Gets and sets the column options for tabular result report
        /// </summary>
        public ObservableCollection<ColumnOption> ColumnOptions
        {
            get
            {
                return m_columnOptions;
            }

            set
            {
                if (value == m_columnOptions)
                {
                    return;
                }

                m_columnOptions = value;
                RaisePropertyChanged(() => ColumnOptions);
            }
        }

        /// <summary>
        /// Gets and sets the property TabularResultPages
        /// </summary>
        public ObservableCollection<TabularResultsReportView> TabularResultPages
        {
            get
            {
                return m_tabularResultPages;
            }

            set
            {
                if (m_tabularResultPages == value)
                {
                    return;
                }

                m_tabularResultPages = value;
                RaisePropertyChanged(() => TabularResultPages);
            }
        }

        /// <summary>
        /// Gets or sets the edit tabular result call back method
        /// </summary>
        public Action EditTabularResultAction { get; set; }

        /// <summary>
        /// Gets or sets the runstartTime
        /// </summary>
        public string RunStartDateTime
        {
            get
            {
                return m_runStartDateTime;
            }

            set
            {
                if (m_runStartDateTime == value)
                {
                    return;
                }

                m_runStartDateTime = value;

                foreach (TabularResultsReportView resultpage in TabularResultPages)
                {
                    // The run start time is written into each page's run-date text box in the
                    // report header table.
                    resultpage.RunDate = RunStartDateTime;
                }

                RaisePropertyChanged(() => RunStartDateTime);
            }
        }

        /// <summary>
        /// Gets or sets the runEndTime
        /// </summary>
        public string RunEndDateTime
        {
            get
            {
                return m_runEndDateTime;
            }

            set
            {
                if (m_runEndDateTime == value)
                {
                    return;
                }

                m_runEndDateTime = value;
                // The run end time is not forwarded to existing pages. It reaches only new pages'
                // view models, through GetNewReportPage.
                RaisePropertyChanged(() => RunEndDateTime);
            }
        }

        /// <summary>
        /// Gets and sets the DatabaseHost string
        /// </summary>
        public string DatabaseHost
        {
            get
            {
                return m_databaseHost;
            }

            set
            {
                if (m_databaseHost == value)
                {
                    return;
                }

                m_databaseHost = value;

                foreach (TabularResultsReportView resultpage in TabularResultPages)
                {
                    // Both the page view's text box and, in GetNewReportPage, the page view model
                    // receive the host. Here only the view is updated.
                    resultpage.DatabaseHost = DatabaseHost;
                }

                RaisePropertyChanged(() => DatabaseHost);
            }
        }

        /// <summary>
        /// Gets and sets the Instrument Name
        /// </summary>
        public string InstrumentName
        {
            get
            {
                return m_instrumentName;
            }

            set
            {
                if (m_instrumentName == value)
                {
                    return;
                }

                m_instrumentName = value;

                foreach (TabularResultsReportView resultpage in TabularResultPages)
                {
                    resultpage.InstrumentName = InstrumentName;
                }

                RaisePropertyChanged(() => InstrumentName);
            }
        }

        /// <summary>
        /// Gets and sets the Instrument Type
        /// </summary>
        public string InstrumentType
        {
            get
            {
                return m_instrumentType;
            }

            set
            {
                if (m_instrumentType == value)
                {
                    return;
                }

                m_instrumentType = value;

                foreach (TabularResultsReportView resultpage in TabularResultPages)
                {
                    resultpage.InstrumentType = InstrumentType;
                }

                RaisePropertyChanged(() => InstrumentType);
            }
        }

        /// <summary>
        /// Gets and sets the experimentName
        /// </summary>
        public string ExperimentName
        {
            get
            {
                return m_experimentName;
            }

            set
            {
                if (m_experimentName == value)
                {
                    return;
                }

                m_experimentName = value;

                foreach (TabularResultsReportView resultpage in TabularResultPages)
                {
                    resultpage.ExperimentName = ExperimentName;
                }

                RaisePropertyChanged(() => ExperimentName);
            }
        }

        /// <summary>
        /// Gets and sets the experimentType
        /// </summary>
        public string ExperimentType
        {
            get
            {
                return m_experimentType;
            }

            set
            {
                if (m_experimentType == value)
                {
                    return;
                }

                m_experimentType = value;
                // The experiment type is not forwarded to existing pages. GetNewReportPage copies
                // it to each new page's view model.
                RaisePropertyChanged(() => ExperimentType);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether user clicked on cancel button
        /// </summary>
        public bool IsCancelClicked
        {
            get; set;
        }
              
        private void RefreshData(AnalysisResultData tabularResultData)
        {
            // The rows arrive unfiltered. Only those that pass FilterResultData are kept in
            // ResultDataRowItems.
            ObservableCollection<IResultDataRowItem> resultDataRows = tabularResultData.ResultDataRowCollection;
                        
            // The same collection instance is cleared and refilled, so bindings to
            // ResultDataRowItems stay attached.
            ResultDataRowItems.Clear();
            for (int i = 0; i < resultDataRows.Count; i++)
            {
                if (FilterResultData(resultDataRows[i]))
                {
                    ResultDataRowItems.Add(resultDataRows[i]);
                }
            }

            RaisePropertyChanged(() => ResultDataRowItems);

            ObservableCollection<IColumnHeaderDataItem> columnOptionCollection = tabularResultData.ColumnHeaderDataCollection;

            // This must run before ColumnOptions.Clear below. The old options are the only record
            // of which columns the user checked, and this loop copies that state onto the matching
            // headers by PropertyField.
            foreach (var colOp in ColumnOptions)
            {
                // Only the first header with a matching PropertyField is updated. Headers with no
                // matching option keep their own IsVisible value.
                IColumnHeaderDataItem column = columnOptionCollection.Where(c => c.PropertyField == colOp.PropertyField).FirstOrDefault();

                if (column != null)
                {
                    column.IsVisible = colOp.IsChecked;
                }
            }

            ColumnOptions.Clear();

            // DisplayIndex values are consecutive and follow header Index order, and a split
            // column uses two of them. For example, headers "Replicate/Well" at Index 0 and "Cq"
            // at Index 1 give Replicate 0, Well 1 and Cq 2.
            int colOrder = 0;
            // The foreach casts each header to ColumnHeaderDataItem, so every entry must be of
            // that type or an InvalidCastException is thrown.
            foreach (ColumnHeaderDataItem columnHeaderDataItem in columnOptionCollection.OrderBy(colOp => colOp.Index))
            {
                // A combined header, named from the localized replicate and well strings joined by
                // "/", becomes two separate options. Both inherit the header's visibility and
                // default.
                if (columnHeaderDataItem.Name == LocalizationManager.Replicate + "/" + LocalizationManager.Well)
                {
                    ColumnOption newColumnOptionRepl = new ColumnOption()
                    {
                        Name = LocalizationManager.Replicate,
                        WrappedHeader = LocalizationManager.Replicate,
                        IsChecked = columnHeaderDataItem.IsVisible,
                        IsVisible = columnHeaderDataItem.IsVisible,
                        PropertyField = LocalizationManager.Replicate,
                        ShowByDefault = columnHeaderDataItem.ShowByDefault,
                        DisplayIndex = colOrder++,
                    };
                    // The replicate option uses the localized name as its PropertyField and gets
                    // its own field type, unlike ordinary columns, which copy both from the
                    // header.
                    newColumnOptionRepl.TypeOfField = ColumnFieldType.TargetResultReplicate;
                    ColumnOptions.Add(newColumnOptionRepl);

                    ColumnOption newColumnOptionWell = new ColumnOption()
                    {
                        Name = LocalizationManager.Well,
                        WrappedHeader = LocalizationManager.Well,
                        IsChecked = columnHeaderDataItem.IsVisible,
                        IsVisible = columnHeaderDataItem.IsVisible,
                        PropertyField = LocalizationManager.Well,
                        ShowByDefault = columnHeaderDataItem.ShowByDefault,
                        DisplayIndex = colOrder++,
                        TypeOfField = columnHeaderDataItem.TypeOfField,
                    };
                    // This overrides the TypeOfField copied in the initializer, so the well option
                    // always has TargetResultWell.
                    newColumnOptionWell.TypeOfField = ColumnFieldType.TargetResultWell;
                    ColumnOptions.Add(newColumnOptionWell);

                }
                else
                {
                    ColumnOption newColumnOption = new ColumnOption()
                    {
                        Name = columnHeaderDataItem.Name,
                        WrappedHeader = columnHeaderDataItem.Name,
                        IsChecked = columnHeaderDataItem.IsVisible,
                        IsVisible = columnHeaderDataItem.IsVisible,
                        PropertyField = columnHeaderDataItem.PropertyField,
                        ShowByDefault = columnHeaderDataItem.ShowByDefault,
                        DisplayIndex = colOrder++,
                        TypeOfField = columnHeaderDataItem.TypeOfField,
                    };
                    ColumnOptions.Add(newColumnOption);
                }

            }
            // Widths are measured after the options are rebuilt and the rows filtered, so they fit
            // the data that will actually be printed.
            UpdateColumnWidth();
        }

        /// <summary>
        /// Create Utility Reports Page
        /// </summary>
        public void CreateTabularResultPages()
        {
            // Old pages are announced as removed and cleaned up before new ones are built.
            ClearTabularResultPages();

            // Get a set of columns for each page
            // Each new set of columns gets added to list as a new page.
            List<List<ColumnOption>> pageColOptions = GetPageColumnOptionsForEachPage();
            // Row budget for the current block of rows. Every column-set page in the same block
            // shows the same row range.
            int maxRows = 0;

            //only first page of max rows can have target result info, so subtract additional rows per page
            if (ShowTargetInformation && TargetInformation.Count != 0)
            {
                // Example with 3 targets: 24 - (3 + 2) = 19 rows in the first block, leaving room
                // for the target table and its spacing.
                maxRows = (MAX_ROWS - (TargetInformation.Count + 2)); //plus 2 to account for space between tables, and a header for the table
            }
            else
            {
                maxRows = MAX_ROWS;//largest possible range - for multiple page columns
            }
            // Start index of the current row block. Each pass of the while loop makes one page per
            // column set for the rows from here onward.
            int nextFirstResultRow = 0;
            // With no result rows this loop never runs, and the blank page after it is created
            // instead.
            while (nextFirstResultRow < ResultDataRowItems.Count)
            {
                TabularResultsReportView tabularResultsPageItem = null;

                // Create a page with multiple columns
                foreach (List<ColumnOption> colOps in pageColOptions)
                {
                    // Every column set gets its own page, so for one row block the pages follow
                    // the column sets in order.
                    tabularResultsPageItem = GetNewReportPage();//adds first page automatically, default. any pages added after this are display2-or other display3, and so forth
                    tabularResultsPageItem.ViewModel.ColumnOptions = new ObservableCollection<ColumnOption>(colOps);

                    //set target information only for first page
                    if (TabularResultPages.Count == 0)
                    {
                        // Target information is turned on only when there is something to show. An
                        // empty list leaves the page at its default.
                        if (TargetInformation.Count != 0)
                        {
                            tabularResultsPageItem.ViewModel.ShowTargetInformation = ShowTargetInformation;
                        }
                        tabularResultsPageItem.ViewModel.IsFirstPage = true;
                    }

                    // Don't create more results columns if no columns available. Instead 
                    // we are creating an empty Target Info Page)
                    if (colOps.Count == 0 && TabularResultPages.Count == 1)
                    {
                        break;
                    }

                    TabularResultPages.Add(tabularResultsPageItem);

                    // if this is not the first block of rows, add full sized range of allowable rows per page
                    // (max rows may also be greater because there is no target info)
                    if (TabularResultPages.Count > pageColOptions.Count) 
                    {
                        maxRows = MAX_ROWS;
                    }
                                       
                    // Example with 50 rows and 19 in the first block: the pages get rows 0–18,
                    // then 19–42, then 43–49, because the third block's end of 67 is clamped to
                    // 50.
                    int lastResultRow = nextFirstResultRow + maxRows;
                    if (lastResultRow > ResultDataRowItems.Count)
                    {
                        lastResultRow = ResultDataRowItems.Count;
                    }

                    for (int i = nextFirstResultRow; i < lastResultRow; i++)
                    {
                        // The same row objects are shared by the item and its pages, not copied.
                        tabularResultsPageItem.ViewModel.ResultDataRowItems.Add(ResultDataRowItems[i]);
                    }
                }

                // move to next range of rows
                nextFirstResultRow += maxRows;

            }//end while


            //create an blank target information only page
            if (TabularResultPages.Count == 0)
            {
                // With no rows, one first page is still made, so the target information table is
                // printed on its own.
                TabularResultsReportView tabularResultsPageItem = GetNewReportPage();
                //set target information only for first page
                if (TargetInformation.Count != 0)
                {
                    tabularResultsPageItem.ViewModel.ShowTargetInformation = ShowTargetInformation;
                }
                tabularResultsPageItem.ViewModel.IsFirstPage = true;
                TabularResultPages.Add(tabularResultsPageItem);
            }

            // Footers are numbered only after all pages exist, because each label includes the
            // total page count.
            UpdatePageFooter();
            // True announces that the pages are rebuilt. ClearTabularResultPages announces false
            // before the old pages go away.
            m_eventAggregator.GetEvent<ModifyTabularResultPagesEvent>().Publish(new KeyValuePair<string, bool>(Key, true));
        }

        private void ClearTabularResultPages()
        {
            // The false notice goes out before any page is cleaned up or removed.
            m_eventAggregator.GetEvent<ModifyTabularResultPagesEvent>().Publish(new KeyValuePair<string, bool>(Key, false));
            foreach (TabularResultsReportView page in TabularResultPages)
            {
                // Each page view model is cleaned up before the collection drops its reference to
                // the page.
                page.ViewModel.Cleanup();
            }

            TabularResultPages.Clear();
        }

        private void UpdatePageFooter()
        {
            for (int pageIndex = 0; pageIndex < TabularResultPages.Count; pageIndex++)
            {
                // Example with 3 pages: the labels read "<TabularResults> (1 of 3)", "(2 of 3)"
                // and "(3 of 3)", using the localized section name.
                TabularResultPages[pageIndex].ItemName = string.Format("{0} ({1} of {2})", LocalizationManager.TabularResults, pageIndex + 1, TabularResultPages.Count);
            }

            // The item's own label shows only the page count, for example "<TabularResults> (3)".
            ItemName = string.Format("{0} ({1})", LocalizationManager.TabularResults, TabularResultPages.Count);
        }

        private TabularResultsReportView GetNewReportPage()
        {
            // The view model must be assigned before any of the copies below, since the view's
            // setters and the view-model assignments depend on it.
            TabularResultsReportView tabularResultsPageItem = this.GetInstanceWithSameKey<TabularResultsReportView>(m_experimentService);
            //NOTE: should be gotten first to initialize all labels
            tabularResultsPageItem.ViewModel = this.GetInstanceWithSameKey<TabularResultsReportViewModel>(m_experimentService);

            // Every page shares this item's TargetInformation collection and EditCommand.
            tabularResultsPageItem.ViewModel.TargetInformation = TargetInformation;
            tabularResultsPageItem.ViewModel.EditCommand = EditCommand;
            tabularResultsPageItem.ViewModel.IsFooterPageNumberVisible = IsFooterPageNumberVisible;
            // The database host values are copied only in compliance mode. Otherwise each page
            // keeps its own defaults for them.
            if (ApplicationConfigurations.InComplianceMode)//If it is default or research mode then don't set date and instrument name headers
            {
                tabularResultsPageItem.ViewModel.IsTitleLabelDatabaseHostVisible = IsTitleLabelDatabaseHostVisible;
                tabularResultsPageItem.TitleDatabaseHostHeader = TitleDatabaseHostHeader;
                tabularResultsPageItem.DatabaseHost = DatabaseHost;
                tabularResultsPageItem.ViewModel.DatabaseHost = DatabaseHost;
            }

            tabularResultsPageItem.ViewModel.IsTitleLabelInstrumentNameVisible = IsTitleLabelInstrumentNameVisible;
            tabularResultsPageItem.ViewModel.IsTitleLabelInstrumentTypeVisible = IsTitleLabelInstrumentTypeVisible;
            tabularResultsPageItem.ViewModel.IsTitleLabelExperimentNameVisible = IsTitleLabelExperimentNameVisible;
            tabularResultsPageItem.ViewModel.IsTitleLabelRunTimeVisible = IsTitleLabelRunTimeVisible;
            tabularResultsPageItem.ViewModel.IsTitleLabelExperimentTypeVisible = IsTitleExperimentTypeVisible;
            // Header titles and values go to the page view, whose setters write report text boxes.
            // The view model gets its own copies below.
            tabularResultsPageItem.TitleInstrumentNameHeader = TitleInstrumentNameHeader;
            tabularResultsPageItem.TitleInstrumentTypeHeader = TitleInstrumentTypeHeader;
            tabularResultsPageItem.TitleExperimentHeader = TitleExperimentHeader;
            tabularResultsPageItem.TitleRunDateHeader = TitleRunDateHeader;
            tabularResultsPageItem.RunDate = RunStartDateTime;
            tabularResultsPageItem.ExperimentName = ExperimentName;
            tabularResultsPageItem.InstrumentName = InstrumentName;
            tabularResultsPageItem.InstrumentType = InstrumentType;
            tabularResultsPageItem.ViewModel.InstrumentName = InstrumentName;
            tabularResultsPageItem.ViewModel.InstrumentType = InstrumentType;
            tabularResultsPageItem.ViewModel.ExperimentName = ExperimentName;
            tabularResultsPageItem.ViewModel.RunStartDateTime = RunStartDateTime;
            tabularResultsPageItem.ViewModel.RunEndDateTime = RunEndDateTime;
            tabularResultsPageItem.ViewModel.ExperimentType = ExperimentType;

            return tabularResultsPageItem;
        }

        private List<List<ColumnOption>> GetPageColumnOptionsForEachPage()
        {
            List<List<ColumnOption>> pageColumnOptions = new List<List<ColumnOption>>();
            List<ColumnOption> currentPageColumnOptions = new List<ColumnOption>();
            List<ColumnOption> allColumnOptions = new List<ColumnOption>();

            // The first set is added up front, so the result always holds at least one set, even
            // when no column is checked.
            pageColumnOptions.Add(currentPageColumnOptions);

            // Running width of the current page. It restarts from the frozen columns' widths
            // whenever a new page begins.
            double currentWidth = 0.0d;
            // get list of checked columns
            allColumnOptions = ColumnOptions.Where(colOp => colOp.IsChecked).OrderBy(c => c.DisplayIndex).ToList();

            foreach (ColumnOption colOp in allColumnOptions)
            {
                // Width is accumulated before the test, so the column being checked already counts
                // toward the total.
                currentWidth += colOp.Width;

                // Add columns until page width is exceeded
                if (currentWidth < PAGE_WIDTH)
                {
                    currentPageColumnOptions.Add(colOp);
                }

                // When page width is exceeded, undo the last column added, save the page
                // Then create a new page, starting with the existing frozen columns
                if (currentWidth > PAGE_WIDTH)
                {
                    if (!pageColumnOptions.Contains(currentPageColumnOptions))
                    {
                        pageColumnOptions.Add(currentPageColumnOptions);
                    }

                    currentWidth = 0d;
                    currentPageColumnOptions = new List<ColumnOption>();
                    pageColumnOptions.Add(currentPageColumnOptions);

                    // The frozen columns are the first FrozenColumnCount entries of the checked
                    // list in display order, repeated on each new page.
                    for (int i = 0; i < FrozenColumnCount; i++)
                    {
                        if (i >= allColumnOptions.Count) //FrozenColumnCount will never be greater, just a safety check
                        {
                            break;
                        }

                        currentPageColumnOptions.Add(allColumnOptions[i]);
                        currentWidth = currentWidth + allColumnOptions[i].Width;
                    }
                    // The column that overflowed opens the new page right after the frozen ones.
                    currentPageColumnOptions.Add(colOp);
                    currentWidth += colOp.Width;
                }
            }
            return pageColumnOptions;
        }

        private bool FilterResultData(IResultDataRowItem rowItem)
        {
            // The dye and well-type filters hold one list of excluded values per plate. The list
            // is indexed by the row's PlateIndex, so an entry must exist for every plate index in
            // the results.
            List<List<string>> dyeFilter = MultiPlateRunScreenSetModel.AnalysisModel.FilterModel.DyeFilter;
            List<List<string>> wellTypeFilter = MultiPlateRunScreenSetModel.AnalysisModel.FilterModel.WellTypeFilter;

            // A row is dropped when its target appears in its plate's dye filter list.
            if (dyeFilter[rowItem.PlateIndex].Contains(rowItem.Target))
            {
                return false;
            }

            // A row is also dropped when its well type appears in its plate's well-type filter
            // list.
            if (wellTypeFilter[rowItem.PlateIndex].Contains(rowItem.WellType))
            {
                return false;
            }

            return true;
        }

        private void UpdateColumnWidth()
        {
            // A page view is obtained only to supply the font family, style, weight, stretch and
            // size used to measure text.
            var view = this.GetInstanceWithSameKey<TabularResultsReportView>(m_experimentService);

            double maxColumnWidth;
            // The converter turns each row and column into its display string, using invariant
            // culture and the column's PropertyField.
            ResultDataitemValueConverterForReport converter = new ResultDataitemValueConverterForReport();

            foreach (var column in ColumnOptions)
            {
                // Each column starts from zero. It ends as the widest of its data cells or its
                // header, plus TEXT_OFFSET.
                maxColumnWidth = 0.0d;
                foreach (IResultDataRowItem resultRow in ResultDataRowItems)
                {
                    string data = converter.Convert(resultRow, typeof(string), column.PropertyField, CultureInfo.InvariantCulture) as string;

                    if (data != null)
                    {
                        string text = data.ToString();
                        if (!string.IsNullOrEmpty(text))
                        {
                            double temp;
                            // Numeric cells are rounded to three decimals before measuring, so
                            // "12.34567" is measured as "12.346".
                            if (Double.TryParse(text.ToString(), out temp))
                            {
                                text = System.Math.Round(temp, 3).ToString();
                            }

                            double colWidth = MeasureTextSize(text, view.FontFamily, view.FontStyle, view.FontWeight, view.FontStretch, view.FontSize).Width;
                            if (colWidth > maxColumnWidth)
                            {
                                maxColumnWidth = colWidth;
                            }
                        }
                    }
                }

                // Calculate column header length.
                // Allow header to be wrapped if it is too long
                // and header length greater than column data length.
                var colNameWidth = MeasureTextSize(column.Name, view.FontFamily, view.FontStyle, view.FontWeight, view.FontStretch, view.FontSize).Width;

                // Header wrapping is considered only when the header is wider than the widest data
                // cell.
                if (maxColumnWidth < colNameWidth)
                {
                    // Slashes become "/ " so each slash gives a break point. For example,
                    // "Replicate/Well" becomes "Replicate/ Well".
                    var words = column.Name.Split('/');
                    string wordSeparatedWithSpaceStr = string.Empty;
                    if (words.Length > 1)
                    {
                        for (int x = 0; x < words.Length; x++)
                        {
                            wordSeparatedWithSpaceStr += words[x];
                            if (x != words.Length - 1) 
                            {
                                wordSeparatedWithSpaceStr += "/ ";
                            }
                        }
                    }
                    else
                    {
                        wordSeparatedWithSpaceStr = column.Name;
                    }

                    string[] lengthSortedWords = wordSeparatedWithSpaceStr.Split(' ');
                    // A single word cannot wrap, so the column takes the full header width.
                    if (lengthSortedWords.Length == 1)
                    {
                        maxColumnWidth = colNameWidth;
                    }
                    else
                    {
                        //     Find the index of word with max width and necessity of wrapping

                        double maxWidth = 0.0d;
                        // Index of the widest word. The strict ">" keeps the first one when two
                        // words tie.
                        double maxWidthWordIndex = 0;
                        for (int x = 0; x < lengthSortedWords.Length; x++)
                        {
                            var width = MeasureTextSize(lengthSortedWords[x], view.FontFamily, view.FontStyle, view.FontWeight, view.FontStretch, view.FontSize).Width;
                            if (width > maxWidth)
                            {
                                maxWidth = width;
                                maxWidthWordIndex = x;
                            }
                        }

                        // The line break goes after the word before the widest one, so the widest
                        // word starts the second line. If "Threshold" measures widest in "Final
                        // Call Threshold", index 2 becomes 1 and the result is "Final Call" +
                        // newline + "Threshold". At index 0 the break follows the first word.
                        if (maxWidthWordIndex != 0d)
                        {
                            maxWidthWordIndex--;
                        }

                        // Add new line character after word with max width

                        string newColumnName = string.Empty;

                        for (int x = 0; x < lengthSortedWords.Length; x++)
                        {
                            newColumnName += lengthSortedWords[x];

                            // Exactly one line break is inserted. All other words are joined by
                            // single spaces, with no trailing space.
                            if (x == maxWidthWordIndex)
                            {
                                newColumnName += Environment.NewLine;
                            }
                            else
                            {
                                //needed for deciding when to break the line
                                if (x != lengthSortedWords.Length - 1)
                                {
                                    newColumnName += " ";
                                }
                            }
                        }

                        // The wrapped header is measured again, so the column needs to be no wider
                        // than the wrapped header.
                        colNameWidth = MeasureTextSize(newColumnName, view.FontFamily, view.FontStyle, view.FontWeight, view.FontStretch, view.FontSize).Width;

                        //pass the newly created header with "\r\n" value, 
                        //Column Option checklist View is still using regular headers
                        column.WrappedHeader = newColumnName;

                        if (maxColumnWidth < colNameWidth)
                        {
                            maxColumnWidth = colNameWidth;
                        }
                    }
                }

                // Example: a widest measurement of 100 gives a stored width of 120.
                maxColumnWidth = maxColumnWidth + TEXT_OFFSET;
                column.Width = maxColumnWidth;
            }
        }

        private static Size MeasureTextSize(string text, FontFamily fontFamily, FontStyle fontStyle, FontWeight fontWeight, FontStretch fontStretch, double fontSize)
        {
            // Measurement uses the current culture, left-to-right flow and the given typeface and
            // size. Callers use only the width of the result.
            FormattedText formattedText = new FormattedText(
                text,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(fontFamily, fontStyle, fontWeight, fontStretch),
                fontSize,
                Brushes.Black);

            return new Size(formattedText.Width, formattedText.Height);
        }

        /// <summary>
        /// Helper to get properties from names.
        /// </summary>
        /// <param name="src">source object</param>
        /// <param name="propName">property name</param>
        /// <returns>Return the object which belongs to the property name.</returns>
        private static object GetPropValue(object src, string propName)
        {
            // Reads a property by name through reflection. If no property has that name,
            // GetProperty returns null and the call throws NullReferenceException.
            return src.GetType().GetProperty(propName).GetValue(src, null);
        }

        private void RemoveEventHandlers()
        {
            // A running worker is asked to cancel, then detached and disposed. The next request
            // creates a fresh worker.
            if (m_updateAnalysisResultWorker != null)
            {
                if (m_updateAnalysisResultWorker.IsBusy)
                {
                    m_updateAnalysisResultWorker.CancelAsync();
                }
                m_updateAnalysisResultWorker.RunWorkerCompleted -= UpdateAnalysisResultWorker_RunWorkerCompleted;
                m_updateAnalysisResultWorker.Dispose();
                m_updateAnalysisResultWorker = null;
            }

            if (MultiPlateRunScreenSetModel != null && MultiPlateRunScreenSetModel.AnalysisModel != null
                && MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null)
            {
                // Removing a handler that was never attached has no effect, so this method can run
                // several times in a row.
                if (m_multiPlateRunScreenSetModel.AnalysisModel.TermSettings != null)
                {
                    m_multiPlateRunScreenSetModel.AnalysisModel.TermSettings.PropertyChanged -= TermSettings_PropertyChanged;
                }

                if (MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null)
                {
                    MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResultChanged -= PlateAnalysis_AnalysisResultChanged;
                }

                if (MultiPlateRunScreenSetModel.AnalysisModel.FilterModel != null)
                {
                    MultiPlateRunScreenSetModel.AnalysisModel.FilterModel.FilterChanged -= FilterModel_FilterChanged;
                }               
            }
        }

        /// <summary>
        /// Gets tabular result data.
        /// </summary>
        public void GetTabularResultData()
        {
            // Data is requested only when the plate run has instrument data, so a setup-only plate
            // never triggers a request.
            if (MultiPlateRunScreenSetModel != null && MultiPlateRunScreenSetModel.AnalysisModel != null
                && MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null
                && m_plateRunScreenSetModel != null && m_plateRunScreenSetModel.PlateRunInstrumentData != null//if there is just a setup plate alone, no need to update
                && m_plateRunScreenSetModel.PlateRunInstrumentData.HaveData)
            {
                if (m_updateAnalysisResultWorker == null)
                {
                    m_updateAnalysisResultWorker = new BackgroundWorker();
                    m_updateAnalysisResultWorker.WorkerSupportsCancellation = true;
                    m_updateAnalysisResultWorker.RunWorkerCompleted += UpdateAnalysisResultWorker_RunWorkerCompleted;
                }

                // BackgroundWorker throws if started while busy, so a request made during a
                // running one is dropped rather than queued.
                if (!m_updateAnalysisResultWorker.IsBusy)
                {
                    m_updateAnalysisResultWorker.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// This method is called before MultiPlateRunScreenSetModel has been updated with new MultiPlateRunScreenSetModel instance
        /// </summary>
        protected override void PreUpdateForNewMultiPlateRunScreenSetModel()
        {
            base.PreUpdateForNewMultiPlateRunScreenSetModel();
            // Handlers are detached from the old model before it is replaced.
            RemoveEventHandlers();
        }

        /// <summary>
        /// This method is called after MultiPlateRunScreenSetModel has been updated with new MultiPlateRunScreenSetModel instance
        /// </summary>
        protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
            base.PostUpdateForNewMultiPlateRunScreenSetModel();

            //Remove existing details if this item is available already in flow docment
            foreach (TabularResultsReportView reportPageVM in TabularResultPages)
            {
                // Rows are cleared on each page before the pages themselves are cleaned up and
                // removed.
                if (reportPageVM.ViewModel != null && reportPageVM.ViewModel.ResultDataRowItems != null)
                {
                    reportPageVM.ViewModel.ResultDataRowItems.Clear();
                }
            }

            ClearTabularResultPages();

            if (MultiPlateRunScreenSetModel != null && MultiPlateRunScreenSetModel.AnalysisModel != null
                && m_multiPlateRunScreenSetModel.AnalysisModel.TermSettings != null)
            {
                // All handlers and the worker are detached first, so the += lines below never
                // attach the same handler twice.
                RemoveEventHandlers();
                m_multiPlateRunScreenSetModel.AnalysisModel.TermSettings.PropertyChanged += TermSettings_PropertyChanged;
                if (MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null)
                {
                    MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResultChanged += PlateAnalysis_AnalysisResultChanged;
                }

                if (MultiPlateRunScreenSetModel.AnalysisModel.FilterModel != null)
                {
                    MultiPlateRunScreenSetModel.AnalysisModel.FilterModel.FilterChanged += FilterModel_FilterChanged;
                }
            }

            // The data is marked stale and the section marked unloaded, so the next report-section
            // load requests fresh data for the new model.
            m_isResultDataModified = true;
            m_isReportingSectionLoaded = false;
        }

        /// <summary>
        /// Initialize aggregate events
        /// </summary>
        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();

            // Each subscription filters on this item's Key and keeps a strong subscriber
            // reference, the third argument. That is why every token is unsubscribed explicitly.
            m_activePlotsChangedToken = m_eventAggregator.GetEvent<ActivePlotsChangedEvent>().Subscribe(n => m_isResultDataModified = true, ThreadOption.UIThread, true, n => n.Key == Key);

            // The filter accepts only tabular-result data for this Key that was requested through
            // m_isDataRequested. RefreshData must run before CreateTabularResultPages because the
            // pages are built from the refreshed rows and column widths.
            m_getTabularResultData = m_eventAggregator.GetEvent<AnalysisResultDataAvailableEvent>().Subscribe(n =>
                                               {
                                                   RefreshData(n.Value);
                                                   CreateTabularResultPages();
                                                   m_isDataRequested = false;
                                                   m_isResultDataModified = false;
                                               }, ThreadOption.UIThread, true, n => n.Key == Key && n.Value.Plot == ChartSetting.Plots.TabularResult && m_isDataRequested);

            m_experimentRunStopToken = m_eventAggregator.GetEvent<ExperimentRunStopEvent>().Subscribe(n =>
                                           {
                                               // A run stop before the report section has loaded is
                                               // ignored.
                                               if (!m_isReportingSectionLoaded)
                                               {
                                                   return;
                                               }
                                               // Only Stopped and Completed trigger a request.
                                               // Unlike the section-loaded handler, this one does
                                               // not check the dirty flag.
                                               if (n.Value == PlateRunState.Stopped || n.Value == PlateRunState.Completed)
                                               {
                                                   if (m_plateRunScreenSetModel != null && m_plateRunScreenSetModel.PlateRunInstrumentData != null//if there is just a setup plate alone, no need to update
                                         && m_plateRunScreenSetModel.PlateRunInstrumentData.HaveData)
                                                   {
                                                       if (m_updateAnalysisResultWorker == null)
                                                       {
                                                           m_updateAnalysisResultWorker = new BackgroundWorker();
                                                           m_updateAnalysisResultWorker.WorkerSupportsCancellation = true;
                                                           m_updateAnalysisResultWorker.RunWorkerCompleted += UpdateAnalysisResultWorker_RunWorkerCompleted;
                                                       }

                                                       if (!m_updateAnalysisResultWorker.IsBusy)
                                                       {
                                                           m_updateAnalysisResultWorker.RunWorkerAsync();
                                                       }
                                                   }
                                               }
                                           }, ThreadOption.UIThread, true, n => n.Key == Key);

            // This handler runs on the publisher's thread, unlike the others. It takes the
            // published ColumnOptions instance as its own and rebuilds the pages without calling
            // RefreshData, so the widths already stored in those options are used.
            m_displayInformationChangedEventToken = m_eventAggregator.GetEvent<TabularResultDisplayInformationChangedEvent>().Subscribe(n =>
           {
               ShowTargetInformation = n.Value.ShowTargetInformation;
               FrozenColumnCount = n.Value.FrozenColumnCount;
               ColumnOptions = n.Value.ColumnOptions;

               CreateTabularResultPages();
           }, ThreadOption.PublisherThread, true, n => n.Key == Key);

            // The payload here is the key itself. Data is requested only when it has been marked
            // stale.
            m_reportSectionLoadedSection = m_eventAggregator.GetEvent<GenerateReportSectionLoadedEvent>().Subscribe(
                n =>
                    {
                        m_isReportingSectionLoaded = true;
                        if (m_isResultDataModified)
                        {
                            GetTabularResultData();
                        }
                    }, ThreadOption.UIThread, true, n => n == Key);

            m_openTabularResultEditDialogEventToken = m_eventAggregator.GetEvent<OutputColumnSettingDialogEvent>().Subscribe(
                                      n =>
                                      {
                                          if (EditTabularResultAction != null)
                                          {
                                              // Pevious Page Data
                                              PageData prevPageData = (PageData)n.Value.Value.Clone();

                                              EditTabularResultAction.Invoke();

                                              // If user clicked on cancel button
                                              if (IsCancelClicked)
                                              {
                                                  // The restore works by position and only when both
                                                  // collections have the same count. Otherwise the
                                                  // checked states are left as the dialog left them.
                                                  if (ColumnOptions != null && prevPageData != null && prevPageData.ColumnConfigInfoCollection != null && ColumnOptions.Count == prevPageData.ColumnConfigInfoCollection.Count)
                                                  {
                                                      for (int cnt = 0; cnt < ColumnOptions.Count; cnt++)
                                                      {
                                                          ColumnOptions[cnt].IsChecked = prevPageData.ColumnConfigInfoCollection[cnt].IsChecked;
                                                      }
                                                  }

                                                  // The flag is reset so the next dialog starts as not
                                                  // cancelled.
                                                  IsCancelClicked = false;
                                                  return;                                                  
                                              }

                                              //Update retained pagedata
                                              PageData updatePageData = n.Value.Value;

                                              if (updatePageData != null && updatePageData.ColumnConfigInfoCollection != null && prevPageData != null && prevPageData.ColumnConfigInfoCollection != null)
                                              {
                                                  bool isChanged = false;

                                                  foreach (ColumnOption columnOption in ColumnOptions)
                                                  {
                                                      // Config entries are matched to options by
                                                      // ColumnIndex against DisplayIndex, and only the
                                                      // first match is used.
                                                      ColumnConfigInfo updateColumnConfigInfoOld = updatePageData.ColumnConfigInfoCollection.Where(c => c.ColumnIndex == columnOption.DisplayIndex).FirstOrDefault();

                                                      ColumnConfigInfo prevColumnConfigInfoOld = prevPageData.ColumnConfigInfoCollection.Where(c => c.ColumnIndex == columnOption.DisplayIndex).FirstOrDefault();

                                                      // If updateColumnConfigInfoOld is not available or prevColumnConfigInfoOld not available and IsChecked property has been changed 
                                                      if (updateColumnConfigInfoOld == null || (prevColumnConfigInfoOld != null && columnOption.IsChecked != prevColumnConfigInfoOld.IsChecked))
                                                      {
                                                          // If updateColumnConfigInfoOld is not available
                                                          if (updateColumnConfigInfoOld == null)
                                                          {
                                                              updateColumnConfigInfoOld = new ColumnConfigInfo();
                                                              updateColumnConfigInfoOld.ColumnIndex = columnOption.DisplayIndex;
                                                              updateColumnConfigInfoOld.FieldType = columnOption.TypeOfField;

                                                              updatePageData.ColumnConfigInfoCollection.Add(updateColumnConfigInfoOld);
                                                          }

                                                          //Mark as edited
                                                          updateColumnConfigInfoOld.IsChecked = columnOption.IsChecked;
                                                          isChanged = true;
                                                      }
                                                  }

                                                  // The change notification is raised once, after all
                                                  // columns have been compared.
                                                  if (isChanged)
                                                  {
                                                      n.Value.Value.OnColumnSettingChanged();
                                                  }
                                              }
                                          }
                                      }, ThreadOption.UIThread, true, n => n.Key == Key && n.Value.Key == ResultsModule.ReportGeneration && n.Value.Value.PageType == PageType.TabularResults);

            m_hrmManualCallCheckStateToken = m_eventAggregator.GetEvent<HRMManualCallCheckStateChangedEvent>().Subscribe(n =>
                {
                    m_isResultDataModified = true;
                }, ThreadOption.UIThread, true, n => n.Key == Key);
        }

        /// <summary>
        /// This method is called when user switched between instance of ResultsViewModel from FlowDocumentReader
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();
            // Handlers and the worker are detached even when there is no event aggregator. Each
            // token is nulled after unsubscribing, so a second call does nothing.
            RemoveEventHandlers();

            if (m_eventAggregator == null)
            {
                return;
            }

            if (m_activePlotsChangedToken != null)
            {
                m_eventAggregator.GetEvent<ActivePlotsChangedEvent>().Unsubscribe(m_activePlotsChangedToken);
                m_activePlotsChangedToken = null;
            }

            if (m_getTabularResultData != null)
            {
                m_eventAggregator.GetEvent<AnalysisResultDataAvailableEvent>().Unsubscribe(m_getTabularResultData);
                m_getTabularResultData = null;
            }

            if (m_displayInformationChangedEventToken != null)
            {
                m_eventAggregator.GetEvent<TabularResultDisplayInformationChangedEvent>().Unsubscribe(m_displayInformationChangedEventToken);
                m_displayInformationChangedEventToken = null;
            }

            if (m_reportSectionLoadedSection != null)
            {
                m_eventAggregator.GetEvent<GenerateReportSectionLoadedEvent>().Unsubscribe(m_reportSectionLoadedSection);
                m_reportSectionLoadedSection = null;
            }

            if (m_experimentRunStopToken != null)
            {
                m_eventAggregator.GetEvent<ExperimentRunStopEvent>().Unsubscribe(m_experimentRunStopToken);
                m_experimentRunStopToken = null;
            }
            
            if (m_openTabularResultEditDialogEventToken != null)
            {
                m_eventAggregator.GetEvent<OutputColumnSettingDialogEvent>().Unsubscribe(m_openTabularResultEditDialogEventToken);
                m_openTabularResultEditDialogEventToken = null;
            }

            if (m_hrmManualCallCheckStateToken != null)
            {
                m_eventAggregator.GetEvent<HRMManualCallCheckStateChangedEvent>().Unsubscribe(m_hrmManualCallCheckStateToken);
                m_hrmManualCallCheckStateToken = null;
            }
        }

        /// <summary>
        /// Initialize the view model commands
        /// </summary>
        protected override void InitializeCommands()
        {
            base.InitializeCommands();
            // The command cannot execute while EditTabularResultAction is null.
            EditCommand = new RelayCommand((param) => EditTabularResultAction.Invoke(), param => EditTabularResultAction != null);
        }

        /// <summary>
        /// Cleanup method for closing view.
        /// </summary>
        /// <param name="isCleaning">true if cleaning up; otherwise false</param>
        protected override void Cleanup(bool isCleaning)
        {
            if (!IsCleaned)
            {
                if (isCleaning)
                {
                    UnsubscribeEventAggregatorEvents();

                    if (TargetInformationDataControlViewModel != null)
                    {
                        // TargetInformation may be this same list, assigned in the import setter,
                        // so clearing it also empties the target table shared with the pages.
                        if (m_targetInformationDataControlViewModel.TargetInfoList != null)
                        {
                            m_targetInformationDataControlViewModel.TargetInfoList.Clear();
                            m_targetInformationDataControlViewModel.TargetInfoList = null;
                        }

                        if (TargetInformationDataControlViewModel.DisposeAction != null)
                        {
                            TargetInformationDataControlViewModel.DisposeAction.Invoke();
                        }

                        TargetInformationDataControlViewModel = null;
                    }

                    // Pages are cleaned up before their collection is set to null. From here on,
                    // every forwarding setter that loops over TabularResultPages would throw, so
                    // this object is not usable after cleanup.
                    ClearTabularResultPages();
                    TabularResultPages = null;

                    ResultDataRowItems.Clear();
                    ResultDataRowItems = null;

                    TargetInformation.Clear();
                    TargetInformation = null;

                    ColumnOptions.Clear();
                    ColumnOptions = null;

                    EditCommand = null;
                }
            }
            // The base cleanup runs on every call, including when this class's own cleanup was
            // already done.
            base.Cleanup(isCleaning);
        }

        /// <summary>
        /// Updates report settings from voile page layout.
        /// </summary>
        /// <param name="colSettingItems">It have column setting changes.</param>
        public void UpdateReportDataColumnSetting(ObservableCollection<ColumnConfigInfo> colSettingItems)
        {
            ColumnOption columnOption;

            // An empty settings list resets every column to its default visibility and checked
            // state.
            if (colSettingItems.Count <= 0)
            {
                foreach (ColumnOption colOp in ColumnOptions)
                {
                    colOp.IsVisible = colOp.ShowByDefault;
                    colOp.IsChecked = colOp.ShowByDefault;
                }
            }
            else
            {
                // Update columns loaded from configuration canvas file
                foreach (var colOp in colSettingItems)
                {
                    // Settings are matched to options by ColumnIndex against DisplayIndex.
                    // Settings with no matching option are ignored.
                    columnOption = ColumnOptions.Where(c => c.DisplayIndex == colOp.ColumnIndex).FirstOrDefault();
                    if (columnOption != null)
                    {
                        columnOption.IsVisible = colOp.IsChecked;
                        columnOption.IsChecked = colOp.IsChecked;
                    }
                }
            }
            // The collection instance is unchanged, so a change notification is raised by name to
            // make bindings re-read the updated items.
            RaisePropertyChanged("ColumnOptions");
        }
    }
}
