using Abt.Controls.SciChart;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Module.Analysis;
using Agilent.AriaMx.Module.Analysis.Views.ChartView;
using Agilent.AriaMx.ModelNew.Generic;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace Agilent.AriaMx.Module.PlateRun
{
    [Export]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    public partial class SelectedRawDataDetailsPlots : UserControl
    {
        /// <summary>
        /// Static, so shared by all instances: maps a point colour to the marker template for
        /// one-cycle scatter series. Entries are added lazily by AddDataSeries and
        /// CreateDataSeries, and every colour maps to the same EllipseControlTemplate resource.
        /// DisposeChartEvents empties it for every instance.
        /// </summary>
        private static Dictionary<Color, ControlTemplate> m_controlTemplates = new Dictionary<Color, ControlTemplate>();

        /// <summary>
        /// Bound to the chart as its DataSet in InitializeGraphSettings. Its data series are added
        /// and removed together with chart.RenderableSeries, and the two collections are paired by
        /// position.
        /// </summary>
        private DataSeriesSet<double, double> m_dataSeriesSet;
        /// <summary>
        /// The renderable series currently under the mouse. m_oldHitColor holds its colour from
        /// before it turned red, so that colour can be put back when the mouse moves off the series
        /// or leaves the chart.
        /// </summary>
        private IRenderableSeries m_hitSeries;
        private IList<IRenderableSeries> m_hitSeriesList;
        private IList<Color> m_oldHitColorList;
        private Color m_oldHitColor;
        /// <summary>
        /// Colour used for highlighted series and for the series under the mouse; the constructor
        /// sets it to red.
        /// </summary>
        private Color m_highlightedColor;

        private SelectedRawDataDetailsPlotViewModel m_viewModel;
        private IEventAggregator m_eventAggregator;
        /// <summary>
        /// Tokens from the subscriptions made in InitializeEventAggregator.
        /// UnsubscribeEventAggregatorEvents unsubscribes each one and sets it to null.
        /// </summary>
        private SubscriptionToken m_unsubscribeEventHandlersToken;
        private SubscriptionToken m_unsubscribeEventAggregatorToken;
        private SubscriptionToken m_plateRunModeChangedToken;
        /// <summary>
        /// Dash pattern for dashed grid lines. The constructor fills it with 5 and 2, meaning five
        /// units drawn and two units of gap, measured in multiples of the stroke thickness.
        /// </summary>
        private DoubleCollection m_strokeDashArray;
        /// <summary>
        /// Limits of the data itself: the X range, and the Y range padded by a buffer.
        /// CreateDataSeries and ResetZoom cache them. NaN means not yet known, and the auto-limit
        /// handlers apply them only when both ends are known.
        /// </summary>
        private double m_minX;
        private double m_maxX;
        private double m_minY;
        private double m_maxY;
        private SubscriptionToken m_resetZoomToken;
        /// <summary>
        /// Raised around programmatic VisibleRange changes so that XAxis_VisibleRangeChanged and
        /// YAxis_VisibleRangeChanged return at once instead of treating those changes as a user
        /// zoom or pan.
        /// </summary>
        private bool m_isAdjusting;
        /// <summary>
        /// Set after a user range change that did not hit both ends of the extent. While it is
        /// true, CreateDataSeries keeps the current visible ranges instead of recomputing them from
        /// the data.
        /// </summary>
        private bool m_isZoomed;
        /// <summary>
        /// True when the last rebuild found a series with exactly one value. AddDataSeries then
        /// adds scatter series, and RemoveDataSeries looks for scatter series.
        /// </summary>
        private bool m_isOneCycle;
        /// <summary>
        /// Target tick counts: used as MaxAutoTicks, and by the Y axis formatting to choose the
        /// number of decimal places.
        /// </summary>
        private int m_xAxisGridCount;
        private int m_yAxisGridCount;
        /// <summary>
        /// Scratch outputs of CalculateXMinMax and CalculateYMinMax. Both axes write to them, so
        /// they hold the extent of whichever axis was computed last.
        /// </summary>
        private double m_extentMin;
        private double m_extentMax;

        /// <summary>
        /// The last accepted X visible range and the one before it. When a zoom goes past
        /// m_xZoomLimit, the handler falls back to the previous range.
        /// </summary>
        private double m_xNewMin;
        private double m_xNewMax;
        private double m_xNewDif;
        private double m_xOldMin;
        private double m_xOldMax;
        private double m_xOldDif;
        /// <summary>
        /// Y counterparts of the X range history above, used the same way by
        /// YAxis_VisibleRangeChanged.
        /// </summary>
        private double m_yNewMin;
        private double m_yNewMax;
        private double m_yNewDif;
        private double m_yOldMin;
        private double m_yOldMax;
        private double m_yOldDif;
        /// <summary>
        /// Largest allowed ratio of the full extent width to the visible width. A value of 1400
        /// means the view can be narrowed to at most 1/1400 of the extent.
        /// </summary>
        private double m_xZoomLimit;
        private double m_yZoomLimit;

        /// <summary>
        /// Sets the defaults, builds the chart from XAML, subscribes to aggregator events and binds
        /// an empty DataSeriesSet, all before any view model is injected.
        /// </summary>
        public SelectedRawDataDetailsPlots()
        {
            this.m_hitSeriesList = new List<IRenderableSeries>();
            this.m_oldHitColorList = new List<Color>();
            this.m_highlightedColor = Colors.Red;
            this.m_strokeDashArray = new System.Windows.Media.DoubleCollection();
            // NaN marks the data limits as unknown until the first series with values are plotted.
            this.m_minX = double.NaN;
            this.m_maxX = double.NaN;
            this.m_minY = double.NaN;
            this.m_maxY = double.NaN;
            this.m_xAxisGridCount = 10;
            this.m_yAxisGridCount = 10;
            this.m_xZoomLimit = 1400;
            this.m_yZoomLimit = 1400;

            this.InitializeComponent();

            // The subscriptions are made before a view model exists. Their filters read
            // ViewModel.Key only when an event arrives.
            this.InitializeEventAggregator();
            this.InitializeGraphSettings();
            this.m_strokeDashArray.Add(5);
            this.m_strokeDashArray.Add(2);

            // The title's left margin tracks the Y axis width, so the title starts where the plot
            // area begins.
            var sender = this.chart.FindName("YAxis") as FrameworkElement;

            if (sender != null)
            {
                sender.SizeChanged += (s, e) =>
                    {
                        this.chartTitle.Margin = new Thickness((s as FrameworkElement).ActualWidth, 0, 0, 0);
                    };
            }

            // Hover highlighting. The first visible series with values that the pointer hits
            // becomes m_hitSeries and is drawn red and thick by SetHighlightedDataSeriesTopMost. A
            // series that was hit earlier is restored to its old colour and thickness 1, and the
            // well index is reported as -1.
            this.MouseMove += (s, e) =>
                {
                    bool isHit = false;

                    foreach (var dataSeries in this.chart.RenderableSeries)
                    {
                        if (dataSeries != null && dataSeries.DataSeries != null && dataSeries.IsVisible && dataSeries.DataSeries.HasValues)
                        {
                            // Hit testing uses coordinates relative to the grid-lines panel, which
                            // is the plot area, not the whole control.
                            Point p = e.GetPosition(this.chart.GridLinesPanel);
                            var hitTestInfo = dataSeries.HitTest(p, true);
                            if (hitTestInfo.IsHit)
                            {
                                // The previous hit series is restored before it is replaced.
                                // Because of this, the colour saved below is its normal colour,
                                // even when the same series is hit again.
                                if (this.m_hitSeries != null)
                                {
                                    this.m_hitSeries.SeriesColor = this.m_oldHitColor;
                                    this.m_hitSeries.StrokeThickness = 1;
                                    this.ViewModel.UpdateMouseOverWellIndex(-1);
                                }

                                isHit = true;
                                this.m_hitSeries = dataSeries;
                                this.m_oldHitColor = this.m_hitSeries.SeriesColor;
                                break;
                            }
                            else if (this.m_hitSeries == dataSeries)
                            {
                                this.m_hitSeries.SeriesColor = this.m_oldHitColor;
                                this.m_hitSeries.StrokeThickness = 1;
                                this.ViewModel.UpdateMouseOverWellIndex(-1);
                            }
                        }
                    }

                    if (isHit)
                    {
                        this.SetHighlightedDataSeriesTopMost(this.m_hitSeries);
                    }
                };
        }

        #region Property

        /// <summary>
        /// Injected through MEF. The setter detaches from any previous view model, makes the new
        /// one the DataContext, builds its chart setting through Initialize and gives it three
        /// callbacks. The getter reads the view model back from DataContext.
        /// </summary>
        [Import]
        public SelectedRawDataDetailsPlotViewModel ViewModel
        {
            set
            {
                if (this.m_viewModel != null)
                {
                    this.m_viewModel.PropertyChanged -= this.ViewModel_PropertyChanged;
                }

                this.m_viewModel = value;
                this.DataContext = value;
                // Must follow both assignments: Initialize reads ViewModel through DataContext,
                // and the CurrentChartSetting setter it calls reads m_viewModel.
                this.Initialize();

                this.m_viewModel.PropertyChanged += this.ViewModel_PropertyChanged;

                // Lets the view model run Initialize again later to pick up a fresh chart setting.
                value.InitializeChartSettings = this.Initialize;

                // The bool selects adding (true) or removing (false) a single series, so the view
                // model can change one series without a full rebuild.
                value.AddRemoveDataSeriesAction = (n1, n2) =>
                    {
                        if (n1)
                        {
                            this.AddDataSeries(n2);
                        }
                        else
                        {
                            this.RemoveDataSeries(n2);
                        }
                    };

                // Clears the cached data limits and the zoom state, so the next CreateDataSeries
                // recomputes ranges from the data. The argument is ignored.
                value.ResetGraphPropertiesAction = n =>
                {
                    this.m_minX = double.NaN;
                    this.m_maxX = double.NaN;
                    this.m_minY = double.NaN;
                    this.m_maxY = double.NaN;
                    this.m_isAdjusting = false;
                    this.m_isZoomed = false; 
                };
            }
            get
            {
                return this.DataContext as SelectedRawDataDetailsPlotViewModel;
            }
        }

        /// <summary>
        /// Stored on the view model, not on the control. The setter detaches handlers from the old
        /// setting and disposes it. It then replays every public property name of the new setting
        /// and of axis settings 0 (X) and 1 (Y) through the Apply methods, so the chart matches the
        /// new setting before its change handlers are attached.
        /// </summary>
        public ChartSetting CurrentChartSetting
        {
            get
            {
                return this.m_viewModel.VMCurrentChartSetting;
            }
            private set
            {
                if (this.m_viewModel.VMCurrentChartSetting != null)
                {
                    this.m_viewModel.VMCurrentChartSetting.PropertyChanged -= this.ChartSetting_PropertyChanged;

                    if (this.m_viewModel.VMCurrentChartSetting.AxisSettings != null && this.m_viewModel.VMCurrentChartSetting.AxisSettings.Count >= 2)
                    {
                        if (this.m_viewModel.VMCurrentChartSetting.AxisSettings[0] != null)
                        {
                            this.m_viewModel.VMCurrentChartSetting.AxisSettings[0].PropertyChanged -= this.ChartSetting_AxisSetting0_PropertyChanged;
                        }

                        if (this.m_viewModel.VMCurrentChartSetting.AxisSettings[1] != null)
                        {
                            this.m_viewModel.VMCurrentChartSetting.AxisSettings[1].PropertyChanged -= this.ChartSetting_AxisSetting1_PropertyChanged;
                        }
                    }

                    this.m_viewModel.VMCurrentChartSetting.Dispose();
                }

                this.m_viewModel.VMCurrentChartSetting = value;

                // Reflection supplies every public property name. Names the Apply methods do not
                // handle fall through to their default case, and each ApplyChartSetting call also
                // flags the report as modified.
                var chartSettingProperties = this.m_viewModel.VMCurrentChartSetting.GetType().GetProperties();

                foreach (var property in chartSettingProperties)
                {
                    this.ApplyChartSetting(property.Name);
                }

                // Precondition: the new setting has at least two axis settings, because indexes 0
                // and 1 are used here without a count check.
                var axisSetting0Properties = this.m_viewModel.VMCurrentChartSetting.AxisSettings[0].GetType().GetProperties();

                foreach (var property in axisSetting0Properties)
                {
                    this.ApplyChartAxis0Setting(property.Name);
                }

                var axisSetting1Properties = this.m_viewModel.VMCurrentChartSetting.AxisSettings[1].GetType().GetProperties();

                foreach (var property in axisSetting1Properties)
                {
                    this.ApplyChartAxis1Setting(property.Name);
                }

                if (this.m_viewModel.VMCurrentChartSetting != null)
                {
                    this.m_viewModel.VMCurrentChartSetting.PropertyChanged += this.ChartSetting_PropertyChanged;

                    if (this.m_viewModel.VMCurrentChartSetting.AxisSettings[0] != null)
                    {
                        this.m_viewModel.VMCurrentChartSetting.AxisSettings[0].PropertyChanged += this.ChartSetting_AxisSetting0_PropertyChanged;
                    }

                    if (this.m_viewModel.VMCurrentChartSetting.AxisSettings[1] != null)
                    {
                        this.m_viewModel.VMCurrentChartSetting.AxisSettings[1].PropertyChanged += this.ChartSetting_AxisSetting1_PropertyChanged;
                    }
                }

                // The context menu gets the same setting object, with this control as its
                // placement target.
                chartContextMenu.CurrentChartSetting = CurrentChartSetting;
                chartContextMenu.PlacementTarget = this;
            }
        }

        #endregion 

        #region Method        

        /// <summary>
        /// Hides axis labels and major grid lines when there is nothing to plot. CreateDataSeries
        /// turns the labels back on and reapplies the grid-line setting once data arrives.
        /// </summary>
        private void ResetChartToBlank()
        {
            this.m_isAdjusting = true;

            if (this.XAxis != null && this.YAxis != null)
            {
                this.XAxis.DrawLabels = false;
                this.XAxis.DrawMajorGridLines = false;
                this.YAxis.DrawLabels = false;
                this.YAxis.DrawMajorGridLines = false;
            }

            this.m_isAdjusting = false;
        }

        /// <summary>
        /// Adds one series for the view model's add callback: a renderable series, which is a
        /// scatter series in one-cycle mode and a line otherwise, plus its data series. Both are
        /// appended at the end of their collections, so they pair up by position.
        /// </summary>
        private void AddDataSeries(DataSeriesInfo addDataSeries)
        {
            var dataSeries = new XyDataSeries<double, double>();

            if (addDataSeries.Values.Count > 0)
            {
                dataSeries.Append(addDataSeries.XValues, new[] { addDataSeries.Values });
            }
            else
            {
                // A series with no values gets a single placeholder point at (1, 1), so the data
                // series is never empty.
                dataSeries.Append(1, new[] { 1.0 });
            }

            dataSeries.SeriesName = addDataSeries.SeriesIndex.ToString();

            if (this.m_isOneCycle)
            {
                var lineMarker = new XyScatterRenderableSeries
                {
                    Tag = addDataSeries,
                    SeriesColor = addDataSeries.IsHighlighted ? this.m_highlightedColor : addDataSeries.DataSeriesBrush.Color,
                    StrokeThickness = ChartData.GetLineStrokeThickness(addDataSeries.IsHighlighted),
                    BorderBrush = new SolidColorBrush(addDataSeries.IsHighlighted ? this.m_highlightedColor : addDataSeries.DataSeriesBrush.Color),
                };

                var pointColor = addDataSeries.IsHighlighted ? this.m_highlightedColor : addDataSeries.DataSeriesBrush.Color;

                // If the resource cannot be found, no entry is added, and the dictionary indexer
                // below then throws KeyNotFoundException.
                if (!m_controlTemplates.ContainsKey(pointColor))
                {
                    var controlTemplate = this.TryFindResource("EllipseControlTemplate") as ControlTemplate;

                    if (controlTemplate != null)
                    {
                        m_controlTemplates.Add(pointColor, controlTemplate);
                    }
                }

                lineMarker.PointMarkerTemplate = m_controlTemplates[pointColor];

                this.chart.RenderableSeries.Add(lineMarker);
            }
            else
            {
                var lineMarker = new FastLineRenderableSeries
                {
                    Tag = addDataSeries,
                    SeriesColor = addDataSeries.IsHighlighted ? this.m_highlightedColor : addDataSeries.DataSeriesBrush.Color,
                    StrokeThickness = ChartData.GetLineStrokeThickness(addDataSeries.IsHighlighted),
                };

                this.chart.RenderableSeries.Add(lineMarker);
            }

            this.m_dataSeriesSet.Add(dataSeries);
        }

        /// <summary>
        /// Removes the renderable series whose Tag is the given DataSeriesInfo (compared by
        /// reference), together with its data series. It then renumbers DataSeriesIndex so the
        /// remaining renderable series still pair with their data series by position. If the view
        /// model's list is already empty, it simply clears the chart.
        /// </summary>
        private void RemoveDataSeries(DataSeriesInfo removeDataSeries)
        {
            if (this.ViewModel.DataSeriesList.Count == 0)
            {
                // SuspendUpdates batches the removals into a single redraw when the using block
                // ends.
                using (this.chart.SuspendUpdates())
                {
                    this.ClearDataSeries();
                }

                return;
            }

            IRenderableSeries dataSeries = null;

            foreach (var renderableSeries in this.chart.RenderableSeries)
            {
                // In one-cycle mode scatter series are matched; otherwise each series is read as a
                // line series.
                if (this.m_isOneCycle && renderableSeries is XyScatterRenderableSeries)
                {
                    var lineMarker = renderableSeries as XyScatterRenderableSeries;

                    if (lineMarker.Tag != removeDataSeries)
                    {
                        continue;
                    }

                    dataSeries = renderableSeries;
                    break;
                }
                else
                {
                    var lineMarker = renderableSeries as FastLineRenderableSeries;

                    if (lineMarker.Tag == removeDataSeries)
                    {
                        dataSeries = renderableSeries;
                        break;
                    }
                }
            }

            if (dataSeries != null)
            {
                this.m_dataSeriesSet.Remove(dataSeries.DataSeries as IDataSeries<double, double>);
                this.chart.RenderableSeries.Remove(dataSeries);

                for (int i = 0; i < this.chart.RenderableSeries.Count; i++)
                {
                    this.chart.RenderableSeries[i].DataSeriesIndex = i;
                }
            }
        }

        /// <summary>
        /// Marks the hovered series as selected, widens it to 3 and paints it red, then reports the
        /// well under the mouse. The well index is the first comma-separated field of the
        /// DataSeriesInfo Tag; for example, Tag "12,1" reports well 12.
        /// </summary>
        private void SetHighlightedDataSeriesTopMost(IRenderableSeries dataSeries)
        {
            using (var dispatcher = this.chart.SuspendUpdates())
            {
                dataSeries.IsSelected = true;
                string[] indices = null;

                if (this.m_isOneCycle && dataSeries is XyScatterRenderableSeries)
                {
                    var lineMarker = dataSeries as XyScatterRenderableSeries;                            
                    lineMarker.StrokeThickness = 3;
                    lineMarker.SeriesColor = this.m_highlightedColor;
                    if (lineMarker.Tag != null)
                    {
                        var dataSeriesInfo = lineMarker.Tag as DataSeriesInfo;

                        if (dataSeriesInfo.Tag != null)
                        {
                            indices = dataSeriesInfo.Tag.ToString().Split(',');
                        }
                    }
                }
                else
                {
                    var lineMarker = dataSeries as FastLineRenderableSeries;
                    lineMarker.StrokeThickness = 3;
                    lineMarker.SeriesColor = this.m_highlightedColor;

                    if (lineMarker.Tag != null)
                    {
                        var dataSeriesInfo = lineMarker.Tag as DataSeriesInfo;

                        if (dataSeriesInfo.Tag != null)
                        {
                            indices = dataSeriesInfo.Tag.ToString().Split(',');
                        }
                    }
                }

                if (indices != null && indices.Count() > 0)
                {
                    this.ViewModel.UpdateMouseOverWellIndex(Convert.ToInt32(indices[0]));
                }
            }
        }

        /// <summary>
        /// Subscribes once, guarded by the null check, to four aggregator events. Each filter
        /// compares the payload's key with ViewModel.Key, so only the plot for this view model
        /// reacts. Reset-zoom also skips views of the multiple-experiments type. The true argument
        /// makes Prism keep strong references, so the tokens are kept and explicitly unsubscribed
        /// later.
        /// </summary>
        private void InitializeEventAggregator()
        {
            if (this.m_eventAggregator == null)
            {
                this.m_eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();

                this.m_unsubscribeEventHandlersToken = this.m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Subscribe(
                    n =>
                    {
                        this.UnsubscribeEvents();
                    },
                    ThreadOption.PublisherThread,
                    true,
                    n =>
                    {
                        return n == this.ViewModel.Key;
                    });

                this.m_unsubscribeEventAggregatorToken = this.m_eventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Subscribe(
                    n =>
                    {
                        this.UnsubscribeEventAggregatorEvents();
                    },
                    ThreadOption.PublisherThread,
                    true,
                    n =>
                    {
                        return n == this.ViewModel.Key;
                    });

                this.m_resetZoomToken = this.m_eventAggregator.GetEvent<ResetZoomChangedEvent>().Subscribe(
                    n =>
                    {
                        this.ResetZoom();
                    },
                    ThreadOption.PublisherThread,
                    true,
                    n =>
                {
                    return n.Key == this.ViewModel.Key && !this.ViewModel.IsMultipleExperimentsType;
                });

                // Only a change to StartRun rebuilds the series. This handler runs on the UI
                // thread because it touches the chart.
                this.m_plateRunModeChangedToken = this.m_eventAggregator.GetEvent<PlateRunModeChangedEvent>().Subscribe(
                    n =>
                    {
                        if (n.Value == PlateRunMode.StartRun)
                        {
                            this.RefreshDataSeries();
                        }
                    },
                    ThreadOption.UIThread,
                    true,
                    n =>
                    {
                        return n.Key == this.ViewModel.Key;
                    });
            }
        }

        /// <summary>
        /// Detaches the chart-setting handlers, disposes the setting and clears the context menu's
        /// references. Aggregator subscriptions and chart handlers stay in place until
        /// UnsubscribeEventAggregatorEvents runs.
        /// </summary>
        private void UnsubscribeEvents()
        {
            if (this.ViewModel != null)
            {
                if (this.ViewModel.VMCurrentChartSetting != null)
                {
                    this.ViewModel.VMCurrentChartSetting.PropertyChanged -= this.ChartSetting_PropertyChanged;

                    if (this.ViewModel.VMCurrentChartSetting.AxisSettings != null && this.ViewModel.VMCurrentChartSetting.AxisSettings.Count >= 2)
                    {
                        if (this.ViewModel.VMCurrentChartSetting.AxisSettings[0] != null)
                        {
                            this.ViewModel.VMCurrentChartSetting.AxisSettings[0].PropertyChanged -= this.ChartSetting_AxisSetting0_PropertyChanged;
                        }

                        if (this.ViewModel.VMCurrentChartSetting.AxisSettings[1] != null)
                        {
                            this.ViewModel.VMCurrentChartSetting.AxisSettings[1].PropertyChanged -= this.ChartSetting_AxisSetting1_PropertyChanged;
                        }
                    }

                    this.ViewModel.VMCurrentChartSetting.Dispose();
                }

                this.chartContextMenu.CurrentChartSetting = null;
                this.chartContextMenu.PlacementTarget = null;
            }
        }

        /// <summary>
        /// Final teardown. Cuts the view model's callbacks and empties the shared template cache.
        /// If the chart is still in the dock panel, it clears the series, removes the chart from
        /// the panel and detaches its handlers and axes; the Contains check makes a repeated call
        /// skip this part.
        /// </summary>
        private void DisposeChartEvents()
        {
            if (this.ViewModel != null)
            {
                this.ViewModel.PropertyChanged -= this.ViewModel_PropertyChanged;
                this.ViewModel.AddRemoveDataSeriesAction = null;
                this.ViewModel.ResetGraphPropertiesAction = null;
            }

            // The keys are copied to a list first, because a Dictionary cannot be changed while
            // its Keys are being enumerated. The cache is static, so this empties it for all
            // instances; later series fill it again.
            var colors = m_controlTemplates.Keys.ToList();

            foreach (var color in colors)
            {
                if (m_controlTemplates.ContainsKey(color))
                {
                    m_controlTemplates.Remove(color);
                }
            }

            if (this.DockPanel.Children.Contains(this.chart))
            {
                this.ClearDataSeries();

                this.DockPanel.Children.Remove(this.chart);
                this.chart.MouseLeave -= this.Chart_MouseLeave;
                this.chart.MouseEnter -= this.Chart_MouseEnter;
                this.chart.MouseDoubleClick -= this.Chart_MouseDoubleClick;
                this.chart.SizeChanged -= this.Chart_SizeChanged;
                this.chart.RenderableSeries.Clear();

                this.XAxis.VisibleRangeChanged -= this.XAxis_VisibleRangeChanged;
                this.XAxis = null;
                this.YAxis.VisibleRangeChanged -= this.YAxis_VisibleRangeChanged;
                this.YAxis = null;

                this.chart.XAxis = null;
                this.chart.YAxis = null;
            }
        }

        /// <summary>
        /// Drops each aggregator subscription whose token is still held and sets the token to null,
        /// so a repeated call skips them. It then always runs DisposeChartEvents.
        /// </summary>
        private void UnsubscribeEventAggregatorEvents()
        {
            if (this.m_eventAggregator != null)
            {
                if (this.m_unsubscribeEventHandlersToken != null)
                {
                    this.m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Unsubscribe(this.m_unsubscribeEventHandlersToken);
                    this.m_unsubscribeEventHandlersToken = null;
                }

                if (this.m_unsubscribeEventAggregatorToken != null)
                {
                    this.m_eventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Unsubscribe(this.m_unsubscribeEventAggregatorToken);
                    this.m_unsubscribeEventAggregatorToken = null;
                }

                if (this.m_resetZoomToken != null)
                {
                    this.m_eventAggregator.GetEvent<ResetZoomChangedEvent>().Unsubscribe(this.m_resetZoomToken);
                    this.m_resetZoomToken = null;
                }

                if (this.m_plateRunModeChangedToken != null)
                {
                    this.m_eventAggregator.GetEvent<PlateRunModeChangedEvent>().Unsubscribe(this.m_plateRunModeChangedToken);
                    this.m_plateRunModeChangedToken = null;
                }
            }

            this.DisposeChartEvents();
        }

        /// <summary>
        /// Binds a fresh DataSeriesSet as the chart's data set and turns auto ranging off, so
        /// visible ranges are set only by this code and by the user.
        /// </summary>
        private void InitializeGraphSettings()
        {
            this.m_dataSeriesSet = new DataSeriesSet<double, double>();
            this.chart.DataSet = this.m_dataSeriesSet;
            this.chart.XAxis.AutoRange = false;
            this.chart.YAxis.AutoRange = false;
        }

        /// <summary>
        /// Full rebuild, inside one SuspendUpdates block. It clears all series and recreates them
        /// from the view model with m_isAdjusting raised, so the range assignments in
        /// CreateDataSeries are not treated as a user zoom. It then rechecks the legend size.
        /// </summary>
        public void RefreshDataSeries()
        {
            if (this.chart == null)
            {
                return;
            }

            using (this.chart.SuspendUpdates())
            {
                this.m_isAdjusting = true;

                this.ClearDataSeries();
                this.CreateDataSeries();
                this.m_isAdjusting = false;

                this.CheckLegendSize();

            }
        }

        /// <summary>
        /// Removes every renderable series and its data series, working on a copy of the list
        /// because it removes items while iterating. The hover state is dropped first, so a series
        /// that is gone is never restored later.
        /// </summary>
        private void ClearDataSeries()
        {
            if (this.m_hitSeries != null)
            {
                this.m_hitSeries = null;
            }

            if (this.chart != null && this.chart.RenderableSeries != null)
            {
                var renderableSeries = this.chart.RenderableSeries.ToList();

                foreach (var dataSeries in renderableSeries)
                {
                    if (dataSeries != null)
                    {
                        if (dataSeries.DataSeries != null)
                        {
                            var ds = dataSeries.DataSeries as DataSeries<double, double>;

                            if (this.m_dataSeriesSet.Contains(ds))
                            {
                                this.m_dataSeriesSet.Remove(ds);
                            }
                        }

                        this.chart.RenderableSeries.Remove(dataSeries);
                    }
                }

                // Clear catches any entries the loop did not remove, such as null ones.
                if (this.chart.RenderableSeries.Count > 0)
                {
                    this.chart.RenderableSeries.Clear();
                }
            }

            // Data series that were not attached to a renderable series are cleared here.
            if (this.m_dataSeriesSet.Count > 0)
            {
                this.m_dataSeriesSet.Clear();
            }
        }

        /// <summary>
        /// Rebuilds one data series and one renderable series per DataSeriesInfo, then works out
        /// the axis ranges. Unless the user has zoomed, it takes the data limits and applies them
        /// to auto-limit axes, writing them back to the axis setting; manual linear axes show their
        /// stored Min..Max. It finishes by setting tick spacing and label formats for both axes.
        /// </summary>
        private void CreateDataSeries()
        {
            if (this.ViewModel.DataSeriesList == null || this.ViewModel.DataSeriesList.Count == 0)
            {
                this.ResetChartToBlank();
                return;
            }

            var dataSeriesCount = this.ViewModel.DataSeriesList.Count;

            if (dataSeriesCount > 0)
            {
                // Undoes ResetChartToBlank: shows the labels again and reapplies the grid lines
                // from the setting.
                if (!this.XAxis.DrawLabels || !this.YAxis.DrawLabels)
                {
                    this.XAxis.DrawLabels = true;
                    this.YAxis.DrawLabels = true;

                    this.ApplyChartSetting("ShowGridLinesType");
                }

                var dataSeries = new IDataSeries<double, double>[dataSeriesCount];
                // Each series picks scatter or line from its own value count. This flag records
                // whether any series was scatter, for later AddDataSeries and RemoveDataSeries
                // calls.
                this.m_isOneCycle = false;

                for (int i = 0; i < dataSeriesCount; i++)
                {

                    dataSeries[i] = new XyDataSeries<double, double>();
                    dataSeries[i].Append(this.ViewModel.DataSeriesList[i].XValues, new[] { this.ViewModel.DataSeriesList[i].Values });
                    dataSeries[i].SeriesName = this.ViewModel.DataSeriesList[i].Details.ToString();
                    if (this.ViewModel.DataSeriesList[i].Values.Count == 1)
                    {
                        this.m_isOneCycle = true;
                        var lineMarker = new XyScatterRenderableSeries
                        {
                            Tag = this.ViewModel.DataSeriesList[i],
                            SeriesColor = this.ViewModel.DataSeriesList[i].IsHighlighted ? this.m_highlightedColor : this.GetDataSeriesColor(this.ViewModel.DataSeriesList[i]),
                            StrokeThickness = ChartData.GetLineStrokeThickness(this.ViewModel.DataSeriesList[i].IsHighlighted),
                            BorderBrush = new SolidColorBrush(this.GetDataSeriesColor(this.ViewModel.DataSeriesList[i])),
                        };

                        // The marker template is keyed by the series' own colour, even when the
                        // series is highlighted.
                        var pointColor = this.GetDataSeriesColor(this.ViewModel.DataSeriesList[i]);

                        if (!m_controlTemplates.ContainsKey(pointColor))
                        {
                            var controlTemplate = this.TryFindResource("EllipseControlTemplate") as ControlTemplate;

                            if (controlTemplate != null)
                            {
                                m_controlTemplates.Add(pointColor, controlTemplate);
                            }
                        }

                        lineMarker.PointMarkerTemplate = m_controlTemplates[pointColor];

                        this.chart.RenderableSeries.Add(lineMarker);
                    }
                    else
                    {
                        var lineMarker = new FastLineRenderableSeries
                        {
                            Tag = this.ViewModel.DataSeriesList[i],
                            SeriesColor = this.ViewModel.DataSeriesList[i].IsHighlighted ? this.m_highlightedColor : this.GetDataSeriesColor(this.ViewModel.DataSeriesList[i]),
                            StrokeThickness = ChartData.GetLineStrokeThickness(this.ViewModel.DataSeriesList[i].IsHighlighted),
                        };

                        this.chart.RenderableSeries.Add(lineMarker);
                    }

                    // Highlight and colour changes on each series are passed to
                    // DataSeries_PropertyChanged.
                    this.ViewModel.DataSeriesList[i].PropertyChanged += this.DataSeries_PropertyChanged;
                }

                // The data series go into the set in the same order as the renderable series, so
                // each position pairs one with the other.
                this.m_dataSeriesSet.AddRange(dataSeries);
            }

            if (this.ViewModel.IsResetZoom)
            {
                this.ViewModel.IsResetZoom = false;
            }

            // Only series with values are used, so an empty series cannot make Min() or Max()
            // throw on an empty sequence.
            if (!this.m_isZoomed && this.CurrentChartSetting != null && this.ViewModel != null && this.ViewModel.DataSeriesList != null && this.ViewModel.DataSeriesList.Count != 0 && this.ViewModel.DataSeriesList.Any(series => series.Values.Count > 0))
            {
                var xMin = this.ViewModel.DataSeriesList.Where(series => series.Values.Count > 0).Select(series => series.XValues.Min()).Min();
                var xMax = this.ViewModel.DataSeriesList.Where(series => series.Values.Count > 0).Select(series => series.XValues.Max()).Max();
                var yMin = this.ViewModel.DataSeriesList.Where(series => series.Values.Count > 0).Select(series => series.Values.Min()).Min();
                var yMax = this.ViewModel.DataSeriesList.Where(series => series.Values.Count > 0).Select(series => series.Values.Max()).Max();

                // A single X value would give a zero-width range, so it is widened to 0..x+1. For
                // example, all points at x=1 give 0..2.
                if (xMin == xMax)
                {
                    xMin = 0;
                    xMax += 1;
                }

                this.m_minX = xMin;
                this.m_maxX = xMax;

                var yBuffer = 0.0;

                // The Y range is padded by 10% of its span, or 2% of the value when the range is
                // flat. For example, Y from 100 to 300 gives a buffer of 20 and a range of
                // 80..320, and a flat Y of 500 gives 490..510.
                if (yMin != yMax)
                {
                    yBuffer = System.Math.Abs((yMax - yMin) * 0.1);
                }
                else
                {
                    yBuffer = System.Math.Abs(yMax * 0.02);
                }

                this.m_minY = yMin - yBuffer;
                this.m_maxY = yMax + yBuffer;

                if (this.CurrentChartSetting.AxisSettings[0].IsAutoLimit)
                {
                    this.CurrentChartSetting.AxisSettings[0].Min = this.m_minX;
                    this.CurrentChartSetting.AxisSettings[0].Max = this.m_maxX;
                    this.chart.XAxis.VisibleRange = new DoubleRange(this.m_minX, this.m_maxX);
                }
                else
                {
                    // For a manual axis, the stored limits are shown only when the axis is linear;
                    // a logarithmic axis keeps its current range.
                    if (this.CurrentChartSetting.AxisSettings[0].IsLogarithmic == false && this.CurrentChartSetting.AxisSettings[0].IsAutoLimit == false)
                    {
                        this.chart.XAxis.VisibleRange = new DoubleRange(this.CurrentChartSetting.AxisSettings[0].Min, this.CurrentChartSetting.AxisSettings[0].Max);
                    }
                }

                if (this.CurrentChartSetting.AxisSettings[1].IsAutoLimit)
                {
                    this.chart.YAxis.VisibleRange = new DoubleRange(this.m_minY, this.m_maxY);
                    this.CurrentChartSetting.AxisSettings[1].Min = this.m_minY;
                    this.CurrentChartSetting.AxisSettings[1].Max = this.m_maxY;
                }
                else
                {
                    if (this.CurrentChartSetting.AxisSettings[1].IsLogarithmic == false && this.CurrentChartSetting.AxisSettings[1].IsAutoLimit == false)
                    {
                        this.chart.YAxis.VisibleRange = new DoubleRange(this.CurrentChartSetting.AxisSettings[1].Min, this.CurrentChartSetting.AxisSettings[1].Max);
                    }
                }
            }

            // If the limits are still unknown, the current visible ranges are taken as the limits
            // instead.
            if (double.IsNaN(this.m_minX))
            {
                this.m_minX = ((DoubleRange)this.chart.XAxis.VisibleRange).Min;
                this.m_maxX = ((DoubleRange)this.chart.XAxis.VisibleRange).Max;
                this.m_minY = ((DoubleRange)this.chart.YAxis.VisibleRange).Min;
                this.m_maxY = ((DoubleRange)this.chart.YAxis.VisibleRange).Max;
            }          

            if (this.ViewModel.IsResetZoom)
            {
                this.ViewModel.IsResetZoom = false;
            }

            // Both axes share m_extentMin and m_extentMax, so each pair is used right after it is
            // computed.
            this.CalculateXMinMax(out this.m_extentMin, out this.m_extentMax);
            this.XAxis_SetMajorDeltaAndTextFormatting(this.m_extentMin, this.m_extentMax);

            this.CalculateYMinMax(out this.m_extentMin, out this.m_extentMax);
            this.YAxis_SetMajorDeltaAndTextFormatting(this.m_extentMin, this.m_extentMax);
        }

        /// <summary>
        /// Maps view-model property changes onto the chart. A new series list triggers a full
        /// rebuild, and the two format properties set the axis label formats; other names are
        /// ignored.
        /// </summary>
        private void UpdateChartProperty(string propertyName)
        {
            switch (propertyName)
            {
                case "DataSeriesList":
                    this.RefreshDataSeries();
                    break;
                case "XAxisMajorValueFormat":
                    this.chart.XAxis.TextFormatting = this.ViewModel.XAxisMajorValueFormat;
                    break;
                case "YAxisMajorValueFormat":
                    this.chart.YAxis.TextFormatting = this.ViewModel.YAxisMajorValueFormat;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Moves a series to the end of both collections, so it is drawn last and appears on top.
        /// It removes the pair, renumbers DataSeriesIndex for the rest, then adds the data series
        /// and the renderable series back at the end.
        /// </summary>
        private void SetHighlightedDataSeriesToTopMost(IRenderableSeries series)
        {
            var dataSeries = series.DataSeries as DataSeries<double, double>;
            this.m_dataSeriesSet.Remove(series.DataSeries as DataSeries<double, double>);
            this.chart.RenderableSeries.Remove(series);

            for (int i = 0; i < this.chart.RenderableSeries.Count; i++)
            {
                this.chart.RenderableSeries[i].DataSeriesIndex = i;
            }

            series.DataSeries = dataSeries;
            this.m_dataSeriesSet.Add(dataSeries);
            this.chart.RenderableSeries.Add(series);
        }

        /// <summary>
        /// Caps the legend at a third of the control along its docked direction and at the full
        /// control size across it. For example, in a 600-pixel-high control with the legend at the
        /// top, the height cap of 200 is set once the legend grows past 200.
        /// </summary>
        private void CheckLegendSize()
        {
            var dock = DockPanel.GetDock(this.Legend);

            switch (dock)
            {
                case Dock.Top:
                case Dock.Bottom:
                    if (this.Legend.ActualHeight > this.ActualHeight / 3)
                    {
                        this.Legend.MaxHeight = this.ActualHeight / 3;
                    }

                    this.Legend.MaxWidth = this.ActualWidth;
                    break;

                case Dock.Left:
                case Dock.Right:
                    if (this.Legend.ActualWidth > this.ActualWidth / 3)
                    {
                        this.Legend.MaxWidth = this.ActualWidth / 3;
                    }

                    this.Legend.MaxHeight = this.ActualHeight;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Without a multi-plate model, a new raw-data chart setting is created. Otherwise the
        /// setting for this plate index is taken from the analysis model's ChartSettings. Assigning
        /// CurrentChartSetting applies the setting to the chart and attaches its handlers.
        /// </summary>
        void Initialize()
        {
            if (this.ViewModel.MultiPlateRunScreenSetModel == null)
            {
                this.CurrentChartSetting = new ChartSetting(ChartSettingKey.RawDataPlot);
            }
            else
            {
                this.CurrentChartSetting = this.ViewModel.MultiPlateRunScreenSetModel.AnalysisModel.ChartSettings[ChartSettingKey.RawDataPlot, this.ViewModel.PlateIndex];
            }
        }

        /// <summary>
        /// Applies one chart-setting property by name. It is called for every property when a
        /// setting is assigned and again from PropertyChanged. Whatever the name, it ends by
        /// flagging the report image as modified.
        /// </summary>
        public void ApplyChartSetting(string propertyName)
        {
            switch (propertyName)
            {
                case "GraphTitle":

                    break;

                case "FontSizes":
                    this.Legend.FontSize = this.CurrentChartSetting.FontSizes;
                    break;

                // Position and visibility are handled together. Re-docking changes which direction
                // CheckLegendSize caps.
                case "LegendPosition":
                case "ShowLegend":
                    this.Legend.Visibility = this.CurrentChartSetting.ShowLegend ? Visibility.Visible : Visibility.Collapsed;

                    switch (this.CurrentChartSetting.LegendPosition)
                    {
                        case AnchorStyles.Bottom:
                            DockPanel.SetDock(this.Legend, Dock.Bottom);
                            break;

                        case AnchorStyles.Left:
                            DockPanel.SetDock(this.Legend, Dock.Left);
                            break;

                        case AnchorStyles.Right:
                            DockPanel.SetDock(this.Legend, Dock.Right);
                            break;

                        case AnchorStyles.Top:
                            DockPanel.SetDock(this.Legend, Dock.Top);
                            break;
                    }

                    this.CheckLegendSize();

                    break;

                case "GridLineType":
                case "GridLineColor":

                    // A new Style targeting Line is built on each change, because a Style cannot
                    // be altered once it is in use. Both axes share it.
                    var gridlineStyle = new Style
                    {
                        TargetType = typeof(Line)
                    };

                    gridlineStyle.Setters.Add(new Setter(Shape.StrokeProperty, ShareResources.GetBrush(this.CurrentChartSetting.GridLineColor)));

                    if (this.CurrentChartSetting.GridLineType == GridLineType.Dashed)
                    {
                        gridlineStyle.Setters.Add(new Setter(Shape.StrokeDashArrayProperty, m_strokeDashArray));
                    }

                    this.chart.YAxis.MajorGridLineStyle = gridlineStyle;
                    this.chart.XAxis.MajorGridLineStyle = gridlineStyle;

                    break;

                // Any other value of ShowGridLinesType leaves the grid lines as they are.
                case "ShowGridLinesType":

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

                    Style gridLinesPanelStyle = new Style()
                    {
                        TargetType = typeof(GridLinesPanel),
                    };

                    gridLinesPanelStyle.Setters.Add(new Setter(Control.BackgroundProperty, ShareResources.GetBrush(this.CurrentChartSetting.BackgroundColor)));
                    gridLinesPanelStyle.Setters.Add(new Setter(Control.BorderBrushProperty, ShareResources.GetBrush("#445")));
                    this.chart.GridLinesPanelStyle = gridLinesPanelStyle;

                    break;

                // Acts as a one-shot trigger: it resets the zoom and clears itself. If clearing it
                // raises PropertyChanged, the call lands here again with false and does nothing.
                case "IsRestoreDefault":
                    if (this.CurrentChartSetting.IsRestoreDefault)
                    {
                        this.ResetZoom();
                        this.CurrentChartSetting.IsRestoreDefault = false;
                    }

                    break;
                default:
                    break;
            }

            this.PublishPlotImageModifiedEvent();
        }

        /// <summary>
        /// Drops the user zoom. Manual axes with Min below Max go back to their stored limits.
        /// Auto-limit axes are recomputed from all series, with the same single-value widening and
        /// Y padding as CreateDataSeries, and written back to the setting and the cache. Tick
        /// spacing and formats are then refreshed.
        /// </summary>
        private void ResetZoom()
        {
            this.m_isAdjusting = true;
            // Clearing m_isZoomed lets the next rebuild recompute ranges from the data.
            this.m_isZoomed = false;

            if ( !this.CurrentChartSetting.AxisSettings[0].IsAutoLimit && this.CurrentChartSetting.AxisSettings[0].Min < this.CurrentChartSetting.AxisSettings[0].Max )
            {
                this.chart.XAxis.VisibleRange = new DoubleRange( this.CurrentChartSetting.AxisSettings[0].Min, this.CurrentChartSetting.AxisSettings[0].Max );
            }
            else if ( this.CurrentChartSetting.AxisSettings[0].IsAutoLimit && this.ViewModel.DataSeriesList.Count > 0 )
            {
                var xMin = this.ViewModel.DataSeriesList.Select( series => series.XValues.Min() ).Min();
                var xMax = this.ViewModel.DataSeriesList.Select( series => series.XValues.Max() ).Max();

                if (xMin == xMax)
                {
                    xMin = 0;
                    xMax += 1;
                }

                this.chart.XAxis.VisibleRange = new DoubleRange( xMin, xMax );
                this.CurrentChartSetting.AxisSettings[0].Min = xMin;
                this.CurrentChartSetting.AxisSettings[0].Max = xMax;

                this.m_minX = xMin;
                this.m_maxX = xMax;
            }

            if ( !this.CurrentChartSetting.AxisSettings[1].IsAutoLimit && this.CurrentChartSetting.AxisSettings[1].Min < this.CurrentChartSetting.AxisSettings[1].Max )
            {
                this.chart.YAxis.VisibleRange = new DoubleRange( this.CurrentChartSetting.AxisSettings[1].Min, this.CurrentChartSetting.AxisSettings[1].Max );
            }
            else if ( this.CurrentChartSetting.AxisSettings[1].IsAutoLimit && this.ViewModel.DataSeriesList.Count > 0 )
            {
                var yMin = this.ViewModel.DataSeriesList.Select( series => series.Values.Min() ).Min();
                var yMax = this.ViewModel.DataSeriesList.Select( series => series.Values.Max() ).Max();

                double yBuffer;
                if (yMin != yMax)
                {
                    yBuffer = System.Math.Abs((yMax - yMin) * 0.1);
                }
                else
                {
                    yBuffer = System.Math.Abs(yMax * 0.02);
                }

                yMin -= yBuffer;
                yMax += yBuffer;

                this.m_minY = yMin;
                this.m_maxY = yMax;

                this.chart.YAxis.VisibleRange = new DoubleRange(this.m_minY, this.m_maxY);
                this.CurrentChartSetting.AxisSettings[1].Min = this.m_minY;
                this.CurrentChartSetting.AxisSettings[1].Max = this.m_maxY;
            }

            this.m_isAdjusting = false;
            this.CalculateXMinMax(out this.m_extentMin, out this.m_extentMax);
            this.XAxis_SetMajorDeltaAndTextFormatting(this.m_extentMin, this.m_extentMax);

            this.CalculateYMinMax(out this.m_extentMin, out this.m_extentMax);
            this.YAxis_SetMajorDeltaAndTextFormatting(this.m_extentMin, this.m_extentMax);
        }

        /// <summary>
        /// Returns the X extent that the range handler clamps to: the stored manual limits, or the
        /// data limits for an auto-limit axis, with a single X value widened to 0..x+1. If neither
        /// case applies, the result is 0..0. Without a chart setting, the cached m_minX and m_maxX
        /// are returned.
        /// </summary>
        private void CalculateXMinMax(out double minX, out double maxX)
        {
            double tempMinX = 0;
            double tempMaxX = 0;

            if (this.CurrentChartSetting != null)
            {
                if (!this.CurrentChartSetting.AxisSettings[0].IsAutoLimit && this.CurrentChartSetting.AxisSettings[0].Min < this.CurrentChartSetting.AxisSettings[0].Max)
                {
                    tempMinX = this.CurrentChartSetting.AxisSettings[0].Min;
                    tempMaxX = this.CurrentChartSetting.AxisSettings[0].Max;
                }
                else if (this.CurrentChartSetting.AxisSettings[0].IsAutoLimit && this.ViewModel.DataSeriesList != null && this.ViewModel.DataSeriesList.Count > 0 && this.ViewModel.DataSeriesList.Any(series => series.Values.Count > 0))
                {
                    tempMinX = this.ViewModel.DataSeriesList.Where(series => series.Values.Count > 0).Select(series => series.XValues.Min()).Min();
                    tempMaxX = this.ViewModel.DataSeriesList.Where(series => series.Values.Count > 0).Select(series => series.XValues.Max()).Max();

                    if (tempMinX == tempMaxX)
                    {
                        tempMinX = 0;
                        tempMaxX += 1;
                    }
                }
            }
            else
            {
                tempMinX = this.m_minX;
                tempMaxX = this.m_maxX;
            }

            minX = tempMinX;
            maxX = tempMaxX;
        }

        /// <summary>
        /// Same as CalculateXMinMax but for Y, with the data limits padded by 10% of the span, or
        /// by 2% of the value when all values are equal. For example, values from 2 to 4 give an
        /// extent of 1.8..4.2.
        /// </summary>
        private void CalculateYMinMax(out double minY, out double maxY)
        {
            double tempMinY = 0;
            double tempMaxY = 0;

            if (this.CurrentChartSetting != null)
            {
                if (!this.CurrentChartSetting.AxisSettings[1].IsAutoLimit && this.CurrentChartSetting.AxisSettings[1].Min < this.CurrentChartSetting.AxisSettings[1].Max)
                {
                    tempMinY = this.CurrentChartSetting.AxisSettings[1].Min;
                    tempMaxY = this.CurrentChartSetting.AxisSettings[1].Max;
                }
                else if (this.CurrentChartSetting.AxisSettings[1].IsAutoLimit && this.ViewModel.DataSeriesList != null && this.ViewModel.DataSeriesList.Count > 0 && this.ViewModel.DataSeriesList.Any(series => series.Values.Count > 0))
                {
                    tempMinY = this.ViewModel.DataSeriesList.Where(series => series.Values.Count > 0).Select(series => series.Values.Min()).Min();
                    tempMaxY = this.ViewModel.DataSeriesList.Where(series => series.Values.Count > 0).Select(series => series.Values.Max()).Max();

                    var yBuffer = 0.0;

                    if (tempMinY != tempMaxY)
                    {
                        yBuffer = (tempMaxY - tempMinY) * 0.1;
                    }
                    else
                    {
                        yBuffer = tempMaxY * 0.02;
                    }

                    tempMinY -= yBuffer;
                    tempMaxY += yBuffer;
                }
            }
            else
            {
                tempMinY = this.m_minY;
                tempMaxY = this.m_maxY;
            }

            minY = tempMinY;
            maxY = tempMaxY;
        }

        private void RestoreDefaultSetting()
        {

        }

        /// <summary>
        /// Applies one X axis setting by name. IsReversed flips the coordinates. IsAutoLimit and
        /// Min/Max change the visible range with m_isAdjusting raised, and they clear the zoom
        /// state.
        /// </summary>
        public void ApplyChartAxis0Setting(string propertyName)
        {
            var chartAxisSetting = this.CurrentChartSetting.AxisSettings[0];

            switch (propertyName)
            {
                case "IsReversed":
                    if (chartAxisSetting.IsReversed)
                    {
                        this.XAxis.FlipCoordinates = true;
                    }
                    else
                    {
                        this.XAxis.FlipCoordinates = false;
                    }

                    break;

                case "IsAutoLimit":
                    this.m_isAdjusting = true;
                    this.m_isZoomed = false;

                    if (chartAxisSetting.IsAutoLimit)
                    {
                        // The cached limits exist only after a rebuild with data. When they exist,
                        // they also become the setting's default X limits.
                        if (!double.IsNaN(this.m_minX) && !double.IsNaN(this.m_maxX))
                        {
                            this.chart.XAxis.VisibleRange = new DoubleRange(this.m_minX, this.m_maxX);
                            this.CurrentChartSetting.DefaultXmax = this.m_maxX;
                            this.CurrentChartSetting.DefaultXmin = this.m_minX;

                            this.CurrentChartSetting.SetDefaultAxisLimits(AxesRange.XMin);
                            this.CurrentChartSetting.SetDefaultAxisLimits(AxesRange.XMax);
                        }
                    }
                    else
                    {
                        this.chart.XAxis.VisibleRange = new DoubleRange(chartAxisSetting.Min, chartAxisSetting.Max);
                    }

                    this.m_isAdjusting = false;

                    break;

                case "Min":
                case "Max":
                    this.m_isAdjusting = true;
                    this.m_isZoomed = false;

                    // A range whose Min is not below Max is ignored. For example, typing a Min
                    // above the current Max leaves the view as it is.
                    if (chartAxisSetting.Min < chartAxisSetting.Max)
                    {
                        this.chart.XAxis.VisibleRange = new DoubleRange(chartAxisSetting.Min, chartAxisSetting.Max);
                        this.XAxis_SetMajorDeltaAndTextFormatting(chartAxisSetting.Min, chartAxisSetting.Max);
                    }

                    this.m_isAdjusting = false;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Y counterpart of ApplyChartAxis0Setting, plus IsLogarithmic: turning it off puts the Y
        /// axis back in linear mode.
        /// </summary>
        public void ApplyChartAxis1Setting(string propertyName)
        {
            var chartAxisSetting = this.CurrentChartSetting.AxisSettings[1];

            switch (propertyName)
            {

                case "IsReversed":
                    if (chartAxisSetting.IsReversed)
                    {
                        this.YAxis.FlipCoordinates = true;
                    }
                    else
                    {
                        this.YAxis.FlipCoordinates = false;
                    }

                    break;

                case "IsLogarithmic":
                    if (!chartAxisSetting.IsLogarithmic)
                    {
                        this.chart.YAxis.AxisMode = AxisMode.Linear;                                                
                    }

                    break;

                case "IsAutoLimit":
                    this.m_isAdjusting = true;
                    this.m_isZoomed = false;

                    if (chartAxisSetting.IsAutoLimit)
                    {
                        // When the cached Y limits are known, they are shown and stored as the
                        // setting's default Y limits.
                        if (!double.IsNaN(this.m_minY) && !double.IsNaN(this.m_maxY))
                            {
                                this.chart.YAxis.VisibleRange = new DoubleRange(this.m_minY, this.m_maxY);
                                this.CurrentChartSetting.DefaultYmin = this.m_minY;
                                this.CurrentChartSetting.DefaultYmax = this.m_maxY;

                                this.CurrentChartSetting.SetDefaultAxisLimits(AxesRange.YMin);
                                this.CurrentChartSetting.SetDefaultAxisLimits(AxesRange.YMax);
                            }
                    }
                    else
                    {
                        this.chart.YAxis.VisibleRange = new DoubleRange(chartAxisSetting.Min, chartAxisSetting.Max);
                    }
                    
                    this.m_isAdjusting = false;
                    break;

                case "Min":
                case "Max":

                    this.m_isAdjusting = true;
                    this.m_isZoomed = false;

                    if (chartAxisSetting.Min < chartAxisSetting.Max)
                    {
                        this.chart.YAxis.VisibleRange = new DoubleRange(chartAxisSetting.Min, chartAxisSetting.Max);
                    }

                    this.m_isAdjusting = false;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Takes a series' colour from the dye assigned to its well and optical path. The Tag is
        /// "well,path"; for example, "5,2" uses optical path 2 of well 5, with path 2 of the
        /// default optical path list passed in as well. A Tag with fewer than two fields gives
        /// black, and the Tag must not be null since it is split directly.
        /// </summary>
        private Color GetDataSeriesColor(DataSeriesInfo dataSeriesInfo)
        {
            var color = Brushes.Black.Color;
            var wellIndex = 0;
            var opticalPathIndex = 0;

            string[] indices = dataSeriesInfo.Tag.Split(',');

            if (indices.Count() >= 2)
            {
                wellIndex = Convert.ToInt32(indices[0]);
                opticalPathIndex = Convert.ToInt32(indices[1]);
                var dyeKey = this.ViewModel.PlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol[wellIndex].OpticalPathList[opticalPathIndex].AssignedDyeName;
                return DyeNameToForegroundConverter.ConvertToBrush(this.ViewModel.PlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.AriaMxDyeConfiguration, dyeKey, this.ViewModel.PlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList[opticalPathIndex]).Color;
            }

            return color;
        }

        /// <summary>
        /// For a span of 5 or less, ticks are placed one unit apart with auto ticks off; for
        /// example, 0..4 gives a tick at each integer. Wider spans use up to m_xAxisGridCount
        /// automatic ticks. An empty or inverted range gets a delta of 2 and integer labels.
        /// </summary>
        private void XAxis_SetMajorDeltaAndTextFormatting(double min, double max)
        {
            if (min < max)
            {
                var dif = max - min;

                if (dif <= 5)
                {
                    this.XAxis.MajorDelta = 1;
                    this.XAxis.AutoTicks = false;
                }
                else
                {
                    this.XAxis.MaxAutoTicks = this.m_xAxisGridCount;
                    this.XAxis.AutoTicks = true;
                }
            }
            else
            {
                this.XAxis.MajorDelta = 2.0;
                this.XAxis.TextFormatting = "0";
            }            
        }

        /// <summary>
        /// Chooses the number of Y label decimals as ceil(log10(gridCount / span)), capped at 15.
        /// For example, a span of 0.05 with 10 grid lines gives log10(200) ≈ 2.3, so 3 decimals and
        /// format 0.000. A span of 1000 gives -2, so no decimals.
        /// </summary>
        private void YAxis_SetMajorDeltaAndTextFormatting(double min, double max)
        {
            if (min < max)
            {
                var dif = max - min;

                var decimalPlaces = (int)System.Math.Ceiling(System.Math.Log10(this.m_yAxisGridCount / dif));
                decimalPlaces = System.Math.Min(decimalPlaces, 15);

                this.YAxis.MaxAutoTicks = m_yAxisGridCount;
                this.YAxis.TextFormatting = CalculateTextFormat(decimalPlaces);
            }
            else
            {
                this.YAxis.MajorDelta = 1;
                this.YAxis.TextFormatting = "0";
            }
        }

        /// <summary>
        /// Builds a fixed-point format: "0" for zero or negative places, otherwise "0." followed by
        /// that many zeros; for example, 3 gives "0.000".
        /// </summary>
        string CalculateTextFormat(int decimalPlaces)
        {
            var textFormat = new StringBuilder("0");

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
        /// Rounds up to the given number of decimals by scaling. For example, 1.231 with 2 decimals
        /// becomes 123.1, the ceiling is 124, and dividing back gives 1.24.
        /// </summary>
        private double RoundUp(double value, int decimals)
        {
            value *= System.Math.Pow(10, decimals);
            value = System.Math.Ceiling(value);
            value /= System.Math.Pow(10, decimals);

            return value;
        }

        /// <summary>
        /// Sets IsModified_Report on the view model; no aggregator event is raised here.
        /// </summary>
        private void PublishPlotImageModifiedEvent()
        {
            ViewModel.IsModified_Report = true;
        }

        /// <summary>
        /// Looks up named parts of the chart template for the bottom X axis and returns quietly if
        /// any is missing. When the modifier canvas has no explicit width, the axis canvas is sized
        /// to the render surface's actual width, so the X axis lines up with the plot area.
        /// </summary>
        private void FixChartTitleAlignment()
        {
            FrameworkElement xAxisArea = null;
            FrameworkElement axisCanvas = null;
            FrameworkElement modifierAxisCanvas = null;
            FrameworkElement renderSurface = null;
            
            xAxisArea = TreeHelper.FindVisualDescendantByName(this.chart, "PART_BottomXAxisArea") as FrameworkElement;
            if (xAxisArea == null) return;

            axisCanvas = TreeHelper.FindVisualDescendantByName(xAxisArea, "PART_AxisCanvas") as FrameworkElement;
            if (axisCanvas == null) return;

            modifierAxisCanvas = TreeHelper.FindVisualDescendantByName(xAxisArea, "PART_ModifierAxisCanvas") as FrameworkElement;
            if (modifierAxisCanvas == null) return;
                        
            if (double.IsNaN(modifierAxisCanvas.Width))
            {
                // NaN never equals anything, so this check always passes once the modifier width
                // is NaN.
                if (axisCanvas.Width != modifierAxisCanvas.Width)
                {
                    renderSurface = TreeHelper.FindVisualDescendantByName(this.chart, "PART_RenderSurface") as FrameworkElement;
                    if (renderSurface == null)
                    {
                        return;
                    }

                    axisCanvas.Width = renderSurface.ActualWidth;
                }
            }
            
        }

        #endregion

        #region Event Handler

        /// <summary>
        /// This handler and the two below pass setting changes to the matching Apply method by
        /// property name.
        /// </summary>
        private void ChartSetting_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.ApplyChartSetting(e.PropertyName);
        }

        private void ChartSetting_AxisSetting0_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.ApplyChartAxis0Setting(e.PropertyName);
        }

        private void ChartSetting_AxisSetting1_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.ApplyChartAxis1Setting(e.PropertyName);
        }

        /// <summary>
        /// Keeps a series' drawing in step with its DataSeriesInfo, finding the renderable series
        /// whose data series name equals Details. On IsHighlighted, any hover-highlighted series is
        /// restored first when another series becomes highlighted, and the match's colour,
        /// thickness and selection are updated. On DataSeriesColor, only the colour and selection
        /// change.
        /// </summary>
        void DataSeries_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var dataSeriesInfo = sender as DataSeriesInfo;

            if (e.PropertyName == "IsHighlighted")
            {
                using (this.chart.SuspendUpdates())
                {
                    if (dataSeriesInfo.IsHighlighted && this.m_hitSeries != null)
                    {
                        this.m_hitSeries.SeriesColor = this.m_oldHitColor;
                        this.m_hitSeries.StrokeThickness = 1;
                    }

                    foreach (var renderableSeries in this.chart.RenderableSeries)
                    {
                        if (renderableSeries.DataSeries != null && renderableSeries.DataSeries.SeriesName == dataSeriesInfo.Details)
                        {
                            renderableSeries.SeriesColor = dataSeriesInfo.IsHighlighted ? this.m_highlightedColor : GetDataSeriesColor(dataSeriesInfo);
                            renderableSeries.StrokeThickness = ChartData.GetLineStrokeThickness(dataSeriesInfo.IsHighlighted);
                            renderableSeries.IsSelected = dataSeriesInfo.IsHighlighted;
                            break;
                        }
                    }
                }
            }
            else if (e.PropertyName == "DataSeriesColor")
            {
                foreach (var renderableSeries in this.chart.RenderableSeries)
                {
                    if (renderableSeries.DataSeries != null && renderableSeries.DataSeries.SeriesName == dataSeriesInfo.Details)
                    {
                        renderableSeries.SeriesColor = dataSeriesInfo.IsHighlighted ? this.m_highlightedColor : GetDataSeriesColor(dataSeriesInfo);
                        renderableSeries.IsSelected = dataSeriesInfo.IsHighlighted;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// PropertyChanged may arrive off the UI thread. In that case the update runs synchronously
        /// on the chart's dispatcher at Background priority, and the caller waits until it is done.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!this.chart.Dispatcher.CheckAccess())
            {
                this.chart.Dispatcher.Invoke(DispatcherPriority.Background,
                    (Action)(() =>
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
        /// Leaving the chart removes the tooltip and undoes hover highlighting, reporting -1 for
        /// the well.
        /// </summary>
        private void Chart_MouseLeave(object sender, MouseEventArgs e)
        {
            this.customModifier.IsRemoveTooltip = true;

            if (this.m_hitSeries != null)
            {
                this.m_hitSeries.SeriesColor = this.m_oldHitColor;
                this.m_hitSeries.StrokeThickness = 1;
                this.ViewModel.UpdateMouseOverWellIndex(-1);
            }
        }

        private void Chart_MouseEnter(object sender, MouseEventArgs e)
        {
            this.customModifier.IsRemoveTooltip = false;
        }

        /// <summary>
        /// The legend caps depend on the control size, so they are recomputed on resize.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.CheckLegendSize();
        }

        /// <summary>
        /// Handles user pan and zoom on X; programmatic changes are skipped through m_isAdjusting.
        /// A range narrower than 1/m_xZoomLimit of the extent is replaced by the previous one. Both
        /// ends are then clamped to the extent and written back. For example, with an extent of
        /// 0..40, a new range of 10..10.02 gives 40/0.02 = 2000, which is over 1400, so the old
        /// range returns.
        /// </summary>
        private void XAxis_VisibleRangeChanged(object sender, VisibleRangeChangedEventArgs e)
        {
            if (this.m_isAdjusting)
            {
                return;
            }

            bool isMinEqual = true;
            bool isMaxEqual = true;
            CalculateXMinMax(out this.m_extentMin, out this.m_extentMax);
            this.m_xOldMin = this.m_xNewMin;
            this.m_xOldMax = this.m_xNewMax;
            this.m_xOldDif = this.m_xNewDif;
            this.m_xNewMin = (double)e.NewVisibleRange.Min;
            this.m_xNewMax = (double)e.NewVisibleRange.Max;
            this.m_xNewDif = this.m_xNewMax - this.m_xNewMin;

            if (((this.m_extentMax - this.m_extentMin) / this.m_xNewDif) > this.m_xZoomLimit)
            {
                this.m_xNewMin = this.m_xOldMin;
                this.m_xNewMax = this.m_xOldMax;
                this.m_xNewDif = this.m_xNewMax - this.m_xNewMin;

                this.m_isAdjusting = true;
                this.XAxis.VisibleRange = new DoubleRange(this.m_xNewMin, this.m_xNewMax);
                this.m_isAdjusting = false;
            }

            if (this.m_xNewMin < this.m_extentMin)
            {
                this.m_xNewMin = this.m_extentMin;
                isMinEqual = false;
            }

            if (this.m_xNewMax > this.m_extentMax)
            {
                this.m_xNewMax = this.m_extentMax;
                isMaxEqual = false;
            }

            this.m_isAdjusting = true;
            this.XAxis.VisibleRange = new DoubleRange(this.m_xNewMin, this.m_xNewMax);
            this.m_isAdjusting = false;
            this.XAxis_SetMajorDeltaAndTextFormatting(this.m_xNewMin, this.m_xNewMax);

            // The chart counts as zoomed unless both ends were clamped. Going past the extent on
            // both sides counts as showing everything.
            this.m_isZoomed = true;

            if (!isMinEqual && !isMaxEqual)
            {
                this.m_isZoomed = false;
            }
        }

        /// <summary>
        /// Same as the X handler, but uses the Y extent and m_yZoomLimit and reformats the Y labels
        /// for the new span.
        /// </summary>
        private void YAxis_VisibleRangeChanged(object sender, VisibleRangeChangedEventArgs e)
        {
            if (this.m_isAdjusting)
            {
                return;
            }

            bool isMinEqual = true;
            bool isMaxEqual = true;
            CalculateYMinMax(out this.m_extentMin, out this.m_extentMax);
            this.m_yOldMin = this.m_yNewMin;
            this.m_yOldMax = this.m_yNewMax;
            this.m_yOldDif = this.m_yNewDif;
            this.m_yNewMin = (double)e.NewVisibleRange.Min;
            this.m_yNewMax = (double)e.NewVisibleRange.Max;
            this.m_yNewDif = this.m_yNewMax - this.m_yNewMin;

            if (((this.m_extentMax - this.m_extentMin) / this.m_yNewDif) > this.m_yZoomLimit)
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
                isMinEqual = false;
            }

            if (this.m_yNewMax > this.m_extentMax)
            {
                this.m_yNewMax = this.m_extentMax;
                isMaxEqual = false;
            }

            this.m_isAdjusting = true;
            this.YAxis.VisibleRange = new DoubleRange(this.m_yNewMin, this.m_yNewMax);
            this.m_isAdjusting = false;
            this.YAxis_SetMajorDeltaAndTextFormatting(this.m_yNewMin, this.m_yNewMax);

            this.m_isZoomed = true;

            if (!isMinEqual && !isMaxEqual)
            {
                this.m_isZoomed = false;
            }
        }

        /// <summary>
        /// When the view model allows chart property editing, double-clicking opens the graph
        /// properties dialog for CurrentChartSetting, modal over the main window.
        /// </summary>
        private void Chart_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.ViewModel.IsEnableChartPropertySetting)
            {
                var view = new GraphPropertiesDialog(this.ViewModel.MultiPlateRunScreenSetModel, AnalysisMode.Experiment, string.Empty, this.ViewModel.PlateIndex, this.CurrentChartSetting, GraphPropertiesPanelOption.GeneralOption, false, null);
                view.Owner = Application.Current.MainWindow;
                view.ShowDialog();
            }
        }
        
        /// <summary>
        /// The axis areas are laid out again on resize, so the X axis canvas width is fixed after
        /// each size change.
        /// </summary>
        private void Chart_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            FixChartTitleAlignment();                       
        }

        /// <summary>
        /// Marking the event as handled stops the context menu from opening when there is no view
        /// model or property editing is disabled.
        /// </summary>
        private void DockPanel_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (this.ViewModel == null || !this.ViewModel.IsEnableChartPropertySetting)
            {
                e.Handled = true;
            }
        }
        #endregion

    }
}
