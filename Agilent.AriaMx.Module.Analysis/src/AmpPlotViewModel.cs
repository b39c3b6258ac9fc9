using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Windows.Threading;
using System.Windows.Media;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.ModelNew.Generic.Plate;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.Module.Analysis.Events;
using Agilent.AriaMx.Model.Analysis.QuickstartAnalysis;
using Agilent.AriaMx.Module.Analysis.Models;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.Math;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// MEF exports this view model as non-shared, so every import gets its own instance with its
    /// own series lists, markers and aggregator subscriptions.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AmpPlotViewModel : MultiExperimentsPlotsControlViewModel, ICleanable
    {
        #region Private Fields
        /// <summary>
        /// Starts linear. Only GraphTypeYAxisScaleChangedEvent changes it, through
        /// YAxisScaleChanged, and CreateExportData reads it to mark the export as logarithmic.
        /// </summary>
        private YAxisScaleType m_yAxisMode = YAxisScaleType.Linear;
        private ChartSetting m_vmCurrentChartSetting = null;
        private AnalysisTerm m_fluorescenceTerm;

        /// <summary>
        /// These four fields and m_highlightedSeriesPlateIndex act as scratch space.
        /// CheckForExistance fills them from one series, and SetGraphDataVisibility and
        /// UpdateMouseOverWellIndex compare against them or publish them. The -1 values remain
        /// until the first series has been examined.
        /// </summary>
        private string m_target = string.Empty;
        private string m_well = string.Empty;
        private int m_replicate = -1;
        private int m_wellIndex = -1;
        /// <summary>
        /// Set only by CleanUp. PopulateGraph checks it first, so an event that fires during or
        /// after teardown cannot rebuild series on a view model being discarded.
        /// </summary>
        private bool m_isDiposing;

        /// <summary>
        /// Captured from the multi-plate model in InitializeCurrentScreen. PopulateDataSeries,
        /// PopulateValueLabels and ResetThresholdSetting read its filter and term settings, so it
        /// is null until the screen has been initialized.
        /// </summary>
        private AnalysisScreenModel multiplateAnalysisModel;
        /// <summary>
        /// The series currently previewed from a highlighted result-table row.
        /// UpdateHighlightedGraphData sets and clears it, and skips it when it turns off every
        /// other highlight.
        /// </summary>
        private DataSeriesInfo m_mouseOverSeriesList;

        /// <summary>
        /// Initialised to the default maximum, but PopulateGraph zeroes the field directly and
        /// PopulateValueLabels then sets MaxYValue to the largest threshold marker value.
        /// </summary>
        private double m_maxYValue = DEFAULT_MAX_Y_AXIS_VALUE;
        private const int DEFAULT_MAX_Y_AXIS_VALUE = 65535;

        private string m_XAxisTitle;
        private string m_YAxisTitle;
        /// <summary>
        /// Plate index of the last series passed to CheckForExistance. UpdateHighlightedGraphData
        /// only previews a series when the requested row's plate equals this value.
        /// </summary>
        private int m_highlightedSeriesPlateIndex;
        private string m_chartMessage = string.Empty;
        private string m_xAxisMajorValueFormat;
        private string m_yAxisMajorValueFormat;
        private double m_maxXValue;
        private double m_minXValue;
        private double m_minYValue;
        /// <summary>
        /// Set by CheckInvalidYAxisValue and read by ShowChartMessage. Either flag being true
        /// produces the invalid-data message.
        /// </summary>
        private bool m_isMinYNanValue = false;
        private bool m_isMaxYcNanValue = false;
        /// <summary>
        /// Holds the criteria's ReplicatesCollectivelyToIndividually value, captured just before
        /// InitializeCurrentScreen resets it. It is passed to every CreateNewLegend call during
        /// that first graph build.
        /// </summary>
        private bool m_isReplicatesCollectivelyToIndividually = false;
        /// <summary>
        /// True only while PopulateGraph runs from AnalysisResult_AnalysisResultChanged. New
        /// legends are created with this flag so they can react to a fresh analysis result.
        /// </summary>
        private bool m_isAnalysisResultChanged = false;
        private PlotLocationInfo m_plotWindowLocation = null;

        private ObservableCollection<MarkerData> m_markers;
        private IList<DataSeriesInfo> m_dataSeriesList;
        private IList<LegendListInfo> m_legendList;
        /// <summary>
        /// Every series produced by the last PopulateGraph. DataSeriesList may point to this same
        /// list or to a filtered subset built by SetGraphDataVisibility.
        /// </summary>
        private IList<DataSeriesInfo> m_fullDataSeriesList;
        private IList<PlotLocationInfo> m_plotLocationInfo = new List<PlotLocationInfo>();
        /// <summary>
        /// Shared buffer for the series Details and Label texts. Each use sets Length to 0 first,
        /// so text from one series never leaks into the next.
        /// </summary>
        private StringBuilder m_stringBuilder = new StringBuilder();
        private bool m_isMarkerEditable;
        private ThresholdControlSettings m_thresholdSettings;
        private AmpPlotMeltCurveHelper m_AmpPlotMeltCurveHelper;

        /// <summary>
        /// Each token is stored by InitializeAggregateEvents and handed back to the matching event
        /// in UnsubscribeEventAggregatorEvents, which then nulls it.
        /// </summary>
        private SubscriptionToken m_graphTypeYAxisScaleChangedToken;
        private SubscriptionToken m_resetGraphToken;
        private SubscriptionToken m_resultDataSelectionChangedToken;
        private SubscriptionToken m_generateImageEventToken;
        private SubscriptionToken m_getPlotImageEventToken;
        private SubscriptionToken m_plotLocationInfoEventToken;
        private SubscriptionToken m_updateAnalysisSettingToken;
        private SubscriptionToken m_synchronizeThresholdControlSettingsEventToken;
        private SubscriptionToken m_updateExperimentsByColorEventToken;
        private SubscriptionToken m_updateDyeColorEventToken;
        private SubscriptionToken m_highlightedResultTableRowDataChangedEventToken;
        private SubscriptionToken m_updateTargetColorEventToken;

        //Method name for logging
        private const string POPULATE_DATA_SERIES = "PopulateDataSeries()";
        /// <summary>
        /// Method names used as the prefix of LogErrorMessage entries.
        /// </summary>
        private const string UPDATE_LEGEND_FOR_ALL_DYE_COLOR = "UpdateLegendForAllDyeColor()";
        private const string RESET_THRESHOLD_SETTING = "ResetThresholdSetting()";
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor MEF calls. LegendList starts as an empty list so UpdateLegend can add to it.
        /// GetPlotsExportData is pointed at CreateExportData, and CleanUp drops that delegate
        /// again.
        /// </summary>
        [ImportingConstructor]
        public AmpPlotViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container, IPowerPoint powerpoint)
            : base(eventAggregator, service, container)
        {
            //PowerPoint Service is a singleton class with-non-default constructor. So must passed the created instance
            //through the container or constructor only.
            PowerPointService = powerpoint;

            //legend list
            LegendList = new List<LegendListInfo>();
            GetPlotsExportData = (pageType) => CreateExportData(pageType);
        }

        /// <summary>
        /// Keyed constructor for manual creation. The experiment is fetched from the container by
        /// key, and the `as` cast leaves MultiPlateRunScreenSetModel null when the stored
        /// experiment is of another type.
        /// </summary>
        public AmpPlotViewModel(string key, IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container, IPowerPoint powerpoint)
            : this(eventAggregator, service, container, powerpoint)
        {
            base.Key = key;
            MultiPlateRunScreenSetModel = container.GetExperiment(key) as MultiPlateRunScreenSetModel;
        }
        #endregion

        #region Binding Properties
        public string XAxisTitle
        {
            get
            {
                return m_XAxisTitle;
            }
            set
            {
                if (m_XAxisTitle == value) return;
                m_XAxisTitle = value;
                this.RaisePropertyChanged(() => XAxisTitle);
            }
        }

        public string YAxisTitle
        {
            get
            {
                return m_YAxisTitle;
            }
            set
            {
                if (m_YAxisTitle == value) return;
                m_YAxisTitle = value;
                this.RaisePropertyChanged(() => YAxisTitle);
            }
        }

        /// <summary>
        /// Lower clamp for threshold markers. MarkerData_PropertyChanged raises any dragged marker
        /// below this back to 0.
        /// </summary>
        public double YAxisMinValue
        {
            get { return 0; }
        }

        /// <summary>
        /// Upper clamp for threshold markers. MarkerData_PropertyChanged lowers any value above
        /// 65565 to 65565. It is a separate constant from DEFAULT_MAX_Y_AXIS_VALUE.
        /// </summary>
        public double YAxisMaxValue
        {
            get { return 65565; }
        }

        public AmplificationPlotsScreenHelper AmpPlotScreenHelper { get; set; }

        /// <summary>
        /// Created in InitializeCurrentScreen for this plate. Its setter raises no change
        /// notification, so bindings only see it through other properties or the
        /// UpdateThresholdControlSettingsEvent that Initialize publishes.
        /// </summary>
        public ThresholdControlSettings ThresholdSettings
        {
            get { return m_thresholdSettings; }
            private set
            {
                if (m_thresholdSettings == value)
                    return;
                m_thresholdSettings = value;
            }
        }

        public ChartSetting VMCurrentChartSetting
        {
            get
            {
                return m_vmCurrentChartSetting;
            }
            set
            {
                if (m_vmCurrentChartSetting == value) return;
                m_vmCurrentChartSetting = value;
                // Precondition: the new value and PlateRunScreenSetModel must be non-null because
                // both are dereferenced here. Under the VerifiQC protocol the settings lock
                // follows the inverse of IsMarkerEditable; under any other protocol this setter
                // always unlocks them.
                m_vmCurrentChartSetting.IsAnalysisSettingLocked = PlateRunScreenSetModel.CurrentProtocolType == ProtocolType.VerifiQC ? !IsMarkerEditable : false;
                this.RaisePropertyChanged(() => VMCurrentChartSetting);
            }
        }

        public AnalysisTerm FluorescenceTerm
        {
            get
            {
                return m_fluorescenceTerm;
            }
            set
            {
                if (m_fluorescenceTerm == value) return;
                m_fluorescenceTerm = value;
                // Keeps the Y axis title in step with the term, as "<localized Fluorescence>
                // (<term description>)". Because of the early return, setting the same term again
                // leaves the title untouched.
                YAxisTitle = string.Format("{0} ({1})", LocalizationManager.GetLocalizedString("Fluorescence"), AnalysisTermSettings.TermsDescription[FluorescenceTerm]);
            }
        }

        /// <summary>
        /// PopulateValueLabels replaces this collection as a whole instead of editing it in place,
        /// so the binding receives a new instance each time markers are rebuilt.
        /// </summary>
        public ObservableCollection<MarkerData> ThresholdMarkers
        {
            get
            {
                return m_markers;
            }
            private set
            {
                if (m_markers == value)
                    return;
                m_markers = value;
                this.RaisePropertyChanged(() => ThresholdMarkers);
            }
        }

        /// <summary>
        /// No change notification. The value only feeds legend creation during the first
        /// PopulateGraph after InitializeCurrentScreen, which sets it back to false at the end.
        /// </summary>
        public bool IsReplicatesCollectivelyToIndividually
        {
            get
            {
                return m_isReplicatesCollectivelyToIndividually;
            }
            set
            {
                if (m_isReplicatesCollectivelyToIndividually != value)
                {
                    m_isReplicatesCollectivelyToIndividually = value;
                }
            }
        }


        /// <summary>
        /// Written by the PlotLocationDataChangedEvent handler with the window geometry of this
        /// amplification plot. The same object is then stored in the chart setting.
        /// </summary>
        public PlotLocationInfo PlotWindowLocation
        {
            get
            {
                return m_plotWindowLocation;
            }
            set
            {
                if (m_plotWindowLocation == value)
                    return;
                m_plotWindowLocation = value;
                this.RaisePropertyChanged(() => PlotWindowLocation);
            }
        }

        /// <summary>
        /// Notification fires only when the list reference changes. UpdateHighlightedGraphData adds
        /// and removes items in place, which raises nothing, so it reports those edits through
        /// AddRemoveDataSeriesAction instead.
        /// </summary>
        public IList<DataSeriesInfo> DataSeriesList
        {
            get { return m_dataSeriesList; }
            set
            {
                if (m_dataSeriesList == value)
                    return;
                m_dataSeriesList = value;
                this.RaisePropertyChanged(() => DataSeriesList);
            }
        }

        /// <summary>
        /// No notification: this is the master list that SetGraphDataVisibility and
        /// UpdateHighlightedGraphData search, not something bound directly.
        /// </summary>
        public IList<DataSeriesInfo> FullDataSeriesList
        {
            get { return m_fullDataSeriesList; }
            set
            {
                if (m_fullDataSeriesList == value)
                    return;
                m_fullDataSeriesList = value;
            }
        }

        public double MaxXValue
        {
            get { return m_maxXValue; }
            set
            {
                if (m_maxXValue == value) return;
                m_maxXValue = value;
                this.RaisePropertyChanged(() => MaxXValue);
            }
        }

        public double MinXValue
        {
            get { return m_minXValue; }
            set
            {
                if (m_minXValue == value) return;
                m_minXValue = value;
                this.RaisePropertyChanged(() => MinXValue);
            }
        }

        public double MinYValue
        {
            get { return m_minYValue; }
            set
            {
                if (m_minYValue == value) return;
                m_minYValue = value;
                this.RaisePropertyChanged(() => MinYValue);
            }
        }

        public double MaxYValue
        {
            get { return m_maxYValue; }
            set
            {
                if (m_maxYValue == value) return;
                m_maxYValue = value;
                this.RaisePropertyChanged(() => MaxYValue);
            }
        }
        [Import]
        private IPowerPoint PowerPointService { get; set; }

        /// <summary>
        /// Command: ExportToPowerPointCommand, the chart menu's Export to PowerPoint.
        /// </summary>
        public System.Windows.Input.ICommand ExportToPowerPointCommand
        {
            // A new RelayCommand is created on every read. Each one exports the current chart as
            // an image through the injected PowerPointService.
            get { return new RelayCommand(p => ExportToPowerPoint(PowerPointService, TemplateOption.Image)); }
        }

        /// <summary>
        /// Numeric format of X axis labels. The code shown never assigns it, so it keeps whatever
        /// the view or base class sets.
        /// </summary>
        public string XAxisMajorValueFormat
        {
            get { return m_xAxisMajorValueFormat; }
            set
            {
                if (m_xAxisMajorValueFormat == value) return;
                m_xAxisMajorValueFormat = value;
                this.RaisePropertyChanged(() => XAxisMajorValueFormat);
            }
        }

        /// <summary>
        /// Chosen in PopulateGraph by fluorescence term: Rn uses "0.00######" (at least two
        /// decimals), and R, dR and dRn use "0.######" (up to six, with trailing zeros dropped).
        /// </summary>
        public string YAxisMajorValueFormat
        {
            get { return m_yAxisMajorValueFormat; }
            set
            {
                if (m_yAxisMajorValueFormat == value) return;
                m_yAxisMajorValueFormat = value;
                this.RaisePropertyChanged(() => YAxisMajorValueFormat);
            }
        }

        /// <summary>
        /// Supplied by the view. Its first argument is true when the GenerateImageEvent handler
        /// calls it and false when a View3D plot image is requested; the second names the
        /// requesting module.
        /// </summary>
        public Action<bool, ResultsModule> SendImage { get; set; }

        /// <summary>
        /// View callback for in-place edits of DataSeriesList. The arguments are add-or-remove, the
        /// series, and its index in DataSeriesList, which IList.IndexOf returns as -1 once the
        /// series has already been removed.
        /// </summary>
        public Action<bool, DataSeriesInfo, int> AddRemoveDataSeriesAction { get; set; }

        /// <summary>
        /// Invoked without a null check by both threshold event handlers, so the view must assign
        /// it before threshold values or selections can change.
        /// </summary>
        public Action DispatcherResetZoomAction { get; set; }

        /// <summary>
        /// True only when the whole chain down to the raw data plot setup exists and the selected
        /// element type is Segment. CalculateXAxis needs this before taking the segment's cycle
        /// count.
        /// </summary>
        public bool IsAmpSegmentDataMarkerSelected
        {
            get
            {
                return m_plateRunScreenSetModel != null
                    && m_plateRunScreenSetModel.ThermalProfileSetupScreenModel != null
                    && m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.RawDataPlotsSetupModel != null
                    && m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.RawDataPlotsSetupModel.RawDataSegmentElementType == SegmentElement.Segment;
            }
        }

        /// <summary>
        /// Set to true before the rebuilds started by the reset, term-change and result-change
        /// events. UnsubscribeEvents clears it.
        /// </summary>
        public bool IsResetZoom { get; set; }

        /// <summary>
        /// While true, PopulateValueLabels leaves the markers alone, so a rebuild cannot swap out
        /// the marker being edited.
        /// </summary>
        public bool IsMarkerChanging { get; set; }

        /// <summary>
        /// Raised to true only for the moment a plot location is written into the chart setting, so
        /// anything watching that setting can tell the write comes from this handler.
        /// </summary>
        public bool IsEditLocationData { get; set; }

        /// <summary>
        /// Exposes the 65535 default for binding, separately from the live MaxYValue.
        /// </summary>
        public int YAxisDefaultMaximum
        {
            get { return DEFAULT_MAX_Y_AXIS_VALUE; }
        }

        public YAxisScaleType YAxisMode
        {
            get { return m_yAxisMode; }
            set
            {
                if (m_yAxisMode == value) return;
                m_yAxisMode = value;
                this.RaisePropertyChanged(() => YAxisMode);
            }
        }

        public IList<LegendListInfo> LegendList
        {
            get
            {
                return m_legendList;
            }
            set
            {
                if (m_legendList == value)
                    return;
                m_legendList = value;
                this.RaisePropertyChanged(() => LegendList);
            }
        }

        public IList<PlotLocationInfo> PlotLocationInfoList
        {
            get { return m_plotLocationInfo; }
            set
            {
                if (m_plotLocationInfo == value)
                    return;
                m_plotLocationInfo = value;
                this.RaisePropertyChanged(() => PlotLocationInfoList);
            }
        }

        /// <summary>
        /// Setting a new text publishes PlotErrorMessageDataChangedEvent with this view's plate,
        /// mode and target, and HasError is true for any non-empty text. ShowChartMessage first
        /// sets an empty string, so an unchanged error is published twice: once cleared and once
        /// again set.
        /// </summary>
        public string ChartMessage
        {
            get
            {
                return m_chartMessage;
            }
            set
            {
                if (m_chartMessage == value)
                    return;
                m_chartMessage = value;
                this.RaisePropertyChanged(() => ChartMessage);
                //Create new PlatePlotsErrorMessageData() base on current data
                PlotsErrorMessageData plotsErrorMessageData = new PlotsErrorMessageData()
                {
                    PlateIndex = PlateIndex,
                    AnalysisMode = AnalysisMode,
                    TargetName = TargetName,
                    HasError = ChartMessage != string.Empty,
                    ErrorMessage = ChartMessage,
                    PlotType = Plots.AmpPlots
                };
                if (EventAggregator != null)
                {
                    EventAggregator.GetEvent<PlotErrorMessageDataChangedEvent>().
                        Publish(
                           new KeyValuePair<string, PlotsErrorMessageData>(Key, plotsErrorMessageData));
                }
            }
        }
        [Import]
        public IExcel ExcelService { get; set; }

        /// <summary>
        /// Initialize sets this to false for VerifiQC runs and true otherwise.
        /// UpdateAnalysisSettingStatusEvent later sets it to the opposite of the lock state.
        /// </summary>
        public bool IsMarkerEditable
        {
            get
            {
                return m_isMarkerEditable;
            }
            set
            {
                if (m_isMarkerEditable == value)
                    return;
                m_isMarkerEditable = value;
                this.RaisePropertyChanged(() => IsMarkerEditable);
            }
        }

        /// <summary>
        /// True while the legend list or the visible series are being rebuilt, so the view can
        /// ignore the intermediate changes.
        /// </summary>
        public bool IsUpdatingData { get; set; }

        /// <summary>
        /// Created anew in each Initialize with this view's plate index and target. PopulateGraph's
        /// legend update needs it, so it must exist before InitializeCurrentScreen runs.
        /// </summary>
        public AmpPlotMeltCurveHelper AmpPlotMeltCurveHelper
        {
            get { return m_AmpPlotMeltCurveHelper; }
            set { m_AmpPlotMeltCurveHelper = value; }
        }

        /// <summary>
        /// Recomputed on every read from the chart setting, model, thresholds and mode.
        /// CheckInvalidYAxisValue reads it once before its loop and again for each series.
        /// </summary>
        public bool IsNoiseCutoffOn
        {
            get
            {
                return NoiseCutoffHelper.CheckLogNoiseCutoffOn(VMCurrentChartSetting, base.MultiPlateRunScreenSetModel, ThresholdSettings, AnalysisMode, Plots.AmpPlots);
            }
        }

        /// <summary>
        /// Writes "AmpPlotViewModel.cs - &lt;method&gt;: &lt;message&gt;" to the temporary log.
        /// </summary>
        private void LogErrorMessage(string errorLogMessage, string errorMethodName)
        {
            Logger.LogToTemp(string.Format("AmpPlotViewModel.cs - {0}: {1}", errorMethodName, errorLogMessage));
        }
        #endregion

        /// <summary>
        /// Returns an empty string when the criteria chain is missing. Experiment mode fills a
        /// template with the baseline cycle range, sigma multiplier, Manual or Adaptive baseline
        /// mode (Manual when baseline data was changed), smoothing on or off, and the crosstalk
        /// text. The other modes omit the baseline mode and crosstalk.
        /// </summary>
        public string GetAnalysisText()
        {
            string analysisText = string.Empty;
            if (PlateRunScreenSetModel == null || PlateRunScreenSetModel.AnalysisScreenModel == null || PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria == null)
            {
                return analysisText;
            }

            IAnalysisCriteria crit = PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria;
            if (AnalysisMode == Agilent.AriaMx.Configuration.AnalysisMode.Experiment)
            {
                analysisText = string.Format(LocalizationManager.GetLocalizedString("AmpAnalysisSettingText_ExperimentMode"),
                    crit.BackgroundThresholdStartCycle,
                    crit.BackgroundThresholdEndCycle,
                    Environment.NewLine,
                    crit.SigmaMultiplier,
                    (crit.IsBaselineCorrectionDataChanged) ? LocalizationManager.Manual : LocalizationManager.Adaptive,
                    (crit.UseSmoothing) ? LocalizationManager.On : LocalizationManager.Off,
                    Environment.NewLine,
                    GetCrosstalkAnalysisText());
            }
            else
            {
                analysisText = string.Format(LocalizationManager.GetLocalizedString("AmpAnalysisSettingText_Other"),
                    crit.BackgroundThresholdStartCycle,
                    crit.BackgroundThresholdEndCycle,
                    Environment.NewLine,
                    crit.SigmaMultiplier,
                    (crit.UseSmoothing == true) ? LocalizationManager.On : LocalizationManager.Off);
            }

            return analysisText;
        }

        /// <summary>
        /// Flattens the crosstalk dictionary into groups such as "A: B=0.5, C=1.2", with three
        /// spaces between groups. Zero coefficients and groups left empty are dropped. For example,
        /// {A:{B:0.5, C:0}, D:{E:0}} gives "A: B=0.5", and a result with nothing left gives "-".
        /// </summary>
        private string GetCrosstalkAnalysisText()
        {
            var crosstalkCorrectionInforDictionary = m_multiPlateRunScreenSetModel[PlateIndex]
                .AnalysisScreenModel.AnalysisCriteria.CrosstalkCorrectionData.CrosstalkCorrectionInfoDictionary;
            var resultTextBuilder = new StringBuilder();
            var subItemResultTextBuilder = new StringBuilder();

            if (crosstalkCorrectionInforDictionary.Count != 0)
            {
                foreach (var item in crosstalkCorrectionInforDictionary)
                {
                    subItemResultTextBuilder.Clear();
                    foreach (var subitem in item.Value)
                    {
                        if (subitem.Value != 0.0)
                        {
                            if (subItemResultTextBuilder.Length != 0)
                            {
                                subItemResultTextBuilder.Append(", ");
                            }
                            subItemResultTextBuilder.Append(string.Format("{0}={1}", subitem.Key, subitem.Value));
                        }
                    }
                    if (subItemResultTextBuilder.Length != 0)
                    {
                        if (resultTextBuilder.Length != 0)
                        {
                            resultTextBuilder.Append("   ");
                        }
                        resultTextBuilder.Append(string.Format("{0}: {1}", item.Key, subItemResultTextBuilder.ToString()));
                    }

                }
            }
            return resultTextBuilder.Length <= 0 ? "-" : resultTextBuilder.ToString();
        }

        /// <summary>
        /// Detaches this view's plate add and remove handlers from the model it currently holds,
        /// after the base class has done its own preparation.
        /// </summary>
        protected override void PreUpdateForNewMultiPlateRunScreenSetModel()
        {
            base.PreUpdateForNewMultiPlateRunScreenSetModel();

            if (m_multiPlateRunScreenSetModel != null)
            {
                m_multiPlateRunScreenSetModel.PlateRemoved -=
                    MultiPlateRunScreenSetModel_PlateRemoved;
                m_multiPlateRunScreenSetModel.PlateAdded -=
                    MultiPlateRunScreenSetModel_PlateRemoved;
            }
        }

        /// <summary>
        /// UnsubscribeEvents drops the threshold settings, markers and helper built for the
        /// previous model before this view attaches its plate handlers to the current one.
        /// </summary>
        protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
            base.PostUpdateForNewMultiPlateRunScreenSetModel();
            UnsubscribeEvents();

            if (m_multiPlateRunScreenSetModel != null)
            {
                m_multiPlateRunScreenSetModel.PlateRemoved += MultiPlateRunScreenSetModel_PlateRemoved;
                // Adding a plate is routed to the same handler as removing one, so either change
                // tears down this view's state until the next Refresh.
                m_multiPlateRunScreenSetModel.PlateAdded += MultiPlateRunScreenSetModel_PlateRemoved;
            }
        }

        /// <summary>
        /// Tears down the old subscriptions and series first, then rebuilds everything through
        /// Refresh.
        /// </summary>
        protected override void RefreshAfterConvertExperiment()
        {
            UnsubscribeEvents();

            Refresh();
        }

        /// <summary>
        /// Every subscription runs on the UI thread and passes true for
        /// keepSubscriberReferenceAlive, so the aggregator holds strong references.
        /// UnsubscribeEventAggregatorEvents must therefore run to release this instance.
        /// </summary>
        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();

            if (m_eventAggregator == null)
                return;

            // Handled only for this experiment key and this plate. The tuple holds the plate index
            // and the requested scale type.
            m_graphTypeYAxisScaleChangedToken = m_eventAggregator.GetEvent<GraphTypeYAxisScaleChangedEvent>()
                .Subscribe((e) => { YAxisScaleChanged(e.Value.Item2); },
                            ThreadOption.UIThread,
                            true,
                            (e) => { return e.Key == this.Key && PlateIndex == e.Value.Item1; });

            // A reset rebuilds every series and flags the view to reset its zoom.
            m_resetGraphToken = m_eventAggregator.GetEvent<ResetGraphEvent>()
                .Subscribe(
                           (e) =>
                           {
                               IsResetZoom = true;
                               PopulateGraph();
                           },
                           ThreadOption.UIThread,
                           true,
                           (e) => e.Key == this.Key
                           );

            // Reacts only to selection changes made while the amplification plot is active,
            // replacing the shown series with those matching the selected result rows.
            m_resultDataSelectionChangedToken = m_eventAggregator.GetEvent<ResultDataSelectionChangedEvent>()
                .Subscribe(
                           (e) =>
                           {
                               SetGraphDataVisibility(e.Value.SelectedResultDataList);
                           },
                           ThreadOption.UIThread,
                           true,
                           (e) => e.Key == this.Key && e.Value.ActivePlots == Plots.AmpPlots
                           );

            // Used for report generation. The event must name this key, the amplification plot
            // type and this instance's ResultDataKey, so among several plots only the matching one
            // sends its image.
            m_generateImageEventToken = m_eventAggregator.GetEvent<GenerateImageEvent>()
                .Subscribe(
                           (e) =>
                           {
                               if (SendImage != null)
                               {
                                   SendImage(true, ResultsModule.ReportGeneration);
                               }
                           },
                             ThreadOption.UIThread,
                             true,
                             (e) => e.Key == this.Key && e.PlotType == Plots.AmpPlots && e.PlotKey == ResultDataKey
                           );

            // Only View3D page requests are answered. Any other page type is ignored even when the
            // key matches.
            m_getPlotImageEventToken = m_eventAggregator.GetEvent<GetPlotImageEvent>()
                .Subscribe(
                           p =>
                           {
                               var keyValuePair = p.Value.Value;
                               if (keyValuePair == PageType.View3D)
                               {
                                   if (SendImage != null)
                                   {
                                       SendImage(false, p.Value.Key);
                                   }
                               }
                           },
                           ThreadOption.UIThread,
                           true,
                           (p) => p.Key == this.Key
                           );

            // No filter predicate is given, so the key test is done inside. With multiple
            // experiments the key is this plate's index as text (plate 2 matches "2"); otherwise
            // it is the experiment key.
            m_plotLocationInfoEventToken = m_eventAggregator.GetEvent<PlotLocationDataChangedEvent>()
                .Subscribe(
                           p =>
                           {
                               if (IsMultipleExperimentsType)
                               {
                                   if (p.Key != PlateIndex.ToString()) return;
                               }
                               else
                               if (p.Key != this.Key)
                               {
                                   return;
                               }
                               if (VMCurrentChartSetting == null)
                                   return;

                               // A location for the amplification plot copies the full geometry
                               // and marks it as having data. A message for any other plot type
                               // copies only the arrange mode, so every plot keeps the same
                               // arrangement.
                               if (p.Value.child.PlotType == Plots.AmpPlots)
                               {
                                   PlotLocationInfo plotInfo = new PlotLocationInfo();
                                   plotInfo.Tag = p.Value.child.PlotType;
                                   plotInfo.ArrangeMode = p.Value.ArrangeMode;
                                   plotInfo.IsChanged = p.Value.child.IsChanged;
                                   plotInfo.IsVisible = p.Value.child.IsVisible;
                                   plotInfo.IsMaximized = p.Value.child.IsMaximized;
                                   plotInfo.IsSelected = p.Value.child.IsSelected;
                                   plotInfo.Height = p.Value.child.Height;
                                   plotInfo.Width = p.Value.child.Width;
                                   plotInfo.Top = p.Value.child.Top;
                                   plotInfo.Left = p.Value.child.Left;
                                   plotInfo.HasData = true;

                                   PlotWindowLocation = plotInfo;
                                   IsEditLocationData = true;
                                   VMCurrentChartSetting.PlotLocationSetting = PlotWindowLocation;
                                   IsEditLocationData = false;
                               }
                               else
                               {
                                   IsEditLocationData = true;
                                   // Requires the chart setting to already hold a
                                   // PlotLocationSetting, because only its ArrangeMode is written
                                   // here.
                                   VMCurrentChartSetting.PlotLocationSetting.ArrangeMode = p.Value.ArrangeMode;
                                   IsEditLocationData = false;
                               }
                           },
                           ThreadOption.UIThread,
                           true
                           );

            // The payload is the lock state: true locks the analysis settings and makes the
            // markers read-only.
            m_updateAnalysisSettingToken = m_eventAggregator.GetEvent<UpdateAnalysisSettingStatusEvent>()
                .Subscribe(
                           (e) =>
                           {
                               IsMarkerEditable = !(e.Value);
                               if (VMCurrentChartSetting != null)
                               {
                                   VMCurrentChartSetting.IsAnalysisSettingLocked = e.Value;
                               }
                           },
                           ThreadOption.UIThread,
                           true,
                           (e) => e.Key == this.Key
                           );

            // Copies threshold values that another plate has changed. Messages from this plate are
            // ignored. Each enabled incoming entry overwrites only the first local entry that has
            // the same target and term, is enabled, and is not NaN.
            m_synchronizeThresholdControlSettingsEventToken =
                m_eventAggregator.GetEvent<SynchronizeThresholdControlSettingsEvent>()
                .Subscribe(
                           (e) =>
                           {
                               if (PlateIndex == e.Value.Item1) return;

                               var enabledThresholdFluorescenceData =
                                   e.Value.Item2.ThresholdFluorescenceData.Where(item => item.Enabled);

                               foreach (var item in enabledThresholdFluorescenceData)
                               {
                                   if (ThresholdSettings != null)
                                   {
                                       foreach (var threshold in ThresholdSettings.ThresholdFluorescenceData)
                                       {
                                           if (item.Target == threshold.Target
                                               && item.RType == threshold.RType
                                               && threshold.Enabled == true
                                               && !Double.IsNaN(threshold.ThresholdValue))
                                           {
                                               threshold.ThresholdValue = item.ThresholdValue;
                                               break;
                                           }
                                       }
                                   }
                               }
                           },
                           ThreadOption.UIThread,
                           true,
                           (e) => e.Key == this.Key
                           );

            // Switches per-experiment trace colors on or off, stores the trace colors, and
            // rebuilds so the legends pick them up.
            m_updateExperimentsByColorEventToken = m_eventAggregator.GetEvent<UpdateExperimentsByColorEvent>()
                .Subscribe(
                          e =>
                          {
                              ApplySameColorAcrossExperiment = e.Value.Item2.IsEnabled;

                              MultiExperimentsTracesData = e.Value.Item2.TracesData;

                              PopulateGraph();
                          },
                           ThreadOption.UIThread,
                           true,
                           (e) => e.Key == this.Key && e.Value.Item1 == Plots.AmpPlots
                           );

            // Recolors the matching threshold marker first. When plots are colored by dye, legend
            // colors are refreshed too, but in Target mode only for this view's own target.
            m_updateDyeColorEventToken = m_eventAggregator.GetEvent<UpdateDyeColorEvent>()
                .Subscribe(
                          e =>
                          {
                              UpdateThresholdFluorescenceColor(e.Value);
                              if (VMCurrentChartSetting != null && VMCurrentChartSetting.PlotColorsBy == PlotColorsBy.Dye)
                              {
                                  if (AnalysisMode != AnalysisMode.Target || TargetName == e.Value)
                                  {
                                      AmpPlotMeltCurveHelper.UpdateLegendColorForAllDye(MultiPlateRunScreenSetModel, AnalysisMode,
                                          VMCurrentChartSetting, e.Value, ApplySameColorAcrossExperiment);
                                  }
                              }
                          },
                           ThreadOption.UIThread,
                           true,
                           (e) => e.Key == this.Key
                           );

            // The payload pairs the highlighted row list with the highlight state.
            m_highlightedResultTableRowDataChangedEventToken = m_eventAggregator.GetEvent<HighlightedResultTableRowDataChangedEvent>()
                .Subscribe(
                          e =>
                          {
                              UpdateHighlightedGraphData(e.Value.Item1, e.Value.Item2);
                          },
                           ThreadOption.UIThread,
                           true,
                           (e) => e.Key == Key
                           );

            // Rebuilds the markers for any target color change. Legend colors are refreshed only
            // when coloring by dye and only for this plate's message.
            m_updateTargetColorEventToken = m_eventAggregator.GetEvent<UpdateTargetColorEvent>()
                .Subscribe(
                          e =>
                          {
                              PopulateValueLabels();

                              if (VMCurrentChartSetting != null && VMCurrentChartSetting.PlotColorsBy == PlotColorsBy.Dye)
                              {
                                  if (e.Value.Item1 == PlateIndex)
                                      AmpPlotMeltCurveHelper.UpdateLegendColorForAllDye(MultiPlateRunScreenSetModel, AnalysisMode,
                                          VMCurrentChartSetting, e.Value.Item2, ApplySameColorAcrossExperiment);
                              }
                          },
                           ThreadOption.UIThread,
                           true,
                           (e) => e.Key == this.Key
                           );
        }

        /// <summary>
        /// Precondition: the threshold analysis result must be a ThresholdAnalysisResult, because
        /// the cast throws otherwise. The new value is computed for this plate, term and target; if
        /// ThresholdSettings has no entry for that target and term, the computed value is discarded
        /// and nothing is marked changed.
        /// </summary>
        public void RecalculateThresholdFluorescenceData(string targetName)
        {
            ThresholdAnalysisResult tar =
                (ThresholdAnalysisResult)
                    (MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[
                        AnalysisResultType.ThresholdAnalysisResult]);

            AnalysisTerm fluoTerm =
                MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.FluorescenceTerm;

            double newFluo =
                tar.RecalculateThresholdFluorescence(
                    MultiPlateRunScreenSetModel[PlateIndex],
                    fluoTerm, targetName
                    );

            IEnumerable<ThresholdFluorescenceControlData> thresholdFluorescenceControlDataList
                 = ThresholdSettings.ThresholdFluorescenceData.Where(p => p.Target == targetName && p.RType == fluoTerm);

            if (thresholdFluorescenceControlDataList != null
                && thresholdFluorescenceControlDataList.Count() > 0)
            {
                // Only the first threshold entry for the target and term receives the recalculated value.
                ThresholdFluorescenceControlData data = thresholdFluorescenceControlDataList.ElementAt(0);
                // Marking the PlateSetup undo manager as changed makes the recalculated threshold
                // count as an unsaved edit of the experiment.
                data.ThresholdValue = newFluo;

                // update threshold data visibility for enabled target only
                ThresholdSettings.UpdateThresholdDataVisibility();

                m_experimentService.GetUndoRedoManager(Key, "PlateSetup").IsChanged = true;
            }
        }

        /// <summary>
        /// Recalculates every threshold entry for the current fluorescence term. It returns false,
        /// and logs the reason, when the settings or term settings are missing or when any
        /// recalculation throws; otherwise it returns true.
        /// </summary>
        public bool ResetThresholdSetting()
        {
            try
            {
                if (ThresholdSettings == null || ThresholdSettings.ThresholdFluorescenceData == null)
                {
                    LogErrorMessage("ThresholdSettings.ThresholdFluorescenceData cannot be null.", RESET_THRESHOLD_SETTING);
                    return false;
                }

                if (multiplateAnalysisModel == null || multiplateAnalysisModel.TermSettings == null)
                {
                    LogErrorMessage("multiplateAnalysisModel.TermSettings cannot be null.", RESET_THRESHOLD_SETTING);
                    return false;
                }

                List<ThresholdFluorescenceControlData> thresholdFluorescenceControlDataList = null;

                // ToList takes a snapshot, so changes that the recalculations make to
                // ThresholdSettings cannot disturb the loop. A target listed twice is recalculated
                // twice.
                thresholdFluorescenceControlDataList
                    = ThresholdSettings.ThresholdFluorescenceData.Where(p => p.RType == multiplateAnalysisModel.TermSettings.FluorescenceTerm).ToList<ThresholdFluorescenceControlData>();

                foreach (ThresholdFluorescenceControlData thresholdFluorescenceControlData in thresholdFluorescenceControlDataList)
                {
                    RecalculateThresholdFluorescenceData(thresholdFluorescenceControlData.Target);
                }

                return true;
            }
            catch (Exception ex)
            {
                LogErrorMessage(ex.ToString(), RESET_THRESHOLD_SETTING);
                return false;
            }
        }

        /// <summary>
        /// Each subscription is released at most once: nulling the token turns a second call into a
        /// no-op for that event.
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();
            if (m_eventAggregator == null)
                return;

            if (m_graphTypeYAxisScaleChangedToken != null)
            {
                m_eventAggregator.GetEvent<GraphTypeYAxisScaleChangedEvent>().Unsubscribe(m_graphTypeYAxisScaleChangedToken);
                m_graphTypeYAxisScaleChangedToken = null;
            }

            if (m_resetGraphToken != null)
            {
                m_eventAggregator.GetEvent<ResetGraphEvent>().Unsubscribe(m_resetGraphToken);
                m_resetGraphToken = null;
            }
            if (m_resultDataSelectionChangedToken != null)
            {
                m_eventAggregator.GetEvent<ResultDataSelectionChangedEvent>().Unsubscribe(m_resultDataSelectionChangedToken);
                m_resultDataSelectionChangedToken = null;
            }
            if (m_generateImageEventToken != null)
            {
                m_eventAggregator.GetEvent<GenerateImageEvent>().Unsubscribe(m_generateImageEventToken);
                m_generateImageEventToken = null;
            }
            if (m_updateAnalysisSettingToken != null)
            {
                m_eventAggregator.GetEvent<UpdateAnalysisSettingStatusEvent>().Unsubscribe(m_updateAnalysisSettingToken);
                m_updateAnalysisSettingToken = null;
            }
            if (m_getPlotImageEventToken != null)
            {
                m_eventAggregator.GetEvent<GetPlotImageEvent>().Unsubscribe(m_getPlotImageEventToken);
                m_getPlotImageEventToken = null;
            }

            if (m_plotLocationInfoEventToken != null)
            {
                m_eventAggregator.GetEvent<PlotLocationDataChangedEvent>().Unsubscribe(m_plotLocationInfoEventToken);
                m_plotLocationInfoEventToken = null;
            }

            if (m_synchronizeThresholdControlSettingsEventToken != null)
            {
                m_eventAggregator.GetEvent<SynchronizeThresholdControlSettingsEvent>().Unsubscribe(m_synchronizeThresholdControlSettingsEventToken);
                m_synchronizeThresholdControlSettingsEventToken = null;
            }

            if (m_updateExperimentsByColorEventToken != null)
            {
                m_eventAggregator.GetEvent<UpdateExperimentsByColorEvent>().Unsubscribe(m_updateExperimentsByColorEventToken);
                m_updateExperimentsByColorEventToken = null;
            }

            if (m_updateDyeColorEventToken != null)
            {
                m_eventAggregator.GetEvent<UpdateDyeColorEvent>().Unsubscribe(m_updateDyeColorEventToken);
                m_updateDyeColorEventToken = null;
            }

            if (m_highlightedResultTableRowDataChangedEventToken != null)
            {
                m_eventAggregator.GetEvent<HighlightedResultTableRowDataChangedEvent>().Unsubscribe(m_highlightedResultTableRowDataChangedEventToken);
                m_highlightedResultTableRowDataChangedEventToken = null;
            }

            if (m_updateTargetColorEventToken != null)
            {
                m_eventAggregator.GetEvent<UpdateTargetColorEvent>().Unsubscribe(m_updateTargetColorEventToken);
                m_updateTargetColorEventToken = null;
            }
        }

        /// <summary>
        /// Releases everything that InitializeCurrentScreen attached. ThresholdSettings and
        /// ThresholdMarkers keep their references, so a repeated call repeats the detaches, which
        /// .NET ignores for delegates that are not attached.
        /// </summary>
        private void UnsubscribeEvents()
        {
            if (ThresholdSettings != null)
            {
                ThresholdSettings.SettingsChanged -= ThresholdSettings_SettingsChanged;
                ThresholdSettings.ThresholdFluorescenceValueSet -= ThresholdSettings_ThresholdFluorescenceValueSet;
                ThresholdSettings.ThresholdFluorescenceSelectionChanged -= ThresholdSettings_ThresholdFluorescenceSelectionChanged;
                ThresholdSettings.CleanUp();
            }
            if (ThresholdMarkers != null && ThresholdMarkers.Count > 0)
            {
                for (int i = 0; i < ThresholdMarkers.Count; i++)
                {
                    ThresholdMarkers[i].PropertyChanged -= MarkerData_PropertyChanged;
                }
            }

            if (m_multiPlateRunScreenSetModel != null)
            {
                if (m_multiPlateRunScreenSetModel.AnalysisModel != null)
                {
                    if (m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel != null)
                        m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.FilterChanged -= FilterModel_OnFilterChange;

                    if (base.MultiPlateRunScreenSetModel.AnalysisModel.TermSettings != null)
                        base.MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.PropertyChanged -= TermSettings_PropertyChanged;
                }

                m_multiPlateRunScreenSetModel.PlateRemoved -=
                    MultiPlateRunScreenSetModel_PlateRemoved;
                m_multiPlateRunScreenSetModel.PlateAdded -=
                    MultiPlateRunScreenSetModel_PlateRemoved;
            }

            if (AmpPlotScreenHelper != null)
            {
                // unsubscribe helper events
                if (AmpPlotScreenHelper.AnalysisResult != null)
                {
                    AmpPlotScreenHelper.AnalysisResult.AnalysisResultChanged -= AnalysisResult_AnalysisResultChanged;
                }

                // cleanup helper
                AmpPlotScreenHelper.CleanUp();
                // With the helper gone, PopulateGraph builds nothing until InitializeCurrentScreen
                // creates a new one.
                AmpPlotScreenHelper = null;
            }

            //clear data
            if (DataSeriesList != null)
            {
                // After a plain PopulateGraph, DataSeriesList and m_fullDataSeriesList reference
                // the same list, so this Clear empties both and the second Clear finds nothing
                // left.
                DataSeriesList.Clear();
            }
            if (m_fullDataSeriesList != null)
            {
                m_fullDataSeriesList.Clear();
            }

            // Leaves no pending zoom reset for the next build.
            IsResetZoom = false;
        }

        /// <summary>
        /// Order matters: the helper must exist before InitializeCurrentScreen's PopulateGraph
        /// reaches the legend code, and ThresholdSettings must exist before it is published to the
        /// threshold panel.
        /// </summary>
        private void Initialize()
        {
            AmpPlotMeltCurveHelper = new AmpPlotMeltCurveHelper(PlateIndex, TargetName);
            InitializeCurrentScreen();

            if (!IsMultipleExperimentsType)
            {
                if (m_eventAggregator != null)
                {
                    m_eventAggregator.GetEvent<UpdateThresholdControlSettingsEvent>().
                             Publish(
                                new KeyValuePair<string, Tuple<int, ThresholdControlSettings>>(this.Key, Tuple.Create<int, ThresholdControlSettings>(PlateIndex, ThresholdSettings)));
                }
            }
            else if (IsMultipleExperimentsType)
            {
                // With multiple experiments, only the selected view (or the only plate of a
                // single-plate model) publishes, so one set of threshold controls is shown.
                if (this.IsSelected || MultiPlateRunScreenSetModel.PlateCount == 1)
                {
                    if (m_eventAggregator != null)
                    {
                        m_eventAggregator.GetEvent<UpdateThresholdControlSettingsEvent>().
                             Publish(
                                new KeyValuePair<string, Tuple<int, ThresholdControlSettings>>(this.Key, Tuple.Create<int, ThresholdControlSettings>(PlateIndex, ThresholdSettings)));
                    }
                }
            }

            if (m_multiPlateRunScreenSetModel != null)
            {
                if (!IsMultipleExperimentsType)
                {
                    // Saved result-row selections are applied only in single-experiment mode.
                    LoadScreenSettings();
                }
                // VerifiQC runs start with markers locked. Every other protocol starts editable.
                this.IsMarkerEditable = !(PlateRunScreenSetModel.CurrentProtocolType == ProtocolType.VerifiQC);
            }
        }

        // ACTUAL INITIALIZATION CODE.
        private void InitializeCurrentScreen()
        {
            // Without a model there is no plate to draw, and every later step dereferences this
            // model.
            if (m_multiPlateRunScreenSetModel == null) return;

            // threshold control
            ThresholdSettings = new ThresholdControlSettings(PlateIndex, m_multiPlateRunScreenSetModel);
            ThresholdSettings.SettingsChanged += ThresholdSettings_SettingsChanged;
            ThresholdSettings.ThresholdFluorescenceValueSet += ThresholdSettings_ThresholdFluorescenceValueSet;
            ThresholdSettings.ThresholdFluorescenceSelectionChanged += ThresholdSettings_ThresholdFluorescenceSelectionChanged;
            //Initialize Amp Plot screen helper.
            AmpPlotScreenHelper = new AmplificationPlotsScreenHelper(m_multiPlateRunScreenSetModel, PlateIndex);

            //Analysis settings changes, like dye filter, replicates etc
            multiplateAnalysisModel = m_multiPlateRunScreenSetModel.AnalysisModel;

            // The criteria's ReplicatesCollectivelyToIndividually flag is copied and then reset in
            // the model, so only this first build sees it, through
            // IsReplicatesCollectivelyToIndividually.
            if (AmpPlotScreenHelper != null && AmpPlotScreenHelper.AnalysisResult != null)
            {
                AmpPlotScreenHelper.AnalysisResult.AnalysisResultChanged += AnalysisResult_AnalysisResultChanged;
                IsReplicatesCollectivelyToIndividually = m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria.ReplicatesCollectivelyToIndividually;
                m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria.ReplicatesCollectivelyToIndividually = false;
            }
            if (base.MultiPlateRunScreenSetModel != null && base.MultiPlateRunScreenSetModel.AnalysisModel != null)
            {
                if (base.MultiPlateRunScreenSetModel.AnalysisModel.FilterModel != null)
                    base.MultiPlateRunScreenSetModel.AnalysisModel.FilterModel.FilterChanged += FilterModel_OnFilterChange;

                if (base.MultiPlateRunScreenSetModel.AnalysisModel.TermSettings != null)
                    base.MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.PropertyChanged += TermSettings_PropertyChanged;
            }
            // Requires AnalysisModel and TermSettings to be non-null, even though the hooks above
            // check for null.
            FluorescenceTerm = base.MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.FluorescenceTerm;

            //Populate amplification plot list view
            PopulatePlotsListView();

            XAxisTitle = LocalizationManager.GetLocalizedString("Cycles");
            // Repeated on purpose: when the term did not change, the FluorescenceTerm setter
            // returned early and did not rebuild the title.
            YAxisTitle = string.Format("{0} ({1})", LocalizationManager.GetLocalizedString("Fluorescence"), AnalysisTermSettings.TermsDescription[FluorescenceTerm]);

            PopulateGraph();

            // The captured flag applies to the legends created by the PopulateGraph above and to
            // nothing later.
            IsReplicatesCollectivelyToIndividually = false;
        }

        /// <summary>
        /// Populates Graph row data, based on visible rows in PlatePlotsListView
        /// </summary>
        public void PopulateGraph()
        {
            // Once CleanUp has started, the graph is never rebuilt.
            if (m_isDiposing) return;

            IThresholdCycleDataPresenter highlightedThresholdCycleDataPresenter = null;
            // The field is written directly, without notification. PopulateValueLabels later
            // raises MaxYValue to the largest marker.
            m_maxYValue = 0;

            if (AmpPlotScreenHelper != null && AmpPlotScreenHelper.AnalysisResult != null)
            {
                WellAnalysisResultDataCollection allWellAnalysisResult = null;

                // Presentation data is regenerated on every build, so GraphData reflects the
                // latest analysis and filter state.
                AmpPlotScreenHelper.AmpPlotsData.GeneratePresentationData();

                // Selects the result set and Y label format for the term. A term not listed leaves
                // allWellAnalysisResult null, and the method returns without touching the existing
                // series.
                switch (FluorescenceTerm)
                {
                    case AnalysisTerm.R:
                        allWellAnalysisResult = AmpPlotScreenHelper.AnalysisResult.RValues;
                        YAxisMajorValueFormat = "0.######";
                        break;
                    case AnalysisTerm.Rn:
                        allWellAnalysisResult = AmpPlotScreenHelper.AnalysisResult.RnValues;
                        YAxisMajorValueFormat = "0.00######";
                        break;
                    case AnalysisTerm.dR:
                        allWellAnalysisResult = AmpPlotScreenHelper.AnalysisResult.DRValues;
                        YAxisMajorValueFormat = "0.######";
                        break;
                    case AnalysisTerm.dRn:
                        allWellAnalysisResult = AmpPlotScreenHelper.AnalysisResult.DRnValues;
                        YAxisMajorValueFormat = "0.######";
                        break;

                }
                if (allWellAnalysisResult == null) return;

                AnalysisScreenModel analysisScreenModel = m_multiPlateRunScreenSetModel.AnalysisModel;
                if (analysisScreenModel == null || analysisScreenModel.FilterModel == null) return;

                // With replicates in use, one curve stands for each replicate group rather than
                // for each well.
                bool treatCollectively = AmpPlotScreenHelper.AnalysisSettings.AnalysisCriteria.UseReplicates;

                IList<DataSeriesInfo> dataSeriesList = new List<DataSeriesInfo>();
                //counter to keep track of colors receivingers
                int colorCounter = 0;
                // Keys of the form "plate:replicate:dye". For example, wells A1 and A2 in
                // replicate 3 for one dye on plate 0 both produce "0:3:<dye>", so only A1's curve
                // is added.
                List<string> replicatesPrinted = new List<string>();

                // The inner loop only finds the plate whose index equals the presenter's, and
                // filtered plates are skipped. In Experiment mode, presenters from other plates
                // are dropped.
                for (var colPosition = 0; colPosition < AmpPlotScreenHelper.AmpPlotsData.GraphData.Count; colPosition++)
                {
                    IThresholdCycleDataPresenter thresholdCycleDataPresenter = AmpPlotScreenHelper.AmpPlotsData.GraphData[colPosition];
                    for (int index = 0; index <= m_multiPlateRunScreenSetModel.PlateCount - 1; index++)
                    {
                        if (thresholdCycleDataPresenter.PlateIndex == index)
                        {
                            PlateSetupScreenModel plateSetupScreenModel = m_multiPlateRunScreenSetModel[index].PlateSetupScreenModel;

                            if (plateSetupScreenModel == null || plateSetupScreenModel.ShallowPlateSelection == null) continue;

                            //DONT' add graphdata if corresponding plate is excluded by filtermodel
                            if (m_multiPlateRunScreenSetModel.IsPlateFiltered(index)) continue;

                            if (AnalysisMode == AnalysisMode.Experiment && index != PlateIndex) continue;

                            if (AnalysisMode == AnalysisMode.Target && thresholdCycleDataPresenter.PlateIndex != index)
                            {
                                continue;
                            }

                            if (m_multiPlateRunScreenSetModel.IsPlateFiltered(thresholdCycleDataPresenter.PlateIndex)) continue;

                            // A highlighted presenter is held back and appended after the loop, so
                            // its series comes last in the list. If several are highlighted, only
                            // the last one found is kept.
                            if (thresholdCycleDataPresenter.IsHighlighted)
                            {
                                highlightedThresholdCycleDataPresenter = thresholdCycleDataPresenter;
                            }
                            else
                            {
                                IDataDoubleVector rawLocalData = null;
                                if (allWellAnalysisResult[index, thresholdCycleDataPresenter.WellIndex, thresholdCycleDataPresenter.DyeIndex] != null)
                                {
                                    rawLocalData = allWellAnalysisResult[index, thresholdCycleDataPresenter.WellIndex, thresholdCycleDataPresenter.DyeIndex].Data;
                                }

                                // Target mode only shows curves whose dye equals this view's
                                // target.
                                if (AnalysisMode == AnalysisMode.Target && thresholdCycleDataPresenter.DyeName != TargetName)
                                {
                                    continue;
                                }

                                if (thresholdCycleDataPresenter.AnalysisWellData.WellType != null)
                                {
                                    // A well index beyond the plate's element count ends the inner
                                    // plate loop for this presenter only. The outer loop carries
                                    // on with the next presenter.
                                    if (thresholdCycleDataPresenter.WellIndex <= plateSetupScreenModel.ShallowPlateSelection.ElementCount)
                                        PopulateDataSeries(treatCollectively, thresholdCycleDataPresenter, ref replicatesPrinted, ref colorCounter, rawLocalData, ref dataSeriesList);
                                    else break;
                                }
                            }
                        }
                    }
                }

                //After loop all thresholdCycleDataPresenter object, add a highlighted DataSeriesInfo to DataSeriesList
                if (highlightedThresholdCycleDataPresenter != null)
                {
                    IDataDoubleVector rawLocalData = null;
                    if (allWellAnalysisResult[highlightedThresholdCycleDataPresenter.PlateIndex, highlightedThresholdCycleDataPresenter.WellIndex, highlightedThresholdCycleDataPresenter.DyeIndex] != null)
                    {
                        rawLocalData = allWellAnalysisResult[highlightedThresholdCycleDataPresenter.PlateIndex, highlightedThresholdCycleDataPresenter.WellIndex, highlightedThresholdCycleDataPresenter.DyeIndex].Data;
                    }
                    // The held-back highlighted curve goes through the same target and well-range
                    // checks as the others before it is appended.
                    if (AnalysisMode != AnalysisMode.Target || highlightedThresholdCycleDataPresenter.DyeName == TargetName)
                    {
                        if (highlightedThresholdCycleDataPresenter.AnalysisWellData.WellType != null
                            && highlightedThresholdCycleDataPresenter.WellIndex <= m_multiPlateRunScreenSetModel[highlightedThresholdCycleDataPresenter.PlateIndex].PlateSetupScreenModel.ShallowPlateSelection.ElementCount)
                            PopulateDataSeries(treatCollectively, highlightedThresholdCycleDataPresenter, ref replicatesPrinted, ref colorCounter, rawLocalData, ref dataSeriesList);
                    }
                }

                //Store all loaded series data
                m_fullDataSeriesList = dataSeriesList;

                // Order matters: the markers set MaxYValue, and the legend update copies legend
                // colors onto the series before DataSeriesList is bound. CheckInvalidYAxisValue
                // must run before ShowChartMessage, which reads its flags.
                PopulateValueLabels();
                CalculateXAxis();

                // update chart setting and legend list
                UpdateVMCurrentChartSettingLegendList(dataSeriesList);

                // Show All data series for now

                DataSeriesList = dataSeriesList;

                // Assigns IDs within each plate. The result table refers to series by these IDs
                // together with the plate index.
                UpdateDataSeriesID(DataSeriesList);

                //Check invalid Y-Values
                CheckInvalidYAxisValue();

                ShowChartMessage();

                // REF SETTING
                if (IsOffscreenPlot == false)
                {
                    // For on-screen plots, the row selection saved under "AmpPlots" is reapplied,
                    // which can replace DataSeriesList with a filtered list.
                    TextReportScreenSettings appData =
                        m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.GetApplicationData(
                            "AmpPlots") as TextReportScreenSettings;
                    if (appData != null)
                    {
                        SetGraphDataVisibility(appData.SelectedResultData);
                    }
                }
            }
        }

        /// <summary>
        /// Numbers the series from 0 and restarts the count whenever the plate differs from the
        /// previous series. Plates [0,0,1,1,1] get IDs [0,1,0,1,2]. The loop bound uses
        /// DataSeriesList while the items come from the argument, so both must be the same list, as
        /// in PopulateGraph.
        /// </summary>
        private void UpdateDataSeriesID(IList<DataSeriesInfo> dataSeriesList)
        {
            int colorCounter = 0;
            for (int i = 0; i < DataSeriesList.Count; i++)
            {
                if (i > 0)
                {
                    if (dataSeriesList[i].PlateIndex == dataSeriesList[i - 1].PlateIndex)
                    {
                        dataSeriesList[i].ID = colorCounter;
                        colorCounter++;
                        continue;
                    }
                }
                colorCounter = 0;

                dataSeriesList[i].ID = colorCounter;
                colorCounter++;
            }
        }

        /// <summary>
        /// A curve is added only when the well is selected in plate setup, its analysis data is
        /// selected, and neither its dye nor its well-type abbreviation is filtered out for that
        /// plate. A null or empty data vector adds nothing.
        /// </summary>
        private void PopulateDataSeries(bool treatCollectively, IThresholdCycleDataPresenter graphData,
            ref List<string> replicatesPrinted, ref int colorCounter, IDataDoubleVector data,
            ref IList<DataSeriesInfo> dataSeriesCollection)
        {
            if (m_multiPlateRunScreenSetModel[graphData.PlateIndex].PlateSetupScreenModel.ShallowPlateSelection[graphData.WellIndex]
                && graphData.AnalysisWellData.IsSelected
                && !multiplateAnalysisModel.FilterModel.DyeFilter[graphData.PlateIndex].Contains(graphData.DyeName)
                && !multiplateAnalysisModel.FilterModel.WellTypeFilter[graphData.PlateIndex].Contains(
                                     graphData.AnalysisWellData.WellType.Abbreviation))
            {
                // check if data should be treated collectively.
                if (treatCollectively && graphData.AnalysisWellData.Replicate != -1)
                {
                    // Replicate -1 means the well has no replicate group, so such wells never go
                    // through this deduplication.
                    string plateRepDyeText = string.Format("{0}:{1}:{2}", graphData.PlateIndex, graphData.AnalysisWellData.Replicate, graphData.DyeName);
                    if (replicatesPrinted.Contains(plateRepDyeText)) return;
                    replicatesPrinted.Add(plateRepDyeText);
                }

                if (data != null && data.Data.Count > 0)
                {
                    int colorIndex1;

                    if (graphData.AnalysisWellData.Replicate != -1)
                    {
                        // Replicates share a fixed palette slot chosen from the replicate number.
                        // Replicate 1 takes slot 0, and replicate 10 takes (10-1)%8 = 1.
                        colorIndex1 = ((graphData.AnalysisWellData.Replicate - 1) % 8);
                    }
                    else
                    {
                        // Wells without replicates take slots in order of appearance from the
                        // shared counter, so the ninth such curve wraps back to slot 0.
                        colorIndex1 = (colorCounter % 8);
                        colorCounter++;
                    }

                    // Tag packs "well,replicate,dye,wellIndex,dyeIndex" into one string, while
                    // SeriesInfo keeps the same identity as fields. The legend code matches series
                    // to legends on SeriesInfo.
                    var dataSeriesItem = new DataSeriesInfo
                    {
                        PlateIndex = graphData.PlateIndex,
                        DataSeriesThickness = ChartData.GetLineStrokeThickness(graphData.IsHighlighted),
                        Tag = string.Format("{0},{1},{2},{3},{4}",
                       graphData.AnalysisWellData.WellIdentifier,
                       graphData.AnalysisWellData.Replicate,
                       graphData.DyeName,
                       graphData.WellIndex,
                       graphData.DyeIndex),
                        SeriesInfo = new SeriesInfo
                        {
                            Well = graphData.AnalysisWellData.WellIdentifier,
                            Replicate = graphData.AnalysisWellData.Replicate,
                            Target = graphData.DyeName,
                            WellIndex = graphData.WellIndex,
                            DyeIndex = graphData.DyeIndex,
                            PlateIndex = graphData.PlateIndex,
                        },
                        WellType = graphData.AnalysisWellData.WellType,
                        WellIdentifier = graphData.AnalysisWellData.WellIdentifier,
                        DataSeriesColor = ShareResources.GetDefaultDataSeriesBrush(colorIndex1),
                        FluorescenceTerm = AnalysisTermSettings.TermsDescription[FluorescenceTerm]
                    };
                    // Baseline details only make sense for individual wells. Cycles are stored
                    // 0-based and shown 1-based, so StartCycle 2 and EndCycle 14 display as "(3,
                    // 15)".
                    if (!treatCollectively)
                    {
                        IAnalysisCriteriaBaselineCorrectionData baselineCorrectionData =
                            m_multiPlateRunScreenSetModel[graphData.PlateIndex].AnalysisScreenModel.AnalysisCriteria.
                            BaselineCorrectionData[graphData.WellIndex][graphData.DyeIndex];

                        m_stringBuilder.Length = 0;
                        m_stringBuilder.AppendFormat("{0}: ({1}, {2})",
                            LocalizationManager.GetLocalizedString("BaselineRange"),
                            (baselineCorrectionData.StartCycle + 1).ToString(),
                            (baselineCorrectionData.EndCycle + 1).ToString());

                        dataSeriesItem.Details = m_stringBuilder.ToString();
                    }

                    m_stringBuilder.Length = 0;

                    // When several experiments are shown together, the label starts with "<plate
                    // number from 1>. <plate name>" on its own line.
                    if (IsMultipleExperimentsType && AnalysisMode != AnalysisMode.Experiment)
                    {
                        m_stringBuilder.AppendFormat("{0}. {1}", graphData.PlateIndex + 1,
                            m_multiPlateRunScreenSetModel[graphData.PlateIndex].Name);
                        m_stringBuilder.AppendLine();
                    }

                    // A collective replicate label reads "Replicate 2, <dye>, <well type>". An
                    // individual well reads "A1, Replicate 2, <dye>, <well type>", or "A1, <dye>,
                    // <well type>" when it has no replicate.
                    if (treatCollectively && graphData.AnalysisWellData.Replicate != -1)
                    {
                        m_stringBuilder.AppendFormat("{0} {1}, ",
                            LocalizationManager.GetLocalizedString("Replicate"),
                            graphData.AnalysisWellData.Replicate.ToString());
                    }
                    else
                    {
                        string replicateInfo = graphData.AnalysisWellData.Replicate != -1 ?
                            string.Format("{0} {1}, ", LocalizationManager.GetLocalizedString("Replicate"), graphData.AnalysisWellData.Replicate)
                            : string.Empty;

                        m_stringBuilder.AppendFormat("{0}, {1}", graphData.AnalysisWellData.WellIdentifier, replicateInfo);
                    }

                    m_stringBuilder.AppendFormat("{0}, {1}", graphData.DyeName, graphData.AnalysisWellData.WellType);

                    dataSeriesItem.Label = m_stringBuilder.ToString();

                    // X values are cycle numbers starting at 1: a 40-point vector yields X =
                    // 1..40.
                    var count = data.Length;
                    var xSeriesList = new List<double>(count);
                    for (int i = 0; i < count; i++)
                    {
                        xSeriesList.Add(i + 1);
                    }
                    dataSeriesItem.XValues = xSeriesList;
                    dataSeriesItem.Values = data.Data.ToList();
                    // SeriesIndex records the series' position in the collection, and legends are
                    // later sorted by it.
                    dataSeriesItem.SeriesIndex = dataSeriesCollection.Count;
                    dataSeriesItem.IsVisible = true;
                    dataSeriesCollection.Add(dataSeriesItem);
                }
            }
        }

        /// <summary>
        /// Presentation data is generated only if none exists, then the list view is refreshed.
        /// Requires AmpPlotScreenHelper to be non-null.
        /// </summary>
        private void PopulatePlotsListView()
        {
            if (AmpPlotScreenHelper.AmpPlotsData != null)
            {
                if (AmpPlotScreenHelper.AmpPlotsData.GraphData.Count <= 0)
                {
                    AmpPlotScreenHelper.AmpPlotsData.GeneratePresentationData();
                }
                AmpPlotScreenHelper.CollectionView.Refresh();
            }
        }

        /// <summary>
        /// Skipped while a marker is being moved and for multi-experiment views outside Experiment
        /// mode. Otherwise it builds one horizontal marker per threshold entry of the current term
        /// that is enabled, selected, not dye-filtered and mapped to an optical path. MaxYValue
        /// becomes the largest marker value, or 0 when there are no markers.
        /// </summary>
        private void PopulateValueLabels()
        {
            if (IsMarkerChanging || (IsMultipleExperimentsType && AnalysisMode != AnalysisMode.Experiment))
            {
                return;
            }

            int pathId;
            double yMax = 0;
            if (ThresholdSettings != null && ThresholdSettings.ThresholdFluorescenceData != null)
            {
                List<MarkerData> tempMarkers = new List<MarkerData>();

                for (int i = 0; i < ThresholdSettings.ThresholdFluorescenceData.Count; i++)
                {
                    ThresholdFluorescenceControlData data = ThresholdSettings.ThresholdFluorescenceData[i];
                    if (data == null) continue;

                    if (data.RType == FluorescenceTerm && data.Enabled && data.IsSelected && !multiplateAnalysisModel.FilterModel.DyeFilter[PlateIndex].Contains(data.Target))
                    {
                        pathId = m_multiPlateRunScreenSetModel[PlateIndex].PlateSetupScreenModel.PlateProtocol.GetPathForAssignedDye(data.Target);
                        // A dye with no assigned optical path has no color, so it gets no marker.
                        if (pathId < 0)
                        {
                            continue;
                        }

                        var markerStroke =DyeNameToForegroundConverter.ConvertToBrush(
                            m_multiPlateRunScreenSetModel[PlateIndex].PlateSetupScreenModel.PlateProtocol
                               .AriaMxDyeConfiguration, data.Target,
                                m_multiPlateRunScreenSetModel[PlateIndex].PlateSetupScreenModel.PlateProtocol
                                    .DefaultOpticalPathList[pathId]);
                        var marker = new MarkerData
                        {
                            MarkerName = data.Target,
                            MarkerValue = data.ThresholdValue
                        };

                        if (yMax < marker.MarkerValue)
                        {
                            yMax = marker.MarkerValue;
                        }

                        // The brush may belong to another thread. Reading it must happen on its
                        // owner thread, hence the synchronous Invoke.
                        if (markerStroke.Dispatcher != null && !markerStroke.Dispatcher.CheckAccess())
                        {
                            // The thread that owns the DispatcherObject must access it.
                            markerStroke.Dispatcher.Invoke(DispatcherPriority.Normal,
                                (Action)(() =>
                                {
                                    marker.MarkerBrush = Convert.ToString(markerStroke);
                                }));
                        }
                        else
                        {
                            marker.MarkerBrush = Convert.ToString(markerStroke);
                        }
                        marker.IsHorizontal = true;
                        marker.IsLocked = data.IsLocked;
                        marker.PlotType = Plots.AmpPlots;

                        // Each marker is wired so that dragging it writes its value back into
                        // ThresholdSettings through MarkerData_PropertyChanged.
                        marker.PropertyChanged += MarkerData_PropertyChanged;

                        tempMarkers.Add(marker);
                    }
                }
                MaxYValue = yMax;

                // The old markers' handlers are detached before the collection is replaced, so
                // discarded markers stop writing values back.
                if (ThresholdMarkers != null && ThresholdMarkers.Count > 0)
                {
                    foreach (var marker in ThresholdMarkers)
                    {
                        marker.PropertyChanged -= MarkerData_PropertyChanged;
                    }
                }

                ThresholdMarkers = new ObservableCollection<MarkerData>(tempMarkers);
            }
        }

        /// <summary>
        /// YAxisMode always takes the new scale. The experiment is marked as changed only when the
        /// log state differs from the logarithmic flag of AxisSettings[1]; for example, Log
        /// requested while that axis is linear marks a change.
        /// </summary>
        private void YAxisScaleChanged(YAxisScaleType scaleType)
        {
            if (VMCurrentChartSetting == null)
                return;

            bool isLog = false;
            isLog = scaleType != YAxisScaleType.Linear;

            YAxisMode = scaleType;

            if (isLog == VMCurrentChartSetting.AxisSettings[1].IsLogarithmic)
                return;

            if (m_experimentService != null)
            {
                m_experimentService.GetUndoRedoManager(Key, "PlateSetup").IsChanged = true;
            }
        }

        /// <summary>
        /// Rebuilds DataSeriesList from the selected result rows. In Target mode only rows for this
        /// target count, and in Experiment mode only rows for this plate. The order follows the
        /// selected rows, then the full list. Each matched series is made visible and
        /// unhighlighted.
        /// </summary>
        private void SetGraphDataVisibility(List<SelectedResultData> selectedResults)
        {
            // Without a selection or built series there is nothing to match, and the shown series
            // stay as they are.
            if (selectedResults == null || m_fullDataSeriesList == null || m_fullDataSeriesList.Count < 1) return;
            IsUpdatingData = true;

            IList<DataSeriesInfo> filterList = new List<DataSeriesInfo>();

            for (int i = 0; i < selectedResults.Count; i++)
            {
                if (AnalysisMode == AnalysisMode.Target && selectedResults[i].Target != TargetName)
                {
                    continue;
                }
                if (AnalysisMode == AnalysisMode.Experiment && selectedResults[i].PlateIndex != PlateIndex)
                {
                    continue;
                }
                for (int j = 0; j < m_fullDataSeriesList.Count; j++)
                {
                    // CheckForExistance copies this series' plate, well index, target and
                    // replicate into fields, and the next condition compares the selected row
                    // against those fields.
                    CheckForExistance(m_fullDataSeriesList[j]);
                    if (selectedResults[i].PlateIndex == m_highlightedSeriesPlateIndex &&
                        selectedResults[i].WellIndex == m_wellIndex &&
                        selectedResults[i].Target == m_target &&
                        selectedResults[i].Replicate == m_replicate)
                    {
                        m_fullDataSeriesList[j].IsVisible = true;
                        m_fullDataSeriesList[j].IsHighlighted = false;
                        filterList.Add(m_fullDataSeriesList[j]);
                    }
                }
            }

            // update chart setting and legend list but only when needed
            if (DataSeriesList != filterList)
            {
                UpdateVMCurrentChartSettingLegendList(filterList);

                DataSeriesList = filterList;
            }

            IsUpdatingData = false;
        }

        /// <summary>
        /// Set DataSeriesInfo's IsHighlighted based on the highlighted result table rows
        /// </summary>
        /// <param name="selectedGraphData">Series IDs and selected result data of the highlighted result table rows</param>
        /// <param name="isHighlighted">Whether the rows are highlighted</param>
        private void UpdateHighlightedGraphData(List<Tuple<int, SelectedResultData>> selectedGraphData, bool isHighlighted)
        {
            // Only the first tuple of selectedGraphData is used, so the list must not be empty,
            // because FirstOrDefault on an empty list yields null and Item1 would throw.
            if (DataSeriesList == null || m_fullDataSeriesList == null || m_fullDataSeriesList.Count == 0) return;
            bool isFound = false;
            DataSeriesInfo highlightedItem = null;
            // get highlighted series
            if (m_fullDataSeriesList != null && m_fullDataSeriesList.Count > selectedGraphData.FirstOrDefault().Item1 && selectedGraphData.FirstOrDefault().Item1 >= 0)
            {
                int id = selectedGraphData.FirstOrDefault().Item1;
                int plateIndex = selectedGraphData.FirstOrDefault().Item2.PlateIndex;
                if (AnalysisMode == AnalysisMode.Target)
                {
                    // In Target mode every built series has this view's target, so comparing
                    // against the first series' target checks whether the row belongs to this view
                    // at all.
                    if (selectedGraphData.FirstOrDefault().Item2.Target.Equals(m_fullDataSeriesList.Select(x => x.SeriesInfo.Target).FirstOrDefault()))
                    {
                        highlightedItem =
                           m_fullDataSeriesList.FirstOrDefault(x => x.ID.Equals(id) && x.PlateIndex.Equals(plateIndex));
                    }
                }
                else
                {
                    highlightedItem =
                       m_fullDataSeriesList.Where(x => x.ID.Equals(id) && x.PlateIndex.Equals(plateIndex)).FirstOrDefault();
                }

            }
            // update existance
            if (highlightedItem != null) CheckForExistance(highlightedItem);

            // Item was highlighted on the result table
            if (highlightedItem != null)
            {
                // The series is already shown. Turning off the highlight of the current preview
                // removes it again if it was only added for preview (not visible). Turning the
                // highlight on makes the series the preview when the row's plate matches.
                if (DataSeriesList.Any(x => x.ID.Equals(selectedGraphData.FirstOrDefault().Item1) && x.PlateIndex.Equals(highlightedItem.PlateIndex)))
                {
                    highlightedItem.IsHighlighted = isHighlighted;
                    if (highlightedItem.IsHighlighted == false && highlightedItem == m_mouseOverSeriesList)
                    {
                        if (highlightedItem.IsVisible == false && DataSeriesList != null && DataSeriesList.Count > 0)
                        {
                            if (DataSeriesList.Contains(highlightedItem))
                                DataSeriesList.Remove(highlightedItem);
                        }
                        m_mouseOverSeriesList = null;
                        if (AddRemoveDataSeriesAction != null)
                        {
                            // After Remove, IndexOf returns -1, so the view receives -1 as the
                            // index of a removed series.
                            AddRemoveDataSeriesAction(false, highlightedItem, DataSeriesList.IndexOf(highlightedItem));
                        }
                    }
                    else if (highlightedItem.IsHighlighted)
                    {
                        int plateIndex = selectedGraphData.FirstOrDefault().Item2.PlateIndex;
                        if (plateIndex.Equals(m_highlightedSeriesPlateIndex))
                        {
                            highlightedItem.IsVisible = true;
                            m_mouseOverSeriesList = highlightedItem;

                            if (AddRemoveDataSeriesAction != null)
                            {
                                AddRemoveDataSeriesAction(true, highlightedItem, DataSeriesList.IndexOf(highlightedItem));
                            }
                        }
                    }

                    isFound = true;
                }
            }
            // The series is not shown: while highlighted it is added to DataSeriesList as a hidden
            // preview, and its ID is set to the row's ID.
            if (!isFound)
            {
                if (isHighlighted)
                {
                    m_mouseOverSeriesList = highlightedItem;
                    if (m_mouseOverSeriesList != null)
                    {
                        // Mouse was hovered over not selected data series
                        m_mouseOverSeriesList.IsVisible = false;
                        m_mouseOverSeriesList.IsHighlighted = isHighlighted;
                        CheckForExistance(m_mouseOverSeriesList);

                        // Add highlighted data series for preview
                        if (m_mouseOverSeriesList.IsHighlighted)
                        {
                            if (!DataSeriesList.Contains(m_mouseOverSeriesList))
                            {
                                int plateIndex = selectedGraphData.FirstOrDefault().Item2.PlateIndex;
                                if (plateIndex.Equals(m_highlightedSeriesPlateIndex))
                                {
                                    DataSeriesList.Add(m_mouseOverSeriesList);
                                    m_mouseOverSeriesList.ID = selectedGraphData.FirstOrDefault().Item1;
                                }
                            }
                        }

                        if (AddRemoveDataSeriesAction != null)
                        {
                            int plateIndex = selectedGraphData.FirstOrDefault().Item2.PlateIndex;
                            if (plateIndex.Equals(m_highlightedSeriesPlateIndex))
                            {
                                AddRemoveDataSeriesAction(true, m_mouseOverSeriesList, DataSeriesList.IndexOf(m_mouseOverSeriesList));
                            }

                        }
                    }

                }
            }

            // remove any other highlighted items, but don't touch the last highlighted, if it was mouse over preview
            var existingHighlightedItems = DataSeriesList.Where(x => x.IsHighlighted == true);
            if (existingHighlightedItems.Count() > 0)
            {
                foreach (var item in existingHighlightedItems)
                {
                    if (!item.Equals(m_mouseOverSeriesList))
                    {
                        item.IsHighlighted = false;

                        if (AddRemoveDataSeriesAction != null)
                        {
                            AddRemoveDataSeriesAction(false, item, DataSeriesList.IndexOf(item));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With a saved selection under "AmpPlots", that selection decides which series are shown.
        /// Without one, every presenter is made visible.
        /// </summary>
        public void LoadScreenSettings()
        {
            if (m_multiPlateRunScreenSetModel == null)
                return;
            string tabName = "AmpPlots";
            TextReportScreenSettings settingData =
          base.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.GetApplicationData(
           tabName) as TextReportScreenSettings;
            if (settingData != null && settingData.SelectedResultData != null && settingData.SelectedResultData.Count > 0)
            {
                SetGraphDataVisibility(settingData.SelectedResultData);
            }
            else
            {
                foreach (IThresholdCycleDataPresenter ampPlotData in AmpPlotScreenHelper.AmpPlotsData.GraphData)
                {
                    ampPlotData.Visible = true;
                }
            }
        }

        /// <summary>
        /// Update current mouse over index for existance in analysis screen
        /// </summary>
        /// <param name="isHighlighted"></param>
        /// <param name="seriesName"></param>
        public void UpdateMouseOverWellIndex(bool isHighlighted, string seriesName)
        {
            foreach (DataSeriesInfo item in DataSeriesList)
            {
                if (item.Label == seriesName)
                {
                    CheckForExistance(item);
                    SelectedResultData resultData = new SelectedResultData()
                    {
                        PlateIndex = m_highlightedSeriesPlateIndex,
                        Well = m_well,
                        Replicate = m_replicate,
                        Target = m_target,
                        WellIndex = m_wellIndex
                    };

                    HighlightedResultData hightlightedData = new HighlightedResultData()
                    {
                        IsHighlighted = isHighlighted,
                        ResultData = resultData,
                        CurrentPlot = Plots.AmpPlots
                    };

                    if (m_eventAggregator == null)
                        break;

                    m_eventAggregator.GetEvent<MouseOverGraphDataIndexChangeEvent>().
                        Publish(
                           new KeyValuePair<string, HighlightedResultData>(Key, hightlightedData));
                    break;
                }
            }
        }

        /// <summary>
        /// minY is the noise-cutoff margin when the cutoff is on, otherwise the smallest data
        /// value. maxY is the largest data value. The margin is 5% of the span: min 100 and max
        /// 1100 give 50. With no series, maxY stays NaN, so the max flag falls back to whether
        /// MaxYValue is NaN.
        /// </summary>
        private void CheckInvalidYAxisValue()
        {
            double minY = double.NaN;
            double maxY = double.NaN;
            double tailOff = 0;

            if (IsNoiseCutoffOn)
            {
                minY = NoiseCutoffHelper.GetMinThresLowerMargin(base.MultiPlateRunScreenSetModel, ThresholdSettings);
            }

            foreach (DataSeriesInfo item in DataSeriesList)
            {
                if (item.Values.Count < 1) continue;

                if (!IsNoiseCutoffOn)
                {
                    if (double.IsNaN(minY) || minY > item.Values.Min())
                        minY = item.Values.Min();
                }

                if (double.IsNaN(maxY) || maxY < item.Values.Max())
                    maxY = item.Values.Max();
            }

            tailOff = (maxY - minY) * 0.05;
            // Either flag being true makes ShowChartMessage report invalid amplification data.
            m_isMinYNanValue = double.IsNaN(minY - tailOff);
            m_isMaxYcNanValue = (maxY + tailOff) > MaxYValue ? double.IsNaN(maxY + tailOff) : double.IsNaN(MaxYValue);
        }

        /// <summary>
        /// The X axis always starts at cycle 1. When no segment is chosen, the maximum becomes 0.
        /// When segment markers are selected and the index is valid, it becomes that segment's
        /// requested cycle count (40 cycles gives 40); otherwise the current maximum is kept.
        /// </summary>
        private void CalculateXAxis()
        {
            MinXValue = 1;

            RawDataPlotsModel settings =
                 m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.RawDataPlotsSetupModel;

            IThermalProfileProtocolModel protocol =
                 m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol;

            int segmentIndex =
                m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.RawDataPlotsSetupModel.RawDataSegmentNumber;

            // No protocol OR no segment
            if (segmentIndex == -1 ||
                settings.RawDataSegmentElementNumber == -1)
            {
                MaxXValue = 0;
                return;
            }

            // value from drop down
            MaxXValue = IsAmpSegmentDataMarkerSelected && protocol.ElementCount > segmentIndex
                ? protocol[segmentIndex].NumberOfCyclesRequested : m_maxXValue;
        }

        /// <summary>
        /// Records the series' identity in the shared fields instead of checking anything. With
        /// replicates in use, a replicate series stores the three-dash placeholder as its well,
        /// because it stands for a group.
        /// </summary>
        private void CheckForExistance(DataSeriesInfo info)
        {
            SeriesInfo seriesInfo = info.SeriesInfo;
            if (base.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.UseReplicates)
            {
                m_well = seriesInfo.Replicate == -1 ? seriesInfo.Well : LocalizationManager.ThreeDash;
            }
            else
            {
                m_well = seriesInfo.Well;
            }

            m_highlightedSeriesPlateIndex = info.PlateIndex;
            m_target = seriesInfo.Target;
            m_replicate = seriesInfo.Replicate;
            m_wellIndex = seriesInfo.WellIndex;
        }

        /// <summary>
        /// Public entry point for a full rebuild through Initialize.
        /// </summary>
        public void Refresh()
        {
            Initialize();
        }

        /// <summary>
        /// The checks run in priority order and the first match wins. For example, an Rn term with
        /// no reference dye shows that message even if the series list is empty.
        /// </summary>
        private void ShowChartMessage()
        {
            ChartMessage = string.Empty;
            if (CheckWellSelectedInPlateSetup())
            {
                ChartMessage = LocalizationManager.GetLocalizedString("NoWellSelected");
                return;
            }
            if (FluorescenceTerm == AnalysisTerm.Rn || FluorescenceTerm == AnalysisTerm.dRn)
            {
                if (String.IsNullOrEmpty(m_multiPlateRunScreenSetModel[PlateIndex].PlateSetupScreenModel.PlateProtocol.ReferenceDye))
                {
                    ChartMessage = LocalizationManager.GetLocalizedString("NoReferenceDyeSpecified");
                    return;
                }
            }
            // A result that exists but reports no data shows the no-data message before any
            // well-type or target checks.
            if (AmpPlotScreenHelper.AnalysisResult != null && !AmpPlotScreenHelper.AnalysisResult.HasData)
            {
                ChartMessage = LocalizationManager.GetLocalizedString("NoAmplificationDataAvailable");
                return;
            }
            if (CheckDisplayWellPanelSelection())
            {
                ChartMessage = LocalizationManager.GetLocalizedString("NoWellTypeSelected");
                return;
            }
            if (CheckDisplayTargetPanelSelection())
            {
                ChartMessage = LocalizationManager.GetLocalizedString("NoWellDyesTargetsSelected");
                return;
            }
            if (DataSeriesList == null || DataSeriesList.Count == 0)
            {
                ChartMessage = LocalizationManager.GetLocalizedString("NoAmplificationDataAvailable");
                return;
            }
            if (DataSeriesList != null && DataSeriesList.Count != 0)
            {
                //Check invalid Y-Values
                if (m_isMinYNanValue || m_isMaxYcNanValue)
                {
                    ChartMessage = LocalizationManager.GetLocalizedString("InvalidAmplificationDataFound");
                    return;
                }
            }
            ChartMessage = string.Empty;
        }

        public void UpdateLegendList()
        {
            // update chart setting and legend list
            UpdateVMCurrentChartSettingLegendList(m_dataSeriesList);
            UpdateLegend();
        }

        /// <summary>
        /// On first use, one legend is created for each series and the list is sorted by
        /// SeriesIndex. Later calls deselect every legend, reselect those whose SeriesInfo equals a
        /// shown series, refresh their label and color, and append new legends for unmatched
        /// series. Does nothing without a chart setting, helper or list.
        /// </summary>
        private void UpdateVMCurrentChartSettingLegendList(IList<DataSeriesInfo> dataSeriesList)
        {
            if (VMCurrentChartSetting == null || AmpPlotScreenHelper == null || dataSeriesList == null)
            {
                return;
            }

            IsUpdatingData = true;

            bool treatCollectively = AmpPlotScreenHelper.AnalysisSettings.AnalysisCriteria.UseReplicates;

            List<LegendListInfo> newLegendInfoList = new List<LegendListInfo>();

            // initialize chartsetting legendlist
            if (VMCurrentChartSetting.LegendList == null || VMCurrentChartSetting.LegendList.Count == 0)
            {
                for (int index = 0; index < dataSeriesList.Count; index++)
                {
                    newLegendInfoList.Add(
                        AmpPlotMeltCurveHelper.CreateNewLegend(
                            m_multiPlateRunScreenSetModel,
                            AnalysisMode,
                            VMCurrentChartSetting,
                            IsReplicatesCollectivelyToIndividually,
                            m_isAnalysisResultChanged,
                            ApplySameColorAcrossExperiment,
                            MultiExperimentsTracesData,
                            false,
                            IsMultipleExperimentsType,
                            false,
                            dataSeriesList[index],
                            treatCollectively));
                }
                // set amp legend
                VMCurrentChartSetting.LegendList = new ObservableCollection<LegendListInfo>(newLegendInfoList.OrderBy(n => n.SeriesIndex));
            }
            else
            {
              foreach (LegendListInfo legend in VMCurrentChartSetting.LegendList)
              {
                 legend.IsSelected = false;
              }
              bool isFound = false;
              for (int i = 0; i < dataSeriesList.Count; i++)
              {
                 isFound = false;
                 foreach (LegendListInfo legend in VMCurrentChartSetting.LegendList)
                 {
                    if (legend.SeriesInfo.Equals(dataSeriesList[i].SeriesInfo))
                    {
                        legend.IsSelected = true;
                        legend.Label = treatCollectively ? legend.Label_UseReplicate : legend.Label_NotUseReplicate;
                        // With per-experiment colors, the legend takes its plate's trace color,
                        // otherwise its own original color. The series is then given the same
                        // color so the curve and the legend agree.
                        legend.DataSeriesColor = ApplySameColorAcrossExperiment ? MultiExperimentsTracesData[dataSeriesList[i].PlateIndex].DataSeriesColor : legend.OriginalDataSeriesColor;
                        dataSeriesList[i].DataSeriesColor = legend.DataSeriesColor;
                        isFound = true;
                        break;
                    }
                 }
                 if (!isFound)
                 {
                    newLegendInfoList.Add(AmpPlotMeltCurveHelper.CreateNewLegend(m_multiPlateRunScreenSetModel,
                           AnalysisMode,
                            VMCurrentChartSetting,
                            IsReplicatesCollectivelyToIndividually,
                            m_isAnalysisResultChanged,
                            ApplySameColorAcrossExperiment,
                            MultiExperimentsTracesData,
                            false,
                            IsMultipleExperimentsType,
                            true,
                            dataSeriesList[i],
                            treatCollectively));
                }
              }

              if (newLegendInfoList.Count > 0)
              {
                 List<LegendListInfo> finalList = VMCurrentChartSetting.LegendList.ToList<LegendListInfo>();
                 finalList.AddRange(newLegendInfoList);
                 VMCurrentChartSetting.LegendList = new ObservableCollection<LegendListInfo>(finalList.OrderBy(n => n.SeriesIndex));
              }
            }

            UpdateLegend();
            IsUpdatingData = false;
        }

        /// <summary>
        /// Shows only the selected legends. When plots are colored by dye, one entry per target is
        /// kept, or one per target and plate when per-experiment colors are on in Target or
        /// Consolidated mode. For example, three curves for one target on two plates give one
        /// entry, or two with per-experiment colors. Requires VMCurrentChartSetting to be non-null.
        /// </summary>
        public void UpdateLegend()
        {
            // Add traces to legend
            if (LegendList != null && LegendList.Count > 0)
            {
                LegendList.Clear();
            }

            var data = base.MultiPlateRunScreenSetModel.AnalysisModel.ChartSettings.GetMultiExperimentsTracesSetting(PlotType);

            foreach (LegendListInfo legend in VMCurrentChartSetting.LegendList)
            {
                if (!legend.IsSelected)
                    continue;

                if (VMCurrentChartSetting.PlotColorsBy != PlotColorsBy.Dye)
                {
                    LegendList.Add(legend);
                    continue;
                }

                if (AnalysisMode == AnalysisMode.Experiment ||
                    (AnalysisMode == AnalysisMode.Target && !data.IsEnabled) ||
                    (AnalysisMode == AnalysisMode.Consolidated && !data.IsEnabled))
                {
                    if (LegendList.Any(n => n.SeriesInfo.Target == legend.SeriesInfo.Target))
                    {
                        continue;
                    }
                }

                if ((AnalysisMode == AnalysisMode.Target || AnalysisMode == AnalysisMode.Consolidated) && data.IsEnabled)
                {
                    if (LegendList.Any(n => n.SeriesInfo.Target == legend.SeriesInfo.Target && n.SeriesInfo.PlateIndex == legend.SeriesInfo.PlateIndex))
                    {
                        continue;
                    }
                }

                LegendList.Add(legend);
            }

            this.RaisePropertyChanged(() => LegendList);
        }

        /// <summary>
        /// The disposing flag is set before anything else, so handlers that fire during
        /// unsubscription cannot start a rebuild.
        /// </summary>
        public void CleanUp()
        {
            m_isDiposing = true;

            UnsubscribeEvents();
            this.UnsubscribeEventAggregatorEvents();

            if (GetPlotsExportData != null)
            {
                GetPlotsExportData = null;
            }

            if (DisposeAction != null)
            {
                DisposeAction();
            }
        }

        /// <summary>
        /// Recolors only the first marker named after the dye. A dye without an optical path is
        /// skipped. The change is raised even when no marker matched.
        /// </summary>
        private void UpdateThresholdFluorescenceColor(string dyeName)
        {
            if (ThresholdMarkers == null || ThresholdMarkers.Count == 0) return;
            int pathId;

            foreach (MarkerData marker in ThresholdMarkers)
            {
                if (marker.MarkerName != dyeName) continue;

                pathId = m_multiPlateRunScreenSetModel[PlateIndex].PlateSetupScreenModel.PlateProtocol.GetPathForAssignedDye(dyeName);
                if (pathId < 0) continue;

                var markerStroke = DyeNameToForegroundConverter.ConvertToBrush(
                        m_multiPlateRunScreenSetModel[PlateIndex].PlateSetupScreenModel.PlateProtocol
                        .AriaMxDyeConfiguration, dyeName,
                        m_multiPlateRunScreenSetModel[PlateIndex].PlateSetupScreenModel.PlateProtocol
                            .DefaultOpticalPathList[pathId]);

                if (markerStroke.Dispatcher != null && !markerStroke.Dispatcher.CheckAccess())
                {
                    // The thread that owns the DispatcherObject must access it.
                    markerStroke.Dispatcher.Invoke(DispatcherPriority.Normal,
                        (Action)(() =>
                        {
                            marker.MarkerBrush = Convert.ToString(markerStroke);
                        }));
                }
                else
                {
                    marker.MarkerBrush = Convert.ToString(markerStroke);
                }
                break;
            }

            this.RaisePropertyChanged(() => ThresholdMarkers);
        }

        /// <summary>
        /// Wraps the shown series, axis labels, scale and key for export. The title depends on the
        /// mode: consolidated page name, "&lt;plate name&gt; - &lt;page&gt;" in Experiment mode, or
        /// the target name in Target mode.
        /// </summary>
        public ExportData CreateExportData(PageType pageType)
        {
            ExportData exportData = new ExportData();
            exportData.ExportPlotData = new ExportPlotData();

            exportData.ExportPlotData.DataSeriesInfo = this.GetFinalDataSeries(DataSeriesList);
            exportData.ExportPlotData.XLabel = XAxisTitle ?? string.Empty;
            exportData.ExportPlotData.YLabel = YAxisTitle ?? string.Empty;
            exportData.PageType = pageType;
            exportData.ExportPlotData.IsYLogarithmic = YAxisMode == YAxisScaleType.Log;
            exportData.ResultDataKey = this.ResultDataKey;

            switch (this.AnalysisMode)
            {
                case AnalysisMode.Consolidated:
                    exportData.Title = string.Format("{0} {1}", LocalizationManager.Consolidated, LocalizationManager.GetLocalizedString(exportData.PageType.ToString()));
                    break;
                case AnalysisMode.Experiment:

                    if (m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.PlateCount >= PlateIndex)
                    {
                        exportData.Title = string.Format("{0} - {1}", m_multiPlateRunScreenSetModel[PlateIndex].Name, LocalizationManager.GetLocalizedString(exportData.PageType.ToString()));
                    }
                    else
                    {
                        exportData.Title = LocalizationManager.GetLocalizedString(exportData.PageType.ToString());
                    }

                    break;
                case AnalysisMode.Target:
                    exportData.Title = TargetName;
                    break;
            }

            return exportData;
        }

        /// <summary>
        /// Copies each shown series into a PlotDataSeries with its plate name. The dR threshold
        /// fluorescence for that plate and target is always used, whatever term is on screen. A
        /// null list gives an empty collection.
        /// </summary>
        private ObservableCollection<PlotDataSeries> GetFinalDataSeries(IList<DataSeriesInfo> originalDataSeries)
        {
            var plotDataSeries = new ObservableCollection<PlotDataSeries>();

            if (originalDataSeries == null)
            {
                return plotDataSeries;
            }

            foreach (DataSeriesInfo dataSeriesInfo in originalDataSeries)
            {
                PlotDataSeries plotDataSeriesItem = new PlotDataSeries();

                plotDataSeriesItem.PlateIndex = dataSeriesInfo.PlateIndex;
                plotDataSeriesItem.PlateName = m_multiPlateRunScreenSetModel[dataSeriesInfo.PlateIndex].Name;

                plotDataSeriesItem.Label = dataSeriesInfo.Label;
                plotDataSeriesItem.Target = dataSeriesInfo.SeriesInfo.Target;
                plotDataSeriesItem.TFdRValue = ((ThresholdAnalysisResult)m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[
                    AnalysisResultType.ThresholdAnalysisResult]).ThresholdFluorescenceResults[AnalysisTerm.dR][dataSeriesInfo.PlateIndex, plotDataSeriesItem.Target];
                plotDataSeriesItem.XValues = new DoubleCollection();
                plotDataSeriesItem.Values = new DoubleCollection();


                foreach (double item in dataSeriesInfo.XValues)
                {
                    plotDataSeriesItem.XValues.Add(item);
                }

                foreach (double item in dataSeriesInfo.Values)
                {
                    plotDataSeriesItem.Values.Add(item);
                }

                plotDataSeries.Add(plotDataSeriesItem);
            }
            return plotDataSeries;
        }

        /// <summary>
        /// Reacts only to this plate. The zoom is reset only while the noise cutoff is on.
        /// </summary>
        private void ThresholdSettings_ThresholdFluorescenceValueSet(object sender, ThresholdFluorescenceValueSetEventArgs e)
        {
            if (e == null || e.PlateIndex != PlateIndex) return;

            // check if to reset zoom
            if (IsNoiseCutoffOn == true)
            {
                DispatcherResetZoomAction();
            }
        }

        /// <summary>
        /// When the noise cutoff is no longer visible on a logarithmic Y axis, that axis returns to
        /// automatic limits and the zoom is reset. Otherwise the zoom is reset only while the
        /// cutoff is on.
        /// </summary>
        private void ThresholdSettings_ThresholdFluorescenceSelectionChanged(object sender, System.EventArgs e)
        {
            if (NoiseCutoffHelper.CheckIsYAxisNoiseCutoffVisible(base.MultiPlateRunScreenSetModel, Plots.AmpPlots, ThresholdSettings, AnalysisMode) == false
                && VMCurrentChartSetting.AxisSettings[1].IsLogarithmic == true)
            {
                VMCurrentChartSetting.AxisSettings[1].IsAutoLimit = true;
                DispatcherResetZoomAction();
            }
            else if (IsNoiseCutoffOn == true)
            {
                // force zoom fit on threshold value changed
                DispatcherResetZoomAction();
            }
        }

        /// <summary>
        /// Any filter change rebuilds the graph so filtered plates, dyes and well types disappear.
        /// </summary>
        private void FilterModel_OnFilterChange(object sender, FilterChangedEventArgs e)
        {
            PopulateGraph();
        }

        /// <summary>
        /// Only a FluorescenceTerm change matters. The sender must be an AnalysisTermSettings,
        /// because the `as` cast result is dereferenced.
        /// </summary>
        void TermSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("FluorescenceTerm"))
            {
                AnalysisTermSettings settings = sender as AnalysisTermSettings;
                FluorescenceTerm = settings.FluorescenceTerm;
                IsResetZoom = true;
                PopulateGraph();
            }
        }

        /// <summary>
        /// m_isAnalysisResultChanged is true only during this rebuild, so legends created by it
        /// know they stem from a new analysis result.
        /// </summary>
        private void AnalysisResult_AnalysisResultChanged(object sender, AnalysisResultEventArgs e)
        {
            IsResetZoom = true;
            m_isAnalysisResultChanged = true;
            PopulateGraph();
            m_isAnalysisResultChanged = false;
        }

        /// <summary>
        /// Changes to thresholds of other terms leave the markers as they are.
        /// </summary>
        private void ThresholdSettings_SettingsChanged(object sender, ThresholdControlSettingsChangedEventArgs e)
        {
            ThresholdFluorescenceControlData data = e.TargetThresholdFluorescenceData;
            if (data == null) return;

            if (data.RType != FluorescenceTerm) return;
            PopulateValueLabels();
        }

        /// <summary>
        /// Only MarkerValue changes count. The value is clamped to [0, 65565], so -5 becomes 0 and
        /// 70000 becomes 65565. MaxYValue then follows the largest marker, and the value is written
        /// to ThresholdSettings for the current term and the marker's dye.
        /// </summary>
        private void MarkerData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "MarkerValue") return;

            MarkerData markerChanged = sender as MarkerData;
            foreach (MarkerData data in ThresholdMarkers)
            {
                if (data.MarkerName != markerChanged.MarkerName) continue;
                if (markerChanged.MarkerValue < YAxisMinValue)
                {
                    markerChanged.MarkerValue = YAxisMinValue;
                }
                else if (markerChanged.MarkerValue > YAxisMaxValue)
                {
                    markerChanged.MarkerValue = YAxisMaxValue;
                }
                data.MarkerValue = markerChanged.MarkerValue;
                break;
            }

            if (ThresholdMarkers != null && ThresholdMarkers.Count > 0)
            {
                MaxYValue = ThresholdMarkers.Select(d => d.MarkerValue).Max();
            }

            ThresholdSettings.ChangeThresholdFluorescenceValue(FluorescenceTerm, markerChanged.MarkerName, markerChanged.MarkerValue);
        }

        /// <summary>
        /// Handles both plate removal and plate addition by releasing this view's thresholds,
        /// markers, helper and series.
        /// </summary>
        private void MultiPlateRunScreenSetModel_PlateRemoved(object sender, EventArgs e)
        {
            this.UnsubscribeEvents();
        }
    }
}
