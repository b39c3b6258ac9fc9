/*
 * Drives a scatter chart for one plate of a multi-plate run, plotting each well's allele A value
 * against its allele B value. Points come from a ScatterPlotAnalysisResult and are grouped by
 * AlleleGroup into DataSeriesInfo items, with matching legend entries and rectangle zones around
 * each group. With genotype call Auto the zones are computed from the data, with Manual they are
 * restored from the plate's RectangleZoneDataList, and with None they are cleared.
 * Event-aggregator messages and model events rebuild the chart by running PopulateGraph, then
 * SetChartLabels, then SetRectangleZones. The view supplies delegates that this class calls back,
 * and Initialize must run first because it sets the result and settings fields that most methods
 * dereference.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Input;
using System.Windows.Media;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.ModelNew.Analysis;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Module.Analysis.Models;
using Agilent.AriaMx.PlateSetup;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Storage;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// View model for AlleleDeterminationPlotView
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class AlleleDeterminationPlotViewModel : MultiExperimentsPlotsControlViewModel, ICleanable
    {
        #region Members
        /// <summary>
        /// Reused for every point in PopulateDataSeries; its Length is reset to zero before each
        /// label is built, so no text carries over from one point to the next.
        /// </summary>
        private StringBuilder m_stringBuilder = new StringBuilder();

        /// <summary>
        /// Zones currently drawn on the chart. In Auto mode SetRectangleZones replaces the whole
        /// collection, while UpdateAlleleGroup adds or removes single zones in place.
        /// UpdateRectangleZones copies the current set into the model's RectangleZoneDataList.
        /// </summary>
        private ObservableCollection<RectangleZoneData> m_rectangleZones = new ObservableCollection<RectangleZoneData>();
        private ChartSetting m_vmCurrentChartSetting;
        /// <summary>
        /// Set in InitializeCurrentScreen from the plate analysis results, which is also where its
        /// AnalysisResultChanged handler is attached; UnsubcribeEvents detaches it. PopulateGraph,
        /// SetChartLabels and the settings handler return early while it is null.
        /// </summary>
        private ScatterPlotAnalysisResult m_scatterPlotResult;
        /// <summary>
        /// Per-plate allele discrimination settings taken from the analysis criteria. Its
        /// GenotypeCall value picks the zone and legend behaviour, and many members read it without
        /// a null check, so they depend on Initialize having run.
        /// </summary>
        private AlleleDiscriminationAnalysis m_alleleDiscriminationAnalysis;
        private AnalysisTermSettings m_termSettings;
        private AnalysisTerm m_fluorescenceTerm;
        /// <summary>
        /// Bounds over every plotted series, written only by CalculateMinMax. Zone padding and the
        /// placement of new zones read them, so they hold stale values until CalculateMinMax runs
        /// again.
        /// </summary>
        private double m_minX;
        private double m_maxX;
        private double m_minY;
        private double m_maxY;
        /// <summary>
        /// A non-empty message means the chart cannot be drawn; PopulateGraph clears the series and
        /// zones in that case.
        /// </summary>
        private string m_chartMessage;
        private string m_xAxisTitle;
        private string m_xAxisMajorValueFormat;
        private string m_yAxisTitle;
        private ObservableCollection<LegendListInfo> m_legendList = new ObservableCollection<LegendListInfo>();
        /// <summary>
        /// Backing field for IsManualGenotypeCalls. It is local to this instance, and its setter is
        /// what moves the model into Manual mode.
        /// </summary>
        private bool m_isManualGenotypeCall;
        private PlotLocationInfo m_plotWindowLocation;
        private IList<DataSeriesInfo> m_dataSeriesList;

        private ICommand m_exportToPowerPointCommand;

        /// <summary>
        /// Default palette that GetAlleleGroupColor indexes by group: 0 for A, 1 for B, 2 for Both,
        /// 3 for None and 4 for Excluded. The five strings below start with the same colours.
        /// </summary>
        SolidColorBrush[] m_knownBrushes = {Brushes.Navy, Brushes.Maroon, Brushes.Green, Brushes.DarkKhaki, Brushes.Black};
        /// <summary>
        /// Colour strings behind the AlleleAColor through RemovedColor properties.
        /// GetAlleleGroupColor writes these fields directly when it falls back to a default brush,
        /// which raises no property change; UpdateAlleleGroupColor goes through the properties,
        /// which do raise one.
        /// </summary>
        string m_alleleAColorString = Brushes.Navy.ToString();
        string m_alleleBColorString = Brushes.Maroon.ToString();
        string m_alleleBothColorString = Brushes.Green.ToString();
        string m_alleleNoneColorString = Brushes.DarkKhaki.ToString();
        string m_removedColorString = Brushes.Black.ToString();

        /// <summary>
        /// Localized label for excluded points, read once when the instance is built and reused for
        /// legends, zone names and point details.
        /// </summary>
        string m_alleleExcludedString = LocalizationManager.GetLocalizedString("AlleleExcluded");

        /// <summary>
        /// Tokens returned by Subscribe in InitializeAggregateEvents.
        /// UnsubscribeEventAggregatorEvents needs them to remove each subscription, and it nulls
        /// them afterwards so a second call does nothing.
        /// </summary>
        SubscriptionToken m_alleleDiscriminationChangedToken;
        SubscriptionToken m_generateImageEventToken;
        SubscriptionToken m_getPlotImageEventToken;
        SubscriptionToken m_alleleGroupChangedToken;
        SubscriptionToken m_plotLocationInfoEventToken;
        SubscriptionToken m_activePlotsChangedToken;
        SubscriptionToken m_genotypeCallChangedEventToken;
        /// <summary>
        /// True when Initialize found GenotypeCall None. The first switch to Manual or Auto then
        /// turns the chart legend on and clears this flag, so the legend is forced on only once.
        /// </summary>
        private bool m_firstInitialized;
        /// <summary>
        /// Assigned only by the keyed constructor; the Manual genotype-call branch uses it to load
        /// and save the setting that controls whether the message box is shown.
        /// </summary>
        IUserConfigStorage m_userConfigManager;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor used for composition. It stores the export service and registers
        /// CreateExportData as the base class's export delegate, but it leaves Key and
        /// m_userConfigManager unset.
        /// </summary>
        [ImportingConstructor]
        public AlleleDeterminationPlotViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container, IPowerPoint powerPoint)
            : base(eventAggregator, service, container)
        {
            PowerPointService = powerPoint;
            GetPlotsExportData = CreateExportData;
        }

        /// <summary>
        /// Chains to the importing constructor first, so the export delegate is registered, and
        /// then binds to the experiment stored under the key. Because of the "as" cast, the model
        /// ends up null when that experiment is not a MultiPlateRunScreenSetModel.
        /// </summary>
        public AlleleDeterminationPlotViewModel(string key, IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container, IPowerPoint powerPoint)
            : this(eventAggregator, service, container, powerPoint)
        {
            Key = key;
            MultiPlateRunScreenSetModel = container.GetExperiment(key) as ModelNew.PlateRun.MultiPlateRunScreenSetModel;

            m_userConfigManager = ServiceLocator.Current.GetInstance<IUserConfigStorage>();
        }

        #endregion

        #region Properties
        /// <summary>
        /// Chart settings whose LegendList supplies user-chosen colours and selection state. Image,
        /// location and export code returns early or needs it to be non-null.
        /// </summary>
        public ChartSetting VMCurrentChartSetting
        {
            get { return m_vmCurrentChartSetting; }
            set
            {
                if (m_vmCurrentChartSetting == value)
                {
                    return;
                }

                m_vmCurrentChartSetting = value;
                RaisePropertyChanged(() => VMCurrentChartSetting);
            }
        }

        /// <summary>
        /// Reads straight through to the settings object, so it needs
        /// m_alleleDiscriminationAnalysis to have been set by InitializeCurrentScreen.
        /// </summary>
        public GenotypeCall GenotypeCall
        {
            get { return m_alleleDiscriminationAnalysis.GenotypeCall; }
        }

        /// <summary>
        /// Built in Initialize and set to null in UnsubcribeEvents. While it is null,
        /// UpdateAlleleDiscriminationSettingsChanged ignores every settings message.
        /// </summary>
        public Models.AlleleDiscriminationAnalysisSettingData AlleleDiscriminationSettingData { get; set; }

        public string YAxisTitle
        {
            get { return m_yAxisTitle; }
            set
            {
                if (m_yAxisTitle == value)
                {
                    return;
                }

                m_yAxisTitle = value;
                RaisePropertyChanged(() => YAxisTitle);
            }
        }

        public string XAxisTitle
        {
            get { return m_xAxisTitle; }
            set
            {
                if (m_xAxisTitle == value)
                {
                    return;
                }

                m_xAxisTitle = value;
                RaisePropertyChanged(() => XAxisTitle);
            }
        }

        public AnalysisTerm FluorescenceTerm
        {
            get { return m_fluorescenceTerm; }
            set
            {
                if (m_fluorescenceTerm == value)
                {
                    return;
                }

                m_fluorescenceTerm = value;
                RaisePropertyChanged(() => FluorescenceTerm);
            }
        }

        /// <summary>
        /// Copied from the settings data in the UseCt case. It switches the axis title to the
        /// threshold-cycle form, changes each series' term text, and decides which term
        /// ScatterPlotResult_AnalysisResultChanged picks.
        /// </summary>
        public bool UseCT { get; set; }

        public IList<DataSeriesInfo> DataSeriesList
        {
            get { return m_dataSeriesList; }
            set
            {
                if (m_dataSeriesList == value)
                {
                    return;
                }

                m_dataSeriesList = value;
                RaisePropertyChanged(() => DataSeriesList);
            }
        }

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
        /// Supplied by the view. The GenerateImageEvent path calls it with true and the
        /// report-generation module, and the GetPlotImageEvent path calls it with false and the
        /// module taken from the request.
        /// </summary>
        public Action<bool, Infrastructure.ReportServices.ResultsModule> SendImage { get; set; }

        [Import]
        IPowerPoint PowerPointService { get; set; }

        /// <summary>
        /// Created on first read and cached, so bindings always get the same command instance; it
        /// exports using a template with one blank image and one table.
        /// </summary>
        public ICommand ExportToPowerPointCommand
        {
            get
            {
                if (m_exportToPowerPointCommand == null)
                {
                    m_exportToPowerPointCommand = new RelayCommand((param) => ExportToPowerPoint());
                }

                return m_exportToPowerPointCommand;
            }
        }

        public ObservableCollection<RectangleZoneData> RectangleZones
        {
            get { return m_rectangleZones; }
            set
            {
                if (m_rectangleZones == value)
                {
                    return;
                }

                m_rectangleZones = value;
                RaisePropertyChanged(() => RectangleZones);
            }
        }

        public ObservableCollection<LegendListInfo> LegendList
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
        /// This class only ever resets it to false, in Initialize. While it is true, PopulateGraph
        /// adds an Excluded entry to the legend.
        /// </summary>
        public bool HasExcludedPoint { get; set; }

        /// <summary>
        /// Set to true when UseCt changes or when the chosen term differs from the result's point
        /// type, and reset to false in Initialize.
        /// </summary>
        public bool IsResetZoom { get; set; }

        /// <summary>
        /// Held true only while the location handler writes PlotLocationSetting, so code watching
        /// that setting can tell this write apart from a user edit.
        /// </summary>
        public bool IsEditLocationData { get; set; }

        /// <summary>
        /// Turning this on moves the model into Manual mode, but turning it off leaves the model's
        /// GenotypeCall untouched. Setting it to true when the model is already Manual publishes
        /// nothing.
        /// </summary>
        public bool IsManualGenotypeCalls
        {
            get { return m_isManualGenotypeCall; }
            set
            {
                if (m_isManualGenotypeCall == value)
                {
                    return;
                }

                m_isManualGenotypeCall = value;

                if (m_isManualGenotypeCall && m_alleleDiscriminationAnalysis.GenotypeCall != GenotypeCall.Manual)
                {
                    // Publishes before the model is updated, so subscribers still read the old
                    // GenotypeCall. The subscription in this class filters on Auto, so it ignores
                    // this Manual message.
                    EventAggregator.GetEvent<GenotypeCallChangedEvent>().Publish(Tuple.Create(Key, PlateIndex, GenotypeCall.Manual));
                    m_alleleDiscriminationAnalysis.GenotypeCall = GenotypeCall.Manual;
                }
            }
        }

        public Action<RectangleZoneData, bool> UpdateDataSeriesAction { get; set; }

        public Action UpdateAllSeriesAction { get; set; }

        /// <summary>
        /// Every change is published as plot error data keyed by the experiment. Because
        /// ShowChartMessage first clears the message, switching from one message to another
        /// publishes twice: once with HasError false, then once with the new text.
        /// </summary>
        public string ChartMessage
        {
            get { return m_chartMessage; }
            set
            {
                if (m_chartMessage == value)
                {
                    return;
                }

                m_chartMessage = value;
                RaisePropertyChanged(() => ChartMessage);

                // HasError is derived from the new message: an empty or null message reports no
                // error.
                var data = new PlotsErrorMessageData
                {
                    PlateIndex = PlateIndex,
                    AnalysisMode = AnalysisMode,
                    TargetName = TargetName,
                    HasError = !string.IsNullOrEmpty(ChartMessage),
                    ErrorMessage = ChartMessage,
                    PlotType = Plots.AlleleDetermination,
                };

                if (EventAggregator != null)
                {
                    EventAggregator.GetEvent<PlotErrorMessageDataChangedEvent>().Publish(new KeyValuePair<string, PlotsErrorMessageData>(Key, data));
                }
            }
        }

        /// <summary>
        /// PopulateGraph sets "0" for the difference terms (dRn, dR and their last-fluorescence
        /// forms) and "0.0" for Rn, RnLastFluoroscence and RLastFluoroscence; any other term leaves
        /// the previous format in place.
        /// </summary>
        public string XAxisMajorValueFormat
        {
            get { return m_xAxisMajorValueFormat; }
            set
            {
                if (m_xAxisMajorValueFormat == value)
                {
                    return;
                }

                m_xAxisMajorValueFormat = value;
                RaisePropertyChanged(() => XAxisMajorValueFormat);
            }
        }

        public string AlleleAColor
        {
            get { return m_alleleAColorString; }
            set
            {
                if (m_alleleAColorString == value)
                {
                    return;
                }

                m_alleleAColorString = value;
                RaisePropertyChanged(() => AlleleAColor);
            }
        }

        public string AlleleBColor
        {
            get { return m_alleleBColorString; }
            set
            {
                if (m_alleleBColorString == value)
                {
                    return;
                }

                m_alleleBColorString = value;
                RaisePropertyChanged(() => AlleleBColor);
            }
        }

        public string AlleleBothColor
        {
            get { return m_alleleBothColorString; }
            set
            {
                if (m_alleleBothColorString == value)
                {
                    return;
                }

                m_alleleBothColorString = value;
                RaisePropertyChanged(() => AlleleBothColor);
            }
        }

        public string AlleleNoneColor
        {
            get { return m_alleleNoneColorString; }
            set
            {
                if (m_alleleNoneColorString == value)
                {
                    return;
                }

                m_alleleNoneColorString = value;
                RaisePropertyChanged(() => AlleleNoneColor);
            }
        }

        public string RemovedColor
        {
            get { return m_removedColorString; }
            set
            {
                if (m_removedColorString == value)
                {
                    return;
                }

                m_removedColorString = value;
                RaisePropertyChanged(() => RemovedColor);
            }
        }

        /// <summary>
        /// True only for the duration of UpdateLegend and UpdateLegendList, while those methods
        /// rewrite legend selection and colours.
        /// </summary>
        public bool IsAdjusting { get; set; }

        /// <summary>
        /// Supplied by the view. Item2 of its result means "do not show again" and is stored
        /// negated in the user configuration; Item1 is not read here.
        /// </summary>
        public Func<Tuple<MessageBoxCustomResult, bool>> ShowManualCallMessageBoxFunc { get; set; }
        #endregion
        #region Methods
        /// <summary>
        /// Detaches the PlateRemoved handler from the model that is being replaced, so the old
        /// model no longer calls into this instance.
        /// </summary>
        protected override void PreUpdateForNewMultiPlateRunScreenSetModel()
        {
            base.PreUpdateForNewMultiPlateRunScreenSetModel();
            if (m_multiPlateRunScreenSetModel != null)
            {
                m_multiPlateRunScreenSetModel.PlateRemoved -= MultiPlateRunScreenSetModel_PlateRemoved;
            }
        }

        /// <summary>
        /// Resets the plate index to 0 and removes handlers left from the previous model before
        /// attaching PlateRemoved to the new one. It does not call Initialize, so the chart is
        /// rebuilt only by a later Refresh.
        /// </summary>
        protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
            base.PostUpdateForNewMultiPlateRunScreenSetModel();

            // PlateIndex is reset before UnsubcribeEvents runs, so the protocol handler is
            // detached from plate 0 of the model that is now current.
            PlateIndex = 0;

            //Remove any event handlers we may have subscribed to
            UnsubcribeEvents();

            if (m_multiPlateRunScreenSetModel != null)
            {
                m_multiPlateRunScreenSetModel.PlateRemoved += MultiPlateRunScreenSetModel_PlateRemoved;
            }
        }

        /// <summary>
        /// Converting an experiment replaces the underlying models, so every subscription is
        /// dropped and the chart is rebuilt exactly as Refresh does.
        /// </summary>
        protected override void RefreshAfterConvertExperiment()
        {
            UnsubcribeEvents();
            Initialize();
        }

        /// <summary>
        /// Whether a plate of the protocol is an allele discrimination plate: the protocols the
        /// program analyses as allele discrimination and gives the scatter plot result.
        /// </summary>
        public static bool IsAlleleDiscrimination(ProtocolType protocolType)
        {
            // Seven protocol types count as allele discrimination here; Melt and
            // MeltCurveAlleleDiscrimination are not among them, so callers test those two
            // separately.
            switch (protocolType)
            {
                case ProtocolType.AlleleDiscrimination:
                case ProtocolType.AlleleDiscriminationRealTime:
                case ProtocolType.AlleleDiscriminationPlateRead:
                case ProtocolType.AlleleDiscriminationFluorescenceProbe:
                case ProtocolType.Allele_Fluorescent_Probe:
                case ProtocolType.AlleleDiscriminationAndQuantitation:
                case ProtocolType.AlleleDiscriminationAndQuantitationFAM:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Builds the chart only when the model has plates and the current protocol is allele
        /// discrimination, Melt or melt-curve allele discrimination. Otherwise every field stays as
        /// it was. The order matters: InitializeCurrentScreen fills the result and settings fields
        /// that PopulateGraph and SetRectangleZones read.
        /// </summary>
        private void Initialize()
        {
            if (m_multiPlateRunScreenSetModel != null &&
                m_multiPlateRunScreenSetModel.PlateCount > 0
                && (IsAlleleDiscrimination(PlateRunScreenSetModel.CurrentProtocolType) || PlateRunScreenSetModel.CurrentProtocolType == ProtocolType.Melt
                        || PlateRunScreenSetModel.CurrentProtocolType == ProtocolType.MeltCurveAlleleDiscrimination))
            {
                InitializeCurrentScreen();

                ModelNew.PlateRun.SinglePlateRunScreenSetModel info = m_multiPlateRunScreenSetModel[PlateIndex];
                bool isAlleleDiscriminationProtocolType = info.CurrentProtocolInfo.IsAlleleDiscriminationFluorescenceProbe;
                // The settings data is built from the model's screen settings, together with
                // whether the current plate's protocol is the fluorescence-probe kind.
                AlleleDiscriminationSettingData = new Models.AlleleDiscriminationAnalysisSettingData(m_multiPlateRunScreenSetModel.AnalysisModel.ScreenSettings, isAlleleDiscriminationProtocolType);
                HasExcludedPoint = false;
                IsResetZoom = false;
                PopulateGraph();
                SetChartLabels();
                // When the model is already Manual the setter sees no Manual switch to publish, so
                // this only syncs the local flag.
                IsManualGenotypeCalls = m_alleleDiscriminationAnalysis.GenotypeCall == GenotypeCall.Manual;
                SetRectangleZones();
                // Recorded after the zones are built, so a later Manual or Auto call knows whether
                // this chart started with no genotype calls.
                m_firstInitialized = m_alleleDiscriminationAnalysis.GenotypeCall == GenotypeCall.None;
            }
        }

        /// <summary>
        /// Attaches to the plate protocol and the scatter result and reads the terms and settings
        /// for the current plate. Each call adds handlers, so UnsubcribeEvents must run before any
        /// repeat call, as Initialize's callers arrange.
        /// </summary>
        private void InitializeCurrentScreen()
        {
            //Initialize screen and get the _analysisModel from experimentmanager
            if (m_multiPlateRunScreenSetModel != null &&
                       m_multiPlateRunScreenSetModel.PlateCount > 0 &&
                       m_multiPlateRunScreenSetModel[PlateIndex] != null)
            {
                if (IsAlleleDiscrimination(m_multiPlateRunScreenSetModel[PlateIndex].CurrentProtocolType) ||
                    m_multiPlateRunScreenSetModel[PlateIndex].CurrentProtocolType == ProtocolType.Melt ||
                    m_multiPlateRunScreenSetModel[PlateIndex].CurrentProtocolType == ProtocolType.MeltCurveAlleleDiscrimination)
                {
                    //Subscribe this plot to plate protocol changes, in order to refresh
                    if (m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel != null &&
                        m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.PlateSetupScreenModel != null &&
                        m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.PlateSetupScreenModel.PlateProtocol != null)
                    {
                        // UnsubcribeEvents removes this handler using the PlateIndex current at
                        // the time it runs.
                        m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.PlateSetupScreenModel.PlateProtocol.ElementChanged += PlateProtocol_ElementChanged;
                    }

                    //Get dye information from analysis model
                    if (m_multiPlateRunScreenSetModel.AnalysisModel != null && m_multiPlateRunScreenSetModel.AnalysisModel.TermSettings != null)
                    {
                        m_termSettings = m_multiPlateRunScreenSetModel.AnalysisModel.TermSettings;
                        // The chart starts on the allele real-time term;
                        // ScatterPlotResult_AnalysisResultChanged may later replace it.
                        FluorescenceTerm = m_termSettings.AlleleRealTimeTerm;
                    }

                    //Get the analysis results
                    IDictionary<AnalysisResultType, IAnalysisResult> transients = m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults;

                    // The "as" cast yields null when the stored entry is not a
                    // ScatterPlotAnalysisResult.
                    m_scatterPlotResult = (transients[AnalysisResultType.ScatterPlotAnalysisResult]) as ScatterPlotAnalysisResult;

                    //Subscribe to the changes from scatter
                    m_scatterPlotResult.AnalysisResultChanged += ScatterPlotResult_AnalysisResultChanged;

                    //Get the analysis UI settings
                    m_alleleDiscriminationAnalysis = m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings;
                    // A negative LastCycle means no cycle has been set. The settings value is kept
                    // one higher than the result's cycle number: if the result reports 39,
                    // LastCycle becomes 40 and the result keeps 39. A result of 0 or less gives
                    // LastCycle 1.
                    if (m_alleleDiscriminationAnalysis.LastCycle < 0)
                    {
                        m_alleleDiscriminationAnalysis.LastCycle = m_scatterPlotResult.GetLastCycleNumber(PlateIndex) <= 0 ? 1 : m_scatterPlotResult.GetLastCycleNumber(PlateIndex) + 1;
                        m_scatterPlotResult.SetAnalysisLastCycleNumber(PlateIndex, m_scatterPlotResult.GetLastCycleNumber(PlateIndex));
                    }
                    else
                    {
                        // A stored LastCycle of 40 sets the result's analysis cycle to 39, the
                        // reverse of the rule above.
                        m_scatterPlotResult.SetAnalysisLastCycleNumber(PlateIndex, m_alleleDiscriminationAnalysis.LastCycle - 1);
                    }
                }
            }
        }

        /// <summary>
        /// Detaches the model-level handlers attached by InitializeCurrentScreen. It does not touch
        /// the event-aggregator subscriptions, which UnsubscribeEventAggregatorEvents removes.
        /// </summary>
        private void UnsubcribeEvents()
        {
            //Remove this listener
            if (m_scatterPlotResult != null)
            {
                m_scatterPlotResult.AnalysisResultChanged -= ScatterPlotResult_AnalysisResultChanged;
            }

            //Unsubscribed from the plate plate protocol model changes
            if (m_multiPlateRunScreenSetModel != null &&
                m_multiPlateRunScreenSetModel.PlateCount > 0
                && m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel != null &&
                m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.PlateSetupScreenModel != null
                && m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.PlateSetupScreenModel.PlateProtocol != null)
            {
                m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.PlateSetupScreenModel.PlateProtocol.ElementChanged -= PlateProtocol_ElementChanged;
            }
            // Once this is null, settings-change messages are ignored until Initialize builds a
            // new instance.
            AlleleDiscriminationSettingData = null;

            // Setting the flag to false never publishes and leaves the model's GenotypeCall
            // unchanged.
            IsManualGenotypeCalls = false;
        }

        #region Subscribed Events

        /// <summary>
        /// Every handler below filters on this instance's Key, except the location handler, which
        /// checks keys inside its body. All of them run on the UI thread except the genotype-call
        /// handler, which runs on the publisher's thread.
        /// </summary>
        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();

            if (m_eventAggregator == null)
            {
                return;
            }

            m_alleleDiscriminationChangedToken = EventAggregator.GetEvent<AlleleDiscriminationChangedEvent>().Subscribe(
                (n) =>
                {
                    // The payload's Item1 is a plate index and Item2 is the changed property.
                    // Messages for other plates are ignored, except GenotypeCallAuto, which is
                    // handled whatever plate it names.
                    if (n.Value.Item1 == PlateIndex || n.Value.Item2 == AlleleDiscriminationSettingsProperty.GenotypeCallAuto)
                    {
                        UpdateAlleleDiscriminationSettingsChanged(n.Value.Item2);
                    }
                }, ThreadOption.UIThread, true, n => n.Key == Key);

            // Only the allele plot whose ResultDataKey matches the request answers it. SendImage
            // is called here without a null check, so the view must have set it.
            m_generateImageEventToken = m_eventAggregator.GetEvent<GenerateImageEvent>().Subscribe(
                (n) =>
                {
                    if (VMCurrentChartSetting != null && n.PlotType == Plots.AlleleDetermination)
                    {
                        SendImage(true, Infrastructure.ReportServices.ResultsModule.ReportGeneration);
                    }
                }, ThreadOption.UIThread, true, n => n.Key == Key && n.PlotKey == ResultDataKey);

            // Only basic-results page requests are answered, and the requested module is passed on
            // to SendImage.
            m_getPlotImageEventToken = m_eventAggregator.GetEvent<Infrastructure.ReportServices.GetPlotImageEvent>().Subscribe(
                (n) =>
                {
                    if (VMCurrentChartSetting != null && SendImage != null)
                        SendImage(false, n.Value.Key);
                }, ThreadOption.UIThread, true, n => n.Key == Key && n.Value.Value == PageType.BasicResults);

            // Only when this plot becomes active while UseCT is on: a fluorescence term that
            // differs from the threshold term is forced back to the threshold term.
            m_activePlotsChangedToken = m_eventAggregator.GetEvent<ActivePlotsChangedEvent>().Subscribe(
                (n) =>
                {
                    if (MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.FluorescenceTerm != MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.ThresholdTerm)
                    {
                        //Reset the flooresence term to -ΔRn (dRns)
                        MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.FluorescenceTerm = MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.ThresholdTerm;
                    }
                }, ThreadOption.UIThread, true, n => n.Key == Key && n.Value.Item2 == Plots.AlleleDetermination && UseCT == true);

            // The payload holds a plate index and a group; a match toggles that group's zone
            // through UpdateAlleleGroup.
            m_alleleGroupChangedToken = m_eventAggregator.GetEvent<AlleleGroupChangedEvent>().Subscribe(
                (n) =>
                {
                    UpdateAlleleGroup(n.Value.Item2);
                }, ThreadOption.UIThread, true, n => n.Key == Key && PlateIndex == n.Value.Item1);

            // No filter is given to Subscribe, so the key test happens inside the handler: in
            // multi-experiment views the key is the plate index written as text, and otherwise it
            // is the experiment key.
            m_plotLocationInfoEventToken = m_eventAggregator.GetEvent<PlotLocationDataChangedEvent>().Subscribe(
                (n) =>
                {
                    if (IsMultipleExperimentsType)
                    {
                        if (n.Key != PlateIndex.ToString())
                        {
                            return;
                        }
                    }
                    else
                    {
                        if (n.Key != Key)
                            return;
                    }

                    if (VMCurrentChartSetting == null)
                        return;
                   
                    var data = n.Value;
                    // A message for this plot type replaces the whole stored location with a new
                    // object built from the child geometry. A message for any other plot only
                    // copies its arrange mode onto the existing setting.
                    if (data.child.PlotType == Plots.AlleleDetermination)
                    {
                        var newSetting = new PlotLocationInfo();

                        newSetting.Tag = n.Value.child.PlotType;
                        newSetting.ArrangeMode = n.Value.ArrangeMode;
                        newSetting.IsChanged = n.Value.child.IsChanged;
                        newSetting.IsVisible = n.Value.child.IsVisible;
                        newSetting.IsMaximized = n.Value.child.IsMaximized;
                        newSetting.IsSelected = n.Value.child.IsSelected;
                        newSetting.Height = n.Value.child.Height;
                        newSetting.Width = n.Value.child.Width;
                        newSetting.Top = n.Value.child.Top;
                        newSetting.Left = n.Value.child.Left;
                        newSetting.HasData = true;
                        PlotWindowLocation = newSetting;

                        IsEditLocationData = true;
                        VMCurrentChartSetting.PlotLocationSetting = PlotWindowLocation;
                        IsEditLocationData = false;
                    }
                    else
                    {
                        // Dereferences PlotLocationSetting, so this branch needs a location to
                        // have been set earlier.
                        IsEditLocationData = true;
                        VMCurrentChartSetting.PlotLocationSetting.ArrangeMode = n.Value.ArrangeMode;
                        IsEditLocationData = false;
                    }
                }, ThreadOption.UIThread, true);

            // Only in multi-experiment views, when an Auto call is published for this key. If this
            // chart is still Manual, it runs the Auto path, which recomputes the result and clears
            // the manual flag.
            m_genotypeCallChangedEventToken = m_eventAggregator.GetEvent<GenotypeCallChangedEvent>().Subscribe((n) =>
            {
                if (m_alleleDiscriminationAnalysis.GenotypeCall == GenotypeCall.Manual)
                {
                    UpdateAlleleDiscriminationSettingsChanged(AlleleDiscriminationSettingsProperty.GenotypeCallAuto);
                }
            }, ThreadOption.PublisherThread, true, n => n.Item1 == Key && n.Item3 == GenotypeCall.Auto && IsMultipleExperimentsType == true);
        }

        /// <summary>
        /// Each token is unsubscribed and nulled separately, so calling this twice, or before any
        /// subscription, does nothing.
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();

            if (m_eventAggregator == null)
            {
                return;
            }

            if (m_alleleDiscriminationChangedToken != null)
            {
                EventAggregator.GetEvent<AlleleDiscriminationChangedEvent>().Unsubscribe(m_alleleDiscriminationChangedToken);
                m_alleleDiscriminationChangedToken = null;
            }

            if (m_generateImageEventToken != null)
            {
                m_eventAggregator.GetEvent<GenerateImageEvent>().Unsubscribe(m_generateImageEventToken);
                m_generateImageEventToken = null;
            }

            if (m_alleleGroupChangedToken != null)
            {
                m_eventAggregator.GetEvent<AlleleGroupChangedEvent>().Unsubscribe(m_alleleGroupChangedToken);
                m_alleleGroupChangedToken = null;
            }

            if (m_getPlotImageEventToken != null)
            {
                m_eventAggregator.GetEvent<Infrastructure.ReportServices.GetPlotImageEvent>().Unsubscribe(m_getPlotImageEventToken);
                m_getPlotImageEventToken = null;
            }

            if (m_plotLocationInfoEventToken != null)
            {
                m_eventAggregator.GetEvent<PlotLocationDataChangedEvent>().Unsubscribe(m_plotLocationInfoEventToken);
                m_plotLocationInfoEventToken = null;
            }

            if (m_activePlotsChangedToken != null)
            {
                m_eventAggregator.GetEvent<ActivePlotsChangedEvent>().Unsubscribe(m_activePlotsChangedToken);
                m_activePlotsChangedToken = null;
            }

            if (m_genotypeCallChangedEventToken != null)
            {
                EventAggregator.GetEvent<GenotypeCallChangedEvent>().Unsubscribe(m_genotypeCallChangedEventToken);
                m_genotypeCallChangedEventToken = null;
            }
        }

        /// <summary>
        /// Dispatches a changed setting to the matching rebuild. It does nothing until Initialize
        /// has created the settings data and the result.
        /// </summary>
        private void UpdateAlleleDiscriminationSettingsChanged(AlleleDiscriminationSettingsProperty property)
        {
            if (AlleleDiscriminationSettingData == null || m_scatterPlotResult == null)
            {
                return;
            }


            switch (property)
            {
                // Renaming a group only relabels existing series, zones and legends; no point is
                // recomputed.
                case AlleleDiscriminationSettingsProperty.AlleleAGroupName:
                case AlleleDiscriminationSettingsProperty.AlleleBGroupName:
                case AlleleDiscriminationSettingsProperty.AlleleBothGroupName:
                    UpdateLabel();
                    break;
                // Uses the same cycle-number offset as InitializeCurrentScreen: the settings value
                // is one higher than the result's.
                case AlleleDiscriminationSettingsProperty.LastCycle:
                    if (m_alleleDiscriminationAnalysis.LastCycle < 0)
                    {
                        m_alleleDiscriminationAnalysis.LastCycle = m_scatterPlotResult.GetLastCycleNumber(PlateIndex) <= 0 ? 1 : m_scatterPlotResult.GetLastCycleNumber(PlateIndex) + 1;
                        m_scatterPlotResult.SetAnalysisLastCycleNumber(PlateIndex, m_scatterPlotResult.GetLastCycleNumber(PlateIndex));
                    }
                    else
                    {
                        m_scatterPlotResult.SetAnalysisLastCycleNumber(PlateIndex, m_alleleDiscriminationAnalysis.LastCycle - 1);
                    }
                    break;
                case AlleleDiscriminationSettingsProperty.UseCt:

                    UseCT = AlleleDiscriminationSettingData.UseCt;

                    if (UseCT)
                    {//Update terms if they are not compatible
                        // A real-time term of the last-fluorescence kind makes the fluorescence
                        // term fall back to the threshold term before the rebuild.
                        if (MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.AlleleRealTimeTerm == AnalysisTerm.dRLastFluoroscence ||
                           MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.AlleleRealTimeTerm == AnalysisTerm.RLastFluoroscence ||
                           MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.AlleleRealTimeTerm == AnalysisTerm.RnLastFluoroscence)
                        {
                            //Reset the flooresence term to -ΔRn (dRns)
                            MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.FluorescenceTerm = MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.ThresholdTerm;
                        }
                    }

                    // The chart is fully rebuilt with a zoom reset, because changing to or from
                    // the threshold cycle changes both axes' units.
                    IsResetZoom = true;
                    PopulateGraph();
                    SetChartLabels();
                    SetRectangleZones();
                    break;
                // Recomputing the result first lets PopulateGraph regroup points using the freshly
                // computed groups.
                case AlleleDiscriminationSettingsProperty.ResetGenotypes:
                    ComputeResultToResetGenotypes();
                    PopulateGraph();
                    SetChartLabels();
                    SetRectangleZones();
                    break;
                // PopulateGraph, running with None in the model, marks every point Excluded; the
                // zones are then cleared in place and the manual flag dropped.
                case AlleleDiscriminationSettingsProperty.GenotypeCallNone:
                    PopulateGraph();

                    if (RectangleZones != null && RectangleZones.Count > 0)
                    {
                        RectangleZones.Clear();
                    }

                    IsManualGenotypeCalls = false;

                    break;
                // The legend is forced on the first time a chart that started with no calls
                // switches mode.
                case AlleleDiscriminationSettingsProperty.GenotypeCallManual:
                    if (m_firstInitialized)
                    {
                        VMCurrentChartSetting.ShowLegend = true;
                        m_firstInitialized = false;
                    }

                    // An empty zone set is rebuilt from the data; SetRectangleZones takes the
                    // manual path if the model is already Manual.
                    if (RectangleZones.Count == 0)
                    {
                        PopulateGraph();
                        SetRectangleZones();
                    }

                    // Runs once per switch into Manual: setting the flag publishes the change and
                    // moves the model to Manual before the user is asked.
                    if (!IsManualGenotypeCalls && ShowManualCallMessageBoxFunc != null)
                    {
                        IsManualGenotypeCalls = true;

                        // No saved configuration is treated as "show the message", so the box
                        // appears the first time.
                        ManualGenotypeCallConfiguration manualGenotypeCallConfiguration = m_userConfigManager.LoadConfig<ManualGenotypeCallConfiguration>();
                        if (manualGenotypeCallConfiguration == null)
                        {
                            manualGenotypeCallConfiguration = new ManualGenotypeCallConfiguration();
                            manualGenotypeCallConfiguration.IsShowManualGenotypeCallMessage = true;
                        }

                        if (manualGenotypeCallConfiguration.IsShowManualGenotypeCallMessage)
                        {
                            var result = ShowManualCallMessageBoxFunc();
                            // Choosing not to be asked again stores false, so later switches skip
                            // the message box.
                            manualGenotypeCallConfiguration.IsShowManualGenotypeCallMessage = !result.Item2;
                            m_userConfigManager.SaveConfig<ManualGenotypeCallConfiguration>(manualGenotypeCallConfiguration);
                        }
                    }

                    break;
                // Recomputes the result and leaves manual mode. This branch does not call
                // PopulateGraph itself.
                case AlleleDiscriminationSettingsProperty.GenotypeCallAuto:
                    if (m_firstInitialized)
                    {
                        VMCurrentChartSetting.ShowLegend = true;
                        m_firstInitialized = false;
                    }

                    ComputeResultToResetGenotypes();

                    IsManualGenotypeCalls = false;

                    break;
                // DisplayAll needs no work in this view model.
                case AlleleDiscriminationSettingsProperty.DisplayAll:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Public entry point that detaches and then reattaches everything; calling Initialize
        /// without unsubscribing first would add duplicate handlers.
        /// </summary>
        public void Refresh()
        {
            //Unsubscrube
            UnsubcribeEvents();

            //Subscribe and initialize from model
            Initialize();
        }

        #endregion

        #region Plot Methods

        /// <summary>
        /// Populate the graph with plate setup well data and ScatterPoint results in ScatterPoint AnalysisResult
        /// Method is called when switch between diff analysis type: AxA/AxB/BxB
        /// Called when user filter out well types etc
        /// </summary>
        public void PopulateGraph()
        {
            // Several early exits leave the chart cleared or unchanged: there is no result; UseCT
            // is on with an Rn or R term; the dRn last-fluorescence term has no reference dye; a
            // chart message is set; the models are missing; or there are no points.
            if (m_scatterPlotResult == null)
            {
                return;
            }

            // ShowChartMessage catches the same UseCT case and reports it as
            // "NoDataForSelectedFluorescenceTerm".
            if (UseCT && (MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.FluorescenceTerm == AnalysisTerm.Rn ||
                    MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.FluorescenceTerm == AnalysisTerm.R))
            {
                ClearChart();
                ShowChartMessage();
                return;
            }
            else if (MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.AlleleRealTimeTerm == AnalysisTerm.dRnLastFluoroscence &&
                        string.IsNullOrEmpty(m_multiPlateRunScreenSetModel[PlateIndex].PlateSetupScreenModel.PlateProtocol.ReferenceDye))
            {
                ClearChart();
                ShowChartMessage();
                return;
            }

            // The bound legend collection is emptied in place and refilled below, alongside the
            // local list that may replace it later.
            if (LegendList != null)
            {
                LegendList.Clear();
            }

            // Any message set here stops the rebuild and clears the series and zones.
            ShowChartMessage();
            if (!string.IsNullOrEmpty(ChartMessage))
            {
                ClearChart();
                return;
            }

            //Guard agains the possibility that the models are not created
            if (m_multiPlateRunScreenSetModel.AnalysisModel == null || m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel == null)
            {
                return;
            }

            //Get the ScatterPoint metrics
            Dictionary<int, List<ScatterPoint>> scatterPlotResults = new Dictionary<int, List<ScatterPoint>>();
            // The result's dictionary is keyed by plate index, with a list of points for each
            // plate.
            scatterPlotResults = m_scatterPlotResult.ScatterPlotResults;

            if (scatterPlotResults == null || scatterPlotResults.Count <= 0)
            {
                return;
            }

            // Picks the tick label format for the X axis from the fluorescence term.
            switch (FluorescenceTerm)
            {
                case AnalysisTerm.dRn:
                case AnalysisTerm.dRnLastFluoroscence:
                case AnalysisTerm.dRLastFluoroscence:
                case AnalysisTerm.dR:
                    XAxisMajorValueFormat = "0";
                    break;
                case AnalysisTerm.RnLastFluoroscence:
                case AnalysisTerm.Rn:
                case AnalysisTerm.RLastFluoroscence:
                    XAxisMajorValueFormat = "0.0";
                    break;
                default: break;
            }
            IEnumerable<ScatterPoint> filteredPoints = null;

            IList<DataSeriesInfo> dataSeriesCollection = new List<DataSeriesInfo>();
            ObservableCollection<LegendListInfo> legends = new ObservableCollection<LegendListInfo>();
            // When the result has no entry for this plate, the series list keeps its old value and
            // the legend stays empty.
            if (scatterPlotResults.ContainsKey(PlateIndex))
            {
                // Groups are visited in enum order. counter rises only for groups that have
                // points, so series indexes stay dense: if A and Both have points and B has none,
                // A gets 0 and Both gets 1.
                AlleleGroup[] alleleGroups = (AlleleGroup[])Enum.GetValues(typeof(AlleleGroup));

                int counter = 0;
                int legendCount = 0;

                foreach (AlleleGroup alleleGroup in alleleGroups)
                {
                    // The query is lazy; Count() and PopulateDataSeries each enumerate it again.
                    filteredPoints = scatterPlotResults[PlateIndex].Select(p => p).Where(p => p.AlleleGroup == alleleGroup);
                    if (filteredPoints != null && filteredPoints.Count() > 0)
                    {
                        // A legend entry is added only if this group contributed at least one
                        // series. Points can all be dropped as invalid, hidden well types or
                        // repeated replicates, and counter still rises for the group.
                        legendCount = dataSeriesCollection.Count;
                        PopulateDataSeries(filteredPoints, counter, ref dataSeriesCollection);
                        if (dataSeriesCollection.Count > legendCount)
                        {
                            // The same entry goes into two lists: legends is a local list that may
                            // replace LegendList at the end, and LegendList is the bound
                            // collection.
                            legends.Add(new LegendListInfo
                            {
                                Label = GetAlleleGroupName(alleleGroup),
                                SeriesInfo = CreateSeriesInfo(alleleGroup.ToString()),
                                DataSeriesColor = GetAlleleGroupColor(alleleGroup),
                                SeriesIndex = counter
                            });

                            LegendList.Add(new LegendListInfo
                            {
                                Label = GetAlleleGroupName(alleleGroup),
                                SeriesInfo = CreateSeriesInfo(alleleGroup.ToString()),
                                DataSeriesColor = GetAlleleGroupColor(alleleGroup),
                                SeriesIndex = counter
                            });
                        }

                        // Pushes the group colour into the matching colour property so the view's
                        // bindings refresh.
                        UpdateAlleleGroupColor(alleleGroup, GetAlleleGroupColor(alleleGroup));


                        counter++;
                    }

                    // This check runs once per group inside the loop, but the Any test on
                    // LegendList prevents a second Excluded entry, because both lists receive it
                    // together.
                    if (HasExcludedPoint)
                    {
                        if (!LegendList.Any(legend => legend.SeriesInfo.Target == AlleleGroup.AlleleExcluded.ToString()))
                        {
                            legends.Add(new LegendListInfo
                            {
                                Label = m_alleleExcludedString,
                                SeriesInfo = CreateSeriesInfo(AlleleGroup.AlleleExcluded.ToString()),
                                DataSeriesColor = GetAlleleGroupColor(AlleleGroup.AlleleExcluded),
                                SeriesIndex = legends.Count,
                            });

                            LegendList.Add(new LegendListInfo
                            {
                                Label = m_alleleExcludedString,
                                DataSeriesColor = GetAlleleGroupColor(AlleleGroup.AlleleExcluded),
                                SeriesInfo = CreateSeriesInfo(AlleleGroup.AlleleExcluded.ToString()),
                                SeriesIndex = LegendList.Count,
                            });
                        }

                    }
                }

                // A new list instance is assigned, so the property-changed event fires even when
                // the contents match.
                DataSeriesList = dataSeriesCollection;

                if (AlleleDiscriminationSettingData != null)
                {
                    // In Manual mode the legend built above is kept, and the method returns before
                    // UpdateLegend; manual zones rebuild the legend later in
                    // SetManualRectangleZones.
                    if (m_alleleDiscriminationAnalysis.GenotypeCall == GenotypeCall.Manual)
                    {
                        if (LegendList == null)
                        {
                            LegendList = legends;
                        }
                        return;
                    }
                    else if (m_alleleDiscriminationAnalysis.GenotypeCall == GenotypeCall.None)
                    {
                        // With no genotype calls every point is Excluded, so the legend is cut
                        // down to the single Excluded entry.
                        legends.Clear();
                        legends.Add(new LegendListInfo
                        {
                            Label = m_alleleExcludedString,
                            DataSeriesColor = GetAlleleGroupColor(AlleleGroup.AlleleExcluded),
                            SeriesInfo = CreateSeriesInfo(AlleleGroup.AlleleExcluded.ToString()),
                            SeriesIndex = LegendList.Count,
                        });
                    }
                }

                // Replacing the collection raises a property change; UpdateLegend then marks the
                // matching chart-setting entries as selected.
                LegendList = legends;

                UpdateLegend();
            }
        }

        /// <summary>
        /// Clears the existing collections in place, so change events are raised explicitly because
        /// the instances stay the same.
        /// </summary>
        private void ClearChart()
        {
            if (DataSeriesList != null)
            {
                DataSeriesList.Clear();
                RaisePropertyChanged(() => DataSeriesList);
            }

            if (RectangleZones != null && RectangleZones.Count > 0)
            {
                RectangleZones.Clear();
                RaisePropertyChanged(() => RectangleZones);
            }
        }

        /// <summary>
        /// Adds one DataSeriesInfo per kept point, each holding one X and one Y value. The
        /// collection is shared across all groups in PopulateGraph, so its contents affect which
        /// later points are skipped.
        /// </summary>
        private void PopulateDataSeries(IEnumerable<ScatterPoint> filteredPoints, int counter, ref IList<DataSeriesInfo> dataSeriesCollection)
        {
            foreach (ScatterPoint point in filteredPoints)
            {

                // NaN and infinite coordinates are skipped.
                if (!IsChartDataPointValid(point.XValue) || !IsChartDataPointValid(point.YValue))
                    continue;

                // Well data comes from the plate setup at the point's allele A well index. Points
                // whose well type abbreviation is in this plate's hidden well-type filter are
                // skipped next.
                AnalysisWellData data = new AnalysisWellData(m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.PlateSetupScreenModel,
                                                                           point.AlleleAWellIndex);
                //1. Filter out hidden well types
                if (m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.WellTypeFilter[PlateIndex].Contains(point.ScatterPointWellType.Abbreviation))
                {
                    continue;
                }

                // With replicates on, only the first point of each replicate is plotted, matched
                // by label text. Because the collection spans all groups, a replicate already
                // plotted under group A is also skipped under B.
                if (m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria.UseReplicates && data.Replicate != -1)
                {
                    // This query must build the label the same way as the labelling step below, or
                    // the match fails and duplicates appear.
                    IEnumerable<DataSeriesInfo> replicateCollection = dataSeriesCollection.Select(p => p).Where(p => p.Label == string.Format("{0} {1}", LocalizationManager.GetLocalizedString("Replicate"), data.Replicate));
                    if (replicateCollection.Count() > 0)
                    {
                        continue;
                    }
                }


                //2. Creat DataSeries
                DataSeriesInfo dataSeries = new DataSeriesInfo();

                dataSeries.XValues.Add(point.XValue);
                dataSeries.Values.Add(point.YValue);
                dataSeries.PlateIndex = PlateIndex;

                // Resets the shared builder without reallocating it.
                m_stringBuilder.Length = 0;

                if (m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria.UseReplicates && data.Replicate != -1)
                {
                    m_stringBuilder.AppendFormat("{0} {1}", LocalizationManager.GetLocalizedString("Replicate"), data.Replicate.ToString());
                }
                else
                {
                    // A well label is the well identifier followed by a space, unlike the
                    // "Replicate N" form above.
                    m_stringBuilder.AppendFormat("{0} ", data.WellIdentifier);
                }

                dataSeries.Label = m_stringBuilder.ToString();

                // With UseCT the tooltip term is the localized threshold-cycle name; otherwise it
                // is the description of the current fluorescence term.
                if (UseCT)
                {
                    dataSeries.FluorescenceTerm = LocalizationManager.GetLocalizedString("ThresholdCycleTerm");
                }
                else
                {
                    dataSeries.FluorescenceTerm = AnalysisTermSettings.TermsDescription[FluorescenceTerm];
                }

                // Details has the form "WellType: name", a newline, then "Genotype: group".
                // UpdateLabel splits on ':' and rewrites only the text after the second colon, so
                // this layout must stay in step with that method.
                dataSeries.Details = string.Format("{0}: {1}{2}{3}: {4}", LocalizationManager.GetLocalizedString("WellType"), data.WellName, Environment.NewLine, LocalizationManager.GetLocalizedString("Genotype"), GetAlleleGroupName(point.AlleleGroup));

                dataSeries.DataSeriesColor = GetAlleleGroupColor(point.AlleleGroup);
                SeriesInfo tag = new SeriesInfo();
                tag.Well = data.WellIdentifier;
                tag.Replicate = data.Replicate;
                tag.Target = point.AlleleGroup.ToString();
                tag.WellIndex = point.PointNumber; //Note: There is no well index in ScatterPoint class
                tag.PlateIndex = PlateIndex;

                dataSeries.WellType = data.WellType;
                dataSeries.SeriesInfo = tag;
                dataSeries.SeriesIndex = counter;
                dataSeriesCollection.Add(dataSeries);

                // With no genotype calls, the series target is set to Excluded before
                // UpdateAlleleGroupInModel runs, so the matching scatter points are stored as
                // Excluded and not included. The series colour stays the one picked for its
                // original group.
                if (m_alleleDiscriminationAnalysis != null && m_alleleDiscriminationAnalysis.GenotypeCall == GenotypeCall.None)
                {
                    dataSeries.SeriesInfo.Target = AlleleGroup.AlleleExcluded.ToString();
                    UpdateAlleleGroupInModel(dataSeries, false);
                    dataSeries.Details = string.Format("{0}: {1}{2}{3}: {4}", LocalizationManager.GetLocalizedString("WellType"), data.WellName, Environment.NewLine, LocalizationManager.GetLocalizedString("Genotype"), m_alleleExcludedString);
                }
            }
        }

        /// <summary>
        /// Besides rejecting NaN and infinity, the value's default string form must parse back as a
        /// double.
        /// </summary>
        private bool IsChartDataPointValid(double p)
        {
            double data;

            if (Double.IsNaN(p) || Double.IsInfinity(p) || !Double.TryParse(p.ToString(), out data))
            {
                return false;
            }

            return true;
        }

        #endregion

        #region Axis Title and Chart Title methods

        /// <summary>
        /// The axis terms come from the result's point type. With UseCt, the RLastFluoroscence
        /// real-time term switches to the threshold term, and any other real-time term uses the
        /// fluorescence term. Without UseCt, the dRn terms leave the titles unchanged.
        /// </summary>
        private void SetChartLabels()
        {
            //Get X and Y term setting
            if (m_scatterPlotResult != null)
            {
                // Update x,y axis labels
                string term = AnalysisTermSettings.TermsDescription[m_scatterPlotResult.ScatterPointType];

                if (AlleleDiscriminationSettingData != null && AlleleDiscriminationSettingData.UseCt)
                {
                    if (MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.AlleleRealTimeTerm == AnalysisTerm.RLastFluoroscence)
                    {
                        term = AnalysisTermSettings.TermsDescription[MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.ThresholdTerm];
                    }
                    else
                    {
                        term = AnalysisTermSettings.TermsDescription[MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.FluorescenceTerm];
                    }
                }
                else if (term == AnalysisTermSettings.TermsDescription[AnalysisTerm.dRn] || term == AnalysisTermSettings.TermsDescription[AnalysisTerm.dRnLastFluoroscence])
                {
                    // Returns before the titles are set, so the axes keep whatever text they had.
                    return;
                }

                // X describes allele A and Y describes allele B, matching the point coordinates.
                XAxisTitle = GetAxisLabel(term, m_scatterPlotResult.AlleleA);
                YAxisTitle = GetAxisLabel(term, m_scatterPlotResult.AlleleB);
            }
        }

        //Returns the appropriate axis label based on the selected raw stage
        private string GetAxisLabel(string flCtTerm, string strAllele)
        {
            // The term, wrapped in the threshold-cycle format when UseCT is on, followed by a
            // localized " For <allele>" when an allele name exists. An empty allele gives just the
            // term.
            StringBuilder sb = new StringBuilder();
            sb.Append(UseCT ? string.Format(LocalizationManager.GetLocalizedString("ThresholdCycleLabel"), flCtTerm) : flCtTerm.ToString());
            if (!string.IsNullOrEmpty(strAllele))
            {
                sb.Append(string.Format(" {0} {1}", LocalizationManager.GetLocalizedString("For"), strAllele));
            }

            return sb.ToString();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Recomputes the whole scatter result; this does nothing before InitializeCurrentScreen
        /// has set it.
        /// </summary>
        private void ComputeResultToResetGenotypes()
        {
            if (m_scatterPlotResult != null)
            {
                m_scatterPlotResult.ComputeAnalysisResult();
            }
        }

        /// <summary>
        /// A, B and Both use the names the user set in the analysis settings; None and Excluded use
        /// localized text. Any other value returns an empty string.
        /// </summary>
        public string GetAlleleGroupName(AlleleGroup alleleGroup)
        {
            string gtName = string.Empty;
            switch (alleleGroup)
            {
                case AlleleGroup.AlleleA:
                    gtName = m_alleleDiscriminationAnalysis.AlleleAGroupName;
                    break;
                case AlleleGroup.AlleleB:
                    gtName = m_alleleDiscriminationAnalysis.AlleleBGroupName;
                    break;
                case AlleleGroup.AlleleBoth:
                    gtName = m_alleleDiscriminationAnalysis.AlleleBothGroupName;
                    break;
                case AlleleGroup.AlleleNone:
                    gtName = LocalizationManager.GetLocalizedString("NoneWithoutBracket");
                    break;
                case AlleleGroup.AlleleExcluded:
                    gtName = m_alleleExcludedString;
                    break;
            }

            return gtName;
        }

        /// <summary>
        /// A colour saved in the chart settings for this group, matched by the enum name in Target,
        /// takes priority. Otherwise the fixed default brush is used and written into the backing
        /// field without a change notification.
        /// </summary>
        public string GetAlleleGroupColor(AlleleGroup alleleGroup)
        {
            string color = null;

            //Note: when user drag a rectangle add another alleleType legend, it defaults always get the hardcoded brush as previously generated
            //regardless what user configured brush might be for this specific type of alleleType legend. Goal is to keep the consistency and be as
            //close as DA compatible.

            bool found = false;

            // The search stops at the first legend entry whose target matches.
            if(VMCurrentChartSetting != null && VMCurrentChartSetting.LegendList != null && VMCurrentChartSetting.LegendList.Count != 0)
            {
                foreach(LegendListInfo legendListInfo in VMCurrentChartSetting.LegendList)
                {
                    if(legendListInfo.SeriesInfo.Target == alleleGroup.ToString())
                    {
                        color = legendListInfo.DataSeriesColor;
                        found = true;
                        break;
                    }
                }
            }

            // The fallback uses the fixed palette and ignores any colour the user configured
            // elsewhere.
            if (!found)
            {
                switch (alleleGroup)
                {
                    case AlleleGroup.AlleleA:
                        color = m_knownBrushes[0].ToString();
                        m_alleleAColorString = color;
                        break;
                    case AlleleGroup.AlleleB:
                        color = m_knownBrushes[1].ToString();
                        m_alleleBColorString = color;
                        break;
                    case AlleleGroup.AlleleBoth:
                        color = m_knownBrushes[2].ToString();
                        m_alleleBothColorString = color;
                        break;
                    case AlleleGroup.AlleleNone:
                        color = m_knownBrushes[3].ToString();
                        m_alleleNoneColorString = color;
                        break;
                    case AlleleGroup.AlleleExcluded:
                        color = m_knownBrushes[4].ToString();
                        m_removedColorString = color;
                        break;
                }
            }

            return color;
        }

        /// <summary>
        /// Renames the group part of every series tooltip, every zone and every chart legend entry,
        /// then rebuilds LegendList from the chart settings.
        /// </summary>
        private void UpdateLabel()
        {
            if (DataSeriesList == null || DataSeriesList.Count < 1)
            {
                return;
            }

            for (int i = 0; i < DataSeriesList.Count; i++)
            {
                // Example: "Well Type: Unknown", newline, "Genotype: A" splits into three parts;
                // the first two are rejoined with a colon and the new group name follows the
                // second colon.
                string[] details = DataSeriesList[i].Details.Split(':');
                if (details.Count() > 0)
                {
                    DataSeriesList[i].Details = string.Format("{0}:{1}: {2}", details[0], details[1], GetAlleleGroupName((AlleleGroup)Enum.Parse(typeof(AlleleGroup), DataSeriesList[i].SeriesInfo.Target)));
                }
            }

            //Update rectangle names
            if (RectangleZones != null && RectangleZones.Count > 0)
            {
                // Zone names follow the current group names.
                foreach (RectangleZoneData zoneData in RectangleZones)
                {
                    zoneData.Name = GetAlleleGroupName(zoneData.AlleleGroup);
                }
            }

            //Update legend list
            if (VMCurrentChartSetting != null && VMCurrentChartSetting.LegendList != null)
            {
                // Targets are parsed back into AlleleGroup, so they must hold enum names; entries
                // without a target are skipped.
                foreach (LegendListInfo legendInfo in VMCurrentChartSetting.LegendList)
                {
                    if (legendInfo.SeriesInfo.Target != null)
                        legendInfo.Label = GetAlleleGroupName((AlleleGroup)Enum.Parse(typeof(AlleleGroup), legendInfo.SeriesInfo.Target));
                }
            }

            //Raise property change
            UpdateLegendList();
        }

        /// <summary>
        /// Uses the base export with the template of one blank image and one table;
        /// CreateExportData supplies the content.
        /// </summary>
        private void ExportToPowerPoint()
        {
            ExportToPowerPoint(PowerPointService, TemplateOption.OneBlankImageOneTable);
        }

        #region Rectangle Zone methods
        /// <summary>
        /// Manual mode restores the saved zones. Any other mode computes one padded bounding box
        /// per group from the plotted series; Auto shows the boxes, and every non-manual mode
        /// stores them in the model.
        /// </summary>
        public void SetRectangleZones()
        {
            if (m_alleleDiscriminationAnalysis.GenotypeCall == GenotypeCall.Manual)
            {
                SetManualRectangleZones();
                return;
            }

            // After PopulateGraph runs in None mode every series target is Excluded, so this list
            // ends up empty.
            List<RectangleZoneData> zones = new List<RectangleZoneData>();

            // The global bounds must be calculated before the loop, because the padding for every
            // group is derived from them.
            if (DataSeriesList != null && DataSeriesList.Count > 0 && AlleleDiscriminationSettingData != null)
            {
                //Calculate min and max of Y and X
                CalculateMinMax();

                IEnumerable<DataSeriesInfo> seriesInfoByAlleleGroup = null;
                // Excluded is skipped: excluded points never get a zone.
                AlleleGroup[] alleleGroups = (AlleleGroup[])Enum.GetValues(typeof(AlleleGroup));
                foreach (AlleleGroup alleleGroup in alleleGroups)
                {
                    if (alleleGroup == AlleleGroup.AlleleExcluded)
                    {
                        continue;
                    }

                    // Series are matched to the group by the enum name stored in Target.
                    seriesInfoByAlleleGroup = DataSeriesList.Select(p => p).Where(p => p.SeriesInfo.Target == alleleGroup.ToString());
                    if (seriesInfoByAlleleGroup == null || seriesInfoByAlleleGroup.Count() < 1)
                    {
                        continue;
                    }

                    // The group's own box before padding, taken over its single-point series.
                    double minY = seriesInfoByAlleleGroup.Select(dataSeries => dataSeries.Values.Min()).Min();
                    double maxY = seriesInfoByAlleleGroup.Select(dataSeries => dataSeries.Values.Max()).Max();
                    double minX = seriesInfoByAlleleGroup.Select(dataSeries => dataSeries.XValues.Min()).Min();
                    double maxX = seriesInfoByAlleleGroup.Select(dataSeries => dataSeries.XValues.Max()).Max();

                    // Zone padding is 3% of the whole plot span, not of the group's own span, so
                    // every zone gets the same margin. Example: X from 0 to 2.0 gives xPadding = 0.06,
                    // and a group whose X runs from 0.5 to 0.9 gets a zone from 0.44 to 0.96.
                    double xPadding = (m_maxX - m_minX) * 0.03;
                    // The Y padding follows the same 3% rule as X.
                    double yPadding = (m_maxY - m_minY) * 0.03;

                    // When every X value is the same, the 3% span is zero, so the padding falls
                    // back to 1% of the value itself. Example: all X = 5.0 gives xPadding = 0.05.
                    if (xPadding == 0)
                    {
                        xPadding = System.Math.Abs(m_maxX * 0.01);
                    }

                    // When every X is 0, the 1% fallback is also 0, so a fixed 0.1 is used: a
                    // group at X = 0 gets a zone from -0.1 to 0.1.
                    if (m_minX == m_maxX && xPadding == 0)
                    {
                        xPadding = 0.1;
                    }

                    // The same zero-span and zero-value fallbacks apply to Y.
                    if (yPadding == 0)
                    {
                        yPadding = System.Math.Abs(m_maxY * 0.01);
                    }

                    if (m_minY == m_maxY && yPadding == 0)
                    {
                        yPadding = 0.1;
                    }

                    RectangleZoneData zone = new RectangleZoneData();
                    zone.Color = GetAlleleGroupColor(alleleGroup);
                    zone.MinX = minX - xPadding;
                    zone.MaxX = maxX + xPadding;
                    zone.MinY = minY - yPadding;
                    zone.MaxY = maxY + yPadding;
                    zone.Name = GetAlleleGroupName(alleleGroup);
                    zone.AlleleGroup = alleleGroup;

                    zones.Add(zone);
                }
            }

            // Only Auto replaces the drawn zones; in None mode the zones already on the chart are
            // left as they are.
            if (m_alleleDiscriminationAnalysis.GenotypeCall == GenotypeCall.Auto)
            {
                RectangleZones = new ObservableCollection<RectangleZoneData>(zones);
            }

            // The model receives the zone list itself, not a copy; the collection shown in Auto
            // mode is a separate ObservableCollection built from it.
            m_alleleDiscriminationAnalysis.RectangleZoneDataList = zones;
        }

        /// <summary>
        /// Calculate min max based on items in current DataSeriesList
        /// </summary>
        private void CalculateMinMax()
        {
            // Bounds cover every series, including excluded ones; with no series the previous
            // values are kept.
            if (DataSeriesList != null && DataSeriesList.Count > 0)
            {
                m_minY = DataSeriesList.Select(dataSeries => dataSeries.Values.Min()).Min();
                m_maxY = DataSeriesList.Select(dataSeries => dataSeries.Values.Max()).Max();
                m_minX = DataSeriesList.Select(dataSeries => dataSeries.XValues.Min()).Min();
                m_maxX = DataSeriesList.Select(dataSeries => dataSeries.XValues.Max()).Max();
            }
        }

        #endregion

        /// <summary>
        /// Update Excluded legend list
        /// </summary>
        public void AddLegend()
        {
            // Adds the Excluded entry only if it is missing, then syncs the chart legend selection
            // and copies the drawn zones into the model.
            if (!LegendList.Any(d => d.SeriesInfo.Target == AlleleGroup.AlleleExcluded.ToString()))
            {
                LegendList.Add(
                    new LegendListInfo
                    {
                        Label = m_alleleExcludedString,
                        SeriesInfo = CreateSeriesInfo(AlleleGroup.AlleleExcluded.ToString()),
                        DataSeriesBrush = ShareResources.GetBrush(GetAlleleGroupColor(AlleleGroup.AlleleExcluded)) as SolidColorBrush,
                        DataSeriesColor = GetAlleleGroupColor(AlleleGroup.AlleleExcluded),
                        SeriesIndex = LegendList.Count,
                    });

            }
            UpdateLegend();
            RaisePropertyChanged(() => LegendList);
            UpdateRectangleZones();
        }

        public void RemoveLegendList()
        {
            // Removes the Excluded entry and resyncs the chart legend and the model's zones; it
            // does nothing when no such entry exists.
            if (LegendList.Any(d => d.SeriesInfo.Target == AlleleGroup.AlleleExcluded.ToString()))
            {
                LegendListInfo removeItem = LegendList.Single(d => d.SeriesInfo.Target == AlleleGroup.AlleleExcluded.ToString());
                LegendList.Remove(removeItem);
                UpdateLegend();
                RaisePropertyChanged(() => LegendList);
                UpdateRectangleZones();
            }
        }

        /// <summary>
        /// Toggles a group's zone: an existing zone is removed, and a missing one is created in the
        /// middle of the plot. Excluded cannot be toggled, and a chart in Auto mode is switched to
        /// Manual first.
        /// </summary>
        private void UpdateAlleleGroup(AlleleGroup alleleGroup)
        {
            if (alleleGroup == AlleleGroup.AlleleExcluded)
            {
                return;
            }

            if (m_alleleDiscriminationAnalysis.GenotypeCall == GenotypeCall.Auto)
            {
                // Setting the flag publishes the Manual call and moves the model to Manual before
                // the zone is edited.
                IsManualGenotypeCalls = true;
            }

            //Find adorner
            RectangleZoneData adorner = null;
            foreach (RectangleZoneData data in RectangleZones)
            {
                if (data.AlleleGroup == alleleGroup)
                {
                    adorner = data;
                    break;
                }
            }

            //if found then it must be removed
            if (adorner != null)
            {
                RectangleZones.Remove(adorner);

                // The break right after Remove matters: changing a List during foreach makes the
                // next step of the enumeration throw.
                foreach (RectangleZoneData data in m_alleleDiscriminationAnalysis.RectangleZoneDataList)
                {
                    if (data.AlleleGroup == adorner.AlleleGroup)
                    {
                        m_alleleDiscriminationAnalysis.RectangleZoneDataList.Remove(data);
                        break;
                    }
                }

                //Remove legend data
                foreach (LegendListInfo info in LegendList)
                {
                    if (info.SeriesInfo.Target != alleleGroup.ToString())
                    {
                        continue;
                    }
                    // The legend entry is removed the same way, with a break straight after the
                    // removal.
                    LegendList.Remove(info);
                    break;
                }

                // This tells the view to reassign the points that were inside the removed zone.
                UpdateDataSeriesAction(adorner, false);

            }
            else
            {
                //Create rectangle adorner
                RectangleZoneData newAdorner = new RectangleZoneData();
                // Name and colour follow the usual lookups, so a group the user recoloured keeps
                // its colour.
                newAdorner.AlleleGroup = alleleGroup;
                newAdorner.Color = GetAlleleGroupColor(alleleGroup);
                newAdorner.Name = GetAlleleGroupName(alleleGroup);

                //Calculate min and max of Y and X
                CalculateMinMax();

                // The new zone covers the middle third of the plotted range: X from 0 to 3 gives a
                // zone from 1 to 2. When every X is 5, it becomes 4.95 to 5.05 instead.
                double overlapX = (m_maxX - m_minX) / 3;
                double overlapY = (m_maxY - m_minY) / 3;
                if (m_maxX == m_minX)
                {
                    overlapX = m_maxX * 0.01;
                    newAdorner.MinX = m_minX - overlapX;
                    newAdorner.MaxX = m_maxX + overlapX;
                }
                else
                {
                    newAdorner.MinX = m_minX + overlapX;
                    newAdorner.MaxX = m_maxX - overlapX;
                }

                if (m_minY == m_maxY)
                {
                    overlapY = m_maxY * 0.01;
                    newAdorner.MinY = m_minY - overlapY;
                    newAdorner.MaxY = m_maxY + overlapY;
                }
                else
                {
                    newAdorner.MinY = m_minY + overlapY;
                    newAdorner.MaxY = m_maxY - overlapY;
                }

                // After the zone and legend entry are added, the view is asked to pull the points
                // inside the new zone into this group, and the model copy is then synced.
                RectangleZones.Add(newAdorner);

                LegendList.Add(new LegendListInfo
                {
                    SeriesInfo = CreateSeriesInfo(alleleGroup.ToString()),
                    Label = GetAlleleGroupName(alleleGroup),
                    SeriesIndex = LegendList.Count,
                    DataSeriesColor = GetAlleleGroupColor(alleleGroup)
                });

                UpdateLegend();

                UpdateDataSeriesAction(newAdorner, true);

                //Update m_rectangleZones
                UpdateRectangleZones();
            }
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure sets the message; with no result, the
        /// message stays empty. The message is cleared first, so the chart is not blocked when
        /// everything passes.
        /// </summary>
        private void ShowChartMessage()
        {
            ChartMessage = string.Empty;

            if (m_scatterPlotResult != null)
            {
                string alleleAFluorescence = m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleADye;
                string alleleBFluorescence = m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleBDye;

                // A true result from this base-class check gives the "NoWellSelected" message.
                if (CheckWellSelectedInPlateSetup())
                {
                    ChartMessage = LocalizationManager.GetLocalizedString("NoWellSelected");
                    return;
                }

                // Rn and R have no threshold cycle, so UseCT with either term shows no data.
                if (UseCT && (MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.FluorescenceTerm == AnalysisTerm.Rn ||
                    MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.FluorescenceTerm == AnalysisTerm.R))
                {
                    ChartMessage = LocalizationManager.GetLocalizedString("NoDataForSelectedFluorescenceTerm");
                    return;
                }

                //Check if there is any reference dye selected yet.
                if (IsReferenceDyeRequired() && string.IsNullOrEmpty(m_multiPlateRunScreenSetModel[PlateIndex].PlateSetupScreenModel.PlateProtocol.ReferenceDye))
                {
                    // Only the Rn-based terms listed in IsReferenceDyeRequired need a reference
                    // dye.
                    ChartMessage = LocalizationManager.GetLocalizedString("NoReferenceDyeSpecified");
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

                // Both dyes missing, A missing and B missing each get their own message, checked
                // in that order.
                if (string.IsNullOrEmpty(alleleAFluorescence) && string.IsNullOrEmpty(alleleBFluorescence))
                {
                    ChartMessage = LocalizationManager.GetLocalizedString("AlleleDyeNoAssigned");
                    return;
                }

                if (string.IsNullOrEmpty(alleleAFluorescence))
                {
                    ChartMessage = LocalizationManager.GetLocalizedString("AlleleADyeNoAssigned");
                    return;
                }

                if (string.IsNullOrEmpty(alleleBFluorescence))
                {
                    ChartMessage = LocalizationManager.GetLocalizedString("AlleleBDyeNoAssigned");
                    return;
                }

                if (m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel != null)
                {
                    // The dye filter lists the dyes hidden on this plate; hiding both axis dyes,
                    // only X or only Y each gets its own message.
                    if(m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.DyeFilter[PlateIndex].Contains(alleleAFluorescence) && 
                        m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.DyeFilter[PlateIndex].Contains(alleleBFluorescence))
                    {
                        ChartMessage = LocalizationManager.GetLocalizedString("DyeAssociateXYHidden");
                        return;
                    }

                    if (m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.DyeFilter[PlateIndex].Contains(alleleAFluorescence))
                    {
                        ChartMessage = LocalizationManager.GetLocalizedString("DyeAssociateXHidden");
                        return;
                    }

                    if (m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.DyeFilter[PlateIndex].Contains(alleleBFluorescence))
                    {
                        ChartMessage = LocalizationManager.GetLocalizedString("DyeAssociateYHidden");
                        return;
                    }
                }

                // With no amplification data in the well result, no scatter points can exist.
                if (!m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.WellAnalysisResult].HasData)
                {
                    ChartMessage = LocalizationManager.GetLocalizedString("NoAmplificationDataAvailable");
                    return;
                }

                // An empty point list for this plate sets a message, but a plate missing from the
                // dictionary does not.
                if (m_scatterPlotResult.ScatterPlotResults.ContainsKey(PlateIndex))
                {
                    if (m_scatterPlotResult.ScatterPlotResults[PlateIndex].Count == 0)
                        ChartMessage = LocalizationManager.GetLocalizedString("NoAlleleCurveDataAvailable");
                }
            }
        }
        #endregion
        #region Rectangle Zone methods

        /// <summary>
        /// Based on the m_rectangleZones and m_alleleDiscriminationAnalysis.RectangelZoneDataList to update the list
        /// </summary>
        private void SetManualRectangleZones()
        {
            //Rebuild the rectangles
            List<RectangleZoneData> zones = new List<RectangleZoneData>();

            //Select the data from Model list which reserves the previous minX and minY etc
            bool selected;
            // Rebuilds the drawn zones from the model list. A zone also on the chart is copied as
            // it is, while a zone present only in the model is added and the view is told to
            // assign its points.
            foreach (RectangleZoneData data in m_alleleDiscriminationAnalysis.RectangleZoneDataList)
            {
                selected = false;
                if (RectangleZones != null && RectangleZones.Count > 0)
                {
                    // Iterates a snapshot of the drawn zones.
                    foreach (RectangleZoneData selectedData in (RectangleZones.ToList()))
                    {
                        if (selectedData.AlleleGroup == data.AlleleGroup)
                        {
                            selected = true;

                            RectangleZoneData newZone = new RectangleZoneData()
                            {
                                Color = data.Color,
                                MinX = data.MinX,
                                MaxX = data.MaxX,
                                MinY = data.MinY,
                                MaxY = data.MaxY,
                                Width = data.Width,
                                Height = data.Height,
                                Name = GetAlleleGroupName(data.AlleleGroup),
                                AlleleGroup = data.AlleleGroup
                            };

                            zones.Add(newZone);
                            break;
                        }
                    }
                }

                // A model zone with no drawn counterpart is new to the view, so
                // UpdateDataSeriesAction reassigns the points inside it.
                if (selected == false)
                {
                    RectangleZoneData zone = new RectangleZoneData()
                    {
                        Name = GetAlleleGroupName(data.AlleleGroup),
                        MaxX = data.MaxX,
                        MinX = data.MinX,
                        MinY = data.MinY,
                        MaxY = data.MaxY,
                        AlleleGroup = data.AlleleGroup,
                        Color = data.Color,
                        Width = data.Width,
                        Height = data.Height
                    };
                    zones.Add(zone);

                    UpdateDataSeriesAction(zone, true);
                }
            }

            //Raise property changes
            RectangleZones = new ObservableCollection<RectangleZoneData>(zones);

            // The legend is rebuilt to match the zones exactly, in zone order, with indexes 0, 1,
            // 2 and so on.
            if (LegendList.Count > 0)
            {
                LegendList.Clear();
            }

            foreach (RectangleZoneData zoneData in RectangleZones)
            {
                LegendList.Add(new LegendListInfo
                {
                    SeriesInfo = CreateSeriesInfo(zoneData.AlleleGroup.ToString()),
                    Label = zoneData.Name,
                    DataSeriesColor = zoneData.Color,
                    SeriesIndex = LegendList.Count
                });
            }


            // Syncs the chart-setting legend, then lets the view refresh every series.
            UpdateLegend();
            UpdateAllSeriesAction();
        }

        /// <summary>
        /// Update the m_rectangleZones
        /// </summary>
        private void UpdateRectangleZones()
        {
            // Makes the model's zone list match the drawn zones. The model keeps its own
            // instances, so later edits to a drawn zone reach the model only through this method
            // or UpdateRectangleZone.
            bool found = false;

            //Remove the pre-existings
            foreach (RectangleZoneData rectangle in m_alleleDiscriminationAnalysis.RectangleZoneDataList.ToList())
            {
                // Model zones with no drawn zone of the same group are removed, iterating over a
                // copy.
                IEnumerable<RectangleZoneData> data = RectangleZones.Where(r => r.AlleleGroup == rectangle.AlleleGroup);
                if (data == null || data.Count() == 0)
                {
                    m_alleleDiscriminationAnalysis.RectangleZoneDataList.Remove(rectangle);
                }
            }

            // Now update previously generated rectangle if any and get new rectangle if any new created incidentally
            foreach (RectangleZoneData data in RectangleZones)
            {
                // A model zone of the same group takes every geometry, colour and name value from
                // the drawn zone.
                found = false;
                foreach (RectangleZoneData modelZone in m_alleleDiscriminationAnalysis.RectangleZoneDataList)
                {
                    if (data.AlleleGroup == modelZone.AlleleGroup)
                    {
                        modelZone.Color = data.Color;
                        modelZone.MinX = data.MinX;
                        modelZone.MaxX = data.MaxX;
                        modelZone.MinY = data.MinY;
                        modelZone.MaxY = data.MaxY;
                        modelZone.Width = data.Width;
                        modelZone.Height = data.Height;
                        modelZone.Name = data.Name;
                        found = true;
                        break;
                    }
                }

                // Unmatched drawn zones get a new model copy, except Excluded, which is never
                // stored.
                if (!found && data.AlleleGroup != AlleleGroup.AlleleExcluded)
                {
                    //Create new instance each time
                    RectangleZoneData zone = new RectangleZoneData()
                    {
                        Color = data.Color,
                        MinX = data.MinX,
                        MaxX = data.MaxX,
                        MinY = data.MinY,
                        MaxY = data.MaxY,
                        Width = data.Width,
                        Height = data.Height,
                        Name = data.Name,
                        AlleleGroup = data.AlleleGroup
                    };

                    m_alleleDiscriminationAnalysis.RectangleZoneDataList.Add(zone);
                }
            }
        }

        /// <summary>
        /// Dragg rectangle area while side panel - Limit Adorner List UI
        /// </summary>
        /// <param name="data">Latest up-to-date data received from Plot UI</param>
        public void UpdateRectangleZone(RectangleZoneData data)
        {
            // Copies a dragged zone's values onto the model entry of the same group; an unknown
            // group is ignored and the drawn collection is not changed.
            RectangleZoneData zoneData = null;
            foreach (RectangleZoneData zone in m_alleleDiscriminationAnalysis.RectangleZoneDataList)
            {
                if (zone.AlleleGroup == data.AlleleGroup)
                {
                    zoneData = zone;
                    break;
                }
            }

            if (zoneData == null)
            {
                return;
            }

            zoneData.Color = data.Color;

            zoneData.Width = data.Width;
            zoneData.Height = data.Height;
            zoneData.MaxX = data.MaxX;
            zoneData.MinX = data.MinX;
            zoneData.MaxY = data.MaxY;
            zoneData.MinY = data.MinY;
            zoneData.Name = data.Name;
        }

        #endregion
        private SeriesInfo CreateSeriesInfo(string target)
        {
            // Legend placeholder keyed only by target: WellIndex and Replicate are -1 and Well is
            // "-".
            return new SeriesInfo
            {
                Target = target,
                WellIndex = -1,
                Replicate = -1,
                Well = "-"
            };
        }

        private void UpdateLegend(AlleleGroup target)
        {
            // Selects the chart-setting legend entry for the group, or adds a fully populated,
            // selected entry when none exists.
            if (VMCurrentChartSetting == null || VMCurrentChartSetting.LegendList == null)
            {
                return;
            }

            //Update the IsVisible property
            if (VMCurrentChartSetting.LegendList.Any(d => d.SeriesInfo.Target == target.ToString()))
            {
                // Single is reached only after Any found a match, so at least one entry exists.
                LegendListInfo selectedItem = VMCurrentChartSetting.LegendList.Single(d => d.SeriesInfo.Target == target.ToString());
                selectedItem.IsSelected = true;
            }
            else
            {
                // Default and current labels and colours all start from the same lookups, so the
                // entry begins in its default state.
                VMCurrentChartSetting.LegendList.Add(
                    new LegendListInfo
                    {
                        Label = GetAlleleGroupName(target),
                        DataSeriesBrush = ShareResources.GetBrush(GetAlleleGroupColor(target)) as SolidColorBrush,
                        DataSeriesColor = GetAlleleGroupColor(target),
                        DefaultDataSeriesColor = GetAlleleGroupColor(target),
                        DefaultLabel_UseReplicate = GetDefaultAlleleGroupName(target),
                        DefaultLabel_NotUseReplicate = GetDefaultAlleleGroupName(target),
                        Label_NotUseReplicate = GetAlleleGroupName(target),
                        Label_UseReplicate = GetAlleleGroupName(target),
                        SeriesIndex = VMCurrentChartSetting.LegendList.Count,
                        SeriesInfo = CreateSeriesInfo(target.ToString()),
                        OriginalDataSeriesColor = GetAlleleGroupColor(target),
                        IsSelected = true
                    });
            }
        }

        public void UpdateLegend()
        {
            // Deselects every chart-setting legend entry, then reselects or adds one for each
            // entry in LegendList.
            if (VMCurrentChartSetting == null || VMCurrentChartSetting.LegendList == null)
            {
                return;
            }
            // IsAdjusting stays true until the end of this method.
            IsAdjusting = true;
            // unselect all the alleles group legends
            if (VMCurrentChartSetting.LegendList.Count > 0)
            {
                foreach (var item in VMCurrentChartSetting.LegendList)
                {
                    if (item != null)
                    {
                        item.IsSelected = false;
                    }
                }
            }

            // set selected of legends to the allele group that we are using for allele discrimination
            foreach (var list in LegendList)
            {
                if (VMCurrentChartSetting.LegendList.Any(l => l.SeriesInfo.Target == list.SeriesInfo.Target))
                {
                    var halo = VMCurrentChartSetting.LegendList.Single(d => d.SeriesInfo.Target == list.SeriesInfo.Target);
                    halo.IsSelected = true;
                }
                else
                {
                    // Targets in LegendList come from AlleleGroup names, so parsing them back to
                    // the enum succeeds.
                    AlleleGroup targetAlleleGroup = (AlleleGroup)Enum.Parse(typeof(AlleleGroup), list.SeriesInfo.Target);
                    UpdateLegend(targetAlleleGroup);
                }

            }
            IsAdjusting = false;
        }


        public void UpdateLegendList()
        {
            // Works in the opposite direction to UpdateLegend: LegendList is rebuilt from the
            // selected chart-setting entries, and their colours are pushed onto the zones. An
            // empty chart legend leaves LegendList as it is.
            if (VMCurrentChartSetting == null || VMCurrentChartSetting.LegendList == null || VMCurrentChartSetting.LegendList.Count == 0)
            {
                return;
            }
            IsAdjusting = true;
            if (LegendList.Count > 0)
            {
                LegendList.Clear();
            }

            foreach (var item in VMCurrentChartSetting.LegendList)
            {
                if (item.IsSelected)
                {
                    LegendList.Add(new LegendListInfo { Label = item.Label, DataSeriesColor = item.DataSeriesColor, SeriesInfo = item.SeriesInfo });
                }
            }
            // A zone takes its colour from the chart legend entry with the matching group name;
            // the colour property is updated as well.
            foreach (var legendlistItem in VMCurrentChartSetting.LegendList)
            {
                foreach (var rectangleItem in RectangleZones)
                {
                    if (rectangleItem.AlleleGroup.ToString() == legendlistItem.SeriesInfo.Target)
                    {
                        rectangleItem.Color = legendlistItem.DataSeriesColor;
                        UpdateAlleleGroupColor(rectangleItem.AlleleGroup, legendlistItem.DataSeriesColor);
                        break;
                    }
                }
            }
            IsAdjusting = false;
        }
        #endregion

        #region ICleanable Members

        public void CleanUp()
        {
            // Model handlers go first, then aggregator subscriptions; the export delegate is
            // dropped before the dispose callback runs.
            UnsubcribeEvents();
            UnsubscribeEventAggregatorEvents();
            if (GetPlotsExportData != null)
            {
                GetPlotsExportData = null;
            } 
            if (DisposeAction != null)
            {
                DisposeAction();
            }
        }

        #endregion

        Infrastructure.ExportData CreateExportData(PageType pageType)
        {
            // Series, axis titles and the Y log flag are copied into the export data;
            // VMCurrentChartSetting must be set, because its axis list is read.
            Infrastructure.ExportData exportData = new Infrastructure.ExportData();
            exportData.ExportPlotData = new ExportPlotData();
            exportData.ExportPlotData.DataSeriesInfo = GetFinalDataSeries(DataSeriesList);
            exportData.ExportPlotData.XLabel = XAxisTitle ?? string.Empty;
            exportData.ExportPlotData.YLabel = YAxisTitle ?? string.Empty;
            exportData.PageType = pageType;
            // The log flag is read from the entry at index 1 of the axis settings.
            exportData.ExportPlotData.IsYLogarithmic = VMCurrentChartSetting.AxisSettings[1].IsLogarithmic;
            exportData.ResultDataKey = this.ResultDataKey;

            // The title depends on the analysis mode: consolidated text, plate name plus page, or
            // target name; other modes leave it unset.
            switch (AnalysisMode)
            {
                case AnalysisMode.Consolidated:
                    exportData.Title = string.Format("{0} {1}", LocalizationManager.Consolidated, LocalizationManager.GetLocalizedString(exportData.PageType.ToString()));
                    break;
                case AnalysisMode.Experiment:
                    // Falls back to the page name alone when PlateIndex is out of range.
                    if (m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.PlateCount > PlateIndex)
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

        ObservableCollection<PlotDataSeries> GetFinalDataSeries(IList<DataSeriesInfo> originalDataSeries)
        {
            ObservableCollection<PlotDataSeries> finalDataSeries = new ObservableCollection<PlotDataSeries>();
            // A null list exports as an empty collection.
            if (originalDataSeries == null)
                return finalDataSeries;
            PlotDataSeries dataSeries;
            foreach (var item in originalDataSeries)
            {
                dataSeries = new PlotDataSeries();
                dataSeries.PlateIndex = item.PlateIndex;
                // The plate name is looked up by each series' own plate index.
                dataSeries.PlateName = m_multiPlateRunScreenSetModel[item.PlateIndex].Name;
                dataSeries.Label = item.Label;
                dataSeries.Target = item.SeriesInfo.Target;
                // Values are copied into new DoubleCollections, so the export does not share
                // collections with the chart's series.
                dataSeries.XValues = new DoubleCollection();
                dataSeries.Values = new DoubleCollection();
                foreach (double p in item.XValues)
                {
                    dataSeries.XValues.Add(p);
                }

                foreach (double p in item.Values)
                {
                    dataSeries.Values.Add(p);
                }
                finalDataSeries.Add(dataSeries);


            }

            return finalDataSeries;
        }


        public void UpdateAlleleGroupColor(AlleleGroup group, string color)
        {
            // Goes through the properties, so a change event fires only when the colour actually
            // differs.
            switch (group)
            {
                case AlleleGroup.AlleleA:
                    AlleleAColor = color;
                    break;
                case AlleleGroup.AlleleB:
                    AlleleBColor = color;
                    break;
                case AlleleGroup.AlleleBoth:
                    AlleleBothColor = color;
                    break;
                case AlleleGroup.AlleleNone:
                    AlleleNoneColor = color;
                    break;
                case AlleleGroup.AlleleExcluded:
                    RemovedColor = color;
                    break;
            }
        }

        public void UpdateAlleleGroupName(AlleleGroup alleleGroup, string name)
        {
            // Stores the name for A, B or Both in the settings; None and Excluded names are not
            // stored. The drawn zone of the group is renamed, but series and legends are not
            // touched here.
            if (PlateRunScreenSetModel != null && PlateRunScreenSetModel.AnalysisScreenModel != null &&
                PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria != null &&
                PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings != null)
            {
                AlleleDiscriminationAnalysis data = PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings;
                switch (alleleGroup)
                {
                    case AlleleGroup.AlleleA:
                        data.AlleleAGroupName = name;
                        break;
                    case AlleleGroup.AlleleB:
                        data.AlleleBGroupName = name;
                        break;
                    case AlleleGroup.AlleleBoth:
                        data.AlleleBothGroupName = name;
                        break;
                }

                // Single runs only after Any has confirmed a match.
                if (RectangleZones != null && RectangleZones.Count > 0)
                {
                    if (RectangleZones.Any(d => d.AlleleGroup == alleleGroup))
                    {
                        RectangleZoneData adorner = RectangleZones.Single(d => d.AlleleGroup == alleleGroup);
                        if(adorner != null)
                        {
                            adorner.Name = name;
                        }
                    }
                }
            }
        }

        private string GetDefaultAlleleGroupName(AlleleGroup alleleGroup)
        {
            string gtName = string.Empty;
            switch (alleleGroup)
            {
                case AlleleGroup.AlleleA:
                    gtName = LocalizationManager.GetLocalizedString("HomoAlleleA");
                    break;
                case AlleleGroup.AlleleB:
                    gtName = LocalizationManager.GetLocalizedString("HomoAlleleB");
                    break;
                case AlleleGroup.AlleleBoth:
                    // The Both default joins the two dye names with a literal "and".
                    gtName = string.Format("{0} and {1}", PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleADye, PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleBDye);
                    break;
                case AlleleGroup.AlleleNone:
                    gtName = LocalizationManager.GetLocalizedString("NoneWithoutBracket");
                    break;
                case AlleleGroup.AlleleExcluded:
                    gtName = m_alleleExcludedString;
                    break;
            }

            return gtName;
        }

        public string GetAnalysisText()
        {
            // Produces text only in Experiment mode with all settings present; otherwise it
            // returns an empty string.
            string analysisText = string.Empty;
            if (AnalysisMode != AnalysisMode.Experiment || PlateRunScreenSetModel == null || PlateRunScreenSetModel.AnalysisScreenModel == null ||
                PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria == null || PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings == null ||
                AlleleDiscriminationSettingData == null)
            {
                return analysisText;
            }

            IAnalysisCriteria analysisCriteria = PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria;
            // Format arguments in order: LastCycle, A name, B name, a newline, Both name.
            analysisText = string.Format(LocalizationManager.GetLocalizedString("AlleleAnalysisSettingText"),
                analysisCriteria.AlleleDiscriminationAnalysisSettings.LastCycle,
                analysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleAGroupName,
                analysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleBGroupName,
                Environment.NewLine,
                analysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleBothGroupName
                );

            return analysisText;
        }

        private bool IsReferenceDyeRequired()
        {
            // Rn-based terms need a reference dye; the dR-based cases listed and any other term do
            // not.
            bool referenceDyeRequred = false;

            switch (FluorescenceTerm)
            {
                case AnalysisTerm.dRnLastFluoroscence:
                case AnalysisTerm.RnLastFluoroscence:
                case AnalysisTerm.Rn:
                case AnalysisTerm.RnPre:
                case AnalysisTerm.RnPost:
                case AnalysisTerm.RnPostMinusRnPre:
                    referenceDyeRequred = true;
                    break;
                case AnalysisTerm.dRLastFluoroscence: break;
                case AnalysisTerm.dR: break;
                case AnalysisTerm.RLastByRFirstFluoroscence: break;
            }

            return referenceDyeRequred;
        }

        public void UpdateAlleleGroupInModel(DataSeriesInfo dataSeries, bool isIncluded)
        {
            //Update genotype call
            Dictionary<int, List<ScatterPoint>> scatterPlotResults = new Dictionary<int, List<ScatterPoint>>();
            // Writes the series' group back into the result's points for the current plate.
            scatterPlotResults = m_scatterPlotResult.ScatterPlotResults;

            // A point matches on well type, point number and exact X and Y; the series values were
            // copied unchanged from the point, so equality holds.
            IEnumerable<ScatterPoint> genotypeInfos = scatterPlotResults[PlateIndex].Where(d => d.ScatterPointWellType == dataSeries.WellType
                                                                                    && d.PointNumber == dataSeries.SeriesInfo.WellIndex
                                                                                    && d.XValue == dataSeries.XValues[0]
                                                                                    && d.YValue == dataSeries.Values[0]);

            foreach (ScatterPoint genotypeInfo in genotypeInfos)
            {
                // The group comes from Target as it is at this moment. PopulateDataSeries sets
                // Target to Excluded first, so in None mode the points become Excluded.
                genotypeInfo.AlleleGroup = (AlleleGroup)Enum.Parse(typeof(AlleleGroup), dataSeries.SeriesInfo.Target);
                genotypeInfo.IsIncluded = isIncluded;
            }

            // After the model is written, an excluded series is retargeted to Excluded so the
            // chart follows.
            if (!isIncluded)
            {
                dataSeries.SeriesInfo.Target = AlleleGroup.AlleleExcluded.ToString();
            }
        }

        #region Events Methods

        /// <summary>
        /// This method receives a results of scatter plot, after previously the model sent with a scatter plot null 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScatterPlotResult_AnalysisResultChanged(object sender, AnalysisResultEventArgs e)
        {
            //If use Ct then get the term from TermSettings for allele real time
            if (UseCT)
            {
                // With UseCT the term is the allele real-time term; without it, the threshold
                // term.
                FluorescenceTerm = MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.AlleleRealTimeTerm;
            }
            else
            {
                FluorescenceTerm = MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.ThresholdTerm;
            }

            // A term that differs from the result's point type means the axes change, so zoom is
            // reset.
            if (FluorescenceTerm != m_scatterPlotResult.ScatterPointType)
            {
                IsResetZoom = true;
            }

            PopulateGraph();
            SetChartLabels();
            SetRectangleZones();

            // For the experiment that is currently running, the cycle reached is written back to
            // LastCycle as the result's number plus one.
            if (m_experimentService.RunningExperimentKey == Key)
            {
                PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.LastCycle = m_scatterPlotResult.GetAnalysisLastCycleNumber(PlateIndex) + 1;
            }
        }

        private void PlateProtocol_ElementChanged(object sender, ModelNew.Generic.GeneralNew.ElementChangedEventArgs e)
        {
            // Changes made while the protocol is adjusting, or during an undo or redo of plate
            // setup, are skipped; other changes rebuild the chart.
            if (m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting)
                return;
            if (m_experimentService.GetUndoRedoManager(Key, "PlateSetup").IsExecutingUndoRedo == true) return;
            PopulateGraph();
            SetChartLabels();
            SetRectangleZones();
        }

        private void MultiPlateRunScreenSetModel_PlateRemoved(object sender, EventArgs e)
        {
            // Returns to plate 0 and detaches the model handlers; the chart is rebuilt only by a
            // later Refresh.
            PlateIndex = 0;
            UnsubcribeEvents();
        }

        #endregion
    }
}
