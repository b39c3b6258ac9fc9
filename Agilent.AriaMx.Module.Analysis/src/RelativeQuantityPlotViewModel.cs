/*
 * Drives a view-model for a chart of relative quantity, or its log2 fold change, per well or
 * replicate, with optional error bars, a legend and a status message. InitializeGraph creates the
 * value collections of three chart series. PopulateGraph then filters the helper's plot data by
 * plate, well type, dye and visibility, fills the point, highlighted and error-bar series at x
 * positions 1, 2, 3…, sets axis limits and units, and rebuilds the legend from the chart setting's
 * legend list. Event-aggregator subscriptions keyed by Key, highlight updates and colour changes
 * all end in PopulateGraph, and ShowChartMessage publishes a message when the data can't be drawn.
 * Point colours are applied as the chart loads each plot element, by reading the plot data stored
 * in the series Tag at that point's index.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Math;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.Module.Analysis.Events;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using C1.WPF.C1Chart;
using Microsoft.Practices.Prism.Events;

// ReSharper disable PropertyChangedCallbackMightNotBeMainThread
// ReSharper disable ClassNeverInstantiated.Global
namespace Agilent.AriaMx.Module.Analysis
{
    using Math = System.Math;

    /// <summary>
    /// MEF creates a new instance for each import because of the NonShared policy, using the
    /// constructor marked ImportingConstructor.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class RelativeQuantityPlotViewModel : MultiExperimentsPlotsControlViewModel, ICleanable
    {
        #region Data Members
        private PlotLocationInfo m_plotWindowLocation;

        private ChartSetting m_vmCurrentChartSetting;
        private double m_yMajorUnit;
        private double m_yMinorUnit;
        private bool m_showFoldChange;
        /// <summary>
        /// Fold-change state the current points were built with; PopulateGraph checks it so that
        /// switching fold change off still forces one rebuild from log2 values back to plain
        /// quantities.
        /// </summary>
        private bool m_pointsShowFoldChange;
        private string m_chartMessage;
        private string m_xTitle;
        private string m_yTitle;
        private double m_yMin;
        private double m_yMax;
        /// <summary>
        /// Each entry pairs a point's label text with its x position; an empty list also forces
        /// PopulateGraph to rebuild the series.
        /// </summary>
        private List<KeyValuePair<object, double>> m_xAxisLabel;
        private ObservableCollection<LegendListInfo> m_legendList;
        /// <summary>
        /// Cache of frozen gradient brushes keyed by colour, filled by CreateRadialGradientBrush so
        /// each colour's brush is built once.
        /// </summary>
        private Dictionary<Color, RadialGradientBrush> m_radialBrushes;
        /// <summary>
        /// True only while the UpdateExperimentsByColorEvent handler runs PopulateGraph;
        /// GetDataSeriesColor reads it to skip the legend lookup on multi-experiment charts that
        /// don't share one colour.
        /// </summary>
        private bool m_isUpdatingExperimentByColor;
        /// <summary>
        /// Set by CleanUp; once true, PopulateGraph returns immediately.
        /// </summary>
        private bool m_isDiposing;
        private readonly Dictionary<string, SolidColorBrush> r_solidBrushes;
        /// <summary>
        /// Fill for the point that matches the first highlighted x value, applied in
        /// QtyDataSeries_PlotElementLoaded.
        /// </summary>
        private readonly SolidColorBrush r_highlightedBrush;
        /// <summary>
        /// Localized error-bar text used as the error-bar series label and as the Target key of its
        /// legend entry, which is how legend lookups tell it apart from dye entries.
        /// </summary>
        private readonly string r_errorBarString;
        private SubscriptionToken m_updateExperimentsByColorEventToken;
        private SubscriptionToken m_activePlotsChangedToken;
        private SubscriptionToken m_updateDyeColorEventToken;
        private SubscriptionToken m_updateTargetColorEventToken;
    
        #endregion Data Members

        #region Properties        
        
        /// <summary>
        /// Command: ExportToPowerPointCommand, the chart menu's Export to PowerPoint.
        /// </summary>
        public System.Windows.Input.ICommand ExportToPowerPointCommand
        {
            // Each read builds a new RelayCommand; the IPowerPoint service is resolved from the
            // service locator only when the command executes, and the chart is exported with the
            // image template option.
            get { return new RelayCommand(p => ExportToPowerPoint(Microsoft.Practices.ServiceLocation.ServiceLocator.Current.GetInstance<IPowerPoint>(), TemplateOption.Image)); }
        }

        /// <summary>
        /// When true, PopulateGraph returns without touching the chart.
        /// </summary>
        public bool IgnorePopulateChart { get; set; }
        public List<KeyValuePair<object, double>> XAxisLabel
        {
            get { return m_xAxisLabel; }
            set
            {
                m_xAxisLabel = value;
                RaisePropertyChanged(() => XAxisLabel);
            }
        }
        public RelativeQuantityPlotScreenHelper RqScreenHelper { get; set; }

        /// <summary>
        /// Flag a chart legend list update.
        /// </summary>
        public bool IsUpdatingLegendList { get; set; }

        public bool IsNewPopulatedChart { get; set; }

        /// <summary>
        /// A value of 10 makes PopulateGraph set YMin to 0.01 instead of 0 or the computed lower
        /// limit, so the minimum stays positive.
        /// </summary>
        public double LogBase { get; set; }

        public double YMajorUnit
        {
            get { return m_yMajorUnit; }
            set
            {
                if (m_yMajorUnit == value) return;
                m_yMajorUnit = value;
                RaisePropertyChanged(() => YMajorUnit);
            }
        }
        public double YMinorUnit
        {
            get { return m_yMinorUnit; }
            set
            {
                if (m_yMinorUnit == value) return;
                m_yMinorUnit = value;
                RaisePropertyChanged(() => YMinorUnit);
            }
        }

        public ChartSetting VMCurrentChartSetting
        {
            get { return m_vmCurrentChartSetting; }
            set
            {
                if (m_vmCurrentChartSetting == value) return;
                m_vmCurrentChartSetting = value;
                RaisePropertyChanged(() => VMCurrentChartSetting);
            }
        }
        public PlotLocationInfo PlotWindowLocation
        {
            get { return m_plotWindowLocation; }
            set
            {
                if (m_plotWindowLocation == value) return;
                m_plotWindowLocation = value;
                RaisePropertyChanged(() => PlotWindowLocation);
            }
        }
        /// <summary>
        /// Raises PropertyChanged on every assignment, even an unchanged one; PopulateGraph reads
        /// it to choose between log2 values and plain quantities and to pick the Y title.
        /// </summary>
        public bool ShowFoldChange
        {
            get { return m_showFoldChange; }
            set
            {
                m_showFoldChange = value;
                RaisePropertyChanged(() => ShowFoldChange);
            }
        }

        public string ChartMessage
        {
            get { return m_chartMessage; }
            set
            {
                // The early return means the error-message event below is published only when the
                // text actually changes.
                if (m_chartMessage == value)
                    return;

                m_chartMessage = value;
                RaisePropertyChanged(() => ChartMessage);

                // HasError follows the text: any non-empty message reports an error for this
                // plate, mode, target and relative-quantity plot, and an empty one clears it. The
                // event is keyed by Key so listeners can tell plot windows apart.
                var errMessageData = new PlotsErrorMessageData()
                {
                    PlateIndex = PlateIndex,
                    AnalysisMode = AnalysisMode,
                    TargetName = TargetName,
                    HasError = !string.IsNullOrEmpty(ChartMessage),
                    ErrorMessage = ChartMessage,
                    PlotType = Plots.RelativeQuantity
                };
                if (EventAggregator != null)
                {
                    EventAggregator.GetEvent<PlotErrorMessageDataChangedEvent>().Publish(new KeyValuePair<string, PlotsErrorMessageData>(Key, errMessageData));
                }                
            }
        }
        
        /// <summary>
        /// Copies of the highlighted points at the same x positions as in QtyDataSeries; its Tag
        /// holds the highlighted plot data.
        /// </summary>
        public XYDataSeries HighlightedQtyDataSeries { get; set; }

        /// <summary>
        /// One point per plotted well or replicate; after PopulateGraph its Tag is the list of
        /// RelativeQuantityPlotData in point order, which the PlotElementLoaded handler and
        /// GetFinalDataSeries read.
        /// </summary>
        public XYDataSeries QtyDataSeries { get; set; }
        /// <summary>
        /// Error bars: PopulateErrorBarSeries puts the lower bound into OpenValues and HighValues
        /// and the upper bound into CloseValues and LowValues, one entry per point that has an
        /// error-bar result.
        /// </summary>
        public HighLowOpenCloseSeries HiLoSeries { get; set; }
        
        public double YMax
        {
            get { return m_yMax; }
            set
            {
                if (m_yMax == value) return;
                m_yMax = value;
                RaisePropertyChanged(() => YMax);
            }
        }
        public double YMin
        {
            get { return m_yMin; }
            set
            {
                if (m_yMin == value) return;
                m_yMin = value;
                RaisePropertyChanged(() => YMin);
            }
        }
        public string XTitle
        {
            get { return m_xTitle; }
            set
            {
                if (m_xTitle == value) return;
                m_xTitle = value;
                RaisePropertyChanged(() => XTitle);
            }
        }
        public string YTitle
        {
            get { return m_yTitle; }
            set
            {
                if (m_yTitle == value) return;
                m_yTitle = value;
                RaisePropertyChanged(() => YTitle);
            }
        }

        /// <summary>
        /// Plates are indexed by plate index together with their analysis and filter models;
        /// PopulateGraph returns early while this, its analysis model or its filter model is null.
        /// </summary>
        public MultiPlateRunScreenSetModel MultiPlateModel { get; set; }

        public bool ImageMode { get; set; }

        public ObservableCollection<LegendListInfo> LegendList
        {
            get { return m_legendList; }
            set
            {
                m_legendList = value;
                RaisePropertyChanged(() => LegendList);
            }
        }

        /// <summary>
        /// Display error bar chart.
        /// </summary>
        public bool IsShowErrorBar { get; set; }

        /// <summary>
        /// ShowChartMessage does nothing unless this is true and clears it after computing the
        /// message, so callers set it to request one recomputation.
        /// </summary>
        public bool IsDataChanged { get; set; }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Creates the series objects, but their value collections are created only by
        /// InitializeGraph.
        /// </summary>
        [ImportingConstructor]
        public RelativeQuantityPlotViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container) : base(eventAggregator, service, container)
        {
            QtyDataSeries = new XYDataSeries();
            HiLoSeries = new HighLowOpenCloseSeries();
            HighlightedQtyDataSeries = new XYDataSeries();
            m_xAxisLabel = new List<KeyValuePair<object, double>>();
            m_legendList = new ObservableCollection<LegendListInfo>();

            r_highlightedBrush = ShareResources.GetBrush("#FF2B79FE") as SolidColorBrush;
            m_radialBrushes = new Dictionary<Color, RadialGradientBrush>();
            r_solidBrushes = new Dictionary<string, SolidColorBrush>();
            r_errorBarString = LocalizationManager.GetLocalizedString("ErrorBar");

            // Hands CreateExportData to the base class export hook; CleanUp sets the hook back to
            // null.
            GetPlotsExportData = CreateExportData;
        }

        public RelativeQuantityPlotViewModel(string key, IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container)
            : this(eventAggregator, service, container)
        {
            Key = key;            
            // The `as` cast yields null when the experiment stored under this key is of another
            // type.
            MultiPlateRunScreenSetModel = container.GetExperiment(key) as MultiPlateRunScreenSetModel;                        
        }

        #endregion

        #region Methods

        /// <summary>
        /// Configures the charts. This is called via the View and is done here in the view Model since
        /// this is trivial chart functionality that has nothing to do with the view.
        /// </summary>
        public void InitializeGraph()
        {
            // PopulateGraph and ClearChart clear and fill these collections, so this method has to
            // run before either; the Y title below also reads RqScreenHelper, which must be set by
            // then.
            QtyDataSeries.ChartType = ChartType.LineSymbols;

            QtyDataSeries.XValues = new DoubleCollection();
            QtyDataSeries.Values = new DoubleCollection();
            HighlightedQtyDataSeries.ChartType = ChartType.LineSymbols;
            HighlightedQtyDataSeries.XValues = new DoubleCollection();
            HighlightedQtyDataSeries.Values = new DoubleCollection();

            // A high-low-open-close series draws the error bars: each x value gets a bar spanning
            // its low and high values, with a symbol stroke of 2.
            HiLoSeries.ChartType = ChartType.HighLowOpenClose;
            HiLoSeries.XValues = new DoubleCollection();
            HiLoSeries.HighValues = new DoubleCollection();
            HiLoSeries.OpenValues = new DoubleCollection();
            HiLoSeries.CloseValues = new DoubleCollection();
            HiLoSeries.LowValues = new DoubleCollection();
            HiLoSeries.SymbolStrokeThickness = 2;            

            // The X title joins the localized well and replicate words with a slash; the Y title
            // names log fold change or relative quantity, followed by the threshold term's
            // description.
            XTitle = string.Format("{0}/{1}", LocalizationManager.GetLocalizedString("WellId"), LocalizationManager.GetLocalizedString("Replicate"));
            YTitle = string.Format("{0} ({1})", (ShowFoldChange ? LocalizationManager.GetLocalizedString("LogFoldChange") : LocalizationManager.GetLocalizedString("RelativeQuantity")),
                AnalysisTermSettings.TermsDescription[RqScreenHelper.ThresholdType]);
        }

        /// <summary>
        /// Returns a y range centred on zero that covers minY and maxY with padding. Trace for minY
        /// = -2 and maxY = 3: the bounds padded by 10% are -2.1 and 3.1, the top rounds up to about
        /// 3.419, the floored bottom is -3, and both limits become ±3.419.
        /// </summary>
        public void GetMaxMinY(double minY, double maxY, out double minRangeY, out double maxRangeY)
        {
            // count from range
            if (maxY == 0)
            {
                // A zero maximum is treated as 1, so an all-zero data set still gets a non-empty
                // range.
                maxY = 1;
            }

            // yRange is maxY minus the magnitude of minY: for minY = -2 and maxY = 3 it is 1, and
            // for minY = 1 and maxY = 3 it is 2.
            double yRange = maxY;
            if (minY > 0)
                yRange -= minY;
            else yRange += minY;

            // Pads both ends by 10% of yRange; in the example above this gives bounds of -2.1 and
            // 3.1.
            double yOffset = yRange * 0.1;
            double timeboundDown = minY - yOffset;
            double timeboundUp = maxY + yOffset;

            // Takes the larger magnitude (3.1), adds another 10% and rounds up to a step of
            // 1/(10·magnitude): 3.41 × 31 = 105.71, ceiling 106, and 106 / 31 ≈ 3.419.
            double maxValue = Math.Max(Math.Abs(timeboundDown), Math.Abs(timeboundUp));

            double addExtra = 0.1 * maxValue;
            double ee = 10 * maxValue;
            maxValue = (Math.Ceiling((maxValue + addExtra) * ee))/ee;

            // min = floor int
            
            minRangeY = minY != 0 ? Math.Floor(timeboundDown) : 0;
            // The lower limit is the padded minimum floored to an integer (-3 for -2.1), or 0 when
            // minY is exactly 0.
            maxRangeY = maxValue;

            var max = Math.Max(Math.Abs(minRangeY), Math.Abs(maxRangeY));

            // Both limits take the larger magnitude, so the axis is always symmetric around zero.
            minRangeY = -max;
            maxRangeY = max;
        }

        /// <summary>
        /// Populates error bar series for plot.
        /// </summary>
        /// <param name="plateIndex"></param>
        /// <param name="plotData"></param>
        /// <param name="HiLoSeries"></param>
        /// <param name="xValue"></param>
        private void PopulateErrorBarSeries(int plateIndex, RelativeQuantityPlotData plotData, HighLowOpenCloseSeries HiLoSeries, int xValue)
        {
            // Error bars are added only for plates analysed with replicates and for points with a
            // positive replicate number; in any other case HiLoSeries gets no entry for this
            // point.
            if (!MultiPlateModel[plateIndex].AnalysisScreenModel.AnalysisCriteria.UseReplicates) return;

            var errorBars = MultiPlateModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.ErrorBarsAnalysisResult] as ErrorBarsAnalysisResult;
            int replicate = plotData.Replicate;
            if (replicate <= 0) return;
            if (errorBars == null) return;

            // Experiment mode reads ErrorBarResult and the other modes read
            // ErrorBarResultByTarget; both are nested by plate, term, dye name and replicate.
            var errorBarResult = AnalysisMode == AnalysisMode.Experiment
                ? errorBars.ErrorBarResult
                : errorBars.ErrorBarResultByTarget;
            
            if (errorBarResult.Count <= 0) return;

            AnalysisTerm term = plotData.ActiveFluorescenceTerm;
            string dyeName = plotData.DyeName;
            // A missing key at any level means this point gets no error bar and no x entry in
            // HiLoSeries.
            if (errorBarResult.ContainsKey(plateIndex) && errorBarResult[plateIndex].ContainsKey(term) &&
                errorBarResult[plateIndex][term].ContainsKey(dyeName) && errorBarResult[plateIndex][term][dyeName].ContainsKey(replicate))
            {
                var errorBar = errorBarResult[plateIndex][term][dyeName][replicate];
                // The centre is log2 of the geometric mean and is used only by the fold-change
                // branch below; outside fold-change mode, UpperSem and LowerSem are plotted as
                // they are.
                double center = Math.Log(errorBar.GeometricMean, 2);
                double upper = errorBar.UpperSem;
                double lower = errorBar.LowerSem;
                HiLoSeries.XValues.Add(xValue);
                HiLoSeries.ConnectionStrokeThickness = 2;

                // Removing the handler before adding it keeps exactly one subscription, because
                // this runs for every point on every rebuild.
                HiLoSeries.PlotElementLoaded -= HiLoSeries_PlotElementLoaded;
                HiLoSeries.PlotElementLoaded += HiLoSeries_PlotElementLoaded;

                // In fold-change mode a positive bound is moved to log2, and upperVal and lowerVal
                // hold each bound's distance from the centre. Example: mean 4, upper 8, lower 2
                // gives centre 2, bounds 3 and 1. A non-positive upper bound collapses onto the
                // centre, and the lower bound is converted only when the upper one lies above the
                // centre.
                if (ShowFoldChange)
                {
                    double upperVal = 0;
                    if (upper > 0)
                    {
                        upper = Math.Log(upper, 2);
                        upperVal = upper - center;
                    }
                    else
                    {
                        upper = center;
                    }
                    double lowerVal = 0;
                    if (upperVal > 0)
                    {
                        if (lower > 0)
                        {
                            lower = Math.Log(lower, 2);
                            lowerVal = center - lower;
                        }
                        else
                        {
                            lower = center;
                        }
                        // If the lower side has zero length, because the lower bound was
                        // non-positive or equals the centre, the upper bound is pulled back to the
                        // centre as well.
                        if (lowerVal == 0)
                        {
                            upper = center;
                        }
                    }
                }

                // Infinite bounds, such as a centre taken from a zero geometric mean, are plotted
                // at 0.
                if (double.IsInfinity(lower)) lower = 0;
                if (double.IsInfinity(upper)) upper = 0;
                // PopulateGraph later takes the maximum of CloseValues and the minimum of
                // OpenValues when fitting the y axis, so Close carries the upper bound and Open
                // the lower one.
                HiLoSeries.HighValues.Add(lower);
                HiLoSeries.LowValues.Add(upper);
                HiLoSeries.OpenValues.Add(lower);
                HiLoSeries.CloseValues.Add(upper);
            }
        }

        /// <summary>
        /// Sets the highlighted data series.
        /// </summary>
        /// <param name="highlightedPlotData"></param>
        /// <param name="isHighlighted"></param>
        public void SetHighlightedGraphData(RelativeQuantityPlotData highlightedPlotData, bool isHighlighted)
        {
            // Returns without change while the model, the plate's analysis screen model or its
            // criteria are missing.
            if ((MultiPlateModel == null) || (MultiPlateModel.PlateCount < PlateIndex) || (MultiPlateModel[PlateIndex].AnalysisScreenModel == null) || (MultiPlateModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria == null)) return;

            // Without replicates, or for a point with no replicate, a match needs the same plate,
            // well, replicate and dye, and the stored point must be selected. With replicates,
            // every point of the same plate, replicate and dye matches, so a whole replicate group
            // is highlighted together.
            bool isSelectedScreen = !MultiPlateModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria.UseReplicates ||
                                    (MultiPlateModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria.UseReplicates && highlightedPlotData.Replicate <= 0);
            if (RqScreenHelper != null)
            {
                for (int i = 0; i < RqScreenHelper.PlotDataSet.Count; i++)
                {
                    bool found = false;
                    var plotData = RqScreenHelper.PlotDataSet[i];
                    if (isSelectedScreen)
                    {
                        if ((highlightedPlotData.PlateIndex == plotData.PlateIndex) &&
                            (highlightedPlotData.WellIndex == plotData.WellIndex) &&
                            (highlightedPlotData.Replicate == plotData.Replicate) &&
                            (highlightedPlotData.DyeName == plotData.DyeName) &&
                            plotData.IsSelected)
                        {
                            found = true;
                        }
                    }
                    else if ((highlightedPlotData.PlateIndex == plotData.PlateIndex) && (highlightedPlotData.Replicate == plotData.Replicate) && (highlightedPlotData.DyeName == plotData.DyeName))
                    {
                        found = true;
                    }

                    if (found)
                    {
                        plotData.IsHighlighted = isHighlighted;
                        if (isHighlighted)
                        {
                            // Visibility before highlighting is remembered so that removing the
                            // highlight restores it, and highlighted points are forced visible.
                            // Points that don't match keep their state, and the graph is not
                            // repopulated here.
                            plotData.IsVisibleBeforeHighlighted = plotData.Visible;
                        }                        
                        plotData.Visible = isHighlighted || plotData.IsVisibleBeforeHighlighted;
                    }                    
                }
            }
        }

        /// <summary>
        /// Each subscription is filtered to this view-model's Key, and some also to the
        /// relative-quantity plot. Each is delivered on the UI thread and held with a strong
        /// reference, and its token is kept for UnsubscribeEventAggregatorEvents.
        /// </summary>
        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();

            // The flag is set around PopulateGraph so GetDataSeriesColor knows a
            // colour-by-experiment update is running.
            m_updateExperimentsByColorEventToken =
                m_eventAggregator.GetEvent<UpdateExperimentsByColorEvent>().Subscribe(n =>
                {
                    ApplySameColorAcrossExperiment = n.Value.Item2.IsEnabled;
                    MultiExperimentsTracesData = n.Value.Item2.TracesData;
                    m_isUpdatingExperimentByColor = true;
                    PopulateGraph();
                    m_isUpdatingExperimentByColor = false;

                }, ThreadOption.UIThread, true, n => (n.Key == Key) && n.Value.Item1 == Plots.RelativeQuantity);

            // When the active plots change for this plot, the fluorescence term is set equal to
            // the threshold term; PopulateGraph and ShowChartMessage treat an R or Rn fluorescence
            // term as having no data.
            m_activePlotsChangedToken = m_eventAggregator.GetEvent<ActivePlotsChangedEvent>().Subscribe(n =>
            {
                if (MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.FluorescenceTerm !=
                    MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.ThresholdTerm)
                {
                    MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.FluorescenceTerm =
                        MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.ThresholdTerm;
                }
            }, ThreadOption.UIThread, true, 
            n => (n.Key == Key) && n.Value.Item2 == Plots.RelativeQuantity);

            // Resets one dye's legend colour from the dye configuration, then rebuilds the chart.
            m_updateDyeColorEventToken =
                m_eventAggregator.GetEvent<UpdateDyeColorEvent>().Subscribe(n =>
                {
                    UpdateDyeColor(n.Value);
                    PopulateGraph();
                }, ThreadOption.UIThread, true, n => n.Key == Key);

            // A target colour change resets every legend entry's colour; UpdateDyeColor() rebuilds
            // the chart itself.
            m_updateTargetColorEventToken =
                m_eventAggregator.GetEvent<UpdateTargetColorEvent>().Subscribe(n =>
                {
                    UpdateDyeColor();                    
                }, ThreadOption.UIThread, true, n => n.Key == Key);
        }

        /// <summary>
        /// Each token is unsubscribed and then nulled, so a second call skips it.
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();

            if (m_eventAggregator == null)
            {
                return;
            }

            if (m_updateExperimentsByColorEventToken != null)
            {
                m_eventAggregator.GetEvent<UpdateExperimentsByColorEvent>().Unsubscribe(m_updateExperimentsByColorEventToken);
                m_updateExperimentsByColorEventToken = null;
            }

            if (m_activePlotsChangedToken != null)
            {
                m_eventAggregator.GetEvent<ActivePlotsChangedEvent>().Unsubscribe(m_activePlotsChangedToken);
                m_activePlotsChangedToken = null;
            }

            if (m_updateDyeColorEventToken != null)
            {
                m_eventAggregator.GetEvent<UpdateDyeColorEvent>().Unsubscribe(m_updateDyeColorEventToken);
                m_updateDyeColorEventToken = null;
            }

            if (m_updateTargetColorEventToken != null)
            {
                m_eventAggregator.GetEvent<UpdateTargetColorEvent>().Unsubscribe(m_updateTargetColorEventToken);
                m_updateTargetColorEventToken = null;
            }
        }

        /// <summary>
        /// Populates the Chart with data. It must be called whenever some property changes.
        /// </summary>
        public void PopulateGraph()
        {
            // Returns without change during cleanup, when population is suppressed, when
            // PlateIndex is past the plate count, or while the model, its analysis model or its
            // filter model is missing.
            if (m_isDiposing || IgnorePopulateChart) return;

            if (m_multiPlateRunScreenSetModel.PlateCount <= PlateIndex)
                return;

            if (MultiPlateModel == null || MultiPlateModel.AnalysisModel == null || MultiPlateModel.AnalysisModel.FilterModel == null)
                return;

            // An R or Rn fluorescence term, or a dRn threshold on a plate with no reference dye,
            // empties the chart through ClearChart, which also refreshes the message.
            if (MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.FluorescenceTerm == AnalysisTerm.R ||
                MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.FluorescenceTerm == AnalysisTerm.Rn ||
                ((RqScreenHelper.ThresholdType == AnalysisTerm.dRn) && string.IsNullOrEmpty(MultiPlateModel[PlateIndex].PlateSetupScreenModel.PlateProtocol.ReferenceDye)))
            {
                ClearChart();
                return;
            }
           
            // Set to true on every call that passes the guards above.
            IsNewPopulatedChart = true;
            // The series are rebuilt when an axis is auto-limited, when fold change is shown or was
            // shown by the existing points, and when the chart has no points (each point has its
            // label). Otherwise the existing points and limits are kept and only the major unit
            // and message are refreshed.
            if (VMCurrentChartSetting.AxisSettings[0].IsAutoLimit || VMCurrentChartSetting.AxisSettings[1].IsAutoLimit || ShowFoldChange
                || m_pointsShowFoldChange || XAxisLabel.Count == 0)
            {
                // A logarithmic y axis gets fixed units of 10 and 0.5; a linear axis gets its
                // major unit after the rebuild.
                if (VMCurrentChartSetting.AxisSettings[1].IsLogarithmic)
                {
                    YMinorUnit = 0.5;
                    YMajorUnit = 10;
                }

                HiLoSeries.Label = r_errorBarString;

                // Without a helper or plot data the method returns here, before the legend, unit
                // and message updates at its end.
                if (RqScreenHelper == null || RqScreenHelper.PlotDataSet == null)
                    return;

                QtyDataSeries.ConnectionFill = Brushes.BlueViolet;   
                HighlightedQtyDataSeries.ConnectionFill=Brushes.DodgerBlue;                

                // Records the mode used for these points and empties every series so they are
                // refilled from scratch.
                m_pointsShowFoldChange = ShowFoldChange;
                XAxisLabel.Clear();
                QtyDataSeries.XValues.Clear();
                QtyDataSeries.Values.Clear();
                HighlightedQtyDataSeries.XValues.Clear();
                HighlightedQtyDataSeries.Values.Clear();
                HiLoSeries.XValues.Clear();
                HiLoSeries.HighValues.Clear();
                HiLoSeries.OpenValues.Clear();
                HiLoSeries.CloseValues.Clear();
                HiLoSeries.LowValues.Clear();

                // x positions start at 1 and rise by one per plotted point; dyeNameList collects
                // one dye name per point for the legend.
                var index = 1;
                var dyeNameList = new List<string>();
                // Points are drawn only when some selected well is a calibrator; otherwise the
                // series stay empty and the legend update below deselects every entry.
                if (IsCalibratorWellsSelected())
                {
                    IList<RelativeQuantityPlotData> tagList = new List<RelativeQuantityPlotData>();
                    IList<RelativeQuantityPlotData> highlightedTagList = new List<RelativeQuantityPlotData>();

                    foreach (var plotData in RqScreenHelper.PlotDataSet)
                    {
                        string dyeName = plotData.DyeName;
                        // In Target mode only points whose dye equals TargetName are plotted.
                        if (AnalysisMode == AnalysisMode.Target && dyeName != TargetName)
                        {
                            continue;
                        }

                        if (!string.IsNullOrEmpty(dyeName))
                        {
                            QtyDataSeries.Label = dyeName;
                        }

                        // A point on a plate beyond the plate count stops the method at once,
                        // leaving the series as filled so far and skipping the legend, unit and
                        // message updates.
                        if (plotData.PlateIndex >= MultiPlateModel.PlateCount)
                        {
                            return;
                        }

                        // Hidden points are skipped unless this is an off-screen plot, which plots
                        // them regardless.
                        if (!plotData.Visible && !IsOffscreenPlot)
                        {
                            continue;
                        }

                        // Points on filtered plates, or whose well type or dye is in that plate's
                        // filter, are left out; in Experiment mode so is any point from another
                        // plate.
                        if (MultiPlateModel.IsPlateFiltered(plotData.PlateIndex)) continue;
                        if (MultiPlateModel.AnalysisModel.FilterModel.WellTypeFilter[plotData.PlateIndex].Contains(plotData.WellTypeName)) continue;
                        if (MultiPlateModel.AnalysisModel.FilterModel.DyeFilter[plotData.PlateIndex].Contains(dyeName)) continue;
                        if (AnalysisMode == AnalysisMode.Experiment && plotData.PlateIndex != PlateIndex) continue;

                        // A highlighted point is added to both series at the same x, so the
                        // highlighted series lies over it.
                        var isHighlighted = plotData.IsHighlighted;
                        if (isHighlighted)
                        {
                            HighlightedQtyDataSeries.XValues.Add(index);
                        }
                        QtyDataSeries.XValues.Add(index);
                        dyeNameList.Add(dyeName);
                        // The label uses the replicate number when the plate uses replicates and
                        // the point has one, and the well identifier otherwise, joined to the dye:
                        // replicate 2 of dye "T1" gives "2-T1". The index++ in the label step
                        // moves x on for the next point.
                        var wellOrReplicate = MultiPlateModel[plotData.PlateIndex].AnalysisScreenModel.AnalysisCriteria.UseReplicates && plotData.Replicate != -1 ? plotData.Replicate.ToString() : plotData.WellIdentifier;
                        m_xAxisLabel.Add(new KeyValuePair<object, double>(string.Format("{0}-{1}", wellOrReplicate, dyeName), index++));
                        if (ShowFoldChange)
                        {
                            // Fold change plots log2 of the relative quantity: 4 becomes 2, 0.5
                            // becomes -1 and 1 becomes 0.
                            var val = Math.Log(plotData.RelativeQuantity, 2);
                            if (isHighlighted)
                                HighlightedQtyDataSeries.Values.Add(val);
                            QtyDataSeries.Values.Add(val);
                        }
                        else
                        {
                            if (isHighlighted)
                                HighlightedQtyDataSeries.Values.Add(plotData.RelativeQuantity);
                            QtyDataSeries.Values.Add(plotData.RelativeQuantity);
                        }
                        // This per-point Tag is replaced by tagList after the loop. The list's
                        // order matches the x positions, which the PlotElementLoaded handler and
                        // GetFinalDataSeries rely on.
                        QtyDataSeries.Tag = plotData;
                        if (isHighlighted)
                            highlightedTagList.Add(plotData);
                        tagList.Add(plotData);
                        // index was already advanced when the label was added, so index - 1 is
                        // this point's x.
                        PopulateErrorBarSeries(plotData.PlateIndex, plotData, HiLoSeries, index - 1);
                    }
                    QtyDataSeries.Tag = tagList;
                    HighlightedQtyDataSeries.Tag = highlightedTagList;

                    // Detaching before attaching keeps a single handler on the series across
                    // rebuilds.
                    QtyDataSeries.PlotElementLoaded -= QtyDataSeries_PlotElementLoaded;
                    QtyDataSeries.PlotElementLoaded += QtyDataSeries_PlotElementLoaded;
                    if (highlightedTagList.Count <= 0)
                    {
                        HighlightedQtyDataSeries.Display = SeriesDisplay.Hidden;
                    }
                    // With an automatic x limit the axis spans 0 to index, one past the last
                    // point: five points at 1..5 give 0..6, which leaves one unit of space on each
                    // side.
                    if (VMCurrentChartSetting.AxisSettings[0].IsAutoLimit)
                    {
                        VMCurrentChartSetting.Xmin = VMCurrentChartSetting.DefaultXmin = 0;
                        VMCurrentChartSetting.Xmax = VMCurrentChartSetting.DefaultXmax = index;
                    }

                    // Extremes default to 0 when there are no points or no error bars, so the
                    // range then includes zero.
                    double max = 0;
                    double min = 0;

                    if (QtyDataSeries.Values.Count > 0)
                    {
                        max = QtyDataSeries.Values.Max();
                        min = QtyDataSeries.Values.Min();
                    }

                    double maxRes = 0;
                    double minRes = 0;

                    if (HiLoSeries.HighValues.Count > 0)
                    {
                        maxRes = HiLoSeries.CloseValues.Max();
                        minRes = HiLoSeries.OpenValues.Min();
                    }

                    // A NaN error-bar extreme is ignored and the point range is widened by one
                    // instead; otherwise the range covers both points and bars.
                    double yHigh = double.IsNaN(maxRes) ? max + 1 : Math.Max(max, maxRes);
                    double yLow = double.IsNaN(minRes) ? min - 1 : Math.Min(min, minRes);
                    
                    if (ShowFoldChange)
                    {
                        YTitle = string.Format("{0} ({1})", LocalizationManager.GetLocalizedString("LogFoldChange"), AnalysisTermSettings.TermsDescription[RqScreenHelper.ThresholdType]);
                        double minRangeY;
                        double maxRangeY;
                        // Fold-change limits come from GetMaxMinY, and the symmetric range is
                        // applied only when it is non-empty. YMin is then overwritten with 0.01 on
                        // a base-10 log axis, or with the computed lower limit otherwise.
                        GetMaxMinY(yLow, yHigh, out minRangeY, out maxRangeY);
                        if (minRangeY < maxRangeY)
                        {
                            YMax = maxRangeY;
                            YMin = minRangeY;
                        }
                        YMin = LogBase == 10 ? 0.01 : minRangeY;
                    }
                    else
                    {
                        YTitle = string.Format("{0} ({1})", LocalizationManager.GetLocalizedString("RelativeQuantity"), AnalysisTermSettings.TermsDescription[RqScreenHelper.ThresholdType]);
                        
                        // Plain relative quantities start at 0, or at 0.01 when LogBase is 10. The
                        // top is the largest value plus 10%: a maximum of 2.0 gives a YMax of 2.2,
                        // applied only when it is above YMin.
                        if (LogBase != 10)
                        {
                            YMin = 0;
                        }
                        else
                        {
                            YMin = 0.01;
                        }
                        yHigh += yHigh * 0.1;
                        if (yHigh > YMin)
                        {
                            YMax = yHigh;
                        }
                    }                    
                }                
                // Runs after any rebuild, even one with no points, so the legend's selected
                // entries are exactly the dyes just plotted.
                UpdateVMCurrentChartSettingLegend(dyeNameList);
            }

            // A linear axis gets six major divisions rounded to two decimals: 0 to 2.2 gives 0.37.
            if (VMCurrentChartSetting.AxisSettings[1].IsLinear && YMax > YMin)
            {
                YMajorUnit = Math.Round((YMax - YMin) / 6, 2);
            }

            // The label list is changed in place, so the change is raised explicitly here; the
            // setter raises it only when a new list is assigned.
            ShowChartMessage();
            RaisePropertyChanged(() => XAxisLabel);
        }

        /// <summary>
        /// Updates the chart when clear chart.
        /// </summary>        
        private void ClearChart()
        {
            // Empties every series and the labels. The Y title here uses the current fluorescence
            // term, where PopulateGraph uses the threshold type, and ShowChartMessage then
            // supplies the reason text when IsDataChanged is set.
            XAxisLabel.Clear();
            QtyDataSeries.XValues.Clear();
            QtyDataSeries.Values.Clear();
            HighlightedQtyDataSeries.XValues.Clear();
            HighlightedQtyDataSeries.Values.Clear();
            HiLoSeries.XValues.Clear();
            HiLoSeries.HighValues.Clear();
            HiLoSeries.OpenValues.Clear();
            HiLoSeries.CloseValues.Clear();
            HiLoSeries.LowValues.Clear();

            YTitle = String.Format("{0} ({1})", 
                (ShowFoldChange ? LocalizationManager.GetLocalizedString("LogFoldChange") : LocalizationManager.GetLocalizedString("RelativeQuantity")),
                AnalysisTermSettings.TermsDescription[MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.FluorescenceTerm]);

            ShowChartMessage();
        }

        /// <summary>
        /// Returns a colour string, chosen in this order: the plate's shared trace colour when one
        /// colour applies across experiments, then the legend entry whose Target matches, then the
        /// dye-configuration colour of the dye's name on plate 0.
        /// </summary>
        private string GetDataSeriesColor(string dyeName)
        {
            if (ApplySameColorAcrossExperiment)
            {
                return MultiExperimentsTracesData[PlateIndex].DataSeriesColor;
            }
            string convertedColor = null;
            var found = false;
            // The legend lookup is skipped while a colour-by-experiment update runs on a
            // multi-experiment chart without a shared colour, so those updates take colours from
            // the dye configuration.
            if (VMCurrentChartSetting != null && VMCurrentChartSetting.LegendList != null &&
                VMCurrentChartSetting.LegendList.Count != 0 && !(IsMultipleExperimentsType && m_isUpdatingExperimentByColor && !ApplySameColorAcrossExperiment))
            {
                foreach (var temp in VMCurrentChartSetting.LegendList)
                {
                    if (temp.SeriesInfo.Target == dyeName)
                    {
                        convertedColor = temp.DataSeriesColor;
                        found = true;
                        break;
                    }
                }
            }
            else
            {
                convertedColor = DyeNameToForegroundConverter.ConvertToBrush(
                    MultiPlateModel[0].PlateSetupScreenModel.PlateProtocol.
                    AriaMxDyeConfiguration, dyeName, MultiPlateModel.GetDyeForTarget(dyeName)).ToString();                
            }

            // A name with no legend entry falls back: the error-bar label gets black, and any
            // other name gets its dye-configuration colour.
            if (!found)
            {
                if (dyeName == r_errorBarString)
                {
                    convertedColor = Brushes.Black.ToString();
                }
                else
                {                    
                    convertedColor = DyeNameToForegroundConverter.ConvertToBrush(
                    MultiPlateModel[0].PlateSetupScreenModel.PlateProtocol.
                    AriaMxDyeConfiguration, dyeName, MultiPlateModel.GetDyeForTarget(dyeName)).ToString();
                }                
            }

            return convertedColor;
        }

        /// <summary>
        /// Checks if Calibrator Wells Selected
        /// </summary>
        /// <returns></returns>
        private bool IsCalibratorWellsSelected()
        {
            // Returns true as soon as one selected well on an unfiltered plate is a calibrator; in
            // Experiment mode only the current plate is checked. With no plates or no selected
            // wells the result is false.
            for (var plateIndex = 0; plateIndex < MultiPlateModel.PlateCount; plateIndex++)
            {
                if (MultiPlateModel.IsPlateFiltered(plateIndex)) continue;

                if (AnalysisMode == AnalysisMode.Experiment && PlateIndex != plateIndex) continue;

                IPlateSetupScreenModel plateSetupScreenModel = MultiPlateModel[plateIndex].PlateSetupScreenModel;
                IntegerVector selectedWells = plateSetupScreenModel.ShallowPlateSelection.GetSelectedWells();
                foreach (int wellIndex in selectedWells)
                {
                    if (plateSetupScreenModel.PlateProtocol[wellIndex].WellType == QpcrWellType.CALIBRATOR)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Picks one message by testing conditions in order, and the first true condition wins; an
        /// empty message means the chart has data to show.
        /// </summary>
        public void ShowChartMessage()
        {
            // The flag is cleared at the end, so each data change yields a single recomputation.
            if (!IsDataChanged)
                return;

            var newMessage = string.Empty;

            // A true result from CheckWellSelectedInPlateSetup gives the no-well-selected message.
            if (CheckWellSelectedInPlateSetup())
            {
                newMessage = LocalizationManager.GetLocalizedString("NoWellSelected");
            }
            // analysistype - None          
            else if (MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.FluorescenceTerm == AnalysisTerm.R || MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.FluorescenceTerm == AnalysisTerm.Rn)
            {
                newMessage = LocalizationManager.GetLocalizedString("NoDataForSelectedFluorescenceTerm");
            }
            else if ((RqScreenHelper.ThresholdType == AnalysisTerm.dRn && string.IsNullOrEmpty(MultiPlateModel[PlateIndex].PlateSetupScreenModel.PlateProtocol.ReferenceDye)))
            {
                newMessage = LocalizationManager.GetLocalizedString("NoReferenceDyeSpecified");
            }
            else if (RqScreenHelper != null && RqScreenHelper.IsMultipleCalibrator())
            {
                newMessage = LocalizationManager.GetLocalizedString("ContainMultipleCalibratorSets");
            }
            else if (RqScreenHelper != null && RqScreenHelper.IsMultipleTarget())
            {
                newMessage = LocalizationManager.ContainMultipleTargets;
            }
            else if (CheckDisplayWellPanelSelection())
            {
                newMessage = LocalizationManager.GetLocalizedString("NoWellTypeSelected");
            }
            else if (CheckDisplayTargetPanelSelection())
            {
                newMessage = LocalizationManager.GetLocalizedString("NoWellDyesTargetsSelected");
            }
            else if (!IsCalibratorWellsSelected())
            {
                newMessage = LocalizationManager.GetLocalizedString("NoRelativeQuantityDataAvailable");
            }
            else if (RqScreenHelper != null && RqScreenHelper.PlotDataSet.Count != 0)
            {
                // With plot data present, the no-data message still appears when nothing was
                // plotted, or when every dye in the plot data is in the current plate's dye
                // filter: dyes {A, B} with the filter {A, B, C} give 2 matches out of 2.
                if (QtyDataSeries.Values != null && QtyDataSeries.Values.Count == 0)
                    newMessage = LocalizationManager.GetLocalizedString("NoRelativeQuantityDataAvailable");
                else
                {
                    var distinctDye = RqScreenHelper.PlotDataSet.Select(d => d.DyeName).Distinct();
                    var countDistinctDye = distinctDye.Count();
                    var countDyeUsedByFilter = m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.DyeFilter[PlateIndex].Where(w => distinctDye.Contains(w)).ToList().Count();
                    if (countDistinctDye == countDyeUsedByFilter)
                        newMessage = LocalizationManager.GetLocalizedString("NoRelativeQuantityDataAvailable");
                }
            }
            else if (RqScreenHelper != null && RqScreenHelper.PlotDataSet.Count == 0)
            {
                newMessage = LocalizationManager.GetLocalizedString("NoRelativeQuantityDataAvailable");
            }
            else
            {
                newMessage = string.Empty;
            }

            // Assigning ChartMessage publishes the error event only when the text differs from the
            // previous one.
            ChartMessage = newMessage;
            IsDataChanged = false;
        }

        /// <summary>
        /// Update highlighted graph
        /// </summary>
        /// <param name="highlightedResultData"></param>
        public void UpdateHighlightedGraphData(HighlightedResultData highlightedResultData)
        {
            // Uses the same matching as SetHighlightedGraphData, but also compares the well
            // identifier and doesn't require the point to be selected. Points that were
            // highlighted and no longer match lose the highlight and get their earlier visibility
            // back, and the chart is repopulated at the end.
            if (RqScreenHelper == null) return;
            for (int i = 0; i < RqScreenHelper.PlotDataSet.Count; i++)
            {
                bool found = false;
                var plotData = RqScreenHelper.PlotDataSet[i];
                if (!m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria.UseReplicates ||
                   (m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria.UseReplicates && highlightedResultData.ResultData.Replicate <= 0))
                {
                    if ((highlightedResultData.ResultData.PlateIndex == plotData.PlateIndex) &&
                        (highlightedResultData.ResultData.WellIndex == plotData.WellIndex) &&
                        (highlightedResultData.ResultData.Well == plotData.WellIdentifier) &&
                        (highlightedResultData.ResultData.Replicate == plotData.Replicate) &&
                        (highlightedResultData.ResultData.Target == plotData.DyeName))
                    {
                        found = true;
                    }
                }
                else
                {
                    if ((highlightedResultData.ResultData.PlateIndex == plotData.PlateIndex) &&
                        (highlightedResultData.ResultData.Replicate == plotData.Replicate) &&
                        (highlightedResultData.ResultData.Target == plotData.DyeName))
                    {
                        found = true;
                    }                    
                }

                // The continue skips the reset below for a matched point.
                if (found)
                {
                    plotData.IsHighlighted = highlightedResultData.IsHighlighted;
                    if (plotData.IsHighlighted)
                    {
                        plotData.IsVisibleBeforeHighlighted = plotData.Visible;
                    }
                    plotData.Visible = plotData.IsHighlighted || plotData.IsVisibleBeforeHighlighted;                    
                    continue;
                }

                if (plotData.IsHighlighted)
                {
                    plotData.IsHighlighted = false;
                    plotData.Visible = plotData.IsVisibleBeforeHighlighted;
                }
            }
            PopulateGraph();
        }

        /// <summary>
        /// Builds a gradient from white near the top-right origin, through the colour, to black at
        /// the rim: ChangeColorBrightness gives white for a factor of 1.0 and black for -1.
        /// </summary>
        private RadialGradientBrush CreateRadialGradientBrush(Color color)
        {
            if (!m_radialBrushes.ContainsKey(color))
            {
                var templateBrush = new RadialGradientBrush();
                templateBrush.GradientOrigin = new Point(1.2, -0.2);
                templateBrush.RadiusX = 0.678;
                templateBrush.RadiusY = 1.81;
                templateBrush.GradientStops.Add(new GradientStop(ChangeColorBrightness(color, 1.0f), -0.2));
                templateBrush.GradientStops.Add(new GradientStop(color, 0.85));
                templateBrush.GradientStops.Add(new GradientStop(ChangeColorBrightness(color, -1), 1.0));
                // A frozen WPF brush is read-only, so one cached instance can be shared by every
                // point of that colour.
                templateBrush.Freeze();

                m_radialBrushes.Add(color, templateBrush);
            }
            return m_radialBrushes[color];
        }

        /// <summary>
        /// A positive factor moves each channel toward 255 and a negative one scales it toward 0;
        /// alpha is kept.
        /// </summary>
        private Color ChangeColorBrightness(Color color, float correctionFactor)
        {
            var red = (float)color.R;
            var green = (float)color.G;
            var blue = (float)color.B;

            if (correctionFactor < 0)
            {
                correctionFactor = 1 + correctionFactor;
                red *= correctionFactor;
                green *= correctionFactor;
                blue *= correctionFactor;
            }
            else
            {
                // A channel of 100 with a factor of 0.5 becomes (255 - 100) × 0.5 + 100 = 177.5,
                // which the byte cast truncates to 177; with -0.5 the same channel becomes 50.
                red = (255 - red) * correctionFactor + red;
                green = (255 - green) * correctionFactor + green;
                blue = (255 - blue) * correctionFactor + blue;
            }

            return Color.FromArgb(color.A, (byte)red, (byte)green, (byte)blue);
        }
       
        /// <summary>
        /// Update error bar legend.
        /// </summary>
        /// <param name="isShowErrorBar"></param>
        public void UpdateLegend(bool isShowErrorBar)
        {
            // Stores the flag for later legend rebuilds and for export, then shows, hides or adds
            // the error-bar legend entry before rebuilding the visible legend.
            IsShowErrorBar = isShowErrorBar;
            if (VMCurrentChartSetting == null || VMCurrentChartSetting.LegendList == null) return;

            if (VMCurrentChartSetting.LegendList.Any(d => d.SeriesInfo.Target == r_errorBarString))
            {
                // Single throws unless exactly one entry has the error-bar Target.
                var errorBarLegend = VMCurrentChartSetting.LegendList.Single(d => d.SeriesInfo.Target == r_errorBarString);
                if (errorBarLegend != null)
                {
                    errorBarLegend.IsSelected = isShowErrorBar;
                    // Hiding detaches the stroke handler; PopulateErrorBarSeries attaches it again
                    // on the next rebuild that produces an error bar.
                    if (isShowErrorBar == false)
                    {
                        HiLoSeries.PlotElementLoaded -= HiLoSeries_PlotElementLoaded;
                    }
                }
            }
            else if (isShowErrorBar)
            {
                // The label has no legend entry yet, so GetDataSeriesColor resolves it to black
                // unless one colour is shared across experiments.
                var color = GetDataSeriesColor(r_errorBarString);

                VMCurrentChartSetting.LegendList.Add(new LegendListInfo
                {
                    Label_UseReplicate = r_errorBarString,
                    DataSeriesColor = color,
                    DataSeriesBrush = ShareResources.GetBrush(color) as SolidColorBrush,
                    Label = r_errorBarString,
                    DefaultDataSeriesColor = color,
                    DefaultLabel_UseReplicate = r_errorBarString,
                    Label_NotUseReplicate = r_errorBarString,
                    DefaultLabel_NotUseReplicate = r_errorBarString,
                    IsSelected = true,
                    SeriesInfo = CreateSeriesInfo(r_errorBarString),
                    SeriesIndex = VMCurrentChartSetting.LegendList.Count
                });                
            }
            UpdateLegend();
        }

        /// <summary>
        /// Marks the legend as updating and deselects every entry. It then re-selects or adds an
        /// entry for each plotted dye and, when error bars are shown, for the error-bar label; only
        /// selected entries reach LegendList.
        /// </summary>
        private void UpdateVMCurrentChartSettingLegend(List<string> dyeNameList)
        {
            IsUpdatingLegendList = true;
            if (VMCurrentChartSetting == null || VMCurrentChartSetting.LegendList == null) return;

            foreach (var temp in VMCurrentChartSetting.LegendList)
            {
                temp.IsSelected = false;
            }

            // A dye that appears more than once is added on its first occurrence and refreshed on
            // later ones. New entries take SeriesIndex from the list length at that moment, so the
            // indices follow insertion order.
            foreach (var dyeName in dyeNameList)
            {
                string convertedColor = GetDataSeriesColor(dyeName);

                // Update specimen
                if (VMCurrentChartSetting.LegendList.Where(d => d.SeriesInfo.Target == dyeName).Count() == 0)
                {
                    var legend = new LegendListInfo
                    {
                        Label = dyeName,
                        DataSeriesBrush = ShareResources.GetBrush(convertedColor) as SolidColorBrush,
                        DataSeriesColor = convertedColor,
                        DefaultDataSeriesColor = convertedColor, // equals to DataSeriesColor since it is taken from the plate setup.
                        DefaultLabel_UseReplicate = dyeName,
                        OriginalDataSeriesColor = convertedColor,
                        Label_UseReplicate = dyeName,
                        Label_NotUseReplicate = dyeName,
                        DefaultLabel_NotUseReplicate = dyeName,
                        SeriesIndex = VMCurrentChartSetting.LegendList.Count,
                        IsSelected = true
                    };
                    legend.SeriesInfo = CreateSeriesInfo(dyeName);
                    VMCurrentChartSetting.LegendList.Add(legend);
                }
                else
                {
                    var legend = VMCurrentChartSetting.LegendList.Single(d => d.SeriesInfo.Target == dyeName);
                    if (legend != null)
                    {
                        legend.IsSelected = true;
                        // The colour is resolved again here, so an existing entry picks up changes
                        // such as a newly shared experiment colour.
                        legend.DataSeriesColor = GetDataSeriesColor(dyeName);
                        legend.DataSeriesBrush = ShareResources.GetBrush(legend.DataSeriesColor) as SolidColorBrush;
                    }
                }                
            }

            // When error bars are shown, the error-bar entry is added once and reselected on later
            // rebuilds, keeping its stored colour.
            if (IsShowErrorBar == true)
            {
                if (VMCurrentChartSetting.LegendList.Where(d => d.SeriesInfo.Target == r_errorBarString).Count() == 0)
                {
                    var color = GetDataSeriesColor(r_errorBarString);

                    VMCurrentChartSetting.LegendList.Add(new LegendListInfo
                    {
                        Label_UseReplicate = r_errorBarString,
                        DataSeriesColor = color,
                        DataSeriesBrush = ShareResources.GetBrush(color) as SolidColorBrush,
                        Label = r_errorBarString,
                        DefaultDataSeriesColor = color,
                        DefaultLabel_UseReplicate = r_errorBarString,
                        DefaultLabel_NotUseReplicate = r_errorBarString,
                        Label_NotUseReplicate = r_errorBarString,
                        IsSelected = true,
                        SeriesInfo = CreateSeriesInfo(r_errorBarString),
                        SeriesIndex = VMCurrentChartSetting.LegendList.Count,
                        OriginalDataSeriesColor = color
                    });                    
                }
                else
                {
                    var errorBarLegend = VMCurrentChartSetting.LegendList.Single(d => d.SeriesInfo.Target == r_errorBarString);
                    errorBarLegend.IsSelected = true;
                    errorBarLegend.DataSeriesBrush = ShareResources.GetBrush(errorBarLegend.DataSeriesColor) as SolidColorBrush;
                }
            }

            // Copies the selected entries to LegendList before the updating flag is cleared.
            UpdateLegend();
            IsUpdatingLegendList = false;
        }

        /// <summary>
        /// Use VMCurrentChartSetting.LegendList to update Legend.
        /// </summary>
        public void UpdateLegend()
        {
            // LegendList is rebuilt from scratch in the chart setting's order;
            // VMCurrentChartSetting and its legend list must be non-null here.
            if (LegendList != null && LegendList.Count != 0)
            {
                LegendList.Clear();
            }

            foreach (var temp in VMCurrentChartSetting.LegendList)
            {
                if (temp.IsSelected)
                {
                    LegendList.Add(temp);
                }
            }
        }

        /// <summary>
        /// Legend entries are matched by Target only; the well, replicate and well index are fixed
        /// values "-", -1 and -1.
        /// </summary>
        private SeriesInfo CreateSeriesInfo(string target)
        {
            return new SeriesInfo
            {
                Target = target,
                Well = "-",
                Replicate = -1,
                WellIndex = -1
            };
        }

        public void CleanUp()
        {
            // The flag is set first, so any PopulateGraph triggered during the teardown below
            // returns immediately.
            m_isDiposing = true;
            UnsubscribeEvents();
            UnsubscribeEventAggregatorEvents();
            
            // Detaches CreateExportData from the export hook set in the constructor.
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
        /// Only the error-bar stroke handler is detached here.
        /// </summary>
        private void UnsubscribeEvents()
        {
            if (HiLoSeries != null)
            {
                HiLoSeries.PlotElementLoaded -= HiLoSeries_PlotElementLoaded;
            }
        }

        /// <summary>
        /// Builds a snapshot for export: points grouped per plate and dye, the error-bar series
        /// only when it is shown, the axis titles, and the X labels as strings in plot order. The
        /// title depends on the mode: a consolidated prefix, the plate name, or the target name;
        /// any other mode leaves it unset.
        /// </summary>
        public ExportData CreateExportData(PageType pageType)
        {
            var exportData = new ExportData();
            exportData.RelativePlotData = new RelativePlotData();
            if (RqScreenHelper != null)
            {
                exportData.RelativePlotData.AnalysisTerm = RqScreenHelper.ThresholdType;
            }
            exportData.RelativePlotData.DataSeries = GetFinalDataSeries(QtyDataSeries);
            exportData.RelativePlotData.HiLoSeries = IsShowErrorBar ? HiLoSeries : null;
            exportData.RelativePlotData.YLabel = YTitle ?? string.Empty;
            exportData.RelativePlotData.XLabel = XTitle ?? string.Empty;                      
            
            exportData.PageType = pageType;
            exportData.ResultDataKey = ResultDataKey;
            exportData.RelativePlotData.XLabels = new List<string>();
            foreach (var tempLabel in XAxisLabel)
            {
                exportData.RelativePlotData.XLabels.Add(tempLabel.Key.ToString());
            }

            switch (AnalysisMode)
            {
                case AnalysisMode.Consolidated:
                    exportData.Title = string.Format("{0} {1}",
                        LocalizationManager.Consolidated, LocalizationManager.GetLocalizedString(exportData.PageType.ToString()));
                    break;
                case AnalysisMode.Experiment:
                    // The plate name is used only when this plate-count check passes; otherwise
                    // the title is just the localized page name.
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
        /// Combines list of result data into a unique dye series
        /// </summary>
        /// <param name="originalDataSeries"></param>
        /// <returns></returns>
        private ObservableCollection<PlotDataSeries> GetFinalDataSeries(DataSeries originalDataSeries)
        {
            // Returns an empty collection when the series or its Tag list is missing, for example
            // before the first population.
            var dataSeries = new ObservableCollection<PlotDataSeries>();
            if (originalDataSeries == null)
                return dataSeries;

            var relativePlotDataList = originalDataSeries.Tag as List<RelativeQuantityPlotData>;
            if (relativePlotDataList == null) return dataSeries;

            // The points are in plot order, so each point's x position is its 1-based place in the list.
            var xValue = 0;
            foreach (var plotData in relativePlotDataList)
            {
                var plateIndex = plotData.PlateIndex;

                // Series are keyed by plate and dye, so a dye present on two plates gives two
                // series.
                var series = dataSeries.Where(d => d.PlateIndex == plateIndex && d.Label == plotData.DyeName).FirstOrDefault();
                if (series == null)
                {
                    series = new PlotDataSeries();
                    series.PlateIndex = plateIndex;
                    series.PlateName = m_multiPlateRunScreenSetModel[plateIndex].Name;
                    series.Label = plotData.DyeName;
                    // Each series carries the dR threshold fluorescence for its plate and dye,
                    // taken from the threshold analysis result.
                    series.TFdRValue = ((ThresholdAnalysisResult)m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[
                        AnalysisResultType.ThresholdAnalysisResult]).ThresholdFluorescenceResults[AnalysisTerm.dR][plateIndex, plotData.DyeName];
                    series.XValues = new DoubleCollection();
                    series.Values = new DoubleCollection();
                    dataSeries.Add(series);
                }
                // Points keep their chart x position even when split into several series, so x
                // values within one series can have gaps: dye A at 1 and 3, dye B at 2.
                series.XValues.Add(++xValue);
                if (ShowFoldChange)
                {
                    series.Values.Add(Math.Log(plotData.RelativeQuantity, 2));
                }
                else
                {
                    series.Values.Add(plotData.RelativeQuantity);
                }
            }

            // With several experiments and outside Experiment mode, labels are prefixed with the
            // plate name so same-named dyes from different plates stay distinct.
            foreach (var series in dataSeries)
            {
                if (IsMultipleExperimentsType && AnalysisMode != AnalysisMode.Experiment)
                {
                    series.Label = string.Format("{0} {1}", series.PlateName, series.Label);
                }
            }
            return dataSeries;
        }

        /// <summary>
        /// Returns empty text when the criteria or the dye efficiencies are missing. This reads
        /// PlateRunScreenSetModel, not MultiPlateModel.
        /// </summary>
        public string GetAnalysisText()
        {
            if (PlateRunScreenSetModel == null || PlateRunScreenSetModel.AnalysisScreenModel == null ||
                PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria == null ||
                PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.DyeEfficiencies == null)
                return string.Empty;

            var analysisCriteria = PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria;
            var analysisSettingBuilder = new StringBuilder();
            // In Experiment mode there is one localized entry per dye with its name, slope and
            // efficiency as a percentage (0.95 gives "95"), each followed by ", ".
            if (AnalysisMode == AnalysisMode.Experiment)
            {
                var dyeEff = analysisCriteria.DyeEfficiencies;
                foreach (var dye in dyeEff)
                {
                    analysisSettingBuilder.Append(string.Format(LocalizationManager.GetLocalizedString("RelativeQuantitiveAnalysisSettingText"), 
                        dye.Value.DyeName, dye.Value.Slope, (dye.Value.Efficiency * 100).ToString()));
                    analysisSettingBuilder.Append(", ");
                }
            }

            // MultiNormalizers shows the enum name; a mode not listed leaves the text after "="
            // empty.
            var mode = string.Empty;
            switch (analysisCriteria.RQAnalysisMode)
            {
                case RQAnalysisMode.DeltaCt:
                    mode = LocalizationManager.DeltaCt;
                    break;
                case RQAnalysisMode.Livak:
                    mode = LocalizationManager.DeltaDeltaCt;
                    break;
                case RQAnalysisMode.MultiNormalizers:
                    mode = analysisCriteria.RQAnalysisMode.ToString();
                    break;
                case RQAnalysisMode.Pfaffl:
                    mode = LocalizationManager.Pfaffl;
                    break;
            }
            analysisSettingBuilder.Append(string.Format("{0} = {1}", LocalizationManager.Mode, mode)); //Mode
            return analysisSettingBuilder.ToString();
        }

        /// <summary>
        /// Resets one legend entry's current and default colour to its dye-configuration colour
        /// from plate 0. A name without an entry is ignored, and the chart is not repopulated here.
        /// </summary>
        private void UpdateDyeColor(string dyeName)
        {
            if (VMCurrentChartSetting == null || VMCurrentChartSetting.LegendList == null || VMCurrentChartSetting.LegendList.Count == 0)
            {
                return;
            }

            var legend = VMCurrentChartSetting.LegendList.FirstOrDefault(d => d.SeriesInfo.Target == dyeName);
            if (legend != null)
            {
                var dyeColor = DyeNameToForegroundConverter.ConvertToBrush(
                MultiPlateModel[0].PlateSetupScreenModel.PlateProtocol.
                    AriaMxDyeConfiguration, dyeName, MultiPlateModel.GetDyeForTarget(dyeName)).ToString();
                legend.DefaultDataSeriesColor = dyeColor;
                legend.DataSeriesColor = dyeColor;                
            }
        }

        /// <summary>
        /// Applies that reset to every legend entry, then repopulates the chart once.
        /// </summary>
        private void UpdateDyeColor()
        {
            if (VMCurrentChartSetting == null || VMCurrentChartSetting.LegendList == null || VMCurrentChartSetting.LegendList.Count == 0)
            {
                return;
            }

            foreach (var legendListInfo in VMCurrentChartSetting.LegendList)
            {
                UpdateDyeColor(legendListInfo.SeriesInfo.Target);
            }

            PopulateGraph();
        }

        /// <summary>
        /// Error-bar strokes use the error-bar colour, resolved each time an element loads; the
        /// cast expects the sender to be a PlotElement.
        /// </summary>
        private void HiLoSeries_PlotElementLoaded(object sender, EventArgs e)
        {
            var plotElement = (PlotElement)sender;
            plotElement.Stroke = ShareResources.GetBrush(GetDataSeriesColor(r_errorBarString)) as SolidColorBrush;
        }

        private void QtyDataSeries_PlotElementLoaded(object sender, EventArgs e)
        {
            var plotElement = sender as PlotElement;
            if (plotElement != null)
            {
                // The connecting line is also a plot element; returning here keeps the fills below
                // on symbols only.
                if (plotElement is Lines) return;
                plotElement.RenderTransformOrigin = new Point(0.5, 0.5);
                var dataPoint = plotElement.DataPoint;
                var xy = dataPoint.Series as XYDataSeries;                
                // The Tag list set by PopulateGraph maps a point index to its plot data; indices
                // past the end of the list are skipped.
                var plotDataList = xy.Tag as IList<RelativeQuantityPlotData>;
                if (plotDataList.Count == 0) return;
                if (plotDataList.Count <= dataPoint.PointIndex) return;
                var plotData = plotDataList[dataPoint.PointIndex];
                // With one colour shared across experiments, the fill comes from the plate's trace
                // data; otherwise the dye's colour becomes a cached gradient.
                if (ApplySameColorAcrossExperiment)
                {
                    plotElement.Fill = ShareResources.GetBrush(MultiExperimentsTracesData[plotData.PlateIndex].DataSeriesColor);
                }
                else
                {
                    var brushColor = ShareResources.GetColor(GetDataSeriesColor(plotData.DyeName));
                    plotElement.Fill = CreateRadialGradientBrush(brushColor);
                }
                // Only the point whose x equals the first highlighted x takes the highlight brush,
                // replacing any fill set above.
                if (HighlightedQtyDataSeries.Values.Count > 0)
                {
                    if (xy.XValues[dataPoint.PointIndex] == HighlightedQtyDataSeries.XValues[0])
                    {
                        plotElement.Fill = r_highlightedBrush;
                    }
                }
            }
        }
        #endregion
    }
}
