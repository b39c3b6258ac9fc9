/*
 * Code-behind for a WPF user control that draws relative quantity values as a C1Chart series owned
 * by RelativeQuantityPlotViewModel. It highlights the bar under the mouse, shows a tooltip for it,
 * and renders the chart and legend to images for reports and slide export. Setting a matching
 * DataContext assigns ViewModel, which wires the view model's callbacks and event-aggregator
 * subscriptions. InitializeRelativeQuantityPlotView then drops earlier hooks, builds a
 * RelativeQuantityPlotScreenHelper for the analysis mode, picks the ChartSetting and puts the
 * series in the chart. Later changes arrive as PropertyChanged from the view model, chart setting
 * and axis settings, or as key-filtered aggregator events, and end in Refresh or an ApplyChart*
 * method. CleanUp, given to the view model as DisposeAction, releases the handlers and the
 * strongly held subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.CommonControls;
using C1.WPF.C1Chart;
using Agilent.AriaMx.PlateSetup;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Module.Analysis.Events;
using Agilent.AriaMx.Module.Analysis.Models;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.ModelNew.Analysis;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Interaction logic for RelativeQuantityPlotView.xaml
    /// </summary>
    public partial class RelativeQuantityPlotView : UserControl, ICleanable
    {
        #region Fixed Chart Size
        /// <summary>
        /// Fixed off-screen size used when rendering images. GetPlotImage lays the whole control
        /// out at 800 by 500 before capturing it. GetLegendImage measures the legend at this width
        /// with unbounded height.
        /// </summary>
        private const double CHART_OFFSCREEN_WIDTH = 800;
        private const double CHART_OFFSCREEN_HEIGHT = 500;
        #endregion

        #region INotifyPropertyChanged Members
        /// <summary>
        /// Raised by OnPropertyChanged. The view subscribes to its own notifications in
        /// InitializeCurrentScreen so that a change of CurrentMouseOverGraphData is broadcast as a
        /// highlight event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Padding For X-Axis Labels
        /// <summary>
        /// Bar width model used by GetBarWidth: each gap between bars is 0.41 bar widths and each
        /// outer margin is 0.9 bar widths, so the usable plot width is split into numItems + 0.41 ×
        /// gaps + 1.8 bar widths.
        /// </summary>
        private double BAR_GAP_RATIO = 0.41;
        private double BAR_MARGIN_RATIO = 0.9;
        /// <summary>
        /// Pixel width allowed per X-axis label in UpdateXAxisLabelSkips; the available axis width
        /// divided by this gives the most labels that can be shown before some are blanked.
        /// </summary>
        private double X_LABEL_WIDTH = 10;
        #endregion

        #region Members
        /// <summary>
        /// Backing field for ViewModel. Nearly every method dereferences it without a check, so
        /// DataContext must have supplied a view model before chart, mouse or refresh code runs.
        /// </summary>
        private RelativeQuantityPlotViewModel m_relativeQuantityPlotViewModel;
        /// <summary>
        /// Copied from the view model at each initialization; passed to the screen helper and used
        /// to look up plate names for tooltips.
        /// </summary>
        private MultiPlateRunScreenSetModel m_multiPlateRunScreenSetModel;
        //chart
        private RelativeQuantityPlotData m_mouseOverGraphData;
        //image
        private bool m_generateImage;
        //chart data
        private bool m_isProcessingMouseMove;
        /// <summary>
        /// True only while the PlotLocationDataChangedEvent handler writes PlotLocationSetting, so
        /// ApplyChartSetting does not republish the location that has just been received.
        /// </summary>
        private bool m_isEditLocationData;
        /// <summary>
        /// Remembers the last item announced as highlighted, so the next change of
        /// CurrentMouseOverGraphData can first publish an un-highlight for it.
        /// </summary>
        private RelativeQuantityPlotData m_currentMouseOverGraphData;
        
        #region SubscriptionToken Members
        /// <summary>
        /// Subscription tokens for every aggregator event. Each subscription is made with
        /// keepSubscriberReferenceAlive set to true, so the aggregator holds this view strongly
        /// until the matching token is passed to Unsubscribe in UnsubscribeEventAggregatorEvents.
        /// </summary>
        private SubscriptionToken m_generatePlotImageToken;
        private SubscriptionToken m_getPlotImageEventToken;
        private SubscriptionToken m_finishImportToken;
        private SubscriptionToken m_unsubscribeEventAggregatorToken; 
        private SubscriptionToken m_resetGraphToken;
        private SubscriptionToken m_relativeQuantityChangedToken;
        private SubscriptionToken m_resultDataSelectionChangedToken;
        private SubscriptionToken m_highlightedResultDataChangeToken;
        private SubscriptionToken m_applyBackgroundColorToAllPlotsToken;
        private SubscriptionToken m_applyGridOptionsToAllPlotsToken;
        private SubscriptionToken m_plotLocationInfoEventToken;
        private SubscriptionToken m_updateConvertedExperimentToken;
        private SubscriptionToken m_synchronizePlotSettingsEventToken;


        #endregion

        #region Y-Axis Title Overflow workaround
        /// <summary>
        /// Weak reference to the canvas that holds the Y-axis title inside the chart's visual tree.
        /// It is found on demand by UpdateYAxisCanvasReferenceTarget and looked up again if the
        /// element is collected.
        /// </summary>
        private WeakReference m_yAxisCanvas;
        #endregion

        #region X-Axis Label Overflow workaround
        /// <summary>
        /// Copy of the view model's X-axis labels in which labels that would not fit are replaced
        /// by empty strings; this list is what the chart's X axis displays.
        /// </summary>
        private List<KeyValuePair<object, double>> m_xAxisLabelWithSkips;
        #endregion


        #region V-8.3
        /// <summary>
        /// Error-bar and fold-change options, rebuilt from the analysis screen settings on every
        /// InitializeRelativeQuantityPlotView; UpdateRelativeQuantitySettingsChanged reads the
        /// current values from here.
        /// </summary>
        public RelativeQuantityAnalysisSettingData RelativeQuantitySettingData { get; set; }

        /// <summary>
        /// Off-screen canvas and TextBox used only to measure how tall the wrapped Y-axis title
        /// text would be; the TextBox is added to the canvas once in the constructor.
        /// </summary>
        private Canvas m_inMemoryCanvas;
        private TextBox m_inMemoryTextBox;
        #endregion
        #endregion

        #region Constructors
        /// <summary>
        /// InitializeComponent must run first so the named chart and text elements exist. The
        /// aggregator setup here runs before any view model is known, so Key comes from the
        /// experiment service at this point.
        /// </summary>
        public RelativeQuantityPlotView()
        {
            InitializeComponent();
            DataContextChanged += RelativeQuantityPlotView_DataContextChanged;
            InitializeRelativeCurveEventAggregator();

            //X and Y axis workaround.
            m_yAxisCanvas = new WeakReference(null);
            m_xAxisLabelWithSkips = new List<KeyValuePair<object, double>>();
            m_inMemoryCanvas = new Canvas();
            m_inMemoryTextBox = new TextBox();
            m_inMemoryCanvas.Children.Add(m_inMemoryTextBox);        
        }
        #endregion

        #region Properties
        /// <summary>
        /// A property import is only set after construction, so while the constructor runs this is
        /// still null and InitializeRelativeCurveEventAggregator falls back to the service locator.
        /// </summary>
        [Import]
        public IExperimentService ExperimentService { get; set; }

        /// <summary>
        /// Initially taken from the service locator in the constructor; replaced by the view
        /// model's aggregator whenever ViewModel is assigned.
        /// </summary>
        public IEventAggregator EventAggregator { get; set; }
        

        
        public RelativeQuantityPlotViewModel ViewModel
        {
            get { return m_relativeQuantityPlotViewModel; }
            // Detaches every callback from the previous view model before switching, so the old
            // view model no longer calls into this view. Assigning null only performs that detach.
            set
            {
                if (m_relativeQuantityPlotViewModel != null)
                {
                    m_relativeQuantityPlotViewModel.DataChanged -= ViewModel_DataChanged;
                    m_relativeQuantityPlotViewModel.PropertyChanged -= ViewModel_PropertyChanged;
                    m_relativeQuantityPlotViewModel.ResetZoomAction = null;
                    m_relativeQuantityPlotViewModel.DisposeAction = null;
                }
                m_relativeQuantityPlotViewModel = value;
                if (value != null)
                {
                    // Must be taken from the view model before InitializeAggregateEvents, which
                    // does nothing while EventAggregator is null.
                    EventAggregator = value.EventAggregator;
                   
                    value.DataChanged += ViewModel_DataChanged;
                    InitializeAggregateEvents();
                    value.PropertyChanged += ViewModel_PropertyChanged;
                    value.ResetZoomAction = ResetZoom;
                    value.DisposeAction = CleanUp;
                    value.GetPlotsReportData = GetPlotsReportData;
                    value.ShowErrorMessageAction = this.ShowErrorMessageBox;
                    // Passing null re-measures the Y-axis title with its current text.
                    FixYAxisTitleOverflow(null);
                }
            }
        }

        public ChartSetting CurrentChartSetting
        {
            get { return m_relativeQuantityPlotViewModel.VMCurrentChartSetting; }
            // Unhooks the handlers from the old setting and its two axis settings, stores the new
            // setting, pushes all of its values onto the chart through UpdateChart, then hooks the
            // new one. Because the hooks are attached after UpdateChart, notifications raised
            // while UpdateChart writes to the setting do not reach these handlers. The value is
            // dereferenced for its axis settings without a null check, so callers must pass a
            // non-null setting.
            private set
            {
                if (m_relativeQuantityPlotViewModel.VMCurrentChartSetting != null)
                {
                    m_relativeQuantityPlotViewModel.VMCurrentChartSetting.PropertyChanged -=
                        ChartSetting_PropertyChanged;

                    if (m_relativeQuantityPlotViewModel.VMCurrentChartSetting.AxisSettings[0] != null)
                    {
                        m_relativeQuantityPlotViewModel.VMCurrentChartSetting.AxisSettings[0].PropertyChanged -=
                            ChartSetting_AxisSetting0_PropertyChanged;
                    }

                    if (m_relativeQuantityPlotViewModel.VMCurrentChartSetting.AxisSettings[1] != null)
                    {
                        m_relativeQuantityPlotViewModel.VMCurrentChartSetting.AxisSettings[1].PropertyChanged -=
                            ChartSetting_AxisSetting1_PropertyChanged;
                    }
                }

                m_relativeQuantityPlotViewModel.VMCurrentChartSetting = value;
                UpdateChart();

                if (value != null)
                {
                    value.PropertyChanged += ChartSetting_PropertyChanged;
                }

                if (value.AxisSettings[0] != null)
                {
                    value.AxisSettings[0].PropertyChanged += ChartSetting_AxisSetting0_PropertyChanged;
                }

                if (value.AxisSettings[1] != null)
                {
                    value.AxisSettings[1].PropertyChanged += ChartSetting_AxisSetting1_PropertyChanged;
                }

                if (m_relativeQuantityPlotViewModel.LegendList != null)
                {
                    m_relativeQuantityPlotViewModel.UpdateLegend();
                }
                // Gives the context menu the same setting object so edits made from the menu raise
                // the PropertyChanged events handled above.
                chartContextMenu.CurrentChartSetting = CurrentChartSetting;
                chartContextMenu.PlacementTarget = this;
            }
        }

        public RelativeQuantityPlotData CurrentMouseOverGraphData
        {
            get { return m_mouseOverGraphData; }
            // Only a changed value raises the notification that
            // RelativeQuantityPlotChartControl_PropertyChanged turns into highlight events.
            set
            {
                if (m_mouseOverGraphData == value)
                {
                    return;
                }

                m_mouseOverGraphData = value;
                OnPropertyChanged("CurrentMouseOverGraphData");
            }
        }

        public string ChartMessage
        {
            get { return m_relativeQuantityPlotViewModel.ChartMessage; }
        }

        /// <summary>
        /// Reads and writes the text block inside the floating tooltip rectangle built by the
        /// mouse-move handler.
        /// </summary>
        public string ToolTipText
        {
            get { return tooltipText.Text; }
            set { tooltipText.Text = value; }
        }

        /// <summary>
        /// Key used to filter the image, import, unsubscribe and converted-experiment events; it
        /// can differ from ViewModel.Key, which filters the other subscriptions.
        /// </summary>
        public string Key { get; set; }

        #endregion

        #region Methods
        /// <summary>
        /// Creates the screen helper that supplies the plot data for the current analysis mode,
        /// then builds the chart through Initialize. Also listens for replicate-usage changes and
        /// for this view's own property changes.
        /// </summary>
        private void InitializeCurrentScreen()
        {
            
            m_relativeQuantityPlotViewModel.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.ReplicateUsageChanged += AnalysisCriteria_ReplicateUsageChanged;
            // Experiment mode limits the helper to one plate index, Target mode to one target
            // name, and any other mode covers the whole multi-plate model.
            if (m_relativeQuantityPlotViewModel.AnalysisMode == AnalysisMode.Experiment)
            {
                m_relativeQuantityPlotViewModel.RqScreenHelper = new RelativeQuantityPlotScreenHelper(m_relativeQuantityPlotViewModel.PlateIndex, m_multiPlateRunScreenSetModel);
            }
            else if (m_relativeQuantityPlotViewModel.AnalysisMode == AnalysisMode.Target)
            {
                m_relativeQuantityPlotViewModel.RqScreenHelper = new RelativeQuantityPlotScreenHelper(m_relativeQuantityPlotViewModel.TargetName, m_multiPlateRunScreenSetModel);
            }
            else
            {
                m_relativeQuantityPlotViewModel.RqScreenHelper = new RelativeQuantityPlotScreenHelper(m_multiPlateRunScreenSetModel);
            }

            m_relativeQuantityPlotViewModel.RqScreenHelper.PlotDataChanged += RqScreenHelper_PlotDataChanged;
            Initialize(m_relativeQuantityPlotViewModel.RqScreenHelper, m_multiPlateRunScreenSetModel);
            PropertyChanged += RelativeQuantityPlotChartControl_PropertyChanged;
            
        }

        /// <summary>
        /// Clears hover state, points the view model at the multi-plate model and rebuilds the
        /// chart from it; the rqScreenHelper argument is not read here, because
        /// InitializeChartControl uses the helper already stored on the view model.
        /// </summary>
        public void Initialize(RelativeQuantityPlotScreenHelper rqScreenHelper, MultiPlateRunScreenSetModel multiPlateRunModel)
        {
            m_relativeQuantityPlotViewModel.IsNewPopulatedChart = false;
            m_mouseOverGraphData = null;
            m_relativeQuantityPlotViewModel.MultiPlateModel = multiPlateRunModel;
            InitializeChartControl();
        }

        /// <summary>
        /// Picks the chart setting for this plot, attaches mouse, helper and filter handlers, then
        /// lets the view model build and fill its series before adding that series to the chart.
        /// </summary>
        private void InitializeChartControl()
        {
            m_mouseOverGraphData = null;
            m_relativeQuantityPlotViewModel.IsNewPopulatedChart = false;
            InitializeChartSetting(ChartSettingKey.RelativeChart,
                ViewModel.AnalysisMode,
                m_relativeQuantityPlotViewModel.MultiPlateModel.AnalysisModel,
                ViewModel.PlateIndex,
                ViewModel.TargetName);

            relativeChart.MouseMove += RelativeQuantityChart_MouseMove;
            relativeChart.MouseLeave += Chart_MouseLeave; 
            

            if (m_relativeQuantityPlotViewModel.RqScreenHelper != null)
            {
                m_relativeQuantityPlotViewModel.RqScreenHelper.PlotDataChanged += RqScreenHelper_PlotDataChanged;
            }

            if (m_relativeQuantityPlotViewModel.MultiPlateModel.AnalysisModel != null && m_relativeQuantityPlotViewModel.MultiPlateModel.AnalysisModel.PlateAnalysis != null)
            {
                m_relativeQuantityPlotViewModel.MultiPlateModel.AnalysisModel.FilterModel.FilterChanged += FilterModel_OnFilterChange;
            }

            // InitializeGraph must run before PopulateGraph, which fills the series and computes
            // YMin and YMax for Refresh and the Y-axis auto limit.
            m_relativeQuantityPlotViewModel.InitializeGraph();
            m_relativeQuantityPlotViewModel.PopulateGraph();

            // A null property name matches no case, so this call only marks the report and export
            // images as modified.
            ApplyChartSetting(null);

            // The series object is reused across initializations; removing it from its previous
            // ChartData first keeps it from being held by two data collections when it is added
            // again below.
            if (m_relativeQuantityPlotViewModel.QtyDataSeries.Parent != null)
            {
                (m_relativeQuantityPlotViewModel.QtyDataSeries.Parent as C1.WPF.C1Chart.ChartData).Children.Remove(m_relativeQuantityPlotViewModel.QtyDataSeries);
            }

            relativeChart.Data.Children.Add(m_relativeQuantityPlotViewModel.QtyDataSeries);
        }

        /// <summary>
        /// A scale of 1 shows the full axis range; the mouse wheel and the auto-limit branches move
        /// the scale away from or back to this value.
        /// </summary>
        public void ResetZoom()
        {
            relativeChart.View.AxisX.Scale = 1;
            relativeChart.View.AxisY.Scale = 1;
        }

        /// <summary>
        /// Chart settings are stored per plot key and, depending on the mode, also per plate index
        /// or target name; Consolidated and unknown modes both use the key alone.
        /// </summary>
        internal void InitializeChartSetting(ChartSettingKey chartKey, AnalysisMode analysisMode, AnalysisScreenModel analysisScreenModel, int plateIndex, string targetName)
        {
            #region V-8.3
            // Without an analysis model there is no setting collection, so CurrentChartSetting
            // keeps its previous value.
            if (analysisScreenModel == null)
            {
                return;
            }
            #endregion

            switch (analysisMode)
            {
                case AnalysisMode.Experiment:
                    CurrentChartSetting = analysisScreenModel.ChartSettings[chartKey, plateIndex];
                    break;
                case AnalysisMode.Target:
                    CurrentChartSetting = analysisScreenModel.ChartSettings[chartKey, targetName];
                    break;
                case AnalysisMode.Consolidated:
                    CurrentChartSetting = analysisScreenModel.ChartSettings[chartKey];
                    break;
                default:
                    CurrentChartSetting = analysisScreenModel.ChartSettings[chartKey];
                    break;
            }
        }

    
        /// <summary>
        /// Copies the helper's plot data into a new ObservableCollection and creates its default
        /// collection view. Nothing happens when there is no helper or no data set.
        /// </summary>
        private void PopulateListView()
        {
            ObservableCollection<RelativeQuantityPlotData> newSource = new ObservableCollection<RelativeQuantityPlotData>();

            if (m_relativeQuantityPlotViewModel.RqScreenHelper == null || m_relativeQuantityPlotViewModel.RqScreenHelper.PlotDataSet == null)
            {
                return;
            }

            foreach (RelativeQuantityPlotData data in m_relativeQuantityPlotViewModel.RqScreenHelper.PlotDataSet)
            {
                newSource.Add(data);
            }

            System.Windows.Data.CollectionViewSource.GetDefaultView(newSource);
        }

        #region Subscribe Events/Notifications
        /// <summary>
        /// Subscribes to the analysis events for this view model. Each handler runs on the UI
        /// thread and, apart from the plot-location handler, only receives messages whose key
        /// matches the view model's key.
        /// </summary>
        private void InitializeAggregateEvents()
        {
            if (EventAggregator == null) return;

          
            // Passing true lets Refresh re-apply the computed Y limits, although Refresh replaces
            // the flag with the Y axis's IsAutoLimit when a setting exists.
            m_resetGraphToken = EventAggregator       
                .GetEvent<ResetGraphEvent>()
                .Subscribe(n =>
                {
                    Refresh(true);
                }, ThreadOption.UIThread, true,
                n => n.Key == m_relativeQuantityPlotViewModel.Key);             

            m_relativeQuantityChangedToken = EventAggregator
                .GetEvent<RelativeQuantityChangedEvent>()
                .Subscribe(n =>
                {
                    UpdateRelativeQuantitySettingsChanged(n.Value);
                }, ThreadOption.UIThread, true,
                n => n.Key == ViewModel.Key);

            // A manual selection passes false so the Y limits are kept; SetGraphDataVisibility
            // replaces the flag with the Y axis's own IsAutoLimit when a chart setting exists.
            m_resultDataSelectionChangedToken = EventAggregator
                .GetEvent<ResultDataSelectionChangedEvent>()
                .Subscribe(n =>
                {
                    SetGraphDataVisibility(n.Value.SelectedResultDataList, !n.Value.ManualTriggered);
                }, ThreadOption.UIThread, true,
                n => n.Key == m_relativeQuantityPlotViewModel.Key);

            m_highlightedResultDataChangeToken = EventAggregator
                .GetEvent<HighlightedResultDataChangeEvent>()
                .Subscribe(n =>
                {
                    m_relativeQuantityPlotViewModel.UpdateHighlightedGraphData(n.Value);
                }, ThreadOption.UIThread, true,
                n => n.Key == ViewModel.Key);

            // Only the colour is copied; ApplyChartSetting reacts to the resulting BackgroundColor
            // change on the setting.
            m_applyBackgroundColorToAllPlotsToken = EventAggregator
                .GetEvent<ApplyBackgroundColorToAllPlotsEvent>()
                .Subscribe(n =>
                {
                    if (CurrentChartSetting != null)
                    {
                        CurrentChartSetting.BackgroundColor = n.Value;
                    }
                }, ThreadOption.UIThread, true,
                n => n.Key == ViewModel.Key);

            m_applyGridOptionsToAllPlotsToken = EventAggregator
                .GetEvent<ApplyGridOptionsToAllPlotsEvent>()
                .Subscribe(n =>
                {
                    if (CurrentChartSetting != null)
                    {
                        var chartSetting = n.Value;
                        // The grid visibility is copied only for ShowYAxis and Hide; for other
                        // values this plot keeps its own grid visibility, while colour and line
                        // style are always copied.
                        if (chartSetting.ShowGridLinesType == ShowGridLines.ShowYAxis ||
                           chartSetting.ShowGridLinesType == ShowGridLines.Hide)
                        {
                            CurrentChartSetting.ShowGridLinesType = chartSetting.ShowGridLinesType;
                        }
                        CurrentChartSetting.GridLineColor = chartSetting.GridLineColor;
                        CurrentChartSetting.GridLineType = chartSetting.GridLineType;
                    }
                }, ThreadOption.UIThread, true,
                n => n.Key == ViewModel.Key);

            // Copies axis scaling from another relative quantity plot's setting onto this one,
            // both axes each. IsAutoLimit is set before Min and Max, so the axis handlers see the
            // new auto-limit mode first and then apply the limits.
            m_synchronizePlotSettingsEventToken = ViewModel.EventAggregator.GetEvent<SynchronizePlotSettingsEvent>()
               .Subscribe(n => {
                   var chartSetting = n.Value.Item2;
                   CurrentChartSetting.AxisSettings[0].IsLogarithmic = chartSetting.AxisSettings[0].IsLogarithmic;
                   CurrentChartSetting.AxisSettings[1].IsLogarithmic = chartSetting.AxisSettings[1].IsLogarithmic;
                   CurrentChartSetting.AxisSettings[0].IsReversed = chartSetting.AxisSettings[0].IsReversed;
                   CurrentChartSetting.AxisSettings[1].IsReversed = chartSetting.AxisSettings[1].IsReversed;
                   CurrentChartSetting.AxisSettings[0].IsAutoLimit = chartSetting.AxisSettings[0].IsAutoLimit;
                   CurrentChartSetting.AxisSettings[1].IsAutoLimit = chartSetting.AxisSettings[1].IsAutoLimit;
                   CurrentChartSetting.AxisSettings[0].Min = chartSetting.AxisSettings[0].Min;
                   CurrentChartSetting.AxisSettings[0].Max = chartSetting.AxisSettings[0].Max;
                   CurrentChartSetting.AxisSettings[1].Min = chartSetting.AxisSettings[1].Min;
                   CurrentChartSetting.AxisSettings[1].Max = chartSetting.AxisSettings[1].Max;
               }, ThreadOption.UIThread, true,
               n => CurrentChartSetting != null &&
               n.Key == ViewModel.Key &&
               n.Value.Item1 == Plots.RelativeQuantity);

            // Receives window position changes for plot windows. This subscription has no
            // aggregator filter, so the key check is done inside the handler.
            m_plotLocationInfoEventToken = EventAggregator.GetEvent<PlotLocationDataChangedEvent>().
                Subscribe(n =>
                {
                    // With multiple experiments the message key is a plate index in text form;
                    // otherwise it must equal the view model key.
                    if (this.ViewModel.IsMultipleExperimentsType)
                    {
                        if (n.Key != this.ViewModel.PlateIndex.ToString())
                            return;
                    }

                    if (!this.ViewModel.IsMultipleExperimentsType && n.Key != this.ViewModel.Key)
                        return;

                    if (CurrentChartSetting == null)
                    {
                        return;
                    }

                    // For this plot the window geometry is copied into a new PlotLocationInfo
                    // marked HasData and stored both on the view model and on the chart setting.
                    // Messages about other plots only update the shared arrange mode.
                    if (n.Value.child.PlotType == Plots.RelativeQuantity)
                    {
                        var newLocationData = new PlotLocationInfo();
                        newLocationData.Tag = n.Value.child.PlotType;
                        newLocationData.ArrangeMode = n.Value.ArrangeMode;
                        newLocationData.IsChanged = n.Value.child.IsChanged;
                        newLocationData.IsVisible = n.Value.child.IsVisible;
                        newLocationData.IsMaximized = n.Value.child.IsMaximized;
                        newLocationData.IsSelected = n.Value.child.IsSelected;
                        newLocationData.Height = n.Value.child.Height;
                        newLocationData.Width = n.Value.child.Width;
                        newLocationData.Top = n.Value.child.Top;
                        newLocationData.Left = n.Value.child.Left;
                        newLocationData.HasData = true;

                        m_relativeQuantityPlotViewModel.PlotWindowLocation = newLocationData;
                        // The flag is raised around the assignment so the resulting
                        // PlotLocationSetting change is not published back as
                        // PlotWindowLocationDataChangedEvent.
                        m_isEditLocationData = true;

                        if (CurrentChartSetting.PlotLocationSetting != m_relativeQuantityPlotViewModel.PlotWindowLocation)
                            CurrentChartSetting.PlotLocationSetting = m_relativeQuantityPlotViewModel.PlotWindowLocation;

                        m_isEditLocationData = false;

                       
                    }
                    else
                    {
                        // Same guard for the arrange-mode write.
                        m_isEditLocationData = true;
                        CurrentChartSetting.PlotLocationSetting.ArrangeMode = n.Value.ArrangeMode;
                        m_isEditLocationData = false;                    
                    }
                }, ThreadOption.UIThread, true);

            // After an experiment conversion the whole view is rebuilt from the view model.
            m_updateConvertedExperimentToken =
                EventAggregator.GetEvent<UpdateConvertedExperimentEvent>()
                    .Subscribe(n =>
                    {

                        RefreshAfterConvertExperiment();
                    }, ThreadOption.UIThread, true,
                    n => n.Key == Key);

        }

        /// <summary>
        /// Rebuilds the view using the same path as a DataContext change.
        /// </summary>
        private void RefreshAfterConvertExperiment()
        {
            this.InitializeRelativeQuantityPlotView();
        }

        #endregion

        #region Initialization
        /// <summary>
        /// Full rebuild: drops earlier hooks, then, for comparative quantitation runs with a
        /// relative quantity result, recreates the helper, loads settings, applies visibility and
        /// refreshes. IgnorePopulateChart is held true during setup and cleared before the closing
        /// Refresh.
        /// </summary>
        private void InitializeRelativeQuantityPlotView()
        {
            // UnsubscribeEvents also detaches DataContextChanged, so after this call the view no
            // longer reacts to later DataContext changes; later rebuilds come from DataChanged or
            // the converted-experiment event.
            UnsubscribeUnusedEvents();
            UnsubscribeEvents();
            ViewModel.IgnorePopulateChart = true;
            m_currentMouseOverGraphData = null;
            m_multiPlateRunScreenSetModel = m_relativeQuantityPlotViewModel.MultiPlateRunScreenSetModel;

            // Plots are only built for the comparative quantitation protocol; other protocols
            // return here.
            if(ViewModel != null && ViewModel.PlateRunScreenSetModel != null && ViewModel.PlateRunScreenSetModel.CurrentProtocolType != ProtocolType.ComparativeQuantitation)
                return;

            // Settings are rebuilt on every initialization so error-bar and fold-change state
            // follow the current analysis screen settings.
            RelativeQuantitySettingData = new RelativeQuantityAnalysisSettingData(m_multiPlateRunScreenSetModel.AnalysisModel.ScreenSettings);

            var results = m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults;

            // With no relative quantity result there is nothing to plot, so only the populate lock
            // is released.
            if (results == null || !results.ContainsKey(AnalysisResultType.RelativeQuantityAnalysisResult))
            {
                ViewModel.IgnorePopulateChart = false;
                return;
            }

            // Order matters: the helper must exist before LoadScreenSettings sets visibility on
            // its plot data, and both must finish before Refresh repopulates the chart.
            InitializeCurrentScreen();
            LoadScreenSettings();
            PopulateListView();
            ViewModel.IgnorePopulateChart = false;

            // Marking the data changed before Refresh makes the view model repopulate from the
            // helper rather than treat the graph as current.
            ViewModel.IsDataChanged = true;
            Refresh();        
        }

        /// <summary>
        /// Applies the stored error-bar and fold-change options, then restores which results are
        /// shown from the application data saved under "AmpPlots", which holds the selection shared
        /// with the amplification plots.
        /// </summary>
        public void LoadScreenSettings()
        {
            #region Update RQ Chart Properties

            if (RelativeQuantitySettingData != null)
            {
                ShowErrorBars(RelativeQuantitySettingData.IsApplyErrorBar);
                m_relativeQuantityPlotViewModel.ShowFoldChange = RelativeQuantitySettingData.IsApplyFoldChange;
            }

            #endregion

            #region Show only to selected samples/wells

            // The selection is read from the amplification-plot entry; when nothing is stored
            // every data item is shown.
            const string plotKey = "AmpPlots";
            TextReportScreenSettings textReportScreenSettings = new TextReportScreenSettings();
            var appData = m_relativeQuantityPlotViewModel.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.GetApplicationData(plotKey);
            if (appData == null)
            {
                SetDefaultGraphDataVisiblity();
                return;
            }

            // A stored object of another type is converted into TextReportScreenSettings and
            // written back, so later reads get the typed object directly.
            if (!appData.GetType().Equals(typeof(TextReportScreenSettings)))
            {
                textReportScreenSettings.UpdateScreenSettingsObject(appData);
                m_relativeQuantityPlotViewModel.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetApplicationData(plotKey,textReportScreenSettings);
            }
            else
            {
                textReportScreenSettings = appData as TextReportScreenSettings;
            }

            // An empty selection means no filter: every data item becomes visible.
            if (textReportScreenSettings.SelectedResultData == null || textReportScreenSettings.SelectedResultData.Count <= 0)
            {
                SetDefaultGraphDataVisiblity();
                return;
            }

            SetGraphDataVisibility(textReportScreenSettings.SelectedResultData);

            #endregion
        }

        /// <summary>
        /// Makes every helper data item visible; does nothing before a helper exists.
        /// </summary>
        private void SetDefaultGraphDataVisiblity()
        {
            if (m_relativeQuantityPlotViewModel.RqScreenHelper == null)
            {
                return;
            }

            for (int i = 0; i < m_relativeQuantityPlotViewModel.RqScreenHelper.PlotDataSet.Count; i++)
            {
                RelativeQuantityPlotData data = m_relativeQuantityPlotViewModel.RqScreenHelper.PlotDataSet[i];
                data.Visible = true;
            }
        }

        /// <summary>
        /// Shows only the plot data that matches one of the selected results, then auto-limits the
        /// X axis and refreshes. The autoLimitYAxis argument is overridden by the Y axis's
        /// IsAutoLimit when a chart setting exists. Returns without change if the view model or the
        /// analysis criteria are missing.
        /// </summary>
        private void SetGraphDataVisibility(List<SelectedResultData> selectedResults, bool autoLimitYAxis = true)
        {
            if (m_relativeQuantityPlotViewModel == null ||
                m_relativeQuantityPlotViewModel.RqScreenHelper == null ||
                m_relativeQuantityPlotViewModel.PlateRunScreenSetModel == null ||
                m_relativeQuantityPlotViewModel.PlateRunScreenSetModel.AnalysisScreenModel == null ||
                m_relativeQuantityPlotViewModel.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria == null)
            {
                return;
            }

            // Example: if the user has fixed the Y range (IsAutoLimit false), refreshing after a
            // selection change keeps that range even when the caller passed true.
            if (m_relativeQuantityPlotViewModel.VMCurrentChartSetting != null && m_relativeQuantityPlotViewModel.VMCurrentChartSetting.AxisSettings != null)
            {
                autoLimitYAxis = m_relativeQuantityPlotViewModel.VMCurrentChartSetting.AxisSettings[1].IsAutoLimit;
            }

            for (int i = 0; i < m_relativeQuantityPlotViewModel.RqScreenHelper.PlotDataSet.Count; i++)
            {
                bool visible = false;
                RelativeQuantityPlotData plotData = m_relativeQuantityPlotViewModel.RqScreenHelper.PlotDataSet[i];
                for (int t = 0; t < selectedResults.Count; t++)
                {
                    SelectedResultData result = selectedResults[t];
                    // Without replicate grouping, or for a result with no replicate (0 or less), a
                    // data item must match plate, well index, well identifier, replicate and
                    // target exactly.
                    if (!m_relativeQuantityPlotViewModel.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.UseReplicates ||
                        (m_relativeQuantityPlotViewModel.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.UseReplicates && result.Replicate <= 0))
                    {
                        if (result.PlateIndex == plotData.PlateIndex &&
                            result.WellIndex == plotData.WellIndex &&
                            result.Well == plotData.WellIdentifier &&
                            result.Replicate == plotData.Replicate &&
                            result.Target == plotData.DyeName)
                        {
                            visible = true;
                            break;
                        }
                    }

                    else
                    {
                        // With replicate grouping and a positive replicate number, matching
                        // ignores the well: every item on the same plate with that replicate and
                        // target becomes visible. Example: result plate 0, replicate 2, target X
                        // shows all plate-0 items with replicate 2 and dye X.
                        if (result.PlateIndex == plotData.PlateIndex &&
                            result.Replicate == plotData.Replicate &&
                            result.Target == plotData.DyeName)
                        {
                            visible = true;
                            break;
                        }
                    }
                }

                plotData.Visible = visible;
                plotData.IsVisibleBeforeHighlighted = visible;
            }

            // The X axis is always put back to auto limits so the shown categories fit; the Y axis
            // only when auto limiting applies.
            CurrentChartSetting.AxisSettings[0].IsAutoLimit = true;
            if (autoLimitYAxis)
            {
                CurrentChartSetting.AxisSettings[1].IsAutoLimit = true;
            }

            ViewModel.IsDataChanged = true;
            Refresh(autoLimitYAxis);
        }

        /// <summary>
        /// The error-bar series is always removed first so it is never added twice; it is added
        /// back only when requested and the chart still holds at least one other series. The legend
        /// is then updated to match.
        /// </summary>
        public void ShowErrorBars(bool showErrorBar)
        {
            if (relativeChart.Data.Children.Contains(m_relativeQuantityPlotViewModel.HiLoSeries))
            {
                relativeChart.Data.Children.Remove(m_relativeQuantityPlotViewModel.HiLoSeries);
            }

            if (showErrorBar && relativeChart.Data.Children.Count > 0)
            {
                relativeChart.Data.Children.Add(m_relativeQuantityPlotViewModel.HiLoSeries);
            }
            m_relativeQuantityPlotViewModel.UpdateLegend(showErrorBar);
        }

        /// <summary>
        /// Repopulates the graph through the view model and, when the Y axis is auto-limited,
        /// copies the computed YMin and YMax onto the chart. Does nothing before a view model is
        /// set.
        /// </summary>
        public void Refresh(bool autoLimitYAxis = true)
        {
            if(m_relativeQuantityPlotViewModel == null)
                return;
            if (m_relativeQuantityPlotViewModel.VMCurrentChartSetting != null && m_relativeQuantityPlotViewModel.VMCurrentChartSetting.AxisSettings != null)
            {
                autoLimitYAxis = m_relativeQuantityPlotViewModel.VMCurrentChartSetting.AxisSettings[1].IsAutoLimit;
            }

            // The view model is given the chart's current log base before PopulateGraph runs.
            m_relativeQuantityPlotViewModel.LogBase = relativeChart.View.AxisY.LogBase;
            m_relativeQuantityPlotViewModel.PopulateGraph();

            // The Y axis's own IsAutoLimit replaces the argument whenever a setting exists, so the
            // argument only matters when no setting is loaded.
            if (autoLimitYAxis)
            {           
                m_relativeQuantityPlotViewModel.VMCurrentChartSetting.AxisSettings[1].IsAutoLimit = true;
                relativeChart.View.AxisY.Min = m_relativeQuantityPlotViewModel.YMin;
                relativeChart.View.AxisY.Max = m_relativeQuantityPlotViewModel.YMax;
            }
            //in multiple experiments type, on update the chart show duplicate scalers to the left of the axis
            if (ViewModel.IsMultipleExperimentsType)
            {
                // Toggling the legend changes its visibility twice so layout is invalidated. The
                // last assignment decides the final state: Hidden when it was Collapsed, Visible
                // from either other state.
                this.relativeChart.UpdateLayout();
                if (Legend.Visibility == Visibility.Collapsed)
                {
                    Legend.Visibility = Visibility.Visible;
                    Legend.Visibility = Visibility.Hidden;
                }
                else
                {
                    Legend.Visibility = Visibility.Hidden;
                    Legend.Visibility = Visibility.Visible;
                }
            }
        }
        #endregion

        #region Generate Image
        /// <summary>
        /// Main entry point for Save Individual Screen
        /// </summary>
        public void InitializeRelativeCurveEventAggregator()
        {
            // Subscribes to the image-generation, import and unsubscribe events keyed by this
            // view's Key. This runs from the constructor, before any view model is known, so
            // services come from the service locator when not yet injected.
            if (EventAggregator == null)
            {
                EventAggregator = Microsoft.Practices.ServiceLocation.ServiceLocator.Current.GetInstance<IEventAggregator>();
            }

            if (ExperimentService == null)
            {
                ExperimentService = Microsoft.Practices.ServiceLocation.ServiceLocator.Current.GetInstance<IExperimentService>();
            }

            // In the constructor ViewModel is still null, so Key is the selected experiment key at
            // construction time.
            Key = ViewModel == null ? ExperimentService.SelectedExperimentKey : ViewModel.Key;

            //Save Individual Screen + Print >> Generate Image >> & Save Individual Screen >> Export to Powerpoint
            m_generatePlotImageToken = EventAggregator
                .GetEvent<GenerateImageEvent>()
                .Subscribe(n =>
                {
                    // Image mode is switched on only if it is off, and m_generateImage records
                    // that this view switched it, so the finish-import handler knows to switch it
                    // back.
                    if (!m_relativeQuantityPlotViewModel.ImageMode)
                    {
                        m_generateImage = true;
                        m_relativeQuantityPlotViewModel.ImageMode = true;
                    }

                    // The slide-export path always renders with ReportGeneration settings, so the
                    // legend image is included whenever the legend is visible.
                    GenerateImage(true, ResultsModule.ReportGeneration);
                }, ThreadOption.UIThread, true,
                n => n.Key == Key && n.PlotType == Plots.RelativeQuantity && n.PlotKey == ViewModel.ResultDataKey);

            m_getPlotImageEventToken = EventAggregator
                .GetEvent<GetPlotImageEvent>()
               .Subscribe(n =>
                {
                    if (!m_relativeQuantityPlotViewModel.ImageMode)
                    {
                        m_generateImage = true;
                        m_relativeQuantityPlotViewModel.ImageMode = true;
                    }
                    GenerateImage(false, n.Value.Key);
                }, ThreadOption.UIThread, true,
                n => n.Key == Key && n.Value.Value == PageType.Relative_Quantity_Graph);
            

            // When the import whose title matches this plot finishes, image mode is turned off,
            // but only if this view has switched it on at some point.
            m_finishImportToken = EventAggregator
                .GetEvent<FinishImportEvent>()
                .Subscribe(n => 
                { 
                    if (m_generateImage)
                    { 
                        m_relativeQuantityPlotViewModel.ImageMode = false;
                    } 
                }, ThreadOption.UIThread, true,
                n => n.Key == Key && n.Value == GetTitle());

            
            //to fix memory leak
            m_unsubscribeEventAggregatorToken = EventAggregator
                .GetEvent<UnsubscribeEventAggregatorEvents>()
                .Subscribe(n =>
                {
                    // Runs on the publisher's thread, so all subscriptions are released before the
                    // publisher continues.
                    UnsubscribeEventAggregatorEvents();
                }, ThreadOption.PublisherThread, true,
                n => n == Key);
        
        }

        /// <summary>
        /// Publishes the legend image, when the legend is visible and a report is being generated,
        /// followed by the plot image. toPowerPoint selects ReturnPlotImageEvent; otherwise
        /// PlotImageAvailableEvent carries the results module with the image.
        /// </summary>
        private void GenerateImage(bool toPowerPoint, ResultsModule resultsModule)
        {
            #region Get Legend Image
            // The legend is published before the plot, so receivers get the legend image first.
            if (Legend.Visibility == Visibility.Visible && resultsModule == ResultsModule.ReportGeneration)
            {
                ImageData legendImg = GetLegendImage();

                if (toPowerPoint)
                {
                    ViewModel.EventAggregator
                        .GetEvent<ReturnPlotImageEvent>()
                        .Publish(new KeyValuePair<string, ImageData>(ViewModel.Key, legendImg));
                }
                else
                {
                    ViewModel.EventAggregator.GetEvent<PlotImageAvailableEvent>().Publish(new KeyValuePair<string, KeyValuePair<ResultsModule, ImageData>>
                        (ViewModel.Key, new KeyValuePair<ResultsModule, ImageData>(resultsModule, legendImg)));
                }
            }
            #endregion

            #region Get Plot Image
            // Rendering resizes the control temporarily; see GetPlotImage.
            ImageData imgData = GetPlotImage(resultsModule);

            if (toPowerPoint)
            {
                EventAggregator
                    .GetEvent<ReturnPlotImageEvent>()
                    .Publish(new KeyValuePair<string, ImageData>(Key, imgData));
            }
            else
            {
                ViewModel.EventAggregator.GetEvent<PlotImageAvailableEvent>().Publish(new KeyValuePair<string, KeyValuePair<ResultsModule, ImageData>>
                       (ViewModel.Key, new KeyValuePair<ResultsModule, ImageData>(resultsModule, imgData)));
            }
            #endregion
        }

        /// <summary>
        /// Lays the control out at 800 by 500, captures the chart (for reports a clone that
        /// includes the chart message), then restores the previous size and layout.
        /// </summary>
        private ImageData GetPlotImage(ResultsModule resultsModule)
        {
            #region Set Chart Image Size
            Size chartSize = new Size(CHART_OFFSCREEN_WIDTH, CHART_OFFSCREEN_HEIGHT);
            // Width and Height are NaN when the control is sized by its container; writing those
            // values back later returns it to automatic sizing.
            double oldWidth = this.Width;
            double oldHeight = this.Height;

            this.Width = chartSize.Width;
            this.Height = chartSize.Height;
            // Measuring with infinite space and arranging at the desired size gives the 800 by 500
            // layout without a parent imposing a size.
            this.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            this.Arrange(new Rect(new Point(0, 0), this.DesiredSize));
            this.UpdateLayout();

            this.InvalidateVisual();
            this.UpdateLayout();
            #endregion

            #region Get Chart Image
            FrameworkElement obj = null;
            // For reports a clone carrying the chart message is rendered; if the clone cannot be
            // made, the live chart is used.
            if (resultsModule == ResultsModule.ReportGeneration)
            {
                obj = CloneHelper.GetChartWithMessageClone(relativeChart, ViewModel.ChartMessage);
            }
            if (obj == null)
            {
                obj = relativeChart;
            }

            // Rebinding refreshes the text in the template after the size change, so the captured
            // image shows current values.
            this.RefreshDependencyObject();

            ImageData imgData = new ImageData()
            {
                Image = ImageHelper.GenerateImageAfterResizing(obj, false),
                Title = CurrentChartSetting.GraphTitle,
                Tag = Plots.RelativeQuantity.ToString(),
                PageType = PageType.Relative_Quantity_Graph,
                AddedInConsolidatedSlide = false,
                IsLegend = false,
            };
            #endregion

            #region Reset Chart Original Size
            // The previous size is restored and laid out again so the on-screen chart returns to
            // its normal size after capture.
            this.Width = oldWidth;
            this.Height = oldHeight;
            this.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            this.Arrange(new Rect(new Point(0, 0), this.DesiredSize));
            this.InvalidateVisual();
            this.UpdateLayout();
            #endregion

            //Set The DataContext Again To Refresh the Text
            this.RefreshDependencyObject();
            return imgData;
        }

        /// <summary>
        /// Captures the legend's scroll viewer, found as the first child of the legend's first
        /// Border child, laid out at the image width with unlimited height so every entry is
        /// included. Returns null when that element cannot be found.
        /// </summary>
        private ImageData GetLegendImage()
        {
            // Depends on the legend template having a Border as first child that wraps a
            // ScrollViewer.
            ScrollViewer panel = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(Legend, 0) as Border, 0) as ScrollViewer;
            if (panel == null)
            {
                return null;
            }

            // Unbounded height makes the scroll viewer take the height of all legend entries
            // instead of the visible portion.
            panel.Measure(new Size(CHART_OFFSCREEN_WIDTH, Double.PositiveInfinity));
            panel.Arrange(new Rect(new Point(0, 0), panel.DesiredSize));

            ImageData imgData = new ImageData()
            {
                Image = ImageHelper.GenerateImageAfterResizing(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(Legend, 0) as Border, 0) as ScrollViewer, true),
                Tag = Plots.RelativeQuantity.ToString(),
                AddedInConsolidatedSlide = false,
                PageType = PageType.Relative_Quantity_Graph,
                IsLegend = true
            };

            // Reset the size
            panel.Height = Double.NaN;
            // NaN returns the scroll viewer to automatic sizing after capture.
            panel.Width = Double.NaN;
            panel.UpdateLayout();

            return imgData;
        }

        /// <summary>
        /// Marks the cached report and export images as stale so they are rendered again before
        /// use.
        /// </summary>
        private void PublishPlotImageModifiedEvent()
        {
            ViewModel.IsModified_Report = true;
            ViewModel.IsModified_Export = true;
        }
        #endregion
        #endregion

        #region Private Event Handlers/Methods
        /// <summary>
        /// Pushes a changed view model property onto the chart, then marks the images stale for
        /// every property except the two staleness flags.
        /// </summary>
        private void UpdateChartProperty(string propertyName)
        {          
            switch (propertyName)
            {
                case "ShowFoldChange":
                    this.Refresh();
                    break;
                case "YMajorUnit":
                    relativeChart.View.AxisY.MajorUnit = m_relativeQuantityPlotViewModel.YMajorUnit;
                    break;
                case "XAxisLabel":
                    UpdateXAxisItemsSource();
                    break;
                case "YTitle":
                    FixYAxisTitleOverflow(ViewModel.YTitle);
                    break;
            }
            // If the view model raises PropertyChanged for the two staleness flags, this check
            // keeps those notifications from setting the flags again.
            if (propertyName != "IsModified_Report" && propertyName !="IsModified_Export")
            {
                PublishPlotImageModifiedEvent();
            }
        }

        /// <summary>
        /// Copies the view model's labels, blanks the ones that do not fit, and gives the result to
        /// the X axis. The copy must be filled before UpdateXAxisLabelSkips, which writes into it
        /// by index.
        /// </summary>
        private void UpdateXAxisItemsSource()
        {
            m_xAxisLabelWithSkips.Clear();
            m_xAxisLabelWithSkips.AddRange(ViewModel.XAxisLabel);
            UpdateXAxisLabelSkips();
            relativeChart.View.AxisX.ItemsSource = m_xAxisLabelWithSkips;
        }

        /// <summary>
        /// Returns the user's graph title if one is set, otherwise a localized default for the
        /// chart key, and an empty string with no setting. The finish-import filter compares
        /// against this value.
        /// </summary>
        private string GetTitle()
        {
            string newTitle = string.Empty;
            if (CurrentChartSetting == null)
            {
                return newTitle;
            }

            if (CurrentChartSetting.GraphTitle.Length > 0)
            {
                return CurrentChartSetting.GraphTitle;
            }

            switch (CurrentChartSetting.ChartKey)
            {
                case ChartSettingKey.AmplificationPlot:
                    newTitle = LocalizationManager.AmplificationPlots;
                    break;
                case ChartSettingKey.DifferencePlot:
                    newTitle = LocalizationManager.MeltCurveDifferentPlots;
                    break;
                case ChartSettingKey.MeltCurve:
                    newTitle = LocalizationManager.MeltCurveRawDerivative;
                    break;
                case ChartSettingKey.StandardCurve:
                    newTitle = LocalizationManager.StandardCurve;
                    break;
                case ChartSettingKey.RelativeChart:
                    newTitle = LocalizationManager.RelativeQuantity;
                    break;
                case ChartSettingKey.DualScatterPlot:
                    newTitle = LocalizationManager.AlleleDetermination;
                    break;
            }

            return newTitle;
        }

        /// <summary>
        /// Caps the legend at a quarter of the control in the direction it grows. Example: an 800
        /// by 400 control with the legend docked at the top gives MaxHeight 100 and MaxWidth 800.
        /// </summary>
        private void CheckLegendSize()
        {
            if (CurrentChartSetting == null)
            {
                return;
            }
            var dock = DockPanel.GetDock(Legend);
            switch (dock)
            {
                case Dock.Top:
                case Dock.Bottom:
                    Legend.MaxHeight = this.ActualHeight / 4;
                    Legend.MaxWidth = this.ActualWidth;
                    break;
                case Dock.Left:
                case Dock.Right:
                    Legend.MaxWidth = this.ActualWidth / 4;
                    Legend.MaxHeight = this.ActualHeight;
                    break;
            }
        }

        /// <summary>
        /// Pushes one chart-setting property onto the chart and then marks the images stale;
        /// unknown names, including null, only mark them stale. UpdateChart calls this once per
        /// property to apply a whole setting.
        /// </summary>
        public void ApplyChartSetting(string propertyName)
        {
            switch (propertyName)
            {
                case "GraphTitle":
                    // The title is not set on the chart here; a ModifyGraphTitleEvent carrying the
                    // plate index and the new title is published under the selected experiment's
                    // key.
                    ViewModel.EventAggregator.GetEvent<ModifyGraphTitleEvent>().Publish(new
                        KeyValuePair<string, ModifyTitleData>(
                        ViewModel.ExperimentService.SelectedExperimentKey,
                        new ModifyTitleData()
                        {
                            PlateIndex = ViewModel.PlateIndex,
                            SelectedPlot = Plots.RelativeQuantity,
                            Title = CurrentChartSetting.GraphTitle
                        }));
                    break;
                case "FontSizes":
                    Legend.FontSize = CurrentChartSetting.FontSizes;
                    break;
                case "LegendPosition":
                case "ShowLegend":
                    // LegendPosition and ShowLegend share one branch: a shown legend is docked at
                    // the chosen side with a horizontal or vertical item panel, and a hidden
                    // legend keeps its layout space.
                    if (CurrentChartSetting.ShowLegend)
                    {
                        Legend.Visibility = Visibility.Visible;
                        switch (CurrentChartSetting.LegendPosition)
                        {
                            case AnchorStyles.Top:
                                DockPanel.SetDock(Legend, Dock.Top);
                                Legend.ItemsPanel = TryFindResource("TopBottomPanelTemplate") as ItemsPanelTemplate;
                                break;
                            case AnchorStyles.Bottom:
                                DockPanel.SetDock(Legend, Dock.Bottom);
                                Legend.ItemsPanel = TryFindResource("TopBottomPanelTemplate") as ItemsPanelTemplate;
                                break;
                            case AnchorStyles.Left:
                                DockPanel.SetDock(Legend, Dock.Left);
                                Legend.ItemsPanel = TryFindResource("LeftRightPanelTemplate") as ItemsPanelTemplate;
                                break;
                            case AnchorStyles.Right:
                                DockPanel.SetDock(Legend, Dock.Right);
                                Legend.ItemsPanel = TryFindResource("LeftRightPanelTemplate") as ItemsPanelTemplate;
                                break;
                        }
                    }
                    else
                    {
                        Legend.Visibility = Visibility.Hidden;
                    }
                    break;
                // Both flags are checked separately; if both are true the column chart is applied
                // last, and if neither is set the chart type stays unchanged.
                case "IsPlotStyle":
                    if (CurrentChartSetting.IsPlotStyle)
                    {
                        relativeChart.ChartType = C1.WPF.C1Chart.ChartType.XYPlot;
                    }

                    if (CurrentChartSetting.IsBarStyle)
                    {
                        relativeChart.ChartType = C1.WPF.C1Chart.ChartType.Column;
                    }
                    break;
                case "GridLineType":
                    {
                        // A dashed grid uses a dash of 5 followed by a gap of 2; any other line
                        // type gets an empty pattern, which draws a solid line.
                        DoubleCollection myCollection = new DoubleCollection();
                        if (CurrentChartSetting.GridLineType == GridLineType.Dashed)
                        {
                            myCollection.Add(5);
                            myCollection.Add(2);
                        }
                        relativeChart.View.AxisX.MajorGridStrokeDashes = myCollection;
                        relativeChart.View.AxisY.MajorGridStrokeDashes = myCollection;
                    }
                    break;
                case "ShowGridLinesType":
                    // Grid lines are hidden by setting the major grid stroke thickness to 0;
                    // values not listed leave the thickness unchanged.
                    if (CurrentChartSetting.ShowGridLinesType == ShowGridLines.ShowBothAxis)
                    {
                        relativeChart.View.AxisX.MajorGridStrokeThickness = 1;
                        relativeChart.View.AxisY.MajorGridStrokeThickness = 1;
                    }
                    else if (CurrentChartSetting.ShowGridLinesType == ShowGridLines.ShowXAxis)
                    {
                        relativeChart.View.AxisX.MajorGridStrokeThickness = 1;
                        relativeChart.View.AxisY.MajorGridStrokeThickness = 0;
                    }
                    else if (CurrentChartSetting.ShowGridLinesType == ShowGridLines.ShowYAxis)
                    {
                        relativeChart.View.AxisX.MajorGridStrokeThickness = 0;
                        relativeChart.View.AxisY.MajorGridStrokeThickness = 1;
                    }
                    else if (CurrentChartSetting.ShowGridLinesType == ShowGridLines.Hide)
                    {
                        relativeChart.View.AxisX.MajorGridStrokeThickness = 0;
                        relativeChart.View.AxisY.MajorGridStrokeThickness = 0;
                    }
                    break;
                case "ShowPlotMarkers":
                    // A symbol size of 0 by 0 hides the markers on every series in the chart; 4 by
                    // 4 shows them.
                    foreach (XYDataSeries dataSeries in relativeChart.Data.Children)
                    {
                        if (!CurrentChartSetting.ShowPlotMarkers)
                        {
                            dataSeries.SymbolSize = new Size(0, 0);
                        }
                        else
                        {
                            dataSeries.SymbolSize = new Size(4, 4);
                        }
                    }
                    break;
                case "BackgroundColor":
                case "GridLineColor":
                    // Net effect: the plot background takes BackgroundColor and the major grid
                    // lines of both axes take GridLineColor.
                    relativeChart.View.AxisX.MajorGridStroke = ShareResources.GetBrush(CurrentChartSetting.BackgroundColor);
                    relativeChart.View.PlotBackground = ShareResources.GetBrush(CurrentChartSetting.BackgroundColor);
                    relativeChart.View.AxisX.MajorGridStroke = ShareResources.GetBrush(CurrentChartSetting.GridLineColor);
                    relativeChart.View.AxisY.MajorGridStroke = ShareResources.GetBrush(CurrentChartSetting.GridLineColor);
                    break;
                case "LegendList":
                    // Repopulates only when there are legend entries and the view model is not
                    // already rebuilding the list.
                    if (m_relativeQuantityPlotViewModel.LegendList != null && m_relativeQuantityPlotViewModel.LegendList.Count > 0 && !m_relativeQuantityPlotViewModel.IsUpdatingLegendList)
                        m_relativeQuantityPlotViewModel.PopulateGraph();
                    break;
                case "PlotLocationSetting":

                    // Publishes the window location only for a setting that holds data and only
                    // when the change did not come from the PlotLocationDataChangedEvent handler,
                    // so received locations are not sent back out.
                    if (CurrentChartSetting.PlotLocationSetting != null && ViewModel != null && ViewModel.EventAggregator != null &&
                        CurrentChartSetting != null && CurrentChartSetting.PlotLocationSetting.HasData == true && m_isEditLocationData == false)
                        ViewModel.EventAggregator.GetEvent<PlotWindowLocationDataChangedEvent>().Publish(new KeyValuePair<string,PlotLocationInfo>(ViewModel.Key,CurrentChartSetting.PlotLocationSetting));
                    break;
                default:
                    break;
            }
            // Runs for every property, including ones that change nothing.
            PublishPlotImageModifiedEvent();
        }

        /// <summary>
        /// Pushes one X-axis setting onto the chart. IsLogarithmic and AxisMarker fall to the
        /// default branch and only mark the images as stale.
        /// </summary>
        public void ApplyChartAxis0Setting(string propertyName)
        {
            ChartAxisSetting newXMarker = CurrentChartSetting.AxisSettings[0];

            switch (propertyName)
            {
                case "IsAutoLimit":
                    // Turning auto limits on also resets the X zoom scale to 1; turning them off
                    // keeps the current scale and relies on the Min and Max cases for the range.
                    if (newXMarker.IsAutoLimit)
                    {
                        relativeChart.View.AxisX.AutoMax = true;
                        relativeChart.View.AxisX.AutoMin = true;
                        relativeChart.View.AxisX.Scale = 1;
                    }
                    else
                    {
                        relativeChart.View.AxisX.AutoMax = false;
                        relativeChart.View.AxisX.AutoMin = false;
                    }
                    break;
                case "IsReversed":
                    if (newXMarker.IsReversed)
                    {
                        relativeChart.View.AxisX.Reversed = true;
                    }
                    else
                    {
                        relativeChart.View.AxisX.Reversed = false;
                    }
                    break;
                case "Min":
                    relativeChart.View.AxisX.Min = newXMarker.Min;
                    break;
                case "Max":
                    relativeChart.View.AxisX.Max = newXMarker.Max;
                    break;
                default:
                    break;
            }
            PublishPlotImageModifiedEvent();
        }

        /// <summary>
        /// Pushes one Y-axis setting onto the chart. IsReversed, IsLogarithmic and AxisMarker fall
        /// to the default branch and only mark the images as stale.
        /// </summary>
        public void ApplyChartAxis1Setting(string propertyName)
        {
            ChartAxisSetting newYMarker = CurrentChartSetting.AxisSettings[1];

            switch (propertyName)
            {
                case "IsAutoLimit":
                    // Auto limits use the YMin and YMax that the view model computed in its last
                    // PopulateGraph and reset the Y zoom to 1. Manual limits copy Min and Max from
                    // the axis setting.
                    if (newYMarker.IsAutoLimit)
                    {
                        relativeChart.View.AxisY.AutoMax = true;
                        relativeChart.View.AxisY.AutoMin = true;
                        relativeChart.View.AxisY.Min = m_relativeQuantityPlotViewModel.YMin;
                        relativeChart.View.AxisY.Max = m_relativeQuantityPlotViewModel.YMax;
                        // The computed limits are also stored as the setting's defaults, after
                        // which SetDefaultAxisLimits is called for all four ranges.
                        CurrentChartSetting.DefaultYmin = m_relativeQuantityPlotViewModel.YMin;
                        CurrentChartSetting.DefaultYmax = m_relativeQuantityPlotViewModel.YMax;
                        CurrentChartSetting.SetDefaultAxisLimits(AxesRange.XMin);
                        CurrentChartSetting.SetDefaultAxisLimits(AxesRange.XMax);
                        CurrentChartSetting.SetDefaultAxisLimits(AxesRange.YMin);
                        CurrentChartSetting.SetDefaultAxisLimits(AxesRange.YMax);
                        relativeChart.View.AxisY.Scale = 1;
                    }
                    else
                    {
                        relativeChart.View.AxisY.AutoMax = false;
                        relativeChart.View.AxisY.AutoMin = false;
                        relativeChart.View.AxisY.Min = newYMarker.Min;
                        relativeChart.View.AxisY.Max = newYMarker.Max;
                    }
                    break;
                case "Min":
                    relativeChart.View.AxisY.Min = newYMarker.Min;
                    break;
                case "Max":
                    relativeChart.View.AxisY.Max = newYMarker.Max;
                    break;
                default:
                    break;
            }
            PublishPlotImageModifiedEvent();
        }

        /// <summary>
        /// Detaches the chart mouse handlers and the handlers on the helper, the filter model and
        /// the analysis criteria. Each step checks for null, so it can run before initialization or
        /// more than once.
        /// </summary>
        private void UnsubscribeUnusedEvents()
        {

            if (relativeChart != null)
            {
                relativeChart.MouseMove -= RelativeQuantityChart_MouseMove;
                relativeChart.MouseLeave -= Chart_MouseLeave;
            }

            if (m_relativeQuantityPlotViewModel != null)
            {
                if (m_relativeQuantityPlotViewModel.RqScreenHelper != null)
                {
                    m_relativeQuantityPlotViewModel.RqScreenHelper.PlotDataChanged -= RqScreenHelper_PlotDataChanged;
                }

                if (m_relativeQuantityPlotViewModel.MultiPlateModel != null)
                {
                    if (m_relativeQuantityPlotViewModel.MultiPlateModel.AnalysisModel != null && m_relativeQuantityPlotViewModel.MultiPlateModel.AnalysisModel.PlateAnalysis != null)
                    {
                        m_relativeQuantityPlotViewModel.MultiPlateModel.AnalysisModel.FilterModel.FilterChanged -= FilterModel_OnFilterChange;
                    }
                }

                if (m_relativeQuantityPlotViewModel.PlateRunScreenSetModel != null)
                {
                    var screenModel = m_relativeQuantityPlotViewModel.PlateRunScreenSetModel.AnalysisScreenModel;
                    if (screenModel != null && screenModel.AnalysisCriteria != null)
                    {
                        screenModel.AnalysisCriteria.ReplicateUsageChanged -= AnalysisCriteria_ReplicateUsageChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Releases every aggregator subscription through its token and clears the token, so a
        /// second call does nothing for those already released. UnsubscribeEvents runs first even
        /// when there is no aggregator.
        /// </summary>
        private void UnsubscribeEventAggregatorEvents()
        {
            UnsubscribeEvents();
            if (EventAggregator == null) return;

            //memory leak fix
            #region EventAggregator

            if (m_generatePlotImageToken != null)
            {
                EventAggregator.GetEvent<GenerateImageEvent>().Unsubscribe(m_generatePlotImageToken);
                m_generatePlotImageToken = null;
            }

            if (m_getPlotImageEventToken != null)
            {
                EventAggregator.GetEvent<GetPlotImageEvent>().Unsubscribe(m_getPlotImageEventToken);
                m_getPlotImageEventToken = null;
            }

            if (m_finishImportToken != null)
            {
                EventAggregator.GetEvent<FinishImportEvent>().Unsubscribe(m_finishImportToken);
                m_finishImportToken = null;
            }

            //Save Individual Screen + Print >> Generate Image done
            if (m_resetGraphToken != null)
            {
                EventAggregator.GetEvent<ResetGraphEvent>().Unsubscribe(m_resetGraphToken);
                m_resetGraphToken = null;
            }

            if (m_relativeQuantityChangedToken != null)
            {
                EventAggregator.GetEvent<RelativeQuantityChangedEvent>().Unsubscribe(m_relativeQuantityChangedToken);
                m_relativeQuantityChangedToken = null;
            }

            if (m_resultDataSelectionChangedToken != null)
            {
                EventAggregator.GetEvent<ResultDataSelectionChangedEvent>().Unsubscribe(m_resultDataSelectionChangedToken);
                m_resultDataSelectionChangedToken = null;
            }

            if (m_highlightedResultDataChangeToken != null)
            {
                EventAggregator.GetEvent<HighlightedResultDataChangeEvent>().Unsubscribe(m_highlightedResultDataChangeToken);
                m_highlightedResultDataChangeToken = null;
            }

            // Releasing this subscription from inside its own handler is possible because the
            // handler runs on the publisher thread and the token is cleared here.
            if (m_unsubscribeEventAggregatorToken != null)
            {
                EventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Unsubscribe(m_unsubscribeEventAggregatorToken);
                m_unsubscribeEventAggregatorToken = null;
            }

            if (m_applyBackgroundColorToAllPlotsToken != null)
            {
                EventAggregator.GetEvent<ApplyBackgroundColorToAllPlotsEvent>().Unsubscribe(m_applyBackgroundColorToAllPlotsToken);
                m_applyBackgroundColorToAllPlotsToken = null;
            }

            if (m_applyGridOptionsToAllPlotsToken != null)
            {
                EventAggregator.GetEvent<ApplyGridOptionsToAllPlotsEvent>().Unsubscribe(m_applyGridOptionsToAllPlotsToken);
                m_applyGridOptionsToAllPlotsToken = null;
            }

            if (m_updateConvertedExperimentToken != null)
            {
                EventAggregator.GetEvent<UpdateConvertedExperimentEvent>().Unsubscribe(m_updateConvertedExperimentToken);
                m_updateConvertedExperimentToken = null;
            }

            if (m_plotLocationInfoEventToken != null)
            {
                EventAggregator.GetEvent<PlotLocationDataChangedEvent>().Unsubscribe(m_plotLocationInfoEventToken);
                m_plotLocationInfoEventToken = null;
            }

            if (m_synchronizePlotSettingsEventToken != null)
            {
                // This subscription was made on the view model's aggregator, so it is released
                // there; this line needs ViewModel to be non-null.
                ViewModel.EventAggregator.GetEvent<SynchronizePlotSettingsEvent>().Unsubscribe(m_synchronizePlotSettingsEventToken);
                m_synchronizePlotSettingsEventToken = null;
            }
            #endregion
        }

        /// <summary>
        /// Detaches from the helper and calls its CleanUp, removes this view's own PropertyChanged
        /// handler, and stops listening for DataContext changes.
        /// </summary>
        private void UnsubscribeEvents()
        {
            if (m_relativeQuantityPlotViewModel != null && m_relativeQuantityPlotViewModel.RqScreenHelper != null)
            {
                m_relativeQuantityPlotViewModel.RqScreenHelper.PlotDataChanged -= RqScreenHelper_PlotDataChanged;
                m_relativeQuantityPlotViewModel.RqScreenHelper.CleanUp();
            }

            if (relativeChart != null)
            {
                PropertyChanged -= RelativeQuantityPlotChartControl_PropertyChanged;
            }

            DataContextChanged -= RelativeQuantityPlotView_DataContextChanged;
        }

        /// <summary>
        /// Pushes a whole chart setting onto the chart by calling the apply methods once per
        /// property name. Axis Max is applied before Min on each axis.
        /// </summary>
        private void UpdateChart()
        {
            ApplyChartSetting(ChartSettingProperty.GraphTitle.ToString());
            ApplyChartSetting(ChartSettingProperty.FontSizes.ToString());
            ApplyChartSetting(ChartSettingProperty.BackgroundColor.ToString());         
            ApplyChartSetting(ChartSettingProperty.GridLineColor.ToString());
            ApplyChartSetting(ChartSettingProperty.GridLineType.ToString());
            ApplyChartSetting(ChartSettingProperty.LegendList.ToString());
            ApplyChartSetting(ChartSettingProperty.LegendPosition.ToString());
            ApplyChartSetting(ChartSettingProperty.ShowGridLinesType.ToString());
            ApplyChartSetting(ChartSettingProperty.ShowLegend.ToString());
            ApplyChartSetting(ChartSettingProperty.PlotLocationSetting.ToString());

            // AxisMarker is applied only when the axis has one; both apply methods send it to
            // their default branch.
            if (CurrentChartSetting.AxisSettings[0].AxisMarker != null)
            {
                ApplyChartAxis0Setting(ChartSettingProperty.AxisMarker.ToString());
            }
            ApplyChartAxis0Setting(ChartSettingProperty.IsAutoLimit.ToString());
            ApplyChartAxis0Setting(ChartSettingProperty.IsLogarithmic.ToString());
            ApplyChartAxis0Setting(ChartSettingProperty.IsReversed.ToString());
            ApplyChartAxis0Setting(ChartSettingProperty.Max.ToString());
            ApplyChartAxis0Setting(ChartSettingProperty.Min.ToString());

            if (CurrentChartSetting.AxisSettings[1].AxisMarker != null)
            {
                ApplyChartAxis1Setting(ChartSettingProperty.AxisMarker.ToString());
            }
            ApplyChartAxis1Setting(ChartSettingProperty.IsAutoLimit.ToString());
            ApplyChartAxis1Setting(ChartSettingProperty.IsLogarithmic.ToString());
            ApplyChartAxis1Setting(ChartSettingProperty.IsReversed.ToString());
            ApplyChartAxis1Setting(ChartSettingProperty.Max.ToString());
            ApplyChartAxis1Setting(ChartSettingProperty.Min.ToString());
        }
        #region V-8.3
        /// <summary>
        /// Full teardown: releases local handlers and aggregator subscriptions, detaches every
        /// callback given to the view model and the chart setting's handlers, then disposes the
        /// setting and cleans up the context menu.
        /// </summary>
        public void CleanUp()
        {
            UnsubscribeEvents();
            UnsubscribeEventAggregatorEvents();
            UnsubscribeUnusedEvents();

            if (ViewModel != null)
            {
                ViewModel.DataChanged -= ViewModel_DataChanged;
                ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
                ViewModel.ResetZoomAction = null;
                ViewModel.DisposeAction = null;
                ViewModel.GetPlotsReportData = null;
                ViewModel.ShowErrorMessageAction = null;
            }

            if (ViewModel != null && ViewModel.VMCurrentChartSetting != null)
            {
                ViewModel.VMCurrentChartSetting.PropertyChanged -= ChartSetting_PropertyChanged;

                if (ViewModel.VMCurrentChartSetting.AxisSettings[0] != null)
                {
                    ViewModel.VMCurrentChartSetting.AxisSettings[0].PropertyChanged -= ChartSetting_AxisSetting0_PropertyChanged;
                }

                if (ViewModel.VMCurrentChartSetting.AxisSettings[1] != null)
                {
                    ViewModel.VMCurrentChartSetting.AxisSettings[1].PropertyChanged -= ChartSetting_AxisSetting1_PropertyChanged;
                }

                // The current chart setting object is disposed here, after its handlers have been
                // removed.
                ViewModel.VMCurrentChartSetting.Dispose();
            }
            if (chartContextMenu != null)
            {
                chartContextMenu.CleanUp();
            }
        }
        #endregion
        #endregion      

        #region Y-Axis Workaround
        /// <summary>
        /// Measures the wrapped height of the Y-axis title in an off-screen TextBox and gives the
        /// visible title that height, re-laying out the root only when the height changed. A null
        /// argument, or one equal to the current text, re-measures the current text.
        /// </summary>
        private void FixYAxisTitleOverflow(string newTitle)
        {
            bool measure = false;
            string text = string.Empty;
            // Both branches request a measurement; they differ only in which text is measured.
            if (newTitle != null && yAxisTitleText.Text != newTitle)
            {          
                measure = true;
                text = newTitle;
            }
            else
            {
                measure = true;
                text = yAxisTitleText.Text;
            }

            if (measure)
            {
                m_inMemoryTextBox.Text = text;
                m_inMemoryTextBox.FontFamily = yAxisTitleText.FontFamily;
                m_inMemoryTextBox.FontSize = yAxisTitleText.FontSize;
                m_inMemoryTextBox.TextWrapping = yAxisTitleText.TextWrapping;
                // The measuring box copies the title's font and wrapping and is 10 pixels wider
                // than the shown title, so the text wraps at about the same width.
                m_inMemoryTextBox.Width = yAxisTitleText.ActualWidth + 10;
                m_inMemoryCanvas.Measure(new Size(Double.MaxValue, Double.MaxValue));
                m_inMemoryCanvas.Arrange(new Rect(new Size(m_inMemoryCanvas.DesiredSize.Width, m_inMemoryCanvas.DesiredSize.Height)));
                m_inMemoryCanvas.UpdateLayout();
            }
            // The visible height is the measured height minus 5, never below 0. Example: a
            // measured 45 gives a title height of 40.
            double newHeight = System.Math.Max(0, m_inMemoryTextBox.ActualHeight - 5);
            // Layout is forced only on a real change, so repeated size events with the same text
            // do not re-layout the root each time.
            if (yAxisTitleText.Height != newHeight)
            {
                yAxisTitleText.Height = newHeight;
                LayoutRoot.InvalidateVisual();
                LayoutRoot.Measure(new Size(ActualWidth, ActualHeight));
                LayoutRoot.Arrange(new Rect(new Size(ActualWidth, ActualHeight)));
                LayoutRoot.UpdateLayout();
            }
        }

        /// <summary>
        /// Estimates the pixel width of one bar from the chart width left after the Y-axis title
        /// canvas, using the gap and margin ratios. Returns 0 when the canvas cannot be found or
        /// there are no labels.
        /// </summary>
        private double GetBarWidth()
        {
            double barWidth = 0;
            if (!m_yAxisCanvas.IsAlive)
            {
                UpdateYAxisCanvasReferenceTarget();
            }

            if (m_yAxisCanvas.IsAlive)
            {
                double yAxisCanvasWidth = (m_yAxisCanvas.Target as FrameworkElement).ActualHeight;      //ActualHeight = the distance between the left and right graph border..not really the height
                double chartWidth = relativeChart.ActualWidth;

                if (ViewModel == null || ViewModel.XAxisLabel == null)
                {
                    return 0;
                }
                int numItems = ViewModel.XAxisLabel.Count;
                int numGaps = numItems - 1;
                // Example: chart 600 px, title canvas 100 px and 5 labels give 500 / (5 + 0.41 × 4
                // + 0.9 × 2) = 500 / 8.44, about 59.2 px per bar.
                barWidth = (chartWidth - yAxisCanvasWidth) / (numItems + (BAR_GAP_RATIO * numGaps) + (BAR_MARGIN_RATIO * 2));
            }
            return barWidth;
        }

        /// <summary>
        /// Finds the element named like the Y-axis title inside the chart's visual tree and stores
        /// its logical parent as the Y-axis canvas; leaves the reference unchanged if either lookup
        /// fails.
        /// </summary>
        private void UpdateYAxisCanvasReferenceTarget()
        {
            FrameworkElement yCanvasTitleText = TreeHelper.FindVisualDescendantByName(relativeChart, yAxisTitleText.Name) as FrameworkElement;
            if (yCanvasTitleText == null)
            {
                return;
            }

            FrameworkElement yCanvasItself = yCanvasTitleText.Parent as FrameworkElement;
            if (yCanvasItself == null)
            {
                return;
            }

            m_yAxisCanvas.Target = yCanvasItself;
        }
        #endregion

        #region X-Axis Workaround
        /// <summary>
        /// Fills up m_xAxisLabelWithSkips accordingly
        /// </summary>
        private void UpdateXAxisLabelSkips()
        {
            // Before the chart's title canvas has been found, the off-screen canvas is used as the
            // width reference instead.
            if (m_yAxisCanvas.Target == null)
                m_yAxisCanvas.Target = m_inMemoryCanvas;

            var widthDiff = relativeChart.ActualWidth - (m_yAxisCanvas.Target as FrameworkElement).ActualHeight;
            var labelWidth = X_LABEL_WIDTH;
            if (ViewModel == null || ViewModel.XAxisLabel == null)
            {
                return;
            }
            int count = ViewModel.XAxisLabel.Count;
            // Example: 500 px of axis width at 10 px per label allows 50 labels; 120 labels give
            // skips = ceil(120 / 50) = 3, so indexes 0, 3, 6 and so on keep their text and the
            // others are blanked.
            int maxLabelCountToDisplay = (int) System.Math.Floor(widthDiff / labelWidth);

            int skips = (int)System.Math.Ceiling((double)count / maxLabelCountToDisplay);

            for (int i = 0; i < count; ++i)
            {
                var newRow = new KeyValuePair<object, double>();
                // Only the label text is blanked; each entry keeps its X value, so bar positions
                // stay the same. The list must already hold one entry per label, because entries
                // are replaced by index.
                if (skips != 0 &&
                    i % skips == 0)
                {
                    var oldrow = ViewModel.XAxisLabel[i];
                    newRow = new KeyValuePair<object, double>(oldrow.Key, ViewModel.XAxisLabel[i].Value);
                    m_xAxisLabelWithSkips[i] = newRow;
                }
                else
                {
                    newRow = new KeyValuePair<object, double>(String.Empty, ViewModel.XAxisLabel[i].Value);
                    m_xAxisLabelWithSkips[i] = newRow;
                }
            }
        }
        #endregion

        #region Member/Event Subscribers
        /// <summary>
        /// Only a RelativeQuantityPlotViewModel triggers setup; other DataContext values are
        /// ignored.
        /// </summary>
        private void RelativeQuantityPlotView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            RelativeQuantityPlotViewModel viewModel = DataContext as RelativeQuantityPlotViewModel;

            if (viewModel != null)
            {
                ViewModel = viewModel;
                InitializeRelativeQuantityPlotView();
            }
        }

        /// <summary>
        /// The event only says which option changed; the new value is read from
        /// RelativeQuantitySettingData, which must already exist from initialization.
        /// </summary>
        private void UpdateRelativeQuantitySettingsChanged(RelativeQuantitySettingsProperty property)
        {
            switch (property)
            {
                case RelativeQuantitySettingsProperty.ApplyErrorBar:
                    ShowErrorBars(RelativeQuantitySettingData.IsApplyErrorBar);
                    break;
                case RelativeQuantitySettingsProperty.ApplyFoldChange:
                    m_relativeQuantityPlotViewModel.ShowFoldChange = RelativeQuantitySettingData.IsApplyFoldChange;
                    break;
            }
        }

        /// <summary>
        /// Marks the data as changed and rebuilds the list; the chart itself is not refreshed here.
        /// </summary>
        private void AnalysisCriteria_ReplicateUsageChanged(object sender, System.EventArgs e)
        {
            ViewModel.IsDataChanged = true;
            PopulateListView();
        }

        /// <summary>
        /// Turns a change of CurrentMouseOverGraphData into two MouseOverGraphDataIndexChangeEvent
        /// messages: an un-highlight for the item announced before, then a highlight for the new
        /// one. Target and Dye are both filled from DyeName.
        /// </summary>
        private void RelativeQuantityPlotChartControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentMouseOverGraphData")
            {
                // The earlier item is un-highlighted first and forgotten, so moving from one bar
                // to another never leaves two highlighted.
                if (m_currentMouseOverGraphData != null)
                {
                    HighlightedResultData resultData = new HighlightedResultData();
                    resultData.IsHighlighted = false;
                    resultData.CurrentPlot = Plots.RelativeQuantity;
                    SelectedResultData selResultData = new SelectedResultData();
                    selResultData.PlateIndex = m_currentMouseOverGraphData.PlateIndex;
                    selResultData.WellIndex = m_currentMouseOverGraphData.WellIndex;
                    selResultData.Target = m_currentMouseOverGraphData.DyeName;
                    selResultData.Dye = m_currentMouseOverGraphData.DyeName;
                    selResultData.Replicate = m_currentMouseOverGraphData.Replicate;
                    resultData.ResultData = selResultData;

                    if (EventAggregator != null)
                    {
                        EventAggregator.GetEvent<MouseOverGraphDataIndexChangeEvent>().Publish(new KeyValuePair<string, HighlightedResultData>(m_relativeQuantityPlotViewModel.Key, resultData));
                    }

                    m_currentMouseOverGraphData = null;
                }

                // Clearing the property to null only sends the un-highlight above.
                if (CurrentMouseOverGraphData != null)
                {
                    // change color of new current mouse over data
                    m_currentMouseOverGraphData = CurrentMouseOverGraphData;
                    HighlightedResultData resultData = new HighlightedResultData();
                    resultData.IsHighlighted = true;
                    resultData.CurrentPlot = Plots.RelativeQuantity;
                    SelectedResultData selResultData = new SelectedResultData();
                    selResultData.PlateIndex = m_currentMouseOverGraphData.PlateIndex;
                    selResultData.WellIndex = m_currentMouseOverGraphData.WellIndex;
                    selResultData.Target = m_currentMouseOverGraphData.DyeName;
                    selResultData.Dye = m_currentMouseOverGraphData.DyeName;
                    selResultData.Replicate = m_currentMouseOverGraphData.Replicate;
                    resultData.ResultData = selResultData;

                    if (EventAggregator != null)
                    {
                        EventAggregator.GetEvent<MouseOverGraphDataIndexChangeEvent>().Publish(new KeyValuePair<string, HighlightedResultData>(m_relativeQuantityPlotViewModel.Key, resultData));
                    }
                }
            }
        }

        /// <summary>
        /// Helper data changes mark the graph as stale, repopulate the chart and rebuild the list
        /// view.
        /// </summary>
        private void RqScreenHelper_PlotDataChanged(object sender, System.EventArgs e)
        {
            ViewModel.IsDataChanged = true;
            Refresh();
            PopulateListView();
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //Popup window being owned by chart in a window that is being closed: invoke the chart dispatcher.
            //This happens when Delete ALL > Yes and a plotwindow is ontop of the main window and the main window is being closed.
            if (!relativeChart.Dispatcher.CheckAccess())
            {
                // Invoke blocks until the update has run on the chart's thread, so the property
                // name is handled before this handler returns.
                relativeChart.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    UpdateChartProperty(e.PropertyName);
                }));
                return;
            }
            UpdateChartProperty(e.PropertyName);

        }

        /// <summary>
        /// Hit-tests the mouse against the bars: finds the nearest data index along X, checks that
        /// the mouse lies inside that bar widened to the bar width and at least 15 px tall, then
        /// highlights the item and places a tooltip beside the cursor. Leaving a bar clears the
        /// highlight and hides the tooltip.
        /// </summary>
        private void RelativeQuantityChart_MouseMove(object sender, MouseEventArgs e)
        {
            // Reentrancy guard and empty-chart checks: nothing happens while a previous move is
            // running, with no plates, with no X labels or with an empty series.
            if (m_isProcessingMouseMove || m_relativeQuantityPlotViewModel.MultiPlateModel == null || m_relativeQuantityPlotViewModel.MultiPlateModel.PlateCount == 0 ||
              relativeChart.View.AxisX.ItemsSource == null || m_relativeQuantityPlotViewModel.QtyDataSeries.Values.Count == 0)
            {
                return;
            }
            // The first move after a fresh populate only clears the flag and is otherwise ignored.
            if (m_relativeQuantityPlotViewModel.IsNewPopulatedChart)
            {
                m_relativeQuantityPlotViewModel.IsNewPopulatedChart = false;
                return;
            }
            // PopulateGraph below can raise further mouse events; the flag makes those return at
            // once until this call finishes.
            m_isProcessingMouseMove = true;

            int seriesItemIndex = 0;
            double coordIndexToValue;
            // DataIndexFromPoint is only asked when the X axis has at least one label; otherwise
            // dataIndex stays -1 and the point counts as a miss.
            Point pt = relativeChart.View.GetPosition(e);
            var _xEnumerator = relativeChart.View.AxisX.ItemsSource.GetEnumerator();
            int dataIndex = -1;
            if (_xEnumerator.MoveNext())
                dataIndex = relativeChart.View.DataIndexFromPoint(pt, seriesItemIndex, MeasureOption.X, out coordIndexToValue);
            Point closestPointInPxCoord = new Point();
            bool isSuccess = false;

            int numItems = 1;
            while (_xEnumerator.MoveNext())
                numItems++;
            double xCoordHighlightDomain = GetBarWidth() * 0.5;           //we use the entire bar width so it's easier to mouseover it. Otherwise it's super thin. 
            // Converts half a bar width from pixels to data units. Example: X range 0 to 10 on a
            // 500 px chart with 50 px bars gives 10 × 25 / 500 = 0.5.
            double highlightRadiusXCoordDomain = (relativeChart.View.AxisX.ActualMax - relativeChart.View.AxisX.ActualMin) * xCoordHighlightDomain / relativeChart.ActualWidth;
            // A 15 px vertical tolerance in data units. Example: Y range 10 on a 300 px chart
            // gives 10 × 15 / 300 = 0.5, the minimum hit height for a bar.
            double highlightRadiusYCoordDomain = (relativeChart.View.AxisY.ActualMax - relativeChart.View.AxisY.ActualMin) * 15 / relativeChart.ActualHeight;
            if (dataIndex >= 0)
            {
                closestPointInPxCoord = relativeChart.View.DataIndexToPoint(seriesItemIndex, dataIndex);
                Point dataPt = relativeChart.View.PointToData(pt);
                Point closestPointInDataCoord = relativeChart.View.PointToData(closestPointInPxCoord);

                // For a bar at or above zero the mouse must lie between 0 and the bar top; a bar
                // shorter than the tolerance is treated as that tall, so very small values can
                // still be hovered.
                if (closestPointInDataCoord.Y >= 0)
                {
                    closestPointInDataCoord.Y = System.Math.Max(closestPointInDataCoord.Y, highlightRadiusYCoordDomain);
                    if (dataPt.Y <= closestPointInDataCoord.Y &&
                        dataPt.Y >= 0 &&
                        System.Math.Abs(dataPt.X - closestPointInDataCoord.X) < highlightRadiusXCoordDomain)
                    {
                        isSuccess = true;
                    }
                }
                else
                {
                    // Negative bars are the mirror case: the mouse must lie between the bar
                    // bottom, stretched down to at least minus the tolerance, and 0.
                    closestPointInDataCoord.Y = System.Math.Min(closestPointInDataCoord.Y, -highlightRadiusYCoordDomain);
                    if (dataPt.Y >= closestPointInDataCoord.Y &&
                        dataPt.Y <= 0 &&
                        System.Math.Abs(dataPt.X - closestPointInDataCoord.X) < highlightRadiusXCoordDomain)
                    {
                        isSuccess = true;
                    }
                }
            }

            if (isSuccess)
            {
                // Tooltip placement uses coordinates relative to ChartGrid, with a 10 px
                // horizontal and 20 px vertical gap from the cursor.
                Point mousePos = e.GetPosition(ChartGrid);
                double leftMargin = 0;
                double topMargin = 0;
                double chartRectangleXPadding = 10;
                double chartRectangleYPadding = 20;

                int foundPointIndex = dataIndex;
                // The series Tag holds the plot data in the same order as the series points, so
                // the hit index selects the item; an index past its end gives no item.
                IList<RelativeQuantityPlotData> relativePlotDataList = m_relativeQuantityPlotViewModel.QtyDataSeries.Tag as IList<RelativeQuantityPlotData>;
                RelativeQuantityPlotData foundData = null;
                if (relativePlotDataList.Count > foundPointIndex)
                {
                    foundData = relativePlotDataList[foundPointIndex];
                }

                if (foundData != null)
                {
                    // The view model's highlight is moved and the graph repopulated only when the
                    // hovered item changes, not on every move over the same bar.
                    if (!foundData.Equals(CurrentMouseOverGraphData))
                    {
                        // if mouse is moving from one point to another
                        if (CurrentMouseOverGraphData != null)
                        {
                            m_relativeQuantityPlotViewModel.SetHighlightedGraphData(CurrentMouseOverGraphData, false);
                            CurrentMouseOverGraphData = null;
                        }

                        CurrentMouseOverGraphData = foundData;
                        m_relativeQuantityPlotViewModel.SetHighlightedGraphData(CurrentMouseOverGraphData, true);

                        m_relativeQuantityPlotViewModel.PopulateGraph();
                    }

                    // With fold change on, the tooltip shows the base-2 logarithm: a relative
                    // quantity of 8 is shown as 3.
                    double relativeValue = foundData.RelativeQuantity;
                    if (m_relativeQuantityPlotViewModel.ShowFoldChange)
                    {
                        relativeValue = System.Math.Log(foundData.RelativeQuantity, 2);
                    }

                    var stringBuilder = new StringBuilder();
                    // Only when several experiments are combined outside Experiment mode does the
                    // tooltip start with the one-based plate number and plate name, for example
                    // "1. Name".
                    if (ViewModel.IsMultipleExperimentsType && ViewModel.AnalysisMode != AnalysisMode.Experiment)
                    {
                        stringBuilder.AppendFormat("{0}. {1}", foundData.PlateIndex + 1, m_multiPlateRunScreenSetModel[foundData.PlateIndex].Name);

                        stringBuilder.AppendLine();
                    }

                    // The well identifier is shown when replicates are not grouped or the item has
                    // no replicate (-1); a comma separates it from the replicate text when both
                    // appear.
                    if (!ViewModel.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.UseReplicates || foundData.Replicate == -1)
                    {
                        stringBuilder.AppendFormat("{0}", foundData.WellIdentifier);
                        if (foundData.Replicate != -1)
                            stringBuilder.Append(", ");

                    }

                    if (foundData.Replicate != -1)
                        stringBuilder.AppendFormat("{0} {1} ", LocalizationManager.GetLocalizedString("Replicate"), foundData.Replicate);
                        
                    

                    stringBuilder.AppendLine();
                    // Second line: the dye name and the well name taken from that plate's protocol
                    // at the item's well index.
                    stringBuilder.AppendFormat("{0}, {1}", foundData.DyeName, m_relativeQuantityPlotViewModel.MultiPlateModel[foundData.PlateIndex].PlateSetupScreenModel.PlateProtocol[foundData.WellIndex].WellName);
                    stringBuilder.AppendLine();
                    // Last line: the threshold term description with the well identifier and the
                    // value rounded to 4 decimals.
                    stringBuilder.AppendFormat("{0}: ({1}, {2})", AnalysisTermSettings.TermsDescription[m_relativeQuantityPlotViewModel.RqScreenHelper.ThresholdType],
                        foundData.WellIdentifier, System.Math.Round(relativeValue, 4));

                    ToolTipText = stringBuilder.ToString();

                    // The tooltip goes left of the cursor when it fits, otherwise right. Example:
                    // mouse X 50 with a 120 px tooltip: 50 is not above 130, so the left margin is
                    // 60.
                    if (mousePos.X > tooltipRectangle.ActualWidth + chartRectangleXPadding)
                    {
                        leftMargin = mousePos.X - tooltipRectangle.ActualWidth - chartRectangleXPadding;
                    }
                    else
                    {
                        leftMargin = mousePos.X + chartRectangleXPadding;
                    }

                    // Same rule vertically: above the cursor when there is room, otherwise below
                    // it.
                    if (mousePos.Y > tooltipRectangle.ActualHeight + chartRectangleYPadding)
                    {
                        topMargin = mousePos.Y - tooltipRectangle.ActualHeight - chartRectangleYPadding;
                    }
                    else
                    {
                        topMargin = mousePos.Y + chartRectangleYPadding;
                    }

                    tooltipRectangle.Margin = new Thickness(leftMargin, topMargin, 0, 0);
                    tooltipRectangle.Visibility = Visibility.Visible;
                }
                else if (CurrentMouseOverGraphData != null)
                {
                    // A hit on an index with no data item clears any previous highlight.
                    m_relativeQuantityPlotViewModel.SetHighlightedGraphData(CurrentMouseOverGraphData, false);
                    CurrentMouseOverGraphData = null;
                    m_relativeQuantityPlotViewModel.PopulateGraph();
                }
            }
            else
            {
                // A miss hides the tooltip and clears any highlight.
                tooltipRectangle.Visibility = Visibility.Hidden;
                ToolTipText = string.Empty;
                if (CurrentMouseOverGraphData != null)
                {
                    m_relativeQuantityPlotViewModel.SetHighlightedGraphData(CurrentMouseOverGraphData, false);
                    CurrentMouseOverGraphData = null;
                    m_relativeQuantityPlotViewModel.PopulateGraph();
                }
            }
            // Cleared at the end; no path in this method returns after the flag is set.
            m_isProcessingMouseMove = false;
        }

        /// <summary>
        /// A data change on the view model rebuilds the whole view.
        /// </summary>
        private void ViewModel_DataChanged(object sender, EventArgs<bool> e)
        {
            ViewModel.IsDataChanged = true;
            InitializeRelativeQuantityPlotView();
        }

        /// <summary>
        /// Any exception from applying a setting is caught and discarded, so it does not reach the
        /// code that changed the setting.
        /// </summary>
        private void ChartSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                ApplyChartSetting(e.PropertyName);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Index 0 of AxisSettings is the X axis and index 1 the Y axis; each forwards to its own
        /// apply method.
        /// </summary>
        private void ChartSetting_AxisSetting0_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ApplyChartAxis0Setting(e.PropertyName);
        }

        private void ChartSetting_AxisSetting1_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ApplyChartAxis1Setting(e.PropertyName);
        }
        #endregion

        #region INotifyPropertyChanged members

        /// <summary>
        /// Raises PropertyChanged for this view; currently only CurrentMouseOverGraphData uses it.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Handlers
        /// <summary>
        /// Hides the tooltip, clears any highlight and repopulates when the mouse leaves the chart,
        /// then clears any override cursor. Does nothing while no plates are loaded.
        /// </summary>
        private void Chart_MouseLeave(object sender, MouseEventArgs e)
        {
            if (m_relativeQuantityPlotViewModel.MultiPlateModel == null || m_relativeQuantityPlotViewModel.MultiPlateModel.PlateCount == 0)
            {
                return;
            }

            // hide tooltip popup
            if (tooltipRectangle.IsVisible)
            {
                tooltipRectangle.Visibility = Visibility.Hidden;
                ToolTipText = string.Empty;
            }

            if (CurrentMouseOverGraphData != null)
            {
                m_relativeQuantityPlotViewModel.SetHighlightedGraphData(CurrentMouseOverGraphData, false);
                CurrentMouseOverGraphData = null;
                m_relativeQuantityPlotViewModel.PopulateGraph();
            }
            Mouse.OverrideCursor = null;

        }


        /// <summary>
        /// A change to the analysis filter repopulates the chart with the current settings.
        /// </summary>
        void FilterModel_OnFilterChange(object sender, FilterChangedEventArgs e)
        {
            Refresh();
        }
        #endregion

        #region Additional Chart Functions
        /// <summary>
        /// Marking the event handled stops the double click from reaching parent elements; the
        /// properties dialog opens on its general options panel for this plot's setting.
        /// </summary>
        private void RelativeChart_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            ViewModel.EventAggregator.GetEvent<OpenGraphPropertiesDialogEvent>().Publish(new KeyValuePair<string, GraphProperties>
                (ViewModel.Key, new GraphProperties() { PlotType = ViewModel.PlotType, ChartSetting = CurrentChartSetting, GraphPropertiesPanelOption = GraphPropertiesPanelOption.GeneralOption, ShowMEAOptions = ViewModel.ShowMEAOptions}));
        }

        private void RelativeChart_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Only single wheel notches of ±120 change the zoom. Wheel down raises both scales by
            // 0.1 and wheel up lowers each by 0.1 while it stays above zero; other deltas are
            // ignored.
            if (e.Delta == -120)
            {
                relativeChart.View.AxisX.Scale += 0.1;
                relativeChart.View.AxisY.Scale += 0.1;
            }
            else if (e.Delta == 120)
            {
                // Example: from 0.15, one wheel-up step gives 0.05, after which further steps are
                // refused because 0.05 is not above 0.1.
                if (relativeChart.View.AxisX.Scale > 0.1)
                {
                    relativeChart.View.AxisX.Scale -= 0.1;
                }
                if (relativeChart.View.AxisY.Scale > 0.1)
                {
                    relativeChart.View.AxisY.Scale -= 0.1;
                }
            }
        }

        /// <summary>
        /// Legend caps, title height and label skipping all depend on the current size, so each is
        /// recomputed on every resize.
        /// </summary>
        private void RelativeChart_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            CheckLegendSize();
            FixYAxisTitleOverflow(null);
            UpdateXAxisLabelSkips();
        }
        #endregion
        #region GetPlotsReportData
        /// <summary>
        /// Builds the report entry for this plot: plate index, page type, plot image, title and
        /// result key, plus the legend image (only if it is visible) and the analysis text when a
        /// report is being generated.
        /// </summary>
        public PlotsReportData GetPlotsReportData(ResultsModule resultsModule, PageType pageType)
        {
            PlotsReportData data = new PlotsReportData();
            data.PlateIndex = ViewModel.PlateIndex;
            data.PageType = pageType;
            // The legend image is captured before the plot image; both use the off-screen sizes.
            if (Legend.Visibility == Visibility.Visible && resultsModule == ResultsModule.ReportGeneration)
            {
                data.LegendImage = GetLegendImage();
            }
            data.PlotImage = GetPlotImage(resultsModule);
            data.Title = ViewModel.Title;
            data.ResultDataKey = ViewModel.ResultDataKey;
            if (resultsModule == ResultsModule.ReportGeneration)
            {
                data.AnalysisText = new TextData() { TextValue = ViewModel.GetAnalysisText() };
            }
            return data;
        }
        #endregion
    }
}
