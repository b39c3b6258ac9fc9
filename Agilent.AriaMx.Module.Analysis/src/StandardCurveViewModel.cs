/*
 * Builds a standard-curve chart for one plot key. For each visible dye it plots standard wells as
 * X/Y points, and can add a fitted log trend line, upper and lower confidence lines, and unknown
 * wells placed on the fitted curve. PopulateGraph is the central step: key-filtered aggregator
 * events, the ThresholdType setter and colour updates all lead into it, and it then sets axis
 * titles, the chart message, axis limits and the legend. Legend state lives in the chart setting's
 * persistent LegendList and in the bindable LegendList of selected entries, which UpdateLegend and
 * UpdateLegendList keep in step. Each point series carries its StandardCurveData in Tag, so
 * CreateExportData can rebuild per-plate series with R-squared labels. CleanUp sets a disposing
 * flag that turns PopulateGraph into a no-op, then drops subscriptions and runs the dispose
 * action.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Microsoft.Practices.Prism.Events;

using C1.WPF.C1Chart;
using C1.WPF.C1Chart.Extended;

using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using FontFamily = System.Windows.Media.FontFamily;
using Size = System.Windows.Size;

using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Math;
using Agilent.AriaMx.Module.Analysis.Events;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Visibility = System.Windows.Visibility;
using Point = System.Windows.Point;
using UserControl = System.Windows.Controls.UserControl;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// ViewModel class for Standard Curve
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class StandardCurveViewModel : MultiExperimentsPlotsControlViewModel, ICleanable
    {
        #region Member Variables & Constants

        /// <summary>
        /// Fractions of the data span added as padding on each side of a linear axis in
        /// SetAxisLimits, e.g. X data from 0 to 100 gets limits -5 and 105.
        /// </summary>
        private const double MARGIN_FRACTION_X = 0.05;
        private const double MARGIN_FRACTION_Y = 0.05;
        private string m_xAxisTitle;
        private Visibility m_chartLegendVisibility;
        private bool m_XAutoMax;
        private bool m_XAutoMin;        
        private string m_xTitle;
        private string m_yTitle;
        private ChartSetting m_currentChartSetting;
        private PlotLocationInfo m_plotWindowLocation;
        private ObservableCollection<LegendListInfo> m_legendList = new ObservableCollection<LegendListInfo>();
        private ObservableCollection<DataSeries> m_dataSeriesList;
        private string m_chartMessage;
        private AnalysisTerm m_thresholdType;
        private double m_yMajorUnit;

        /// <summary>
        /// Set first by CleanUp; once true, PopulateGraph returns at once, so events that arrive
        /// after teardown do not rebuild the chart.
        /// </summary>
        private bool m_isDiposing = false;
        /// <summary>
        /// True only while the UpdateExperimentsByColorEvent handler runs PopulateGraph; during
        /// that call GetDataSeriesColor and AddDataPointSeries may switch to the per-plate trace
        /// colour instead of the dye colour.
        /// </summary>
        private bool m_isUpdatingExperimentByColor = false;
        /// <summary>
        /// Subscription tokens kept so UnsubscribeEventAggregatorEvents can detach each handler
        /// exactly once; each token is nulled after it is unsubscribed.
        /// </summary>
        private SubscriptionToken m_addStandardCurveConfidenceIntervalsEventToken;
        private SubscriptionToken m_updateStandardCurveCondidenceLevelEventToken;
        private SubscriptionToken m_updateExperimentsByColorEventToken;
        private SubscriptionToken m_activePlotsChangedToken;
        private SubscriptionToken m_updateDyeColorEventToken;
        private SubscriptionToken m_updateTargetColorEventToken;
        #endregion

        #region Constructors

        /// <summary>
        /// MEF creates a fresh instance per import (NonShared). The constructor wires the export
        /// delegate, so the host can ask this instance for its plot data through GetPlotsExportData
        /// until DisposeView clears it.
        /// </summary>
        [ImportingConstructor]
        public StandardCurveViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {
            InitializeFields();
            GetPlotsExportData = CreateExportData;
           
        }

        /// <summary>
        /// Binds to an existing experiment by key; if the container returns something other than a
        /// MultiPlateRunScreenSetModel, the cast leaves MultiPlateRunScreenSetModel null.
        /// </summary>
        public StandardCurveViewModel(string key, IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container)
            : this(eventAggregator, service, container)
        {
            Key = key;
            MultiPlateRunScreenSetModel = container.GetExperiment(key) as MultiPlateRunScreenSetModel;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Command: ExportToPowerPointCommand, the chart menu's Export to PowerPoint.
        /// </summary>
        public System.Windows.Input.ICommand ExportToPowerPointCommand
        {
            // A new RelayCommand is built on every get; the PowerPoint service is resolved from
            // the service locator only when the command runs, and the chart is exported as an
            // image template.
            get { return new RelayCommand(p => ExportToPowerPoint(Microsoft.Practices.ServiceLocation.ServiceLocator.Current.GetInstance<IPowerPoint>(), TemplateOption.Image)); }
        }

        /// <summary>
        /// When true, charts whose setting key is Setting602 or Setting90 keep their X range even
        /// if the X axis is on auto limit (see SetAxisLimits).
        /// </summary>
        public Boolean AllowManualXAxisRange { get; set; }

        public String CurrentMouseOverTarget { get; set; }

        /// <summary>
        /// Plate of the hovered target; in Experiment mode a hovered dye is drawn highlighted only
        /// when this matches PlateIndex.
        /// </summary>
        public int CurrentMouseOverPlateIndex { get; set; } 

        public MultiPlateRunScreenSetModel MultiPlateModel { get; set; }

        public Boolean XAutoMax
        {
            get { return m_XAutoMax; }
            set
            { 
                if (m_XAutoMax == value)
                {
                    return;
                }

                m_XAutoMax = value;
                RaisePropertyChanged(() => XAutoMax);
            }
        }

        public Boolean XAutoMin
        {
            get { return m_XAutoMin; }
            set
            { 
                if (m_XAutoMin == value)
                {
                    return;
                }

                m_XAutoMin = value;
                RaisePropertyChanged(() => XAutoMin);
            }
        }

		public String XTitle
        {
            get { return m_xTitle; }
            set
            {
                if (m_xTitle == value)
                {
                    return;
                }

                m_xTitle = value;
                RaisePropertyChanged(() => XTitle);
            }
        }

        public String YTitle
        {
            get { return m_yTitle; }
            set
            {
                if (m_yTitle == value)
                {
                    return;
                }

                m_yTitle = value;
                RaisePropertyChanged(() => YTitle);
            }
        }

        public ChartSetting CurrentChartSetting
        {
            get { return m_currentChartSetting; }
            set
            {
                if (m_currentChartSetting == value)
                {
                    return;
                }

                m_currentChartSetting = value;
                RaisePropertyChanged(() => CurrentChartSetting);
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
        /// Collection of plot points
        /// </summary>
        public ObservableCollection<DataSeries> DataSeriesList
        {
            get { return m_dataSeriesList; }
            private set
            {
                if (m_dataSeriesList == value)
                {
                    return;
                }

                m_dataSeriesList = value;
                RaisePropertyChanged(() => DataSeriesList);
            }
        }

        public StandardCurveAnalysisResult StandardCurveAnalysis { get; set; }

        public Visibility ChartLegendVisibility
        {
            get { return m_chartLegendVisibility; }
            set
            {
                if (m_chartLegendVisibility == value)
                {
                    return;
                }

                m_chartLegendVisibility = value;                
                RaisePropertyChanged(() => ChartLegendVisibility);
            }
        }

        public String ChartMessage
        {
            get { return m_chartMessage; }
            set
            {
                if (m_chartMessage == value)
                {
                    return;
                }

                // The new message is also published as a PlotErrorMessageDataChangedEvent keyed by
                // Key, with HasError true for any non-empty text, so other views see the error
                // state of this plot.
                m_chartMessage = value;

                RaisePropertyChanged(() => ChartMessage);

                var data = new PlotsErrorMessageData
                {
                    PlateIndex = PlateIndex,
                    AnalysisMode = AnalysisMode,
                    TargetName = TargetName,
                    HasError = !String.IsNullOrEmpty(ChartMessage),
                    ErrorMessage = ChartMessage,
                    PlotType = Plots.StandardCurve
                };

                if (EventAggregator != null)
                {
                    EventAggregator.GetEvent<PlotErrorMessageDataChangedEvent>().Publish(new KeyValuePair<string, PlotsErrorMessageData>(Key, data));
                }
            }
        }
               
        /// <summary>
        /// Set while legend collections are rebuilt, so code that observes the legend can tell the
        /// change is internal.
        /// </summary>
        public Boolean IsUpdatingLegendList { get; set; }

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

        public bool ImageMode { get; set; }

        public AnalysisTerm ThresholdType
        {
            get { return m_thresholdType; }
            set
            {
                if (m_thresholdType == value)
                {
                    return;
                }

                // Changing the threshold term rebuilds the chart directly instead of raising a
                // property change, because all plotted data and the Y title depend on it.
                m_thresholdType = value;
                PopulateGraph();                
            }
        }

        public double YMajorUnit
        {
            get { return m_yMajorUnit; }
            set
            {
                if (m_yMajorUnit == value)
                {
                    return;
                }

                m_yMajorUnit = value;
                RaisePropertyChanged(() => YMajorUnit);
            }
        }

        public ObservableCollection<LegendListInfo> LegendList
        {
            get { return m_legendList; }
            set
            {
                // Every assignment, even of the same collection, re-syncs the chart setting's
                // legend from the new list through UpdateLegendList.
                m_legendList = value;
                UpdateLegendList();
                RaisePropertyChanged(() => LegendList);
            }
        }

        /// <summary>
        /// Gate for ShowChartMessage: the message is recomputed only when this is true, and
        /// ShowChartMessage resets it to false afterwards.
        /// </summary>
        public Boolean IsDataChanged { get; set; }
      
        public List<string> SelectedTargetRowList { get; set; }

		public ThresholdControlSettings ThresholdSettings { get; internal set; }

        /// <summary>
        /// Called after target colours change, so the view can refresh its layout once the legend
        /// colours are updated.
        /// </summary>
        public Action UpdateLayoutAction { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Method to initialize the fields of the class
        /// </summary>
        private void InitializeFields()
        {
            CurrentMouseOverTarget = String.Empty;
            SelectedTargetRowList = new List<string>();
            m_dataSeriesList = new ObservableCollection<DataSeries>();
            // The chart starts on the dR threshold term; assigning the field directly avoids the
            // setter's PopulateGraph call before any data exists.
            m_thresholdType = AnalysisTerm.dR;
            m_legendList = new ObservableCollection<LegendListInfo>();          
        }

        /// <summary>
        /// Method to initialize for Aggregate Events
        /// </summary>
        protected override void InitializeAggregateEvents()
        {
            // Base subscriptions are set up first; the standard-curve handlers below all run on
            // the UI thread, keep their subscriber alive and filter on this view model's Key.
            base.InitializeAggregateEvents();

            if (EventAggregator == null) return;

            // A request to add confidence intervals simply rebuilds the chart; PopulateGraph adds
            // the confidence lines when the plate's criteria enable them.
            m_addStandardCurveConfidenceIntervalsEventToken = EventAggregator.GetEvent<AddStandardCurveConfidenceIntervalsEvent>().Subscribe(PlotKey =>
            {
                ShowConfidenceLevelDataPoints();
            }, ThreadOption.UIThread, true, PlotKey => PlotKey == Key);

            // Recomputes the analysis result so the confidence points reflect the new level; the
            // chart itself is not rebuilt here.
            m_updateStandardCurveCondidenceLevelEventToken = EventAggregator.GetEvent<UpdateStandardCurveCondidenceLevelEvent>().Subscribe(PlotKey =>
            {
                UpdateConfidenceLevelDataPoints();
            }, ThreadOption.UIThread, true, PlotKey => PlotKey == Key);

            // The flag is raised only around this PopulateGraph call, so the "same colour across
            // experiment" trace colours apply to this rebuild and not to later ones triggered from
            // elsewhere.
            m_updateExperimentsByColorEventToken = m_eventAggregator.GetEvent<UpdateExperimentsByColorEvent>().Subscribe(arg =>
            {
                ApplySameColorAcrossExperiment = arg.Value.Item2.IsEnabled;
                MultiExperimentsTracesData = arg.Value.Item2.TracesData;
                m_isUpdatingExperimentByColor = true;
                PopulateGraph();
                m_isUpdatingExperimentByColor = false;
            }, ThreadOption.UIThread, true, arg =>
            {
                return arg.Key == Key && arg.Value.Item1 == Plots.StandardCurve;
            });

            // When this plot becomes active, the fluorescence term is forced to the threshold
            // term, because PopulateGraph shows nothing for some fluorescence terms (R, Rn).
            m_activePlotsChangedToken = m_eventAggregator.GetEvent<ActivePlotsChangedEvent>().Subscribe(arg =>
            {
                if (MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.FluorescenceTerm != MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.ThresholdTerm)
                {
                    MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.FluorescenceTerm = MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.ThresholdTerm;
                }
            }, ThreadOption.UIThread, true, arg => arg.Key == Key && arg.Value.Item2 == Plots.StandardCurve);

            // Recolours one dye's legend entry from the dye configuration, then rebuilds the chart
            // so the series pick up the new colour.
            m_updateDyeColorEventToken = m_eventAggregator.GetEvent<UpdateDyeColorEvent>().Subscribe(arg =>
            {                
                UpdateDyeColor(arg.Value);
                PopulateGraph();
            }, ThreadOption.UIThread, true, arg => arg.Key == Key);
            // UpdateDyeColor() recolours every legend entry and already calls PopulateGraph; the
            // layout callback runs after that.
            m_updateTargetColorEventToken = m_eventAggregator.GetEvent<UpdateTargetColorEvent>().Subscribe(arg =>
            {
                UpdateDyeColor();
                if (UpdateLayoutAction != null)
                {
                    UpdateLayoutAction();
                }
            }, ThreadOption.UIThread, true, arg => arg.Key == Key);
        }

        /// <summary>
        /// Method to Clean Up Aggregate Events
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            // Each token is unsubscribed only if set, then nulled, so a second call (for example
            // CleanUp after a plate removal) does not unsubscribe twice.
            base.UnsubscribeEventAggregatorEvents();
            if(m_addStandardCurveConfidenceIntervalsEventToken != null)
            { 
                EventAggregator.GetEvent<AddStandardCurveConfidenceIntervalsEvent>().Unsubscribe(m_addStandardCurveConfidenceIntervalsEventToken);
                m_addStandardCurveConfidenceIntervalsEventToken = null;
            }
            if(m_updateStandardCurveCondidenceLevelEventToken != null)
            { 
                EventAggregator.GetEvent<UpdateStandardCurveCondidenceLevelEvent>().Unsubscribe(m_updateStandardCurveCondidenceLevelEventToken);
                m_updateStandardCurveCondidenceLevelEventToken = null;
            }           
            if (m_updateExperimentsByColorEventToken != null)
            {
                m_eventAggregator.GetEvent<UpdateExperimentsByColorEvent>().Unsubscribe(m_updateExperimentsByColorEventToken);
                m_updateExperimentsByColorEventToken = null;
            } 
            if (MultiPlateRunScreenSetModel != null)
            {
                MultiPlateRunScreenSetModel.PlateRemoved -= MultiPlateRunScreenSetModel_PlateRemoved;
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
			if (ThresholdSettings != null)
			{
				ThresholdSettings.CleanUp();					
			}
            if (MultiPlateRunScreenSetModel != null)
            {
                MultiPlateRunScreenSetModel.PlateRemoved -= MultiPlateRunScreenSetModel_PlateRemoved;
            }

            // Unsubscribing also releases the export delegate and runs the view's dispose action.
            DisposeView();
        }

        /// <summary>
        /// Before the model is swapped, the PlateRemoved handler is detached from the outgoing
        /// model, so removing a plate from it no longer cleans up this view model.
        /// </summary>
        protected override void PreUpdateForNewMultiPlateRunScreenSetModel()
        {
            base.PreUpdateForNewMultiPlateRunScreenSetModel();
            if(MultiPlateRunScreenSetModel != null)
            {
                MultiPlateRunScreenSetModel.PlateRemoved -= MultiPlateRunScreenSetModel_PlateRemoved;
            }
        }

        /// <summary>
        /// After the swap, the handler is attached to the new model; any plate removal there
        /// triggers CleanUp.
        /// </summary>
        protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
            base.PostUpdateForNewMultiPlateRunScreenSetModel();
            if (MultiPlateRunScreenSetModel != null)
            {
                MultiPlateRunScreenSetModel.PlateRemoved += MultiPlateRunScreenSetModel_PlateRemoved;
            }
        }

        /// <summary>
        /// Rebuilds DataSeriesList and the legend from StandardCurveAnalysis for the current
        /// AnalysisMode, PlateIndex and ThresholdType. For each visible dye with at least two
        /// distinct standard X values, the dye must not be in the plate's dye filter and must be
        /// selected (or the plot offscreen); it then gets its point series, unknown points, trend
        /// line and optional confidence lines. The hovered target is skipped in the loop and added
        /// last with highlighting. Finally it sets titles, the message, axis limits (unless zoomed)
        /// and the legend.
        /// </summary>
        public void PopulateGraph()
        {          
            if (m_isDiposing)
            {
                return;
            }

            // Hidden while rebuilding; later steps set it to Visible or Collapsed depending on
            // settings and whether any series were produced.
            ChartLegendVisibility = Visibility.Hidden;

            /* Clear DataSeriesList & Legend List*/
            DataSeriesList.Clear();
            if (LegendList != null && LegendList.Count > 0)
            {
                LegendList.Clear();
            }
                           
            // With no results the chart stays empty and the legend collapsed; no message or axis
            // update is made in this case.
            if ((StandardCurveAnalysis == null) || (StandardCurveAnalysis.StandardCurveResults == null) || (StandardCurveAnalysis.StandardCurveResults.Count <= 0))
            {           
                ChartLegendVisibility = System.Windows.Visibility.Collapsed;
                return;                 
            }


            /* Display message for Showing message for specific case */     
            if ((MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.FluorescenceTerm == AnalysisTerm.R) ||
                (MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.FluorescenceTerm == AnalysisTerm.Rn) ||
                ((ThresholdType == AnalysisTerm.dRn) && (string.IsNullOrEmpty(MultiPlateModel[PlateIndex].PlateSetupScreenModel.PlateProtocol.ReferenceDye))))
            {
                // The R and Rn fluorescence terms, or dRn without a reference dye on the plate,
                // produce no curve: the chart is cleared and ShowChartMessage explains why.
                ClearChart();               
                return;
            }

            IEnumerable<string> visibleDyesCollection = null;
            // CurrentChartSetting must already be assigned here; the legend follows its ShowLegend
            // flag unless the hover or empty-series checks below override it.
            ChartLegendVisibility = CurrentChartSetting.ShowLegend ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;


            // Experiment mode lists dyes for one plate, Consolidated lists them across plates, and
            // Target mode shows only TargetName. Only these three modes set a dye list here.
            if (AnalysisMode == AnalysisMode.Experiment)
            {
                visibleDyesCollection = StandardCurveAnalysis.GetVisibleDyes(ThresholdType, PlateIndex);
            }
            else if (AnalysisMode == AnalysisMode.Consolidated)
            {
                visibleDyesCollection = StandardCurveAnalysis.GetVisibleDyes(ThresholdType);
            }
            else if (AnalysisMode == AnalysisMode.Target)
            {
                visibleDyesCollection = new List<string> { TargetName };
            }

            foreach (String dyeName in visibleDyesCollection)
            {               
                // The hovered target is deferred to the block after the loop, so it is added after
                // all other series and drawn highlighted.
                if (dyeName != CurrentMouseOverTarget)
                {
                    // A curve needs at least two distinct X values among standard wells, e.g.
                    // standards at 10, 100 and 100 give two distinct values and pass, while all at
                    // 100 fail. This check covers all of StandardPlotData, not just this dye.
                    if ((StandardCurveAnalysis.StandardPlotData != null) && 
                        StandardCurveAnalysis.StandardPlotData.Where(p => p.WellType == QpcrWellType.STANDARD).Select(p => p.Value.X).Distinct().Count() >= 2)
                    {
                        if(MultiPlateModel.AnalysisModel.FilterModel.DyeFilter[PlateIndex].Contains(dyeName) == false)
                        {
                            // A dye is drawn when it is in the selected target rows or the plot is
                            // offscreen, so every visible dye appears in exported images.
                            if ((SelectedTargetRowList != null) && (SelectedTargetRowList != null) && ((SelectedTargetRowList.Contains(dyeName)) || (IsOffscreenPlot)))
                            {
                                AddDataPointSeries(dyeName, false);

                                // Confidence lines are added only when the current plate's
                                // analysis criteria enable them.
                                if (!m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria.IsStandardCurveConfidenceLevelEnabled) continue;

                                AddConfidenceLevelDataPointsSeries(dyeName, false);
                            }
                            else if (SelectedTargetRowList == null)
                            {
                                // No row selection list means no filtering by selection: every
                                // visible unfiltered dye is drawn.
                                AddDataPointSeries(dyeName, false);
                                if (m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria.IsStandardCurveConfidenceLevelEnabled)
                                {
                                    AddConfidenceLevelDataPointsSeries(dyeName, false);
                                }
                            }
                        }
                    }
                }
            }
            
            if (!string.IsNullOrEmpty(CurrentMouseOverTarget))
            {
                if ((StandardCurveAnalysis.StandardPlotData != null) &&
                    StandardCurveAnalysis.StandardPlotData.Where(p => p.WellType == QpcrWellType.STANDARD).Select(p => p.Value.X).Distinct().Count() >= 2)
                {                    
                    if (MultiPlateModel.AnalysisModel.FilterModel.DyeFilter[PlateIndex].Contains(CurrentMouseOverTarget) == false)
                    {                        
                        // The hovered target is passed as highlighted, which gives it blue symbols
                        // and a thicker trend line.
                        AddDataPointSeries(CurrentMouseOverTarget, true);
                        if (m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria.IsStandardCurveConfidenceLevelEnabled)
                        {
                            AddConfidenceLevelDataPointsSeries(CurrentMouseOverTarget, true);
                        }
                    }

                    // The legend is forced visible while a target is hovered, even if ShowLegend
                    // is off.
                    ChartLegendVisibility = System.Windows.Visibility.Visible;
                }
            }

            if (DataSeriesList.Count == 0)
            {
                ChartLegendVisibility = System.Windows.Visibility.Collapsed;
            }

            // Titles need a plate to read the quantity unit from, so they are skipped when the
            // model has no plates.
            if (MultiPlateModel.PlateCount != 0 )
            {
                XTitle = String.Format("{0} ({1})", LocalizationManager.GetLocalizedString("InitialQuantity"), MultiPlateModel[PlateIndex].PlateSetupScreenModel.PlateProtocol.Unit);
                YTitle = String.Format("{0} ({1})", LocalizationManager.GetLocalizedString("ThresholdCycleTerm"), AnalysisTermSettings.TermsDescription[ThresholdType]);                
            }

            ShowChartMessage();
            // The auto-limit flags are cleared before limits are recomputed from the new data.
            XAutoMax = false;
            XAutoMin = false;

            // A zoomed chart keeps its current range; limits are only recomputed when unzoomed and
            // there is data.
            if ((DataSeriesList.Count > 0) && (!AnalysisChartControl.IsZoomed))
            {
                SetAxisLimits();
            }

            // Series were added to the existing collection, so an explicit notification makes the
            // chart rebind to it.
            RaisePropertyChanged(() => DataSeriesList);
            UpdateLegend(visibleDyesCollection);
        }      

        /// <summary>
        /// Method to clear chart plot points
        /// </summary>
        private void ClearChart()
        {           
            // Empties the plot and sets the Y title from the fluorescence term rather than the
            // threshold term, since the clearing cases are triggered by that term.
            DataSeriesList.Clear();
            RaisePropertyChanged(() => DataSeriesList);

            YTitle = String.Format("{0} ({1})", LocalizationManager.GetLocalizedString("ThresholdCycleTerm"), AnalysisTermSettings.TermsDescription[MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.FluorescenceTerm]);
            ShowChartMessage();       
        }

        /// <summary>
        /// Returns true when every series is flat, meaning all of its Y values equal its first
        /// value; e.g. series [26, 26, 26] and [30, 30] give true, while [20, 25] gives false. An
        /// empty or missing series list gives false, and a series with no values counts as flat.
        /// </summary>
        private bool CheckForUnexpectedCurve()
        {
            bool rtn = true;
            if ((m_dataSeriesList == null) || (m_dataSeriesList.Count == 0))
            {
                return false;
            }
            foreach (var x in m_dataSeriesList)
            {
                rtn = true;
                if (x.Values.Count > 0)
                {
                    double firstValue = x.Values[0];
                    foreach (var y in x.Values)
                    {
                        var val = (double)y;
                        if (val != firstValue)
                        {
                            // One varying value anywhere is enough to rule out the warning, so the
                            // scan stops early.
                            return false;
                        }
                    }
                }
            }
            return rtn;
        }

	    private void UpdateConfidenceLevelDataPoints()
	    {
			if (StandardCurveAnalysis != null)
			{
				// Only recomputes the analysis result; the new confidence points appear on the
				// next PopulateGraph.
				StandardCurveAnalysis.ComputeAnalysisResult();				
			}		    
	    }

        private void ShowConfidenceLevelDataPoints()
        {
            PopulateGraph();
        }

        /// <summary>
        /// Adds one dashed lower line and one dashed upper line for each confidence result that
        /// matches the dye, threshold term and plate. Nothing is drawn when standard wells are in
        /// the well-type filter.
        /// </summary>
        private void AddConfidenceLevelDataPointsSeries(String dyeName, Boolean isHighlighted)
        {
            if(MultiPlateModel.AnalysisModel.FilterModel.WellTypeFilter[PlateIndex].Contains(QpcrWellType.STANDARD.Abbreviation) == true)
	        {
		         return;
	        }
            
            // Experiment mode reads confidence results stored under the single-standard key; every
            // other mode reads those stored under the standard-curve key.
            var analysisMode = AnalysisMode.SingleStandardRelativeQuantitation;
            if (AnalysisMode != AnalysisMode.Experiment) analysisMode = AnalysisMode.StandardCurveRelativeQuantitation;

			// Only results for the current plate index are used, even outside Experiment mode.
			var confidenceLevelResults = StandardCurveAnalysis.ConfidenceLevelResults[analysisMode]
                                                  .Where(data => data.ThresholdType == ThresholdType
                                                                 && data.PlateIndex == PlateIndex
                                                                 && data.AssignedDyeName == dyeName)
                                                  .Select(data => new { LowerConfidence = data.LowerConfidencePoints, UpperConfidence = data.UpperConfidencePoints })
                                                  .ToList();

            if (confidenceLevelResults.Count == 0) return;

            for (int index = 0; index < confidenceLevelResults.Count; index++)
            {
                AddConfidenceLevelTrendLines(dyeName, isHighlighted, confidenceLevelResults[index].LowerConfidence);
                AddConfidenceLevelTrendLines(dyeName, isHighlighted, confidenceLevelResults[index].UpperConfidence);
            }
        }

        /// <summary>
        /// Draws one confidence bound as a log-fitted trend line. Highlighted bounds are blue, 2 px
        /// and finely dashed (1,1); others use the dye colour, 1 px and dashes of 3,3. A null point
        /// list adds nothing.
        /// </summary>
        private void AddConfidenceLevelTrendLines(string dyeName, bool isHighlighted, List<PointF> dataPoints)
        {
            if (dataPoints == null) return;

            var seriesConfidence = new TrendLine
            {
                Label = dyeName,
                Display = SeriesDisplay.ShowNaNGap,
                FitType = FitType.Log,
                ConnectionFill = isHighlighted ? Brushes.DodgerBlue : ShareResources.GetBrush(GetDataSeriesColor(dyeName)),
                ConnectionStrokeThickness = isHighlighted ? 2 : 1,
                ConnectionStrokeDashes = isHighlighted ? new DoubleCollection { 1, 1 } : new DoubleCollection { 3, 3 }
            };

            var xValues = new DoubleCollection();
            var yValues = new DoubleCollection();

            for (int index = 0; index < dataPoints.Count; index++)
            {
                var x = dataPoints[index].X;
                var y = dataPoints[index].Y;
                // Points with a NaN coordinate are dropped, so the line is fitted only to complete
                // points.
                if (!Single.IsNaN(x) && !Single.IsNaN(y))
                {
                    xValues.Add((double)x);
                    yValues.Add(y);
                }
            }

            seriesConfidence.XValues = xValues;
            seriesConfidence.Values = yValues;
            DataSeriesList.Add(seriesConfidence);            
        }

        /// <summary>
        /// Adds the standard-point series for one dye, then its unknown-point series and trend
        /// line. In Experiment mode points are limited to the current plate; in other modes all
        /// unfiltered plates contribute. Points from filtered plates or with NaN X or Y are always
        /// excluded.
        /// </summary>
        private void AddDataPointSeries(String dyeName, Boolean isHighlighted)
        {            
            IEnumerable<StandardCurveData> standardData;
            if (AnalysisMode == AnalysisMode.Experiment)
            {            
                standardData = StandardCurveAnalysis.StandardPlotData
                                                    .Where(p => p.ThresholdType == ThresholdType && p.PlateIndex == PlateIndex && p.AssignedDyeName == dyeName &&
                                                            !MultiPlateModel.IsPlateFiltered(p.PlateIndex) && !Double.IsNaN(p.Value.X) && !Double.IsNaN(p.Value.Y));
            }
            else
            {          
                standardData = StandardCurveAnalysis.StandardPlotData
                                                    .Where(p => p.ThresholdType == ThresholdType && p.AssignedDyeName == dyeName &&
                                                            !MultiPlateModel.IsPlateFiltered(p.PlateIndex) && !Double.IsNaN(p.Value.X) && !Double.IsNaN(p.Value.Y));
            }

            // With no usable points, nothing is added for this dye: no unknowns and no trend line.
            if (standardData.Count() == 0) return;

            var dataPoints = new List<StandardCurveData>();

            // Standard points are drawn as boxes; unknown points use diamonds so the two can be
            // told apart.
            var seriesData = new XYDataSeries();
			seriesData.SymbolMarker = C1.WPF.C1Chart.Marker.Box;
            
            DoubleCollection xValues = new DoubleCollection();
            DoubleCollection yValues = new DoubleCollection();
            foreach (var data in standardData)
            {
                dataPoints.Add(data);
                xValues.Add(data.Value.X);
                // Plotted Y is the stored Y plus 1; the unknown series and the exported values
                // apply the same +1, so all of them stay on one scale.
                yValues.Add(data.Value.Y + 1);
            }
            
            seriesData.XValues = xValues;
            seriesData.Values = yValues;

            /* add dataPoints series in DataSeriesList */
            DataSeriesList.Add(seriesData);

            if (yValues.Count > 0) /* Yes: DataPoints exists*/
            {
                // Position of this point series in DataSeriesList; AddTrendLine reads its fill and
                // values from this index.
                int legendIndex = DataSeriesList.Count - 1;

                // In Experiment mode only the hovered plate's series is highlighted; in other
                // modes any highlighted dye is highlighted.
                if ((isHighlighted) && ((AnalysisMode == AnalysisMode.Experiment && PlateIndex == CurrentMouseOverPlateIndex) || AnalysisMode != AnalysisMode.Experiment))
                {                    
                    seriesData.SymbolFill = Brushes.DodgerBlue;
                }
                else
                {
                    seriesData.SymbolFill = ShareResources.GetBrush((m_isUpdatingExperimentByColor && ApplySameColorAcrossExperiment) ?
                                                                                MultiExperimentsTracesData[PlateIndex].DataSeriesColor : GetDataSeriesColor(dyeName));
                }

                // A dye or standard well type in the filters is hidden by shrinking its symbols to
                // zero size rather than by removing the series.
                if (MultiPlateModel.AnalysisModel.FilterModel.DyeFilter[PlateIndex].Contains(dyeName) ||
                    MultiPlateModel.AnalysisModel.FilterModel.WellTypeFilter[PlateIndex].Contains(QpcrWellType.STANDARD.Abbreviation))
                {
                    seriesData.SymbolSize = new Size(0, 0);
                }
                else
                {
                    seriesData.SymbolSize = new Size(6, 6);
                }
                // The source points are kept on the series so export can recover the plate and raw
                // values of each point.
                seriesData.Tag = dataPoints;

                double extendForward = 0;
                double extendBackward = 0;                

                /* add trendline info if exist. ========================================*/
                StandardCurveResults dyeResult = StandardCurveAnalysis.GetResult(AnalysisMode, ThresholdType, PlateIndex, dyeName);
                
                // Without a fit result for this dye, the series stays unlabelled and gets neither
                // unknown points nor a trend line.
                if (dyeResult == null) return;
                seriesData.Label = dyeName;                

                // The X range of the standards; the trend line is added only when this range is
                // not a single value.
                double maxValue = seriesData.XValues.Max();
                double minValue = seriesData.XValues.Min();

                /* for unknown dataPoints */
                if (!MultiPlateModel.AnalysisModel.FilterModel.WellTypeFilter[PlateIndex].Contains(QpcrWellType.UNKNOWN.Abbreviation))
                {
                    /* add dataPoints series containing unknown dataPoints in DataSeriesList */
                    XYDataSeries seriesUnknown = AddUnknownDataPoints(dyeName, dyeResult, isHighlighted);

                    // If unknowns fall outside the standards' X range, the overhang is measured,
                    // e.g. standards at 10..1000 and unknowns at 5..2000 give 5 backward and 1000
                    // forward.
                    if (seriesUnknown != null)
                    {
                        double maxValueForUnknown = seriesUnknown.XValues.Max();
                        double minValueForUnknown = seriesUnknown.XValues.Min();

                        if (maxValue < maxValueForUnknown)
                        {
                            /* the distance that the line must be extended through the right axis */
                            extendForward = maxValueForUnknown - maxValue;                            
                        }

                        if (minValue > minValueForUnknown)
                        {
                            /* the distance that the line must be extended through the left axis */
                            extendBackward = minValue - minValueForUnknown;                            
                        }

                        DataSeriesList.Add(seriesUnknown);
                    }
                }

                /* AddTrendLine */
                if (!MultiPlateModel.AnalysisModel.FilterModel.DyeFilter[PlateIndex].Contains(dyeName) && maxValue.Equals(minValue) == false)
                {
                    // Only an unfiltered dye with at least two distinct X values gets a fitted
                    // line.
                    AddTrendLine(dyeName, legendIndex, dyeResult, extendBackward, extendForward, isHighlighted);
                }
            }
        }

        /// <summary>
        /// Places unknown wells for a dye on the fitted curve: X is back-calculated from the well's
        /// Y as 10^((Y - intercept) / slope), e.g. Y = 25, intercept 40 and slope -3 give 10^5 =
        /// 100000. Wells with NaN Y are skipped, and null is returned when no unknowns remain.
        /// </summary>
        private XYDataSeries AddUnknownDataPoints(string dye, StandardCurveResults dyeResult, bool isHighlighted)
        {
            IEnumerable<StandardCurveData> unknownDataModels;
            if (AnalysisMode.Equals(AnalysisMode.Experiment))
            {
                unknownDataModels = StandardCurveAnalysis.NonStandardPlotData.Where(p =>
                                                                                p.ThresholdType.Equals(ThresholdType) &&
                                                                                p.PlateIndex == PlateIndex &&
                                                                                p.AssignedDyeName == dye &&
                                                                                p.WellType.Equals(QpcrWellType.UNKNOWN) && !Double.IsNaN(p.Value.Y));
            }
            else
            {
                unknownDataModels = StandardCurveAnalysis.NonStandardPlotData.Where(p =>
                                                                                p.ThresholdType.Equals(ThresholdType) &&
                                                                                p.AssignedDyeName == dye &&
                                                                                p.WellType.Equals(QpcrWellType.UNKNOWN) && !Double.IsNaN(p.Value.Y));
            }

            if (unknownDataModels.Count() > 0)
            {
                var seriesData = new XYDataSeries();
                if (isHighlighted)
                {
                    seriesData.SymbolFill = Brushes.DodgerBlue;
                }
                else
                {
                    // The per-plate trace colour is used whenever the same-colour option is on,
                    // without checking the updating-by-colour flag used for standard points.
                    seriesData.SymbolFill = ShareResources.GetBrush((ApplySameColorAcrossExperiment ?
                                                                    MultiExperimentsTracesData[PlateIndex].DataSeriesColor : GetDataSeriesColor(dye)));
                }
                seriesData.ConnectionStroke = seriesData.SymbolFill;
                seriesData.ConnectionFill = seriesData.SymbolFill;
                seriesData.SymbolMarker = C1.WPF.C1Chart.Marker.Diamond;
                // The label has a localized "Unknown" suffix, which keeps it apart from the dye's
                // standard series label.
                seriesData.Label = String.Format("{0}, {1} ", dye, LocalizationManager.GetLocalizedString("Unknown"));

                seriesData.Values = new DoubleCollection();
                seriesData.XValues = new DoubleCollection();
                
                var dataPoints = new List<StandardCurveData>();
                foreach (var data in unknownDataModels)
                {
                    dataPoints.Add(data);
                    seriesData.Values.Add(data.Value.Y + 1);
                    // Plotted Y uses the same +1 as the standards, while the X back-calculation
                    // uses the unshifted Y.
                    seriesData.XValues.Add(System.Math.Pow(10, ((data.Value.Y - dyeResult.ResultData.Intercept) / dyeResult.ResultData.Slope)));
                }

                seriesData.Tag = dataPoints;

                return seriesData;
            }

            return null;
        }

        /// <summary>
        /// Adds a log-fitted line through the point series at dataSeriesIndex, using that series'
        /// fill colour. It is 3 px when highlighted under the same plate rule as the points, and 1
        /// px otherwise.
        /// </summary>
        private void AddTrendLine(string dyeName, int dataSeriesIndex, StandardCurveResults dyeResult, double backwordExtend, double forwardExtend, bool isHighlighted)
        {
            var seriesTrendline = new TrendLine
            {
                Label = dyeName,
                Display = SeriesDisplay.ShowNaNGap,
                FitType = FitType.Log,
                ConnectionFill = DataSeriesList[dataSeriesIndex].SymbolFill
            };

            var seriesData = (XYDataSeries)DataSeriesList[dataSeriesIndex];

            // The trend line shares the same X and Y collections as the point series rather than
            // copies of them.
            seriesTrendline.XValues = seriesData.XValues;
            seriesTrendline.Values = seriesData.Values;

            if (isHighlighted && ((AnalysisMode == AnalysisMode.Experiment && PlateIndex == CurrentMouseOverPlateIndex) || AnalysisMode != AnalysisMode.Experiment))
            {
                seriesTrendline.ConnectionStrokeThickness = 3;                    
            }
            else
            {
                seriesTrendline.ConnectionStrokeThickness = 1;
            }

            DataSeriesList.Add(seriesTrendline);
        }

        /// <summary>
        /// This decides whether a certain message is to be shown in the C1Chart
        /// for a particular experiment
        /// </summary>
        private void ShowChartMessage()
        {
            // Runs only after data changes, so repeated rebuilds with unchanged data keep the
            // existing message.
            if (!IsDataChanged)
            {
                return;
            }

            var message = string.Empty;
            // Checks run in order and the first match wins, e.g. an R fluorescence term reports
            // the term message even if no standards are selected.
            if (CheckWellSelectedInPlateSetup())
            {
                message = LocalizationManager.GetLocalizedString("NoWellSelected");
            }
            else if (MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.FluorescenceTerm == AnalysisTerm.R ||
                     MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.FluorescenceTerm == AnalysisTerm.Rn)
            {
                message = LocalizationManager.GetLocalizedString("NoDataForSelectedFluorescenceTerm");
            }
            else if (ThresholdType == AnalysisTerm.dRn && string.IsNullOrEmpty(MultiPlateModel[PlateIndex].PlateSetupScreenModel.PlateProtocol.ReferenceDye))
            {
                message = LocalizationManager.GetLocalizedString("NoReferenceDyeSpecified");
            }
            else if (CheckDisplayWellPanelSelection())
            {
                message = LocalizationManager.GetLocalizedString("NoWellTypeSelected");
            }
            else if (CheckDisplayTargetPanelSelection())
            {
                message = LocalizationManager.GetLocalizedString("NoWellDyesTargetsSelected");
            }
            else if (StandardCurveAnalysis != null)
            {
                // CheckStandardWellSelectedInPlateSetup returns true when no selected well is a
                // standard, so that case, missing analysis data or an empty chart all give the
                // no-data message.
                if (!StandardCurveAnalysis.HasData || CheckStandardWellSelectedInPlateSetup() || (DataSeriesList != null && DataSeriesList.Count == 0))
                {
                    message = LocalizationManager.GetLocalizedString("NoStandardCurveDataAvailable");
                }
                else
                {
                    // The Chart may have actually not been populated with curves ( which it has been a result of Standard Curve
                    // Calculation having been done ).. so check for that.
                    IEnumerable<String> dyeList = null;

                    if (AnalysisMode.Equals(AnalysisMode.Experiment))
                    {
                        dyeList = StandardCurveAnalysis.GetVisibleDyes(ThresholdType, PlateIndex);
                    }
                    else if (AnalysisMode.Equals(AnalysisMode.Consolidated))
                    {
                        dyeList = StandardCurveAnalysis.GetVisibleDyes(ThresholdType);
                    }
                    else if (AnalysisMode.Equals(AnalysisMode.Target))
                    {
                        dyeList = new List<String> { TargetName };
                    }

                    // Dyes in the plate's dye filter are removed; if none are left, the "no dyes
                    // selected" message is shown.
                    dyeList = dyeList.Except(MultiPlateModel.AnalysisModel.FilterModel.DyeFilter[PlateIndex].AsEnumerable());

                    if (dyeList.Count() == 0)
                    {
                        message = LocalizationManager.GetLocalizedString("NoStandardDyesSelected");
                    }
                    else if (CheckForUnexpectedCurve())
                    {
                        // Only reached when every plotted series is flat (see
                        // CheckForUnexpectedCurve).
                        message = LocalizationManager.GetLocalizedString("WarningUnexpectedCurve");
                    }
                    else
                    {
                        var displayMessageTargets = new StringBuilder();
                        var targetListOfData = new List<String>();
                        // Standard wells from PlotData are used to find dyes that have data but
                        // too few distinct quantities to draw a curve.
                        var standardData = StandardCurveAnalysis.PlotData.Where(p => p.WellType == QpcrWellType.STANDARD).ToList();

                        if (standardData != null)
                        { 
                            /* To display list of dyes whose data is retrieved. */
                            foreach (var dye in dyeList)
                            {
                                if (standardData.Any(p => p.AssignedDyeName == dye))
                                {
                                    targetListOfData.Add(dye);
                                }
                            }

                            foreach (var dye in targetListOfData)
                            {
                                if (string.IsNullOrEmpty(dye))
                                {
                                    continue;
                                }
                                // A dye with fewer than two distinct standard X values is listed,
                                // e.g. standards at 10 and 10 give one distinct value, so the dye
                                // is named in the message.
                                if (standardData.Where(p => p.AssignedDyeName == dye).Select(p => p.Value.X).Distinct().Count() < 2)
                                {
                                    displayMessageTargets.Append(dye + ",");
                                }                       
                            }
                        }
                        
                        if (displayMessageTargets.Length > 0)
                        {
                            // The trailing comma is removed before the list of dyes is formatted
                            // into the message, after a line break.
                            displayMessageTargets.Remove(displayMessageTargets.Length - 1, 1);
                            message = string.Format(LocalizationManager.GetLocalizedString("StandardCurveNoDisplayLessThan2StandardValue"), Environment.NewLine, displayMessageTargets);
                        }
                    }
                }
            }
            // An empty string clears any previous message; the ChartMessage setter publishes the
            // error state either way.
            ChartMessage = message;
            IsDataChanged = false;
        }

        /// <summary>
        /// Method to check for standard wells are selected on Plate Setup page
        /// </summary>
        private bool CheckStandardWellSelectedInPlateSetup()
        {
            // Returns false as soon as any selected well on the relevant plates has the well-type
            // abbreviation "Standard", and true when none do. Experiment mode checks the current
            // plate; Consolidated and Target modes check every plate.
            if (m_analysisMode == AnalysisMode.Experiment)
            {
                var WellSelection = MultiPlateModel[PlateIndex].PlateSetupScreenModel.ShallowPlateSelection.GetSelectedWells();
                foreach (int wellIndex in WellSelection)
                {
                    if ((MultiPlateModel[PlateIndex].PlateSetupScreenModel.PlateProtocol.GetWellType(wellIndex) != null) &&
                        MultiPlateModel[PlateIndex].PlateSetupScreenModel.PlateProtocol.GetWellType(wellIndex).Abbreviation.Equals("Standard"))
                        return false;
                }
            }
            else if (m_analysisMode == AnalysisMode.Consolidated || m_analysisMode == AnalysisMode.Target)
            {
                for (int i = 0; i < this.m_multiPlateRunScreenSetModel.PlateCount; i++)
                {
                    var WellSelection = MultiPlateModel[i].PlateSetupScreenModel.ShallowPlateSelection.GetSelectedWells();

                    foreach (int wellIndex in WellSelection)
                    {
                        if ((MultiPlateModel[i].PlateSetupScreenModel.PlateProtocol.GetWellType(wellIndex) != null) &&
                        MultiPlateModel[i].PlateSetupScreenModel.PlateProtocol.GetWellType(wellIndex).Abbreviation.Equals("Standard"))
                            return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Sets both axis titles from the current plate's unit and the threshold term's
        /// description; the plate at PlateIndex must exist.
        /// </summary>
        public void InitializeGraph()
        {
            // Set the X & Y axis labels
            XTitle = String.Format("{0} ({1})", LocalizationManager.GetLocalizedString("InitialQuantity"), MultiPlateModel[PlateIndex].PlateSetupScreenModel.PlateProtocol.Unit);
            YTitle = String.Format("{0} ({1})", LocalizationManager.GetLocalizedString("ThresholdCycleTerm"), AnalysisTermSettings.TermsDescription[ThresholdType]);
        }

        /// <summary>
        /// Finds the data extremes and passes the Y range to the overload, which computes the X
        /// range itself.
        /// </summary>
        public void SetAxisLimits()
        {
            var dMinX = 0.0;
            var dMaxX = 0.0;
            var dMinY = 0.0;
            var dMaxY = 0.0;

            GetMinMaxValues(DataSeriesList, ref dMinX, ref dMaxX, ref dMinY, ref dMaxY);
            SetAxisLimits(DataSeriesList, dMinY, dMaxY);
        }

        /// <summary>
        /// Computes default and applied axis limits for CurrentChartSetting. X padding depends on
        /// whether axis 0 is logarithmic, and applied X limits depend on auto-limit, chart key,
        /// zoom and AllowManualXAxisRange. Y gets 2% label room and then 5% padding. AxisSettings
        /// must hold at least two entries, for X and Y.
        /// </summary>
        public void SetAxisLimits(ObservableCollection<DataSeries> list, double minYValue, double maxYValue)
        {
            var dMinX = 0.0;
            var dMaxX = 0.0;
            var dMinY = 0.0;
            var dMaxY = 0.0;
            var dXminValue = 0.0;
            var dXmaxValue = 0.0;
            GetMinMaxValues(list, ref dMinX, ref dMaxX, ref dMinY, ref dMaxY);
            // The caller's Y extremes replace those just computed, so only the X range comes from
            // the list here.
            dMinY = minYValue;
            dMaxY = maxYValue;
            // On a log axis, padding is proportional to each end, e.g. X from 10 to 1000 gives 8
            // and 1250, which keeps the lower limit positive for positive data.
            if (CurrentChartSetting.AxisSettings[0].IsLogarithmic)
            {
                dXminValue = dMinX - (dMinX * 0.20);
	            dXmaxValue = dMaxX + (dMaxX * 0.25);
            }
            else
            {
                // On a linear axis, padding is 5% of the span on each side, rounded to 3 decimals,
                // e.g. 0..100 gives -5 and 105.
                var xMarginOffSet = ((dMaxX - dMinX) * MARGIN_FRACTION_X);
                dXminValue = System.Math.Round(dMinX - xMarginOffSet, 3);
                dXmaxValue = System.Math.Round(dMaxX + xMarginOffSet, 3);
            }

            // Defaults are always updated, so a later reset to default limits uses the current
            // data even when the applied limits are left alone.
            CurrentChartSetting.DefaultXmin = dXminValue;
            CurrentChartSetting.DefaultXmax = dXmaxValue;

	        // For ordinary chart keys, auto limit is enough to apply the X range; Setting602 and
	        // Setting90 are handled below with extra conditions.
	        if (CurrentChartSetting.AxisSettings[0].IsAutoLimit)
	        {
		        if ((CurrentChartSetting.ChartKey.Equals(ChartSettingKey.Setting602) == false)
					&& (CurrentChartSetting.ChartKey.Equals(ChartSettingKey.Setting90) == false)) 
					 {
				        CurrentChartSetting.Xmin = dXminValue;
				        CurrentChartSetting.Xmax = dXmaxValue;
		        }
	        }

	        // For these two keys the X range is applied only when the view is not zoomed, the axis
	        // is on auto limit and manual X ranges are not allowed.
	        if (CurrentChartSetting.ChartKey.Equals(ChartSettingKey.Setting602) ||
		        CurrentChartSetting.ChartKey.Equals(ChartSettingKey.Setting90))
	        {
		        if ((StandardCurveView.IsZoomed == false) && (CurrentChartSetting.AxisSettings[0].IsAutoLimit) && (AllowManualXAxisRange == false))
		        {
			        CurrentChartSetting.Xmin = dXminValue;
			        CurrentChartSetting.Xmax = dXmaxValue;
		        }
	        }

	        // Y first gets 2% of its span added at each end, then 5% of the widened span, e.g.
	        // 20..30 becomes 19.8..30.2 and then 19.28..30.72.
	        var dLabelmargin = (dMaxY - dMinY);
            
            dMinY -= (dLabelmargin * 0.02);
            dMaxY += (dLabelmargin * 0.02);

            var yMarginOffSet = ((dMaxY - dMinY) * MARGIN_FRACTION_Y);
            var dYminValue = System.Math.Round(dMinY - yMarginOffSet, 3);
            var dYmaxValue = System.Math.Round(dMaxY + yMarginOffSet, 3);

            if (CurrentChartSetting.AxisSettings[1].IsAutoLimit)
            {
                double ymin;
                double ymax;
                // A flat Y range cannot serve as axis limits: zero becomes -1..0, and a value v
                // becomes 0.9v..v, e.g. 20 gives 18..20.
                if (dYminValue == dYmaxValue && dYminValue == 0)
                {
                    ymin = dYminValue - 1;
                    ymax = dYminValue;
                }
                else if (dYminValue == dYmaxValue)
                {
                    ymin = dYminValue - (dYminValue * 0.1);
                    ymax = dYminValue;
                }
                else
                {
                    ymin = dYminValue;
                    ymax = dYmaxValue;
                }
                CurrentChartSetting.Ymin = ymin;
                CurrentChartSetting.Ymax = ymax;
            }

            // Defaults are kept only for a proper range, so a flat Y range leaves the previous
            // defaults in place.
            if (dYminValue < dYmaxValue)
            {
                CurrentChartSetting.DefaultYmin = dYminValue;
                CurrentChartSetting.DefaultYmax = dYmaxValue;
            }
        }

        /// <summary>
        /// Scans every series in the list as an XYDataSeries and returns overall X and Y extremes.
        /// A running value of exactly 0 counts as not yet set and is replaced by the next series'
        /// value. A flat Y range is widened by ±5%, e.g. 20 gives 19..21, and a flat zero range
        /// becomes -0.5..0.5.
        /// </summary>
        private void GetMinMaxValues(ObservableCollection<DataSeries> list, ref double dMinX, ref double dMaxX, ref double dMinY, ref double dMaxY)
        {
            var dTempMinY = 0.0;
            var dTempMaxY = 0.0;
            var dTempMinX = 0.0;
            var dTempMaxX = 0.0;

            foreach (XYDataSeries series in list)
            {
                // Series with no X or no Y values are ignored; with no usable series all outputs
                // start from 0.
                if (series.XValues.Count > 0 && series.Values.Count > 0)
                {
                    var dMinYValue = series.Values.Min();
                    var dMaxYValue = series.Values.Max();
                    var dMinXValue = series.XValues.Min();
                    var dMaxXValue = series.XValues.Max();

                    if (dTempMinY > dMinYValue || dTempMinY.Equals(0))
                        dTempMinY = dMinYValue;

                    if (dTempMaxY < dMaxYValue || dTempMaxY.Equals(0))
                        dTempMaxY = dMaxYValue;

                    if (dTempMinX > dMinXValue || dTempMinX.Equals(0))
                        dTempMinX = dMinXValue;

                    if (dTempMaxX < dMaxXValue || dTempMaxX.Equals(0))
                        dTempMaxX = dMaxXValue;
                }
            }

            dMinX = dTempMinX;
            dMaxX = dTempMaxX;
            if (dTempMinY != dTempMaxY)
            {
                dMinY = dTempMinY;
                dMaxY = dTempMaxY;
            }
            else if (dTempMinY != 0)
            {
                dMinY = dTempMinY * 0.95;
                dMaxY = dTempMaxY * 1.05;
            }
            else
            {
                dMinY = -0.5;
                dMaxY = 0.5;
            }
        }

        /// <summary>
        /// Marks a legend entry in the chart setting as selected for each dye that is drawn,
        /// creating entries for new dyes, then rebuilds the bindable LegendList. Entries are
        /// matched on SeriesInfo.Target, so the setting must hold at most one entry per target for
        /// the Single call to succeed.
        /// </summary>
        private void UpdateLegend(IEnumerable<String> dyeList)
        {
            IsUpdatingLegendList = true;
            if ((CurrentChartSetting == null) || (CurrentChartSetting.LegendList == null) || 
                (DataSeriesList == null) || (DataSeriesList.Count == 0)) return;

            // Every entry is deselected first, so only dyes visited below stay in the legend.
            foreach (var legendInfo in CurrentChartSetting.LegendList)
            {
                legendInfo.IsSelected = false;
            }

            foreach (var dye in dyeList)
            {
                if (dye == null) continue;
                
                // A dye counts as selected when there is no selection list or the list contains
                // it.
                if ((SelectedTargetRowList == null) || (SelectedTargetRowList.Contains(dye)))
                {
                    if (CurrentChartSetting.LegendList.Any(d => d.SeriesInfo.Target == dye))
                    {
                        var legendInfo = CurrentChartSetting.LegendList.Single(d => d.SeriesInfo.Target == dye);
                        legendInfo.IsSelected = true;
                        // Existing entries take the dye's current series colour, so colour changes
                        // appear in the legend.
                        legendInfo.DataSeriesColor = GetDataSeriesColor(dye);
                        legendInfo.DataSeriesBrush = ShareResources.GetBrush(legendInfo.DataSeriesColor) as SolidColorBrush;
                    }
                    else
                    {
                        var defaultColor = GetDataSeriesColor(dye);
                        // A new entry is appended with SeriesIndex equal to its position and with
                        // all label variants set to the dye name; its default, current and
                        // original colours all start from the dye colour.
                        CurrentChartSetting.LegendList.Add(new LegendListInfo
                        {
                            Label = dye, DefaultLabel_UseReplicate = dye, Label_UseReplicate = dye,
                            DefaultLabel_NotUseReplicate = dye, Label_NotUseReplicate = dye,
                            SeriesIndex = CurrentChartSetting.LegendList.Count, IsSelected = true,
                            SeriesInfo = CreateSeriesInfo(dye),
                            DefaultDataSeriesColor = defaultColor,
                            DataSeriesBrush = ShareResources.GetBrush(defaultColor) as SolidColorBrush,
                            DataSeriesColor = defaultColor,
                            OriginalDataSeriesColor = defaultColor
                        });
                    }
                }
            }
            // Copies the selected entries into the bindable LegendList.
            UpdateLegend();

            IsUpdatingLegendList = false;
        }

        /// <summary>
        /// Pushes the bindable LegendList into the chart setting's legend. If the setting's legend
        /// is empty, each item is copied in as a new selected entry. Otherwise entries are matched
        /// by Tag: matches are selected, relabelled and moved to the item's SeriesIndex, and
        /// unmatched items are appended. An empty or missing LegendList changes nothing.
        /// </summary>
        public void UpdateLegendList()
        {
            if ((CurrentChartSetting == null) || (CurrentChartSetting.LegendList == null) || (LegendList == null) || (LegendList.Count == 0))
                return;

            if (CurrentChartSetting.LegendList.Count == 0)
            {
                foreach (var legend in LegendList)
                {
                    var item = new LegendListInfo();
                    item.Label = legend.Label;
                    item.DataSeriesBrush = legend.DataSeriesBrush;
                    item.DataSeriesColor = legend.DataSeriesColor;
                    // When an item has no colour string, its brush's string form becomes the
                    // default colour.
                    item.DefaultDataSeriesColor = legend.DataSeriesColor == null ? legend.DataSeriesBrush.ToString() : legend.DataSeriesColor;
                    item.DefaultLabel_UseReplicate = legend.Label;
                    item.Label_UseReplicate = legend.Label;
                    item.SeriesIndex = legend.SeriesIndex;
                    item.Tag = legend.Tag;
                    item.IsSelected = true;
                    CurrentChartSetting.LegendList.Add(item);
                }
            }
            else
            {
                // All existing entries are deselected, so entries with no counterpart in
                // LegendList drop out of the legend.
                IsUpdatingLegendList = true;

                foreach (var legendInfo in CurrentChartSetting.LegendList)
                {
                    legendInfo.IsSelected = false;
                }

                foreach (var legend in LegendList)
                {
                    var found = false;
                    foreach (var legendInfo in CurrentChartSetting.LegendList)
                    {
                        if (legendInfo.Tag == legend.Tag)
                        {
                            legendInfo.IsSelected = true;
                            // The stored entry's label wins over the incoming item's label, which
                            // keeps user-edited labels.
                            legend.Label = legendInfo.Label;
                            legendInfo.Label_UseReplicate = legendInfo.Label;
                            // The entry is moved so its position in the setting's legend matches
                            // the item's SeriesIndex.
                            if (CurrentChartSetting.LegendList.IndexOf(legendInfo) != legend.SeriesIndex)
                            {
                                CurrentChartSetting.LegendList.Remove(legendInfo);
                                CurrentChartSetting.LegendList.Insert(legend.SeriesIndex, legendInfo);
                            }
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        var item = new LegendListInfo();
                        item.Label = legend.Label;
                        item.DataSeriesBrush = legend.DataSeriesBrush;
                        item.DataSeriesColor = legend.DataSeriesColor;
                        item.DefaultDataSeriesColor = legend.DataSeriesColor == null ? legend.DataSeriesBrush.ToString() : legend.DataSeriesColor;
                        item.DefaultLabel_UseReplicate = legend.Label;
                        item.Label_UseReplicate = legend.Label;
                        item.SeriesIndex = legend.SeriesIndex;
                        item.Tag = legend.Tag;
                        item.IsSelected = true;
                        CurrentChartSetting.LegendList.Add(item);
                    }
                }
            }

            IsUpdatingLegendList = false;
        }

        /// <summary>
        /// Chooses the colour string for a dye. During a same-colour update the plate's trace
        /// colour wins. With no legend entries, or during a multi-experiment update without same
        /// colour, the colour comes from the dye configuration. Otherwise the legend entry for the
        /// target supplies it, with the dye configuration as fallback when no entry matches.
        /// </summary>
        internal String GetDataSeriesColor(String dyeName)
         {                  
             if (m_isUpdatingExperimentByColor && ApplySameColorAcrossExperiment)
             {
                 return MultiExperimentsTracesData[PlateIndex].DataSeriesColor;
             }

             String retColor = null;            
            if ((CurrentChartSetting == null) || (CurrentChartSetting.LegendList == null) || (CurrentChartSetting.LegendList.Count == 0) ||
                (IsMultipleExperimentsType && m_isUpdatingExperimentByColor && !ApplySameColorAcrossExperiment))
            {
                
                retColor = DyeNameToForegroundConverter.ConvertToBrush(MultiPlateModel[PlateIndex].PlateSetupScreenModel.PlateProtocol.AriaMxDyeConfiguration, dyeName, MultiPlateModel.GetDyeForTarget(dyeName)).ToString();
            }
            else
            {
                foreach (var legendInfo in CurrentChartSetting.LegendList)
                {
                    if (legendInfo.SeriesInfo.Target == dyeName)
                    {
                        retColor = legendInfo.DataSeriesColor;
                        break;
                    }
                }
            }
            if (retColor == null)
            {
                retColor = DyeNameToForegroundConverter.ConvertToBrush(MultiPlateModel[PlateIndex].PlateSetupScreenModel.PlateProtocol.AriaMxDyeConfiguration, dyeName, MultiPlateModel.GetDyeForTarget(dyeName)).ToString();
            }

            return retColor;            
        }

        /// <summary>
        /// Legend series info for a whole target: -1 for replicate and well index, and "-" for the
        /// well, since a curve is not tied to one well.
        /// </summary>
        private SeriesInfo CreateSeriesInfo(string target)
        {
            return new SeriesInfo()
            {
                Target = target,
                Replicate = -1,
                WellIndex = -1,
                Well = "-"
            };
        }

        /// <summary>
        /// Rebuilds the bindable LegendList from the selected entries of the chart setting, in
        /// their stored order; CurrentChartSetting must be set.
        /// </summary>
        public void UpdateLegend()
        {
            if (LegendList.Count > 0)
            {
                LegendList.Clear();
            }

            foreach (var legendInfo in CurrentChartSetting.LegendList)
            {
                if (legendInfo.IsSelected)
                {
                    LegendList.Add(legendInfo);
                }
            }
        }

		/// <summary>
		/// Sets the disposing flag before unsubscribing, so any handler or setter that still
		/// reaches PopulateGraph during teardown returns at once.
		/// </summary>
		public void CleanUp()
		{
			m_isDiposing = true;			
			UnsubscribeEventAggregatorEvents();
		    if (ThresholdSettings != null)
		    {
                ThresholdSettings.CleanUp();
		    }	
            if (MultiPlateRunScreenSetModel != null)
            {
                MultiPlateRunScreenSetModel.PlateRemoved -= MultiPlateRunScreenSetModel_PlateRemoved;
            }		    
            DisposeView();
		}

		/// <summary>
		/// Clearing the export delegate keeps the host from asking a disposed view model for plot
		/// data; the view's dispose action then runs if one was set.
		/// </summary>
		private void DisposeView()
		{
			if (GetPlotsExportData != null)
			{
				GetPlotsExportData = null;
			}

			if (DisposeAction != null)
			{
				DisposeAction.Invoke();
			}
		}

        /// <summary>
        /// Packages the chart for export: point and unknown series regrouped per plate, axis titles
        /// (empty when null), page type, result key, the Y-axis log flag and a title chosen by
        /// analysis mode. Experiment titles use the plate name only when PlateIndex is within
        /// range.
        /// </summary>
        public ExportData CreateExportData(PageType pageType)
        {
            ExportData exData = new ExportData();
            exData.StandardPlotData = new StandardPlotData();
            exData.ExportPlotData = new ExportPlotData();
            // Trend lines, including confidence bounds, are left out; only series that carry their
            // StandardCurveData in Tag are exported.
            var tempSeries = new ObservableCollection<DataSeries>(DataSeriesList.Where(series => (series is C1.WPF.C1Chart.Extended.TrendLine) == false));
            exData.StandardPlotData.DataSeries = GetFinalDataSeries(tempSeries);
            exData.StandardPlotData.XLabel = XTitle == null ? string.Empty : XTitle;
            exData.StandardPlotData.YLabel = YTitle == null ? string.Empty : YTitle;
            exData.PageType = pageType;
            exData.ResultDataKey = ResultDataKey;
            exData.ExportPlotData.IsYLogarithmic = CurrentChartSetting.AxisSettings[1].IsLogarithmic;


            // The export also restores the legend's visibility to the chart setting, dropping any
            // hover override.
            ChartLegendVisibility = CurrentChartSetting.ShowLegend ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            switch (AnalysisMode)
            {
                case AnalysisMode.Consolidated:
                    exData.Title = string.Format("{0} {1}", LocalizationManager.Consolidated, LocalizationManager.GetLocalizedString(exData.PageType.ToString()));
                    break;
                case AnalysisMode.Experiment:
                    if (m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.PlateCount > PlateIndex)
                    {
                        exData.Title = string.Format("{0} - {1}", m_multiPlateRunScreenSetModel[PlateIndex].Name, LocalizationManager.GetLocalizedString(exData.PageType.ToString()));
                    }
                    else
                    {
                        exData.Title = LocalizationManager.GetLocalizedString(exData.PageType.ToString());
                    }
                    break;
                case AnalysisMode.Target:
                    exData.Title = TargetName;
                    break;
            }

            return exData;
        }

        /// <summary>
        /// Regroups exported points into one series per plate and label, taking plate and raw
        /// values from each series' Tag. Series without that Tag are skipped. Labels then get the
        /// target's R-squared, formatted with three decimals in the invariant culture, e.g. 0.99876
        /// gives "0.999"; a NaN value gives the no-data text.
        /// </summary>
        private ObservableCollection<PlotDataSeries> GetFinalDataSeries(ObservableCollection<DataSeries> originalDataSeries)
        {
            var retValue = new ObservableCollection<PlotDataSeries>();

            if (originalDataSeries == null)
            {
                return retValue;
            }
            foreach(DataSeries originalData in originalDataSeries)
            {
                List<StandardCurveData> dataPoints = originalData.Tag as List<StandardCurveData>;

                if (dataPoints == null) continue;
                if (m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.PlateCount > 0)
                {
                    // When the first plate uses replicates, points that the replicate comparer
                    // sees as equal are exported once.
                    if (m_multiPlateRunScreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.UseReplicates)
                    {
                        dataPoints = dataPoints.Distinct(new StandardCurveDataReplicateComparer()).ToList();
                    }
                }
                foreach (var data in dataPoints)
                {
                    var plateIndex = data.PlateIndex;
                    // Points are grouped by plate index and source label, so one dye spread over
                    // several plates yields one series per plate.
                    var series = retValue.Where(d => d.PlateIndex == plateIndex && d.Label == originalData.Label).FirstOrDefault();
                    if (series == null)
                    {
                        series = new PlotDataSeries();
                        series.PlateIndex = plateIndex;
                        series.PlateName = m_multiPlateRunScreenSetModel[plateIndex].Name;
                        series.Label = originalData.Label;
                        series.XValues = new DoubleCollection();
                        series.Values = new DoubleCollection();
                        retValue.Add(series);
                    }
                    series.XValues.Add(data.Value.X);
                    // Exported Y keeps the same +1 shift as the plotted points.
                    series.Values.Add(data.Value.Y + 1);
                }
            }

            // R-squared values are looked up per target for the current plate; labels that match
            // no target, such as unknown series labels with their suffix, get the no-data text.
            var targetList = GetTargetList();
            var dict = new Dictionary<string, string>();
            foreach (var target in targetList)
            {
                var result = StandardCurveAnalysis.GetResult(AnalysisMode, ThresholdType, PlateIndex, target);
                if (result != null)
                {
                    var rsqValue = Double.IsNaN(result.ResultData.Rsq) ? LocalizationManager.NoDataComment : String.Format(CultureInfo.InvariantCulture, "{0:0.000}", result.ResultData.Rsq);
                    dict.Add(target, rsqValue);
                }
            }

            foreach (var value in retValue)
            {
                var rsqValue = string.Empty;
                if (dict.ContainsKey(value.Label))
                {
                    rsqValue = dict[value.Label];
                }
                else
                {
                    rsqValue = LocalizationManager.NoDataComment;
                }
                // Outside Experiment mode in a multi-experiment view, the plate name is put in
                // front of the label so series from different plates stay apart.
                if (IsMultipleExperimentsType && (AnalysisMode != AnalysisMode.Experiment))
                {
                    value.Label = string.Format("{0} {1} {2}:{3}", value.PlateName, value.Label, LocalizationManager.StandardsRsq, rsqValue);
                }
                else
                {
                    value.Label = string.Format("{0} {1}: {2}", value.Label, LocalizationManager.StandardsRsq, rsqValue);
                }
            }            
            return retValue;
        }

        /// <summary>
        /// Returns the confidence-level setting text for the current plate in Experiment mode only;
        /// other modes or missing criteria give an empty string.
        /// </summary>
        public String GetAnalysisText()
        {
            string retStr = string.Empty;
            if ((AnalysisMode != AnalysisMode.Experiment) || (PlateRunScreenSetModel == null) ||
                (PlateRunScreenSetModel.AnalysisScreenModel == null) || (PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria == null))
                return retStr;

            var crit = PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria;
            retStr = string.Format(LocalizationManager.GetLocalizedString("StandardCurveAnalysisSettingText"),
                crit.IsStandardCurveConfidenceLevelEnabled ? crit.StandardCurveConfidenceLevel.ToString() : LocalizationManager.Disabled);
            return retStr;
        }

        /// <summary>
        /// Same dye selection as PopulateGraph: per plate in Experiment mode, across plates in
        /// Consolidated mode, and only TargetName in Target mode; any other mode returns null.
        /// </summary>
        public IEnumerable<String> GetTargetList()
        {
            IEnumerable<String> targetList = null;
            if (AnalysisMode == AnalysisMode.Experiment)
            {
                targetList = StandardCurveAnalysis.GetVisibleDyes(ThresholdType, PlateIndex);
            }
            else if (AnalysisMode == AnalysisMode.Consolidated)
            {
                targetList = StandardCurveAnalysis.GetVisibleDyes(ThresholdType);
            }
            else if (AnalysisMode == AnalysisMode.Target)
            {
                targetList = new List<string> { TargetName };
            }

            return targetList;
        }

        /// <summary>
        /// Resets one target's legend colour, both default and current, to the dye configuration
        /// colour of the first plate. Unknown targets, an empty legend or a missing model change
        /// nothing.
        /// </summary>
        private void UpdateDyeColor(string dyeName)
        {
            if ((CurrentChartSetting == null) || (CurrentChartSetting.LegendList == null) || (CurrentChartSetting.LegendList.Count == 0)
                || string.IsNullOrEmpty(dyeName) || m_multiPlateRunScreenSetModel == null)
            {
                return;
            }

            var legendInfo = CurrentChartSetting.LegendList.FirstOrDefault(d => d.SeriesInfo.Target == dyeName);
            if (legendInfo != null)
            {
                var color = DyeNameToForegroundConverter.ConvertToBrush(m_multiPlateRunScreenSetModel[0].PlateSetupScreenModel.PlateProtocol.AriaMxDyeConfiguration, dyeName, m_multiPlateRunScreenSetModel.GetDyeForTarget(dyeName)).ToString();
                legendInfo.DefaultDataSeriesColor = color;
                legendInfo.DataSeriesColor = color;
            }
        }

        /// <summary>
        /// Recolours every legend entry from the dye configuration and then rebuilds the chart; an
        /// empty legend skips both steps.
        /// </summary>
        private void UpdateDyeColor()
        {
            if ((CurrentChartSetting == null) || (CurrentChartSetting.LegendList == null) || (CurrentChartSetting.LegendList.Count == 0))
            {
                return;
            }

            foreach (var info in CurrentChartSetting.LegendList)
            {
                UpdateDyeColor(info.SeriesInfo.Target);                
            }

            PopulateGraph();
        }

        /// <summary>
        /// Removing any plate from the bound model tears this view model down completely.
        /// </summary>
        private void MultiPlateRunScreenSetModel_PlateRemoved(object sender, EventArgs e)
        {
            CleanUp();
        }
        #endregion // End of Methods
    }
}
