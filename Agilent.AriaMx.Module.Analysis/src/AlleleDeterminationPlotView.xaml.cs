/*
 * Draws the allele discrimination scatter plot. Each DataSeriesInfo from the view model becomes
 * one scatter series, and its marker shape and colour follow its allele group. Rectangle-zone
 * edits or double-clicks reassign or exclude samples and report them back through the view model.
 * When the DataContext changes, the view hands the view model callbacks for image capture, report
 * data, series updates, zoom reset and cleanup, then binds a ChartSetting whose property changes
 * are applied to the chart one name at a time. Visible-range handlers clamp user zooming to the
 * data extent and skip changes made while m_isAdjusting is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Threading;
using Abt.Controls.SciChart;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Module.Analysis.Events;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.Module.Analysis.Models;
using System.Collections;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Interaction logic for AlleleDeterminationPlotView.xaml
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class AlleleDeterminationPlotView : UserControl, ICleanable
    {
        /// <summary>
        /// Fixed size, in device-independent pixels, that the control is temporarily resized to
        /// while the plot image is captured. The legend image is measured against the same width.
        /// </summary>
        private const double CHART_OFFSCREEN_WIDTH = 800;
        private const double CHART_OFFSCREEN_HEIGHT = 500;

        /// <summary>
        /// Static dictionary for control templates
        /// </summary>
        private static Dictionary<AlleleGroup, Dictionary<System.Windows.Media.Color, System.Windows.Controls.ControlTemplate>> m_controlTemplates =
            new Dictionary<AlleleGroup, Dictionary<System.Windows.Media.Color, ControlTemplate>>();

        /// <summary>
        /// Plot View model
        /// </summary>
        private AlleleDeterminationPlotViewModel m_alleleDeterminationPlotViewModel;

        /// <summary>
        /// Data series set
        /// </summary>
        private DataSeriesSet<double, double> m_dataSeriesSet;

        /// <summary>
        /// Keep track of the data series that have been removed. 
        /// This is used to update the data series graths after zooming, scrolling, etc.
        /// </summary>
        private IList<SeriesInfo> m_removedList;

        /// <summary>
        /// Keep track of line dash
        /// </summary>
        private DoubleCollection m_strokeDashArray;

        /// <summary>
        /// True when points were excluded by rectangle-zone changes while m_removedList was empty,
        /// so the 'excluded' legend entry was added for them rather than for a double-click
        /// removal. Legend add/remove decisions check it together with m_removedList.Count.
        /// </summary>
        private bool m_hasTempRemovedPoint;

        /// <summary>
        /// Axis limits captured from the last automatic fit or ZoomExtents; NaN means nothing has
        /// been captured yet. Turning IsAutoLimit back on restores these instead of refitting.
        /// </summary>
        private double m_minX;
        private double m_maxX;
        private double m_minY;
        private double m_maxY;
        /// <summary>
        /// Set around every VisibleRange assignment this class makes, so the VisibleRangeChanged
        /// handlers return at once instead of treating the change as a user zoom.
        /// </summary>
        private bool m_isAdjusting;
        /// <summary>
        /// True after the user zooms or pans to a range that is not clamped at both ends. While
        /// set, CreateDataSeries keeps the current view instead of refitting the axes to new data.
        /// </summary>
        private bool m_isZoomed;

        /// <summary>
        /// Tokens for the four Prism subscriptions made in InitializeEventAggregator. Each
        /// subscription is made with a strong reference, so they are released explicitly in
        /// UnsubscribeEventAggregatorEvents.
        /// </summary>
        private SubscriptionToken m_unsubscribeEventAggregatorToken;
        private SubscriptionToken m_applyBackgroundColorToAllPlotsToken;
        private SubscriptionToken m_applyGridOptionsToAllPlotsToken;
        private SubscriptionToken m_synchronizePlotSettingsEventToken;

        /// <summary>
        /// Target number of major ticks per axis. It is used both as MaxAutoTicks and as the
        /// divisor that turns the data extent into a major delta and a decimal count.
        /// </summary>
        private int m_xAxisGridCount;
        private int m_yAxisGridCount;

        /// <summary>
        /// Scratch output of MinMaxCalculationHelper, shared by the X and Y computations. Each call
        /// overwrites both fields, so code must call the helper for the axis it needs immediately
        /// before reading them.
        /// </summary>
        private double m_extentMin;
        private double m_extentMax;
        /// <summary>
        /// Last accepted visible range per axis (New) and the one before it (Old). When a range
        /// change exceeds the zoom limit, the handler falls back to the Old values.
        /// </summary>
        private double m_xNewMin;
        private double m_xNewMax;
        private double m_xNewDif;
        private double m_xOldMin;
        private double m_xOldMax;
        private double m_xOldDif;
        private double m_yNewMin;
        private double m_yNewMax;
        private double m_yNewDif;
        private double m_yOldMin;
        private double m_yOldMax;
        private double m_yOldDif;

        /// <summary>
        /// Largest allowed ratio of data extent to visible width. With an extent of 14000, a
        /// visible width of 10 gives exactly 1400 and is accepted, while a width of 9 gives about
        /// 1556 and is reverted.
        /// </summary>
        private double m_xZoomLimit;
        private double m_yZoomLimit;

        /// <summary>
        /// Localized label for excluded points, read once in the constructor. It is compared
        /// against the third ':'-separated field of DataSeriesInfo.Details and against series
        /// Target values.
        /// </summary>
        private string m_alleleExcludedString;

        /// <summary>
        /// Left axis of SciChart.
        /// We need to change the z-order of it to hide the left axis area
        /// </summary>
        private FrameworkElement m_leftAxis;

        /// <summary>
        /// Plot view model
        /// </summary>
        [Import]
        public AlleleDeterminationPlotViewModel ViewModel
        {
            get
            {
                return this.m_alleleDeterminationPlotViewModel;
            }

            set
            {
                this.m_alleleDeterminationPlotViewModel = value;
            }
        }

        /// <summary>
        /// Chart setting of the view model
        /// </summary>
        public ChartSetting CurrentChartSetting
        {
            // The setting is stored on the view model; the view keeps no copy of its own.
            get
            {
                return this.m_alleleDeterminationPlotViewModel.VMCurrentChartSetting;
            }

            // Moves the PropertyChanged hooks from the old setting and its two axis settings to
            // the new one, pushes every setting to the chart through UpdateChart, and hands the
            // setting to the context menu. UpdateChart runs before the new hooks are attached, so
            // the writes it makes into the setting reach none of this view's handlers.
            private set
            {
                if (this.m_alleleDeterminationPlotViewModel.VMCurrentChartSetting != null)
                {
                    this.m_alleleDeterminationPlotViewModel.VMCurrentChartSetting.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(ChartSetting_PropertyChanged);
                    if (this.m_alleleDeterminationPlotViewModel.VMCurrentChartSetting.AxisSettings[0] != null)
                    {
                        this.m_alleleDeterminationPlotViewModel.VMCurrentChartSetting.AxisSettings[0].PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(ChartSetting_AxisSetting0_PropertyChanged);
                    }

                    if (this.m_alleleDeterminationPlotViewModel.VMCurrentChartSetting.AxisSettings[1] != null)
                    {
                        this.m_alleleDeterminationPlotViewModel.VMCurrentChartSetting.AxisSettings[1].PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(ChartSetting_AxisSetting1_PropertyChanged);
                    }
                }

                this.m_alleleDeterminationPlotViewModel.VMCurrentChartSetting = value;
                this.UpdateChart();

                if (value != null)
                {
                    value.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ChartSetting_PropertyChanged);
                }

                if (value.AxisSettings[0] != null)
                {
                    value.AxisSettings[0].PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ChartSetting_AxisSetting0_PropertyChanged);
                }

                if (value.AxisSettings[1] != null)
                {
                    value.AxisSettings[1].PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ChartSetting_AxisSetting1_PropertyChanged);
                }

                // When legends exist, IsValueAdjusted is raised for the duration so UpdateLegend
                // actually pushes legend colours and labels into the view model and rebuilds the
                // series. Each legend's Target must parse as an AlleleGroup name or Enum.Parse
                // throws. The flag is cleared afterwards, so later UpdateLegend calls do nothing
                // unless something else sets it.
                if (this.m_alleleDeterminationPlotViewModel.LegendList != null)
                {
                    this.CurrentChartSetting.IsValueAdjusted = true;
                    this.UpdateLegend();
                    foreach (LegendListInfo legend in value.LegendList)
                    {
                        if (legend != null)
                        {
                            this.ViewModel.UpdateAlleleGroupColor((AlleleGroup)Enum.Parse(typeof(AlleleGroup), legend.SeriesInfo.Target), legend.DataSeriesColor);
                        }
                    }

                    this.CurrentChartSetting.IsValueAdjusted = false;
                }

                // The context menu receives the same setting, whether genotype calls are manual,
                // its placement target and the plate index of this plot.
                this.chartContextMenu.CurrentChartSetting = this.CurrentChartSetting;
                this.chartContextMenu.IsManualGenotypeCall = this.ViewModel.GenotypeCall == GenotypeCall.Manual;
                this.chartContextMenu.PlacementTarget = this;
                this.chartContextMenu.PlateIndex = this.ViewModel.PlateIndex;
            }
        }

        /////////////////////
        /// Constructor   ///
        /////////////////////
        /// <summary>
        /// Initialize a new instance of <see cref="AlleleDeterminationPlotView"/> class.
        /// </summary>
        public AlleleDeterminationPlotView()
        {
            // Series the user excluded by double-click, matched by SeriesInfo. Such series are
            // skipped by zone updates and redrawn with the cross marker whenever the series are
            // rebuilt.
            this.m_removedList = new List<SeriesInfo>();

            this.m_strokeDashArray = new DoubleCollection();

            // NaN marks the fitted axis limits as not yet captured; CreateDataSeries fills them on
            // its first run.
            this.m_minX = double.NaN;
            this.m_maxX = double.NaN;
            this.m_minY = double.NaN;
            this.m_maxY = double.NaN;

            this.m_xAxisGridCount = 10;
            this.m_yAxisGridCount = 10;
            // Zooming in is limited to 1400 times the data extent on each axis; the
            // VisibleRangeChanged handlers enforce it.
            this.m_xZoomLimit = 1400.0;
            this.m_yZoomLimit = 1400.0;

	        // Read once here and reused by every comparison that detects excluded points, so
	        // labels written elsewhere must use this exact text.
	        m_alleleExcludedString = LocalizationManager.GetLocalizedString("AlleleExcluded");

            // InitializeComponent creates chart, so it has to run before InitializeGraphSettings
            // touches it.
            InitializeComponent();

            this.InitializeGraphSettings();

            // Dash pattern of 5 on and 2 off, in line-thickness units as WPF StrokeDashArray
            // defines them, used for dashed grid lines.
            this.m_strokeDashArray.Add(5);
            this.m_strokeDashArray.Add(2);

            this.DataContextChanged += new DependencyPropertyChangedEventHandler(AlleleDeterminationPlotView_DataContextChanged);
            // A double-click toggles exclusion of the first series hit under the mouse. A click on
            // empty plot area, or on a chart with no series, opens the graph properties dialog
            // instead.
            this.MouseDoubleClick += (s, e) =>
            {
                if (chart.RenderableSeries.Count > 0)
                {
                    bool isSelected = false;
                    foreach (IRenderableSeries series in chart.RenderableSeries)
                    {
                        if (series.DataSeries == null)
                        {
                            continue;
                        }

                        if (series.DataSeries.HasValues && series != null)
                        {
                            // Get mouse position relative to the GridLinesPanel, only take the GridLinesPanel itself
                            Point pos = e.GetPosition(chart.GridLinesPanel as IInputElement);

                            // Perform a hit test to see if a series is hit at the current mouse position
                            HitTestInfo result = series.HitTest(pos, false);
                            // Only the first hit series is handled; break keeps an overlapping
                            // point from being toggled by the same click.
                            if (result.IsHit)
                            {
                                isSelected = true;
                                // Process data series
                                AddRemoveDataSeries(series);
                                break;
                            }
                        }
                    }

                    if (!isSelected)
                    {
                        // Open Graph Properties dialog
                        ShowGraphPropertiesDialog();
                    }
                }
                else
                {
                    // Open Graph Properties dialog
                    ShowGraphPropertiesDialog();
                }
            };
        }

        /// <summary>
        /// Handler for data context changed
        /// </summary>
        private void AlleleDeterminationPlotView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A new data context starts from scratch: captured axis limits are forgotten and the
            // zoom state is dropped, so the first CreateDataSeries refits the axes.
            this.m_minX = double.NaN;
            this.m_maxX = double.NaN;
            this.m_minY = double.NaN;
            this.m_maxY = double.NaN;
            this.m_isAdjusting = false;
            this.m_isZoomed = false;

            // Only a view model of the expected type is wired up; any other DataContext leaves the
            // current view model and its hooks in place.
            AlleleDeterminationPlotViewModel viewModel = this.DataContext as AlleleDeterminationPlotViewModel;
            if (viewModel != null)
            {
                // The exclusion list belongs to the previous data, so it is emptied before the new
                // view model is attached.
                this.m_removedList.Clear();
                this.m_hasTempRemovedPoint = false;
                ViewModel = viewModel;
                this.ViewModel.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ViewModel_PropertyChanged);
                // The view model calls back into the view through these delegates for cleanup,
                // image capture, report data, zone-driven series updates, zoom reset and error
                // display. UnsubscribeEvents sets them back to null.
                this.ViewModel.DisposeAction = this.CleanUp;
                this.ViewModel.SendImage = this.SendImage;
                this.ViewModel.GetPlotsReportData = this.GetPlotsReportData;
                this.ViewModel.UpdateDataSeriesAction = this.UpdateDataSeries;
                this.ViewModel.UpdateAllSeriesAction = this.UpdateAllSeries;
                this.ViewModel.ResetZoomAction = this.ResetZoom;
                this.ViewModel.ShowErrorMessageAction = this.ShowErrorMessageBox;
                // Refresh runs first. Initialize then binds the chart setting, which applies the
                // whole setting to the chart, and the Prism subscriptions are made last.
                this.ViewModel.Refresh();

                this.Initialize();
                this.InitializeEventAggregator();
            }
        }

        /// <summary>
        /// Property changed handler for CurrentChartSetting
        /// </summary>
        private void ChartSetting_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Every ChartSetting property change, including those made by the properties dialog or
            // the event-aggregator handlers, is routed through here by name.
            this.ApplyChartSetting(e.PropertyName);
        }

        /// <summary>
        /// Property changed handler for CurrentChartSetting.AxisSettings[0]
        /// </summary>
        private void ChartSetting_AxisSetting0_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.ApplyChartAxis0Setting(e.PropertyName);
        }

        /// <summary>
        /// Property changed handler for CurrentChartSetting.AxisSettings[1]
        /// </summary>
        private void ChartSetting_AxisSetting1_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.ApplyChartAxis1Setting(e.PropertyName);
        }

        /// <summary>
        /// Handler for view model's property changes
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // This is due to Data and Chart update in async thread.
            if (!chart.Dispatcher.CheckAccess())
            {
                // Invoke is synchronous, so a background caller waits until the chart has been
                // updated on the UI thread.
                chart.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    this.UpdateChartProperty(e.PropertyName);
                }));
            }
            else
            {
                this.UpdateChartProperty(e.PropertyName);
            }
        }

        /// <summary>
        /// Disable customModifier when mouse is out of the chart area
        /// </summary>
        private void Chart_MouseLeave(object sender, MouseEventArgs e)
        {
            using (this.chart.SuspendUpdates())
            {
                // customModifier is enabled only while the mouse is over the chart. The
                // VisibleRangeChanged handlers ignore changes while it is disabled, so only
                // user-driven pans and zooms are clamped.
                this.customModifier.IsEnabled = false;
            }
        }

        /// <summary>
        /// Enable customModifier when mouse is in the chart area
        /// </summary>
        private void Chart_MouseEnter(object sender, MouseEventArgs e)
        {
            using (this.chart.SuspendUpdates())
            {
                this.customModifier.IsEnabled = true;
            }
        }

        /// <summary>
        /// Handler for when the rectangle zone that triggers this event is moved or is resized
        /// </summary>
        private void RectangleZoneModifier_RectangleZoneDataPropertyChanged(object sender, RectangleZoneDataPropertyChangedEventArgs e)
        {
            // Reclassifies every series not excluded by double-click after a zone is moved or
            // resized, then updates the 'excluded' legend entry and notifies listeners. Details
            // must hold three ':'-separated fields, the last being the group name.
            if (chart.RenderableSeries.Count > 0)
            {
                // Caches the parsed AlleleGroup per Target string, so Enum.Parse runs once per
                // distinct group in this pass.
                Dictionary<string, AlleleGroup> symbols = new Dictionary<string, AlleleGroup>();
                RectangleZoneData rectData = e.RectangleZoneData;
                string rectGroupName = rectData.AlleleGroup.ToString();

                // The new zone bounds are passed to the view model before any series is
                // reclassified against them.
                this.ViewModel.UpdateRectangleZone(rectData);

                foreach (XyScatterRenderableSeries data in chart.RenderableSeries)
                {                    
                    DataSeriesInfo dataSeries = (DataSeriesInfo)data.Tag;
                    // Points excluded by double-click stay excluded whatever happens to the zones.
                    if (this.m_removedList.Contains(dataSeries.SeriesInfo))
                    {
                        continue;
                    }

                    string[] detailsForLabel = dataSeries.Details.Split(':');
                    string key = dataSeries.SeriesInfo.Target;

                    if (!symbols.ContainsKey(key))
                    {
                        symbols.Add(key, (AlleleGroup)Enum.Parse(typeof(AlleleGroup), key));
                    }

                    // Group name the series carries before this move. It is compared with the
                    // zone's name to tell whether the series belonged to this zone.
                    string alleleGroupName = this.ViewModel.GetAlleleGroupName(symbols[key]);

                    using (chart.SuspendUpdates())
                    {
                        // Check if it is in range
                        if (this.CheckInRange(dataSeries, rectData))
                        {
                            // Inside the moved zone: the series takes that zone's marker, label
                            // and Target, and the model records it as included.
                            this.GetShapeForDataSeries(rectData.AlleleGroup, data);
                            alleleGroupName = this.ViewModel.GetAlleleGroupName(rectData.AlleleGroup);
                            dataSeries.Details = string.Format("{0}:{1}:{2}", detailsForLabel[0], detailsForLabel[1], alleleGroupName);
                            dataSeries.SeriesInfo.Target = rectGroupName;

                            this.ViewModel.UpdateAlleleGroupInModel(dataSeries, true);
                        }
                        else
                        {
                            // Check if it is in other rects
                            if (alleleGroupName == rectData.Name)
                            {
                                // The series belonged to this zone but is now outside it, so it
                                // becomes excluded. The loop below may still move it into another
                                // zone.
                                this.GetShapeForDataSeries(AlleleGroup.AlleleExcluded, data);
                                this.SetRemovedDataSeriesDetails(dataSeries);
                                alleleGroupName = m_alleleExcludedString;

                                this.ViewModel.UpdateAlleleGroupInModel(dataSeries, false);
                            }

                            foreach (RectangleZoneData data1 in this.ViewModel.RectangleZones)
                            {
                                // Only series that are currently excluded are offered to the other
                                // zones, and the first zone containing them wins. For example, a
                                // point dragged out of zone A that lies inside zone B becomes B,
                                // while a point already assigned to another group is left alone.
                                if (data1.AlleleGroup != rectData.AlleleGroup && alleleGroupName == m_alleleExcludedString)
                                {
                                    if (this.CheckInRange(dataSeries, data1))
                                    {
                                        this.GetShapeForDataSeries(data1.AlleleGroup, data);
                                        alleleGroupName = this.ViewModel.GetAlleleGroupName(data1.AlleleGroup);
                                        dataSeries.Details = string.Format("{0}:{1}:{2}", detailsForLabel[0], detailsForLabel[1], alleleGroupName);
                                        dataSeries.SeriesInfo.Target = data1.AlleleGroup.ToString();

                                        this.ViewModel.UpdateAlleleGroupInModel(dataSeries, true);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // Decides whether the 'excluded' legend entry must appear for zone-driven
                // exclusions; Trim is needed because some writers put a space after the last ':'.
                // When m_removedList is non-empty, a double-click removal already added the entry,
                // so neither branch changes it.
                this.m_hasTempRemovedPoint = false;
                foreach (XyScatterRenderableSeries dataSeries in chart.RenderableSeries)
                {                    
                    string label = ((DataSeriesInfo)dataSeries.Tag).Details.Split(':')[2].Trim();
                    if (label == m_alleleExcludedString && m_removedList.Count == 0)
                    {
                        this.ViewModel.AddLegend();
                        this.m_hasTempRemovedPoint = true;
                        break;
                    }
                }

                if (!this.m_hasTempRemovedPoint && this.m_removedList.Count == 0)
                {
                    this.ViewModel.RemoveLegendList();
                }
            }

            // Any zone edit switches the plot to manual genotype calls. Then SetExcludedDataPoint
            // is published for this plate and the plot image is marked stale, even when the chart
            // has no series.
            this.ViewModel.IsManualGenotypeCalls = true;

            if (this.ViewModel.EventAggregator != null)
            {
                this.ViewModel.EventAggregator.GetEvent<AlleleDiscriminationChangedEvent>().Publish(new KeyValuePair<string, Tuple<int, AlleleDiscriminationSettingsProperty>>(ViewModel.Key, Tuple.Create<int, AlleleDiscriminationSettingsProperty>(ViewModel.PlateIndex, AlleleDiscriminationSettingsProperty.SetExcludedDataPoint)));
            }

            PublishPlotImageModifiedEvent();
        }

        /// <summary>
        /// Handler for user control size change
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.CheckLegendSize();
        }

        /// <summary>
        /// Handler for x axis visible range changed
        /// </summary>
        private void XAxis_VisibleRangeChanged(object sender, VisibleRangeChangedEventArgs e)
        {
            // Ignores changes this class makes itself (m_isAdjusting) and changes made while the
            // mouse is outside the chart.
            if (this.m_isAdjusting || !this.customModifier.IsEnabled)
            {
                return;
            }
			
            bool minFlag = true;
            bool maxFlag = true;

            // Recomputes the X data extent into m_extentMin and m_extentMax; the requested range
            // is clamped to it below.
            MinMaxCalculationHelper.GetXAxisMinMax(this.ViewModel.DataSeriesList,
                                                    this.CurrentChartSetting,
                                                    out this.m_extentMin,
                                                    out this.m_extentMax,
                                                    true);
            // The last accepted range moves into Old before the requested range is recorded, so a
            // rejected zoom can be rolled back one step.
            this.m_xOldMin = this.m_xNewMin;
            this.m_xOldMax = this.m_xNewMax;
            this.m_xOldDif = this.m_xNewDif;
            this.m_xNewMin = (double)e.NewVisibleRange.Min;
            this.m_xNewMax = (double)e.NewVisibleRange.Max;
            this.m_xNewDif = this.m_xNewMax - this.m_xNewMin;

            // Zoom-limit check. With an extent of 0..14000 and a requested width of 9, the ratio
            // is about 1556, which exceeds 1400, so the previous range is restored and written
            // back to the axis.
            if ((this.m_extentMax - this.m_extentMin) / this.m_xNewDif > this.m_xZoomLimit)
            {
                this.m_xNewMin = this.m_xOldMin;
                this.m_xNewMax = this.m_xOldMax;
                this.m_xNewDif = this.m_xNewMax - this.m_xNewMin;

                this.m_isAdjusting = true;
                this.XAxis.VisibleRange = new DoubleRange(this.m_xNewMin, this.m_xNewMax);
                this.m_isAdjusting = false;
            }

            // Each end is clamped to the data extent, and a flag records which ends were clamped.
            // For example, with an extent of 0..100, a request of -5..40 becomes 0..40 with only
            // minFlag cleared.
            if (this.m_xNewMin < this.m_extentMin)
            {
                this.m_xNewMin = this.m_extentMin;
                minFlag = false;
            }

            if (this.m_xNewMax > this.m_extentMax)
            {
                this.m_xNewMax = this.m_extentMax;
                maxFlag = false;
            }

            // The clamped range is written back under m_isAdjusting, so the resulting
            // VisibleRangeChanged does not re-enter this handler. Tick spacing is then retuned to
            // the visible span.
            this.m_isAdjusting = true;
            this.XAxis.VisibleRange = new DoubleRange(this.m_xNewMin, this.m_xNewMax);
            this.m_isAdjusting = false;
            this.XAxis_SetMajorDeltaAndTextFormatting(this.m_xNewMin, this.m_xNewMax);

            // A range clamped at both ends shows the whole extent and does not count as zoomed;
            // one free end does count as zoomed.
            this.m_isZoomed = true;

            if (!minFlag && !maxFlag)
            {
                this.m_isZoomed = false;
            }

            PublishPlotImageModifiedEvent();
        }

        /// <summary>
        /// Handler for y axis visible range changed
        /// </summary>
        private void YAxis_VisibleRangeChanged(object sender, VisibleRangeChangedEventArgs e)
        {
            // Same clamping and zoom-limit logic as the X handler, applied to the Y axis with its
            // own history fields and m_yZoomLimit.
            if (this.m_isAdjusting || !this.customModifier.IsEnabled)
            {
                return;
            }

            bool minFlag = true;
            bool maxFlag = true;

            MinMaxCalculationHelper.GetYAxisMinMax(this.ViewModel.DataSeriesList,
                                                    this.CurrentChartSetting,
                                                    out this.m_extentMin,
                                                    out this.m_extentMax);

            this.m_yOldMin = this.m_yNewMin;
            this.m_yOldMax = this.m_yNewMax;       
            this.m_yOldDif = this.m_yNewDif;
            this.m_yNewMin = (double)e.NewVisibleRange.Min;
            this.m_yNewMax = (double)e.NewVisibleRange.Max;
            this.m_yNewDif = this.m_yNewMax - this.m_yNewMin;

            if ((this.m_extentMax - this.m_extentMin) / this.m_yNewDif > this.m_yZoomLimit)
            {
                this.m_yNewMin = this.m_yOldMin;
                this.m_yNewMax = this.m_yOldMax;      
                this.m_yNewDif = this.m_yNewMax - this.m_yNewMin;

                this.m_isAdjusting = true;
                this.YAxis.VisibleRange = new DoubleRange(this.m_yNewMin, this.m_yNewMax);
                this.m_isAdjusting = false;
            }

            if (this.m_yNewMin < this.m_extentMin)
            {
                this.m_yNewMin = this.m_extentMin;
                minFlag = false;
            }

            if (this.m_yNewMax > this.m_extentMax)
            {
                this.m_yNewMax = this.m_extentMax;
                maxFlag = false;
            }

            this.m_isAdjusting = true;
            this.YAxis.VisibleRange = new DoubleRange(this.m_yNewMin, this.m_yNewMax);
            this.m_isAdjusting = false;
            this.YAxis_SetMajorDeltaAndTextFormatting(this.m_yNewMin, this.m_yNewMax);

            this.m_isZoomed = true;

            if (!minFlag && !maxFlag)
            {
                this.m_isZoomed = false;
            }

            PublishPlotImageModifiedEvent();
        }

        /// <summary>
        /// Handler for SciChart's Rendered event
        /// </summary>
        private void Chart_Rendered(object sender, EventArgs e)
        {
            // Runs on every render. FixSciChartLayout looks up the left axis area only once and
            // changes its z-index only when it is not already -1.
            this.FixSciChartLayout();
        }

        /// <summary>
        /// Handler for AlleleDeterminationView's ContextMenuOpening event
        /// </summary>
        private void AlleleDeterminationView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // The menu's allele groups and call mode are refreshed just before it opens, since
            // both can change after the setting was bound.
            this.chartContextMenu.AlleleGroupList = this.ViewModel.LegendList;
            this.chartContextMenu.GenotypeCall = this.ViewModel.GenotypeCall;
        }

        #region Utilities

        /// <summary>
        /// Update SciChart's properties per property name
        /// </summary>
        /// <param name="PropertyName">property name</param>
        public void UpdateChartProperty(string propertyName)
        {
            // Only the data list and the X label format change the chart here; every other
            // property name still marks the image stale below.
            switch (propertyName)
            {
                case "DataSeriesList":
                    this.RefreshDataSeries();
                    break;
                case "XAxisMajorValueFormat":
                    if (this.chart != null)
                    {
                        this.chart.XAxis.TextFormatting = this.ViewModel.XAxisMajorValueFormat;
                    }
                    break;
                default:
                    break;
            }

            // PublishPlotImageModifiedEvent sets IsModified_Report and IsModified_Export, which
            // can come back here as property changes. Excluding those two names keeps this from
            // marking the image stale again in a loop.
            if (propertyName != "IsModified_Report" && propertyName != "IsModified_Export")
            {
                this.PublishPlotImageModifiedEvent();
            }
        }

        /// <summary>
        /// Publish PlotImageModifiedEvent
        /// </summary>
        private void PublishPlotImageModifiedEvent()
        {
            // Sets the two view-model flags that mark the plot image as out of date for report and
            // export; no event is raised from this method itself.
            this.ViewModel.IsModified_Report = true;
            this.ViewModel.IsModified_Export = true;
        }

        /// <summary>
        /// This method initializes CurrentChartSetting
        /// </summary>
        /// <param name="chartKey">chart key</param>
        /// <param name="analysisMode">analysis mode</param>
        /// <param name="AnalysisScreenModel">analysis screen model</param>
        /// <param name="plateIndex">plate index</param>
        /// <param name="targetName">target name</param>
        internal void InitializeChartSetting(ChartSettingKey chartKey, AnalysisMode analysisMode, AnalysisScreenModel analysisScreenModel, int plateIndex, string targetName)
        {
            // Picks the setting instance by scope: per plate index in Experiment mode, per target
            // name in Target mode, and by key alone otherwise. Assigning CurrentChartSetting runs
            // its setter, which applies the whole setting to the chart. Nothing happens when
            // analysisScreenModel is null.
            if (analysisScreenModel != null)
            {
                switch (analysisMode)
                {
                    case AnalysisMode.Experiment:
                        this.CurrentChartSetting = analysisScreenModel.ChartSettings[chartKey, plateIndex];
                        break;
                    case AnalysisMode.Target:
                        this.CurrentChartSetting = analysisScreenModel.ChartSettings[chartKey, targetName];
                        break;
                    case AnalysisMode.Consolidated:
                        this.CurrentChartSetting = analysisScreenModel.ChartSettings[chartKey];
                        break;
                    default:
                        this.CurrentChartSetting = analysisScreenModel.ChartSettings[chartKey];
                        break;
                }
            }
        }

        /// <summary>
        /// This method initializes graph settings
        /// </summary>
        private void InitializeGraphSettings()
        {
            // The chart draws the series held in this set, which is emptied and refilled on every
            // rebuild. Auto ranging is off, so the axes move only where this class sets
            // VisibleRange.
            this.m_dataSeriesSet = new DataSeriesSet<double, double>();
            this.chart.DataSet = m_dataSeriesSet;

            this.chart.XAxis.AutoRange = false;
            this.chart.YAxis.AutoRange = false;
        }

        /// <summary>
        /// Refresh data series 
        /// </summary>
        private void RefreshDataSeries()
        {
            // Rebuilding drops the temporary exclusion flag, and CreateDataSeries reassigns
            // markers from each series' Target. Updates are suspended and m_isAdjusting is set, so
            // intermediate ranges do not trigger zoom clamping.
            this.m_hasTempRemovedPoint = false;
            using (this.chart.SuspendUpdates())
            {
                this.m_isAdjusting = true;
                this.ClearDataSeries();
                this.CreateDataSeries();
                this.CheckLegendSize();
                this.m_isAdjusting = false;
            }
        }

        /// <summary>
        /// Clear the data series
        /// </summary>
        private void ClearDataSeries()
        {
            if (this.chart != null && this.chart.RenderableSeries != null && this.ViewModel.DataSeriesList != null)
            {
                // Removal iterates a copy because RenderableSeries is modified inside the loop.
                List<IRenderableSeries> seriesToRemove = this.chart.RenderableSeries.ToList();
                foreach (IRenderableSeries series in seriesToRemove)
                {
                    if (series != null)
                    {
                        if (series.DataSeries != null)
                        {
                            DataSeries<Double, Double> removeSeries = series.DataSeries as DataSeries<Double, Double>;
                            if (this.m_dataSeriesSet.Contains(removeSeries))
                            {
                                this.m_dataSeriesSet.Remove(removeSeries);
                            }
                        }

                        this.chart.RenderableSeries.Remove(series);
                    }
                }

                // Before clearing, a linear Y axis is set to the data range plus 10% of the span
                // on each side. Values 2..12 give a buffer of 1 and a range of 1..13; if all
                // values equal 5, the buffer is 2% of 5, giving 4.9..5.1. Only series with values
                // take part, so Min and Max never see an empty sequence.
                if (this.ViewModel.DataSeriesList.Any(series => series.Values.Count > 0) && this.YAxis.AxisMode != AxisMode.Logarithmic)
                {
                    double YBuffer;
                    double minValueY = this.ViewModel.DataSeriesList.Where(series => series.Values.Count > 0).Min(series => series.Values.Min());
                    double maxValueY = this.ViewModel.DataSeriesList.Where(series => series.Values.Count > 0).Max(series => series.Values.Max());

                    if (minValueY != maxValueY)
                    {
                        YBuffer = System.Math.Abs((maxValueY - minValueY) * 0.1);
                    }
                    else
                    {
                        YBuffer = System.Math.Abs(minValueY * 0.02);
                    }

                    this.chart.YAxis.VisibleRange = new DoubleRange(minValueY - YBuffer, maxValueY + YBuffer);
                }

                // Clears anything the per-series removal loop left behind.
                if (this.chart.RenderableSeries.Count > 0)
                {
                    this.chart.RenderableSeries.Clear();
                }
            }

            // The set is emptied even when the view model has no list.
            if (this.m_dataSeriesSet.Count > 0)
            {
                this.m_dataSeriesSet.Clear();
            }
        }

        /// <summary>
        /// Create data series
        /// </summary>
        private void CreateDataSeries()
        {           

            // Nothing is built when the view model has no series.
            if (this.ViewModel.DataSeriesList == null || this.ViewModel.DataSeriesList.Count == 0)
            {
                return;
            }

            int size = this.ViewModel.DataSeriesList.Count;
            if (size == 0)
            {
                return;
            }

            // Builds one data series and one scatter series per DataSeriesInfo, in list order, so
            // index i in both arrays refers to the same sample.
            IDataSeries<double, double>[] dataSeries = new IDataSeries<double, double>[size];
            XyScatterRenderableSeries[] renderableSeries = new XyScatterRenderableSeries[size];
            for (int i = 0; i < size; i++)
            {
                dataSeries[i] = new XyDataSeries<double, double>();

                if (this.ViewModel.DataSeriesList[i].Values.Count > 0)
                {
                    // A logarithmic Y axis cannot show zero or negative values, so those are
                    // replaced by NaN before appending; X values are kept as they are.
                    if (this.CurrentChartSetting != null && this.CurrentChartSetting.AxisSettings[1].IsLogarithmic)
                    {
                        dataSeries[i].Append(this.ViewModel.DataSeriesList[i].XValues,
                                                  this.ViewModel.DataSeriesList[i].Values.Select(y => y <= 0.0 ? double.NaN : y));
                    }
                    else
                    {
                        dataSeries[i].Append(this.ViewModel.DataSeriesList[i].XValues,
                                              this.ViewModel.DataSeriesList[i].Values);
                    }
                }
                else
                {
                    // A series with no Y values still gets a single point at (1, 1), so every
                    // entry has a drawn series with its own marker and Tag.
                    dataSeries[i].Append(1, new double[] { 1.0 });
                }

                // SeriesName carries the model's SeriesIndex, not the position in this list.
                dataSeries[i].SeriesName = this.ViewModel.DataSeriesList[i].SeriesIndex.ToString();

                XyScatterRenderableSeries rs = new XyScatterRenderableSeries();
                // Tag links the drawn series back to its DataSeriesInfo; hit testing, zone updates
                // and exclusions all read it from there.
                rs.Tag = this.ViewModel.DataSeriesList[i];
                // The series colour is transparent so only the point markers show; their colour
                // comes from BorderBrush in GetShapeForDataSeries.
                rs.SeriesColor = Colors.Transparent;
                XyScatterRenderableSeries xySeries = rs;

                // Marker symbol per allel group
                if (m_removedList.Contains(this.ViewModel.DataSeriesList[i].SeriesInfo))
                {
                    // Double-click exclusions survive a rebuild: the label is reset to the
                    // excluded text and the cross marker is used.
                    this.SetRemovedDataSeriesDetails(this.ViewModel.DataSeriesList[i]);
                    this.GetShapeForDataSeries(AlleleGroup.AlleleExcluded, xySeries);
                }
                else
                {
                    // A Target already equal to the excluded label gets the cross marker; any
                    // other Target must parse as an AlleleGroup name.
                    if (this.ViewModel.DataSeriesList[i].SeriesInfo.Target == m_alleleExcludedString)
                    {
                        GetShapeForDataSeries(AlleleGroup.AlleleExcluded, xySeries);
                    }
                    else
                    {
                        string alleleGroup = this.ViewModel.DataSeriesList[i].SeriesInfo.Target;
                        GetShapeForDataSeries(alleleGroup, xySeries);
                    }
                }
                renderableSeries[i] = xySeries;
            }

            // The collection is replaced rather than edited: first null, then a new collection
            // holding all scatter series. The matching data series are then added to the set in
            // the same order.
            this.chart.RenderableSeries = null;
            this.chart.RenderableSeries = new System.Collections.ObjectModel.ObservableCollection<IRenderableSeries>(renderableSeries);
            this.m_dataSeriesSet.AddRange(dataSeries);

            if (this.CurrentChartSetting != null)
            {
                // For a logarithmic Y axis the user has not zoomed, the range comes from the
                // smallest and largest positive values; for example, -1, 0, 3, 50 and 7 give
                // 3..50. With manual limits, a non-positive Min is replaced by the data minimum, a
                // non-positive Max by the whole data range, and valid manual limits are left
                // alone.
                if (this.CurrentChartSetting.AxisSettings[1].IsLogarithmic && !this.m_isZoomed)
                {
                    double min, max;
                    min = 0;
                    max = 0;
                    foreach (DataSeriesInfo dataSeries_i in this.ViewModel.DataSeriesList)
                    {
                        foreach (double y_value in dataSeries_i.Values)
                        {
                            double y = y_value;
                            if (y <= 0.0)
                            {
                                continue;
                            }

                            // min and max start at 0, which doubles as "not set yet", so the first
                            // positive value initialises both.
                            if (min > y || min == 0.0)
                            {
                                if (y > 0.0)
                                {
                                    min = y;
                                }
                            }

                            if (max < y || max == 0.0)
                            {
                                max = y;
                            }
                        }
                    }

                    if (this.CurrentChartSetting.AxisSettings[1].IsAutoLimit)
                    {
                        this.chart.YAxis.VisibleRange = new DoubleRange(min, max);
                    }
                    else
                    {
                        if (this.CurrentChartSetting.AxisSettings[1].Min <= 0)
                        {                            
                            this.chart.YAxis.VisibleRange = new DoubleRange(min, this.CurrentChartSetting.AxisSettings[1].Max);
                        }
                        else if (this.CurrentChartSetting.AxisSettings[1].Max <= 0)
                        {
                            this.chart.YAxis.VisibleRange = new DoubleRange(min, max);
                        }
                    }
                }

                // On every rebuild, the Y axis mode follows the setting's logarithmic flag.
                this.chart.YAxis.AxisMode = this.CurrentChartSetting.AxisSettings[1].IsLogarithmic == true ? AxisMode.Logarithmic : AxisMode.Linear;
            }

            // With a single series, the Y axis is left to auto-range.
            if (size == 1)
            {
                this.chart.YAxis.AutoRange = true;
            }

            // A pending zoom reset fits both axes to the data, captures the fitted limits and
            // writes them into the setting with IsAutoLimit on. The flag is cleared, so the reset
            // applies to one rebuild only.
            if (this.ViewModel.IsResetZoom)
            {
                this.chart.ZoomExtents();
                this.ViewModel.IsResetZoom = false;
                this.m_minX = ((DoubleRange)this.chart.XAxis.VisibleRange).Min;
                this.m_maxX = ((DoubleRange)this.chart.XAxis.VisibleRange).Max;
                this.m_minY = ((DoubleRange)this.chart.YAxis.VisibleRange).Min;
                this.m_maxY = ((DoubleRange)this.chart.YAxis.VisibleRange).Max;

                if (this.CurrentChartSetting != null)
                {
                    this.CurrentChartSetting.AxisSettings[0].IsAutoLimit = true;
                    this.CurrentChartSetting.AxisSettings[0].Min = this.m_minX;
                    this.CurrentChartSetting.AxisSettings[0].Max = this.m_maxX;
                    this.CurrentChartSetting.AxisSettings[1].IsAutoLimit = true;
                    this.CurrentChartSetting.AxisSettings[1].Min = this.m_minY;
                    this.CurrentChartSetting.AxisSettings[1].Max = this.m_maxY;
                }
            }
            else if (!this.m_isZoomed)
            {
                if (this.CurrentChartSetting != null)
                {
                    // Automatic X limits use the data range plus 10% on each side. When all values
                    // are equal, the buffer is 2% of the value, and a value of 0 falls back to
                    // 0.2. For example, X of 20..40 gives 18..42, and all X equal to 0 gives
                    // -0.2..0.2. Series without X values count as 1.0 through DefaultIfEmpty.
                    if (this.CurrentChartSetting.AxisSettings[0].IsAutoLimit)
                    {
                        double XBuffer;
                        double minValueX = this.ViewModel.DataSeriesList.Min(series => series.XValues.DefaultIfEmpty(1.0).Min());
                        double maxValueX = this.ViewModel.DataSeriesList.Max(series => series.XValues.DefaultIfEmpty(1.0).Max());

                        if (minValueX != maxValueX)
                        {
                            XBuffer = System.Math.Abs((maxValueX - minValueX) * 0.1);
                        }
                        else
                        {
                            XBuffer = System.Math.Abs(maxValueX * 0.02);
                            if (minValueX == maxValueX && XBuffer == 0)
                            {
                                XBuffer = 0.2;
                            }                            
                        }
                        
                        // The fitted range goes to the setting, the axis and the captured limits
                        // together, so turning IsAutoLimit back on later restores this same range.
                        this.CurrentChartSetting.AxisSettings[0].Min = minValueX - XBuffer;
                        this.CurrentChartSetting.AxisSettings[0].Max = maxValueX + XBuffer;
                        this.chart.XAxis.VisibleRange = new DoubleRange(minValueX - XBuffer, maxValueX + XBuffer);
                        this.m_minX = minValueX - XBuffer;
                        this.m_maxX = maxValueX + XBuffer;

                    }
                    
                    if (this.CurrentChartSetting.AxisSettings[1].IsAutoLimit)
                    {
                        // Automatic linear Y limits come from the chart's own fit; the logarithmic
                        // case was handled above.
                        if (!this.CurrentChartSetting.AxisSettings[1].IsLogarithmic)
                        {
                            this.chart.ZoomExtentsY();
                            DoubleRange range = this.chart.YAxis.VisibleRange as DoubleRange;
                            this.CurrentChartSetting.AxisSettings[1].Min = range.Min;
                            this.CurrentChartSetting.AxisSettings[1].Max = range.Max;
                            this.m_minY = range.Min;
                            this.m_maxY = range.Max;
                        }
                    }
                }
            }

            // First run only: if nothing has captured the limits yet, the axes' current ranges are
            // taken as the automatic ones.
            if (double.IsNaN(this.m_minX))
            {
                this.m_minX = ((DoubleRange)this.chart.XAxis.VisibleRange).Min;
                this.m_maxX = ((DoubleRange)this.chart.XAxis.VisibleRange).Max;
                this.m_minY = ((DoubleRange)this.chart.YAxis.VisibleRange).Min;
                this.m_maxY = ((DoubleRange)this.chart.YAxis.VisibleRange).Max;
            }

            // Tick spacing and label precision follow the full data extent, not the visible range.
            // X and Y share m_extentMin and m_extentMax, so each axis is formatted right after its
            // own helper call.
            MinMaxCalculationHelper.GetXAxisMinMax(this.ViewModel.DataSeriesList,
                                                     this.CurrentChartSetting,
                                                     out this.m_extentMin,
                                                     out this.m_extentMax,
                                                     true);
            this.XAxis_SetMajorDeltaAndTextFormatting(this.m_extentMin, this.m_extentMax);

            MinMaxCalculationHelper.GetYAxisMinMax(this.ViewModel.DataSeriesList,
                                                     this.CurrentChartSetting,
                                                     out this.m_extentMin,
                                                     out this.m_extentMax);
            this.YAxis_SetMajorDeltaAndTextFormatting(this.m_extentMin, this.m_extentMax);
        }

        /// <summary>
        /// Send SciChart image or legend image to ViewModel
        /// </summary>
        /// <param name="toPowerPoint">Flag to send image to Powerpoint or Report</param>
        private void SendImage(bool toPowerPoint, ResultsModule resultsModule)
        {
            // The modifier is off during capture, so the resize in GetPlotImage does not run the
            // zoom-clamping handlers; it is turned back on at the end.
            this.customModifier.IsEnabled = false;

            // The legend image goes out first, and only for report generation with a visible
            // legend. toPowerPoint picks ReturnPlotImageEvent over PlotImageAvailableEvent, and
            // both are keyed by ViewModel.Key.
            if ((this.Legend.Visibility == System.Windows.Visibility.Visible) && resultsModule == ResultsModule.ReportGeneration)
            {
                // Send legend image
                ImageData legendImage = this.GetLegendImage();
                if (toPowerPoint)
                {
                    this.ViewModel.EventAggregator.GetEvent<ReturnPlotImageEvent>().Publish(new KeyValuePair<string, ImageData>(ViewModel.Key, legendImage));
                }
                else
                {
                    this.ViewModel.EventAggregator.GetEvent<PlotImageAvailableEvent>().Publish(new KeyValuePair<string, KeyValuePair<ResultsModule, ImageData>>(ViewModel.Key, new KeyValuePair<ResultsModule, ImageData>(resultsModule, legendImage)));
                }
            }

            // Send plot image
            ImageData plotImage = this.GetPlotImage(resultsModule);
            if (toPowerPoint)
            {
                this.ViewModel.EventAggregator.GetEvent<ReturnPlotImageEvent>().Publish(new KeyValuePair<string, ImageData>(ViewModel.Key, plotImage));
            }
            else
            {
                this.ViewModel.EventAggregator.GetEvent<PlotImageAvailableEvent>().Publish(new KeyValuePair<string, KeyValuePair<ResultsModule, ImageData>>(ViewModel.Key, new KeyValuePair<ResultsModule, ImageData>(resultsModule, plotImage)));
            }

            this.customModifier.IsEnabled = true;
        }

        /// <summary>
        /// Get plot image, rendered at the off screen size
        /// </summary>
        /// <returns>plot image</returns>
        private ImageData GetPlotImage(ResultsModule resultsModule)
        {
            // Set the off screen width and height
            Size offScreenDimensions = new Size(CHART_OFFSCREEN_WIDTH, CHART_OFFSCREEN_HEIGHT);

            var page = this;

            var chart = page.chart;
            // Render priority is switched to Immediate for the capture; the old value is kept so
            // it can be restored afterwards.
            var oldRenderPriority = chart.RenderPriority;
            chart.RenderPriority = RenderPriority.Immediate;

            // Save the sizes
            var oldWidthOfChart = page.Width;
            // The previous Width and Height may be NaN (automatic size); they are put back
            // unchanged after the capture.
            var oldHeightOfChart = page.Height;

            // Set a specific size
            page.Width = offScreenDimensions.Width;
            page.Height = offScreenDimensions.Height;
            // Measuring with infinite space lets the fixed 800 by 500 size set DesiredSize, and
            // Arrange plus UpdateLayout apply it before the image is taken.
            page.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            // Now update layout so it's renderered to the new area
            page.Arrange(new Rect(new Point(0, 0), page.DesiredSize));
            page.UpdateLayout();

            // Invalidate the render paths
            page.chart.InvalidateElement();
            // A second layout pass after invalidating the chart, so the redrawn element is in
            // place before it is rendered to an image.
            page.UpdateLayout();

            FrameworkElement chartToConvert = null;
            // For reports, the chart grid is cloned together with the view model's chart message;
            // if the clone comes back null, the live grid is used.
            if (resultsModule == ResultsModule.ReportGeneration)
            {
                // Create a clone of the chart with message and use that to generate image
                chartToConvert = CloneHelper.GetChartWithMessageClone(this.ChartGrid, this.ViewModel.ChartMessage);
            }
            
            // If the clone was not used, set the default chart view
            if (chartToConvert == null)
            {
                chartToConvert = this.ChartGrid;
            }

            // Export the chart
            var imageData = new ImageData
                            {
                                Image = ImageHelper.GenerateImageAfterResizing(chartToConvert, false),
                                Title = this.CurrentChartSetting.GraphTitle,
                                Tag = Plots.AlleleDetermination.ToString(),
                                PageType = PageType.OverallStatistics,
                                AddedInConsolidatedSlide = false,
                                IsLegend = false
                            };

            // Restore render priority
            chart.RenderPriority = oldRenderPriority;

            // Restore sizes
            page.Width = oldWidthOfChart;
            // Size and priority are restored only after the image has been generated;
            // InvalidateVisual and UpdateLayout bring the control back to its on-screen layout.
            page.Height = oldHeightOfChart;
            page.InvalidateVisual();
            page.UpdateLayout();

            return imageData;
        }

        /// <summary>
        /// Get legend image
        /// </summary>
        /// <returns>legend image</returns>
        private ImageData GetLegendImage()
        {
            // The legend Border's first visual child is rendered. If that child is not a
            // FrameworkElement, no legend image is produced and null is returned.
            FrameworkElement grid = VisualTreeHelper.GetChild(this.Legend, 0) as FrameworkElement;

            if (grid == null)
            {
                return null;
            }

            // Measure the legend with the off screen width
            grid.Measure(new Size(CHART_OFFSCREEN_WIDTH, double.PositiveInfinity));

            // Now update layout so it's renderered to the new area
            grid.Arrange(new Rect(new Point(0, 0), grid.DesiredSize));

            ImageData image = new ImageData
            {
                Image = ImageHelper.GenerateImageAfterResizing(grid, true),
                Tag = Plots.AlleleDetermination.ToString(),
                AddedInConsolidatedSlide = false,
                PageType = PageType.OverallStatistics,
                IsLegend = true
            };

            // Return to initial size
            grid.Height = double.NaN;
            // Setting Width and Height to NaN returns the legend content to automatic sizing after
            // the capture.
            grid.Width = double.NaN;
            grid.UpdateLayout();

            return image;
        }

        /// <summary>
        /// Get plots report data
        /// </summary>
        /// <returns>Plots report data</returns>
        public PlotsReportData GetPlotsReportData(ResultsModule resultsModule, PageType pageType)
        {
            // Collects the same images as SendImage but returns them in one PlotsReportData
            // instead of publishing events. The analysis text is added only for report generation.
            PlotsReportData plotsReportData = new PlotsReportData();
            plotsReportData.PlateIndex = this.ViewModel.PlateIndex;
            plotsReportData.PageType = pageType;

            this.customModifier.IsEnabled = false;

            if ((this.Legend.Visibility == System.Windows.Visibility.Visible) && resultsModule == ResultsModule.ReportGeneration)
            {
                // Send legend image
                plotsReportData.LegendImage = this.GetLegendImage();
            }

            
            // Send plot image
            plotsReportData.PlotImage = this.GetPlotImage(resultsModule);

            plotsReportData.Title = this.ViewModel.Title;
            plotsReportData.ResultDataKey = this.ViewModel.ResultDataKey;

            if (resultsModule == ResultsModule.ReportGeneration)
            {
                plotsReportData.AnalysisText = new TextData { TextValue = this.ViewModel.GetAnalysisText() };
            }

            this.customModifier.IsEnabled = true;

            return plotsReportData;
        }

        /// <summary>
        /// Add or remove a data series to/from data graph
        /// </summary>
        /// <param name="selectedSeries">selected series</param>
        private void AddRemoveDataSeries(IRenderableSeries selectedSeries)
        {
            // Decides whether the double-clicked series is being excluded or brought back, asks
            // the user to confirm, then updates marker, label, model and legend. The series must
            // be an XyScatterRenderableSeries whose Tag is a DataSeriesInfo.
            XyScatterRenderableSeries series = selectedSeries as XyScatterRenderableSeries;

            if (series.Tag == null)
            {
                return;
            }

            DataSeriesInfo candidateSeries = series.Tag as DataSeriesInfo;
            string[] detailsForLabel = candidateSeries.Details.Split(':');

            if (detailsForLabel.Count() > 0)
            {
                bool isInRange = false;

                RectangleZoneData rectData = new RectangleZoneData();

                // Starts from the zone of the series' current group, if one exists.
                foreach (var data in ViewModel.RectangleZones)
                {
                    if (candidateSeries.SeriesInfo.Target == data.AlleleGroup.ToString())
                    {
                        rectData = data;
                        isInRange = true;
                        break;
                    }
                }

                // Determine the group this data point belongs to
                if (this.CheckInRange(candidateSeries, rectData))
                {
                    isInRange = true;
                }
                else
                {
                    // The point lies outside its current zone. With non-Auto calls, the first zone
                    // containing it is used. With Auto calls, the group is kept from Target and
                    // the point counts as out of range, so only the warning can follow.
                    isInRange = false;
                    if (ViewModel.GenotypeCall != GenotypeCall.Auto)
                    {
                        foreach (var data in ViewModel.RectangleZones)
                        {
                            if (this.CheckInRange(candidateSeries, data))
                            {
                                rectData = data;
                                isInRange = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        System.Enum result = (System.Enum)Enum.Parse(typeof(AlleleGroup), candidateSeries.SeriesInfo.Target);
                        rectData = new RectangleZoneData()
                        {
                            AlleleGroup = (AlleleGroup)result
                        };
                    }
                }

                string alleleGroupName = this.ViewModel.GetAlleleGroupName(rectData.AlleleGroup);
                string message;
                string caption;
                bool toAdd = false;

                // Three outcomes: an included point inside a zone is offered for exclusion, an
                // excluded point inside a zone is offered for re-inclusion, and a point in no zone
                // only gets a warning.
                if (!m_removedList.Contains(candidateSeries.SeriesInfo) && (alleleGroupName != m_alleleExcludedString) && isInRange)
                {
                    // Series will removed
                    message = string.Format(LocalizationManager.GetLocalizedString("RemoveFromGenotypeCaption"), candidateSeries.Label);
                    caption = string.Format(LocalizationManager.GetLocalizedString("RemoveFromGenotypeMessage"), candidateSeries.Label, alleleGroupName);
                    toAdd = true;
                }
                else if (isInRange)
                {
                    // Series will added
                    message = string.Format(LocalizationManager.GetLocalizedString("AddToGenotypeCaption"), candidateSeries.Label);
                    caption = string.Format(LocalizationManager.GetLocalizedString("AddToGenotypeMessage"), candidateSeries.Label, alleleGroupName);
                    toAdd = true;
                }
                else
                {
                    // Unable to add series
                    message = LocalizationManager.GetLocalizedString("UnableToAddToGenotypeCaption");
                    caption = string.Format(LocalizationManager.GetLocalizedString("UnableToAddToGenotypeMessage"), candidateSeries.Label);
                    toAdd = false;
                }

                if (toAdd)
                {
                    // Ask users for confirmation
                    MessageBoxCustomResult MsgBoxResult = this.ShowMessageBox(caption, message, MessageBoxCustomButton.YesNo, MessageBoxCustomIcon.Question);
                    // If user presses "No"
                    if (MsgBoxResult != MessageBoxCustomResult.Yes)
                    {
                        // Exit Method
                        return;
                    }

                    // If current series is part of the list
                    if (!m_removedList.Contains(candidateSeries.SeriesInfo))
                    {
                        // Update data on local list
                        m_removedList.Add(candidateSeries.SeriesInfo);
                        // Exclusion: the series is recorded in m_removedList, drawn with the
                        // cross, relabelled and marked excluded in the model.
                        using (chart.SuspendUpdates())
                        {
                            //update the shape on the graph
                            GetShapeForDataSeries(AlleleGroup.AlleleExcluded, series);
                        }

                        SetRemovedDataSeriesDetails(candidateSeries);
                        ViewModel.UpdateAlleleGroupInModel(candidateSeries, false);

                        // The 'excluded' legend entry is not added when the model already reports
                        // an excluded point or when zone changes already added it.
                        if (!this.ViewModel.HasExcludedPoint && this.m_removedList.Count != 0 && !this.m_hasTempRemovedPoint)
                        {
                            this.ViewModel.AddLegend();
                            this.ViewModel.HasExcludedPoint = true;
                        }
                    }
                    else
                    {
                        // Update data on local list
                        this.m_removedList.Remove(candidateSeries.SeriesInfo);
                        // Re-inclusion: marker, Target and label switch to the zone found above.
                        // This label uses ': ' separators, which readers handle by splitting on
                        // ':' and trimming.
                        using (chart.SuspendUpdates())
                        {
                            ShareResources.GetColor(this.ViewModel.GetAlleleGroupColor(rectData.AlleleGroup));

                            //update the shape on the graph
                            GetShapeForDataSeries(rectData.AlleleGroup, series);

                            alleleGroupName = this.ViewModel.GetAlleleGroupName(rectData.AlleleGroup);
                            candidateSeries.SeriesInfo.Target = rectData.AlleleGroup.ToString();
                        }

                        candidateSeries.Details = string.Format("{0}: {1}: {2}", detailsForLabel[0], detailsForLabel[1], alleleGroupName);

                        ViewModel.UpdateAlleleGroupInModel(candidateSeries, true); 
                        
                        // The legend entry and HasExcludedPoint are cleared only when no
                        // double-click exclusion is left and no zone-driven one is pending.
                        if (this.m_removedList.Count == 0 && !this.m_hasTempRemovedPoint)
                        {
                            this.ViewModel.HasExcludedPoint = false;
                            this.ViewModel.RemoveLegendList();
                        }
                    }

                    // Listeners are told in either direction; a declined confirmation returned
                    // earlier without publishing.
                    if (this.ViewModel.EventAggregator != null)
                    {
                        this.ViewModel.EventAggregator.GetEvent<AlleleDiscriminationChangedEvent>().Publish(new KeyValuePair<string, Tuple<int, AlleleDiscriminationSettingsProperty>>(ViewModel.Key, Tuple.Create<int, AlleleDiscriminationSettingsProperty>(ViewModel.PlateIndex, AlleleDiscriminationSettingsProperty.SetExcludedDataPoint)));
                    }
                }
                else
                {
                    this.ShowMessageBox(caption, message, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
                }          
            }
        }

        /// <summary>
        /// Get shape for data series
        /// </summary> 
        /// <param name="alleleGroup">allele group</param>
        /// <param name="xySeries">XyScatterRenderableSeries</param>
        private void GetShapeForDataSeries(string alleleGroup, XyScatterRenderableSeries xySeries)
        {
            // Target strings are parsed as AlleleGroup names; a string that is not a member name
            // makes Enum.Parse throw ArgumentException.
            GetShapeForDataSeries((AlleleGroup)Enum.Parse(typeof(AlleleGroup), alleleGroup), xySeries);
        }

        /// <summary>
        /// Get shape for data series
        /// </summary> 
        /// <param name="alleleGroup">allele group</param>
        /// <param name="xySeries">XyScatterRenderableSeries</param>
        private void GetShapeForDataSeries(AlleleGroup alleleGroup, XyScatterRenderableSeries xySeries)
        {
            // Picks the marker template by group (ellipse, diamond, rectangle, triangle or cross)
            // and colours it through the series' BorderBrush. Templates are cached in the static
            // dictionary per group and colour, but the template object is the same resource for
            // every colour of a group.
            Color seriesColor = ShareResources.GetColor(this.ViewModel.GetAlleleGroupColor(alleleGroup));
            // The marker templates draw in the series' border brush.
            xySeries.BorderBrush = ShareResources.GetBrush(seriesColor);
            try
            {
                if (!m_controlTemplates.ContainsKey(alleleGroup))
                {
                    m_controlTemplates.Add(alleleGroup, new Dictionary<Color, ControlTemplate>());
                }

                if (!m_controlTemplates[alleleGroup].ContainsKey(seriesColor))
                {
                    ControlTemplate template = null;

                    switch (alleleGroup)
                    {
                        case AlleleGroup.AlleleA:
                        {
                            template = TryFindResource("EllipseControlTemplate") as ControlTemplate;
                            break;
                        }
                        case AlleleGroup.AlleleB:
                        {
                            template = TryFindResource("DiamondControlTemplate") as ControlTemplate;
                            break;
                        }
                        case AlleleGroup.AlleleBoth:
                        {
                            template = TryFindResource("RectangleControlTemplate") as ControlTemplate;
                            break;
                        }
                        case AlleleGroup.AlleleNone:
                        {
                            template = TryFindResource("TriangleControlTemplate") as ControlTemplate;
                            break;
                        }
                        case AlleleGroup.AlleleExcluded:
                        {
                            template = TryFindResource("CrossControlTemplate") as ControlTemplate;
                            break;
                        }
                    }

                    // When the resource is not found, or the group has no case above, no entry is
                    // stored. The lookup below then throws KeyNotFoundException, the empty catch
                    // swallows it, and the series keeps its previous marker template.
                    if (template != null)
                    {
                        m_controlTemplates[alleleGroup].Add(seriesColor, template);
                    }
                }

                xySeries.PointMarkerTemplate = m_controlTemplates[alleleGroup][seriesColor];
            }
            catch
            {               
            }
        }

        /// <summary>
        /// Set data series' details
        /// </summary>
        /// <param name="dataSeries">DataSeriesInfo</param>
        private void SetRemovedDataSeriesDetails(DataSeriesInfo dataSeries)
        {
            // Keeps the first two ':'-separated fields and replaces the third with the excluded
            // label, written after ': '. Details must contain at least one ':', or index [1]
            // throws.
            string[] detailsForLabel = dataSeries.Details.Split(':');
            dataSeries.Details = string.Format("{0}:{1}: {2}", detailsForLabel[0], detailsForLabel[1], m_alleleExcludedString);
        }

        /// <summary>
        /// Method to initialize event aggregator
        /// </summary>
        private void InitializeEventAggregator()
        {
            // Makes four subscriptions, each filtered to this plot's ViewModel.Key and held by
            // strong reference through the third Subscribe argument. The unsubscribe request runs
            // on the publisher's thread, and the setting updates are marshalled to the UI thread.
            if (this.ViewModel.EventAggregator != null)
            {
                m_unsubscribeEventAggregatorToken = ViewModel.EventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Subscribe(n =>
                {
                    this.UnsubscribeEventAggregatorEvents();
                }
                , ThreadOption.PublisherThread
                , true
                , n => n == ViewModel.Key
                );

                // The colour is written into CurrentChartSetting rather than the chart; the
                // setting's PropertyChanged hook is what reaches ApplyChartSetting.
                m_applyBackgroundColorToAllPlotsToken = this.ViewModel.EventAggregator.GetEvent<ApplyBackgroundColorToAllPlotsEvent>().Subscribe(
                    n =>
                    {
                        if (this.CurrentChartSetting != null)
                        {
                            this.CurrentChartSetting.BackgroundColor = n.Value;
                        }
                    },
                    ThreadOption.UIThread,
                    true,
                    n => n.Key == this.ViewModel.Key);

                // Copies only the three grid options from the shared setting.
                m_applyGridOptionsToAllPlotsToken = this.ViewModel.EventAggregator.GetEvent<ApplyGridOptionsToAllPlotsEvent>().Subscribe(
                    n =>
                    {
                        if (this.CurrentChartSetting != null)
                        {
                            ChartSetting newSetting = n.Value;
                            this.CurrentChartSetting.ShowGridLinesType = newSetting.ShowGridLinesType;
                            this.CurrentChartSetting.GridLineColor = newSetting.GridLineColor;
                            this.CurrentChartSetting.GridLineType = newSetting.GridLineType;
                        }
                    },
                    ThreadOption.UIThread,
                    true,
                    n => n.Key == this.ViewModel.Key);

                // Copies the scale, direction and limits of both axes, but only for events aimed
                // at this plot type and key. Each assignment can raise the axis setting's
                // PropertyChanged and so be applied to the chart one property at a time.
                m_synchronizePlotSettingsEventToken = this.ViewModel.EventAggregator.GetEvent<SynchronizePlotSettingsEvent>().Subscribe(
                    n =>
                    {
                        ChartSetting newSetting = n.Value.Item2;
                        CurrentChartSetting.AxisSettings[0].IsLogarithmic = newSetting.AxisSettings[0].IsLogarithmic;
                        CurrentChartSetting.AxisSettings[1].IsLogarithmic = newSetting.AxisSettings[1].IsLogarithmic;
                        CurrentChartSetting.AxisSettings[0].IsReversed = newSetting.AxisSettings[0].IsReversed;
                        CurrentChartSetting.AxisSettings[1].IsReversed = newSetting.AxisSettings[1].IsReversed;
                        CurrentChartSetting.AxisSettings[0].IsAutoLimit = newSetting.AxisSettings[0].IsAutoLimit;
                        CurrentChartSetting.AxisSettings[1].IsAutoLimit = newSetting.AxisSettings[1].IsAutoLimit;
                        CurrentChartSetting.AxisSettings[0].Min = newSetting.AxisSettings[0].Min;
                        CurrentChartSetting.AxisSettings[0].Max = newSetting.AxisSettings[0].Max;
                        CurrentChartSetting.AxisSettings[1].Min = newSetting.AxisSettings[1].Min;
                        CurrentChartSetting.AxisSettings[1].Max = newSetting.AxisSettings[1].Max;
                    },
                    ThreadOption.UIThread,
                    true,
                    n => this.CurrentChartSetting != null && n.Key == this.ViewModel.Key && n.Value.Item1 == Plots.AlleleDetermination);
            }
        }

        /// <summary>
        /// Unsubscribe from the events
        /// </summary>
        private void UnsubscribeEvents()
        {
            // Detaches the view from its view model: the property handler, every callback delegate
            // and the chart-setting hooks. The axis hooks are skipped when AxisSettings is missing
            // or has fewer than two entries, so the indexing below cannot fail.
            if (this.ViewModel != null)
            {
                this.ViewModel.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(ViewModel_PropertyChanged);

                this.ViewModel.ShowErrorMessageAction = null;
                this.ViewModel.SendImage = null;
                this.ViewModel.GetPlotsReportData = null;
                this.ViewModel.UpdateDataSeriesAction = null;
                this.ViewModel.UpdateAllSeriesAction = null;
                this.ViewModel.ResetZoomAction = null;
                this.ViewModel.DisposeAction = null;
                this.ViewModel.ShowManualCallMessageBoxFunc = null;

                if (this.ViewModel.VMCurrentChartSetting != null)
                {
                    this.ViewModel.VMCurrentChartSetting.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(ChartSetting_PropertyChanged);

                    if (this.ViewModel.VMCurrentChartSetting.AxisSettings == null || this.ViewModel.VMCurrentChartSetting.AxisSettings.Count < 2)
                    {
                        return;
                    }
                    if (this.ViewModel.VMCurrentChartSetting.AxisSettings[0] != null)
                    {
                        this.ViewModel.VMCurrentChartSetting.AxisSettings[0].PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(ChartSetting_AxisSetting0_PropertyChanged);
                    }
                    if (this.ViewModel.VMCurrentChartSetting.AxisSettings[1] != null)
                    {
                        this.ViewModel.VMCurrentChartSetting.AxisSettings[1].PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(ChartSetting_AxisSetting1_PropertyChanged);
                    }
                }
            }
        }

        /// <summary>
        /// Unsubscribe from the event aggregator events
        /// </summary>
        private void UnsubscribeEventAggregatorEvents()
        {
            // Drops the view-model hooks first, then releases each Prism subscription. Tokens are
            // nulled, so a second call skips them.
            this.UnsubscribeEvents();

            if (this.ViewModel.EventAggregator != null)
            {
                if (m_unsubscribeEventAggregatorToken != null)
                {
                    this.ViewModel.EventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Unsubscribe(m_unsubscribeEventAggregatorToken);
                    m_unsubscribeEventAggregatorToken = null;
                }

                if (m_applyBackgroundColorToAllPlotsToken != null)
                {
                    this.ViewModel.EventAggregator.GetEvent<ApplyBackgroundColorToAllPlotsEvent>().Unsubscribe(m_applyBackgroundColorToAllPlotsToken);
                    m_applyBackgroundColorToAllPlotsToken = null;
                }

                if (m_applyGridOptionsToAllPlotsToken != null)
                {
                    this.ViewModel.EventAggregator.GetEvent<ApplyGridOptionsToAllPlotsEvent>().Unsubscribe(m_applyGridOptionsToAllPlotsToken);
                    m_applyGridOptionsToAllPlotsToken = null;
                }

                if (m_synchronizePlotSettingsEventToken != null)
                {
                    this.ViewModel.EventAggregator.GetEvent<SynchronizePlotSettingsEvent>().Unsubscribe(m_synchronizePlotSettingsEventToken);
                    m_synchronizePlotSettingsEventToken = null;
                }
            }
        }

        /// <summary>
        /// Check if data point is in the range of given ractangle
        /// </summary>
        private bool CheckInRange(DataSeriesInfo dataSeries, RectangleZoneData data)
        {
            // True when at least one X value lies in [MinX, MaxX] and at least one Y value lies in
            // [MinY, MaxY], bounds inclusive. The two tests run independently over the whole
            // series, and a series with no values is never in range.
            bool xFlag = dataSeries.XValues.Any(xData => xData >= data.MinX && xData <= data.MaxX);
            bool yFlag = dataSeries.Values.Any(yData => yData >= data.MinY && yData <= data.MaxY);

            if (xFlag)
            {
                return yFlag;
            }

            return false;
        }

        /// <summary>
        /// The method fixes a bug in SciChart.
        /// </summary>
        private void FixSciChartLayout()
        {
            // PART_LeftYAxisArea is looked up once and cached; a z-index of -1 places it behind
            // the other children of its panel.
            if (this.m_leftAxis == null)
            {
                this.m_leftAxis = TreeHelper.FindVisualDescendantByName(this, "PART_LeftYAxisArea") as FrameworkElement;
            }

            if (this.m_leftAxis != null && Panel.GetZIndex(this.m_leftAxis) != -1)
            {
                Panel.SetZIndex(this.m_leftAxis, -1);
            }
        }

        /// <summary>
        /// Show graph properties dialog
        /// </summary>
        private void ShowGraphPropertiesDialog()
        {
            // Opens the dialog on its general page through the event aggregator; the dialog
            // receives this same ChartSetting instance.
            ViewModel.EventAggregator.GetEvent<OpenGraphPropertiesDialogEvent>().Publish(new KeyValuePair<string, GraphProperties>(ViewModel.Key, new GraphProperties
            {
                PlotType = this.ViewModel.PlotType,
                ChartSetting = this.CurrentChartSetting,
                GraphPropertiesPanelOption = GraphPropertiesPanelOption.GeneralOption,
                ShowMEAOptions = ViewModel.ShowMEAOptions
            }));
        }

        /// <summary>
        /// Initialize the view
        /// </summary>
        private void Initialize()
        {
            this.InitializeCurrentScreen();
        }

        /// <summary>
        /// Initialize the chart setting of the current screen
        /// </summary>
        private void InitializeCurrentScreen()
        {
            // Without the multi-plate screen model, no chart setting is bound here.
            if (this.ViewModel.MultiPlateRunScreenSetModel != null)
            {
                this.InitializeChartSetting(ChartSettingKey.DualScatterPlot,
                                            this.ViewModel.AnalysisMode,
                                            this.ViewModel.MultiPlateRunScreenSetModel.AnalysisModel,
                                            this.ViewModel.PlateIndex,
                                            this.ViewModel.TargetName);
            }
        }

        #region ChartSetting Related

        /// <summary>
        /// Apply chart axis0setting to chart axis
        /// </summary>
        /// <param name="propertyName"></param>
        public void ApplyChartAxis0Setting(string propertyName)
        {
            // Applies one X-axis property by name. IsAutoLimit restores the captured fitted range,
            // when there is one, and records it as the default limits; turning it off shows the
            // setting's Min..Max. Min and Max take effect only when Min < Max. Any other name,
            // such as IsLogarithmic or AxisMarker sent by UpdateChart, only marks the image stale.
            ChartAxisSetting setting = this.CurrentChartSetting.AxisSettings[0];
            switch (propertyName)
            {
                case "IsReversed":
                    this.XAxis.FlipCoordinates = setting.IsReversed;
                    break;
                case "IsAutoLimit":
                    // m_isAdjusting keeps these range changes out of the zoom clamping, and
                    // m_isZoomed is cleared since the range now comes from the setting.
                    this.m_isAdjusting = true;
                    this.m_isZoomed = false;
                    if (setting.IsAutoLimit)
                    {
                        if (!double.IsNaN(m_minX) && !double.IsNaN(m_maxX))
                        {
                            this.chart.XAxis.VisibleRange = new DoubleRange(m_minX, m_maxX);
                            this.CurrentChartSetting.DefaultXmax = m_maxX;
                            this.CurrentChartSetting.DefaultXmin = m_minX;
                            this.CurrentChartSetting.SetDefaultAxisLimits(AxesRange.XMax);
                            this.CurrentChartSetting.SetDefaultAxisLimits(AxesRange.XMin);
                        }
                    }
                    else
                    {
                        this.chart.XAxis.VisibleRange = new DoubleRange(setting.Min, setting.Max);
                    }

                    this.m_isAdjusting = false;

                    break;
                case "Min":
                case "Max":
                    this.m_isAdjusting = true;
                    this.m_isZoomed = false;
                    if (setting.Min < setting.Max)
                    {
                        this.chart.XAxis.VisibleRange = new DoubleRange(setting.Min, setting.Max);
                        // Tick spacing is recomputed from the data extent, not from Min..Max.
                        MinMaxCalculationHelper.GetXAxisMinMax(this.ViewModel.DataSeriesList,
                                                                 this.CurrentChartSetting,
                                                                 out this.m_extentMin,
                                                                 out this.m_extentMax,
                                                                 true);
                        this.XAxis_SetMajorDeltaAndTextFormatting(this.m_extentMin, this.m_extentMax);
                    }

                    this.m_isAdjusting = false;

                    break;
                default:
                    break;
            }

            this.PublishPlotImageModifiedEvent();
        }

        /// <summary>
        /// Apply chart axis1setting to chart axis
        /// </summary>
        /// <param name="propertyName"></param>
        public void ApplyChartAxis1Setting(string propertyName)
        {
            // Works like the X applier, with two Y-only differences. IsLogarithmic rebuilds the
            // series, because non-positive values are replaced at build time. IsAutoLimit also
            // switches the axis's AutoRange.
            ChartAxisSetting setting = this.CurrentChartSetting.AxisSettings[1];
            switch (propertyName)
            {
                case "IsReversed":
                    this.YAxis.FlipCoordinates = setting.IsReversed;
                    break;
                case "IsLogarithmic":
                    this.RefreshDataSeries();
                    break;
                case "IsAutoLimit":
                    this.m_isAdjusting = true;
                    this.m_isZoomed = false;
                    if (setting.IsAutoLimit)
                    {
                        this.chart.YAxis.AutoRange = true;
                        if (!double.IsNaN(m_minY) && !double.IsNaN(m_maxY))
                        {
                            this.chart.YAxis.VisibleRange = new DoubleRange(m_minY, m_maxY);
                            this.CurrentChartSetting.DefaultYmin = m_minY;
                            this.CurrentChartSetting.DefaultYmax = m_maxY;
                            this.CurrentChartSetting.SetDefaultAxisLimits(AxesRange.YMin);
                            this.CurrentChartSetting.SetDefaultAxisLimits(AxesRange.YMax);
                        }
                    }
                    else
                    {
                        this.chart.YAxis.AutoRange = false;
                        this.chart.YAxis.VisibleRange = new DoubleRange(setting.Min, setting.Max);
                    }

                    this.m_isAdjusting = false;

                    break;
                case "Min":
                case "Max":
                    this.m_isAdjusting = true;
                    this.m_isZoomed = false;
                    if (setting.Min < setting.Max)
                    {
                        this.chart.YAxis.VisibleRange = new DoubleRange(setting.Min, setting.Max);
                        MinMaxCalculationHelper.GetYAxisMinMax(this.ViewModel.DataSeriesList,
                                                                 this.CurrentChartSetting,
                                                                 out this.m_extentMin,
                                                                 out this.m_extentMax);
                        this.YAxis_SetMajorDeltaAndTextFormatting(this.m_extentMin, this.m_extentMax);
                    }

                    this.m_isAdjusting = false;

                    break;
                default:
                    break;
            }

            this.PublishPlotImageModifiedEvent();
        }

        /// <summary>
        /// Apply chart setting to SCChart
        /// </summary>
        /// <param name="propertyName"></param>
        public void ApplyChartSetting(string propertyName)
        {
            // Applies one general setting by name; UpdateChart calls it once per name to apply a
            // whole setting. Every call ends by marking the plot image stale.
            switch (propertyName)
            {
                case "GraphTitle":
					// The title change is published under the selected experiment's key, not this
					// plot's key, together with the plate index and plot type.
					this.ViewModel.EventAggregator.GetEvent<ModifyGraphTitleEvent>().Publish(
						new KeyValuePair<string, ModifyTitleData>(ViewModel.ExperimentService.SelectedExperimentKey, new ModifyTitleData { PlateIndex = ViewModel.PlateIndex, SelectedPlot = Plots.AlleleDetermination, Title = this.CurrentChartSetting.GraphTitle }));
                    break;
                case "FontSizes":
						LegendListBox.FontSize = CurrentChartSetting.FontSizes;
                    break;
                case "LegendPosition":
                case "ShowLegend":
                    // Both names share this branch. Visibility follows ShowLegend, while docking
                    // and the item panel follow LegendPosition (one panel template for top and
                    // bottom, another for left and right). The legend size caps are then
                    // recomputed for the new dock.
                    Border border = this.Legend;
                    border.Visibility = this.CurrentChartSetting.ShowLegend == true ? Visibility.Visible : Visibility.Collapsed;
                    switch (this.CurrentChartSetting.LegendPosition)
                    {
                        case AnchorStyles.Bottom:
                            DockPanel.SetDock(this.Legend, Dock.Bottom);
                            LegendListBox.ItemsPanel = TryFindResource("TopBottomPanelTemplate") as ItemsPanelTemplate;
                            break;
                        case AnchorStyles.Top:
                            DockPanel.SetDock(this.Legend, Dock.Top);
                            LegendListBox.ItemsPanel = TryFindResource("TopBottomPanelTemplate") as ItemsPanelTemplate;
                            break;
                        case AnchorStyles.Left:
                            DockPanel.SetDock(this.Legend, Dock.Left);
                            LegendListBox.ItemsPanel = TryFindResource("LeftRightPanelTemplate") as ItemsPanelTemplate;
                            break;
                        case AnchorStyles.Right:
                            DockPanel.SetDock(this.Legend, Dock.Right);
                            LegendListBox.ItemsPanel = TryFindResource("LeftRightPanelTemplate") as ItemsPanelTemplate;
                            break;
                        default:
                            break;
                    }

                    CheckLegendSize();
                    break;
                case "GridLineType":
                case "GridLineColor":
                    // A fresh Line style is built on every change and used for the major grid
                    // lines of both axes; dashed lines add the 5-2 dash array.
                    System.Windows.Style gridlineStyle = new System.Windows.Style();
                    gridlineStyle.TargetType = typeof(Line);
                    gridlineStyle.Setters.Add(new Setter(Line.StrokeProperty, ShareResources.GetBrush(this.CurrentChartSetting.GridLineColor)));                    
                    if (this.CurrentChartSetting.GridLineType == GridLineType.Dashed)
                    {
                        gridlineStyle.Setters.Add(new Setter(Line.StrokeDashArrayProperty, this.m_strokeDashArray));
                    }

                    this.chart.YAxis.MajorGridLineStyle = gridlineStyle;
                    this.chart.XAxis.MajorGridLineStyle = gridlineStyle;
                    break;
                case "ShowGridLinesType":
                    // Maps the option to major grid lines per axis; a value not listed leaves both
                    // as they were.
                    if (this.CurrentChartSetting.ShowGridLinesType == ShowGridLines.ShowBothAxis)
                    {
                        this.XAxis.DrawMajorGridLines = true;
                        this.YAxis.DrawMajorGridLines = true;
                    }
                    else if (this.CurrentChartSetting.ShowGridLinesType == ShowGridLines.ShowXAxis)
                    {
                        this.XAxis.DrawMajorGridLines = true;
                        this.YAxis.DrawMajorGridLines = false;
                    }
                    else if (this.CurrentChartSetting.ShowGridLinesType == ShowGridLines.ShowYAxis)
                    {
                        this.XAxis.DrawMajorGridLines = false;
                        this.YAxis.DrawMajorGridLines = true;
                    }
                    else if (this.CurrentChartSetting.ShowGridLinesType == ShowGridLines.Hide)
                    {
                        this.XAxis.DrawMajorGridLines = false;
                        this.YAxis.DrawMajorGridLines = false;
                    }
                    break;
                case "BackgroundColor":
                    // The plot area background is set through a GridLinesPanel style, which also
                    // sets the border brush.
                    System.Windows.Style style = new System.Windows.Style();
                    style.TargetType = typeof(GridLinesPanel);
                    style.Setters.Add(new Setter(Control.BackgroundProperty, ShareResources.GetBrush(this.CurrentChartSetting.BackgroundColor)));
                    style.Setters.Add(new Setter(Control.BorderBrushProperty, ShareResources.GetBrush("#445")));
                    this.chart.GridLinesPanelStyle = style;
                    break;
                case "LegendList":
                    this.UpdateLegend();
                    break;
                case "PlotLocationSetting":
                    // Publishes the stored window location only when it has data and the view
                    // model is not currently editing location data.
                    if (this.CurrentChartSetting.PlotLocationSetting != null && 
                        this.ViewModel != null && 
                        this.ViewModel.EventAggregator != null &&
                        this.CurrentChartSetting != null &&
                        this.CurrentChartSetting.PlotLocationSetting.HasData &&
                        !this.ViewModel.IsEditLocationData)
                    {
                        this.ViewModel.EventAggregator.GetEvent<PlotWindowLocationDataChangedEvent>()
                            .Publish(
                            new KeyValuePair<string, PlotLocationInfo>(
                                ViewModel.Key,
                                this.CurrentChartSetting.PlotLocationSetting));
                    }
                    break;
                default:
                    break;
            }

            this.PublishPlotImageModifiedEvent();
        }

        /// <summary>
        /// Reset zoom
        /// </summary>
        private void ResetZoom()
        {
            // Puts both axes back to the setting's manual limits, or refits them when IsAutoLimit
            // is on, then retunes ticks. Does nothing without data.
            if (this.ViewModel.DataSeriesList == null || this.ViewModel.DataSeriesList.Count == 0)
            {
                return;
            }

            this.m_isAdjusting = true;
            this.m_isZoomed = false;
            // Manual X limits are used only when Min < Max. The automatic branch uses the same
            // 10%, 2% and 0.2 buffer rules as CreateDataSeries.
            if (!this.CurrentChartSetting.AxisSettings[0].IsAutoLimit && this.CurrentChartSetting.AxisSettings[0].Min < this.CurrentChartSetting.AxisSettings[0].Max)
            {
                chart.XAxis.VisibleRange = new DoubleRange(this.CurrentChartSetting.AxisSettings[0].Min, this.CurrentChartSetting.AxisSettings[0].Max);
            }
            else if (this.CurrentChartSetting.AxisSettings[0].IsAutoLimit && this.ViewModel.DataSeriesList.Count > 0)
            {
                double XBuffer;
                double minValueX = this.ViewModel.DataSeriesList.Min(series => series.XValues.DefaultIfEmpty(1.0).Min());
                double maxValueX = this.ViewModel.DataSeriesList.Max(series => series.XValues.DefaultIfEmpty(1.0).Max());

                if (minValueX != maxValueX)
                {
                    XBuffer = System.Math.Abs((maxValueX - minValueX) * 0.1);
                }
                else
                {
                    XBuffer = System.Math.Abs(maxValueX * 0.02);
                    if (XBuffer == 0)
                    {
                        XBuffer = 0.2;
                    }
                }

                minValueX -= XBuffer;
                maxValueX += XBuffer;

                chart.XAxis.VisibleRange = new DoubleRange(minValueX, maxValueX);
                this.CurrentChartSetting.AxisSettings[0].Min = minValueX;
                this.CurrentChartSetting.AxisSettings[0].Max = maxValueX;

                this.m_minX = minValueX;
                this.m_maxX = maxValueX;
            }

            // Y mirrors X, except that automatic linear limits come from ZoomExtentsY and
            // logarithmic ones from the smallest and largest positive values.
            if (!this.CurrentChartSetting.AxisSettings[1].IsAutoLimit && this.CurrentChartSetting.AxisSettings[1].Min < this.CurrentChartSetting.AxisSettings[1].Max)
            {
                chart.YAxis.VisibleRange = new DoubleRange(this.CurrentChartSetting.AxisSettings[1].Min, this.CurrentChartSetting.AxisSettings[1].Max);
            }
            else if (this.CurrentChartSetting.AxisSettings[1].IsAutoLimit && this.ViewModel.DataSeriesList.Count > 0)
            {
                if (!this.CurrentChartSetting.AxisSettings[1].IsLogarithmic)
                {
                    this.chart.ZoomExtentsY();
                    DoubleRange range = this.chart.YAxis.VisibleRange as DoubleRange;
                    this.CurrentChartSetting.AxisSettings[1].Min = range.Min;
                    this.CurrentChartSetting.AxisSettings[1].Max = range.Max;
                    m_minY = range.Min;
                    m_maxY = range.Max;
                }
                else
                {
                    double min, max;
                    min = 0;
                    max = 0;
                    foreach (DataSeriesInfo dataSeries in this.ViewModel.DataSeriesList)
                    {
                        foreach (double y_value in dataSeries.Values)
                        {
                            double y = y_value;
                            if (y <= 0.0)
                            {
                                continue;
                            }

                            if (min > y || min == 0.0)
                            {
                                if (y > 0.0)
                                {
                                    min = y;
                                }
                            }

                            if (max < y || max == 0.0)
                            {
                                max = y;
                            }
                        }
                    }

                    // Logarithmic limits are stored only when there are two distinct positive
                    // values. In this branch only the setting and the captured limits change; the
                    // chart range is not assigned directly.
                    if (max > min)
                    {
                        this.CurrentChartSetting.AxisSettings[1].Min = min;
                        this.CurrentChartSetting.AxisSettings[1].Max = max;
                        m_minY = min;
                        m_maxY = max;
                    }
                }
            }

            this.m_isAdjusting = false;

            MinMaxCalculationHelper.GetXAxisMinMax(this.ViewModel.DataSeriesList,
                                                    this.CurrentChartSetting,
                                                    out this.m_extentMin,
                                                    out this.m_extentMax,
                                                    true);
            this.XAxis_SetMajorDeltaAndTextFormatting(this.m_extentMin, this.m_extentMax);

            MinMaxCalculationHelper.GetYAxisMinMax(this.ViewModel.DataSeriesList,
                                                    this.CurrentChartSetting,
                                                    out this.m_extentMin,
                                                    out this.m_extentMax);
            this.YAxis_SetMajorDeltaAndTextFormatting(this.m_extentMin, this.m_extentMax);
        }
        #endregion

        /// <summary>
        /// Update data series
        /// </summary> 
        /// <param name="rectangleZone">rectangle zone data</param>
        /// <param name="isAdded">rectangle added?</param>
        private void UpdateDataSeries(RectangleZoneData rectangleZone, bool isAdded)
        {
            // Called by the view model when a zone is added (isAdded) or removed. On add, every
            // included series inside the zone joins it. On remove, series of that group move to
            // the first other zone containing them or become excluded. Series in m_removedList are
            // never touched, and SetExcludedDataPoint is published afterwards.
            foreach (IRenderableSeries renderableSeries in this.chart.RenderableSeries)
            {
                XyScatterRenderableSeries data = renderableSeries as XyScatterRenderableSeries;
                DataSeriesInfo dataSeries = data.Tag as DataSeriesInfo;
                string[] detailsForLabel = dataSeries.Details.Split(':');
                if (!this.m_removedList.Contains(dataSeries.SeriesInfo))
                {
                    if (isAdded)
                    {
                        if (this.CheckInRange(dataSeries, rectangleZone))
                        {
                            this.GetShapeForDataSeries(rectangleZone.AlleleGroup, data);
                            dataSeries.Details = detailsForLabel[0] + ":" + detailsForLabel[1] + ": " + this.ViewModel.GetAlleleGroupName(rectangleZone.AlleleGroup);
                            dataSeries.SeriesInfo.Target = rectangleZone.AlleleGroup.ToString();

                            this.ViewModel.UpdateAlleleGroupInModel(dataSeries, true);
                        }
                    }
                    else if (dataSeries.SeriesInfo.Target == rectangleZone.AlleleGroup.ToString())
                    {
                        // Rectangle is removed, so update data series
                        bool isInRange = false;
                        foreach (RectangleZoneData data1 in this.ViewModel.RectangleZones)
                        {
                            // The zone being removed is skipped even if it is still in
                            // RectangleZones.
                            if (data1 != rectangleZone)
                            {
                                if (this.CheckInRange(dataSeries, data1))
                                {
                                    this.GetShapeForDataSeries(data1.AlleleGroup, data);
                                    dataSeries.Details = detailsForLabel[0] + ":" + detailsForLabel[1] + ": " + this.ViewModel.GetAlleleGroupName(data1.AlleleGroup);
                                    dataSeries.SeriesInfo.Target = data1.AlleleGroup.ToString();

                                    this.ViewModel.UpdateAlleleGroupInModel(dataSeries, true);
                                    isInRange = true;
                                    break;
                                }
                            }
                        }

                        if (!isInRange)
                        {
                            this.GetShapeForDataSeries(AlleleGroup.AlleleExcluded, data);
                            this.SetRemovedDataSeriesDetails(dataSeries);
                            this.ViewModel.UpdateAlleleGroupInModel(dataSeries, false);

                            // When no double-click exclusion exists, the excluded legend entry is
                            // requested and the temporary flag is set.
                            if (this.m_removedList.Count == 0)
                            {
                                this.ViewModel.AddLegend();
                                this.m_hasTempRemovedPoint = true;
                            }
                        }
                    }
                }
            }

            if (this.ViewModel.EventAggregator != null)
            {
                this.ViewModel.EventAggregator.GetEvent<AlleleDiscriminationChangedEvent>().Publish(new KeyValuePair<string, Tuple<int, AlleleDiscriminationSettingsProperty>>(ViewModel.Key, Tuple.Create<int, AlleleDiscriminationSettingsProperty>(ViewModel.PlateIndex, AlleleDiscriminationSettingsProperty.SetExcludedDataPoint)));
            }
        }

        /// <summary>
        /// Update all the series when the first or add a new rect have been added
        /// </summary> 
        private void UpdateAllSeries()
        {
            // Reclassifies every series against all zones, including series in m_removedList. With
            // no zones, every series becomes excluded. Otherwise a series stays in its own group's
            // zone if it lies inside it, else moves to the first other zone containing it, else
            // becomes excluded.
            using (this.chart.SuspendUpdates())
            {
                // check each datapoint within all the rects
                foreach (IRenderableSeries renderableSeries in this.chart.RenderableSeries)
                {
                    XyScatterRenderableSeries data = renderableSeries as XyScatterRenderableSeries;

                    DataSeriesInfo dataSeries = data.Tag as DataSeriesInfo;
                    string[] detailsForLabel = dataSeries.Details.Split(':');
                    RectangleZoneData rectZone = null;

                    if (this.ViewModel.RectangleZones.Count == 0)
                    {
                        this.GetShapeForDataSeries(AlleleGroup.AlleleExcluded, data);
                        this.SetRemovedDataSeriesDetails(dataSeries);
                        this.ViewModel.UpdateAlleleGroupInModel(dataSeries, false);
                        if (this.m_removedList.Count == 0)
                        {
                            this.ViewModel.AddLegend();
                            this.m_hasTempRemovedPoint = true;
                        }
                    }
                    else
                    { 
                        foreach (var rectData in this.ViewModel.RectangleZones)
                        {
                            if (rectData.AlleleGroup.ToString() == dataSeries.SeriesInfo.Target)
                            {
                                rectZone = rectData;
                                break;
                            }
                        }

                        if (rectZone == null || !this.CheckInRange(dataSeries, rectZone))
                        {
                            bool isInRange = false;

                            foreach (RectangleZoneData data1 in this.ViewModel.RectangleZones)
                            {
                                if (rectZone == null || data1 != rectZone)
                                {
                                    if (this.CheckInRange(dataSeries, data1))
                                    {
                                        this.GetShapeForDataSeries(data1.AlleleGroup, data);
                                        // This path labels the series with the zone's Name,
                                        // whereas the other paths use GetAlleleGroupName.
                                        dataSeries.Details = string.Format("{0}:{1}: {2}", detailsForLabel[0], detailsForLabel[1], data1.Name);
                                        dataSeries.SeriesInfo.Target = data1.AlleleGroup.ToString();

                                        this.ViewModel.UpdateAlleleGroupInModel(dataSeries, true);
                                        isInRange = true;
                                        break;
                                    }
                                }
                            }

                            if (!isInRange)
                            {
                                this.GetShapeForDataSeries(AlleleGroup.AlleleExcluded, data);
                                this.SetRemovedDataSeriesDetails(dataSeries);
                                this.ViewModel.UpdateAlleleGroupInModel(dataSeries, false);
                                if (this.m_removedList.Count == 0)
                                {
                                    this.ViewModel.AddLegend();
                                    this.m_hasTempRemovedPoint = true;
                                }
                            }
                        }
                    }
                }
            }

            if (this.ViewModel.EventAggregator != null)
            {
                this.ViewModel.EventAggregator.GetEvent<AlleleDiscriminationChangedEvent>().Publish(new KeyValuePair<string, Tuple<int, AlleleDiscriminationSettingsProperty>>(ViewModel.Key, Tuple.Create<int, AlleleDiscriminationSettingsProperty>(ViewModel.PlateIndex, AlleleDiscriminationSettingsProperty.SetExcludedDataPoint)));
            }
        }

        /// <summary>
        /// Update ChartSetting's legend list
        /// </summary>
        private void UpdateLegend()
        {
            // If the current setting is null or the list does not contain any items, exit
            if (this.CurrentChartSetting == null || this.CurrentChartSetting.LegendList.Count == 0)
            {
                return;
            }

            // If an item in the visual list has been adjusted or the current setting was a default,
            // update the item in the list, otherwise leave it alone
            if (this.CurrentChartSetting.IsValueAdjusted || this.CurrentChartSetting.IsReset)
            {
                // Legend colours and labels are pushed into the view model only when the setting
                // is marked adjusted or reset. Each entry with a Target must name an AlleleGroup.
                AlleleGroup groupEnum;

                foreach (LegendListInfo legend in this.CurrentChartSetting.LegendList)
                {
                    if (legend.SeriesInfo.Target != null)
                    {
                        groupEnum = (AlleleGroup)Enum.Parse(typeof(AlleleGroup), legend.SeriesInfo.Target);

                        this.ViewModel.UpdateAlleleGroupColor(groupEnum, legend.DataSeriesColor);

                        legend.Label_UseReplicate = legend.Label;
                        this.ViewModel.UpdateAlleleGroupName(groupEnum, legend.Label);
                    }
                }

                // The view model regenerates its legend list, and the series are rebuilt so their
                // markers pick up the new colours.
                this.ViewModel.UpdateLegendList();
                this.RefreshDataSeries();
            }
        }

        /// <summary>
        /// Update chart with new CurrentChartSetting
        /// </summary>
        private void UpdateChart()
        {
            // apply Graph Options
            this.ApplyChartSetting(ChartSettingProperty.GraphTitle.ToString());
            // Applies the whole setting by replaying each property name through the appliers,
            // starting with title, font size and background.
            this.ApplyChartSetting(ChartSettingProperty.FontSizes.ToString());
            this.ApplyChartSetting(ChartSettingProperty.BackgroundColor.ToString());

            // apply Grid Lines option
            this.ApplyChartSetting(ChartSettingProperty.GridLineColor.ToString());
            this.ApplyChartSetting(ChartSettingProperty.GridLineType.ToString());

            // apply Legend options
            if (this.ViewModel.IsManualGenotypeCalls)
            {
                // The legend list is applied only for manual genotype calls, and it can rebuild
                // the series through UpdateLegend.
                this.ApplyChartSetting(ChartSettingProperty.LegendList.ToString());
            }

            this.ApplyChartSetting(ChartSettingProperty.LegendPosition.ToString());
            this.ApplyChartSetting(ChartSettingProperty.ShowGridLinesType.ToString());
            this.ApplyChartSetting(ChartSettingProperty.ShowLegend.ToString());
            this.ApplyChartSetting(ChartSettingProperty.PlotLocationSetting.ToString());

            // apply X Axis options
            if (this.CurrentChartSetting.AxisSettings[0].AxisMarker != null)
            {
                this.ApplyChartAxis0Setting(ChartSettingProperty.AxisMarker.ToString());
            }
            // For the X axis, IsAutoLimit is applied before Min and Max. Because the Min/Max
            // branch runs last, the final visible range is the setting's Min..Max whenever Min <
            // Max, even with auto limits on.
            this.ApplyChartAxis0Setting(ChartSettingProperty.IsAutoLimit.ToString());
            this.ApplyChartAxis0Setting(ChartSettingProperty.IsLogarithmic.ToString());
            this.ApplyChartAxis0Setting(ChartSettingProperty.IsReversed.ToString());
            this.ApplyChartAxis0Setting(ChartSettingProperty.Max.ToString());
            this.ApplyChartAxis0Setting(ChartSettingProperty.Min.ToString());

            // apply Y Axis options
            if (this.CurrentChartSetting.AxisSettings[1].AxisMarker != null)
            {
                this.ApplyChartAxis1Setting(ChartSettingProperty.AxisMarker.ToString());
            }
            this.ApplyChartAxis1Setting(ChartSettingProperty.IsAutoLimit.ToString());
            // For the Y axis, IsLogarithmic rebuilds all series during this replay.
            this.ApplyChartAxis1Setting(ChartSettingProperty.IsLogarithmic.ToString());
            this.ApplyChartAxis1Setting(ChartSettingProperty.IsReversed.ToString());
            this.ApplyChartAxis1Setting(ChartSettingProperty.Max.ToString());
            this.ApplyChartAxis1Setting(ChartSettingProperty.Min.ToString());
        }

        /// <summary>
        /// Calculate the axis major delta and text format
        /// </summary>
        private void XAxis_SetMajorDeltaAndTextFormatting(double min, double max)
        {
            // Chooses a major delta of about one tenth of the span, rounded up at a power of ten,
            // plus matching label precision. 0..0.37 gives 10/0.37 ≈ 27 and log10 ≈ 1.43, so 2
            // decimals, delta RoundUp(0.037, 2) = 0.04 and format "0.00". 0..2000 gives -2
            // decimals, delta 200 and format "0". Decimals are capped at 15, and an empty or
            // inverted range falls back to delta 2 with format "0".
            if (min < max)
            {
                double extent = max - min;
                int decimalPlaces = (int)System.Math.Ceiling(System.Math.Log10(this.m_xAxisGridCount / extent));
                decimalPlaces = System.Math.Min(decimalPlaces, 15);
                this.XAxis.MaxAutoTicks = this.m_xAxisGridCount;
                this.XAxis.MajorDelta = RoundUp(extent / this.m_xAxisGridCount, decimalPlaces);
                this.XAxis.TextFormatting = this.CalculateTextFormat(decimalPlaces);
            }
            else
            {
                this.XAxis.MajorDelta = 2;
                this.XAxis.TextFormatting = "0";
            }
        }

        /// <summary>
        /// Calculate the axis major delta and text format
        /// </summary>
        private void YAxis_SetMajorDeltaAndTextFormatting(double min, double max)
        {
            // Uses the same precision rule as the X axis: decimals are ceil(log10(10 / extent)),
            // capped at 15. A valid range sets only MaxAutoTicks and the label format; the
            // fallback sets delta 1 and format "0".
            if (min < max)
            {
                double extent = max - min;
                int decimalPlaces = (int)System.Math.Ceiling(System.Math.Log10(this.m_yAxisGridCount / extent));
                decimalPlaces = System.Math.Min(decimalPlaces, 15);
                this.YAxis.MaxAutoTicks = this.m_yAxisGridCount;
                this.YAxis.TextFormatting = this.CalculateTextFormat(decimalPlaces);
            }
            else
            {
                this.YAxis.MajorDelta = 1;
                this.YAxis.TextFormatting = "0";
            }
        }

        /// <summary>
        /// Calculate decimal point precision display standard based on decimal places
        /// </summary>
        private string CalculateTextFormat(int decimalPlaces)
        {
            // Builds "0", then a point and one zero per decimal place, so 3 gives "0.000"; zero or
            // negative counts give "0".
            StringBuilder textFormat = new StringBuilder("0");
            if (decimalPlaces > 0)
            {
                textFormat.Append(".");
                for (int i = 0; i < decimalPlaces; i++)
                {
                    textFormat.Append("0");
                }
            }

            return textFormat.ToString();
        }

        /// <summary>
        /// Round up
        /// </summary>
        /// <param name="value"></param>
        /// <param name="decimals"></param> 
        private double RoundUp(double value, int decimals)
        {
            // Rounds toward positive infinity at the given number of decimals, which may be
            // negative. For example, 0.0312 with 2 decimals gives 3.12, then ceiling 4, then 0.04;
            // 200 with -2 gives 2, then 2, then 200.
            value *= System.Math.Pow(10, decimals);
            value = System.Math.Ceiling(value);
            value /= System.Math.Pow(10, decimals);
            return value;
        }
        #endregion

        /// <summary>
        /// Caps the legend at a quarter of the control in the docked direction. An 800 by 600
        /// control with the legend at the bottom allows 800 wide and 150 high; docked left, it
        /// allows 200 wide and 600 high.
        /// </summary>
        private void CheckLegendSize()
        {
            // Measures maxheight and width by quarter of plot area
            Dock legPos = DockPanel.GetDock(this.Legend);
            switch (legPos)
            {
                case Dock.Top:
                case Dock.Bottom:
                    this.Legend.MaxWidth = this.ActualWidth;
                    this.Legend.MaxHeight = this.ActualHeight / 4;
                    break;
                case Dock.Left:
                case Dock.Right:
                    this.Legend.MaxWidth = this.ActualWidth / 4;
                    this.Legend.MaxHeight = this.ActualHeight;
                    break;
                default:
                    return;
            }
        }

        #region ICleanable Members

        /// <summary>
        /// Clean up everything
        /// </summary>
        public void CleanUp()
        {
            // Teardown order: view-model and Prism hooks first, then the size handlers, then the
            // static template cache, then the chart's series, handlers and axes, and finally the
            // context menu.
            this.UnsubscribeEvents();
            this.UnsubscribeEventAggregatorEvents();
            this.SizeChanged -= UserControl_SizeChanged;
            this.Legend.SizeChanged -= UserControl_SizeChanged;

            // The template cache is static, so emptying it affects every instance; other plots
            // recreate entries on their next GetShapeForDataSeries call.
            List<AlleleGroup> keys = m_controlTemplates.Keys.ToList<AlleleGroup>();
            foreach (AlleleGroup key in keys)
            {
                if (m_controlTemplates.ContainsKey(key))
                {
                    Dictionary<System.Windows.Media.Color, System.Windows.Controls.ControlTemplate> controlTemplate = m_controlTemplates[key];
                    List<System.Windows.Media.Color> colors = controlTemplate.Keys.ToList<System.Windows.Media.Color>();
                    foreach (System.Windows.Media.Color color in colors)
                    {
                        controlTemplate.Remove(color);
                    }

                    m_controlTemplates.Remove(key);
                }
            }

            if (this.chart != null)
            {
                // Series are cleared while chart is still set, since ClearDataSeries reads it.
                // Afterwards the chart's handlers, modifier and axes are detached and the field is
                // nulled.
                this.ClearDataSeries();

                this.chart.MouseEnter -= this.Chart_MouseEnter;
                this.chart.MouseLeave -= this.Chart_MouseLeave;
                this.chart.Rendered -= this.Chart_Rendered;
                this.chart.ChartModifier = null;
                this.chart.XAxis = null;
                this.chart.YAxis = null;
                this.chart = null;
            }

            if (this.chartContextMenu != null)
            {
                this.chartContextMenu.CleanUp();
            }
        }

        #endregion
    }
}
