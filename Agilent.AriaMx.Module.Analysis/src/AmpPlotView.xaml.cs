/*
 * Code-behind for a WPF user control that plots the view model's data series in a SciChart chart
 * and keeps the chart in step with a ChartSetting object and its two axis settings. When a view
 * model arrives as DataContext, the control gives it callback delegates, picks the chart setting
 * for the current analysis mode, replays every setting onto the chart, subscribes to Prism
 * aggregator events and asks the view model to load data. A later DataSeriesList change rebuilds
 * all series. Mouse moves highlight one series at a time, user zooms on either axis are limited
 * and clamped to the data extent, and report requests render the legend and chart to images. The
 * m_isAdjusting flag is shared by every routine that sets a visible range in code, so the range
 * handlers skip those writes, and CleanUp detaches handlers and nulls the chart, so no chart work
 * may run after it.
 */
using Abt.Controls.SciChart;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.Module.Analysis.Events;
using Agilent.AriaMx.Module.Analysis.Models;
using Agilent.AriaMx.Util;
using Microsoft.Practices.Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace Agilent.AriaMx.Module.Analysis
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public partial class AmpPlotView : UserControl, ICleanable
    {
        /// <summary>
        /// Method label passed to LogErrorMessage, so log lines written from UpdateLegendListItem
        /// carry the name of the routine that found the problem.
        /// </summary>
        private const string UPDATE_LEGEND_LIST_ITEM = "UpdateLegendListItem()";
        /// <summary>
        /// Maps a series colour to the point-marker template used by scatter series. Entries are
        /// added lazily in CreateSciChartDataSeries and AddDataSeries, and every value comes from
        /// the same "EllipseControlTemplate" resource lookup. The field is static, so it lives
        /// across instances of this control.
        /// </summary>
        private static Dictionary<Color, ControlTemplate> m_controlTemplates = new Dictionary<Color, ControlTemplate>();
        #region Private Fields
        /// <summary>
        /// Colour applied to a hovered or highlighted series. Other code also compares SeriesColor
        /// with this value to recognise a highlighted series, in RemoveDataSeries and
        /// DeselectHitSeries, so a series whose normal colour equals it is treated as highlighted
        /// there.
        /// </summary>
        private Color m_highlightedColor = ShareResources.GetColor("#FF2B79FE");
        /// <summary>
        /// Dash pattern for major grid lines when GridLineType is Dashed. The constructor fills it
        /// with 5 and 2, which WPF reads as a dash five stroke widths long followed by a gap two
        /// stroke widths long.
        /// </summary>
        private DoubleCollection m_strokeDashArray = new DoubleCollection();
        /// <summary>
        /// Backing field of ViewModel. CurrentChartSetting stores its value on this object, so the
        /// view model must be assigned before the chart setting is read or set.
        /// </summary>
        private AmpPlotViewModel m_ampPlotViewModel;
        /// <summary>
        /// Data series collection bound once to chart.DataSet. Renderable series are paired with
        /// entries by position, so its order must match chart.RenderableSeries after every add,
        /// remove or rebuild.
        /// </summary>
        private DataSeriesSet<double, double> m_dataSeriesSet;
        /// <summary>
        /// Series currently drawn highlighted by hover or by HighlightSeries, or null when none is.
        /// </summary>
        private IRenderableSeries m_hitSeries;
        /// <summary>
        /// Colour the hit series had before it was highlighted, used to restore it on deselect or
        /// mouse leave.
        /// </summary>
        private Color m_oldHitColor;
        /// <summary>
        /// Series name reported to UpdateMouseOverWellIndex on enter, kept so the same name can be
        /// sent again when the highlight is removed.
        /// </summary>
        private string m_mouseOverDataSeriesName;
        /// <summary>
        /// Set on each rebuild when a trace has exactly one value. It decides scatter versus line
        /// series, and AddDataSeries, RemoveDataSeries, HighlightSeries and UpdateAllLegendListItem
        /// cast series by it, so it must match the series type actually on the chart.
        /// </summary>
        private bool m_isOneCycle;
        /// <summary>
        /// Remembered auto-fit ranges of both axes. NaN means not yet known; DataContextChanged
        /// resets them to NaN and CreateSciChartDataSeries or ResetZoom fill them.
        /// ApplyChartAxis0Setting restores the X pair only when neither value is NaN.
        /// </summary>
        private double m_minX = double.NaN;
        private double m_maxX = double.NaN;
        private double m_minY = double.NaN;
        private double m_maxY = double.NaN;
        /// <summary>
        /// Largest number of automatic major ticks per axis. The Y count also feeds the
        /// decimal-place formula in YAxis_SetMajorDeltaAndTextFormatting.
        /// </summary>
        private int m_xAxisGridCount = 10;
        private int m_yAxisGridCount = 10;
        /// <summary>
        /// Largest allowed ratio of full data extent to visible width on each axis. A requested
        /// range narrower than extent divided by this value is rolled back by the
        /// VisibleRangeChanged handlers.
        /// </summary>
        private double m_xZoomLimit = 700;
        private double m_yZoomLimit = 700;
        /// <summary>
        /// Set around every visible-range write made by code. While it is true, both
        /// VisibleRangeChanged handlers return at once, and UpdateLegendData copies legend data
        /// only while it is true.
        /// </summary>
        private bool m_isAdjusting;
        /// <summary>
        /// True after a user range change that was not clamped at both ends. While it is true,
        /// CreateSciChartDataSeries keeps the current view instead of reapplying auto or manual
        /// limits.
        /// </summary>
        private bool m_isZoomed;
        /// <summary>
        /// Starts true so CreateSciChartDataSeries does nothing before DataContextChanged has wired
        /// the view model. It is cleared once the delegates are assigned.
        /// </summary>
        private bool m_ignoreDataSeriesCreation = true;
        /// <summary>
        /// Mirrors MarkerModifier.IsMarkerChanging. While a marker is dragged, hover highlighting,
        /// view model property updates and series rebuilds are all skipped.
        /// </summary>
        private bool m_isMarkerControlChanging;
        /// <summary>
        /// Blocks only the hover hit test in AmpPlotView_MouseMove; it is raised around legend
        /// rebuilds and the properties-dialog publish.
        /// </summary>
        private bool m_isGraphPropertiesDialogOpening;
        /// <summary>
        /// Subscription tokens from InitializeEventAggregator. UnsubscribeEventAggregatorEvents
        /// unsubscribes each one and sets it to null, so a second call does nothing.
        /// </summary>
        private Microsoft.Practices.Prism.Events.SubscriptionToken m_unsubscribeEventAggregatorToken;
        private Microsoft.Practices.Prism.Events.SubscriptionToken m_applyBackgroundColorToAllPlotsToken;
        private Microsoft.Practices.Prism.Events.SubscriptionToken m_applyGridOptionsToAllPlotsToken;
        private Microsoft.Practices.Prism.Events.SubscriptionToken m_updateLegendDataToken;
        private Microsoft.Practices.Prism.Events.SubscriptionToken m_synchronizePlotSettingsEventToken;
        private Microsoft.Practices.Prism.Events.SubscriptionToken m_resetAnalysisSettingsToken;
        /// <summary>
        /// Scratch pair for a data extent from MinMaxCalculationHelper. X and Y calculations
        /// overwrite it in turn, so its value holds only right after the call that filled it.
        /// </summary>
        private double m_extentMin;
        private double m_extentMax;
        /// <summary>
        /// Last accepted X range and its width. On each X range change these move into the old
        /// fields before the new request is stored.
        /// </summary>
        private double m_xNewMin;
        private double m_xNewMax;
        private double m_xNewDif;
        /// <summary>
        /// X range accepted before the current one, restored when a request breaks the zoom limit.
        /// </summary>
        private double m_xOldMin;
        private double m_xOldMax;
        private double m_xOldDif;
        /// <summary>
        /// Y counterparts of the X range fields, used the same way by YAxis_VisibleRangeChanged.
        /// </summary>
        private double m_yNewMin;
        private double m_yNewMax;
        private double m_yNewDif;
        private double m_yOldMin;
        private double m_yOldMax;
        private double m_yOldDif;
        /// <summary>
        /// Left Y-axis area found in the visual tree by FixSciChartLayout and cached after the
        /// first successful lookup.
        /// </summary>
        private FrameworkElement m_leftAxis;
        #endregion Private Fields

        #region Properties
        /// <summary>
        /// Filled by composition through the import and replaced in AmpPlotView_DataContextChanged
        /// by the view model found in DataContext.
        /// </summary>
        [Import]
        public AmpPlotViewModel ViewModel
        {
            get { return m_ampPlotViewModel; }
            set { m_ampPlotViewModel = value; }
        }

        [Import]
        public IExperimentService ExperimentService { get; set; }

        public int PlateIndex { get; set; }

        /// <summary>
        /// The setting lives on the view model, not on the control. Only InitializeChartSetting
        /// calls the private setter, which detaches handlers from the old setting, replays the new
        /// one onto the chart, attaches handlers, rebuilds the legend, hands the setting to the
        /// context menu and aligns YAxisMode with the Y log flag.
        /// </summary>
        public ChartSetting CurrentChartSetting
        {
            get { return m_ampPlotViewModel.VMCurrentChartSetting; }
            private set
            {
                // Handlers are removed from the old setting first, so edits to it stop driving
                // this chart once the new one is assigned.
                if (m_ampPlotViewModel.VMCurrentChartSetting != null)
                {
                    m_ampPlotViewModel.VMCurrentChartSetting.PropertyChanged -= ChartSetting_PropertyChanged;
                    if (m_ampPlotViewModel.VMCurrentChartSetting.AxisSettings[(int)Axis.XAxis] != null)
                        m_ampPlotViewModel.VMCurrentChartSetting.AxisSettings[(int)Axis.XAxis].PropertyChanged -= ChartSetting_AxisSetting0_PropertyChanged;
                    if (m_ampPlotViewModel.VMCurrentChartSetting.AxisSettings[(int)Axis.YAxis] != null)
                        m_ampPlotViewModel.VMCurrentChartSetting.AxisSettings[(int)Axis.YAxis].PropertyChanged -= ChartSetting_AxisSetting1_PropertyChanged;
                    if (m_ampPlotViewModel.VMCurrentChartSetting.LegendList != null)
                        m_ampPlotViewModel.VMCurrentChartSetting.LegendItemChanged -= LegendItemChanged;
                }

                // From this assignment on, CurrentChartSetting returns the new value, which
                // UpdateChart and the steps below read.
                m_ampPlotViewModel.VMCurrentChartSetting = value;
                // UpdateChart runs before the new setting's handlers are attached, so its own
                // property writes do not re-enter the Chart*_PropertyChanged handlers.
                UpdateChart();

                if (value != null)
                    value.PropertyChanged += ChartSetting_PropertyChanged;
                // From here on, value is used without a null check. A null value therefore throws
                // here, even though the line above allows for it.
                if (value.AxisSettings[(int)Axis.XAxis] != null)
                    value.AxisSettings[(int)Axis.XAxis].PropertyChanged += ChartSetting_AxisSetting0_PropertyChanged;
                if (value.AxisSettings[(int)Axis.YAxis] != null)
                    value.AxisSettings[(int)Axis.YAxis].PropertyChanged += ChartSetting_AxisSetting1_PropertyChanged;

                // The legend handler is attached only when the view model has a legend list;
                // without one, legend item edits on this setting are not followed by the chart.
                if (m_ampPlotViewModel.LegendList != null)
                {
                    // This flag suppresses mouse hit-testing while the legend list is rebuilt.
                    m_isGraphPropertiesDialogOpening = true;
                    m_ampPlotViewModel.UpdateLegendList();
                    value.LegendItemChanged += LegendItemChanged;
                    m_isGraphPropertiesDialogOpening = false;
                }

                // The context menu works on the same setting object, so edits made through it
                // reach the handlers attached above.
                chartContextMenu.CurrentChartSetting = CurrentChartSetting;
                chartContextMenu.PlacementTarget = this;
                // YAxisMode follows the setting's log flag. When the view model reports this
                // change, the YAxisMode case of UpdateChartProperty writes the flag back and
                // pushes it to every amplification chart setting.
                m_ampPlotViewModel.YAxisMode = value.AxisSettings[(int)Axis.YAxis].IsLogarithmic ? YAxisScaleType.Log : YAxisScaleType.Linear;
            }
        }
        #endregion Properties

        #region Constructor
        /// <summary>
        /// InitializeComponent must run first, because InitializeGraphSettings uses the chart
        /// element created from XAML.
        /// </summary>
        public AmpPlotView()
        {
            InitializeComponent();
            InitializeGraphSettings();

            // Dash length 5 and gap 2, in multiples of stroke width.
            m_strokeDashArray.Add(5.0);
            m_strokeDashArray.Add(2.0);
        }
        #endregion Constructor

        #region Event Handler

        /// <summary>
        /// Tests series in collection order against the pointer and highlights the first hit,
        /// widening it to 3 and reporting its name. A series the pointer has left is restored when
        /// the loop reaches it.
        /// </summary>
        private void AmpPlotView_MouseMove(object sender, MouseEventArgs e)
        {
            // Hit testing is skipped while a marker is being dragged or the properties dialog is
            // opening, so highlighting does not fight those actions.
            if (m_isMarkerControlChanging || m_isGraphPropertiesDialogOpening || chart.RenderableSeries.Count == 0)
                return;

            // The pointer is taken relative to the chart's grid-lines panel and passed unchanged
            // to each series' HitTest.
            var point = e.GetPosition(chart.GridLinesPanel);

            for (int i = 0; i < chart.RenderableSeries.Count; i++)
            {
                var series = chart.RenderableSeries[i];

                // Series with no data series or no values cannot be hit and are never deselected
                // by this loop.
                if (series.DataSeries != null && series.DataSeries.HasValues)
                {
                    // Hit test this series
                    if (series.HitTest(point, true).IsHit)
                    {
                        // Only one series is highlighted at a time. The previous one is restored
                        // before the new hit is stored.
                        if (m_hitSeries != null)
                            DeselectHitSeries();

                        m_hitSeries = series;
                        // The colour is saved before it is replaced, so DeselectHitSeries or
                        // Chart_MouseLeave can put it back.
                        m_oldHitColor = m_hitSeries.SeriesColor;
                        m_hitSeries.IsSelected = true;
                        m_hitSeries.SeriesColor = m_highlightedColor;
                        m_hitSeries.StrokeThickness = 3;

                        // The name reported here is stored, so the later leave report uses the
                        // same name even after m_hitSeries changes.
                        m_mouseOverDataSeriesName = m_hitSeries.DataSeries.SeriesName;
                        ViewModel.UpdateMouseOverWellIndex(true, m_mouseOverDataSeriesName);
                        // The loop stops at the first hit, so where series overlap the one with
                        // the lower index wins.
                        return;
                    }

                    // When the pointer is no longer over the highlighted series, that series is
                    // deselected, but only once the loop reaches its index.
                    if (m_hitSeries == series)
                        DeselectHitSeries();
                }
            }
        }

        /// <summary>
        /// Main setup path. Remembered ranges and zoom state are reset, the view model receives
        /// callbacks, the chart setting is chosen, aggregator events are subscribed, and finally
        /// the view model is asked to load data, which rebuilds the series through a DataSeriesList
        /// change.
        /// </summary>
        private void AmpPlotView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            m_minX = double.NaN;
            m_maxX = double.NaN;
            m_minY = double.NaN;
            m_maxY = double.NaN;
            m_isAdjusting = false;
            m_isZoomed = false;

            var vm = this.DataContext as AmpPlotViewModel;
            if (vm != null)
            {
                // This flag blocks series creation while the view model is assigned. Series are
                // built later, when PopulateGraph or Refresh raises DataSeriesList.
                m_ignoreDataSeriesCreation = true;
                // The view model is stored before any callback is attached, because Initialize,
                // InitializeEventAggregator and the handlers all read ViewModel.
                ViewModel = vm;
                vm.PropertyChanged += ViewModel_PropertyChanged;
                // These delegates let the view model call back into the view for disposal, images,
                // adding or removing series, zoom reset, report data and error messages.
                vm.DisposeAction = CleanUp;
                vm.SendImage = SendImage;
                vm.AddRemoveDataSeriesAction = AddRemoveDataSeries;
                vm.ResetZoomAction = ResetZoom;
                vm.DispatcherResetZoomAction = DispatcherResetZoom;
                vm.GetPlotsReportData = GetPlotsReportData;
                vm.ShowErrorMessageAction = this.ShowErrorMessageBox;
                m_ignoreDataSeriesCreation = false;
                // Initialize picks the chart setting and its setter replays it onto the chart;
                // InitializeEventAggregator then subscribes with filters on ViewModel.Key. Both
                // need the view model assigned above.
                Initialize();
                InitializeEventAggregator();

                // Refresh runs for every view model, while PopulateGraph runs only when the view
                // model is not of the multiple-experiments type.
                vm.Refresh();
                chartContextMenu.ThresholdSettings = ViewModel.ThresholdSettings;
                if(!vm.IsMultipleExperimentsType)
                    vm.PopulateGraph();
            }
        }

        /// <summary>
        /// Each of the three setting handlers forwards only the property name; the Apply methods
        /// re-read current values from CurrentChartSetting.
        /// </summary>
        private void ChartSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ApplyChartSetting(e.PropertyName);
        }

        private void ChartSetting_AxisSetting0_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ApplyChartAxis0Setting(e.PropertyName);
        }

        private void ChartSetting_AxisSetting1_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ApplyChartAxis1Setting(e.PropertyName);
        }

        /// <summary>
        /// View model changes can arrive off the UI thread. Dispatcher.Invoke runs the update
        /// synchronously on the chart's thread, so the caller waits until the chart has changed.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (m_isMarkerControlChanging)
                return;

            if (!chart.Dispatcher.CheckAccess())
            {
                chart.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                {
                    UpdateChartProperty(e.PropertyName);
                }));
            }
            else
            {
                UpdateChartProperty(e.PropertyName);
            }
        }

        /// <summary>
        /// Restores the hit series and reports the leave, then turns off customModifier while the
        /// pointer is outside the chart. m_hitSeries itself stays set here.
        /// </summary>
        private void Chart_MouseLeave(object sender, MouseEventArgs e)
        {
            if (m_hitSeries != null)
            {
                m_hitSeries.SeriesColor = m_oldHitColor;
                m_hitSeries.StrokeThickness = 1;
                ViewModel.UpdateMouseOverWellIndex(false, m_mouseOverDataSeriesName);
                m_hitSeries.IsSelected = false;
            }

            // The using block suspends chart redraws until it ends, so the modifier change is
            // applied in one update.
            using (chart.SuspendUpdates())
            {
                customModifier.IsEnabled = false;
            }
        }

        private void Chart_MouseEnter(object sender, MouseEventArgs e)
        {
            using (chart.SuspendUpdates())
            {
                customModifier.IsEnabled = true;
            }
        }

        /// <summary>
        /// Reacts only to IsMarkerChanging. The value is copied to this view and to the view model,
        /// customModifier is turned off during a drag, and when the drag ends the Y limits are
        /// recalculated.
        /// </summary>
        private void MarkerModifier_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsMarkerChanging")
            {
                var markerModifier = sender as MarkerModifier;
                m_isMarkerControlChanging = markerModifier.IsMarkerChanging;
                customModifier.IsEnabled = !m_isMarkerControlChanging;
                ViewModel.IsMarkerChanging = m_isMarkerControlChanging;

                if (!markerModifier.IsMarkerChanging)
                {
                    SetMaxYFromSciChart();
                }

                // Both the start and the end of a marker drag mark the report and export images as
                // modified.
                PublishPlotImageModifiedEvent();
            }
        }

        /// <summary>
        /// The legend's maximum size depends on the control size, so it is recomputed on each
        /// resize.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            CheckLegendSize();
        }

        /// <summary>
        /// Opens the graph properties dialog through the aggregator, with the general panel
        /// selected and the current setting and threshold settings.
        /// </summary>
        private void Chart_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Marking the preview event handled stops the double click from being routed further
            // into the chart.
            e.Handled = true;

            m_isGraphPropertiesDialogOpening = true;

            // Publish returns before the dialog's handling is finished, so the hit-test block only
            // lasts for the duration of the publish call.
            ViewModel.EventAggregator.GetEvent<OpenGraphPropertiesDialogEvent>().Publish(
                    new KeyValuePair<string, GraphProperties>(
                        ViewModel.Key,
                        new GraphProperties
                        {
                            PlotType = ViewModel.PlotType,
                            ChartSetting = CurrentChartSetting,
                            GraphPropertiesPanelOption = GraphPropertiesPanelOption.GeneralOption,
                            ShowMEAOptions = ViewModel.ShowMEAOptions,
                            ThresholdSettings = ViewModel.ThresholdSettings
                        }));
            m_isGraphPropertiesDialogOpening = false;
        }

        /// <summary>
        /// Handles user X range changes: takes the data extent, shifts the last range into the old
        /// fields, rolls back a range that breaks the zoom limit, clamps to the extent, reapplies
        /// it, updates tick formatting and zoom state, and marks images modified.
        /// </summary>
        private void XAxis_VisibleRangeChanged(object sender, VisibleRangeChangedEventArgs e)
        {
            if (m_isAdjusting) return;

            var leftExtend = true;
            var rightExtend = true;
            // The extent is recalculated on each change, so it follows the current data series
            // list.
            MinMaxCalculationHelper.GetXAxisMinMax(ViewModel.DataSeriesList, CurrentChartSetting, out m_extentMin, out m_extentMax, false);

            m_xOldMin = m_xNewMin;
            m_xOldMax = m_xNewMax;
            m_xOldDif = m_xNewDif;

            // The new range is read as doubles; the chart's X axis works with DoubleRange values.
            m_xNewMin = (double)e.NewVisibleRange.Min;
            m_xNewMax = (double)e.NewVisibleRange.Max;
            m_xNewDif = m_xNewMax - m_xNewMin;

            // Zoom guard: if the full data extent is more than m_xZoomLimit times wider than the
            // requested range, the previous range is restored. For example, with an extent of 0 to
            // 40 and a limit of 700, any range narrower than about 0.057 is rejected. The old
            // values come from the last accepted range, so they are all zero before the first
            // range change.
            if ((m_extentMax - m_extentMin) / m_xNewDif > m_xZoomLimit)
            {
                // Rolling back restores the range accepted before this request; the clamp below
                // still runs on the restored values.
                m_xNewMin = m_xOldMin;
                m_xNewMax = m_xOldMax;
                m_xNewDif = m_xNewMax - m_xNewMin;
                m_isAdjusting = true;
                XAxis.VisibleRange = new DoubleRange(m_xNewMin, m_xNewMax);
                m_isAdjusting = false;
            }

            // After the zoom guard, the range is clamped to the data extent. A side that was
            // clamped counts as "not extended", and only when both sides were clamped is the view
            // treated as unzoomed.
            if (m_xNewMin < m_extentMin)
            {
                m_xNewMin = m_extentMin;
                leftExtend = false;
            }

            if (m_xNewMax > m_extentMax)
            {
                m_xNewMax = m_extentMax;
                rightExtend = false;
            }

            // m_isAdjusting stops the VisibleRange assignment below from re-entering this handler
            // and running the clamp recursively.
            m_isAdjusting = true;
            // The range is written back even when nothing was clamped; the flag keeps this write
            // from re-entering the handler.
            XAxis.VisibleRange = new DoubleRange(m_xNewMin, m_xNewMax);
            m_isAdjusting = false;

            // Tick spacing here uses the visible range, so a narrow zoom can switch to a fixed
            // step of 1.
            XAxis_SetMajorDeltaAndTextFormatting(m_xNewMin, m_xNewMax);

            // Example: with extent 0 to 40, a request of -5 to 50 is clamped on both sides and
            // counts as unzoomed, while 10 to 50 is clamped only on the right and counts as
            // zoomed.
            m_isZoomed = true;
            if (!leftExtend && !rightExtend) m_isZoomed = false;

            PublishPlotImageModifiedEvent();
        }

        /// <summary>
        /// Y counterpart of XAxis_VisibleRangeChanged, with the extent taken from the log-scale
        /// helper while the axis is in log mode.
        /// </summary>
        private void YAxis_VisibleRangeChanged(object sender, VisibleRangeChangedEventArgs e)
        {
            if (m_isAdjusting) return;

            var leftExtend = true;
            var rightExtend = true;

            // The log-scale helper also receives the chart, while the linear helper works from the
            // data and setting alone.
            if (chart.YAxis.AxisMode == AxisMode.Log)
                MinMaxCalculationHelper.GetYAxisMinMaxForLogScale(ViewModel.DataSeriesList, CurrentChartSetting, chart, out m_extentMin, out m_extentMax);
            else
                MinMaxCalculationHelper.GetYAxisMinMax(ViewModel.DataSeriesList, CurrentChartSetting, out m_extentMin, out m_extentMax);

            // The last accepted Y range moves into the old fields before the new request is
            // stored, ready for a rollback.
            m_yOldMin = m_yNewMin;
            m_yOldMax = m_yNewMax;
            m_yOldDif = m_yNewDif;

            m_yNewMin = (double)e.NewVisibleRange.Min;
            m_yNewMax = (double)e.NewVisibleRange.Max;
            m_yNewDif = m_yNewMax - m_yNewMin;

            // Same zoom guard as on the X axis. On a log axis the extent comes from the log-scale
            // helper, so the ratio is taken over that helper's min and max.
            if ((m_extentMax - m_extentMin) / m_yNewDif > m_yZoomLimit)
            {
                m_yNewMin = m_yOldMin;
                m_yNewMax = m_yOldMax;
                m_yNewDif = m_yNewMax - m_yNewMin;
                m_isAdjusting = true;
                YAxis.VisibleRange = new DoubleRange(m_yNewMin, m_yNewMax);
                m_isAdjusting = false;
            }

            if (m_yNewMin < m_extentMin)
            {
                m_yNewMin = m_extentMin;
                leftExtend = false;
            }

            if (m_yNewMax > m_extentMax)
            {
                m_yNewMax = m_extentMax;
                rightExtend = false;
            }

            // The clamped Y range is reapplied under the flag, so the write does not run this
            // handler again.
            m_isAdjusting = true;
            YAxis.VisibleRange = new DoubleRange(m_yNewMin, m_yNewMax);
            m_isAdjusting = false;

            YAxis_SetMajorDeltaAndTextFormatting(m_yNewMin, m_yNewMax);
            
            m_isZoomed = true;
            if (!leftExtend && !rightExtend) m_isZoomed = false;

            PublishPlotImageModifiedEvent();
        }

        /// <summary>
        /// Applies an edited legend entry to the matching series and tells other charts through
        /// UpdateLegendDataEvent, keyed by view model key, plate index and chart key. The
        /// subscriber in InitializeEventAggregator uses that plate and chart key to skip the chart
        /// that published.
        /// </summary>
        private void LegendItemChanged(object sender, LegendListItemProeprtyChangedEventArgs e)
        {
            // Edits are ignored while the view model is updating its data or while the setting's
            // IsValueAdjusted flag is off.
            if (ViewModel.IsUpdatingData || !CurrentChartSetting.IsValueAdjusted) return;

            // Only a LegendListInfo sender can be applied; any other sender ends the handler.
            var modifiedLegend = sender as LegendListInfo;

            if (modifiedLegend == null) return;

            // Series colours must be changed on the chart's thread, so off-thread calls are run
            // there synchronously.
            if (!chart.Dispatcher.CheckAccess())
            {
                chart.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                {
                    UpdateLegendListItem(modifiedLegend);
                }));
            }
            else
            {
                UpdateLegendListItem(modifiedLegend);
            }

            // Publishing happens after the local update, with IsReset false so receivers apply
            // only this one entry.
            if (ViewModel != null && ViewModel.EventAggregator != null)
                ViewModel.EventAggregator.GetEvent<UpdateLegendDataEvent>().Publish(new KeyValuePair<string, KeyValuePair<int, UpdatedLegendListItem>>(ViewModel.Key,
                    new KeyValuePair<int, UpdatedLegendListItem>(ViewModel.PlateIndex, new UpdatedLegendListItem() { Legend = modifiedLegend, ChartKey = CurrentChartSetting.ChartKey, IsReset = false })));
        }

        /// <summary>
        /// Runs after each chart render; FixSciChartLayout only changes the Z order when it is not
        /// already -1.
        /// </summary>
        private void Chart_Rendered(object sender, EventArgs e)
        {
            FixSciChartLayout();
        }
        #endregion Event Handler

        #region Public Methods
        /// <summary>
        /// Maps a view model property name to chart changes. Names with no case only mark the
        /// images modified.
        /// </summary>
        public void UpdateChartProperty(string propertyName)
        {
            switch (propertyName)
            {
                case "DataSeriesList":
                    // A new data series list replaces every series on the chart.
                    RefreshSciChartDataSeries();
                    break;

                case "YAxisMajorValueFormat":
                    // The view model's Y format is used only on a linear axis; in log mode the
                    // YAxisMode case sets its own format.
                    if (chart != null && ViewModel.YAxisMode == YAxisScaleType.Linear)
                        chart.YAxis.TextFormatting = ViewModel.YAxisMajorValueFormat;
                    break;

                case "XAxisMajorValueFormat":
                    if (chart != null)
                        chart.XAxis.TextFormatting = ViewModel.XAxisMajorValueFormat;
                    break;

                case "YAxisMode":
                    if (chart != null && CurrentChartSetting != null)
                    {
                        // The log axis uses "0.######", which shows up to six decimals and drops
                        // trailing zeros.
                        YAxis.TextFormatting = ViewModel.YAxisMode == YAxisScaleType.Linear ? ViewModel.YAxisMajorValueFormat : "0.######";

                        var logarithmic = ViewModel.YAxisMode == YAxisScaleType.Log;
                        // Writing IsLogarithmic on the Y axis setting can reach
                        // ApplyChartAxis1Setting through the axis handler, which rebuilds the
                        // series in the new scale.
                        CurrentChartSetting.AxisSettings[(int)Axis.YAxis].IsLogarithmic = logarithmic;
                        // When the Y-axis noise cutoff is visible, the Y auto limit is turned on
                        // as the scale changes.
                        if (ViewModel.ThresholdSettings != null && 
                            NoiseCutoffHelper.CheckIsYAxisNoiseCutoffVisible(ViewModel.MultiPlateRunScreenSetModel, Plots.AmpPlots, ViewModel.ThresholdSettings, ViewModel.AnalysisMode)) {
                            CurrentChartSetting.AxisSettings[(int)Axis.YAxis].IsAutoLimit = true;
                        }
                        // The log-scale choice is pushed to every amplification chart setting.
                        ViewModel.MultiPlateRunScreenSetModel.AnalysisModel.ChartSettings.ApplyToAllChartSettings(ChartSettingKey.AmplificationPlot, "IsLogarithmic", logarithmic);
                    }
                    break;

                case "LegendList":
                    // Refresh makes the legend re-read its items, so changed entries are redrawn.
                    Legend.Items.Refresh();
                    break;

                case "MaxYValue":
                    // A new data maximum changes the Y limits through SetMaxYFromSciChart.
                    SetMaxYFromSciChart();
                    break;
            }

            // Setting IsModified_Report or IsModified_Export raises this handler again. Skipping
            // those two names stops that loop.
            if (propertyName != "IsModified_Report" && propertyName != "IsModified_Export")
                PublishPlotImageModifiedEvent();
        }
        #endregion Public Methods

        #region Display Graph
        /// <summary>
        /// Creates the one data series set used for the control's lifetime and binds it to the
        /// chart. Auto range is off on both axes, so axes move only when code assigns a visible
        /// range.
        /// </summary>
        private void InitializeGraphSettings()
        {
            m_dataSeriesSet = new DataSeriesSet<double, double>();
            chart.DataSet = m_dataSeriesSet;

            // initialize xaxis and yaxis
            chart.XAxis.AutoRange = false;
            chart.YAxis.AutoRange = false;
        }

        /// <summary>
        /// Chooses the chart setting by analysis mode: Experiment keys it by plate index, Target by
        /// target name, and Consolidated or any other mode by chart key alone. Nothing is assigned
        /// when the screen model is null.
        /// </summary>
        private void InitializeChartSetting(ChartSettingKey chartKey, AnalysisMode analysisMode, Model.Analysis.AnalysisScreenModel analysisScreenModel, int plateIndex, string targetName)
        {
            if (analysisScreenModel != null)
            {
                switch (analysisMode)
                {
                    case AnalysisMode.Experiment:
                        // In the multiple-experiments type, the log flag of the setting keyed only
                        // by chart key is copied into the per-plate setting, so every plate shares
                        // one Y scale.
                        if (ViewModel != null && ViewModel.IsMultipleExperimentsType)
                        {
                            analysisScreenModel.ChartSettings[chartKey, plateIndex].AxisSettings[(int)Axis.YAxis].IsLogarithmic = analysisScreenModel.ChartSettings[chartKey].AxisSettings[(int)Axis.YAxis].IsLogarithmic;
                        }
                        // Assigning the property runs the setter, which replays the whole setting
                        // onto the chart.
                        CurrentChartSetting = analysisScreenModel.ChartSettings[chartKey, plateIndex];
                        // In the multiple-experiments type, each legend entry is stamped with this
                        // plate index after the setting is assigned.
                        if (ViewModel != null && ViewModel.IsMultipleExperimentsType && CurrentChartSetting != null && CurrentChartSetting.LegendList != null)
                        {
                            foreach (var legend in CurrentChartSetting.LegendList)
                            {
                                legend.SeriesInfo.PlateIndex = plateIndex;
                            }
                        }
                        break;

                    // Target mode copies the log flag in the same way, keyed by target name
                    // instead of plate index.
                    case AnalysisMode.Target:
                        if (ViewModel != null && ViewModel.IsMultipleExperimentsType)
                        {
                            analysisScreenModel.ChartSettings[chartKey, targetName].AxisSettings[(int)Axis.YAxis].IsLogarithmic = analysisScreenModel.ChartSettings[chartKey].AxisSettings[(int)Axis.YAxis].IsLogarithmic;
                        }
                        CurrentChartSetting = analysisScreenModel.ChartSettings[chartKey, targetName];
                        break;

                    // Consolidated mode and any unlisted mode share the setting keyed by chart key
                    // alone.
                    case AnalysisMode.Consolidated:
                    default:
                        CurrentChartSetting = analysisScreenModel.ChartSettings[chartKey];
                        break;
                }
            }
        }

        /// <summary>
        /// Rebuilds every series from the view model. Redraws are suspended for the whole rebuild,
        /// and m_isAdjusting stays set so range writes made while building do not run the zoom
        /// clamp. Nothing happens during a marker drag.
        /// </summary>
        private void RefreshSciChartDataSeries()
        {
            if (m_isMarkerControlChanging)
                return;

            using (chart.SuspendUpdates())
            {
                m_isAdjusting = true;
                ClearSciChartDataSeries();
                CreateSciChartDataSeries();
                CheckLegendSize();
                m_isAdjusting = false;
            }
        }

        /// <summary>
        /// Empties both the renderable series and the data series set. The hit series reference is
        /// dropped without restoring its colour, since that series leaves the chart.
        /// </summary>
        private void ClearSciChartDataSeries()
        {
            if (m_hitSeries != null)
                m_hitSeries = null;

            // A copy of the collection is enumerated because series are removed from the chart's
            // collection inside the loop.
            foreach (var dataSeries in chart.RenderableSeries.ToList())
            {
                if (dataSeries != null)
                {
                    if (dataSeries.DataSeries != null)
                    {
                        // Each series' data is removed from the set as well, so the two
                        // collections stay paired.
                        var ds = dataSeries.DataSeries as DataSeries<double, double>;
                        if (m_dataSeriesSet.Contains(ds))
                            m_dataSeriesSet.Remove(ds);
                    }
                    chart.RenderableSeries.Remove(dataSeries);
                }
            }

            // Anything left after the loop, such as null entries, is cleared here.
            if (chart.RenderableSeries.Count > 0)
                chart.RenderableSeries.Clear();

            if (m_dataSeriesSet.Count > 0)
                m_dataSeriesSet.Clear();
        }

        /// <summary>
        /// Builds one data series per trace, in DataSeriesList order, so entry n of the set pairs
        /// with renderable series n built in CreateSciChartDataSeries.
        /// </summary>
        private void CreateDataSeriesSet(int totalTraces)
        {
            if (totalTraces > 0)
            {
                var dataSeries = new IDataSeries<double, double>[totalTraces];
                // The log flag is read once for all traces; with no setting, values are used as
                // given.
                var isLogYAxis = CurrentChartSetting != null && CurrentChartSetting.AxisSettings[(int)Axis.YAxis].IsLogarithmic;
                for (var n = 0; n < totalTraces; n++)
                {
                    dataSeries[n] = new XyDataSeries<double, double>();
                    // A trace with no values gets one placeholder point at (1, 1), so every series
                    // has data.
                    if (ViewModel.DataSeriesList[n].Values.Count > 0)
                    {
                        // A log axis cannot show zero or negative values, so they become NaN. For
                        // example, values 0, 5, -1, 20 are appended as NaN, 5, NaN, 20.
                        if (isLogYAxis)
                            dataSeries[n].Append(ViewModel.DataSeriesList[n].XValues, new[] { (ViewModel.DataSeriesList[n].Values.Select(y => y <= 0 ? double.NaN : y)) });
                        else
                            dataSeries[n].Append(ViewModel.DataSeriesList[n].XValues, new[] { ViewModel.DataSeriesList[n].Values });
                    }
                    else
                        dataSeries[n].Append(1, new[] { 1.0 } );
                    // The label becomes the series name, which hover highlighting reports through
                    // UpdateMouseOverWellIndex.
                    dataSeries[n].SeriesName = ViewModel.DataSeriesList[n].Label;
                }

                // All new series are added in one call, after the set was emptied by
                // ClearSciChartDataSeries.
                m_dataSeriesSet.AddRange(dataSeries);
            }
        }

        /// <summary>
        /// Rebuild core: builds data series, then line or scatter series, sets the Y axis mode,
        /// then either fits to data on a pending zoom reset or reapplies auto or manual limits when
        /// not zoomed, and finally sets tick formatting from the full data extent.
        /// </summary>
        private void CreateSciChartDataSeries()
        {
            // With no traces, or while creation is blocked, the chart stays empty after the clear
            // done by the caller.
            if (ViewModel.DataSeriesList == null || ViewModel.DataSeriesList.Count == 0 || m_ignoreDataSeriesCreation) return;

            var totalTraces = ViewModel.DataSeriesList.Count;

            // Data series are built before renderable series, and both loops walk DataSeriesList
            // in the same order.
            CreateDataSeriesSet(totalTraces);

            if (totalTraces > 0)
            {
                var lineRenderableSeries = new FastLineRenderableSeries[totalTraces];
                var oneCycleRenderableSeries = new XyScatterRenderableSeries[totalTraces];

                // The one-cycle choice is made again on every rebuild; AddDataSeries reuses the
                // stored value without checking the new trace.
                m_isOneCycle = ViewModel.DataSeriesList.Any(series => series.Values.Count == 1);

                for (int i = 0; i < totalTraces; ++i)
                {
                    // If any trace has exactly one value, m_isOneCycle is set and every trace is
                    // drawn as a scatter.
                    if (m_isOneCycle)
                    {
                        m_isOneCycle = true;

                        // Tag links each renderable series to its DataSeriesInfo; removal,
                        // highlighting and legend updates find series through it. BorderBrush
                        // keeps the normal colour even when the series starts highlighted.
                        oneCycleRenderableSeries[i] = new XyScatterRenderableSeries()
                        {
                            Tag = ViewModel.DataSeriesList[i],
                            SeriesColor = ViewModel.DataSeriesList[i].IsHighlighted ?
                                          m_highlightedColor : ShareResources.GetColor(ViewModel.DataSeriesList[i].DataSeriesColor),
                            StrokeThickness = ChartData.GetLineStrokeThickness(ViewModel.DataSeriesList[i].IsHighlighted),
                            BorderBrush = new SolidColorBrush(ShareResources.GetColor(ViewModel.DataSeriesList[i].DataSeriesColor))
                        };

                        // The template cache is keyed by the series' normal colour, not by the
                        // highlight colour.
                        var color = ShareResources.GetColor(ViewModel.DataSeriesList[i].DataSeriesColor);
                        // The template cache is static and keyed by colour, so all views share it.
                        // CleanUp in any view empties it for every view.
                        if (!m_controlTemplates.ContainsKey(color))
                        {
                            var controlTemplate = TryFindResource("EllipseControlTemplate") as ControlTemplate;
                            if (controlTemplate != null)
                                m_controlTemplates.Add(color, controlTemplate);
                        }

                        // This indexer throws if the resource was not found and no template was
                        // cached for this colour.
                        oneCycleRenderableSeries[i].PointMarkerTemplate = m_controlTemplates[color];
                    }
                    else
                    {
                        // No data series is assigned to the renderable series here; each is paired
                        // with the data series at the same position in m_dataSeriesSet.
                        lineRenderableSeries[i] = new FastLineRenderableSeries()
                        {
                            Tag = ViewModel.DataSeriesList[i],
                            SeriesColor = ViewModel.DataSeriesList[i].IsHighlighted ?
                                          m_highlightedColor : ShareResources.GetColor(ViewModel.DataSeriesList[i].DataSeriesColor),
                            StrokeThickness = ChartData.GetLineStrokeThickness(ViewModel.DataSeriesList[i].IsHighlighted)
                        };
                    }
                }

                // The collection is replaced as a whole, so the chart sees one change instead of
                // one per series.
                if (m_isOneCycle)
                {
                    chart.RenderableSeries = new ObservableCollection<IRenderableSeries>(oneCycleRenderableSeries);
                }
                else
                {
                    chart.RenderableSeries = new ObservableCollection<IRenderableSeries>(lineRenderableSeries);
                }
            }

            // On a log Y axis the visible range comes from the log-scale helper and the zoom flag
            // is cleared, so the limit logic below runs for this rebuild.
            if (CurrentChartSetting != null)
            {
                if (CurrentChartSetting.AxisSettings[(int)Axis.YAxis].IsLogarithmic)
                {
                    UpdateLogChartVisibleRange();
                    m_isZoomed = false;
                }

                // The axis mode is set after the log range, from the same setting flag.
                chart.YAxis.AxisMode = (CurrentChartSetting.AxisSettings[(int)Axis.YAxis].IsLogarithmic) ? AxisMode.Log : AxisMode.Linear;
            }

            // A pending zoom reset fits both axes to the data and stores the fitted ranges as
            // current, auto and default limits. The flag is cleared so this happens once per
            // request.
            if (ViewModel.IsResetZoom)
            {
                // ZoomExtents fits both axes to the data, and the resulting visible ranges are
                // read back below.
                chart.ZoomExtents();
                ViewModel.IsResetZoom = false;
                m_minX = ((DoubleRange)chart.XAxis.VisibleRange).Min;
                m_maxX = ((DoubleRange)chart.XAxis.VisibleRange).Max;
                m_minY = ((DoubleRange)chart.YAxis.VisibleRange).Min;
                m_maxY = ((DoubleRange)chart.YAxis.VisibleRange).Max;

                if (CurrentChartSetting != null)
                {
                    //set all limits to auto
                    CurrentChartSetting.AxisSettings[(int)Axis.XAxis].IsAutoLimit = true;
                    CurrentChartSetting.AxisSettings[(int)Axis.XAxis].Min = m_minX;
                    CurrentChartSetting.AxisSettings[(int)Axis.XAxis].Max = m_maxX;
                    CurrentChartSetting.AxisSettings[(int)Axis.YAxis].IsAutoLimit = true;
                    CurrentChartSetting.AxisSettings[(int)Axis.YAxis].Min = m_minY;
                    CurrentChartSetting.AxisSettings[(int)Axis.YAxis].Max = m_maxY;
                    CurrentChartSetting.DefaultXmin = m_minX;
                    CurrentChartSetting.DefaultXmax = m_maxX;
                    CurrentChartSetting.DefaultYmin = m_minY;
                    CurrentChartSetting.DefaultYmax = m_maxY;
                }
            }
            else if (!m_isZoomed && CurrentChartSetting != null)
            {
                // Auto X limits are recomputed from the data and written to the setting and to the
                // remembered X range.
                if (CurrentChartSetting.AxisSettings[(int)Axis.XAxis].IsAutoLimit)
                {
                    // Example: traces with X from 1 to 40 plus one empty trace give min 1 and max
                    // 40, because an empty trace counts as 1.0. If every trace holds only X 1, min
                    // equals max and the range becomes 0 to 2.
                    var min = ViewModel.DataSeriesList.Select(series => series.XValues.DefaultIfEmpty(1.0).Min()).Min();
                    var max = ViewModel.DataSeriesList.Select(series => series.XValues.DefaultIfEmpty(1.0).Max()).Max();

                    // A single distinct X value would give a zero-width range. In that case the
                    // range is widened to [0, value+1].
                    if (min == max)
                    {
                        min = 0.0;
                        max += 1.0;
                    }

                    CurrentChartSetting.AxisSettings[(int)Axis.XAxis].Min = min;
                    CurrentChartSetting.AxisSettings[(int)Axis.XAxis].Max = max;
                    chart.XAxis.VisibleRange = new DoubleRange(min, max);
                    m_minX = min;
                    m_maxX = max;
                }
                else if (!CurrentChartSetting.AxisSettings[(int)Axis.XAxis].IsLogarithmic && !CurrentChartSetting.AxisSettings[(int)Axis.XAxis].IsAutoLimit)
                {
                    // A manual X range is applied as stored in the setting when the X axis is not
                    // logarithmic.
                    chart.XAxis.VisibleRange = new DoubleRange(CurrentChartSetting.AxisSettings[(int)Axis.XAxis].Min, CurrentChartSetting.AxisSettings[(int)Axis.XAxis].Max);
                }

                // Auto Y limits go through SetMaxYFromSciChart. Manual Y limits are applied when
                // the noise cutoff is visible or the axis is linear; on a log axis without a
                // visible noise cutoff the log range set above is kept.
                if (CurrentChartSetting.AxisSettings[(int)Axis.YAxis].IsAutoLimit)
                {
                    SetMaxYFromSciChart();
                }
                else if (NoiseCutoffHelper.CheckIsYAxisNoiseCutoffVisible(ViewModel.MultiPlateRunScreenSetModel, Plots.AmpPlots, ViewModel.ThresholdSettings, ViewModel.AnalysisMode) ||
                    !CurrentChartSetting.AxisSettings[(int)Axis.YAxis].IsLogarithmic)
                {
                    chart.YAxis.VisibleRange = new DoubleRange(CurrentChartSetting.AxisSettings[(int)Axis.YAxis].Min, CurrentChartSetting.AxisSettings[(int)Axis.YAxis].Max);
                }
            }

            // Reset these in case something changed
            if (double.IsNaN(m_minX))
            {
                // When none of the branches above filled the remembered ranges, all four are taken
                // from the chart's current visible ranges.
                m_minX = ((DoubleRange)chart.XAxis.VisibleRange).Min;
                m_maxX = ((DoubleRange)chart.XAxis.VisibleRange).Max;
                m_minY = ((DoubleRange)chart.YAxis.VisibleRange).Min;
                m_maxY = ((DoubleRange)chart.YAxis.VisibleRange).Max;
            }
            // Tick formatting uses the full data extent here, not the visible range.
            MinMaxCalculationHelper.GetXAxisMinMax(ViewModel.DataSeriesList, CurrentChartSetting, out m_extentMin, out m_extentMax, false);
            XAxis_SetMajorDeltaAndTextFormatting(m_extentMin, m_extentMax);

            // The Y extent replaces the X extent in the shared scratch fields.
            MinMaxCalculationHelper.GetYAxisMinMax(ViewModel.DataSeriesList, CurrentChartSetting, out m_extentMin, out m_extentMax);
            YAxis_SetMajorDeltaAndTextFormatting(m_extentMin, m_extentMax);
        }

        /// <summary>
        /// Moves one series to the end of the chart's collection, restyled with the highlight
        /// colour and width 3, and moves its data series to the end of the set, so both keep the
        /// same position.
        /// </summary>
        private void SetHighlightedDataSeriesTopMost(IRenderableSeries dataSeries)
        {
            // The data series is kept before removal, so it can be reattached and appended again
            // below.
            var ds = dataSeries.DataSeries as DataSeries<double, double>;

            using (chart.SuspendUpdates())
            {
                // Removing the data series first and appending it last keeps its index equal to
                // the renderable series' new last position.
                m_dataSeriesSet.Remove(dataSeries.DataSeries as DataSeries<double, double>);
                chart.RenderableSeries.Remove(dataSeries);
                for (int i = 0; i < chart.RenderableSeries.Count; i++)
                {
                    // The same renumbering is needed here, because the highlighted series is
                    // removed and then re-added at the end so it draws on top.
                    chart.RenderableSeries[i].DataSeriesIndex = i;
                }

                // In one-cycle mode a new scatter series is built for the data instead of
                // re-adding the removed object.
                if (m_isOneCycle)
                {
                    var dummy = new XyScatterRenderableSeries
                    {
                        StrokeThickness = 3,
                        SeriesColor = m_highlightedColor,
                        DataSeries = ds,
                        BorderBrush = new SolidColorBrush(m_highlightedColor)
                    };

                    chart.RenderableSeries.Add(dummy);
                }
                else
                {
                    // In line mode the same series object is restyled and added back.
                    var lineDataSeries = dataSeries as FastLineRenderableSeries;
                    lineDataSeries.StrokeThickness = 3;
                    lineDataSeries.SeriesColor = m_highlightedColor;
                    lineDataSeries.DataSeries = ds;
                    chart.RenderableSeries.Add(lineDataSeries);
                }

                // The hover report is sent only when the series has a name, but the stored name is
                // updated in both cases.
                if (ds.SeriesName != null)
                    ViewModel.UpdateMouseOverWellIndex(true, ds.SeriesName);
                m_mouseOverDataSeriesName = ds.SeriesName;

                // The data series is appended last to match the renderable series added above.
                m_dataSeriesSet.Add(ds);
            }
        }

        /// <summary>
        /// Marks both report and export images as modified, so they are regenerated when next
        /// requested.
        /// </summary>
        private void PublishPlotImageModifiedEvent()
        {
            ViewModel.IsModified_Report = true;
            ViewModel.IsModified_Export = true;
        }

        /// <summary>
        /// Publishes images of this plot. For report generation with a visible legend, the legend
        /// image is sent first; the plot image is always sent. toPowerPoint chooses
        /// ReturnPlotImageEvent, otherwise PlotImageAvailableEvent carries the results module.
        /// </summary>
        private void SendImage(bool toPowerPoint, ResultsModule resultsModule)
        {
            if (CurrentChartSetting == null) return;

            customModifier.IsEnabled = false;
            // The legend is captured only for report generation and only while it is shown.
            if (Legend.Visibility == Visibility.Visible && resultsModule == ResultsModule.ReportGeneration)
            {
                var imageData = GetLegendImage();

                if (toPowerPoint)
                    ViewModel.EventAggregator.GetEvent<ReturnPlotImageEvent>().Publish(new KeyValuePair<string, ImageData>(ViewModel.Key, imageData));
                else
                    ViewModel.EventAggregator.GetEvent<PlotImageAvailableEvent>().Publish(new KeyValuePair<string, KeyValuePair<ResultsModule, ImageData>>(ViewModel.Key, new KeyValuePair<ResultsModule, ImageData>(resultsModule, imageData)));
            }

            {
                // Plot images for report generation include the chart message; other modules
                // capture the chart grid alone.
                var imageData = GetPlotImage(resultsModule);

                if (toPowerPoint)
                    ViewModel.EventAggregator.GetEvent<ReturnPlotImageEvent>().Publish(new KeyValuePair<string, ImageData>(ViewModel.Key, imageData));
                else
                    ViewModel.EventAggregator.GetEvent<PlotImageAvailableEvent>().Publish(new KeyValuePair<string, KeyValuePair<ResultsModule, ImageData>>(ViewModel.Key, new KeyValuePair<ResultsModule, ImageData>(resultsModule, imageData)));
            }

            // customModifier is off while images are taken and turned back on after both
            // publishes.
            customModifier.IsEnabled = true;
        }

        /// <summary>
        /// Renders a clone of the legend at width 750 with height 0 and scale 1, encodes it as PNG
        /// in memory, and returns it as a System.Drawing bitmap marked as a legend for the body top
        /// area.
        /// </summary>
        private ImageData GetLegendImage()
        {
            System.Drawing.Image image = null;
            BitmapSource source = null;
            PngBitmapEncoder encoder = null;
            System.IO.MemoryStream memoryStream = null;
            // The legend is cloned before rendering, so the on-screen legend is not resized by the
            // capture.
            source = CloneHelper.CreateBitmapSourceFromVisual(CloneHelper.CloneLegend(Legend, true, new Size(750, 0)), 1);
            encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(source));
            memoryStream = new System.IO.MemoryStream();
            encoder.Save(memoryStream);
            // The image is copied into a new Bitmap because an image loaded with Image.FromStream
            // needs its stream open for its lifetime, and the stream is closed below.
            using (var streamImage = System.Drawing.Image.FromStream(memoryStream))
            {
                image = new System.Drawing.Bitmap(streamImage);
            }
            memoryStream.Close();
            memoryStream.Dispose();
            return new ImageData()
            {
                Image = image,
                Tag = Plots.AmpPlots.ToString(),
                AddedInConsolidatedSlide = false,
                PageType = PageType.BodyTopContent,
                IsLegend = true
            };
        }

        /// <summary>
        /// Resizes the control to a fixed size, forces layout and an immediate chart redraw,
        /// captures either a message-bearing clone or the chart grid, then restores size and render
        /// priority.
        /// </summary>
        private ImageData GetPlotImage(ResultsModule resultsModule)
        {
            // The image is rendered at a fixed 800x500. The control size and render priority are
            // saved here and restored after the image is taken.
            var graphSize = new Size(800, 500);
            var sciChartRenderPriority = chart.RenderPriority;
            // With Immediate priority the chart redraws during UpdateLayout, so the image is
            // captured after the resize takes effect.
            chart.RenderPriority = RenderPriority.Immediate;

            // The current Width and Height are saved as set, which may be NaN for auto sizing, and
            // restored the same way after capture.
            var newWidth = Width;
            var newHeight = Height;
            Width = graphSize.Width;
            Height = graphSize.Height;
            // Measure with unlimited space followed by Arrange at the desired size lays the
            // control out at the fixed size even when it is not shown.
            Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Arrange(new Rect(new Point(0, 0), DesiredSize));
            UpdateLayout();

            // The chart is invalidated between two layout passes, so the capture sees the redrawn
            // chart at the new size.
            chart.InvalidateElement();
            UpdateLayout();

            FrameworkElement source = null;

            // no status text for consolidated plot image
            if (resultsModule == ResultsModule.ReportGeneration)
            {
                // The clone helper may return null, in which case the chart grid itself is
                // captured.
                source = CloneHelper.GetChartWithMessageClone(ChartGrid, ViewModel.ChartMessage);
            }

            if (source == null)
            {
                source = ChartGrid;
            }

            // When the list exists but holds no series, the control is refreshed through
            // RefreshDependencyObject before capture; a null list skips this.
            if (ViewModel.DataSeriesList != null && ViewModel.DataSeriesList.Count == 0)
            {
                this.RefreshDependencyObject();
            }

            // The image title comes from the current chart setting, so this needs a non-null
            // setting.
            var imageData = new ImageData()
            {
                Image = ImageHelper.GenerateImageAfterResizing(source, false),
                Title = CurrentChartSetting.GraphTitle,
                AddedInConsolidatedSlide = false,
                PageType = PageType.BodyTopContent,
                Tag = Plots.AmpPlots.ToString(),
                IsLegend = false
            };
            // Size and render priority are restored after the image is generated, followed by a
            // new layout pass.
            chart.RenderPriority = sciChartRenderPriority;
            Width = newWidth;
            Height = newHeight;
            InvalidateVisual();
            UpdateLayout();
            return imageData;
        }

        /// <summary>
        /// Builds a report entry for this plot: plate index, page type, plot image, title and
        /// result key, plus the legend image and analysis text for report generation.
        /// </summary>
        public PlotsReportData GetPlotsReportData(ResultsModule resultsModule, PageType pageType)
        {
            var plotsReportData = new PlotsReportData();
            plotsReportData.PlateIndex = ViewModel.PlateIndex;
            plotsReportData.PageType = pageType;

            // customModifier is off while images are captured and turned back on before returning.
            customModifier.IsEnabled = false;
            if (Legend.Visibility == Visibility.Visible && resultsModule == ResultsModule.ReportGeneration)
            {
                plotsReportData.LegendImage = GetLegendImage();
            }
            // The plot image is taken after the optional legend image, mirroring SendImage.
            plotsReportData.PlotImage = GetPlotImage(resultsModule);
            plotsReportData.Title = ViewModel.Title;
            plotsReportData.ResultDataKey = ViewModel.ResultDataKey;
            // Analysis text is added only for report generation.
            if (resultsModule == ResultsModule.ReportGeneration)
            {
                plotsReportData.AnalysisText = new TextData() { TextValue = ViewModel.GetAnalysisText() };
            }
            customModifier.IsEnabled = true;
            return plotsReportData;
        }
        #endregion Display Graph

        #region DataSeries
        /// <summary>
        /// View model callback with a series position. A visible series is only recoloured by
        /// HighlightSeries; otherwise the series is added to or removed from the chart.
        /// </summary>
        private void AddRemoveDataSeries(bool isAdded, DataSeriesInfo dataSeriesInfo, int index)
        {
            if (dataSeriesInfo.IsVisible)
            {
                HighlightSeries(dataSeriesInfo, index);
                return;
            }

            if (isAdded)
                AddDataSeries(dataSeriesInfo);
            else
                RemoveDataSeries(dataSeriesInfo);
        }

        /// <summary>
        /// Appends one trace to the end of both the renderable series and the data series set, in
        /// the series type chosen by the last rebuild, so positions stay paired.
        /// </summary>
        private void AddDataSeries(DataSeriesInfo addDataSeries)
        {
            DataSeries<double, double> ds = new XyDataSeries<double, double>();
            // An empty trace gets the same placeholder point at (1, 1) that CreateDataSeriesSet
            // uses.
            if (addDataSeries.Values.Count > 0)
            {
                ds.Append(addDataSeries.XValues, new[] { addDataSeries.Values });
            }
            else
            {
                ds.Append(1, new[] { 1.0 });
            }
            // The series name is what hover highlighting later reports.
            ds.SeriesName = addDataSeries.Label;

            // The stored one-cycle choice decides the type, so the new series matches those
            // already on the chart.
            if (m_isOneCycle)
            {
                var oneCycleRenderableSeries = new XyScatterRenderableSeries()
                {
                    Tag = addDataSeries,
                    SeriesColor = addDataSeries.IsHighlighted ?
                                  m_highlightedColor : ShareResources.GetColor(addDataSeries.DataSeriesColor),
                    StrokeThickness = ChartData.GetLineStrokeThickness(addDataSeries.IsHighlighted),
                    BorderBrush = new SolidColorBrush(ShareResources.GetColor(addDataSeries.DataSeriesColor))
                };

                var color = ShareResources.GetColor(addDataSeries.DataSeriesColor);
                if (!m_controlTemplates.ContainsKey(color))
                {
                    var controlTemplate = TryFindResource("EllipseControlTemplate") as ControlTemplate;
                    if (controlTemplate != null)
                        m_controlTemplates.Add(color, controlTemplate);
                }

                oneCycleRenderableSeries.PointMarkerTemplate = m_controlTemplates[color];
                // The scatter series is added to the chart before its data series is added to the
                // set below.
                chart.RenderableSeries.Add(oneCycleRenderableSeries);
            }
            else
            {
                var lineRenderableSeries = new FastLineRenderableSeries()
                {
                    Tag = addDataSeries,
                    SeriesColor = addDataSeries.IsHighlighted ?
                                  m_highlightedColor : ShareResources.GetColor(addDataSeries.DataSeriesColor),
                    StrokeThickness = ChartData.GetLineStrokeThickness(addDataSeries.IsHighlighted)
                };

                chart.RenderableSeries.Add(lineRenderableSeries);
            }

            // The data series is appended last, at the same position as the renderable series just
            // added.
            m_dataSeriesSet.Add(ds);
        }

        /// <summary>
        /// Removes the highlighted series tagged with this trace. When the view model list is
        /// already empty, the whole chart is cleared instead.
        /// </summary>
        private void RemoveDataSeries(DataSeriesInfo removeDataSeries)
        {
            // An empty list means no series should remain, so everything is cleared at once.
            if (ViewModel.DataSeriesList.Count == 0)
            {
                using (chart.SuspendUpdates())
                {
                    ClearSciChartDataSeries();
                }
                return;
            }

            IRenderableSeries renderableSeriesForRemoval = null;

            // Tag is compared by reference, so only the exact DataSeriesInfo object that built the
            // series matches.
            foreach (var renderableSeries in chart.RenderableSeries)
            {
                if (m_isOneCycle)
                {
                    // In one-cycle mode every series is cast to the scatter type, following the
                    // stored one-cycle choice.
                    var xyScatterRenderableSeries = renderableSeries as XyScatterRenderableSeries;
                    // Only a series that is currently highlighted is removed for this info. Series
                    // in their normal colour stay on the chart.
                    if (xyScatterRenderableSeries.Tag != removeDataSeries || xyScatterRenderableSeries.SeriesColor != m_highlightedColor)
                        continue;

                    renderableSeriesForRemoval = renderableSeries;
                    break;
                }
                else
                {
                    var fastLineRenderableSeries = renderableSeries as FastLineRenderableSeries;
                    if (fastLineRenderableSeries.Tag == removeDataSeries && fastLineRenderableSeries.SeriesColor == m_highlightedColor)
                    {
                        renderableSeriesForRemoval = renderableSeries;
                        break;
                    }
                }
            }

            // Without a match nothing is removed.
            if (renderableSeriesForRemoval != null)
            {
                m_dataSeriesSet.Remove(renderableSeriesForRemoval.DataSeries as IDataSeries<double, double>);
                chart.RenderableSeries.Remove(renderableSeriesForRemoval);
                // Once a series is removed, DataSeriesIndex is renumbered so each renderable
                // series points again at its position in the data series set.
                for (int i = 0; i < chart.RenderableSeries.Count; i++)
                {
                    chart.RenderableSeries[i].DataSeriesIndex = i;
                }
            }
        }

        /// <summary>
        /// Recolours the series at a chart position to match its DataSeriesInfo. When the request
        /// is a highlight, the previous hit series is restored first, so only one series is drawn
        /// highlighted. Chart modifiers are off and redraws suspended meanwhile.
        /// </summary>
        private void HighlightSeries(DataSeriesInfo dataSeriesInfo, int index)
        {
            // Chart modifiers stay off during the change and are turned back on at the end.
            chart.ChartModifier.IsEnabled = false;
            using (chart.SuspendUpdates())
            {
                // Only a highlight request clears the previous hit series; an unhighlight request
                // leaves it as is.
                if (dataSeriesInfo.IsHighlighted && m_hitSeries != null)
                {
                    // When the stored colour is itself the highlight colour, the series had been
                    // highlighted before it was hit. In that case the original colour is taken
                    // back from its DataSeriesInfo tag.
                    if (m_oldHitColor != m_highlightedColor)
                    {
                        m_hitSeries.SeriesColor = m_oldHitColor;
                    }
                    else
                    {
                        DataSeriesInfo oldDataSeriesInfo;
                        if (m_isOneCycle)
                        {
                            oldDataSeriesInfo = (m_hitSeries as XyScatterRenderableSeries).Tag as DataSeriesInfo;
                        }
                        else
                        {
                            oldDataSeriesInfo = (m_hitSeries as FastLineRenderableSeries).Tag as DataSeriesInfo;
                        }
                        if (oldDataSeriesInfo != null)
                        {
                            m_hitSeries.SeriesColor = ShareResources.GetColor(oldDataSeriesInfo.DataSeriesColor);
                        }
                    }

                    if (m_isOneCycle)
                    {
                        (m_hitSeries as XyScatterRenderableSeries).StrokeThickness = 1;
                    }
                    else
                    {
                        (m_hitSeries as FastLineRenderableSeries).StrokeThickness = 1;
                    }
                    // After restoring, no series counts as hit until one is highlighted below.
                    m_hitSeries = null;
                }

                // index is the position of the series in the chart. It is checked against the
                // series count, and the tag is then compared so that a shifted index cannot
                // recolour the wrong series.
                var renderableSeries = chart.RenderableSeries != null && chart.RenderableSeries.Count > 0 && index >= 0 && chart.RenderableSeries.Count > index ? chart.RenderableSeries[index] : null;
                // An index out of range leaves every series unchanged.
                if (renderableSeries != null)
                {
                    DataSeriesInfo defaultDataSeriesInfo;
                    if (m_isOneCycle)
                    {
                        defaultDataSeriesInfo = (renderableSeries as XyScatterRenderableSeries).Tag as DataSeriesInfo;
                    }
                    else
                    {
                        defaultDataSeriesInfo = (renderableSeries as FastLineRenderableSeries).Tag as DataSeriesInfo;
                    }
                    // SeriesInfo values are compared with Equals, so the match follows that type's
                    // equality rather than object identity.
                    if (defaultDataSeriesInfo.SeriesInfo.Equals(dataSeriesInfo.SeriesInfo))
                    {
                        renderableSeries.SeriesColor = dataSeriesInfo.IsHighlighted ?
                                                       m_highlightedColor : ShareResources.GetColor(dataSeriesInfo.DataSeriesColor);

                        if (m_isOneCycle)
                        {
                            (renderableSeries as XyScatterRenderableSeries).StrokeThickness = dataSeriesInfo.IsHighlighted ? 3 : 1;
                        }
                        else
                        {
                            (renderableSeries as FastLineRenderableSeries).StrokeThickness = dataSeriesInfo.IsHighlighted ? 3 : 1;
                        }
                        renderableSeries.IsSelected = dataSeriesInfo.IsHighlighted;

                        // A highlighted series becomes the hit series. The stored colour is now
                        // the highlight colour, which is the case the restore step above handles
                        // through the series' tag.
                        if (dataSeriesInfo.IsHighlighted)
                        {
                            m_oldHitColor = renderableSeries.SeriesColor;
                            m_hitSeries = renderableSeries;
                        }
                    }
                }
            }
            // The chart modifier is re-enabled after the suspend block, so it is on again even
            // when nothing matched.
            chart.ChartModifier.IsEnabled = true;
        }
        #endregion DataSeries

        #region EventAggregator
        /// <summary>
        /// Subscribes six aggregator events with strong references and a filter on ViewModel.Key,
        /// so only messages for this view model run. Strong references keep this view reachable by
        /// the aggregator until UnsubscribeEventAggregatorEvents runs.
        /// </summary>
        private void InitializeEventAggregator()
        {
            if (ViewModel.EventAggregator != null)
            {
                // This subscription is keep-alive, with a filter on the view model key. It removes
                // all of this view's aggregator subscriptions when its key is announced.
                m_unsubscribeEventAggregatorToken = ViewModel.EventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Subscribe((n) =>
                {
                    UnsubscribeEventAggregatorEvents();
                }, ThreadOption.PublisherThread, true, (n) => { return (n == ViewModel.Key); });

                // Writing BackgroundColor raises the setting's change handler, which restyles the
                // grid-lines panel through ApplyChartSetting.
                m_applyBackgroundColorToAllPlotsToken = ViewModel.EventAggregator.GetEvent<ApplyBackgroundColorToAllPlotsEvent>().Subscribe((n) =>
                {
                    if (CurrentChartSetting != null)
                    {
                        CurrentChartSetting.BackgroundColor = n.Value;
                    }
                }, ThreadOption.UIThread, true, (n) => { return n.Key == ViewModel.Key; });

                // Each grid property written here raises its own ApplyChartSetting case, so the
                // chart updates once per property.
                m_applyGridOptionsToAllPlotsToken = ViewModel.EventAggregator.GetEvent<ApplyGridOptionsToAllPlotsEvent>().Subscribe((n) =>
                {
                    if (CurrentChartSetting != null)
                    {
                        var bcs = n.Value;
                        CurrentChartSetting.ShowGridLinesType = bcs.ShowGridLinesType;
                        CurrentChartSetting.GridLineColor = bcs.GridLineColor;
                        CurrentChartSetting.GridLineType = bcs.GridLineType;
                    }
                }, ThreadOption.UIThread, true, (n) => { return n.Key == ViewModel.Key; });

                // Copies another chart's axis settings onto this one when the message is for
                // amplification plots. Each write raises the axis handlers in turn, so scale,
                // direction, auto limit, range and noise cutoff are applied one after another.
                m_synchronizePlotSettingsEventToken = ViewModel.EventAggregator.GetEvent<SynchronizePlotSettingsEvent>().Subscribe((n) =>
                {
                    var bct = n.Value.Item2;
                    CurrentChartSetting.AxisSettings[(int)Axis.XAxis].IsLogarithmic = bct.AxisSettings[(int)Axis.XAxis].IsLogarithmic;
                    CurrentChartSetting.AxisSettings[(int)Axis.YAxis].IsLogarithmic = bct.AxisSettings[(int)Axis.YAxis].IsLogarithmic;
                    CurrentChartSetting.AxisSettings[(int)Axis.XAxis].IsReversed = bct.AxisSettings[(int)Axis.XAxis].IsReversed;
                    CurrentChartSetting.AxisSettings[(int)Axis.YAxis].IsReversed = bct.AxisSettings[(int)Axis.YAxis].IsReversed;
                    CurrentChartSetting.AxisSettings[(int)Axis.XAxis].IsAutoLimit = bct.AxisSettings[(int)Axis.XAxis].IsAutoLimit;
                    CurrentChartSetting.AxisSettings[(int)Axis.YAxis].IsAutoLimit = bct.AxisSettings[(int)Axis.YAxis].IsAutoLimit;
                    CurrentChartSetting.AxisSettings[(int)Axis.XAxis].Min = bct.AxisSettings[(int)Axis.XAxis].Min;
                    CurrentChartSetting.AxisSettings[(int)Axis.XAxis].Max = bct.AxisSettings[(int)Axis.XAxis].Max;
                    CurrentChartSetting.AxisSettings[(int)Axis.YAxis].Min = bct.AxisSettings[(int)Axis.YAxis].Min;
                    CurrentChartSetting.AxisSettings[(int)Axis.YAxis].Max = bct.AxisSettings[(int)Axis.YAxis].Max;
                    CurrentChartSetting.AxisSettings[(int)Axis.YAxis].IsYAxisNoiseCutoff = bct.AxisSettings[(int)Axis.YAxis].IsYAxisNoiseCutoff;
                }, ThreadOption.UIThread, true, (n) => { return (CurrentChartSetting != null && n.Key == ViewModel.Key && n.Value.Item1 == Plots.AmpPlots); });

                // Applies legend changes made on another chart of this view model. A reset
                // reapplies default legends, and a single entry updates only when the plate index
                // matches.
                m_updateLegendDataToken = ViewModel.EventAggregator.GetEvent<UpdateLegendDataEvent>().Subscribe((n) =>
                {
                    // The event is skipped when it came from this same plate and chart, which is
                    // the chart that published it. Other charts apply the change, and
                    // m_isAdjusting blocks the axis range handlers while they do so.
                    if (n.Value.Key != ViewModel.PlateIndex || n.Value.Value.ChartKey != CurrentChartSetting.ChartKey)
                    {
                        m_isAdjusting = true;
                        // A reset message from ApplyChartSetting carries only the target name in
                        // its legend.
                        if (n.Value.Value.IsReset)
                        {
                            switch (ViewModel.AnalysisMode)
                            {
                                // In Experiment and Consolidated modes a reset applies only to the
                                // same plate.
                                case AnalysisMode.Experiment:
                                case AnalysisMode.Consolidated:
                                    if (n.Value.Key == ViewModel.PlateIndex)
                                    {
                                        ViewModel.AmpPlotMeltCurveHelper.ResetToDefaultLegend(CurrentChartSetting, ViewModel.AmpPlotScreenHelper.AnalysisSettings.AnalysisCriteria.UseReplicates);
                                        UpdateAllLegendListItem();
                                    }
                                    break;

                                // In Target mode a reset applies only when the message's target
                                // matches this view's target.
                                case AnalysisMode.Target:
                                    if (n.Value.Value.Legend.SeriesInfo.Target == ViewModel.TargetName)
                                    {
                                        ViewModel.AmpPlotMeltCurveHelper.ResetToDefaultLegend(CurrentChartSetting, ViewModel.AmpPlotScreenHelper.AnalysisSettings.AnalysisCriteria.UseReplicates);
                                        UpdateAllLegendListItem();
                                    }
                                    break;
                            }
                        }
                        else
                        { 
                            // A single-entry update applies only to charts on the same plate.
                            if (n.Value.Key == ViewModel.PlateIndex)
                            {
                                if (!chart.Dispatcher.CheckAccess())
                                {
                                    chart.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                                    {
                                        UpdateLegendListItem(n.Value.Value.Legend);
                                    }));
                                }
                                else
                                {
                                    UpdateLegendListItem(n.Value.Value.Legend);
                                }
                            }
                        }

                        m_isAdjusting = false;
                    }
                }, ThreadOption.UIThread, true, (n) => { return n.Key == ViewModel.Key; });

                // Restores the setting's defaults when this view model's key is announced.
                m_resetAnalysisSettingsToken = ViewModel.EventAggregator.GetEvent<ResetAnalysisSettingEvent>().Subscribe((n) =>
                {
                    CurrentChartSetting.DefaultChartSetting();
                }, ThreadOption.UIThread, true, (n) => { return n == ViewModel.Key; });
            }
        }

        /// <summary>
        /// Detaches every handler this control uses, disposes the view model's current chart
        /// setting and clears the callbacks it was given. Null checks let it run when parts are
        /// already gone.
        /// </summary>
        private void UnsubscribeEvents()
        {
            if (ViewModel != null)
            {
                ViewModel.PropertyChanged -= ViewModel_PropertyChanged;

                if (ViewModel.VMCurrentChartSetting != null)
                {
                    ViewModel.VMCurrentChartSetting.PropertyChanged -= ChartSetting_PropertyChanged;

                    // Both axis indices are read only when the list holds at least two entries.
                    if (ViewModel.VMCurrentChartSetting.AxisSettings != null && ViewModel.VMCurrentChartSetting.AxisSettings.Count >= 2)
                    {
                        if (ViewModel.VMCurrentChartSetting.AxisSettings[(int)Axis.XAxis] != null)
                        {
                            ViewModel.VMCurrentChartSetting.AxisSettings[(int)Axis.XAxis].PropertyChanged -= ChartSetting_AxisSetting0_PropertyChanged;
                        }

                        if (ViewModel.VMCurrentChartSetting.AxisSettings[(int)Axis.YAxis] != null)
                        {
                            ViewModel.VMCurrentChartSetting.AxisSettings[(int)Axis.YAxis].PropertyChanged -= ChartSetting_AxisSetting1_PropertyChanged;
                        }
                    }

                    if (ViewModel.VMCurrentChartSetting.LegendList != null)
                    {
                        ViewModel.VMCurrentChartSetting.LegendItemChanged -= LegendItemChanged;
                    }
                    // The setting is disposed after its handlers are removed.
                    ViewModel.VMCurrentChartSetting.Dispose();
                }

                // Clearing these delegates stops the view model from calling back into this view.
                ViewModel.ShowErrorMessageAction = null;
                ViewModel.SendImage = null;
                ViewModel.AddRemoveDataSeriesAction = null;
                ViewModel.DisposeAction = null;
                ViewModel.ResetZoomAction = null;
                ViewModel.GetPlotsReportData = null;
            }

            // Control and chart event handlers are removed, so input or renders after cleanup no
            // longer reach this view.
            this.DataContextChanged -= AmpPlotView_DataContextChanged;
            this.MouseMove -= AmpPlotView_MouseMove;
            this.SizeChanged -= UserControl_SizeChanged;

            if (chart != null)
            {
                chart.MouseEnter -= Chart_MouseEnter;
                chart.MouseLeave -= Chart_MouseLeave;
                chart.PreviewMouseDoubleClick -= Chart_MouseDoubleClick;
                chart.Rendered -= Chart_Rendered;
            }
            if (XAxis != null)
            {
                XAxis.VisibleRangeChanged -= XAxis_VisibleRangeChanged;
            }
            if (YAxis != null)
            {
                YAxis.VisibleRangeChanged -= YAxis_VisibleRangeChanged;
            }
            if (this.MarkerModifier != null)
            {
                this.MarkerModifier.PropertyChanged -= MarkerModifier_PropertyChanged;
            }
        }

        /// <summary>
        /// Limits the legend size according to where it is docked. Nothing happens without a chart
        /// setting.
        /// </summary>
        private void CheckLegendSize()
        {
            if (CurrentChartSetting == null)
                return;

            // The current dock decides the limits. ActualWidth and ActualHeight are 0 before the
            // first layout, which gives a limit of 0.
            var legendDock = DockPanel.GetDock(Legend);
            switch (legendDock)
            {
                case Dock.Top:
                case Dock.Bottom:
                    // The legend may take up at most a quarter of the control, measured on the
                    // axis it is docked along.
                    Legend.MaxHeight = this.ActualHeight / 4;
                    // Example: on an 800 by 500 control docked at the bottom, the legend may be at
                    // most 125 high and 800 wide.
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
        /// Unsubscribes every aggregator token that is still set and clears it. Runs both from
        /// CleanUp and from the unsubscribe event, and needs ViewModel to be set.
        /// </summary>
        private void UnsubscribeEventAggregatorEvents()
        {
            if (ViewModel.EventAggregator != null)
            {
                if (m_unsubscribeEventAggregatorToken != null)
                {
                    ViewModel.EventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Unsubscribe(m_unsubscribeEventAggregatorToken);
                    m_unsubscribeEventAggregatorToken = null;
                }
                if (m_applyBackgroundColorToAllPlotsToken != null)
                {
                    ViewModel.EventAggregator.GetEvent<ApplyBackgroundColorToAllPlotsEvent>().Unsubscribe(m_applyBackgroundColorToAllPlotsToken);
                    m_applyBackgroundColorToAllPlotsToken = null;
                }
                if (m_applyGridOptionsToAllPlotsToken != null)
                {
                    ViewModel.EventAggregator.GetEvent<ApplyGridOptionsToAllPlotsEvent>().Unsubscribe(m_applyGridOptionsToAllPlotsToken);
                    m_applyGridOptionsToAllPlotsToken = null;
                }
                if (m_updateLegendDataToken != null)
                {
                    ViewModel.EventAggregator.GetEvent<UpdateLegendDataEvent>().Unsubscribe(m_updateLegendDataToken);
                    m_updateLegendDataToken = null;
                }
                if (m_synchronizePlotSettingsEventToken != null)
                {
                    ViewModel.EventAggregator.GetEvent<SynchronizePlotSettingsEvent>().Unsubscribe(m_synchronizePlotSettingsEventToken);
                    m_synchronizePlotSettingsEventToken = null;
                }
                if (m_resetAnalysisSettingsToken != null)
                {
                    ViewModel.EventAggregator.GetEvent<ResetAnalysisSettingEvent>().Unsubscribe(m_resetAnalysisSettingsToken);
                    m_resetAnalysisSettingsToken = null;
                }
            }
        }
        #endregion EventAggregator

        #region Chart
        /// <summary>
        /// Chooses the chart setting from the multi-plate screen model for the amplification plot.
        /// Without that model the current setting is left as it is.
        /// </summary>
        private void Initialize()
        {
            // Plate index and target name are both passed; InitializeChartSetting uses only the
            // one matching the analysis mode.
            if (ViewModel.MultiPlateRunScreenSetModel != null)
            {
                InitializeChartSetting(ChartSettingKey.AmplificationPlot, ViewModel.AnalysisMode, ViewModel.MultiPlateRunScreenSetModel.AnalysisModel, ViewModel.PlateIndex, ViewModel.TargetName);
            }
        }

        /// <summary>
        /// Applies one chart-level setting to the chart with redraws suspended. Every call ends by
        /// marking the images modified, whether or not the name matched a case.
        /// </summary>
        private void ApplyChartSetting(string propertyName)
        {
            using (chart.SuspendUpdates())
            {
                switch (propertyName)
                {
                    // A title change is published keyed by the selected experiment key, not by
                    // ViewModel.Key.
                    case "GraphTitle":
                        ViewModel.EventAggregator.GetEvent<ModifyGraphTitleEvent>().Publish(
                            new KeyValuePair<string, ModifyTitleData>(ViewModel.ExperimentService.SelectedExperimentKey,
                            new ModifyTitleData { PlateIndex = ViewModel.PlateIndex, SelectedPlot = Plots.AmpPlots, Title = CurrentChartSetting.GraphTitle }));
                        break;

                    case "FontSizes":
                        Legend.FontSize = CurrentChartSetting.FontSizes;
                        break;

                    case "LegendPosition":
                    // Visibility and dock both come from the setting, and each dock side selects
                    // the items panel that matches its layout.
                    case "ShowLegend":
                        CheckLegendSize();
                        Legend.Visibility = CurrentChartSetting.ShowLegend ? Visibility.Visible : Visibility.Collapsed;
                        // Top and bottom use one panel template, left and right another; any other
                        // position keeps the current dock and panel.
                        switch (CurrentChartSetting.LegendPosition)
                        {
                            case AnchorStyles.Bottom:
                                DockPanel.SetDock(Legend, Dock.Bottom);
                                Legend.ItemsPanel = TryFindResource("TopBottomPanelTemplate") as ItemsPanelTemplate;
                                break;

                            case AnchorStyles.Top:
                                DockPanel.SetDock(Legend, Dock.Top);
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
                        break;

                    // A new Line style is built on each change and shared by the major grid lines
                    // of both axes.
                    case "GridLineType":
                    case "GridLineColor":
                        // The stroke colour comes from GridLineColor, and the dash pattern is
                        // added only for the dashed type.
                        var style = new Style { TargetType = typeof(Line) };
                        style.Setters.Add(new Setter(Line.StrokeProperty, ShareResources.GetBrush(CurrentChartSetting.GridLineColor)));
                        if (CurrentChartSetting.GridLineType == GridLineType.Dashed)
                            style.Setters.Add(new Setter(Line.StrokeDashArrayProperty, m_strokeDashArray));
                        chart.YAxis.MajorGridLineStyle = style;
                        chart.XAxis.MajorGridLineStyle = style;
                        break;

                    // Each of the four grid-line choices turns major grid lines on or off per
                    // axis; any other value leaves them unchanged.
                    case "ShowGridLinesType":
                        if (CurrentChartSetting.ShowGridLinesType == ShowGridLines.ShowBothAxis)
                        {
                            XAxis.DrawMajorGridLines = true;
                            YAxis.DrawMajorGridLines = true;
                        }
                        else if (CurrentChartSetting.ShowGridLinesType == ShowGridLines.ShowXAxis)
                        {
                            XAxis.DrawMajorGridLines = true;
                            YAxis.DrawMajorGridLines = false;
                        }
                        else if (CurrentChartSetting.ShowGridLinesType == ShowGridLines.ShowYAxis)
                        {
                            XAxis.DrawMajorGridLines = false;
                            YAxis.DrawMajorGridLines = true;
                        }
                        else if (CurrentChartSetting.ShowGridLinesType == ShowGridLines.Hide)
                        {
                            XAxis.DrawMajorGridLines = false;
                            YAxis.DrawMajorGridLines = false;
                        }
                        break;

                    // A new style sets the plot area background from the setting and its border to
                    // a fixed colour.
                    case "BackgroundColor":
                        var gridLinesPanelStyle = new Style { TargetType = typeof(GridLinesPanel) };
                        gridLinesPanelStyle.Setters.Add(new Setter(Control.BackgroundProperty, ShareResources.GetBrush(CurrentChartSetting.BackgroundColor)));
                        gridLinesPanelStyle.Setters.Add(new Setter(Control.BorderBrushProperty, ShareResources.GetBrush("#445")));
                        chart.GridLinesPanelStyle = gridLinesPanelStyle;
                        break;

                    // Colouring by the chosen grouping is done by the helper, which also takes the
                    // same-colour-across-experiment choice.
                    case "PlotColorsBy":
                        ViewModel.AmpPlotMeltCurveHelper.ApplyChartSettingPlotColorsBy(ViewModel.MultiPlateRunScreenSetModel, ViewModel.AnalysisMode, CurrentChartSetting, ViewModel.ApplySameColorAcrossExperiment);
                        break;

                    // A legend list change acts only on a reset, with a non-empty list and no data
                    // update running. All series take their legend colours, and a reset message
                    // goes to the other charts of this view model.
                    case "LegendList":
                        // The reset message carries only the target name, which Target-mode
                        // receivers compare with their own target.
                        if (CurrentChartSetting.LegendList != null && CurrentChartSetting.LegendList.Count > 0 && CurrentChartSetting.IsReset && !ViewModel.IsUpdatingData)
                        {
                            UpdateAllLegendListItem();
                            if (ViewModel != null && ViewModel.EventAggregator != null)
                                ViewModel.EventAggregator.GetEvent<UpdateLegendDataEvent>().Publish(new KeyValuePair<string, KeyValuePair<int, UpdatedLegendListItem>>(ViewModel.Key,
                                     new KeyValuePair<int, UpdatedLegendListItem>(ViewModel.PlateIndex,
                                     new UpdatedLegendListItem() { ChartKey = CurrentChartSetting.ChartKey, IsReset = true, Legend = new LegendListInfo() { SeriesInfo = new SeriesInfo() { Target = ViewModel.TargetName } } })));
                        }
                        break;

                    // A location change is published only when the location data has content and
                    // the view model is not editing it.
                    case "PlotLocationSetting":
                        // CurrentChartSetting is read before its null check in this condition, so
                        // a null setting would already fail at the first term.
                        if (CurrentChartSetting.PlotLocationSetting != null && ViewModel != null && ViewModel.EventAggregator != null && CurrentChartSetting != null && CurrentChartSetting.PlotLocationSetting.HasData && !ViewModel.IsEditLocationData)
                        {
                            ViewModel.EventAggregator.GetEvent<PlotWindowLocationDataChangedEvent>().Publish(new KeyValuePair<string, PlotLocationInfo>(ViewModel.Key, CurrentChartSetting.PlotLocationSetting));
                        }
                        break;
                }
            }

            PublishPlotImageModifiedEvent();
        }

        /// <summary>
        /// Applies one legend entry's colour to every series it covers. The helper prepares the
        /// entry, CheckUpdateLegendListItem decides which series match under the current colouring
        /// rule, and the view model's legend is refreshed at the end.
        /// </summary>
        private void UpdateLegendListItem(LegendListInfo legend)
        {
            // Without the analysis settings the replicate choice cannot be read, so nothing is
            // changed.
            if (ViewModel == null || ViewModel.AmpPlotScreenHelper == null || ViewModel.AmpPlotScreenHelper.AnalysisSettings == null)
            {
                return;
            }
            // The replicate choice is read once and used both to prepare the entry and to match
            // series.
            var useReplicates = ViewModel.AmpPlotScreenHelper.AnalysisSettings.AnalysisCriteria.UseReplicates;
            // The helper prepares the legend entry before any series is compared with it.
            ViewModel.AmpPlotMeltCurveHelper.PreUpdateLegendListItem(legend, CurrentChartSetting, useReplicates, ViewModel.ApplySameColorAcrossExperiment);
            // Slot 0 records a series of an unexpected type and slot 1 a series without a
            // DataSeriesInfo tag.
            string[] results = new string[2];
            var plotColorsBy = CurrentChartSetting.PlotColorsBy;
            using (chart.SuspendUpdates())
            {
                foreach (var arSeries in chart.RenderableSeries)
                {
                    // Line series and, in one-cycle mode, scatter series are handled alike.
                    var renderableSeries = arSeries as BaseRenderableSeries;
                    // Series that are not BaseRenderableSeries are skipped and noted for the log.
                    if (renderableSeries == null)
                    {
                        if (string.IsNullOrEmpty(results[0]))
                        {
                            results[0] = "renderableSeries cannot be empty.";
                        }
                        continue;
                    }
                    // Series without a DataSeriesInfo tag are skipped and noted for the log.
                    var dataSeriesInfo = renderableSeries.Tag as DataSeriesInfo;
                    if (dataSeriesInfo == null)
                    {
                        if (string.IsNullOrEmpty(results[1]))
                        {
                            results[1] = "dataSeries cannot be empty.";
                        }
                        continue;
                    }
                    // Matching depends on the colouring rule, so one legend entry can recolour
                    // many series, for example all wells of one target.
                    if (ViewModel.AmpPlotMeltCurveHelper.CheckUpdateLegendListItem(plotColorsBy, dataSeriesInfo.SeriesInfo, legend.SeriesInfo, ViewModel.ApplySameColorAcrossExperiment, useReplicates))
                    {
                        // When the legend has no colour string, the brush text is used; a
                        // SolidColorBrush prints as its colour in #AARRGGBB form.
                        dataSeriesInfo.DataSeriesColor = legend.DataSeriesColor == null ? legend.DataSeriesBrush.ToString() : legend.DataSeriesColor;
                        renderableSeries.SeriesColor = ShareResources.GetColor(dataSeriesInfo.DataSeriesColor);
                    }
                }
            }

            for (int i = 0; i < results.Length; i++)
            {
                if (!String.IsNullOrEmpty(results[i]))
                {
                    // Each kind of error is logged at most once per call. This avoids one log line
                    // per series.
                    LogErrorMessage(results[i], UPDATE_LEGEND_LIST_ITEM);
                }
            }

            Array.Clear(results, 0, results.Length);

            // The view model's legend is refreshed after every series has been checked.
            ViewModel.UpdateLegend();
        }

        /// <summary>
        /// Runs ResetZoom on the chart's thread, synchronously when called from another thread. The
        /// view model receives it as DispatcherResetZoomAction.
        /// </summary>
        private void DispatcherResetZoom()
        {
            if (!chart.Dispatcher.CheckAccess())
            {
                chart.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                {
                    ResetZoom();
                }));
            }
            else
            {
                ResetZoom();
            }
        }

        /// <summary>
        /// Puts both axes back to their defined limits: a valid manual range, or an auto range
        /// rebuilt from the data. Zoom state is cleared and tick formatting set from the full data
        /// extent. Nothing happens when the chart or the view model has no series.
        /// </summary>
        private void ResetZoom()
        {
            // With no series there is no extent to restore, so the current view stays.
            if ((chart.RenderableSeries.Count == 0) || ViewModel.DataSeriesList.Count == 0)
                return;

            using (chart.SuspendUpdates())
            {
                m_isAdjusting = true;

                //restore the visibleranges to whatever was last defined
                if (!CurrentChartSetting.AxisSettings[(int)Axis.XAxis].IsAutoLimit && CurrentChartSetting.AxisSettings[(int)Axis.XAxis].Min < CurrentChartSetting.AxisSettings[(int)Axis.XAxis].Max)
                {
                    // A manual X range is restored only when its min is below its max; a manual
                    // range that fails this check leaves the X axis as it is.
                    chart.XAxis.VisibleRange = new DoubleRange(CurrentChartSetting.AxisSettings[(int)Axis.XAxis].Min, CurrentChartSetting.AxisSettings[(int)Axis.XAxis].Max);
                }
                else if (CurrentChartSetting.AxisSettings[(int)Axis.XAxis].IsAutoLimit)
                {
                    // As in CreateSciChartDataSeries, a range where min equals max is widened
                    // to [0, value+1].
                    var min = ViewModel.DataSeriesList.Select(series => series.XValues.DefaultIfEmpty(1.0).Min()).Min();
                    // Example: traces with X from 1 to 40 give the range 1 to 40.
                    var max = ViewModel.DataSeriesList.Select(series => series.XValues.DefaultIfEmpty(1.0).Max()).Max();
                    if (min == max)
                    {
                        min = 0.0;
                        max += 1.0;
                    }
                    chart.XAxis.VisibleRange = new DoubleRange(min, max);
                    CurrentChartSetting.AxisSettings[(int)Axis.XAxis].Min = min;
                    CurrentChartSetting.AxisSettings[(int)Axis.XAxis].Max = max;
                    m_minX = min;
                    m_maxX = max;
                }

                // The log check comes first, so on a log axis without a visible noise cutoff the
                // manual Y limits are not used here.
                if (!NoiseCutoffHelper.CheckIsYAxisNoiseCutoffVisible(ViewModel.MultiPlateRunScreenSetModel, Plots.AmpPlots, ViewModel.ThresholdSettings, ViewModel.AnalysisMode) &&
                    CurrentChartSetting.AxisSettings[(int)Axis.YAxis].IsLogarithmic)
                {
                    UpdateLogChartVisibleRange();
                }
                else if (!CurrentChartSetting.AxisSettings[(int)Axis.YAxis].IsAutoLimit && CurrentChartSetting.AxisSettings[(int)Axis.YAxis].Min < CurrentChartSetting.AxisSettings[(int)Axis.YAxis].Max)
                {
                    chart.YAxis.VisibleRange = new DoubleRange(CurrentChartSetting.AxisSettings[(int)Axis.YAxis].Min, CurrentChartSetting.AxisSettings[(int)Axis.YAxis].Max);
                }
                else if (CurrentChartSetting.AxisSettings[(int)Axis.YAxis].IsAutoLimit)
                {
                    // Auto Y limits are recalculated through SetMaxYFromSciChart.
                    SetMaxYFromSciChart();
                }
            }

            // The view counts as unzoomed once the limits are restored.
            m_isZoomed = false;
            m_isAdjusting = false;

            // Ticks are formatted from the full data extent, as after a rebuild.
            MinMaxCalculationHelper.GetXAxisMinMax(ViewModel.DataSeriesList, CurrentChartSetting, out m_extentMin, out m_extentMax, false);
            XAxis_SetMajorDeltaAndTextFormatting(m_extentMin, m_extentMax);

            MinMaxCalculationHelper.GetYAxisMinMax(ViewModel.DataSeriesList, CurrentChartSetting, out m_extentMin, out m_extentMax);
            YAxis_SetMajorDeltaAndTextFormatting(m_extentMin, m_extentMax);
        }

        /// <summary>
        /// Applies one X-axis setting to the chart. Names without a case, such as AxisMarker and
        /// IsLogarithmic, only mark the images modified.
        /// </summary>
        public void ApplyChartAxis0Setting(string propertyName)
        {
            var xAxisSetting = CurrentChartSetting.AxisSettings[(int)Axis.XAxis];
            switch (propertyName)
            {
                // Turning auto limits on or off clears the zoom state; range writes are made under
                // the flag so the X handler skips them.
                case "IsAutoLimit":
                    m_isAdjusting = true;
                    m_isZoomed = false;
                    // Turning auto on restores the remembered fitted X range and stores it as the
                    // default limits; if that range is still unknown, the chart keeps its current
                    // range.
                    if (xAxisSetting.IsAutoLimit)
                    {
                        if (!double.IsNaN(m_minX) && !double.IsNaN(m_maxX))
                        {
                            chart.XAxis.VisibleRange = new DoubleRange(m_minX, m_maxX);
                            CurrentChartSetting.DefaultXmax = m_maxX;
                            CurrentChartSetting.DefaultXmin = m_minX;
                            CurrentChartSetting.SetDefaultAxisLimits(AxesRange.XMin);
                            CurrentChartSetting.SetDefaultAxisLimits(AxesRange.XMax);
                        }
                    }
                    else
                    {
                        // Turning auto off applies the setting's stored X min and max.
                        chart.XAxis.VisibleRange = new DoubleRange(xAxisSetting.Min, xAxisSetting.Max);
                    }
                    m_isAdjusting = false;

                    break;

                // FlipCoordinates draws the axis from the other end, following the reversed flag.
                case "IsReversed":
                    XAxis.FlipCoordinates = xAxisSetting.IsReversed;
                    break;

                // A min or max change sets both ends together, so changing one end reapplies the
                // full pair.
                case "Min":
                case "Max":
                    m_isAdjusting = true;
                    m_isZoomed = false;
                    // The range is only applied when min is below max and both are finite.
                    // Otherwise the chart keeps its current range.
                    if (xAxisSetting.Min < xAxisSetting.Max && !double.IsInfinity(xAxisSetting.Min) && !double.IsInfinity(xAxisSetting.Max))
                    {
                        chart.XAxis.VisibleRange = new DoubleRange(xAxisSetting.Min, xAxisSetting.Max);
                        MinMaxCalculationHelper.GetXAxisMinMax(ViewModel.DataSeriesList, CurrentChartSetting, out m_extentMin, out m_extentMax, false);
                        XAxis_SetMajorDeltaAndTextFormatting(m_extentMin, m_extentMax);
                    }
                    m_isAdjusting = false;

                    break;
            }
            PublishPlotImageModifiedEvent();
        }

        /// <summary>
        /// Applies one Y-axis setting to the chart. Names without a case, such as AxisMarker, only
        /// mark the images modified.
        /// </summary>
        public void ApplyChartAxis1Setting(string propertyName)
        {
            var yAxisSetting = CurrentChartSetting.AxisSettings[(int)Axis.YAxis];
            switch (propertyName)
            {
                // The noise cutoff changes which Y limits are used, so the series are rebuilt.
                case "IsYAxisNoiseCutoff":
                    RefreshSciChartDataSeries();
                    break;
                // Turning auto on recalculates the Y limits from the data; turning it off applies
                // the stored Y min and max.
                case "IsAutoLimit":
                    m_isZoomed = false;
                    m_isAdjusting = true;
                    if (yAxisSetting.IsAutoLimit)
                    {
                        SetMaxYFromSciChart();
                    }
                    else
                    {
                        // The stored range is applied without the min and max check used by the
                        // Min and Max case.
                        chart.YAxis.VisibleRange = new DoubleRange(yAxisSetting.Min, yAxisSetting.Max);
                    }
                    m_isAdjusting = false;

                    break;

                case "IsReversed":
                    YAxis.FlipCoordinates = yAxisSetting.IsReversed;
                    break;

                // The series are rebuilt because non-positive values are replaced for the log
                // scale only when data series are created.
                case "IsLogarithmic":
                    {
                        // The rebuild runs before YAxisMode is updated, so the new series already
                        // use the new scale.
                        RefreshSciChartDataSeries();
                        // YAxisMode is changed and the scale event is published only when the mode
                        // actually differs. This stops the YAxisMode and IsLogarithmic handlers
                        // from calling each other in a loop.
                        if (ViewModel.YAxisMode == YAxisScaleType.Linear && yAxisSetting.IsLogarithmic)
                        {
                            ViewModel.YAxisMode = (yAxisSetting.IsLogarithmic) ? YAxisScaleType.Log : YAxisScaleType.Linear;
                            ViewModel.EventAggregator.GetEvent<UpdateAmpPlotsSettingYAxisScaleEvent>().Publish(new KeyValuePair<string, YAxisScaleType>(ViewModel.Key, (yAxisSetting.IsLogarithmic) ? YAxisScaleType.Log : YAxisScaleType.Linear));
                        }
                        else if (ViewModel.YAxisMode == YAxisScaleType.Log && !yAxisSetting.IsLogarithmic)
                        {
                            ViewModel.YAxisMode = (yAxisSetting.IsLogarithmic) ? YAxisScaleType.Log : YAxisScaleType.Linear;
                            ViewModel.EventAggregator.GetEvent<UpdateAmpPlotsSettingYAxisScaleEvent>().Publish(new KeyValuePair<string, YAxisScaleType>(ViewModel.Key, (yAxisSetting.IsLogarithmic) ? YAxisScaleType.Log : YAxisScaleType.Linear));
                        }
                    }
                    break;

                // Same rule as on the X axis, with the range write sent to the chart's thread when
                // needed.
                case "Min":
                case "Max":
                    m_isAdjusting = true;
                    m_isZoomed = false;
                    if (yAxisSetting.Min < yAxisSetting.Max && !double.IsInfinity(yAxisSetting.Min) && !double.IsInfinity(yAxisSetting.Max))
                    {
                        // The axis min and max can change off the UI thread, so the range
                        // assignment is sent to the chart's dispatcher.
                        if (!chart.Dispatcher.CheckAccess())
                        {
                            chart.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                            {
                                chart.YAxis.VisibleRange = new DoubleRange(yAxisSetting.Min, yAxisSetting.Max);
                            }));
                        }
                        else
                        {
                            chart.YAxis.VisibleRange = new DoubleRange(yAxisSetting.Min, yAxisSetting.Max);
                        }
                        MinMaxCalculationHelper.GetYAxisMinMax(ViewModel.DataSeriesList, CurrentChartSetting, out m_extentMin, out m_extentMax);
                        YAxis_SetMajorDeltaAndTextFormatting(m_extentMin, m_extentMax);
                    }
                    m_isAdjusting = false;

                    break;
            }
            PublishPlotImageModifiedEvent();
        }

        /// <summary>
        /// Gives every series the colour of the legend entry whose SeriesInfo equals its own. The
        /// legend loop does not stop at a match, so a later equal entry overrides an earlier one.
        /// Skipped while the view model is updating data.
        /// </summary>
        private void UpdateAllLegendListItem()
        {
            // While the view model updates its data, legend colours are not applied.
            if (ViewModel.IsUpdatingData) return;

            using (chart.SuspendUpdates())
            {
                foreach (var renderableSeries in chart.RenderableSeries)
                {
                    // The tag is read from the series type that matches the current mode.
                    var dataSeriesInfo = (m_isOneCycle ? (renderableSeries as XyScatterRenderableSeries).Tag : (renderableSeries as FastLineRenderableSeries).Tag) as DataSeriesInfo;

                    // Each series is checked against the whole legend list, so the work grows with
                    // series count times legend count.
                    foreach (var legend in CurrentChartSetting.LegendList)
                    {
                        // SeriesInfo equality decides the match, as in UpdateLegendData and
                        // HighlightSeries.
                        if (legend.SeriesInfo.Equals(dataSeriesInfo.SeriesInfo))
                        {
                            dataSeriesInfo.DataSeriesBrush = legend.DataSeriesBrush;
                            dataSeriesInfo.DataSeriesColor = legend.DataSeriesColor == null ? legend.DataSeriesBrush.ToString() : legend.DataSeriesColor;
                            renderableSeries.SeriesColor = ShareResources.GetColor(legend.DataSeriesColor);
                        }
                    }
                }
            }

            ViewModel.UpdateLegend();
        }

        /// <summary>
        /// Copies label and colour fields from new legend entries into the matching entries of the
        /// current legend list. Each new entry updates only the first entry with equal SeriesInfo.
        /// </summary>
        private void UpdateLegendData(ObservableCollection<LegendListInfo> newLegendList)
        {
            if (CurrentChartSetting.LegendList == null || CurrentChartSetting.LegendList.Count == 0)
                return;

            // The legend data is only copied while m_isAdjusting is set.
            if (!m_isAdjusting) return;

            // Entries in the new list with no match are ignored.
            foreach (var newLegend in newLegendList)
            {
                foreach (var legend in CurrentChartSetting.LegendList)
                {
                    if (legend.SeriesInfo.Equals(newLegend.SeriesInfo))
                    {
                        legend.Label = newLegend.Label;
                        legend.DataSeriesColor = newLegend.DataSeriesColor;
                        legend.Label_NotUseReplicate = newLegend.Label_NotUseReplicate;
                        legend.Label_UseReplicate = newLegend.Label_UseReplicate;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the highlight from the hit series and reports the leave. The saved colour is
        /// restored only if the series still shows the highlight colour, so a colour set meanwhile,
        /// for example by a legend update, is kept.
        /// </summary>
        private void DeselectHitSeries()
        {
            if (m_hitSeries == null)
                return;

            // A colour changed while the series was highlighted is not overwritten with the old
            // one.
            if (m_hitSeries.SeriesColor == m_highlightedColor)
                m_hitSeries.SeriesColor = m_oldHitColor;
            m_hitSeries.StrokeThickness = 1;
            m_hitSeries.IsSelected = false;
            // The leave is reported with the stored name, then the hit series is cleared.
            ViewModel.UpdateMouseOverWellIndex(false, m_mouseOverDataSeriesName);
            m_hitSeries = null;
        }

        /// <summary>
        /// Every chart setting and axis setting is replayed one by one, so the chart matches a
        /// newly assigned setting. Each call also marks the report and export images as modified.
        /// </summary>
        private void UpdateChart()
        {
            // Chart-level settings are replayed first, then the X axis, then the Y axis. Min and
            // Max reach the same case, so each axis range is applied twice, and the Y
            // IsLogarithmic replay rebuilds the series.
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

        /// <summary>
        /// Sets the Y visible range for a log axis from the log-scale helper, with the noise cutoff
        /// margin as minimum when noise cutoff is on.
        /// </summary>
        private void UpdateLogChartVisibleRange()
        {
            double targetYMin, targetYMax;
            // The helper also receives the chart, so the result can depend on the chart's current
            // state.
            MinMaxCalculationHelper.GetYAxisMinMaxForLogScale(ViewModel.DataSeriesList, CurrentChartSetting, chart, out targetYMin, out targetYMax);
            // The cutoff margin replaces only the minimum; the maximum still comes from the
            // helper.
            if (ViewModel.IsNoiseCutoffOn)
            {
                // With noise cutoff on, the log-axis minimum is the threshold lower margin. It is
                // also written back into the axis setting.
                targetYMin = CurrentChartSetting.AxisSettings[(int)Axis.YAxis].Min = NoiseCutoffHelper.GetMinThresLowerMargin(ViewModel.MultiPlateRunScreenSetModel, ViewModel.ThresholdSettings);
            }
            // The range is only applied when it is non-empty. Otherwise the previous visible range
            // is kept.
            if (targetYMax > targetYMin)
            {
                chart.YAxis.VisibleRange = new DoubleRange(targetYMin, targetYMax);
            }
        }

        /// <summary>
        /// Sets the X tick step and label format from a range. Nothing changes while the X axis is
        /// in log mode.
        /// </summary>
        private void XAxis_SetMajorDeltaAndTextFormatting(double min, double max)
        {
            // Ticks on a log axis are left to the chart.
            if (chart.XAxis.AxisMode == AxisMode.Log)
            {
                return;
            }

            // A range of 5 or less uses a fixed step of 1. Wider ranges let SciChart place up to
            // m_xAxisGridCount ticks. An empty or inverted range falls back to a step of 2 with
            // integer labels.
            if (min < max)
            {
                // Example: a range of 1 to 5 gives a width of 4, so ticks sit at every whole
                // number with auto ticks off; 1 to 40 turns auto ticks on with at most
                // m_xAxisGridCount ticks. An empty or inverted range leaves AutoTicks as it was.
                var totalRange = max - min;
                if (totalRange <= 5)
                {
                    XAxis.MajorDelta = 1;
                    XAxis.AutoTicks = false;
                }
                else
                {
                    XAxis.MaxAutoTicks = m_xAxisGridCount;
                    XAxis.AutoTicks = true;
                }
            }
            else
            {
                XAxis.MajorDelta = 2;
                XAxis.TextFormatting = "0";
            }
        }

        /// <summary>
        /// Sets the Y tick count and label format from a range. Nothing changes while the Y axis
        /// setting is logarithmic.
        /// </summary>
        private void YAxis_SetMajorDeltaAndTextFormatting(double min, double max)
        {
            if (CurrentChartSetting.AxisSettings[(int)Axis.YAxis].IsLogarithmic)
            {
                return;
            }

            if (min < max)
            {
                var totalRange = max - min;
                // Decimal places are chosen so that one grid step of about totalRange/gridCount
                // still shows a digit. For example, a range of 0.05 with 10 ticks gives
                // ceil(log10(200)) = 3, so the format is "0.000". For a range of 1000 the result
                // is negative, and CalculateTextFormat then returns "0". The value is capped at 15
                // digits.
                var decimalPlaces = (int)System.Math.Ceiling(System.Math.Log10(m_yAxisGridCount / totalRange));
                decimalPlaces = System.Math.Min(decimalPlaces, 15);
                YAxis.MaxAutoTicks = m_yAxisGridCount;
                YAxis.TextFormatting = CalculateTextFormat(decimalPlaces);
            }
            else
            {
                // An empty or inverted range gets a step of 1 and integer labels; AutoTicks keeps
                // whatever it was.
                YAxis.MajorDelta = 1;
                YAxis.TextFormatting = "0";
            }
        }

        /// <summary>
        /// Builds a .NET numeric format: "0" followed by a point and one zero per decimal place.
        /// </summary>
        private string CalculateTextFormat(int decimalPlaces)
        {
            StringBuilder sb = new StringBuilder("0");

            // Zero or negative counts give "0"; for example 3 gives "0.000".
            if (decimalPlaces > 0)
            {
                sb.Append(".");
                for (int i = 0; i < decimalPlaces; i++)
                {
                    sb.Append("0");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Detaches handlers and aggregator subscriptions, cleans the context menu, empties the
        /// template cache, clears all series and detaches chart parts. The view model receives it
        /// as DisposeAction.
        /// </summary>
        public void CleanUp()
        {
            UnsubscribeEvents();
            UnsubscribeEventAggregatorEvents();
            if (chartContextMenu != null)
            {
                chartContextMenu.CleanUp();
            }

            // The keys are copied first, because removing entries while enumerating the dictionary
            // itself would throw.
            var colorList = m_controlTemplates.Keys.ToList();
            // Each key is looked up again before removal.
            foreach (var color in colorList)
            {
                if (m_controlTemplates.ContainsKey(color))
                    m_controlTemplates.Remove(color);
            }

            // Series are cleared while the chart is still reachable; then modifier and axes are
            // detached and the field set to null.
            if (chart != null)
            {
                ClearSciChartDataSeries();
                // Setting chart to null makes later handlers that use chart throw. The events were
                // unsubscribed just above for that reason.
                chart.ChartModifier = null;
                chart.XAxis = null;
                chart.YAxis = null;
                chart = null;
            }
        }

        /// <summary>
        /// Sends the left Y-axis area behind the other chart parts after each render.
        /// </summary>
        private void FixSciChartLayout()
        {
            // The search repeats on each render until the element is found, and then uses the
            // cached element.
            if (m_leftAxis == null)
            {
                m_leftAxis = TreeHelper.FindVisualDescendantByName(this, "PART_LeftYAxisArea") as FrameworkElement;
            }
            if (m_leftAxis != null)
            {
                // This sends the left Y-axis area behind other chart parts. The element is looked
                // up once and then cached.
                if (Canvas.GetZIndex(m_leftAxis) != -1)
                    Canvas.SetZIndex(m_leftAxis, -1);
            }
        }

        /// <summary>
        /// Recalculates Y limits when the Y axis uses auto limits: fits Y to data, then takes the
        /// larger of the fitted maximum and MaxYValue plus 1% and stores it as current and default
        /// maximum; the minimum comes from the fit or the noise cutoff margin. With manual limits
        /// only the default maximum is raised.
        /// </summary>
        private void SetMaxYFromSciChart()
        {
            // Without a Y axis setting or a chart nothing is recalculated.
            if (CurrentChartSetting == null || CurrentChartSetting.AxisSettings[(int)Axis.YAxis] == null || chart == null)
                return;

            if (CurrentChartSetting.AxisSettings[(int)Axis.YAxis].IsAutoLimit)
            {
                // A log axis with data is fitted by the log-scale helper, any other case by
                // SciChart's ZoomExtentsY.
                if (CurrentChartSetting.AxisSettings[(int)Axis.YAxis].IsLogarithmic && ViewModel.DataSeriesList != null && ViewModel.DataSeriesList.Count() > 0)
                {
                    UpdateLogChartVisibleRange();
                }
                else
                {
                    chart.ZoomExtentsY();
                }
                // The fitted range is read back from the chart after the fit.
                var range = chart.YAxis.VisibleRange as DoubleRange;
                // Example: a fitted maximum of 2100 with MaxYValue 2000 keeps 2100, because it is
                // above the data maximum.
                if (range.Max > ViewModel.MaxYValue)
                {
                    CurrentChartSetting.AxisSettings[(int)Axis.YAxis].Max = range.Max;
                    m_maxY = range.Max;
                    CurrentChartSetting.DefaultYmax = range.Max;
                }
                else
                {
                    // When the data maximum is above SciChart's auto range, the Y maximum becomes
                    // MaxYValue plus 1%. For example, 2000 becomes 2020.
                    var max = ViewModel.MaxYValue + (ViewModel.MaxYValue * 0.01);
                    CurrentChartSetting.AxisSettings[(int)Axis.YAxis].Max = max;
                    m_maxY = max;
                    CurrentChartSetting.DefaultYmax = max;
                }

                // A real fitted minimum becomes the Y minimum unless noise cutoff is on.
                if (!double.IsNaN(range.Min))
                {
                    // With noise cutoff on, the minimum is the threshold lower margin, written to
                    // both the setting and the remembered minimum; the default minimum is left as
                    // it was.
                    if (ViewModel.IsNoiseCutoffOn)
                    {
                        m_minY = CurrentChartSetting.AxisSettings[(int)Axis.YAxis].Min = NoiseCutoffHelper.GetMinThresLowerMargin(ViewModel.MultiPlateRunScreenSetModel, ViewModel.ThresholdSettings);
                    }
                    else
                    {
                        CurrentChartSetting.AxisSettings[(int)Axis.YAxis].Min = range.Min;
                        m_minY = range.Min;
                        CurrentChartSetting.DefaultYmin = range.Min;
                    }
                }
                else
                {
                    // When SciChart gives a NaN minimum, 0 is used only if a manual Y maximum has
                    // been defined.
                    if (!double.IsNaN(CurrentChartSetting.DefaultManualYmax))
                    {
                        CurrentChartSetting.AxisSettings[(int)Axis.YAxis].Min = 0;
                        m_minY = 0;
                        CurrentChartSetting.DefaultYmin = 0;
                    }
                }
            }
            else
            {
                // With manual limits, the visible range and stored Y max are not touched; only the
                // default maximum is raised above the data, for example to 2020 when MaxYValue is
                // 2000.
                if (CurrentChartSetting.DefaultYmax < ViewModel.MaxYValue)
                {
                    var max = ViewModel.MaxYValue + (ViewModel.MaxYValue * 0.01);
                    CurrentChartSetting.DefaultYmax = max;
                    m_maxY = max;
                }
            }
        }
        #endregion Chart

        /// <summary>
        /// Writes one line in the form "AmpPlotView.xaml.cs - method: message" through
        /// Logger.LogToTemp.
        /// </summary>
        private void LogErrorMessage(string errorLogMessage, string errorMethodName)
        {
            Logger.LogToTemp(String.Format("AmpPlotView.xaml.cs - {0}: {1}", errorMethodName, errorLogMessage));
        }
    }}
