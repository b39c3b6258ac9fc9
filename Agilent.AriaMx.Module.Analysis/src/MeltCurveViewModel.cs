using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.Module.Analysis.Events;
using Agilent.AriaMx.Module.Analysis.Models;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.ModelNew.Generic.Plate;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.Util;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// NonShared makes MEF create a new instance for each import. One instance draws one plot:
    /// PlateIndex picks the plate, TargetName picks the target in target mode, and
    /// ShowDifferencePlots, read from Initialize onward, picks derivative curves or difference
    /// plots.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class MeltCurveViewModel : MultiExperimentsPlotsControlViewModel, ICleanable
    {
        #region Constants

        private const String ASSIGN_DATA_SERIES_COLOR = "AssignDataSeriesColor()";
        private const String UPDATE_LEGEND_FOR_ALL_DYE_COLOR = "UpdateLegendForAllDyeColor()";

        #endregion

        #region Members
        /// <summary>
        /// Chart setting of this plot. As used here, AxisSettings[0] is the temperature (X) axis
        /// and AxisSettings[1] the fluorescence (Y) axis. It also carries the legend list, the
        /// colouring mode and the saved plot location. Many handlers do nothing while it is null.
        /// </summary>
        private ChartSetting m_vmCurrentChartSetting;

        /// <summary>
        /// Supplies DissociationPlotsDataObject.PlateGraphData, indexed by plate, well and optical
        /// path, which DoWork walks to build traces. It is recreated on each Initialize and cleaned
        /// up in UnsubscribeEvents.
        /// </summary>
        private DissociationPlotsScreenHelper m_dissociationPlotsScreenHelper;
        /// <summary>
        /// AnalysisScreenModel of the plate at PlateIndex. Its AnalysisCriteria carries replicate
        /// usage and HRM manual call data, whose events InitializeEvent hooks.
        /// </summary>
        private AnalysisSettings m_analysisSettings;
        /// <summary>
        /// AnalysisModel shared by all plates: the experiment, dye and well-type filters, the term
        /// settings and the plate analysis results.
        /// </summary>
        private AnalysisScreenModel m_analysisScreenModel;
        /// <summary>
        /// Melt curve result taken from PlateAnalysis.AnalysisResults. While it is null,
        /// PopulateGraph returns at once in both display modes.
        /// </summary>
        private MeltCurveAnalysisResult m_meltCurveAnalysisResult;
        /// <summary>
        /// Assigned only when ShowDifferencePlots is already true when InitializeEvent runs and the
        /// result exists. Otherwise it stays null, and difference mode shows a message instead of
        /// traces.
        /// </summary>
        private DifferencePlotsResult m_differencePlotsAnalysisResult;
        private AnalysisTerm m_fluorescenceTerm;
        /// <summary>
        /// The one series currently highlighted from the result table. It is kept so that a later
        /// un-highlight of the same series can be recognised and removed from the chart.
        /// </summary>
        private DataSeriesInfo m_mouseOverSeriesList;
        private PlotLocationInfo m_plotWindowLocation;
        private ObservableCollection<MarkerData> m_markers;
        /// <summary>
        /// Set by CleanUp. It stops PopulateGraph, the worker's completion handler and the
        /// post-rebuild steps of DoWork.
        /// </summary>
        private bool m_isDiposing;
        /// <summary>
        /// Set when the dissociation term changes to MinusR or MinusRn, so that the next completed
        /// rebuild re-applies the min peak height for the new term; that rebuild clears it.
        /// </summary>
        private bool m_isChangeFluorescenceTerm;
        /// <summary>
        /// True from the end of Initialize until the first completed rebuild handles the min peak
        /// height. While it is true, ApplyNormalization does not flag a normalization change.
        /// </summary>
        private bool m_isInitialize;
        private bool m_showDifferencePlots = false;
        private double m_maxXValue;
        private double m_minXValue;
        private double m_minYValue;
        private double m_maxYValue;
        private string m_xAxisMajorValueFormat;
        private string m_yAxisMajorValueFormat;
        private string m_XAxisTitle;
        private string m_YAxisTitle;
        /// <summary>
        /// Series the chart shows. After a rebuild it is the copy made in
        /// UpdateVMCurrentChartSettingLegendList, narrowed to the selected results.
        /// </summary>
        private IList<DataSeriesInfo> m_dataSeriesList = null;
        /// <summary>
        /// Every series produced by the last rebuild, before the selection narrows it. Selection,
        /// highlighting, the HRM check state and GetCheckedDataSeries all search this list.
        /// </summary>
        private IList<DataSeriesInfo> m_fullDataSeriesList = null;
        private IList<LegendListInfo> m_legendList = null;
        private bool m_showValueLabels;
        private bool m_isReplicatesCollectivelyToIndividually;
        /// <summary>
        /// Passed to AmpPlotMeltCurveHelper.CreateNewLegend. Result-change handlers set it before a
        /// rebuild. It is cleared when the worker finishes with an empty queue, or when a rebuild
        /// is skipped while no worker is running.
        /// </summary>
        private bool m_isAnalysisResultChanged = false;
        /// <summary>
        /// Current min peak height threshold on the Y axis. It is shown as the horizontal marker
        /// and pushed to the settings and the result.
        /// </summary>
        private double m_minProductNumber;
        /// <summary>
        /// Scratch fields written by CheckExistance for one series and read by its callers right
        /// after the call; each new call overwrites them.
        /// </summary>
        private string m_target;
        private string m_well;
        private int m_replicate;
        private int m_seriesPlateIndex;
        /// <summary>
        /// Stays -1 until CheckExistance first runs.
        /// </summary>
        private int m_wellIndex = -1;
        private int m_dyeIndex = -1;
        private ICommand m_exportToPowerPointCommand = null;
        private string m_chartMessage = string.Empty;
        /// <summary>
        /// Reused for every series label in PopulateDataSeries; its Length is reset to 0 before
        /// each label.
        /// </summary>
        private StringBuilder m_stringBuilder = new StringBuilder();
        /// <summary>
        /// Subscription tokens kept so that UnsubscribeEventAggregatorEvents can remove each
        /// subscription. The subscriptions keep strong references, so this instance stays reachable
        /// until they are removed.
        /// </summary>
        private SubscriptionToken m_meltCurveSettingsChangedToken;
        private SubscriptionToken m_meltCurveShowValueLabelStateChangedToken;
        private SubscriptionToken m_resetGraphToken;
        private SubscriptionToken m_resultDataSelectionChangedToken;
        private SubscriptionToken m_generateImageEventToken;
        private SubscriptionToken m_getPlotImageEventToken;
        private SubscriptionToken m_plotLocationInfoEventToken;	// "Last Saved Plot Window Location and Size".
        private SubscriptionToken m_updateExperimentsByColorEventToken;
        private SubscriptionToken m_unsubscribeEventToken;
        private SubscriptionToken m_hrmManualCallCheckStateToken;
        private SubscriptionToken m_highlightedResultTableRowDataChangedEventToken;
        private SubscriptionToken m_HRMCalibrationDataChangedToken;
        private SubscriptionToken m_experimentRunStatusChangedToken;
        private SubscriptionToken m_updateDyeColorEventToken;
        private SubscriptionToken m_updateTargetColorEventToken;
        /// <summary>
        /// Created lazily by PopulateGraph; UnsubscribeEvents disposes it and sets it to null.
        /// </summary>
        private BackgroundWorker m_populateGraphWorker = null;
        /// <summary>
        /// Pending rebuild requests, where only the count matters. PopulateGraph, DoWork and the
        /// completion handler all use it.
        /// </summary>
        private Queue<int> m_populateGraphQueue = new Queue<int>();
        /// <summary>
        /// Result collection for the current fluorescence term and mode.
        /// SetSelectedResultDataCollection chooses it in each DoWork pass, and PopulateDataSeries
        /// reads it.
        /// </summary>
        private DissociationAnalysisDataCollection m_dissociationAnalysisDataCollection = null;
        /// <summary>
        /// Set by ApplyNormalization after initialization. The next completed rebuild that shows
        /// the min peak height clears it and recomputes the threshold from the renormalized data.
        /// </summary>
        private bool m_changeNormalization;
        /// <summary>
        /// Frame created when a worker run starts. AwaitPopulateGraphWorker pushes it, and it is
        /// released when the queue empties or in UnsubscribeEvents.
        /// </summary>
        private DispatcherFrame m_dispatcherFrame = null;
        /// <summary>
        /// Legend and dye colour helper, rebuilt in Initialize for the current PlateIndex and
        /// TargetName.
        /// </summary>
        private AmpPlotMeltCurveHelper m_AmpPlotMeltCurveHelper;
        #endregion

        #region Constructors
        /// <summary>
        /// Used by MEF. Sets up empty series and legend lists and routes GetPlotsExportData to
        /// CreateExportData. No data is loaded here: Initialize is private and runs only through
        /// Refresh or RefreshAfterConvertExperiment.
        /// </summary>
        [ImportingConstructor]
        public MeltCurveViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container, IPowerPoint powerpoint) :
            base(eventAggregator, service, container)
        {
            this.PowerPointService = powerpoint;

            this.m_legendList = new List<LegendListInfo>();
            this.m_dataSeriesList = new List<DataSeriesInfo>();
            // CleanUp clears this delegate again.
            this.GetPlotsExportData = CreateExportData;
        }

        /// <summary>
        /// Constructor outside MEF that binds the instance to one experiment key. The `as` cast
        /// leaves MultiPlateRunScreenSetModel null when the container's experiment for the key is
        /// of another type.
        /// </summary>
        public MeltCurveViewModel(string key, IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container, IPowerPoint powerpoint) : this(eventAggregator, service, container, powerpoint)
        {
            this.Key = key;
            this.MultiPlateRunScreenSetModel = container.GetExperiment(key) as MultiPlateRunScreenSetModel;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Property: VMCurrentChartSetting.
        /// </summary>
        public ChartSetting VMCurrentChartSetting
        {
            get { return m_vmCurrentChartSetting; }
            set
            {
                // Assigning the same value raises no notification; most setters below return early
                // in the same way.
                if (m_vmCurrentChartSetting == value)
                {
                    return;
                }

                m_vmCurrentChartSetting = value;

                RaisePropertyChanged(() => this.VMCurrentChartSetting);
            }
        }

        /// <summary>
        /// Property: ShowDifferencePlots.
        /// </summary>
        public bool ShowDifferencePlots
        {
            get { return this.m_showDifferencePlots; }
            set
            {
                if (this.m_showDifferencePlots == value)
                {
                    return;
                }
                this.m_showDifferencePlots = value;
                this.RaisePropertyChanged(() => this.ShowDifferencePlots);
            }
        }

        /// <summary>
        /// Property: MeltCurveSettingData.
        /// </summary>
        public Model.Analysis.Results.Model.MeltCurveAnalysisSettingData MeltCurveSettingData { get; set; }

        /// <summary>
        /// Property: DataSeriesList.
        /// </summary>
        public IList<DataSeriesInfo> DataSeriesList
        {
            get { return this.m_dataSeriesList; }
            set
            {
                if (this.m_dataSeriesList == value)
                {
                    return;
                }
                this.m_dataSeriesList = value;
                RaisePropertyChanged(() => DataSeriesList);
            }
        }

        /// <summary>
        /// Unlike DataSeriesList, replacing this list raises no PropertyChanged.
        /// </summary>
        public IList<DataSeriesInfo> FullDataSeriesList
        {
            get { return this.m_fullDataSeriesList; }
            set
            {
                if (m_fullDataSeriesList == value)
                {
                    return;
                }
                m_fullDataSeriesList = value;
            }
        }

        /// <summary>
        /// Property: PlotWindowLocation - Last Saved Plot Window Location and Size (at the time of application shutdown).
        /// </summary>
        public PlotLocationInfo PlotWindowLocation
        {
            get { return m_plotWindowLocation; }
            set
            {
                if (m_plotWindowLocation == value)
                {
                    return;
                }
                m_plotWindowLocation = value;
                RaisePropertyChanged(() => PlotWindowLocation);
            }
        }

        /// <summary>
        /// Property: MaxXValue.
        /// </summary>
        public double MaxXValue
        {
            get { return this.m_maxXValue; }
            set
            {
                if (this.m_maxXValue == value)
                {
                    return;
                }
                this.m_maxXValue = value;
                RaisePropertyChanged(() => MaxXValue);
            }
        }

        /// <summary>
        /// Property: MinXValue.
        /// </summary>
        public double MinXValue
        {
            get { return this.m_minXValue; }
            set
            {
                if (this.m_minXValue == value)
                {
                    return;
                }
                this.m_minXValue = value;
                RaisePropertyChanged(() => MinXValue);
            }
        }

        /// <summary>
        /// Property: MinYValue.
        /// </summary>
        public double MinYValue
        {
            get { return this.m_minYValue; }
            set
            {
                if (this.m_minYValue == value)
                {
                    return;
                }
                this.m_minYValue = value;
                RaisePropertyChanged(() => MinYValue);
            }
        }

        /// <summary>
        /// Property: MaxYValue.
        /// </summary>
        public double MaxYValue
        {
            get { return this.m_maxYValue; }
            set
            {
                if (this.m_maxYValue == value)
                {
                    return;
                }
                this.m_maxYValue = value;
                RaisePropertyChanged(() => MaxYValue);
            }
        }

        /// <summary>
        /// Property: XAxisMajorValueFormat.
        /// </summary>
        public string XAxisMajorValueFormat
        {
            get { return this.m_xAxisMajorValueFormat; }
            set
            {
                if (this.m_xAxisMajorValueFormat == value)
                {
                    return;
                }
                this.m_xAxisMajorValueFormat = value;
                RaisePropertyChanged(() => XAxisMajorValueFormat);
            }
        }

        /// <summary>
        /// Property: YAxisMajorValueFormat.
        /// </summary>
        public string YAxisMajorValueFormat
        {
            get { return this.m_yAxisMajorValueFormat; }
            set
            {
                if (this.m_yAxisMajorValueFormat == value)
                {
                    return;
                }
                this.m_yAxisMajorValueFormat = value;
                RaisePropertyChanged(() => YAxisMajorValueFormat);
            }
        }

        /// <summary>
        /// Property: XAxisTitle.
        /// </summary>
        public string XAxisTitle
        {
            get { return this.m_XAxisTitle; }
            set
            {
                if (this.m_XAxisTitle == value)
                {
                    return;
                }
                this.m_XAxisTitle = value;
                RaisePropertyChanged(() => XAxisTitle);
            }
        }

        /// <summary>
        /// Property: YAxisTitle.
        /// </summary>
        public string YAxisTitle
        {
            get { return this.m_YAxisTitle; }
            set
            {
                if (this.m_YAxisTitle == value)
                {
                    return;
                }
                this.m_YAxisTitle = value;
                RaisePropertyChanged(() => YAxisTitle);
            }
        }

        /// <summary>
        /// Property: FluorescenceTerm.
        /// </summary>
        public AnalysisTerm FluorescenceTerm
        {
            get { return this.m_fluorescenceTerm; }
            set
            {
                if (this.m_fluorescenceTerm == value)
                {
                    return;
                }
                this.m_fluorescenceTerm = value;
                // Besides storing the term, this rebuilds YAxisTitle as the localized fluorescence
                // word followed by the term description in parentheses. Because of the early
                // return, an unchanged term leaves the title as it is, which is why
                // InitializeEvent sets the title itself.
                YAxisTitle = string.Format("{0} ({1})", LocalizationManager.GetLocalizedString("Fluorescence"), AnalysisTermSettings.TermsDescription[m_fluorescenceTerm]);
            }
        }

        /// <summary>
        /// Property: IsReplicatesCollectivelyToIndividually.
        /// </summary>
        public bool IsReplicatesCollectivelyToIndividually
        {
            get { return this.m_isReplicatesCollectivelyToIndividually; }
            set
            {
                // Stored without a change notification. The replicate usage handler sets it, and
                // it is reset to false when a rebuild finishes with an empty queue.
                if (this.m_isReplicatesCollectivelyToIndividually != value)
                {
                    this.m_isReplicatesCollectivelyToIndividually = value;
                }
            }
        }

        /// <summary>
        /// Property: MinProductNumber.
        /// </summary>
        public double MinProductNumber
        {
            get { return m_minProductNumber; }
            set
            {
                // NaN is ignored and the last threshold is kept. Any other value raises
                // PropertyChanged, even when it equals the current one.
                if (double.IsNaN(value))
                {
                    return;
                }

                m_minProductNumber = value;
                RaisePropertyChanged(() => MinProductNumber);
            }
        }

        /// <summary>
        /// Command: ExportToPowerPointCommand.
        /// </summary>
        public ICommand ExportToPowerPointCommand
        {
            get
            {
                // Created once on first access and reused after that.
                if (m_exportToPowerPointCommand == null)
                {
                    m_exportToPowerPointCommand = new RelayCommand(p => this.ExportToPowerPoint());
                }
                return m_exportToPowerPointCommand;
            }
        }

        /// <summary>
        /// The importing constructor also assigns this.
        /// </summary>
        [Import]
        private IPowerPoint PowerPointService { get; set; }

        /// <summary>
        /// Action: SendImage.
        /// </summary>
        public Action<PageType, ResultsModule> SendImage { get; set; }

        /// <summary>
        /// Action: AddRemoveDataSeriesAction.
        /// </summary>
        public Action<bool, DataSeriesInfo, int> AddRemoveDataSeriesAction { get; set; }

        /// <summary>
        /// Property: ShowValueLabels.
        /// </summary>
        public bool ShowValueLabels
        {
            get { return m_showValueLabels; }
            set
            {
                if (this.m_showValueLabels == value)
                {
                    return;
                }
                this.m_showValueLabels = value;
                this.RaisePropertyChanged(() => this.ShowValueLabels);
            }
        }

        /// <summary>
        /// Property: ThresholdMarkers.
        /// </summary>
        public ObservableCollection<MarkerData> ThresholdMarkers
        {
            get { return m_markers; }
            set
            {
                if (m_markers == value)
                {
                    return;
                }

                m_markers = value;
                RaisePropertyChanged(() => ThresholdMarkers);
            }
        }

        /// <summary>
        /// Property: IsResetZoom.
        /// </summary>
        public bool IsResetZoom { get; set; }

        /// <summary>
        /// Property: IsEditLocationData.
        /// </summary>
        public bool IsEditLocationData { get; set; }

        /// <summary>
        /// Property: LegendList.
        /// </summary>
        public IList<LegendListInfo> LegendList
        {
            get { return m_legendList; }
            set
            {
                if (m_legendList == value)
                {
                    return;
                }

                m_legendList = value;
                RaisePropertyChanged(() => LegendList);
            }
        }

        /// <summary>
        /// Property: ChartMessage.
        /// </summary>
        public string ChartMessage
        {
            get { return this.m_chartMessage; }
            set
            {
                if (this.m_chartMessage == value)
                {
                    return;
                }
                this.m_chartMessage = value;
                RaisePropertyChanged(() => ChartMessage);

                // Every change is also published as PlotErrorMessageDataChangedEvent for this Key.
                // Any non-empty message sets HasError, and PlotType follows ShowDifferencePlots.
                PlotsErrorMessageData plotErrorMessageData = new PlotsErrorMessageData
                {
                    PlateIndex = this.PlateIndex,
                    AnalysisMode = this.AnalysisMode,
                    TargetName = TargetName,
                    HasError = m_chartMessage != string.Empty,
                    ErrorMessage = m_chartMessage,
                    PlotType = !ShowDifferencePlots ? Plots.Melt_DerivativeCurve : Plots.Melt_DifferencePlots,
                };

                if (EventAggregator != null)
                {
                    EventAggregator.GetEvent<PlotErrorMessageDataChangedEvent>().Publish(new KeyValuePair<string, PlotsErrorMessageData>(Key, plotErrorMessageData));
                }
            }
        }

        /// <summary>
        /// Property: UseReplicate.
        /// </summary>
        public bool UseReplicate
        {
            // Read from the base PlateRunScreenSetModel's criteria on every access, so it follows
            // replicate-usage changes without a notification.
            get { return PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.UseReplicates; }
        }

        /// <summary>
        /// Property: IsUpdatingData.
        /// </summary>
        public bool IsUpdatingData { get; set; }

        /// <summary>
        /// Action: SetHRMManualCallCheckStatusAction.
        /// </summary>
        public Action<List<DataSeriesInfo>> SetHRMManualCallCheckStatusAction { get; set; }

        /// <summary>
        /// Action: UpdateHRMManualCallData.
        /// </summary>
        public Action UpdateHRMManualCallData { get; set; }

        /// <summary>
        /// Property: IsMarkerEditing.
        /// </summary>
        public bool IsMarkerEditing { get; set; }

        /// <summary>
        /// Property: AmpPlotMeltCurveHelper.
        /// </summary>
        public AmpPlotMeltCurveHelper AmpPlotMeltCurveHelper
        {
            get { return m_AmpPlotMeltCurveHelper; }
            set { this.m_AmpPlotMeltCurveHelper = value; }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// This is to log an error message of the given method.
        /// </summary>
        private void LogErrorMessage(string errorLogMessage, string errorMethodName)
        {
            // Writes to the temp log, prefixed with the file name and the given method name.
            Logger.LogToTemp(string.Format("MeltCurveViewModel.cs - {0}: {1}", errorMethodName, errorLogMessage));
        }

        /// <summary>
        /// This method is to handle the methods in PreUpdateForNewSinglePlateRunScreenSetModel for inherited classes.
        /// </summary>
        protected override void PreUpdateForNewMultiPlateRunScreenSetModel()
        {
            base.PreUpdateForNewMultiPlateRunScreenSetModel();
        }

        /// <summary>
        /// This method is to handle the methods in PostUpdateForNewSinglePlateRunScreenSetModel for inherited classes.
        /// </summary>
        protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
            base.PostUpdateForNewMultiPlateRunScreenSetModel();
        }

        /// <summary>
        /// Same teardown and re-initialization as Refresh.
        /// </summary>
        protected override void RefreshAfterConvertExperiment()
        {
            UnsubscribeEvents();
            Initialize();
        }

        /// <summary>
        /// This is a customized method for PubSubService.
        /// </summary>
        protected override void InitializeAggregateEvents()
        {
            // The base subscriptions are set up first. Each subscription below keeps a strong
            // reference. All except the plot-location one filter on this instance's Key, so only
            // events for this experiment reach the handlers. Handlers run on the UI thread unless
            // stated otherwise.
            base.InitializeAggregateEvents();

            if (EventAggregator == null)
            {
                return;
            }

            m_meltCurveSettingsChangedToken = EventAggregator.GetEvent<MeltCurveSettingsChangedEvent>().
                Subscribe(n => 
                {
                    try
                    {
                       // Applies when the setting belongs to this plate, or when this is a
                       // derivative-curve plot on any plate. Any exception from the update is
                       // swallowed here.
                       if (n.Value.Item1 == PlateIndex || this.PlotType == Plots.Melt_DerivativeCurve)
                            UpdateMeltCurveSettingsChanged(n.Value.Item2);
                    }
                    catch
                    {
                    }
                }, ThreadOption.UIThread, true, n => n.Key == Key);

            m_meltCurveShowValueLabelStateChangedToken = EventAggregator.GetEvent<MeltCurveShowValueLabelStateChangedEvent>().
                Subscribe(n => 
                {
                    // Value labels are mirrored only in derivative mode; a difference plot ignores
                    // this event.
                    if (!this.ShowDifferencePlots)
                    {
                        this.ShowValueLabels = n.Value;
                    }
                }, ThreadOption.UIThread, true, n => n.Key == Key);

            // A reset requests a full rebuild.
            m_resetGraphToken = EventAggregator.GetEvent<ResetGraphEvent>().
                Subscribe(n => PopulateGraph(), ThreadOption.UIThread, true, n => n.Key == Key);

            // The published selection replaces the visible series; see SetGraphDataVisibility.
            m_resultDataSelectionChangedToken = EventAggregator.GetEvent<ResultDataSelectionChangedEvent>().
                Subscribe(n => SetGraphDataVisibility(n.Value.SelectedResultDataList), ThreadOption.UIThread, true, n => n.Key == Key);

            m_generateImageEventToken = m_eventAggregator.GetEvent<GenerateImageEvent>().Subscribe(n => 
            {
                if (this.SendImage != null)
                {
                    // Answers only when the requested plot type matches the current mode and a
                    // chart setting exists. Both branches send the same page type and module. The
                    // filter also requires PlotKey to equal ResultDataKey.
                    if (this.ShowDifferencePlots && VMCurrentChartSetting != null && n.PlotType == Plots.Melt_DifferencePlots)
                    {
                        this.SendImage.Invoke(PageType.Difference, ResultsModule.AmpliPlex); 
                    }
                    else if (ShowDifferencePlots == false && VMCurrentChartSetting != null && n.PlotType == Plots.Melt_DerivativeCurve)
                    {
                        SendImage.Invoke(PageType.Difference, ResultsModule.AmpliPlex);
                    }
                }
            }, ThreadOption.UIThread, true, n => n.Key == Key && n.PlotKey == this.ResultDataKey);

            m_getPlotImageEventToken = m_eventAggregator.GetEvent<GetPlotImageEvent>().
                Subscribe(n =>
                {
                    if (this.SendImage != null)
                    {
                        // n.Value carries the results module as Key and the page type as Value.
                        // The image is sent only when the page type matches the current mode and a
                        // chart setting exists.
                        if (this.ShowDifferencePlots && VMCurrentChartSetting != null && n.Value.Value == PageType.Differences)
                        {
                            this.SendImage.Invoke(PageType.Differences, n.Value.Key);
                        }
                        else if (ShowDifferencePlots == false && VMCurrentChartSetting != null && n.Value.Value == PageType.MeltCurve)
                        {
                            SendImage.Invoke(PageType.MeltCurve, n.Value.Key);
                        }
                    }
                }, ThreadOption.UIThread, true, n => n.Key == Key);

            // This subscription has no filter. In multiple-experiment mode the key must be
            // PlateIndex as text; otherwise it must be this Key.
            m_plotLocationInfoEventToken = m_eventAggregator.GetEvent<PlotLocationDataChangedEvent>().
                Subscribe(n =>
                {
                    if (IsMultipleExperimentsType)
                    {
                        if (n.Key != PlateIndex.ToString()) return;
                    }
                    else
                    {
                        if (n.Key != Key) return;
                    }

                    if (VMCurrentChartSetting == null) return;    // The selected experiment may not have MeltCurve ...

                    // The location is stored only for the plot type that matches the current mode.
                    // A new PlotLocationInfo is built from the child window with HasData true, so
                    // the chart setting receives a new instance.
                    if (n.Value.child.PlotType == Plots.Melt_DerivativeCurve && !ShowDifferencePlots)
                    {
                        var puc = new PlotLocationInfo
                        {
                            Tag = n.Value.child.PlotType,
                            ArrangeMode = n.Value.ArrangeMode,
                            IsChanged = n.Value.child.IsChanged,
                            IsVisible = n.Value.child.IsVisible,
                            IsMaximized = n.Value.child.IsMaximized,
                            IsSelected = n.Value.child.IsSelected,
                            Height = n.Value.child.Height,
                            Width = n.Value.child.Width,
                            Top = n.Value.child.Top,
                            Left = n.Value.child.Left,
                            HasData = true,
                        };

                        PlotWindowLocation = puc; // Set size and position for default window..

                        // IsEditLocationData is true only around the write to PlotLocationSetting.
                        // The assignment is skipped when the stored value already compares equal.
                        IsEditLocationData = true;
                        if (VMCurrentChartSetting.PlotLocationSetting != PlotWindowLocation)
                        {
                            VMCurrentChartSetting.PlotLocationSetting = PlotWindowLocation;
                        }
                        IsEditLocationData = false;
                    }
                    else if (n.Value.child.PlotType == Plots.Melt_DifferencePlots && ShowDifferencePlots)
                    {
                        // Same as the derivative branch, except that IsMaximized is not copied
                        // from the child.
                        var puc = new PlotLocationInfo
                        {
                            Tag = n.Value.child.PlotType,
                            ArrangeMode = n.Value.ArrangeMode,
                            IsChanged = n.Value.child.IsChanged,
                            IsVisible = n.Value.child.IsVisible,
                            IsSelected = n.Value.child.IsSelected,
                            Height = n.Value.child.Height,
                            Width = n.Value.child.Width,
                            Top = n.Value.child.Top,
                            Left = n.Value.child.Left,
                            HasData = true,
                        };

                        PlotWindowLocation = puc; // Set size and position for default window.

                        IsEditLocationData = true;
                        if (VMCurrentChartSetting.PlotLocationSetting != PlotWindowLocation)
                        {
                            VMCurrentChartSetting.PlotLocationSetting = PlotWindowLocation;
                        }
                        IsEditLocationData = false;
                    }
                    else
                    {
                        // For any other plot type, or when the mode does not match, only the
                        // arrange mode is copied into the existing location setting.
                        IsEditLocationData = true;
                        VMCurrentChartSetting.PlotLocationSetting.ArrangeMode = n.Value.ArrangeMode;
                        IsEditLocationData = false;
                    }

                }, ThreadOption.UIThread, true);

            m_updateExperimentsByColorEventToken = m_eventAggregator.GetEvent<UpdateExperimentsByColorEvent>().
                        Subscribe(n =>
                        {
                            // && binds tighter than ||, so this reads: (derivative plot and not
                            // difference mode) or (difference plot and difference mode).
                            if (n.Value.Item1 == Plots.Melt_DerivativeCurve && !ShowDifferencePlots ||
                                n.Value.Item1 == Plots.Melt_DifferencePlots && ShowDifferencePlots)
                            {
                                // Stores the cross-experiment colouring switch and the trace
                                // colours, which legend creation and
                                // UpdateVMCurrentChartSettingLegendList read, then rebuilds.
                                ApplySameColorAcrossExperiment = n.Value.Item2.IsEnabled;
                                MultiExperimentsTracesData = n.Value.Item2.TracesData;
                                PopulateGraph();
                            }
                        }, ThreadOption.UIThread, true, n => n.Key == Key);

            m_unsubscribeEventToken = m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().
                Subscribe(n =>
                {
                    // Runs on the publishing thread and removes only the model-level hooks. The
                    // aggregator subscriptions stay until UnsubscribeEventAggregatorEvents runs.
                    UnsubscribeEvents();
                }, ThreadOption.PublisherThread, true, n => n == Key);

            // The filter also requires difference mode, so derivative plots never react to this
            // event.
            m_hrmManualCallCheckStateToken = m_eventAggregator.GetEvent<HRMManualCallCheckStateChangedEvent>().
                Subscribe((n) => SetHRMManualCallCheckState(n.Value), ThreadOption.UIThread, true, n => n.Key == Key && ShowDifferencePlots);

            m_HRMCalibrationDataChangedToken = m_eventAggregator.GetEvent<HRMCalibrationDataChangedEvent>().
                Subscribe(n =>
                {
                    // A calibration change marks export and report as modified and switches min
                    // peak height off in the settings. Because the setting is then off,
                    // PopulateValueLabels yields an empty marker list.
                    IsModified_Export = true;
                    IsModified_Report = true;

                    MeltCurveSettingData.IsMinPeakHeightEnabled = false;

                    PopulateValueLabels();
                }, ThreadOption.UIThread, true, n => n.Key == Key);

            m_highlightedResultTableRowDataChangedEventToken = m_eventAggregator.GetEvent<HighlightedResultTableRowDataChangedEvent>().
                Subscribe(n =>
                {
                    // Item1 is the list of (series ID, result) pairs, and Item2 says whether the
                    // row is highlighted.
                    UpdateHighlightedGraphData(n.Value.Item1, n.Value.Item2);

                }, ThreadOption.UIThread, true, n => n.Key == Key);

            m_experimentRunStatusChangedToken = m_eventAggregator.GetEvent<ExperimentRunStatusChangedEvent>().Subscribe(n =>
            {
                // A rebuild runs for NotStarted, PostRun and Completed; other run states leave the
                // traces as they are.
                if (n.Value == PlateRunState.NotStarted || n.Value == PlateRunState.PostRun || n.Value == PlateRunState.Completed)
                {
                    PopulateGraph();
                }
            }, ThreadOption.UIThread, true, n => n.Key == this.Key);

            m_updateTargetColorEventToken = m_eventAggregator.GetEvent<UpdateTargetColorEvent>().
                Subscribe((n) =>
                {
                    // Legend colours are updated only under dye colouring and when the event's
                    // plate index equals this plot's PlateIndex.
                    if (VMCurrentChartSetting != null && VMCurrentChartSetting.PlotColorsBy == PlotColorsBy.Dye && n.Value.Item1 == this.PlateIndex)
                        AmpPlotMeltCurveHelper.UpdateLegendColorForAllDye(base.MultiPlateRunScreenSetModel, this.AnalysisMode, VMCurrentChartSetting, n.Value.Item2, this.ApplySameColorAcrossExperiment);  
                    
                }, ThreadOption.UIThread, true, n => n.Key == this.Key);

            m_updateDyeColorEventToken = m_eventAggregator.GetEvent<UpdateDyeColorEvent>().
                Subscribe((n) =>
                {
                    if (VMCurrentChartSetting != null && VMCurrentChartSetting.PlotColorsBy == PlotColorsBy.Dye)
                    {
                        // In target mode, only an event for this plot's own target recolours the
                        // legend.
                        if (AnalysisMode == AnalysisMode.Target && TargetName != n.Value) { return; }

                        AmpPlotMeltCurveHelper.UpdateLegendColorForAllDye(base.MultiPlateRunScreenSetModel, this.AnalysisMode, VMCurrentChartSetting, n.Value, this.ApplySameColorAcrossExperiment);
                    }

                }, ThreadOption.UIThread, true, n => n.Key == this.Key);
        }

        /// <summary>
        /// Removes everything Initialize hooked to the model, before re-initialization or disposal,
        /// and empties the series lists in place.
        /// </summary>
        private void UnsubscribeEvents()
        {
            if (m_populateGraphWorker != null)
            {
                // CancelAsync only raises the cancellation request, and DoWork reads no
                // cancellation flag, so a pass already running finishes. Because
                // RunWorkerCompleted is detached next, that pass's completion is no longer handled
                // here.
                m_populateGraphWorker.CancelAsync();
                m_populateGraphWorker.DoWork -= PopulateGraphWorker_DoWork;
                m_populateGraphWorker.RunWorkerCompleted -= PopulateGraphWorker_RunWorkerCompleted;
                m_populateGraphWorker.Dispose();
                m_populateGraphWorker = null;
                // The queue is cleared under the same lock that DoWork uses for Dequeue.
                lock (m_populateGraphQueue)
                {
                    m_populateGraphQueue.Clear();
                }

                if (m_dispatcherFrame != null)
                {
                    // Setting Continue to false ends a PushFrame started by
                    // AwaitPopulateGraphWorker, so a waiting caller returns.
                    m_dispatcherFrame.Continue = false;
                    m_dispatcherFrame = null;
                }
            }
            
            if (m_dissociationPlotsScreenHelper != null)
            {
                m_dissociationPlotsScreenHelper.CleanUp();
            }

            if (m_meltCurveAnalysisResult != null)
            {
                m_meltCurveAnalysisResult.AnalysisResultChanged -= MeltCurveAnalysisResult_AnalysisResultChanged;
            }

            if (m_differencePlotsAnalysisResult != null)
            {
                m_differencePlotsAnalysisResult.AnalysisResultChanged -= DifferencePlotsAnalysisResult_AnalysisResultChanged;
            }

            // Filter and term handlers are detached only when the model has plates and an analysis
            // model.
            if (m_multiPlateRunScreenSetModel != null &&
                m_multiPlateRunScreenSetModel.PlateCount > 0 && m_multiPlateRunScreenSetModel.AnalysisModel != null)
            {
                if (m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel != null)
                {
                    m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.FilterChanged -= FilterModel_OnFilterChange;
                }
                if (m_multiPlateRunScreenSetModel.AnalysisModel.TermSettings != null)
                {
                    m_multiPlateRunScreenSetModel.AnalysisModel.TermSettings.PropertyChanged -= TermSettings_PropertyChanged;
                }
            }

            if (m_analysisSettings != null && m_analysisSettings.AnalysisCriteria != null)
            {
                m_analysisSettings.AnalysisCriteria.ReplicateUsageChanged -= AnalysisCriteria_ReplicateUsageChanged;

                if (m_analysisSettings.AnalysisCriteria.HRMManualCallData != null)
                {
                    m_analysisSettings.AnalysisCriteria.HRMManualCallData.HRMManualDataChanged -= HRMManualCallDataChanged;
                }
            }

            // The bound list is cleared in place and then announced again, so the chart drops its
            // traces.
            if (DataSeriesList != null)
            {
                DataSeriesList.Clear();
                this.RaisePropertyChanged(() => this.DataSeriesList);
            }

            if (m_fullDataSeriesList != null)
            {
                m_fullDataSeriesList.Clear();
            }
        }

        /// <summary>
        /// Unsubscribe all subscriptions.
        /// <remarks>This method needs to be called in Close method in the UiSurfaceViewModel.</remarks>
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            // Each token is unsubscribed once and set to null, so calling this again does nothing
            // for tokens already removed.
            base.UnsubscribeEventAggregatorEvents();

            if (EventAggregator == null)
            {
                return;
            }

            if (m_meltCurveSettingsChangedToken != null)
            {
                EventAggregator.GetEvent<MeltCurveSettingsChangedEvent>().Unsubscribe(m_meltCurveSettingsChangedToken);
                m_meltCurveSettingsChangedToken = null;
            }

            if (m_meltCurveShowValueLabelStateChangedToken != null)
            {
                EventAggregator.GetEvent<MeltCurveShowValueLabelStateChangedEvent>().Unsubscribe(m_meltCurveShowValueLabelStateChangedToken);
                m_meltCurveShowValueLabelStateChangedToken = null;
            }

            if (m_resetGraphToken != null)
            {
                EventAggregator.GetEvent<ResetGraphEvent>().Unsubscribe(m_resetGraphToken);
                m_resetGraphToken = null;
            }

            if (m_resultDataSelectionChangedToken != null)
            {
                EventAggregator.GetEvent<ResultDataSelectionChangedEvent>().Unsubscribe(m_resultDataSelectionChangedToken);
                m_resultDataSelectionChangedToken = null;
            }

            if (m_generateImageEventToken != null)
            {
                EventAggregator.GetEvent<GenerateImageEvent>().Unsubscribe(m_generateImageEventToken);
                m_generateImageEventToken = null;
            }

            if (m_getPlotImageEventToken != null)
            {
                EventAggregator.GetEvent<GetPlotImageEvent>().Unsubscribe(m_getPlotImageEventToken);
                m_getPlotImageEventToken = null;
            }

            if (m_plotLocationInfoEventToken != null)
            {
                EventAggregator.GetEvent<PlotLocationDataChangedEvent>().Unsubscribe(m_plotLocationInfoEventToken);
                m_plotLocationInfoEventToken = null;
            }

            if (m_updateExperimentsByColorEventToken != null)
            {
                m_eventAggregator.GetEvent<UpdateExperimentsByColorEvent>().Unsubscribe(m_updateExperimentsByColorEventToken);
                m_updateExperimentsByColorEventToken = null;
            }

            if (m_unsubscribeEventToken != null)
            {
                m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Unsubscribe(m_unsubscribeEventToken);
                m_unsubscribeEventToken = null;
            }

            if (m_hrmManualCallCheckStateToken != null)
            {
                m_eventAggregator.GetEvent<HRMManualCallCheckStateChangedEvent>().Unsubscribe(m_hrmManualCallCheckStateToken);
                m_hrmManualCallCheckStateToken = null;
            }

            if (m_HRMCalibrationDataChangedToken != null)
            {
                m_eventAggregator.GetEvent<HRMCalibrationDataChangedEvent>().Unsubscribe(m_HRMCalibrationDataChangedToken);
                m_HRMCalibrationDataChangedToken = null;
            }

            if (m_highlightedResultTableRowDataChangedEventToken != null)
            {
                m_eventAggregator.GetEvent<HighlightedResultTableRowDataChangedEvent>().Unsubscribe(m_highlightedResultTableRowDataChangedEventToken);
                m_highlightedResultTableRowDataChangedEventToken = null;
            }

            if (m_experimentRunStatusChangedToken != null)
            {
                m_eventAggregator.GetEvent<ExperimentRunStatusChangedEvent>().Unsubscribe(m_experimentRunStatusChangedToken);
                m_experimentRunStatusChangedToken = null;
            }

            if (m_updateTargetColorEventToken != null)
            {
                m_eventAggregator.GetEvent<UpdateTargetColorEvent>().Unsubscribe(m_updateTargetColorEventToken);
                m_updateTargetColorEventToken = null;
            }

            if (m_updateDyeColorEventToken != null)
            {
                m_eventAggregator.GetEvent<UpdateDyeColorEvent>().Unsubscribe(m_updateDyeColorEventToken);
                m_updateDyeColorEventToken = null;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// This method will be executed when SelectedExperiment is changed.
        /// </summary>
        private void Initialize()
        {
            // Order matters. The model is taken first. The helpers and MeltCurveSettingData, built
            // from the shared ScreenSettings, must exist before InitializeEvent copies the
            // temperature range into the result, and InitializePlotScreen needs both.
            // m_isInitialize is set last, so the first completed rebuild applies the min peak
            // height setup.
            m_multiPlateRunScreenSetModel = MultiPlateRunScreenSetModel;

            //Initialize DissociationPlotsScreenHelper
            m_dissociationPlotsScreenHelper = new DissociationPlotsScreenHelper(m_multiPlateRunScreenSetModel);

            MeltCurveSettingData = new Model.Analysis.Results.Model.MeltCurveAnalysisSettingData(m_multiPlateRunScreenSetModel.AnalysisModel.ScreenSettings);
            // Created with the PlateIndex and TargetName current at this point; later changes to
            // them need another Refresh.
            m_AmpPlotMeltCurveHelper = new AmpPlotMeltCurveHelper(this.PlateIndex, this.TargetName);

            InitializeEvent();
            InitializePlotScreen();
            //Set formats
            XAxisMajorValueFormat = "##";

            m_isInitialize = true;
        }

        /// <summary>
        /// This is to initialize and register the AnalysisResultChanged event of the AnalysisResult for the MeltCurveSashView.
        /// </summary>
        private void InitializeEvent()
        {
            //Initialize the AnalysisResultChanged event of the AnalysisResult for the MeltCurveSashView.
            if (this.m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.PlateCount > PlateIndex)
            {
                // The rest of the setup applies only when a plate exists at PlateIndex; otherwise
                // no model events are hooked.
                m_analysisSettings = m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel;
                // In difference mode, SetFluorescenceTerm maps the negative-derivative terms to R
                // or Rn.
                SetFluorescenceTerm(m_multiPlateRunScreenSetModel.AnalysisModel.TermSettings);
                // Set here because the FluorescenceTerm setter rebuilds the title only when the
                // term changes.
                YAxisTitle = string.Format("{0} ({1})", LocalizationManager.GetLocalizedString("Fluorescence"), AnalysisTermSettings.TermsDescription[m_fluorescenceTerm]);

                if (m_multiPlateRunScreenSetModel.AnalysisModel != null)
                {
                    //This is to subscribe the AnalysisSettins of MultiPlateRunScreenSetModel 
                    //for setting the filter change so that it can refresh the graph when the selection is changed in the Experiments of the Analysis.
                    m_analysisScreenModel = m_multiPlateRunScreenSetModel.AnalysisModel;
                    if (m_analysisScreenModel.FilterModel != null)
                    {
                        // A filter change on the experiment list triggers a full rebuild through
                        // FilterModel_OnFilterChange.
                        m_analysisScreenModel.FilterModel.FilterChanged += FilterModel_OnFilterChange;
                    }
                    if (m_analysisScreenModel.TermSettings != null)
                    {
                        m_analysisScreenModel.TermSettings.PropertyChanged += TermSettings_PropertyChanged;
                    }
                    if (m_analysisSettings.AnalysisCriteria != null)
                    {
                        m_analysisSettings.AnalysisCriteria.ReplicateUsageChanged += AnalysisCriteria_ReplicateUsageChanged;
                        this.IsReplicatesCollectivelyToIndividually = m_analysisSettings.AnalysisCriteria.ReplicatesCollectivelyToIndividually;

                        // The HRM manual call hook is added only when the HRM feature is on and
                        // ShowDifferencePlots is already true. ShowDifferencePlots therefore has
                        // to be set before Initialize for the difference-mode hooks to exist.
                        if (ApplicationConfigurations.EnableHRMFeature && 
                            m_analysisSettings.AnalysisCriteria.HRMManualCallData != null && 
                            ShowDifferencePlots)
                        {
                            m_analysisSettings.AnalysisCriteria.HRMManualCallData.HRMManualDataChanged += HRMManualCallDataChanged;
                        }
                    }
                    //Melt curve analysis result subscription
                    if (m_analysisScreenModel.PlateAnalysis != null && m_analysisScreenModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.MeltCurveAnalysisResult))
                    {
                        // The saved temperature range is copied into the result before the change
                        // handler is attached.
                        m_meltCurveAnalysisResult = (MeltCurveAnalysisResult)m_analysisScreenModel.PlateAnalysis.AnalysisResults[AnalysisResultType.MeltCurveAnalysisResult];

                        if (m_meltCurveAnalysisResult != null && MeltCurveSettingData != null)
                        {
                            m_meltCurveAnalysisResult.MinTemperatureRange = MeltCurveSettingData.MinTempRangeValue;
                            m_meltCurveAnalysisResult.MaxTemperatureRange = MeltCurveSettingData.MaxTempRangeValue;

                            m_meltCurveAnalysisResult.AnalysisResultChanged += MeltCurveAnalysisResult_AnalysisResultChanged;
                        }
                    }
                    //Difference plots result subscription
                    if (ShowDifferencePlots && m_analysisScreenModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.DifferencePlotsResult))
                    {
                        // Picked up only in difference mode. If ShowDifferencePlots is switched
                        // later, Refresh is needed to attach this result.
                        m_differencePlotsAnalysisResult = (DifferencePlotsResult)m_analysisScreenModel.PlateAnalysis.AnalysisResults[AnalysisResultType.DifferencePlotsResult];
                        m_differencePlotsAnalysisResult.AnalysisResultChanged += DifferencePlotsAnalysisResult_AnalysisResultChanged;
                    }
                }
            }
        }

        /// <summary>
        /// This is to initialize the PlotScreen for the MeltCurveSashView according to the ViewRender
        /// and then get the InitializationComplete notification. 
        /// </summary>
        public void PopulateGraph()
        {
            // Requests an asynchronous rebuild of the traces, after checks that can end it early
            // with a chart message instead. Example: in difference mode with a
            // copy-number-variation protocol on plate 0, it sets a message only if none is shown
            // yet and never starts the worker.
            if (m_isDiposing || m_meltCurveAnalysisResult == null)
            {
                ResetIsAnalysisResultChanged();
                return;
            }

            if (ShowDifferencePlots)
            {
                if (m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.PlateCount > 0 && m_multiPlateRunScreenSetModel[0].CurrentProtocolType == ProtocolType.CopyNumberVariation)
                {
                    ResetIsAnalysisResultChanged();

                    if (string.IsNullOrEmpty(ChartMessage))
                    {
                        ShowChartMessage();
                    }

                    return;
                }

                // In difference mode m_differencePlotsAnalysisResult may be null. It is assigned
                // only in InitializeEvent when the result exists.
                if (m_differencePlotsAnalysisResult == null || !m_differencePlotsAnalysisResult.HasData)
                {
                    ResetIsAnalysisResultChanged();
                    ShowChartMessage();
                    return;
                }
            }
            else if (!m_meltCurveAnalysisResult.HasData)
            {
                // Derivative mode without data gets a message only.
                ResetIsAnalysisResultChanged();
                ShowChartMessage();
                return;
            }

            // No worker is started when PlateIndex is beyond the plate count.
            if (m_multiPlateRunScreenSetModel.PlateCount > PlateIndex)
            {
                if (m_populateGraphWorker == null)
                {
                    // Created once and reused for all later requests until UnsubscribeEvents
                    // disposes it.
                    m_populateGraphWorker = new BackgroundWorker();
                    m_populateGraphWorker.WorkerSupportsCancellation = true;
                    m_populateGraphWorker.DoWork += PopulateGraphWorker_DoWork;
                    m_populateGraphWorker.RunWorkerCompleted += PopulateGraphWorker_RunWorkerCompleted;
                }

                // Each request adds one token to the queue. The worker's loop drains the whole
                // queue, so several requests that arrive while a pass is running collapse into one
                // more rebuild rather than one rebuild each. Only the queue's count matters; the
                // enqueued numbers themselves are never read. The worker dequeues on its own
                // thread, so both sides take the queue's lock.
                lock (m_populateGraphQueue)
                {
                    m_populateGraphQueue.Enqueue(m_populateGraphQueue.Count + 1);
                }
                // When the worker is busy, the running pass or its completion handler consumes the
                // new token. The DoWork loop dequeues while the count is above zero, and the
                // completion handler restarts the worker if tokens remain.
                if (!m_populateGraphWorker.IsBusy)
                {
                    m_populateGraphWorker.RunWorkerAsync();
                    // A new frame is made for each worker start. AwaitPopulateGraphWorker can push
                    // it to block until the queue drains.
                    m_dispatcherFrame = new DispatcherFrame();
                }
            }
            else
            {
                ResetIsAnalysisResultChanged();
            }
        }

        /// <summary>
        /// While the worker runs, the flag is left as it is for the current pass's legend creation.
        /// The completion handler clears it once the queue is empty.
        /// </summary>
        private void ResetIsAnalysisResultChanged()
        {
            if (m_populateGraphWorker != null && m_populateGraphWorker.IsBusy)
                return;

            m_isAnalysisResultChanged = false;
        }

        /// <summary>
        /// Maps the term and mode to the collection that PopulateDataSeries reads. In derivative
        /// mode: R uses RValues, Rn uses RNValues, MinusR uses RDash and MinusRn uses RNDash. In
        /// difference mode, R and MinusR use RValues, and Rn and MinusRn use RNValues. Any other
        /// term sets null, so no well yields a trace.
        /// </summary>
        private void SetSelectedResultDataCollection(AnalysisTerm analysisTerm)
        {
            switch (analysisTerm)
            {
                case AnalysisTerm.R:
                    if (ShowDifferencePlots)
                    {
                        m_dissociationAnalysisDataCollection = m_differencePlotsAnalysisResult.RValues;
                    }
                    else
                    {
                        m_dissociationAnalysisDataCollection = m_meltCurveAnalysisResult.RValues;
                    }
                    break;
                case AnalysisTerm.Rn:
                    if (ShowDifferencePlots)
                    {
                        m_dissociationAnalysisDataCollection = m_differencePlotsAnalysisResult.RNValues;
                    }
                    else
                    {
                        m_dissociationAnalysisDataCollection = m_meltCurveAnalysisResult.RNValues;
                    }
                        break;
                case AnalysisTerm.MinusR:
                    if (ShowDifferencePlots)
                    {
                        m_dissociationAnalysisDataCollection = m_differencePlotsAnalysisResult.RValues;
                    }
                    else
                    {
                        m_dissociationAnalysisDataCollection = m_meltCurveAnalysisResult.RDash;
                    }
                    break;
                case AnalysisTerm.MinusRn:
                    if (ShowDifferencePlots)
                    {
                        m_dissociationAnalysisDataCollection = m_differencePlotsAnalysisResult.RNValues;
                    }
                    else
                    {
                        m_dissociationAnalysisDataCollection = m_meltCurveAnalysisResult.RNDash;
                    }
                    break;
                default:
                    m_dissociationAnalysisDataCollection = null;
                    break;
            }

            return;
        }

        /// <summary>
        /// Turns one well/dye graph entry into a DataSeriesInfo and appends it. It returns without
        /// adding anything when the collection has no cycle data for the entry, or when a replicate
        /// from the same plate and dye was already plotted. colorCounter advances only when a
        /// series is added.
        /// </summary>
        private void PopulateDataSeries(DissociationPlotsGraphData graphData, ref IList<DataSeriesInfo> dataSeriesCollection, ref Dictionary<string, List<int>> dyeReplicateIndexes, ref int colorCounter)
        {
            Dictionary<int, CycleDataPoint> cycleDataDict = null;
            int dyeIndex = graphData.DyeIndex;
            int plateIndex = graphData.PlateIndex;

            // One key per plate and dye; for example, plate 0 and dye 2 give "0:2". Replicate
            // numbers already plotted in this rebuild pass are tracked under this key.
            string dyeReplicateKey = string.Format("{0}:{1}", plateIndex, dyeIndex);

            if (m_dissociationAnalysisDataCollection != null && m_dissociationAnalysisDataCollection.ContainsKey(graphData.PlateIndex, graphData.WellIndex, dyeIndex))
            {
                // The collection is keyed by plate, well and dye index; no entry means no trace
                // for this well.
                cycleDataDict = m_dissociationAnalysisDataCollection.Get(graphData.PlateIndex, graphData.WellIndex, dyeIndex).CycleData;
            }

            if (cycleDataDict == null || cycleDataDict.Count <= 0 || cycleDataDict.Values.Count <= 0)
            {
                return;
            }

            // With replicates in use, only the first well visited for each replicate number per
            // plate and dye is drawn. Example: wells A1 and A2 are both replicate 1 for dye 0 on
            // plate 0. A1 adds a series and records 1 under "0:0", so A2 then returns here.
            if (UseReplicate && graphData.AnalysisWellData.Replicate != -1)
            {
                if (!dyeReplicateIndexes.ContainsKey(dyeReplicateKey))
                {
                    List<int> replicateIndexList = new List<int>();
                    replicateIndexList.Add(graphData.AnalysisWellData.Replicate);
                    dyeReplicateIndexes.Add(dyeReplicateKey, replicateIndexList);
                }
                else
                {
                    List<int> replicateIndexList = dyeReplicateIndexes[dyeReplicateKey];
                    if (!replicateIndexList.Contains(graphData.AnalysisWellData.Replicate))
                    {
                        replicateIndexList.Add(graphData.AnalysisWellData.Replicate);
                    }
                    else
                    {
                        return;
                    }
                }
            }

            SeriesInfo tableSeriesInfo = new SeriesInfo
            {
                Replicate = graphData.AnalysisWellData.Replicate,
                Target = graphData.DyeName,
                WellIndex = graphData.WellIndex,
                Well = graphData.AnalysisWellData.WellIdentifier,
                DyeIndex = graphData.DyeIndex,
                PlateIndex = graphData.PlateIndex,
            };

            // IsChecked is copied from the plate protocol entry for this well and dye only for
            // UNKNOWN wells; other well types start unchecked.
            var dataInfo = new DataSeriesInfo
            {
                PlateIndex = graphData.PlateIndex,
                SeriesInfo = tableSeriesInfo,
                WellType = graphData.AnalysisWellData.WellType,
                IsChecked = graphData.AnalysisWellData.WellType == QpcrWellType.UNKNOWN ? base.PlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol[tableSeriesInfo.WellIndex][graphData.DyeIndex].IsChecked : false,
            };

            // Stores the description text of the current term, not the enum value.
            dataInfo.FluorescenceTerm = AnalysisTermSettings.TermsDescription[FluorescenceTerm];

            //Set the series label.
            m_stringBuilder.Length = 0;

            // The label has up to three parts. In multiple-experiment mode outside experiment
            // mode, a first line holds the 1-based plate number and name. Next comes the replicate
            // (when replicates are in use) or the well id plus any replicate. Last come the dye
            // and well type. Example without replicates, well A1, replicate -1: "A1, <dye>, <well
            // type>". UpdateMouseOverWellIndex later finds series by this label.
            if (IsMultipleExperimentsType && AnalysisMode != AnalysisMode.Experiment)
            {
                m_stringBuilder.AppendFormat("{0}. {1}", graphData.PlateIndex + 1, m_multiPlateRunScreenSetModel[graphData.PlateIndex].Name);
                m_stringBuilder.AppendLine();
            }

            if (m_analysisSettings.AnalysisCriteria.UseReplicates && graphData.AnalysisWellData.Replicate != -1)
            {
                m_stringBuilder.AppendFormat("{0} {1}, ", LocalizationManager.Replicate, graphData.AnalysisWellData.Replicate.ToString());
            }
            else
            {
                string replicateString = graphData.AnalysisWellData.Replicate != -1 ? string.Format("{0} {1}, ", LocalizationManager.Replicate, graphData.AnalysisWellData.Replicate) : string.Empty;
                m_stringBuilder.AppendFormat("{0}, {1}", graphData.AnalysisWellData.WellIdentifier, replicateString);
            }
            m_stringBuilder.AppendFormat("{0}, {1}", graphData.DyeName, graphData.AnalysisWellData.WellType);

            dataInfo.Label = m_stringBuilder.ToString();

            //This is to get the Temperals and RValues of the MeltCurveAnalysisResult.
            dataInfo.XValues = cycleDataDict.Values.Select(cycleData => cycleData.Temperature).ToList();
            // X and Y come from the same Values sequence of the cycle dictionary, so the two lists
            // have equal length and matching order.
            dataInfo.Values = cycleDataDict.Values.Select(cycleData => cycleData.Fluorescence).ToList();

            int dataSeriesCColor;
            // A replicate takes its colour from its number, so it keeps that colour across plates:
            // replicate 1 gives 0, and replicate 10 gives 9 % 8 = 1. Wells without a replicate use
            // the running counter modulo 8.
            if (graphData.AnalysisWellData.Replicate != -1)
            {
                dataSeriesCColor = (graphData.AnalysisWellData.Replicate - 1) % 8; // eight colors in ShareResources.GetDefaultDataSeriesBrush(int)
            }
            else
            {
                dataSeriesCColor = colorCounter % 8; // eight colors in ShareResources.GetDefaultDataSeriesBrush(int)
            }

            dataInfo.DataSeriesColor = ShareResources.GetDefaultDataSeriesBrush(dataSeriesCColor);

            // A highlighted series overrides this colour and gets the highlight stroke thickness.
            if (graphData.IsHighlighted)
            {
                dataInfo.DataSeriesColor = ChartData.s_highlightedTraceColor;
            }

            dataInfo.DataSeriesThickness = ChartData.GetLineStrokeThickness(graphData.IsHighlighted);

            // SeriesIndex and ID start as the series' position in the list; UpdateDataSeriesID
            // later renumbers ID per plate.
            dataInfo.SeriesIndex = dataSeriesCollection.Count;
            dataInfo.ID = dataSeriesCollection.Count;
            dataSeriesCollection.Add(dataInfo);
            colorCounter++;
        }

        /// <summary>
        /// Runs in this order: settings defaults, then min peak height (derivative mode only), then
        /// the difference result recompute, then the saved selection.
        /// </summary>
        private void InitializePlotScreen()
        {
            SetDefaultSettings();
            ReSetMinPeakHeightControlValues();

            if (ShowDifferencePlots)
            {
                SetControlTarget();
            }

            LoadScreenSettings();
        }

        /// <summary>
        /// Passes the current setting values back as the defaults, so the defaults match what is
        /// loaded now.
        /// </summary>
        private void SetDefaultSettings()
        {
            //Set the default values of the MeltCurveSetting.
            MeltCurveSettingData.SetDefaultMeltCurveAnalysisSettings(MeltCurveSettingData.IsApplySmoothing,
                MeltCurveSettingData.Normalization, MeltCurveSettingData.SmoothingPoints,
                MeltCurveSettingData.MaxNumberOfTmProducts,
                MeltCurveSettingData.MinTempRangeValue, MeltCurveSettingData.MaxTempRangeValue,
                MeltCurveSettingData.IsMoreSetting, MeltCurveSettingData.IsMoreSettingDiff);
        }

        /// <summary>
        /// This is to reset the controls in the MeltCurveSetting SashView for the MinPeakHeight.
        /// </summary>
        private void ReSetMinPeakHeightControlValues()
        {
            // Runs only in derivative mode. With min peak height on, the threshold becomes the
            // smallest of the per-series maxima inside the temperature range; for example,
            // in-range maxima 0.8, 1.2 and 0.5 give 0.5. With it off, the threshold is 0. The
            // marker range is then published, the markers rebuilt and the result thresholds set.
            // An empty series list with min peak height on returns before any of these steps.
            if (ShowDifferencePlots == false && MinYValue != double.NaN && MaxYValue != double.NaN)
            {
                if (MeltCurveSettingData.IsMinPeakHeightEnabled)
                {
                    double minPeakHeight = double.NaN;

                    if (DataSeriesList == null || DataSeriesList.Count < 1) { return; }

                    for (int i = 0; i < DataSeriesList.Count; i++)
                    {
                        // GetMaxValue gives NaN for a series with no point in range. Comparisons
                        // with NaN are false, so such a series never replaces a value already
                        // found; minPeakHeight stays NaN only when every series gives NaN.
                        if (double.IsNaN(minPeakHeight) || minPeakHeight > GetMaxValue(DataSeriesList[i]))
                        {
                            minPeakHeight = GetMaxValue(DataSeriesList[i]);
                        }
                    }

                    if (double.IsNaN(minPeakHeight)) return;

                    MinProductNumber = minPeakHeight;

                    // The value is stored in the setting for the active negative-derivative term
                    // only.
                    if (this.FluorescenceTerm == AnalysisTerm.MinusR)
                    {
                        this.MeltCurveSettingData.MinPeakHeight = this.MinProductNumber;
                    }
                    else if (this.FluorescenceTerm == AnalysisTerm.MinusRn)
                    {
                        this.MeltCurveSettingData.MinPeakHeightMinusRn = this.MinProductNumber;
                    }
                }
                else
                {
                    MinProductNumber = 0;
                }

                SetMinPeakHeight();

                PopulateValueLabels();

                CalculateTmProducts();
            }
        }

        /// <summary>
        /// This is to set the controls in the MeltCurveSetting SashView for the Target for the Difference Plot.
        /// </summary>
        private void SetControlTarget()
        {
            // Recomputes the difference result when one is attached. It is called in difference
            // mode at initialization and when the Targets setting changes.
            if(m_differencePlotsAnalysisResult != null) {
                m_differencePlotsAnalysisResult.ComputeAnalysisResult();
            }
        }

        /// <summary>
        /// This is to load the ScreenSetting for the plot screen.
        /// </summary>
        private void LoadScreenSettings()
        {
            // Reads the saved selection stored under the "AmpPlots" key of this plate's criteria.
            // A stored object of another type is converted into TextReportScreenSettings and
            // written back, so later reads get that type. Right after UnsubscribeEvents the full
            // series list is empty, so SetGraphDataVisibility returns at once; DoWork applies the
            // same stored selection after each rebuild.
            if (this.MultiPlateRunScreenSetModel == null || this.MultiPlateRunScreenSetModel.PlateCount <= PlateIndex)
            {
                return;
            }

            var sKey = "AmpPlots";
            var screenSettings = new TextReportScreenSettings();
            var screenData = this.MultiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria.GetApplicationData(sKey);

            if (screenData != null)
            {
                if (!screenData.GetType().Equals(typeof(TextReportScreenSettings)))
                {
                    screenSettings.UpdateScreenSettingsObject(screenData);
                    this.MultiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria.SetApplicationData(sKey, screenSettings);
                }
                else
                {
                    screenSettings = screenData as TextReportScreenSettings;
                }

                if (screenSettings.SelectedResultData != null)
                {
                    this.SetGraphDataVisibility(screenSettings.SelectedResultData);
                }
            }
        }
        #endregion

        #region Event Handling

        /// <summary>
        /// Handles one changed melt curve setting. The min peak height, Tm product count, reset and
        /// enable cases act only in derivative mode. Smoothing and normalization recompute the
        /// result. The temperature range cases move the X axis.
        /// </summary>
        private void UpdateMeltCurveSettingsChanged(MeltCurveSettingsProperty property)
        {
            if (MeltCurveSettingData == null)
            {
                return;
            }

            switch (property)
            {
                case MeltCurveSettingsProperty.ApplySmoothing:
                    ApplySmoothing();
                    break;
                case MeltCurveSettingsProperty.MinPeakHeight:
                    {
                        if (!ShowDifferencePlots)
                        {
                            if (MinProductNumber != MeltCurveSettingData.MinPeakHeight)
                            {
                                // Snaps a value that was rounded up past the axis limit. Example:
                                // an axis max of 1.23456 is shown as 1.235. A typed 1.235 is above
                                // 1.23456 but equals the rounded max, so the setting becomes
                                // 1.23456.
                                if (MeltCurveSettingData.MinPeakHeight > VMCurrentChartSetting.AxisSettings[1].Max &&
                                    System.Math.Round(VMCurrentChartSetting.AxisSettings[1].Max, 3) == MeltCurveSettingData.MinPeakHeight)
                                    MeltCurveSettingData.MinPeakHeight = VMCurrentChartSetting.AxisSettings[1].Max;

                                // Then the labels, the result thresholds and the Tm text of each
                                // series are refreshed, in that order.
                                MinProductNumber = MeltCurveSettingData.MinPeakHeight;

                                PopulateValueLabels();

                                CalculateTmProducts();

                                ResetDataSeriesTmProduct();
                            }
                        }
                    }

                    break;
                case MeltCurveSettingsProperty.MinPeakHeightMinusRn:
                    {
                        if (!ShowDifferencePlots)
                        {
                            if (MinProductNumber != MeltCurveSettingData.MinPeakHeightMinusRn)
                            {
                                MinProductNumber = MeltCurveSettingData.MinPeakHeightMinusRn;

                                PopulateValueLabels();

                                CalculateTmProducts();

                                ResetDataSeriesTmProduct();
                            }
                        }
                    }
                    break;
                case MeltCurveSettingsProperty.MaxNumberOfTmProducts:
                    if (!ShowDifferencePlots)
                    {
                        // Only the number of Tm products shown changes; the series' Tm text is
                        // rebuilt without a new graph pass.
                        m_meltCurveAnalysisResult.NumberOfTMProducts = MeltCurveSettingData.MaxNumberOfTmProducts;

                        ResetDataSeriesTmProduct();
                    }
                    break;
                case MeltCurveSettingsProperty.ResetMinPeak:
                    {
                        if (!ShowDifferencePlots)
                        {
                            ReSetMinPeakHeightControlValues();
                        }
                    }
                    break;
                case MeltCurveSettingsProperty.SmoothingPoints:
                    ApplySmoothing();
                    break;
                case MeltCurveSettingsProperty.Normalization:
                    ApplyNormalization();
                    break;
                case MeltCurveSettingsProperty.EnableMinPeakHeight:
                    {
                        if (!ShowDifferencePlots)
                        {
                            // Value labels follow the enable flag. When on, the threshold and the
                            // result threshold are taken from the setting for the active term, and
                            // the marker range is published. When off, both result thresholds go
                            // to 0.
                            ShowValueLabels = MeltCurveSettingData.IsMinPeakHeightEnabled;

                            if (ShowValueLabels)
                            {
                                if (this.FluorescenceTerm == AnalysisTerm.MinusR)
                                {
                                    this.MinProductNumber = this.MeltCurveSettingData.MinPeakHeight;

                                    this.m_meltCurveAnalysisResult.MeltingProductTemperatureThreshold = this.MeltCurveSettingData.MinPeakHeight;
                                }
                                else if (this.FluorescenceTerm == AnalysisTerm.MinusRn)
                                {
                                    this.MinProductNumber = this.MeltCurveSettingData.MinPeakHeightMinusRn;

                                    this.m_meltCurveAnalysisResult.MeltingProductTemperatureThresholdMinusRN = this.MeltCurveSettingData.MinPeakHeightMinusRn;
                                }

                                SetMinPeakHeight();
                            }
                            else
                            {
                                m_meltCurveAnalysisResult.MeltingProductTemperatureThreshold = 0;
                                m_meltCurveAnalysisResult.MeltingProductTemperatureThresholdMinusRN = 0;
                            }

                            PopulateValueLabels();
                        }
                    }
                    break;
                case MeltCurveSettingsProperty.TemperatureRangeUpper:
                case MeltCurveSettingsProperty.TemperatureRangeLower:
                    ApplyTemperatureRange(property);
                    break;
                case MeltCurveSettingsProperty.Targets:
                    if (ShowDifferencePlots)
                    {
                        SetControlTarget();
                    }
                    break;
                case MeltCurveSettingsProperty.EnableProductMeltingTemperatureControl: // no code to Handle the Code
                    break;
                case MeltCurveSettingsProperty.MeltingTemperatureControlsVisibility:  // no code to Handle the Code
                    break;
            }
        }

        /// <summary>
        /// Moves one X-axis bound to the new temperature range value and, in derivative mode,
        /// recomputes the result over it. Example: setting the upper bound to 95 while MaxXValue is
        /// 100 switches the X axis to manual limits, sets MaxXValue to 95 and recomputes with the
        /// stored range. An unchanged or NaN value returns with nothing done, and a single
        /// experiment without data returns at once.
        /// </summary>
        private void ApplyTemperatureRange(MeltCurveSettingsProperty property)
        {
            if (this.m_meltCurveAnalysisResult == null || (!this.IsMultipleExperimentsType && !this.m_meltCurveAnalysisResult.HasData))
            {
                return;
            }

            if (property == MeltCurveSettingsProperty.TemperatureRangeUpper &&
                this.MaxXValue != this.MeltCurveSettingData.MaxTempRangeValue &&
                !double.IsNaN(this.MeltCurveSettingData.MaxTempRangeValue)) 
            {
                //Change to be a manual mode.
                if (this.VMCurrentChartSetting.AxisSettings[0].IsAutoLimit)
                {
                    this.VMCurrentChartSetting.AxisSettings[0].IsAutoLimit = false;
                }

                this.MaxXValue = this.MeltCurveSettingData.MaxTempRangeValue;
            }
            else if (property == MeltCurveSettingsProperty.TemperatureRangeLower &&
                    this.MinXValue != this.MeltCurveSettingData.MinTempRangeValue &&
                    !double.IsNaN(this.MeltCurveSettingData.MinTempRangeValue))
            {
                //Change to be a manual mode.
                if (this.VMCurrentChartSetting.AxisSettings[0].IsAutoLimit)
                {
                    this.VMCurrentChartSetting.AxisSettings[0].IsAutoLimit = false;
                }

                this.MinXValue = this.MeltCurveSettingData.MinTempRangeValue;
            }
            else 
            {
                return;
            }

            // Difference plots only move the axis.
            if (this.ShowDifferencePlots)
            {
                return;
            }

            RecalculateResult();
        }

        /// <summary>
        /// This is to recalculate the result according to the temperature range.
        /// </summary>
        public void RecalculateResult()
        {
            // Copies both ends of the range into the result before recomputing.
            m_meltCurveAnalysisResult.MinTemperatureRange = MeltCurveSettingData.MinTempRangeValue;
            m_meltCurveAnalysisResult.MaxTemperatureRange = MeltCurveSettingData.MaxTempRangeValue;

            m_meltCurveAnalysisResult.ComputeAnalysisResult();
        }

        /// <summary>
        /// This is to reset the Tm products for DataSeries of the MeltCurve Plot.
        /// </summary>
        public void ResetDataSeriesTmProduct()
        {
            // Rewrites the Tm product text (Details) of every visible series from the current
            // result. CheckExistance supplies each series' plate, well and dye index.
            if (m_meltCurveAnalysisResult == null)
            {
                return;
            }

            if (DataSeriesList != null && DataSeriesList.Count > 0)
            {
                for (int i = 0; i < DataSeriesList.Count; i++)
                {
                    CheckExistance(DataSeriesList[i]);

                    // CheckExistance fills m_seriesPlateIndex, m_wellIndex and m_dyeIndex for
                    // this series.
                    DataSeriesList[i].Details = GetMeltTmProduct(m_seriesPlateIndex, m_wellIndex, m_dyeIndex);
                }
            }

            return;
        }

        /// <summary>
        /// Fills the scratch fields from one series. With replicates in use, a series in a
        /// replicate group gets LocalizationManager.ThreeDash as its well instead of the well id.
        /// Callers that compare m_well, such as SetHRMManualCallCheckState, must use the same form.
        /// </summary>
        private void CheckExistance(DataSeriesInfo info)
        {
            SeriesInfo data = info.SeriesInfo;

            if (base.MultiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria.UseReplicates)
            {
                m_well = data.Replicate == -1 ? data.Well : LocalizationManager.ThreeDash;
            }
            else
            {
                m_well = data.Well;
            }

            m_target = data.Target;
            m_replicate = data.Replicate;
            m_wellIndex = data.WellIndex;
            m_dyeIndex = data.DyeIndex;
            m_seriesPlateIndex = info.PlateIndex;
        }

        /// <summary>
        /// This is to update the IList ResultDataCollection for the Visibility of the MeltCurveDataSeries.
        /// </summary>
        /// <param name="selectedResults">This is the currently selected result data.</param>
        private void SetGraphDataVisibility(List<SelectedResultData> selectedResults)
        {
            // Narrows the full series list to the selected results, in selection order. For each
            // selected item, the first series with the same plate, well index, target and
            // replicate is made visible and un-highlighted. Nothing happens while the full list is
            // empty.
            if (selectedResults == null || m_fullDataSeriesList == null || m_fullDataSeriesList.Count < 1 || m_multiPlateRunScreenSetModel == null || m_multiPlateRunScreenSetModel.PlateCount == 0)
            {
                return;
            }

            IsUpdatingData = true;

            IList<DataSeriesInfo> updatedDataSeriesList = new List<DataSeriesInfo>();
            IList<DataSeriesInfo> sortedFullDataSeriesList = m_fullDataSeriesList.ToList(); // copy the list to preserve the sorted fullDataSeriesList

            for (int i = 0; i < selectedResults.Count; i++)
            {
                for (int j = 0; j < sortedFullDataSeriesList.Count; j++)
                {
                    if (sortedFullDataSeriesList[j] == null || sortedFullDataSeriesList[j].SeriesInfo == null) { continue; }

                    CheckExistance(sortedFullDataSeriesList[j]);

                    if (m_seriesPlateIndex == selectedResults[i].PlateIndex && m_wellIndex == selectedResults[i].WellIndex && m_target == selectedResults[i].Target &&
                         m_replicate == selectedResults[i].Replicate)
                    {
                        sortedFullDataSeriesList[j].IsVisible = true;
                        sortedFullDataSeriesList[j].IsHighlighted = false;

                        updatedDataSeriesList.Add(sortedFullDataSeriesList[j]);
                        break;
                    }
                }
            }

            // updatedDataSeriesList is a new list, so this block runs on every call that passes
            // the guard. UpdateVMCurrentChartSettingLegendList stores a copy of it as
            // DataSeriesList, but only when a chart setting exists.
            if (DataSeriesList != updatedDataSeriesList)
            {
                UpdateVMCurrentChartSettingLegendList(updatedDataSeriesList);
                RaisePropertyChanged(() => DataSeriesList);
                ShowChartMessage();
            }

            IsUpdatingData = false;
        }

        /// <summary>
        /// This is to update the series visiblity for the ResultTable's row is highlighted or not.
        /// </summary>
        /// <param name="selectedGraphData">The series info of the table row which is highlighted.</param>
        /// <param name="isHighlighted">The flag of the result table's row is highlighted or not.</param>
        private void UpdateHighlightedGraphData(List<Tuple<int, SelectedResultData>> selectedGraphData, bool isHighlighted)
        {
            // Mirrors a result-table row highlight onto the chart. Only the first pair in
            // selectedGraphData is used: its ID and plate find the series in the full list, which
            // relies on the per-plate IDs from UpdateDataSeriesID. In target mode, the series is
            // looked up only when the row's target equals the first series' target.
            var updateData = false;
            DataSeriesInfo newMouseOverWellIndex = null;

            if (DataSeriesList == null || m_fullDataSeriesList == null || m_fullDataSeriesList.Count == 0)
            {
                return;
            }

            // Set (plotmarkergrid) visible graph of (result table)non highlighted row
            var currentlyMarkerVisDSL = DataSeriesList.Where(x => x.IsVisible);

            // currentlyMarkerVisDSL is a deferred query. Each Count or Contains call re-reads
            // DataSeriesList and the current IsVisible flags, so it reflects the removals and flag
            // changes made below.
            if (m_fullDataSeriesList != null && m_fullDataSeriesList.Count > selectedGraphData.FirstOrDefault().Item1 && selectedGraphData.FirstOrDefault().Item1 >= 0)
            {
                int id = selectedGraphData.FirstOrDefault().Item1;
                int plateIndex = selectedGraphData.FirstOrDefault().Item2.PlateIndex;
                if (AnalysisMode == AnalysisMode.Target)
                {
                    if (selectedGraphData.FirstOrDefault().Item2.Target.Equals(m_fullDataSeriesList.Select(x => x.SeriesInfo.Target).FirstOrDefault()))
                    {
                        newMouseOverWellIndex = m_fullDataSeriesList.Where(x => x.ID.Equals(id) && x.PlateIndex.Equals(plateIndex)).FirstOrDefault();
                    }
                }
                else
                {
                    newMouseOverWellIndex = m_fullDataSeriesList.Where(x => x.ID.Equals(id) && x.PlateIndex.Equals(plateIndex)).FirstOrDefault();
                }
            }
            // Every other highlighted series in the full list loses its highlight and is reported
            // as removed through AddRemoveDataSeriesAction.
            var highlightedDSLs = m_fullDataSeriesList.Where(x => x.IsHighlighted);
            if (highlightedDSLs.Count() > 0)
            {
                foreach (var seriesInfo in highlightedDSLs)
                {
                    if (!seriesInfo.Equals(newMouseOverWellIndex))
                    {
                        seriesInfo.IsHighlighted = false;

                        if (AddRemoveDataSeriesAction != null)
                        {
                            AddRemoveDataSeriesAction(false, seriesInfo, DataSeriesList.IndexOf(seriesInfo));
                        }
                    }
                }
            }

            if (DataSeriesList != null && DataSeriesList.Count > currentlyMarkerVisDSL.Count())
            {
                // Removes hidden, non-highlighted series, one per pass, until the list has no more
                // entries than visible ones. Example: 5 series with 3 visible and 2 hidden; two
                // passes remove both, and the loop stops at 3.
                for (int i = 0; i < DataSeriesList.Count && DataSeriesList.Count > currentlyMarkerVisDSL.Count(); i++)
                {
                    var nonHighlightVisDSL = DataSeriesList.Where(x => !x.IsHighlighted);
                    foreach (var series in nonHighlightVisDSL)
                    {
                        if (!series.Equals(newMouseOverWellIndex) && !currentlyMarkerVisDSL.Contains(series))
                        {
                            DataSeriesList.Remove(series);
                            break;
                        }
                    }
                }
            }

            if (m_fullDataSeriesList != null && m_fullDataSeriesList.Count > selectedGraphData.FirstOrDefault().Item1 && selectedGraphData.FirstOrDefault().Item1 >= 0)
            {

                if (newMouseOverWellIndex != null)
                {
                    CheckExistance(newMouseOverWellIndex);
                }

                if (newMouseOverWellIndex != null)
                {
                    // The highlighted series is already on the chart. Un-highlighting the tracked
                    // series reports it as removed; highlighting it on its own plate tracks it and
                    // reports it as added.
                    if (DataSeriesList.Any(x => x.ID.Equals(selectedGraphData.FirstOrDefault().Item1)))
                    {
                        newMouseOverWellIndex.IsHighlighted = isHighlighted;

                        if (newMouseOverWellIndex.IsHighlighted == false && newMouseOverWellIndex == m_mouseOverSeriesList)
                        {
                            m_mouseOverSeriesList = null;

                            if (AddRemoveDataSeriesAction != null)
                            {
                                AddRemoveDataSeriesAction(false, newMouseOverWellIndex, DataSeriesList.IndexOf(newMouseOverWellIndex));
                            }
                        }
                        else if (newMouseOverWellIndex.IsHighlighted == true) // (Result table row currently highlighted)
                        {
                            var plateIndex = selectedGraphData.FirstOrDefault().Item2.PlateIndex;

                            if (plateIndex.Equals(m_seriesPlateIndex))
                            {

                                if (currentlyMarkerVisDSL.Contains(newMouseOverWellIndex))
                                {
                                    newMouseOverWellIndex.IsVisible = true;
                                }

                                m_mouseOverSeriesList = newMouseOverWellIndex;

                                if (AddRemoveDataSeriesAction != null)
                                {
                                    AddRemoveDataSeriesAction(true, newMouseOverWellIndex, DataSeriesList.IndexOf(newMouseOverWellIndex));
                                }
                            }
                        }

                        updateData = true;
                    }
                }
            }

            // The series is not on the chart. When highlighting, it is added hidden but
            // highlighted and takes the row's ID, provided its plate matches the row's plate.
            if (!updateData)
            {
                if (isHighlighted)
                {
                    m_mouseOverSeriesList = newMouseOverWellIndex;

                    if (m_mouseOverSeriesList != null)
                    {
                        m_mouseOverSeriesList.IsVisible = false;
                        m_mouseOverSeriesList.IsHighlighted = isHighlighted;

                        CheckExistance(m_mouseOverSeriesList);

                        if (m_mouseOverSeriesList.IsHighlighted && !DataSeriesList.Contains(m_mouseOverSeriesList))
                        {
                            var plateIndex = selectedGraphData.FirstOrDefault().Item2.PlateIndex;

                            if (plateIndex.Equals(m_seriesPlateIndex))
                            {
                                DataSeriesList.Add(m_mouseOverSeriesList);

                                m_mouseOverSeriesList.ID = selectedGraphData.FirstOrDefault().Item1;
                            }
                        }

                        if (AddRemoveDataSeriesAction != null)
                        {
                            if (selectedGraphData.FirstOrDefault().Item2.PlateIndex.Equals(m_seriesPlateIndex))
                            {
                                AddRemoveDataSeriesAction(true, m_mouseOverSeriesList, DataSeriesList.IndexOf(m_mouseOverSeriesList));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This is to calculate the YMinValues and YMaxValues for the temperature range applied.
        /// </summary>
        private void CalculateYAxis(double minY, double maxY)
        {
            // Pads the Y range by 5% of its span on each side, rounded to 3 decimals. Example: a
            // range of 0 to 2 gives an offset of 0.1, so the axis runs from -0.1 to 2.1.
            var yOffset = 0.0;

            yOffset = (maxY - minY) * 0.05;

            this.MinYValue = System.Math.Round(minY - yOffset, 3);
            this.MaxYValue = System.Math.Round(maxY + yOffset, 3);
        }

        /// <summary>
        /// This is to calculate the XMinValues and XMaxValues for the temperature range applied.
        /// </summary>
        private void CalculateXAxis()
        {
            // Sets the X range to the smallest and largest temperature over all visible series.
            // 1000 and 0 are starting values that the series' temperatures replace. Example:
            // series spanning 60–90 and 65–95 give 60 and 95. An empty list sets MaxXValue to 0
            // and MinXValue to 1000.
            var minX = 1000.0;
            var maxX = 0.0;

            if (DataSeriesList == null)
            {
                return;
            }

            for (int i = 0; i < DataSeriesList.Count; i++)
            {
                if (minX > DataSeriesList[i].XValues.Min())
                {
                    minX = DataSeriesList[i].XValues.Min();
                }

                if (maxX < DataSeriesList[i].XValues.Max())

                {
                    maxX = DataSeriesList[i].XValues.Max();
                }
            }

            this.MaxXValue = maxX;
            this.MinXValue = minX;
        }

        /// <summary>
        /// This is to send the mouseIndexOverChange when the mouse moves over the RenderableSeries on the Chart.
        /// </summary>
        /// <param name="isHighlighted">The flag of the series is highlighted or not.</param>
        /// <param name="seriesIndex">The label of the series the mouse moved over.</param>
        public void UpdateMouseOverWellIndex(bool isHighlighted, string seriesIndex)
        {
            // Finds the visible series by label and publishes it as
            // MouseOverGraphDataIndexChangeEvent for this Key, with the current plot type; only
            // the first matching label is sent. Both Target and Dye carry the series target, which
            // PopulateDataSeries filled with the dye name.
            foreach (var dataSeriesInfo in DataSeriesList)
            {
                if (dataSeriesInfo.Label == seriesIndex)
                {
                    var data = new HighlightedResultData();
                    data.IsHighlighted = isHighlighted;

                    var sData = new SelectedResultData();
                    CheckExistance(dataSeriesInfo);

                    sData.PlateIndex = this.m_seriesPlateIndex;
                    sData.Well = this.m_well;
                    sData.Replicate = this.m_replicate;
                    sData.Target = this.m_target;
                    sData.Dye = this.m_target;
                    sData.WellIndex = this.m_wellIndex;

                    data.ResultData = sData;
                    if (ShowDifferencePlots)
                    {
                        data.CurrentPlot = Plots.Melt_DifferencePlots;
                    }
                    else
                    {
                        data.CurrentPlot = Plots.Melt_DerivativeCurve;
                    }

                    if (EventAggregator != null)
                    {
                        EventAggregator.GetEvent<MouseOverGraphDataIndexChangeEvent>().Publish(new KeyValuePair<string, HighlightedResultData>(Key, data));
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// This is to apply the Smoothing of the MeltCurve Analysis result. 
        /// </summary>
        private void ApplySmoothing()
        {
            // Runs only when the result has data. SmoothingPoints is cast to int before it is
            // handed to the result, which is then recomputed.
            if (this.m_meltCurveAnalysisResult != null && this.m_meltCurveAnalysisResult.HasData)
            {
                this.m_meltCurveAnalysisResult.ApplySmoothing = MeltCurveSettingData.IsApplySmoothing;
                this.m_meltCurveAnalysisResult.SGFilterPoints = (int)MeltCurveSettingData.SmoothingPoints;

                m_meltCurveAnalysisResult.ComputeAnalysisResult();
            }
        }

        /// <summary>
        /// This is to update the Tm(Product) of the MeltCurve Analysis Result. 
        /// </summary>
        private void CalculateTmProducts()
        {
            // Pushes the min peak height from the settings into the result for the active
            // dissociation term, taken from the shared TermSettings rather than from
            // FluorescenceTerm. With min peak height off, both thresholds become 0.
            if (this.m_meltCurveAnalysisResult != null)
            {
                if (MeltCurveSettingData.IsMinPeakHeightEnabled)
                {
                    if (m_analysisScreenModel.TermSettings.DissociationTerm == AnalysisTerm.MinusR)
                    {
                        this.m_meltCurveAnalysisResult.MeltingProductTemperatureThreshold = MeltCurveSettingData.MinPeakHeight;
                    }
                    else if (m_analysisScreenModel.TermSettings.DissociationTerm == AnalysisTerm.MinusRn)
                    {
                        this.m_meltCurveAnalysisResult.MeltingProductTemperatureThresholdMinusRN = MeltCurveSettingData.MinPeakHeightMinusRn;
                    }
                }
                else
                {
                    m_meltCurveAnalysisResult.MeltingProductTemperatureThreshold = 0;
                    m_meltCurveAnalysisResult.MeltingProductTemperatureThresholdMinusRN = 0;
                }
            }
        }

        /// <summary>
        /// This is to apply the Normalization of the MeltCurve Analysis result. 
        /// </summary>
        private void ApplyNormalization()
        {
            // Needs a non-empty normalization name. After initialization, a change is flagged so
            // that the next completed rebuild re-derives the min peak height from the renormalized
            // data.
            if (this.m_meltCurveAnalysisResult != null && this.MeltCurveSettingData != null && !string.IsNullOrEmpty(this.MeltCurveSettingData.Normalization))
            {
                m_meltCurveAnalysisResult.SetNormalization(MeltCurveSettingData.Normalization);

                m_meltCurveAnalysisResult.ComputeAnalysisResult();

                if (!this.m_isInitialize)
                    this.m_changeNormalization = true;
            }
        }

        /// <summary>
        /// This is to export to powerpoint slide template 
        /// </summary>
        private void ExportToPowerPoint()
        {
            // Exports the chart as an image through PowerPointService.
            ExportToPowerPoint(PowerPointService, TemplateOption.Image);
        }


        /// <summary>
        /// This is to generate the ValueLables for the MeltCurve Analysis Result.
        /// </summary>
        private void PopulateValueLabels()
        {
            // Rebuilds the threshold marker list. Handlers are first detached from the old markers
            // so they stop changing MinProductNumber. A single horizontal "Min Peak Height" marker
            // at MinProductNumber is added only in derivative mode, for MinusR or MinusRn, with
            // min peak height enabled; otherwise the list is empty. A new collection is always
            // assigned, so ThresholdMarkers always notifies.
            if (ThresholdMarkers != null && ThresholdMarkers.Count > 0)
            {
                for (int i = 0; i < ThresholdMarkers.Count; i++)
                {
                    ThresholdMarkers[i].PropertyChanged -= MarkerData_PropertyChanged;
                }
            }

            var valueMarkerList = new List<MarkerData>();

            if (!double.IsNaN(MinProductNumber) && ShowDifferencePlots == false)
            {
                if (FluorescenceTerm == AnalysisTerm.MinusR || FluorescenceTerm == AnalysisTerm.MinusRn)
                {
                    if (MeltCurveSettingData.IsMinPeakHeightEnabled)
                    {
                        var minPeakHeight = new MarkerData();
                        minPeakHeight.MarkerName = "Min Peak Height";
                        minPeakHeight.MarkerValue = MinProductNumber;
                        minPeakHeight.MarkerBrush = Brushes.Blue.ToString();
                        minPeakHeight.IsHorizontal = true;
                        minPeakHeight.PlotType = Plots.Melt_DerivativeCurve;
                        valueMarkerList.Add(minPeakHeight);

                        minPeakHeight.PropertyChanged += MarkerData_PropertyChanged;
                    }
                }
            }

            ThresholdMarkers = new ObservableCollection<MarkerData>(valueMarkerList);
        }

        /// <summary>
        /// This is to set the MinPeakHeight of the MeltCurve Analysis Result.
        /// </summary>
        private void SetMinPeakHeight()
        {
            // Works out the Y range the min peak height may take and publishes it with the
            // threshold. With no series, the Y axis limits are used. With a chart setting, the
            // in-range extremes are used, replaced by the axis limits when they differ from the
            // extremes over all points. Example: an in-range minimum of 0.1 with an overall
            // minimum of -0.2 (outside the range) gives the axis minimum.
            if (ShowDifferencePlots)
            {
                return;
            }

            double minValue = double.NaN;
            double maxValue = double.NaN;

            if (DataSeriesList == null || DataSeriesList.Count == 0)
            {
                if (VMCurrentChartSetting == null || VMCurrentChartSetting.AxisSettings[1] == null)
                {
                    return;
                }

                minValue = VMCurrentChartSetting.AxisSettings[1].Min;
                maxValue = VMCurrentChartSetting.AxisSettings[1].Max;
            }
            else if (VMCurrentChartSetting != null && VMCurrentChartSetting.AxisSettings[1] != null)
            {
                for (int i = 0; i < DataSeriesList.Count; i++)
                {
                    if (double.IsNaN(minValue) || minValue > GetMinValue(DataSeriesList[i]))
                    {
                        minValue = GetMinValue(DataSeriesList[i]);
                    }
                }

                double minRVlaue = double.NaN;

                for (int i = 0; i < DataSeriesList.Count; i++)
                {
                    if (double.IsNaN(minRVlaue) || minRVlaue > DataSeriesList[i].Values.Min())
                    {
                        minRVlaue = DataSeriesList[i].Values.Min();
                    }
                }

                if (minRVlaue != minValue)
                {
                    minValue = VMCurrentChartSetting.AxisSettings[1].Min;
                }

                for (int i = 0; i < DataSeriesList.Count; i++)
                {
                    if (double.IsNaN(maxValue) || maxValue < GetMaxValue(DataSeriesList[i]))
                    {
                        maxValue = GetMaxValue(DataSeriesList[i]);
                    }
                }

                double maxRVlaue = double.NaN;

                for (int i = 0; i < DataSeriesList.Count; i++)
                {
                    if (double.IsNaN(maxRVlaue) || maxRVlaue < DataSeriesList[i].Values.Max())
                    {
                        maxRVlaue = DataSeriesList[i].Values.Max();
                    }
                }

                if (maxRVlaue != maxValue)
                {
                    maxValue = VMCurrentChartSetting.AxisSettings[1].Max;
                }
            }

            else
            {
                for (int i = 0; i < DataSeriesList.Count; i++)
                {
                    if (double.IsNaN(minValue) || minValue > GetMinValue(DataSeriesList[i]))
                    {
                        minValue = GetMinValue(DataSeriesList[i]);
                    }
                    if (double.IsNaN(maxValue) || maxValue < GetMaxValue(DataSeriesList[i]))
                    {
                        maxValue = GetMaxValue(DataSeriesList[i]);
                    }
                }
            }

            MinProductNumberData clickedData = new MinProductNumberData();

            clickedData.MaxValue = maxValue;
            clickedData.MinValue = minValue;

            // A threshold outside the range is replaced by the smallest per-series in-range
            // maximum, or by the range minimum when that is NaN. Example: range 0 to 2, threshold
            // 3 and series maxima 1.4 and 0.9 give 0.9.
            if (MinProductNumber >= minValue && MinProductNumber <= maxValue)
            {
                clickedData.MinProductNumber = MinProductNumber;
            }
            else
            {
                double newMinProductNumber = double.NaN;
                for (int i = 0; i < DataSeriesList.Count; i++)
                {
                    double minPeakHeight = GetMaxValue(DataSeriesList[i]);
                    if (double.IsNaN(newMinProductNumber) || newMinProductNumber > minPeakHeight)
                    {
                        newMinProductNumber = minPeakHeight;
                    }
                }

                if (double.IsNaN(newMinProductNumber))
                {
                    newMinProductNumber = minValue;
                }

                MinProductNumber = newMinProductNumber;
                clickedData.MinProductNumber = newMinProductNumber;
            }

            // Published only when the threshold lies in range; NaN limits fail this check, so
            // nothing is sent.
            if (MinProductNumber <= clickedData.MaxValue && MinProductNumber >= clickedData.MinValue)
            {
                EventAggregator.GetEvent<UpdateMeltCurveChartMinProductNumberChangedEvent>().Publish(new KeyValuePair<string, MinProductNumberData>(this.Key, clickedData));
            }
        }

        /// <summary>
        /// Returns the smallest Y value whose temperature lies inside the inclusive temperature
        /// range, or NaN when none does. Example: X values 60, 70, 80 and Y values 5, 3, 4 with a
        /// range of 65–85 give 3, and GetMaxValue gives 4. XValues must be at least as long as
        /// Values.
        /// </summary>
        private double GetMinValue(DataSeriesInfo data)
        {
            double minValue = double.NaN;

            for (int i = 0; i < data.Values.Count; i++)
            {
                if (data.XValues[i] >= MeltCurveSettingData.MinTempRangeValue && data.XValues[i] <= MeltCurveSettingData.MaxTempRangeValue)
                {
                    if (double.IsNaN(minValue) || minValue > data.Values[i])
                    {
                        minValue = data.Values[i];
                    }
                }
            }

            return minValue;
        }

        /// <summary>
        /// Returns the largest in-range Y value, by the same rules as GetMinValue.
        /// </summary>
        private double GetMaxValue(DataSeriesInfo data)
        {
            double maxValue = double.NaN;

            for (int i = 0; i < data.Values.Count; i++)
            {
                if (data.XValues[i] >= MeltCurveSettingData.MinTempRangeValue && data.XValues[i] <= MeltCurveSettingData.MaxTempRangeValue)
                {
                    if (double.IsNaN(maxValue) || maxValue < data.Values[i])
                    {
                        maxValue = data.Values[i];
                    }
                }
            }

            return maxValue;
        }

        /// <summary>
        /// Builds the Tm text for one well and optical path in derivative mode. It writes one line
        /// per product, up to NumberOfTMProducts and the number found, rounded to one decimal.
        /// Example: Tm values 82.34 and 75.06 with NumberOfTMProducts 1 give "Tm Product 1: 82.3".
        /// Difference mode gives an empty string.
        /// </summary>
        public string GetMeltTmProduct(int plateIndex, int wellIndex, int opticalPathIndex)
        {
            if (ShowDifferencePlots)
            {
                return string.Empty;
            }

            MeltCurveAnalysisResultDataCollection MeltCurveAnalysisResult = null;

            switch (FluorescenceTerm)
            {
                case AnalysisTerm.R:
                    MeltCurveAnalysisResult = m_meltCurveAnalysisResult.RValues;
                    break;
                case AnalysisTerm.Rn:
                    MeltCurveAnalysisResult = m_meltCurveAnalysisResult.RNValues;
                    break;
                case AnalysisTerm.MinusR:
                    MeltCurveAnalysisResult = m_meltCurveAnalysisResult.RDash;
                    break;
                case AnalysisTerm.MinusRn:
                    MeltCurveAnalysisResult = m_meltCurveAnalysisResult.RNDash;
                    break;
            }

            Agilent.AriaMx.Math.IDoubleVector tm = null;
            if (MeltCurveAnalysisResult != null)
            {
                // Both a null and an empty Tm vector leave the text empty.
                tm = MeltCurveAnalysisResult.GetTmProducts(plateIndex, wellIndex, opticalPathIndex);
            }

            StringBuilder sbTmProducts = new StringBuilder();

            if (tm != null && tm.Length > 0)
            {
                for (int i = 0; i < m_meltCurveAnalysisResult.NumberOfTMProducts; i++)
                {
                    if (i >= tm.Length)
                    {
                        break;
                    }
                    if (i != 0)
                    {
                        sbTmProducts.AppendLine();
                    }

                    sbTmProducts.Append(string.Format("{0}{1}: {2}", "Tm Product ", i + 1, (System.Math.Round(tm[i], 1))));
                }
            }

            return sbTmProducts.ToString();
        }

        /// <summary>
        /// Removes the model hooks and runs Initialize again; the aggregator subscriptions are
        /// untouched.
        /// </summary>
        public void Refresh()
        {
            UnsubscribeEvents();
            Initialize();
        }

        /// <summary>
        /// Chooses the chart message by priority: copy-number-variation difference plot, the
        /// NoWellSelected check, a missing reference dye for Rn terms, the well-type panel check,
        /// the dye/target panel check, no series, then missing results or HRM calibration. An empty
        /// message clears the error. While the result is still computing, the current message is
        /// kept.
        /// </summary>
        private void ShowChartMessage()
        {
            if (m_meltCurveAnalysisResult != null && m_meltCurveAnalysisResult.IsComputeResultInProgress)
            {
                return;
            }

            string message = string.Empty;

            if (m_multiPlateRunScreenSetModel == null || m_multiPlateRunScreenSetModel.PlateCount <= PlateIndex)
            {
                ChartMessage = message;
                return;
            }

            if (ShowDifferencePlots && m_plateRunScreenSetModel.CurrentProtocolType == ProtocolType.CopyNumberVariation)
            {
                message = LocalizationManager.GetLocalizedString("MeltCurveDifferentPlotNotShown");
            }
            else if (CheckWellSelectedInPlateSetup())
            {
                message = LocalizationManager.GetLocalizedString("NoWellSelected");
            }
            else
            {
                if (FluorescenceTerm == AnalysisTerm.Rn || FluorescenceTerm == AnalysisTerm.MinusRn)
                {
                    if (string.IsNullOrEmpty(m_multiPlateRunScreenSetModel[PlateIndex].PlateSetupScreenModel.PlateProtocol.ReferenceDye))
                    {
                        message = LocalizationManager.GetLocalizedString("NoReferenceDyeSpecified");
                        ChartMessage = message;
                        return;
                    }
                }

                if (CheckDisplayWellPanelSelection())
                {
                    message = LocalizationManager.GetLocalizedString("NoWellTypeSelected");
                }
                else if (CheckDisplayTargetPanelSelection())
                {
                    message = LocalizationManager.GetLocalizedString("NoWellDyesTargetsSelected");
                }
                else
                {
                    if (DataSeriesList == null || DataSeriesList.Count <= 0)
                    {
                        // With no series, the no-data message is used when the HRM feature is on
                        // and the license message otherwise, in either mode.
                        if (ApplicationConfigurations.EnableHRMFeature == true)
                        {
                            message = LocalizationManager.NoMeltCurveDataAvailable;
                        }
                        else
                        {
                            message = LocalizationManager.HcpDifferencePlotsNeedHrmLicense;
                        }
                    }
                    else if (m_multiPlateRunScreenSetModel != null)
                    {
                        if (m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults != null)
                        {
                            if (m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.MeltCurveAnalysisResult))
                            {
                                if (ShowDifferencePlots)
                                {
                                    // Difference plots count as available only when they have data
                                    // and the first plate's HRM calibration has temperature
                                    // offsets and the HRM feature enabled.
                                    if (m_differencePlotsAnalysisResult != null && m_differencePlotsAnalysisResult.HasData &&
                                        m_multiPlateRunScreenSetModel[0].AnalysisScreenModel.HRMCalibrationData != null &&
                                        m_multiPlateRunScreenSetModel[0].AnalysisScreenModel.HRMCalibrationData.TemperatureOffsetList.Count > 0 &&
                                        m_multiPlateRunScreenSetModel[0].AnalysisScreenModel.HRMCalibrationData.EnableHRMFeature == true)
                                    {
                                      //Do not change the message.
                                    }
                                    else
                                    {
                                        message = LocalizationManager.NoMeltCurveDataAvailable;
                                    }
                                }
                                else
                                {
                                    if (m_meltCurveAnalysisResult == null || !m_meltCurveAnalysisResult.HasData)
                                    { 
                                        message = LocalizationManager.NoMeltCurveDataAvailable; 
                                    }
                                }
                            }
                            else
                            {
                                message = LocalizationManager.NoMeltCurveDataAvailable;
                            }
                        }
                    }
                }
            }

            ChartMessage = message;
        }

        /// <summary>
        /// This is to update the VMCurrentChartSetting.LegendList according to the current DataSeriesList.
        /// </summary>
        /// <param name="dataSeriesList">The data series list which is provided by the MeltCurveViewModel.</param>
        private void UpdateVMCurrentChartSettingLegendList(IList<DataSeriesInfo> dataSeriesList)
        {
            // Brings the chart setting's legend list in line with the given series and makes a
            // copy of them the shown list. On the first call (no legends yet), it creates one
            // legend per series. On later calls, every legend is deselected, and legends whose
            // SeriesInfo equals a series are reselected with their label and colour refreshed.
            // Legends for series not seen before are created and the whole list re-sorted. Legends
            // for series not shown stay in the list, unselected.
            if (VMCurrentChartSetting == null || m_multiPlateRunScreenSetModel == null || m_multiPlateRunScreenSetModel.PlateCount == 0 || dataSeriesList == null)
            {
                return;
            }

            IsUpdatingData = true;

            // There is updating the data series list order for coloring.
            IList<DataSeriesInfo> lstDataSeriesList = dataSeriesList.ToList();

            List<LegendListInfo> lstLegendInfo = new List<LegendListInfo>();

            if (VMCurrentChartSetting.LegendList == null || VMCurrentChartSetting.LegendList.Count == 0)
            {
                //Add new legends.
                for (int i = 0; i < lstDataSeriesList.Count; i++)
                {
                    lstLegendInfo.Add(AmpPlotMeltCurveHelper.CreateNewLegend(m_multiPlateRunScreenSetModel, this.AnalysisMode, 
                        VMCurrentChartSetting, this.IsReplicatesCollectivelyToIndividually, this.m_isAnalysisResultChanged,
                        this.ApplySameColorAcrossExperiment, MultiExperimentsTracesData,
                        true, IsMultipleExperimentsType, false, lstDataSeriesList[i], UseReplicate));
                }

                // Legend order follows SeriesIndex, the order in which PopulateDataSeries appended
                // the series.
                VMCurrentChartSetting.LegendList = new ObservableCollection<LegendListInfo>(lstLegendInfo.OrderBy(n => n.SeriesIndex));
            }
            else
            {
                //Update the selected legends.
                for (int i = 0; i < VMCurrentChartSetting.LegendList.Count; i++)
                {
                    VMCurrentChartSetting.LegendList[i].IsSelected = false;
                }

                bool isExist = false;

                for (int i = 0; i < lstDataSeriesList.Count; i++)
                {
                    isExist = false;

                    for (int j = 0; j < VMCurrentChartSetting.LegendList.Count; j++)
                    {
                        var legendInfo = VMCurrentChartSetting.LegendList[j];

                        if (legendInfo.SeriesInfo.Equals(lstDataSeriesList[i].SeriesInfo))
                        {
                            legendInfo.IsSelected = true;
                            // The label follows the current replicate usage. The colour comes from
                            // the plate's cross-experiment trace colour when
                            // ApplySameColorAcrossExperiment is on, and from the legend's original
                            // colour otherwise; it is then copied back to the series.
                            legendInfo.Label = UseReplicate ? legendInfo.Label_UseReplicate : legendInfo.Label_NotUseReplicate; // Update lable to show/hide Replicate for coloring.

                            legendInfo.DataSeriesColor = ApplySameColorAcrossExperiment == true ?
                            MultiExperimentsTracesData[dataSeriesList[i].PlateIndex].DataSeriesColor : legendInfo.OriginalDataSeriesColor;

                            lstDataSeriesList[i].DataSeriesColor = legendInfo.DataSeriesColor; //Update the Data Series color.

                            isExist = true;
                            break;
                        }
                    }

                    //New series info need to be added.
                    if (isExist == false)
                    {
                        lstLegendInfo.Add(AmpPlotMeltCurveHelper.CreateNewLegend(m_multiPlateRunScreenSetModel, this.AnalysisMode,
                            VMCurrentChartSetting, this.IsReplicatesCollectivelyToIndividually, this.m_isAnalysisResultChanged,
                            this.ApplySameColorAcrossExperiment, MultiExperimentsTracesData,
                            true, IsMultipleExperimentsType, true, lstDataSeriesList[i], UseReplicate));
                    }
                }

                if (lstLegendInfo.Count > 0)
                {
                    List<LegendListInfo> allLegends = new List<LegendListInfo>(VMCurrentChartSetting.LegendList);

                    allLegends.AddRange(lstLegendInfo);
                    VMCurrentChartSetting.LegendList = new ObservableCollection<LegendListInfo>(allLegends.OrderBy(n => n.SeriesIndex));
                }
            }

            // The copy, not the caller's list, becomes the shown list.
            m_dataSeriesList = lstDataSeriesList;

            //Update the Legend for both ComboBox & Table grid.
            UpdateLegend();
            IsUpdatingData = false;
        }

        /// <summary>
        /// This is to update the Legend list according to the Display Settings.
        /// If the ShowFirstOpticalPathLegend is not seleted then show the CT able as only for OpticalPathIndex == 0.
        /// </summary>
        public void UpdateLegend()
        {
            // Rebuilds LegendList in place from the selected chart legends. Under dye colouring,
            // duplicate targets are folded. In consolidated mode, and in experiment or target mode
            // when cross-experiment traces are off, they fold by target alone. In experiment or
            // target mode with traces on, they fold by target and plate. Example: two selected
            // series of one target on plate 0 in consolidated mode give one entry. Exceptions are
            // logged, not rethrown.
            try
            {

                if (LegendList != null && LegendList.Count > 0)
                {
                    LegendList.Clear();
                }

                // mets is the cross-experiment traces setting for this plot type; its IsEnabled
                // chooses how duplicate targets are folded below.
                MultiExperimentsTracesSetting mets = base.MultiPlateRunScreenSetModel.AnalysisModel.ChartSettings.GetMultiExperimentsTracesSetting(PlotType);

                for (int i = 0; i < VMCurrentChartSetting.LegendList.Count; i++)
                {
                    if (VMCurrentChartSetting.LegendList[i].IsSelected)
                    {
                        if (VMCurrentChartSetting.PlotColorsBy == ModelNew.Generic.ChartSetting.PlotColorsBy.Dye)
                        {
                            if (AnalysisMode == AnalysisMode.Consolidated ||
                            ((AnalysisMode == AnalysisMode.Experiment || AnalysisMode == AnalysisMode.Target)
                                && !mets.IsEnabled))
                            {
                                if (LegendList.Any(n => n.SeriesInfo.Target == this.VMCurrentChartSetting.LegendList[i].SeriesInfo.Target))
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                if ((AnalysisMode == AnalysisMode.Experiment || AnalysisMode == AnalysisMode.Target)
                                    && mets.IsEnabled && LegendList.Any(n => n.SeriesInfo.Target == this.VMCurrentChartSetting.LegendList[i].SeriesInfo.Target && n.SeriesInfo.PlateIndex == this.VMCurrentChartSetting.LegendList[i].SeriesInfo.PlateIndex))
                                {
                                    continue;
                                }
                            }
                        }
                        LegendList.Add(VMCurrentChartSetting.LegendList[i]);
                    }
                }

                //This is to update the DataBinding to update the Legend list for the ComboBox and Table grid.
                RaisePropertyChanged(() => this.LegendList);
            }
            catch (Exception ex)
            {
                Logger.LogToTemp(ex.ToString());
            }
        }

        /// <summary>
        /// This is to clean up the class.
        /// </summary>
        public void CleanUp()
        {
            // m_isDiposing is set before anything else, so PopulateGraph and the worker's
            // completion stop at once. Then the model hooks and aggregator subscriptions are
            // removed, the export delegate is cleared and DisposeAction runs.
            m_isDiposing = true;

            UnsubscribeEvents();
            UnsubscribeEventAggregatorEvents();

            if (GetPlotsExportData != null)
            {
                GetPlotsExportData = null;
            }

            if (this.DisposeAction != null)
            {
                this.DisposeAction();
            }
        }

        /// <summary>
        /// Builds the export payload for the shown series: the temperature X label, the current Y
        /// title, the Y log flag when a Y axis setting exists, and a title chosen by analysis mode.
        /// </summary>
        public ExportData CreateExportData(PageType pageType)
        {
            ExportData eData = new ExportData();
            eData.ExportPlotData = new ExportPlotData();

            eData.ExportPlotData.DataSeriesInfo = GetFinalDataSeries(DataSeriesList);

            eData.ExportPlotData.XLabel = LocalizationManager.TemperatureC;
            eData.ExportPlotData.YLabel = this.YAxisTitle ?? string.Empty;

            eData.PageType = pageType; //Need to set the PageType first.

            eData.ResultDataKey = ResultDataKey;

            if (VMCurrentChartSetting != null && VMCurrentChartSetting.AxisSettings != null &&
                          VMCurrentChartSetting.AxisSettings.Count > 1 && VMCurrentChartSetting.AxisSettings[1] != null)
            {
                eData.ExportPlotData.IsYLogarithmic = VMCurrentChartSetting.AxisSettings[1].IsLogarithmic;
            }

            switch (AnalysisMode)
            {
                case AnalysisMode.Consolidated:
                    eData.Title = string.Format("{0} {1}", LocalizationManager.Consolidated, LocalizationManager.GetLocalizedString(eData.PageType.ToString()));
                    break;
                case AnalysisMode.Experiment:
                    if (m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.PlateCount >= PlateIndex)
                    {
                        eData.Title = string.Format("{0} - {1}", m_multiPlateRunScreenSetModel[PlateIndex].Name, LocalizationManager.GetLocalizedString(eData.PageType.ToString()));
                    }
                    else
                    {
                        eData.Title = LocalizationManager.GetLocalizedString(eData.PageType.ToString());
                    }
                    break;
                case AnalysisMode.Target:
                    eData.Title = TargetName;
                    break;
            }

            return eData;
        }

        /// <summary>
        /// Copies each series into a PlotDataSeries with new DoubleCollections, so the export does
        /// not hold the series' own lists. The plate name is looked up by the series' plate index.
        /// </summary>
        private ObservableCollection<PlotDataSeries> GetFinalDataSeries(IList<DataSeriesInfo> originalDataSeries)
        {
            ObservableCollection<PlotDataSeries> finalDataSeries = new ObservableCollection<PlotDataSeries>();
            if (originalDataSeries == null) return finalDataSeries;

            foreach (DataSeriesInfo orgData in originalDataSeries)
            {
                PlotDataSeries plotData = new PlotDataSeries();

                plotData.PlateIndex = orgData.PlateIndex;
                plotData.PlateName = m_multiPlateRunScreenSetModel[orgData.PlateIndex].Name;
                plotData.Label = orgData.Label;
                plotData.Target = orgData.SeriesInfo.Target;
                plotData.XValues = new DoubleCollection();
                plotData.Values = new DoubleCollection();
                foreach (double temperature in orgData.XValues)
                {
                    var X = temperature;
                    plotData.XValues.Add(X);
                }

                foreach (double thefluoresceLen in orgData.Values)
                {
                    var Y = thefluoresceLen;
                    plotData.Values.Add(Y);
                }

                finalDataSeries.Add(plotData); //The specific PlateIndex => PlotDataSeries Collection
            }

            return finalDataSeries;
        }

        /// <summary>
        /// This is to set the HRMManualCallCheckState according to the current HRMManualCallCheckState.
        /// </summary>
        /// <param name="dataList">The provided result data list.</param>
        private void SetHRMManualCallCheckState(List<SelectedResultData> dataList)
        {
            // Matches each item to the first full-list series with the same plate, well (in
            // CheckExistance's form), target and replicate. It refreshes that series' IsChecked
            // from the plate protocol and hands all matches to SetHRMManualCallCheckStatusAction.
            List<DataSeriesInfo> checkedSeriesList = new List<DataSeriesInfo>();

            foreach (var item in dataList)
            {
                for (int i = 0; i < m_fullDataSeriesList.Count; i++)
                {
                    CheckExistance(m_fullDataSeriesList[i]);

                    if (m_seriesPlateIndex == item.PlateIndex && m_well == item.Well && m_target == item.Target && m_replicate == item.Replicate)
                    {
                        m_fullDataSeriesList[i].IsChecked = base.PlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol[m_fullDataSeriesList[i].SeriesInfo.WellIndex][m_fullDataSeriesList[i].SeriesInfo.DyeIndex].IsChecked;

                        checkedSeriesList.Add(m_fullDataSeriesList[i]);
                        break;
                    }
                }
            }

            if (this.SetHRMManualCallCheckStatusAction != null)
            {
                this.SetHRMManualCallCheckStatusAction(checkedSeriesList);
            }
        }

        /// <summary>
        /// This is to get the text for the AnalysisSetting.
        /// </summary>
        /// <returns>String with AnalysisSetting Quantity Text.</returns>
        public string GetAnalysisText()
        {
            // Builds the analysis settings text. Difference mode produces a text only in
            // experiment mode. Derivative mode lists smoothing on/off and its points,
            // normalization (on only for "Min/Max"), the range rounded to 1 decimal, a line break,
            // the Tm product count and min peak height on/off. HCP details are appended when the
            // HRM feature is on, the text is non-empty and the calibration has temperature
            // offsets.
            string result = string.Empty;

            if (base.PlateRunScreenSetModel == null || base.PlateRunScreenSetModel.AnalysisScreenModel == null ||
                base.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria == null)
            {
                return result;
            }

            IAnalysisCriteria analysisCriteria = base.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria;
            bool isValidHRM = base.PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData != null && base.PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData.TemperatureOffsetList.Count() > 0;

            if (ShowDifferencePlots)
            {
                if (AnalysisMode == AnalysisMode.Experiment)
                {
                    result = String.Format(LocalizationManager.GetLocalizedString("MeltDifferenceAnalysisSettingText"),
                                            analysisCriteria.WellType, analysisCriteria.ReplicateWellID,
                                            analysisCriteria.Target);
                }
            }
            else
            {
                result = String.Format(LocalizationManager.GetLocalizedString("MeltRawDerivativeAnalysisSettingText"),
                        MeltCurveSettingData.IsApplySmoothing ? LocalizationManager.On : LocalizationManager.Off, (int)MeltCurveSettingData.SmoothingPoints,
                         MeltCurveSettingData.Normalization == "Min/Max" ? LocalizationManager.On : LocalizationManager.Off,
                         System.Math.Round(MeltCurveSettingData.MinTempRangeValue, 1), System.Math.Round(MeltCurveSettingData.MaxTempRangeValue, 1), Environment.NewLine,
                         MeltCurveSettingData.MaxNumberOfTmProducts,
                         MeltCurveSettingData.IsMinPeakHeightEnabled ? LocalizationManager.On : LocalizationManager.Off);
            }

            if (ApplicationConfigurations.EnableHRMFeature && !string.IsNullOrEmpty(result))
            {
                if (isValidHRM)
                {
                    var hcpSetting = GetHCPInformation();
                    result = string.Format("{0},{1}{2}", result, Environment.NewLine, hcpSetting);
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the HCP line: the file name, the database name in compliance mode, the run date
        /// as "dd MMM yy" in US English culture when the stored text parses, then the reference
        /// text.
        /// </summary>
        private string GetHCPInformation()
        {
            StringBuilder sbHCPInfo = new StringBuilder();
            //Filename
            sbHCPInfo.AppendFormat("{0} {1}", LocalizationManager.GetLocalizedString("HCP_File"), //  "HCP File:"
                base.PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData.FileName);

            //Database (only for Compliance)
            if (ApplicationConfigurations.InComplianceMode)
            {
                sbHCPInfo.AppendFormat(", {0} {1}", LocalizationManager.GetLocalizedString("HCP_Database"), //  "(Database:"
                    base.PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData.DatabaseName);
            }

            //RunDate
            DateTime runDateTime;
            if (DateTime.TryParse(base.PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData.DateTime, out runDateTime))
            {
                sbHCPInfo.AppendFormat(" ({0} {1};", LocalizationManager.GetLocalizedString("HCP_RunDate"), runDateTime.ToString("dd MMM yy",
                    Localization.LocalizationManager.EnUSCulture)); // "(Run Date:"
            }

            //refer_HCP_file
            sbHCPInfo.AppendFormat(" {0})", LocalizationManager.GetLocalizedString("RefereToHCPFile")); // "refer to HCP file for more HRM settings."

            return sbHCPInfo.ToString();
        }

        /// <summary>
        /// Returns the checked series of UNKNOWN wells from the full list; the well type is
        /// compared by Name.
        /// </summary>
        public List<DataSeriesInfo> GetCheckedDataSeries()
        {
            if (m_fullDataSeriesList == null || m_fullDataSeriesList.Count == 0)
            {
                return new List<DataSeriesInfo>();
            }

            return m_fullDataSeriesList.Where(d => d.IsChecked && d.WellType.Name == QpcrWellType.UNKNOWN.Name).ToList();
        }

        /// <summary>
        /// Numbers IDs from 0 within each run of consecutive series on the same plate. Example:
        /// plates 0, 0, 1, 1, 1 give IDs 0, 1, 0, 1, 2. The loop bound reads DataSeriesList, which
        /// is the same list that DoWork passes in.
        /// </summary>
        private void UpdateDataSeriesID(IList<DataSeriesInfo> dataSeriesList)
        {
            int id = 0;
            for (int i = 0; i < DataSeriesList.Count; i++)
            {
                if (i > 0 && dataSeriesList[i].PlateIndex == dataSeriesList[i - 1].PlateIndex)
                {
                    dataSeriesList[i].ID = id;
                    id++;
                }
                else
                {
                    id = 0;

                    dataSeriesList[i].ID = id;
                    id++;
                }
            }
        }

        /// <summary>
        /// This is to set the fluorescence furm according to the experiment is DifferenceMode or notand according the dissociation-Term.
        /// </summary>
        /// <param name="termSetting">The related TermSettings.</param>
        private void SetFluorescenceTerm(AnalysisTermSettings termSetting)
        {
            // Difference plots use the non-derivative term, so MinusR becomes R and MinusRn
            // becomes Rn. Any other term, or derivative mode, takes the dissociation term as it
            // is.
            if (ShowDifferencePlots)
            {
                if (termSetting.DissociationTerm == AnalysisTerm.MinusR)
                {
                    this.FluorescenceTerm = AnalysisTerm.R;
                    return;
                }
                else if (termSetting.DissociationTerm == AnalysisTerm.MinusRn)
                {
                    this.FluorescenceTerm = AnalysisTerm.Rn;
                    return;
                }
            }

            this.FluorescenceTerm = termSetting.DissociationTerm;
        }

        /// <summary>
        /// This is to Await the PopulateGraphWorker
        /// </summary>
        public void AwaitPopulateGraphWorker()
        {
            // Blocks the caller in a nested dispatcher loop until the worker's queue drains, while
            // the UI keeps dispatching. It runs only on the frame's dispatcher thread and only
            // while a frame exists.
            if (m_dispatcherFrame != null && m_dispatcherFrame.Dispatcher.CheckAccess())
                Dispatcher.PushFrame(m_dispatcherFrame);
        }

        /// <summary>
        /// This is to handle the even when the TermSettings is changed.
        /// </summary>
        /// <param name="sender">This is analysisTermSettings of the current object.</param>
        /// <param name="e">This is the Event of .</param>
        private void TermSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a DissociationTerm change is handled. The plotted term is recomputed, and a
            // switch to a negative-derivative term makes the next rebuild re-apply the min peak
            // height.
            if (e.PropertyName.Equals("DissociationTerm"))
            {
                var termSettings = sender as AnalysisTermSettings;
                SetFluorescenceTerm(termSettings);
                if (FluorescenceTerm == AnalysisTerm.MinusR || FluorescenceTerm == AnalysisTerm.MinusRn)
                {
                    m_isChangeFluorescenceTerm = true;
                }
                PopulateGraph();
            }
        }

        /// <summary>
        /// Any filter change rebuilds the whole graph.
        /// </summary>
        private void FilterModel_OnFilterChange(object sender, FilterChangedEventArgs e)
        {
            PopulateGraph();
        }

        /// <summary>
        /// Ignored in difference mode. Tm product changes only refresh the series' Tm text; other
        /// changes mark the result as changed and rebuild.
        /// </summary>
        private void MeltCurveAnalysisResult_AnalysisResultChanged(object sender, AnalysisResultEventArgs e)
        {
            if (ShowDifferencePlots)
            {
                return;
            }

            if (e is TmProductResultEventArgs)
            {
                ResetDataSeriesTmProduct();
                return;
            }
            m_isAnalysisResultChanged = true;
            PopulateGraph();
        }

        /// <summary>
        /// Rebuilds only in difference mode.
        /// </summary>
        private void DifferencePlotsAnalysisResult_AnalysisResultChanged(object sender, AnalysisResultEventArgs e)
        {
            if (ShowDifferencePlots)
            {
                m_isAnalysisResultChanged = true;
                PopulateGraph();
            }
        }

        private void AnalysisCriteria_ReplicateUsageChanged(object sender, EventArgs e)
        {
            var analysisCriteria = sender as AnalysisCriteria;

            if (analysisCriteria != null)
            {
                // Turning replicates off sets the flag; it is cleared again when a rebuild
                // completes with an empty queue.
                IsReplicatesCollectivelyToIndividually = !analysisCriteria.UseReplicates;
            }

            PopulateGraph();
        }

        private void MarkerData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only marker changes made while IsMarkerEditing is true move the threshold.
            if (IsMarkerEditing == false)
                return;

            MarkerData data = sender as MarkerData;

            foreach (var marker in ThresholdMarkers)
            {
                if (marker.MarkerName == data.MarkerName)
                {
                    if (FluorescenceTerm == AnalysisTerm.MinusR || FluorescenceTerm == AnalysisTerm.MinusRn)
                    {
                        // The dragged value becomes the threshold, which SetMinPeakHeight
                        // range-checks and publishes. CalculateTmProducts then pushes the
                        // threshold stored in MeltCurveSettingData, not MinProductNumber, to the
                        // result.
                        this.MinProductNumber = marker.MarkerValue;
                        SetMinPeakHeight();
                        CalculateTmProducts();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Raised through the synchronization context captured by RunWorkerAsync, which is the
        /// dispatcher when PopulateGraph runs on the UI thread. Tokens left in the queue restart
        /// the worker. An empty queue releases the waiting frame and clears the result-changed and
        /// replicate flags, including ReplicatesCollectivelyToIndividually in the plate's criteria.
        /// </summary>
        private void PopulateGraphWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (m_isDiposing)
            {
                return;
            }

            if (m_populateGraphQueue.Count > 0)
            {
                m_populateGraphWorker.RunWorkerAsync();
            }
            else if (m_dispatcherFrame != null)
            {
                m_dispatcherFrame.Continue = false;
                m_dispatcherFrame = null;
            }

            if (m_populateGraphQueue.Count == 0)
            {
                m_isAnalysisResultChanged = false;
                m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria.ReplicatesCollectivelyToIndividually = false;
                IsReplicatesCollectivelyToIndividually = false;
            }
        }

        /// <summary>
        /// Runs on the worker thread. Each dequeued token runs one full rebuild of the series list.
        /// The selection, legend, message and min-peak-height steps after the loop run once, and
        /// only if no new token has arrived. The returns inside the loop leave DoWork entirely and
        /// skip those steps; tokens still queued make the completion handler start another run.
        /// </summary>
        private void PopulateGraphWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            IList<DataSeriesInfo> dataSeriesList = new List<DataSeriesInfo>();
            while (m_populateGraphQueue.Count > 0)
            {
                lock (m_populateGraphQueue)
                {
                    m_populateGraphQueue.Dequeue();
                }

                if (m_fullDataSeriesList == null)
                {
                    m_fullDataSeriesList = new List<DataSeriesInfo>();
                }

                // The Y limits are reset to 0 at the start of each pass.
                MinYValue = 0.0;
                MaxYValue = 0.0;

                if (m_fullDataSeriesList != null && m_fullDataSeriesList.Count > 0)
                {
                    m_fullDataSeriesList.Clear();
                }

                if (DataSeriesList != null && DataSeriesList.Count > 0)
                {
                    DataSeriesList.Clear();
                }

                DissociationPlotsGraphData highlightedGraphData = null;

                // dataSeriesList is created once per DoWork run and becomes m_fullDataSeriesList
                // at the end of each pass, so on a second pass this clear also empties that list.
                dataSeriesList.Clear();

                if (m_multiPlateRunScreenSetModel != null) { m_multiPlateRunScreenSetModel[0].ThermalProfileSetupScreenModel.HasHRMSegmentInThermalProfile(); }

                PlateRunState plateState;

                if (m_experimentService.ExperimentPlateRunState.ContainsKey(Key))
                {
                    plateState = PlateRunState.Completed;
                    Enum.TryParse<PlateRunState>(m_experimentService.ExperimentPlateRunState[Key], out plateState);
                }
                else if (!m_experimentService.IsSelectedExperimentSupportMEA && m_multiPlateRunScreenSetModel[0].CurrentPlateRunState != PlateRunState.NotStarted) { plateState = m_multiPlateRunScreenSetModel[0].CurrentPlateRunState; }

                // Replicate bookkeeping starts fresh for each pass.
                Dictionary<string, List<int>> dyeReplicateIndexes = new Dictionary<string, List<int>>();

                if (ShowDifferencePlots)
                {
                    // With the HRM feature on, difference mode continues even without data;
                    // otherwise the pass ends here with only a list notification.
                    if (m_differencePlotsAnalysisResult == null || m_differencePlotsAnalysisResult.HasData == false)
                    {
                        if (!ApplicationConfigurations.EnableHRMFeature)
                        {
                            RaisePropertyChanged(() => DataSeriesList);
                            return;
                        }
                    }
                }
                else if (m_meltCurveAnalysisResult == null || !m_meltCurveAnalysisResult.HasData || m_meltCurveAnalysisResult.MultiplePlateRunScreenSetModel == null)
                {
                    RaisePropertyChanged(() => DataSeriesList);
                    return;
                }

                if ((m_multiPlateRunScreenSetModel != null))
                {
                    // In difference mode without a usable HRM calibration on the first plate,
                    // every non-highlighted well is skipped; a highlighted well is still added.
                    bool disableDifferencePlot = ShowDifferencePlots && (m_multiPlateRunScreenSetModel[0].AnalysisScreenModel.HRMCalibrationData == null || (m_multiPlateRunScreenSetModel[0].AnalysisScreenModel.HRMCalibrationData.IsEmptyHRMCalibrationData() || !m_multiPlateRunScreenSetModel[0].AnalysisScreenModel.HRMCalibrationData.EnableHRMFeature));

                    if (this.m_analysisScreenModel == null || this.m_analysisScreenModel.FilterModel == null)
                    {
                        return;
                    }

                    // The result collection is chosen once per pass for the current term.
                    SetSelectedResultDataCollection(FluorescenceTerm);

                    //The first foreach is to get all the plate indexes except those that are in the Filter list of Experiment of the Analysis.
                    for (int i = 0; i < this.m_multiPlateRunScreenSetModel.PlateCount; i++)
                    {
                        // Plates named in the experiment filter are skipped, and in experiment
                        // mode only the plate at PlateIndex is walked.
                        if (this.m_analysisScreenModel.FilterModel.ExperimentFilter.Contains(this.m_multiPlateRunScreenSetModel[i].Name))
                            continue;

                        if ((AnalysisMode != AnalysisMode.Experiment || i == PlateIndex)
                            && m_multiPlateRunScreenSetModel[i].PlateSetupScreenModel != null 
                            && m_multiPlateRunScreenSetModel[i].PlateSetupScreenModel.PlateProtocol != null)
                        {
                            if (this.FluorescenceTerm == AnalysisTerm.R || this.FluorescenceTerm == AnalysisTerm.MinusR)
                            {
                                // Y format: whole numbers for R terms without normalization, two
                                // decimals otherwise.
                                YAxisMajorValueFormat = m_meltCurveAnalysisResult.Normalization == NormalizationAlgorithms.None ? "0" : "0.00";
                            }
                            else if (this.FluorescenceTerm == AnalysisTerm.Rn || this.FluorescenceTerm == AnalysisTerm.MinusRn)
                            {
                                YAxisMajorValueFormat = "0.00";
                            }

                            if (m_dissociationPlotsScreenHelper.DissociationPlotsDataObject.PlateGraphData != null)
                            {
                                // The colour counter restarts for each plate, so the fallback
                                // colour sequence begins again on every plate.
                                int dyeReplicateIndex = 0;

                                // Walks each well j and each optical path k of plate i.
                                for (int j = 0; j < m_dissociationPlotsScreenHelper.DissociationPlotsDataObject.PlateGraphData[i].WellCount; j++)
                                {
                                    for (int k = 0; k < this.m_dissociationPlotsScreenHelper.DissociationPlotsDataObject.PlateGraphData[i][j].OpticalPathCount; k++)
                                    {
                                        DissociationPlotsGraphData currentGraphData = this.m_dissociationPlotsScreenHelper.DissociationPlotsDataObject.PlateGraphData[i][j][k];

                                        if (AnalysisMode == AnalysisMode.Experiment && currentGraphData.PlateIndex != PlateIndex)
                                            continue;

                                        if (AnalysisMode == AnalysisMode.Target && currentGraphData.DyeName != TargetName)
                                            continue;

                                        // Skips wells with no analysis data or well type, wells
                                        // that are not selected, and dyes or well-type
                                        // abbreviations in the plate's filters.
                                        if (currentGraphData.AnalysisWellData == null || currentGraphData.AnalysisWellData.WellType == null || currentGraphData.AnalysisWellData.IsSelected == false)
                                        {
                                            continue;
                                        }

                                        if (m_analysisScreenModel.FilterModel.DyeFilter[currentGraphData.PlateIndex].Contains(currentGraphData.DyeName))
                                            continue;

                                        if (m_analysisScreenModel.FilterModel.WellTypeFilter[currentGraphData.PlateIndex].Contains(currentGraphData.AnalysisWellData.WellType.Abbreviation))
                                            continue;

                                        // The highlighted well is kept aside and added after the
                                        // plate's other wells, so it lands after them in the list.
                                        if (currentGraphData.IsHighlighted)
                                        {
                                            highlightedGraphData = currentGraphData;
                                        }
                                        else
                                        {
                                            if (!disableDifferencePlot)
                                            {
                                                PopulateDataSeries(currentGraphData, ref dataSeriesList, ref dyeReplicateIndexes, ref dyeReplicateIndex);
                                            }
                                        }
                                    }

                                }
                                if (highlightedGraphData != null)
                                {
                                    PopulateDataSeries(highlightedGraphData, ref dataSeriesList, ref dyeReplicateIndexes, ref dyeReplicateIndex);
                                }
                            }
                        }
                    }
                }

                // The full list is replaced at the end of every pass.
                m_fullDataSeriesList = dataSeriesList;
            }

            // Post-processing runs only after the last queued request and while not disposing.
            if ((m_populateGraphQueue.Count == 0) && !m_isDiposing)
            {
                m_dataSeriesList = dataSeriesList;
                // IDs are numbered per plate before the selection and highlight code uses them.
                UpdateDataSeriesID(m_dataSeriesList);

                //Update the VMCurrentChartSetting.LegendList
                var screenSettings = (m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.GetApplicationData("AmpPlots") as TextReportScreenSettings);

                // A saved selection narrows the list, except for off-screen plots, which keep
                // every series.
                if (screenSettings != null && !IsOffscreenPlot)
                {
                    SetGraphDataVisibility(screenSettings.SelectedResultData); // This update the VMCurrentChartSetting's legendlist.
                }
                else
                {
                    m_dataSeriesList = dataSeriesList;
                }

                // The legends and the shown copy are refreshed from the current list.
                UpdateVMCurrentChartSettingLegendList(m_dataSeriesList);

                RaisePropertyChanged(() => DataSeriesList);

                ShowChartMessage();

                if (MeltCurveSettingData != null && !ShowDifferencePlots)
                {
                    // The first completed rebuild after initialization, a term change or a
                    // normalization change re-applies the min peak height; later rebuilds only
                    // refresh its range and marker.
                    if (m_isChangeFluorescenceTerm || m_isInitialize || m_changeNormalization)
                    {
                        ShowValueLabels = MeltCurveSettingData.IsMinPeakHeightEnabled;
                        // On first load with min peak height off, both result thresholds are set
                        // to zero.
                        if (!ShowValueLabels && m_isInitialize)
                        {
                            m_meltCurveAnalysisResult.MeltingProductTemperatureThreshold = 0;
                            m_meltCurveAnalysisResult.MeltingProductTemperatureThresholdMinusRN = 0;
                        }
                        else if (ShowValueLabels)
                        {
                            // After a normalization change, the threshold is recomputed from the
                            // new data instead of being taken from the setting. This return skips
                            // the flag resets below.
                            if (m_changeNormalization)
                            {
                                m_changeNormalization = false;
                                ReSetMinPeakHeightControlValues();
                                return;
                            }

                            bool isResetMinPeakHeight = false;
                            // Otherwise the stored value for the active term is used. A NaN value,
                            // or any other term, recomputes it from the data, which also publishes
                            // the range and redraws the marker.
                            if (this.FluorescenceTerm == AnalysisTerm.MinusR && !double.IsNaN(MeltCurveSettingData.MinPeakHeight))
                                this.MinProductNumber = MeltCurveSettingData.MinPeakHeight;
                            else if (this.FluorescenceTerm == AnalysisTerm.MinusRn && !double.IsNaN(MeltCurveSettingData.MinPeakHeightMinusRn))
                                this.MinProductNumber = MeltCurveSettingData.MinPeakHeightMinusRn;
                            else
                            {
                                isResetMinPeakHeight = true;
                                ReSetMinPeakHeightControlValues();
                            }

                            if (!isResetMinPeakHeight)
                            {
                                SetMinPeakHeight();

                                PopulateValueLabels();
                            }
                        }

                        this.m_isChangeFluorescenceTerm = false;
                        m_isInitialize = false;
                    }                    
                    else
                    {
                        SetMinPeakHeight();

                        PopulateValueLabels();
                    }
                }
            }
        }

        /// <summary>
        /// This is to handle the event when the HRMCalibrationData is changed.
        /// </summary>
        /// <param name="sender">Current Object.</param>
        /// <param name="e">The empty event object.</param>
        private void HRMManualCallDataChanged(object sender, EventArgs e)
        {
            // Runs only when UpdateHRMManualCallData is set: it invokes that action and marks this
            // Key's "AnalysisSettings" undo/redo manager as changed.
            if (this.UpdateHRMManualCallData != null)
            {
                this.UpdateHRMManualCallData();

                if (m_experimentService != null)
                {
                    m_experimentService.GetUndoRedoManager(Key, "AnalysisSettings").IsChanged = true;
                }
            }
        }

        #endregion
    }
}
