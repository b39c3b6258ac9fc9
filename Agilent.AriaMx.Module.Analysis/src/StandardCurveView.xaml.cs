/*
 * Hosts a C1Chart standard-curve plot for one StandardCurveViewModel and turns changes from the
 * view model, chart settings, term settings, filter and analysis results into chart updates. It
 * also answers Prism events for highlighting, shared plot options, window layout and image export.
 * The view model arrives through DataContext or ViewModel; that assignment hooks the view-model
 * callbacks and the aggregator subscriptions, and InitializeStandardCurveView then binds the
 * analysis model, picks the ChartSetting for the analysis mode and fills the graph. Setting
 * changes reach the chart through ApplyChartSetting and the two axis appliers, each of which also
 * marks report and export images as modified. Mouse movement finds the nearest point, shows a
 * tooltip and publishes the hovered target. CleanUp, or the experiment's unsubscribe event,
 * detaches handlers and subscriptions and drops the view model's callbacks to the view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using C1.WPF.C1Chart;
using C1.WPF.C1Chart.Extended;
using Microsoft.Practices.ServiceLocation;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.Module.Analysis.Views.ChartView;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using System.Text;
using Agilent.AriaMx.ModelNew.Generic.Plate;
using Agilent.AriaMx.Module.Analysis.Events;
using Agilent.AriaMx.Module.Analysis.Models;
using Agilent.AriaMx.Util;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
    public partial class StandardCurveView : UserControl, INotifyPropertyChanged, ICleanable
    {
        /// <summary>
        /// Fixed render size of 800 by 500 that GetPlotImage gives the whole control while it
        /// renders the chart image, and whose width GetLegendImage uses to measure the legend, so
        /// exported images do not depend on the on-screen size.
        /// </summary>
        private const double CHART_OFFSCREEN_WIDTH = 800;
        private const double CHART_OFFSCREEN_HEIGHT = 500;

        /// <summary>
        /// Most methods dereference this field without a null check, so they require the ViewModel
        /// setter or the DataContext handler to have run first.
        /// </summary>
        StandardCurveViewModel m_standardCurveViewModel;
        MultiPlateRunScreenSetModel m_multiPlateRunScreenSetModel;
        AnalysisTermSettings m_termSettings;
        ThresholdAnalysisResult m_thresholdResult;
        /// <summary>
        /// Experiment key read from ExperimentService when the constructor runs; the image, import
        /// and unsubscribe event filters compare against it, so this view answers only for the
        /// experiment selected at creation time.
        /// </summary>
        private string m_key = string.Empty;

        /// <summary>
        /// Set only when an image request found ImageMode off and switched it on; FinishImportEvent
        /// turns ImageMode back off only while this is set, so image mode entered elsewhere is left
        /// alone.
        /// </summary>
        private bool m_generateImage = false;
        /// <summary>
        /// Point under the mouse, taken from a series Tag list in StandardCurveChart_MouseMove;
        /// SetMouseOverTarget publishes only while this is non-null, and RepopulateGraph clears it
        /// first.
        /// </summary>
        private StandardCurveData m_well;

        #region User Defined Event Handlers
        /// <summary>
        /// Raised by RefreshStdCurveUI; UserControl_Loaded attaches ChartControl_UpdateUI so each
        /// raise recolors the point series, and RemoveHandlers detaches it on unload and clean-up.
        /// </summary>
        public event EventHandler UpdateUI;

        #region UpdateUI Event Handler

        /// <summary>
        /// Parameterless delegate matching PopulateGraph, needed because Dispatcher.BeginInvoke
        /// takes a Delegate rather than a method group.
        /// </summary>
        delegate void AnalysisResultChangedDelegate();
        #endregion UpdateUI Event Handler

        #endregion User Defined Event Handlers

        #region Events

        #region PropertyChanged Event

        /// <summary>
        /// Besides outside listeners, InitializeCurrentScreen attaches
        /// StandardCurveViewModel_PropertyChanged here, so the view's own CurrentMouseOverTarget
        /// notification goes through UpdateChartProperty like the view model's notifications.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion PropertyChanged Event

        #endregion Events

        #region Fields

        /// <summary>
        /// Registered with StandardCurveSettingsViewModel as owner type and without metadata, so
        /// there is no change callback; ChartType only stores and returns the value.
        /// </summary>
        public static readonly DependencyProperty ChartTypeProperty = DependencyProperty.Register(
            "ChartType", typeof(ChartSettingKey), typeof(StandardCurveSettingsViewModel));

        #region SubscriptionTokens

        /// <summary>
        /// Each token is kept so UnsubscribeStdCurveEventAggregatorEvents can unsubscribe it and
        /// set it to null; m_resetGraphToken also tells the ViewModel setter whether
        /// InitializeAggregateEvents has already run.
        /// </summary>
        private SubscriptionToken m_generatePlotImageToken;
        private SubscriptionToken m_getPlotImageEventToken;
        private SubscriptionToken m_finishImportToken;
        private SubscriptionToken m_resetGraphToken;
        private SubscriptionToken m_standardCurveSelectedTargetChangedToken;
        private SubscriptionToken m_unsubscribeEventAggregatorToken;
        private Microsoft.Practices.Prism.Events.SubscriptionToken m_highlightedResultDataChangeToken;
        private Microsoft.Practices.Prism.Events.SubscriptionToken m_applyBackgroundColorToAllPlotsToken;
        private Microsoft.Practices.Prism.Events.SubscriptionToken m_applyGridOptionsToAllPlotsToken;
        private SubscriptionToken m_plotLocationInfoEventToken;
        private SubscriptionToken m_synchronizePlotSettingsEventToken;
        private SubscriptionToken m_resetAnalysisSettingsToken;
        private SubscriptionToken m_updateLegendColorEventToken;

        #endregion SubscriptionTokens

        #endregion Fields

        /// <summary>
        /// The DataContextChanged handler is attached before any DataContext arrives, and
        /// InitializeStandardCurveComponent subscribes its events while no view model exists yet;
        /// those handlers only read ViewModel when an event is published.
        /// </summary>
        public StandardCurveView()
        {
            this.InitializeComponent();
            this.DataContextChanged += StandardCurveView_DataContextChanged;
            InitializeStandardCurveComponent();
        }

        #region Properties

        public ChartSettingKey ChartType
        {
            get { return (ChartSettingKey)GetValue(ChartTypeProperty); }
            set { SetValue(ChartTypeProperty, value); }
        }

        /// <summary>
        /// IsZoomed and ZoomMode below are static, so every instance of this view shares one value.
        /// </summary>
        public bool CanZoom { get; set; }

        public static bool IsZoomed { get; set; }

        public static bool ZoomMode { get; set; }

        public bool IsMultipleChart { get; set; }

        public bool IsEditLocationData { get; set; }

        /// <summary>
        /// Minimum value of x axis
        /// Not valid unless AllowManualXAxisRange is set (true).
        /// </summary>
        /// <exception cref="Exception">If operation is not valid.</exception>
        public double ManuallySetXAxisMin
        {
            get
            {
                return m_manuallySetMinX;
            }
            set
            {
                // Throws unless the view model allows a manual range, so the view model must be
                // set; the getter returns NaN until a value has been stored.
                if (!m_standardCurveViewModel.AllowManualXAxisRange)
                {
                    throw new Exception("Operation not valid if AllowManualXAxisRange flag is not set.");
                }

                if (m_manuallySetMinX != value)
                {
                    m_manuallySetMinX = value;
                }
            }
        }
        private double m_manuallySetMinX = Double.NaN;

        /// <summary>
        /// Maximum value of x axis.
        /// Not valid unless AllowManualXAxisRange is set (true).
        /// </summary>
        /// <exception cref="Exception">If operation is not valid.</exception>
        public double ManuallySetXAxisMax
        {
            get
            {
                return m_manuallySetMaxX;
            }
            set
            {
                if (!m_standardCurveViewModel.AllowManualXAxisRange)
                {
                    throw new Exception("Operation not valid if AllowManualXAxisRange flag is not set.");
                }

                if (m_manuallySetMaxX != value)
                {
                    m_manuallySetMaxX = value;
                }
            }
        }
        private double m_manuallySetMaxX = Double.NaN;

        public string CurrentMouseOverTarget
        {
            get { return m_currentMouseOverTarget; }
            set
            {
                // Returning on an equal value keeps the previous-target field and the notification
                // from firing for a repeated hover over the same target.
                if (m_currentMouseOverTarget == value)
                {
                    return;
                }

                // The old value is kept so SetMouseOverTarget can name the target that loses its
                // highlight when the new value is empty.
                m_previousMouseOverTarget = m_currentMouseOverTarget;
                m_currentMouseOverTarget = value;
                m_standardCurveViewModel.CurrentMouseOverTarget = value;
                // This notification reaches UpdateChartProperty through the view's own
                // PropertyChanged subscription and ends in SetMouseOverTarget publishing the
                // hover.
                OnPropertyChanged("CurrentMouseOverTarget");
            }
        }
        private string m_previousMouseOverTarget = string.Empty;
        private string m_currentMouseOverTarget = string.Empty;

        public string ToolTipText
        {
            get { return chartToolTipText.Text; }
            set
            {
                chartToolTipText.Text = value;
            }
        }

        /// <summary>
        /// The setter swaps the chart-setting handlers from the old setting to the new one,
        /// reapplies every setting to the chart and hands the new setting to the context menu.
        /// </summary>
        public ChartSetting CurrentChartSetting
        {
            get { return m_standardCurveViewModel.CurrentChartSetting; }
            private set
            {
                if (m_standardCurveViewModel.CurrentChartSetting != null)
                {
                    // Handlers come off the old setting and its two axis settings before the swap,
                    // so edits to a setting no longer shown cannot change this chart.
                    m_standardCurveViewModel.CurrentChartSetting.PropertyChanged -= ChartSetting_PropertyChanged;

                    if (m_standardCurveViewModel.CurrentChartSetting.AxisSettings[0] != null)
                        m_standardCurveViewModel.CurrentChartSetting.AxisSettings[0].PropertyChanged -= ChartSetting_AxisSetting0_PropertyChanged;

                    if (m_standardCurveViewModel.CurrentChartSetting.AxisSettings[1] != null)
                        m_standardCurveViewModel.CurrentChartSetting.AxisSettings[1].PropertyChanged -= ChartSetting_AxisSetting1_PropertyChanged;
                }

                m_standardCurveViewModel.CurrentChartSetting = value;
                // UpdateChart applies every property of the new setting once before its handlers
                // are attached; later edits then arrive one property at a time through the
                // handlers.
                UpdateChart();

                if (value != null)
                    value.PropertyChanged += ChartSetting_PropertyChanged;
                if (value.AxisSettings[0] != null)
                    value.AxisSettings[0].PropertyChanged += ChartSetting_AxisSetting0_PropertyChanged;
                if (value.AxisSettings[1] != null)
                    value.AxisSettings[1].PropertyChanged += ChartSetting_AxisSetting1_PropertyChanged;

                // The legend is rebuilt only when the view model already has a legend list,
                // because the new setting can change legend colors and layout.
                if (m_standardCurveViewModel.LegendList != null)
                    m_standardCurveViewModel.UpdateLegend();

                chartContextMenu.CurrentChartSetting = m_standardCurveViewModel.CurrentChartSetting;
                // The context menu edits the same ChartSetting object, so its changes flow back
                // through the handlers attached above.
                chartContextMenu.PlacementTarget = this;
            }
        }

        #region Injected Services

        /// <summary>
        /// Experiment Service.
        /// </summary>
        [Import]
        public IExperimentService ExperimentService { get; set; }

        /// <summary>
        /// Event Aggregator.
        /// </summary>
        public IEventAggregator EventAggregator { get; set; }

        #endregion Injected Services

        /// <summary>
        /// Returns the ViewModel.
        /// </summary>
        public StandardCurveViewModel ViewModel
        {
            get
            {
                return m_standardCurveViewModel;
            }

            set
            {
                // Detaching from the previous view model keeps it from driving this view after the
                // swap.
                if (m_standardCurveViewModel != null)
                {
                    m_standardCurveViewModel.PropertyChanged -= StandardCurveViewModel_PropertyChanged;
                }

                m_standardCurveViewModel = value;
                // Assigning a different DataContext raises DataContextChanged, whose handler calls
                // this setter again with the same value and then runs InitializeStandardCurveView.
                DataContext = value;

                // Subscriptions are made once per view; after
                // UnsubscribeStdCurveEventAggregatorEvents nulls the token, the next assignment
                // subscribes again.
                if (m_resetGraphToken == null)
                {
                    InitializeAggregateEvents();
                }

                m_standardCurveViewModel.PropertyChanged += StandardCurveViewModel_PropertyChanged;

                // These callbacks let the view model reach back into the view for clean-up, zoom
                // reset, report images, error messages and layout; CleanUp sets each one back to
                // null.
                value.DisposeAction = CleanUp;
                value.ResetZoomAction = ResetZoom;
                value.GetPlotsReportData = GetPlotsReportData;
                value.ShowErrorMessageAction = this.ShowErrorMessageBox;
                value.UpdateLayoutAction = () =>
                {
                    standardCurveChart.UpdateLayout();

                    // Flipping the legend's visibility and straight back leaves it as it was but
                    // makes WPF lay the legend out again after the chart has been laid out.
                    if (Legend.Visibility == Visibility.Collapsed)
                    {
                        Legend.Visibility = Visibility.Visible;
                        Legend.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        Legend.Visibility = Visibility.Collapsed;
                        Legend.Visibility = Visibility.Visible;
                    }
                };
            }
        }

        public StandardCurveData Well
        {
            get { return m_well; }
            set
            {
                // Setting the same instance again returns early; no notification is raised either
                // way, and readers take the field directly.
                if (m_well == value)
                    return;

                m_well = value;
            }
        }

        #endregion Properties

        /// <summary>
        /// Resolves the aggregator and experiment service through ServiceLocator when they were not
        /// injected, records the experiment key and subscribes the experiment-wide events; the
        /// constructor calls it.
        /// </summary>
        public void InitializeStandardCurveComponent()
        {
            if (EventAggregator == null)
            {
                EventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            }

            if (ExperimentService == null)
            {
                ExperimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
            }

            m_key = ExperimentService.SelectedExperimentKey;

            // The filter reads ViewModel.ResultDataKey each time the event is published, so a
            // GenerateImageEvent for this experiment must not arrive before a view model is set.
            m_generatePlotImageToken = EventAggregator.GetEvent<GenerateImageEvent>().Subscribe(
                n =>
                {
                    if (!m_standardCurveViewModel.ImageMode)
                    {
                        m_generateImage = true;
                        m_standardCurveViewModel.ImageMode = true;
                    }

                    // Requests from this event always produce report-generation images and publish
                    // them as ReturnPlotImageEvent.
                    GenerateImage(true, ResultsModule.ReportGeneration);
                }, ThreadOption.PublisherThread, true, n => n.Key == m_key && n.PlotType == Plots.StandardCurve && n.PlotKey == ViewModel.ResultDataKey);

            m_getPlotImageEventToken = EventAggregator.GetEvent<GetPlotImageEvent>().Subscribe(
                n =>
                {
                    if (!m_standardCurveViewModel.ImageMode)
                    {
                        m_generateImage = true;
                        m_standardCurveViewModel.ImageMode = true;
                    }

                    // Here the results module comes from the event, and the image is published as
                    // PlotImageAvailableEvent rather than ReturnPlotImageEvent.
                    GenerateImage(false, n.Value.Key);
                }, ThreadOption.PublisherThread, true, n => n.Key == m_key && n.Value.Value == PageType.StandarCurve);

            // The filter matches the imported title against GetTitle, so a custom graph title must
            // equal the event value for ImageMode to be switched off.
            m_finishImportToken = EventAggregator.GetEvent<FinishImportEvent>().Subscribe(
                n =>
                {
                    if (m_generateImage)
                    {
                        m_standardCurveViewModel.ImageMode = false;
                    }
                }, ThreadOption.PublisherThread, true, n => n.Key == m_key && n.Value == GetTitle());

            // Runs on the UI thread and removes every subscription of this view, including this
            // one, when its experiment key is published.
            m_unsubscribeEventAggregatorToken = EventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Subscribe(
                n =>
                {
                    UnsubscribeStdCurveEventAggregatorEvents();
                }, ThreadOption.UIThread, true, n => n == m_key);
        }

        /// <summary>
        /// Subscribes the per-view events filtered by the view model's key; it needs the view model
        /// set and does nothing while no aggregator exists, which leaves m_resetGraphToken null.
        /// </summary>
        private void InitializeAggregateEvents()
        {
            if (EventAggregator == null)
            {
                return;
            }

            m_resetGraphToken = EventAggregator.GetEvent<ResetGraphEvent>().Subscribe(
                n =>
                {
                    ResetDefaultTracesColor();
                }, ThreadOption.PublisherThread, true, n =>
                n.Key == m_standardCurveViewModel.Key);

            m_standardCurveSelectedTargetChangedToken = EventAggregator.GetEvent<StandardCurveSelectedTargetChangedEvent>().Subscribe(
                n =>
                {
                    // Item1 true makes every plate react; otherwise only the plate whose index
                    // equals Item2 refreshes with the target list in Item3.
                    if (n.Value.Item1 || n.Value.Item2 == ViewModel.PlateIndex)
                    {
                        RefreshUI(n.Value.Item3);
                    }
                }, ThreadOption.PublisherThread, true, n => n.Key == m_standardCurveViewModel.Key);

            m_highlightedResultDataChangeToken = EventAggregator.GetEvent<HighlightedResultDataChangeEvent>().Subscribe(
               n =>
               {
                   // In Experiment mode only the highlight from the same plate applies, in Target
                   // mode only the same target, and in any other mode every highlight repopulates
                   // the graph.
                   if (m_standardCurveViewModel.AnalysisMode == AnalysisMode.Experiment)
                   {
                       if (n.Value.ResultData.PlateIndex == m_standardCurveViewModel.PlateIndex)
                       {
                           RepopulateGraph(n.Value);
                       }
                   }
                   else if (m_standardCurveViewModel.AnalysisMode == AnalysisMode.Target)
                   {
                       if (n.Value.ResultData.Target == m_standardCurveViewModel.TargetName)
                       {
                           RepopulateGraph(n.Value);
                       }
                   }
                   else
                   {
                       RepopulateGraph(n.Value);
                   }
               }, ThreadOption.PublisherThread, true, n => n.Key == m_standardCurveViewModel.Key);

            m_applyBackgroundColorToAllPlotsToken = EventAggregator.GetEvent<ApplyBackgroundColorToAllPlotsEvent>().Subscribe(n =>
                {
                    // Setting BackgroundColor on the shared setting reaches the chart through
                    // ChartSetting_PropertyChanged, not by touching the chart here.
                    if (CurrentChartSetting != null)
                    {
                        CurrentChartSetting.BackgroundColor = n.Value;
                    }
                }, ThreadOption.PublisherThread, true, n => n.Key == ViewModel.Key);

            m_applyGridOptionsToAllPlotsToken = EventAggregator.GetEvent<ApplyGridOptionsToAllPlotsEvent>().Subscribe(n =>
            {
                if (CurrentChartSetting != null)
                {
                    var source = n.Value;
                    // Only the grid type, color and line style are copied from the source setting;
                    // other properties stay as they are.
                    CurrentChartSetting.ShowGridLinesType = source.ShowGridLinesType;
                    CurrentChartSetting.GridLineColor = source.GridLineColor;
                    CurrentChartSetting.GridLineType = source.GridLineType;
                }
            }, ThreadOption.PublisherThread, true, n => n.Key == ViewModel.Key);

            // Copies logarithmic, reversed, auto-limit and min and max flags for both axes from
            // another standard-curve setting; IsAutoLimit is copied before Min and Max so the
            // copied limits are applied after the auto mode.
            m_synchronizePlotSettingsEventToken =
                ViewModel.EventAggregator.GetEvent<SynchronizePlotSettingsEvent>().Subscribe(n =>
                {
                    var source = n.Value.Item2;
                    CurrentChartSetting.AxisSettings[0].IsLogarithmic = source.AxisSettings[0].IsLogarithmic;
                    CurrentChartSetting.AxisSettings[1].IsLogarithmic = source.AxisSettings[1].IsLogarithmic;
                    CurrentChartSetting.AxisSettings[0].IsReversed = source.AxisSettings[0].IsReversed;
                    CurrentChartSetting.AxisSettings[1].IsReversed = source.AxisSettings[1].IsReversed;
                    CurrentChartSetting.AxisSettings[0].IsAutoLimit = source.AxisSettings[0].IsAutoLimit;
                    CurrentChartSetting.AxisSettings[1].IsAutoLimit = source.AxisSettings[1].IsAutoLimit;
                    CurrentChartSetting.AxisSettings[0].Min = source.AxisSettings[0].Min;
                    CurrentChartSetting.AxisSettings[0].Max = source.AxisSettings[0].Max;
                    CurrentChartSetting.AxisSettings[1].Min = source.AxisSettings[1].Min;
                    CurrentChartSetting.AxisSettings[1].Max = source.AxisSettings[1].Max;
                }, ThreadOption.PublisherThread, true, n => CurrentChartSetting != null && n.Key == ViewModel.Key && n.Value.Item1 == Plots.StandardCurve);

            m_plotLocationInfoEventToken = EventAggregator.GetEvent<PlotLocationDataChangedEvent>().Subscribe(n =>
            {
                if (ViewModel.IsMultipleExperimentsType)
                {
                    // With multiple experiments the event key is the plate index as text, for
                    // example "0" for the first plate; otherwise it must equal the view model key.
                    if (n.Key != ViewModel.PlateIndex.ToString())
                    {
                        return;
                    }
                }
                else
                {
                    if (n.Key != ViewModel.Key)
                    {
                        return;
                    }
                }

                if (CurrentChartSetting == null)
                {
                    return;
                }

                PlotLocationInfo newPlotLocationInfo;
                PlotWindowLocationData newWindowLocationData = n.Value;
                if (newWindowLocationData.child.PlotType == Plots.StandardCurve)
                {
                    // A standard-curve child window copies all its size, position and state flags
                    // into a new PlotLocationInfo marked HasData.
                    newPlotLocationInfo = new PlotLocationInfo();

                    newPlotLocationInfo.Tag = n.Value.child.PlotType;
                    newPlotLocationInfo.ArrangeMode = n.Value.ArrangeMode;
                    newPlotLocationInfo.IsChanged = n.Value.child.IsChanged;
                    newPlotLocationInfo.IsVisible = n.Value.child.IsVisible;
                    newPlotLocationInfo.IsMaximized = n.Value.child.IsMaximized;
                    newPlotLocationInfo.IsSelected = n.Value.child.IsSelected;
                    newPlotLocationInfo.Height = n.Value.child.Height;
                    newPlotLocationInfo.Width = n.Value.child.Width;
                    newPlotLocationInfo.Top = n.Value.child.Top;
                    newPlotLocationInfo.Left = n.Value.child.Left;

                    newPlotLocationInfo.HasData = true;
                    m_standardCurveViewModel.PlotWindowLocation = newPlotLocationInfo;

                    // IsEditLocationData stays true while the setting is assigned, so
                    // ApplyChartSetting's PlotLocationSetting case does not publish the change
                    // straight back.
                    IsEditLocationData = true;

                    if (CurrentChartSetting.PlotLocationSetting != m_standardCurveViewModel.PlotWindowLocation)
                    {
                        CurrentChartSetting.PlotLocationSetting = m_standardCurveViewModel.PlotWindowLocation;
                    }

                    IsEditLocationData = false;
                }
                else
                {
                    IsEditLocationData = true;

                    // For another plot type's window only the shared arrange mode is taken over,
                    // under the same guard against republishing.
                    CurrentChartSetting.PlotLocationSetting.ArrangeMode = n.Value.ArrangeMode;

                    IsEditLocationData = false;
                }
            }, ThreadOption.PublisherThread, true);

            m_resetAnalysisSettingsToken = EventAggregator.GetEvent<ResetAnalysisSettingEvent>().Subscribe(n =>
            {
                // Restores default chart settings; each resulting property change reaches the
                // chart through the setting handlers.
                CurrentChartSetting.DefaultChartSetting();
            }, ThreadOption.PublisherThread, true, n => n == ViewModel.Key);

            m_updateLegendColorEventToken = EventAggregator.GetEvent<UpdateLegendColorEvent>().Subscribe(n =>
            {
                if (CurrentChartSetting != null && CurrentChartSetting.ChartKey == n.Value)
                {
                    // The check for unchanged data is bypassed because SameStandardCurveData
                    // compares only counts, values, symbol sizes and trend-line thickness, never
                    // colors.
                    RefreshDataList(true);
                }
            }, ThreadOption.PublisherThread, true, n => n.Key == ViewModel.Key);
        }

        /// <summary>
        /// Picks the ChartSetting for the analysis mode: per plate in Experiment mode, per target
        /// in Target mode, and by key alone in Consolidated and any other mode; a null screen model
        /// leaves the current setting untouched.
        /// </summary>
        internal void InitializeChartSetting(ChartSettingKey chartKey, AnalysisMode analysisMode,
            AnalysisScreenModel analysisScreenModel, int plateIndex, string targetName)
        {
            if (analysisScreenModel != null)
            {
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
        }

        /// <summary>
        /// Creates the chart only if the XAML did not supply one, then reads the term settings and
        /// hands the threshold term to InitializeStdCurveProperties.
        /// </summary>
        private void InitializeCurrentScreen()
        {
            if (standardCurveChart == null)
            {
                standardCurveChart = new C1Chart();
                ChartGrid.Children.Add(standardCurveChart);
            }

            m_currentMouseOverTarget = string.Empty;
            // Routes the view's own PropertyChanged into the same handler as the view model's;
            // each call of this method adds another subscription.
            PropertyChanged += StandardCurveViewModel_PropertyChanged;

            m_termSettings = m_multiPlateRunScreenSetModel.AnalysisModel.TermSettings;

            InitializeStdCurveProperties(m_termSettings.ThresholdTerm, m_multiPlateRunScreenSetModel);
        }

        /// <summary>
        /// Runs after a view model arrives: UnsubscribeEvents also detaches DataContextChanged, so
        /// only the first DataContext view model starts this path and RefreshAfterConvertExperiment
        /// calls it again directly.
        /// </summary>
        private void InitializeStandardCurveView()
        {
            UnsubscribeEvents();

            m_multiPlateRunScreenSetModel = m_standardCurveViewModel.MultiPlateRunScreenSetModel;

            InitializeCurrentScreen();
            InitializePlotVisibility();
        }

        private void InitializePlotVisibility()
        {
            // Target selection is read from the target information table's stored settings; when
            // none is stored the view asks for the list by publishing its key and plate index.
            TextReportScreenSettings textReportScreenSettings =
                m_standardCurveViewModel.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.GetApplicationData("TargetInformationTable") as TextReportScreenSettings;
            if (textReportScreenSettings != null && textReportScreenSettings.SelectedResultData != null && textReportScreenSettings.SelectedResultData.Count > 0)
            {
                List<string> selectedTargets = new List<string>();
                // Each selected row contributes its target, so a target chosen in several rows
                // appears that many times in the list.
                for (int i = 0; i < textReportScreenSettings.SelectedResultData.Count; i++)
                {
                    selectedTargets.Add(textReportScreenSettings.SelectedResultData[i].Target);
                }
                RefreshUI(selectedTargets);
            }
            else
            {
                if (EventAggregator != null)
                {
                    EventAggregator.GetEvent<GetTargetInformationTableTargetListEvent>().Publish(new KeyValuePair<string, int>(ViewModel.Key, ViewModel.PlateIndex));
                }
            }
        }

        /// <summary>
        /// Binds the view to the analysis model: threshold type, term-setting and mouse handlers,
        /// the chart setting for the mode, and the analysis-result and filter events, then builds
        /// and fills the graph.
        /// </summary>
        public void InitializeStdCurveProperties(AnalysisTerm thresholdType, MultiPlateRunScreenSetModel multiPlateRunModel)
        {
            // Detaching first means a repeated call does not attach the term, mouse, filter and
            // result handlers twice.
            UnsubscribeEventsStd();

            m_standardCurveViewModel.MultiPlateModel = multiPlateRunModel;

            // Only dR and dRn are accepted as threshold terms.
            AssertOps.IsTrue(thresholdType.Equals(AnalysisTerm.dR) || thresholdType.Equals(AnalysisTerm.dRn));
            m_standardCurveViewModel.ThresholdType = thresholdType;

            m_termSettings = m_standardCurveViewModel.MultiPlateModel.AnalysisModel.TermSettings;

            if (m_termSettings != null)
                m_termSettings.PropertyChanged += TermSettings_PropertyChanged;

            standardCurveChart.MouseMove += StandardCurveChart_MouseMove;
            standardCurveChart.MouseLeave += Chart_MouseLeave;

            if (m_standardCurveViewModel.MultiPlateModel != null &&
                m_standardCurveViewModel.MultiPlateModel.AnalysisModel != null &&
                m_standardCurveViewModel.MultiPlateModel.AnalysisModel.PlateAnalysis != null)
            {
                InitializeChartSetting(ChartSettingKey.StandardCurve, m_standardCurveViewModel.AnalysisMode, m_standardCurveViewModel.MultiPlateModel.AnalysisModel,
                    m_standardCurveViewModel.PlateIndex, m_standardCurveViewModel.TargetName);

                IDictionary<AnalysisResultType, IAnalysisResult> results = m_standardCurveViewModel.MultiPlateModel.AnalysisModel.PlateAnalysis.AnalysisResults;
                if (results != null && results.ContainsKey(AnalysisResultType.StandardCurveAnalysisResult))
                {
                    m_standardCurveViewModel.StandardCurveAnalysis = (StandardCurveAnalysisResult)results[AnalysisResultType.StandardCurveAnalysisResult];
                    // The threshold result is cast without a key check, so it must be present
                    // whenever the standard-curve result is.
                    m_thresholdResult = (ThresholdAnalysisResult)results[AnalysisResultType.ThresholdAnalysisResult];

                    m_standardCurveViewModel.StandardCurveAnalysis.AnalysisResultChanged += StandardCurveAnalysis_AnalysisResultChanged;
                    m_standardCurveViewModel.MultiPlateModel.AnalysisModel.FilterModel.FilterChanged += FilterModel_OnFilterChange;
                }

                m_standardCurveViewModel.InitializeGraph();

                // The X-axis labels use the AxisLabelConverter template from the chart resources,
                // which must exist there.
                standardCurveChart.View.AxisX.AnnoTemplate = (DataTemplate)standardCurveChart.Resources["AxisLabelConverter"];

                // IsDataChanged is set before PopulateGraph so the view model rebuilds its series
                // instead of reusing them.
                m_standardCurveViewModel.IsDataChanged = true;

                m_standardCurveViewModel.PopulateGraph();

                // A null name matches no case, so this call only marks report and export images as
                // modified.
                ApplyChartSetting(null);
            }
        }

        /// <summary>
        /// Applies one changed ChartSetting property to the chart by name; names without a case
        /// fall through, and every call ends by marking report and export images as modified.
        /// </summary>
        public void ApplyChartSetting(string propertyName)
        {
            switch (propertyName)
            {
                case "GraphTitle":
                    // Title changes are not drawn here; they are published with plate index and
                    // plot type for whichever host shows the title.
                    ViewModel.EventAggregator.GetEvent<ModifyGraphTitleEvent>().Publish(new KeyValuePair<string, ModifyTitleData>(ViewModel.ExperimentService.SelectedExperimentKey,
                        new ModifyTitleData()
                        {
                            PlateIndex = ViewModel.PlateIndex,
                            SelectedPlot = Plots.StandardCurve,
                            Title = CurrentChartSetting.GraphTitle
                        }));
                    break;

                case "FontSizes":
                    Legend.FontSize = CurrentChartSetting.FontSizes;
                    break;

                case "LegendPosition":
                case "ShowLegend":
                    // LegendPosition and ShowLegend share one branch, so either change reapplies
                    // both visibility and docking, and the size limits are rechecked for the new
                    // dock side.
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
                        Legend.Visibility = Visibility.Collapsed;
                    }
                    CheckLegendSize();
                    break;

                case "GridLineType":
                    // Dashed lines use a five-on, two-off pattern; any other line type leaves the
                    // collection empty, which draws solid grid lines.
                    DoubleCollection dbl = new DoubleCollection();
                    if (CurrentChartSetting.GridLineType == GridLineType.Dashed)
                    {
                        dbl.Add(5);
                        dbl.Add(2);
                    }
                    standardCurveChart.View.AxisX.MajorGridStrokeDashes = dbl;
                    standardCurveChart.View.AxisY.MajorGridStrokeDashes = dbl;
                    break;

                case "ShowGridLinesType":
                    // Grid lines are shown or hidden through stroke thickness, 1 or 0 per axis,
                    // rather than by removing them.
                    if (CurrentChartSetting.ShowGridLinesType == ShowGridLines.ShowBothAxis)
                    {
                        standardCurveChart.View.AxisX.MajorGridStrokeThickness = 1;
                        standardCurveChart.View.AxisY.MajorGridStrokeThickness = 1;
                    }
                    else if (CurrentChartSetting.ShowGridLinesType == ShowGridLines.ShowXAxis)
                    {
                        standardCurveChart.View.AxisX.MajorGridStrokeThickness = 1;
                        standardCurveChart.View.AxisY.MajorGridStrokeThickness = 0;
                    }
                    else if (CurrentChartSetting.ShowGridLinesType == ShowGridLines.ShowYAxis)
                    {
                        standardCurveChart.View.AxisX.MajorGridStrokeThickness = 0;
                        standardCurveChart.View.AxisY.MajorGridStrokeThickness = 1;
                    }
                    else if (CurrentChartSetting.ShowGridLinesType == ShowGridLines.Hide)
                    {
                        standardCurveChart.View.AxisX.MajorGridStrokeThickness = 0;
                        standardCurveChart.View.AxisY.MajorGridStrokeThickness = 0;
                    }
                    break;

                case "ShowPlotMarkers":
                    // Every series in the chart gets 4 by 4 markers or size zero; a zero-size
                    // XYDataSeries is also skipped by RefreshDataList when the chart is refilled.
                    foreach (XYDataSeries plot in standardCurveChart.Data.Children)
                    {
                        if (!CurrentChartSetting.ShowPlotMarkers)
                        {
                            plot.SymbolSize = new Size(0, 0);
                        }
                        else
                        {
                            plot.SymbolSize = new Size(4, 4);
                        }
                    }
                    break;

                case "HideGridLines":
                    // The chart type follows the plot and bar style flags; when both are set the
                    // bar style is applied last and wins.
                    if (CurrentChartSetting.IsPlotStyle)
                    {
                        standardCurveChart.ChartType = C1.WPF.C1Chart.ChartType.XYPlot;
                    }
                    if (CurrentChartSetting.IsBarStyle)
                    {
                        standardCurveChart.ChartType = C1.WPF.C1Chart.ChartType.Bar;
                    }
                    break;

                case "BackgroundColor":
                case "GridLineColor":
                    // Both names share one branch; in the end the plot background uses
                    // BackgroundColor and both axes' major grid strokes use GridLineColor.
                    standardCurveChart.View.AxisX.MajorGridStroke = ShareResources.GetBrush(CurrentChartSetting.BackgroundColor);
                    standardCurveChart.View.PlotBackground = ShareResources.GetBrush(CurrentChartSetting.BackgroundColor);
                    standardCurveChart.View.AxisX.MajorGridStroke = ShareResources.GetBrush(CurrentChartSetting.GridLineColor);
                    standardCurveChart.View.AxisY.MajorGridStroke = ShareResources.GetBrush(CurrentChartSetting.GridLineColor);
                    break;

                case "LegendList":
                    // The graph is refilled only when the chart already has series and the view
                    // model is not itself rebuilding the legend list, which keeps a legend rebuild
                    // from restarting population.
                    if(standardCurveChart.Data.Children.Count > 0 && !m_standardCurveViewModel.IsUpdatingLegendList)
                        m_standardCurveViewModel.PopulateGraph();
                    break;

                case "PlotLocationSetting":
                    // A location with data is published only when it did not come from
                    // PlotLocationDataChangedEvent, which sets IsEditLocationData while it
                    // applies.
                    if (CurrentChartSetting.PlotLocationSetting != null && ViewModel != null && ViewModel.EventAggregator != null && CurrentChartSetting != null && CurrentChartSetting.PlotLocationSetting.HasData && !IsEditLocationData)
                    {
                        ViewModel.EventAggregator.GetEvent<PlotWindowLocationDataChangedEvent>().Publish(new KeyValuePair<string, PlotLocationInfo>(ViewModel.Key, CurrentChartSetting.PlotLocationSetting));
                    }
                    break;
            }

            PublishPlotImageModifiedEvent();
        }

        public void ResetZoom()
        {
            // A Scale of 1 shows each axis's full range again.
            standardCurveChart.View.AxisX.Scale = 1;
            standardCurveChart.View.AxisY.Scale = 1;
        }

        private void SetMouseOverTarget()
        {
            if (Well != null)
            {
                // Builds the hover message; an empty current target means the highlight is being
                // removed, so the previous target is named with IsHighlighted false, for example
                // leaving target FAM gives Target FAM and IsHighlighted false.
                m_currentMouseOverTarget = CurrentMouseOverTarget;
                HighlightedResultData highlightedResultData = new HighlightedResultData
                {
                    CurrentPlot = Plots.StandardCurve,
                    IsHighlighted = (!string.IsNullOrEmpty(CurrentMouseOverTarget)),
                    ResultData = new SelectedResultData()
                    {
                        Target = string.IsNullOrEmpty(CurrentMouseOverTarget) ? m_previousMouseOverTarget : m_currentMouseOverTarget,
                        PlateIndex = Well.PlateIndex,
                        Replicate = Well.Replicate,
                        WellIndex = Well.WellIndex,
                    }
                };
                if (EventAggregator != null)
                {
                    EventAggregator.GetEvent<MouseOverGraphDataIndexChangeEvent>().Publish(new KeyValuePair<string, HighlightedResultData>(ViewModel.Key, highlightedResultData));
                }
            }
        }

        /// <summary>
        /// Runs the two local unsubscribe steps, then unsubscribes every aggregator token still
        /// held and nulls it, so the method can run more than once.
        /// </summary>
        private void UnsubscribeStdCurveEventAggregatorEvents()
        {
            UnsubscribeEvents();
            UnsubscribeEventsStd();

            if (EventAggregator == null)
            {
                return;
            }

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

            if (m_unsubscribeEventAggregatorToken != null)
            {
                EventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Unsubscribe(m_unsubscribeEventAggregatorToken);
                m_unsubscribeEventAggregatorToken = null;
            }

            if (m_resetGraphToken != null)
            {
                EventAggregator.GetEvent<ResetGraphEvent>().Unsubscribe(m_resetGraphToken);
                m_resetGraphToken = null;
            }

            if (m_standardCurveSelectedTargetChangedToken != null)
            {
                EventAggregator.GetEvent<StandardCurveSelectedTargetChangedEvent>().Unsubscribe(m_standardCurveSelectedTargetChangedToken);
                m_standardCurveSelectedTargetChangedToken = null;
            }

            if (m_highlightedResultDataChangeToken != null)
            {
                EventAggregator.GetEvent<HighlightedResultDataChangeEvent>().Unsubscribe(m_highlightedResultDataChangeToken);
                m_highlightedResultDataChangeToken = null;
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

            if (m_plotLocationInfoEventToken != null)
            {
                EventAggregator.GetEvent<PlotLocationDataChangedEvent>().Unsubscribe(m_plotLocationInfoEventToken);
                m_plotLocationInfoEventToken = null;
            }

            if (m_synchronizePlotSettingsEventToken != null)
            {
                EventAggregator.GetEvent<SynchronizePlotSettingsEvent>().Unsubscribe(m_synchronizePlotSettingsEventToken);
                m_synchronizePlotSettingsEventToken = null;
            }

            if (m_resetAnalysisSettingsToken != null)
            {
                EventAggregator.GetEvent<ResetAnalysisSettingEvent>().Unsubscribe(m_resetAnalysisSettingsToken);
                m_resetAnalysisSettingsToken = null;
            }

            if (m_updateLegendColorEventToken != null)
            {
                EventAggregator.GetEvent<UpdateLegendColorEvent>().Unsubscribe(m_updateLegendColorEventToken);
                m_updateLegendColorEventToken = null;
            }
        }

        /// <summary>
        /// Refreshes the Background binding target, if bound, and raises UpdateUI; it is virtual so
        /// a derived view can add its own refresh.
        /// </summary>
        public virtual void RefreshStdCurveUI()
        {
            if (GetBindingExpression(BackgroundProperty) != null)
            {
                GetBindingExpression(BackgroundProperty).UpdateTarget();
            }

            if (UpdateUI != null)
            {
                UpdateUI(this, new EventArgs());
            }
        }

        /// <summary>
        /// Returns the custom graph title when one is set, otherwise the localized default for the
        /// chart key, and an empty string when there is no setting or the key has no case.
        /// </summary>
        private string GetTitle()
        {
            string title = string.Empty;

            if (CurrentChartSetting == null)
            {
                return title;
            }

            if (CurrentChartSetting.GraphTitle.Length > 0)
            {
                return CurrentChartSetting.GraphTitle;
            }

            switch (CurrentChartSetting.ChartKey)
            {
                case ChartSettingKey.AmplificationPlot:
                    title = LocalizationManager.AmplificationPlots;
                    break;
                case ChartSettingKey.DifferencePlot:
                    title = LocalizationManager.MeltCurveDifferentPlots;
                    break;
                case ChartSettingKey.MeltCurve:
                    title = LocalizationManager.MeltCurveRawDerivative;
                    break;
                case ChartSettingKey.StandardCurve:
                    title = LocalizationManager.StandardCurve;
                    break;
                case ChartSettingKey.RelativeChart:
                    title = LocalizationManager.RelativeQuantity;
                    break;
                case ChartSettingKey.DualScatterPlot:
                    title = LocalizationManager.AlleleDetermination;
                    break;
            }

            return title;
        }

        /// <summary>
        /// A visible legend becomes a separate image only for report generation; plot and legend go
        /// out as ReturnPlotImageEvent when toPowerPoint is set and as PlotImageAvailableEvent
        /// otherwise.
        /// </summary>
        private void GenerateImage(bool toPowerPoint, ResultsModule resultsModule)
        {
            if (Legend.Visibility == Visibility.Visible && (resultsModule == ResultsModule.ReportGeneration))
            {
                ImageData legendData = GetLegendImage();

                if (toPowerPoint)
                {
                    ViewModel.EventAggregator.GetEvent<ReturnPlotImageEvent>().Publish(new KeyValuePair<string, ImageData>(ViewModel.Key, legendData));
                }
                else
                {
                    ViewModel.EventAggregator.GetEvent<PlotImageAvailableEvent>().Publish(new KeyValuePair<string, KeyValuePair<ResultsModule, ImageData>>(ViewModel.Key,
                        new KeyValuePair<ResultsModule, ImageData>(resultsModule, legendData)));
                }
            }

            ImageData imageData = GetPlotImage(resultsModule);

            if (toPowerPoint)
            {
                // The plot image goes out on this view's aggregator keyed by the experiment key
                // captured at construction, while the legend image above uses the view model's
                // aggregator and key.
                EventAggregator.GetEvent<ReturnPlotImageEvent>().Publish(new KeyValuePair<string, ImageData>(m_key, imageData));
            }
            else
            {
                ViewModel.EventAggregator.GetEvent<PlotImageAvailableEvent>().Publish(new KeyValuePair<string, KeyValuePair<ResultsModule, ImageData>>(ViewModel.Key,
                    new KeyValuePair<ResultsModule, ImageData>(resultsModule, imageData)));
            }
        }

        /// <summary>
        /// Temporarily sizes the control to the offscreen size, lays it out, renders the chart or a
        /// report clone that carries the chart message, then restores the previous size.
        /// </summary>
        private ImageData GetPlotImage(ResultsModule resultsModule)
        {
            var imageSize = new Size(CHART_OFFSCREEN_WIDTH, CHART_OFFSCREEN_HEIGHT);
            // The current Width and Height are saved as set values, which are NaN when sized
            // automatically, so automatic sizing comes back afterwards.
            double width = Width;
            double height = Height;

            Width = imageSize.Width;
            Height = imageSize.Height;

            // Measuring with unlimited space and arranging at the desired size makes the chart
            // take the fixed size before it is rendered.
            Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Arrange(new Rect(new Point(0, 0), DesiredSize));

            UpdateLayout();

            FrameworkElement control = null;

            if (resultsModule == ResultsModule.ReportGeneration)
            {
                // For report generation a clone that includes the view model's chart message is
                // rendered; when no clone is returned the live chart is used.
                control = CloneHelper.GetChartWithMessageClone(standardCurveChart, ViewModel.ChartMessage);
            }

            if (control == null)
            {
                control = standardCurveChart;
            }

            ImageData imageData = new ImageData()
            {
                Image = ImageHelper.GenerateImageAfterResizing(control, false),
                Title = CurrentChartSetting.GraphTitle,
                Tag = Plots.StandardCurve.ToString(),
                PageType = PageType.StandarCurve,
                AddedInConsolidatedSlide = false,
                IsLegend = false
            };

            Width = width;
            Height = height;
            // Invalidating and updating layout after restoring the size brings the on-screen chart
            // back to its normal layout straight away.
            InvalidateVisual();
            UpdateLayout();

            return imageData;
        }

        /// <summary>
        /// Renders the legend's scroll viewer as its own image; it relies on the legend template's
        /// first visual child being a Border holding a ScrollViewer and returns null if the inner
        /// child is not a ScrollViewer.
        /// </summary>
        private ImageData GetLegendImage()
        {
            var scrollViewer = ( VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(Legend, 0) as Border, 0)) as ScrollViewer;
            if (scrollViewer == null)
            {
                return null;
            }

            // Measuring with the offscreen width and unlimited height lets the legend's items
            // spread out fully before rendering instead of being clipped by the scroll viewer.
            scrollViewer.Measure(new Size(CHART_OFFSCREEN_WIDTH, double.PositiveInfinity));
            scrollViewer.Arrange(new Rect(new Point(0, 0), scrollViewer.DesiredSize));

            ImageData imageData = new ImageData()
            {
                Image = ImageHelper.GenerateImageAfterResizing(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(Legend, 0) as Border, 0) as ScrollViewer, true),
                Tag = Plots.StandardCurve.ToString(),
                AddedInConsolidatedSlide = false,
                PageType = PageType.StandarCurve,
                IsLegend = true
            };

            // NaN restores automatic sizing so the on-screen legend lays itself out again.
            scrollViewer.Height = double.NaN;
            scrollViewer.Width = double.NaN;

            scrollViewer.UpdateLayout();

            return imageData;
        }

        /// <summary>
        /// Bundles the plot image, the legend image when visible during report generation, the
        /// title, the result key and, for reports only, the view model's analysis text; the view
        /// model calls it through GetPlotsReportData.
        /// </summary>
        public PlotsReportData GetPlotsReportData(ResultsModule resultsModule, PageType pageType)
        {
            PlotsReportData plotImageData = new PlotsReportData();
            plotImageData.PlateIndex = ViewModel.PlateIndex;
            plotImageData.PageType = pageType;

            if (Legend.Visibility == Visibility.Visible && (resultsModule == ResultsModule.ReportGeneration))
            {
                plotImageData.LegendImage = GetLegendImage();
            }
            plotImageData.PlotImage = GetPlotImage(resultsModule);
            plotImageData.Title = ViewModel.Title;
            plotImageData.ResultDataKey = ViewModel.ResultDataKey;

            if (resultsModule == ResultsModule.ReportGeneration)
            {
                plotImageData.AnalysisText = new TextData() { TextValue = ViewModel.GetAnalysisText() };
            }
            return plotImageData;
        }

        /// <summary>
        /// Each series whose Tag holds standard-curve points gets its marker fill from the current
        /// plate's dye configuration for the first point's AssignedDyeName; other series are left
        /// as they are.
        /// </summary>
        public void ResetDefaultTracesColor()
        {
            for (int i = 0; i < standardCurveChart.Data.Children.Count; i++)
            {
                DataSeries dataSeries = standardCurveChart.Data.Children[i];

                List<StandardCurveData> standardCurveDatas = dataSeries.Tag as List<StandardCurveData>;

                if (standardCurveDatas != null && standardCurveDatas.Count > 0)
                {
                    dataSeries.SymbolFill = DyeNameToForegroundConverter.ConvertToBrush(m_standardCurveViewModel.MultiPlateModel[m_standardCurveViewModel.PlateIndex].PlateSetupScreenModel.PlateProtocol.AriaMxDyeConfiguration, standardCurveDatas[0].AssignedDyeName,
                        m_standardCurveViewModel.MultiPlateModel.GetDyeForTarget(standardCurveDatas[0].AssignedDyeName));
                }
            }
        }

        /// <summary>
        /// Colors trend lines and point series: a trend line thicker than 1 marks the highlighted
        /// target and turns DodgerBlue, and point series whose dye name equals that trend line's
        /// label turn DodgerBlue too.
        /// </summary>
        public void RefreshUI()
        {
            bool passedFirst = false;
            string label = null;
            for (int i = 0; i < standardCurveChart.Data.Children.Count; i++)
            {
                DataSeries dataSeries = standardCurveChart.Data.Children[i];

                List<StandardCurveData> standardCurveDatas = dataSeries.Tag as List<StandardCurveData>;

                if (dataSeries is TrendLine)
                {
                    if (dataSeries.ConnectionStrokeThickness > 1)
                    {
                        dataSeries.ConnectionFill = Brushes.DodgerBlue;
                        // When the first highlighted trend line is found after index 0, i is set
                        // back to 0 with its label recorded, so the scan resumes from the front
                        // and point series seen earlier are recolored with the label known.
                        if (i > 0 && !passedFirst)
                        {
                            i = 0;
                            passedFirst = true;
                            label = dataSeries.Label;
                        }
                    }
                    else
                    {
                        // A normal trend line takes the view model's color for its label; continue
                        // then skips the point-series branch for it.
                        dataSeries.ConnectionFill = ShareResources.GetBrush(ViewModel.GetDataSeriesColor(dataSeries.Label));
                        continue;
                    }
                }
                else if (standardCurveDatas != null && standardCurveDatas.Count > 0)
                {
                    // Before a highlighted trend line has been seen, every point series takes its
                    // normal dye color.
                    if (passedFirst && standardCurveDatas[0].AssignedDyeName == label)
                    {
                        dataSeries.SymbolFill = Brushes.DodgerBlue;
                    }
                    else
                    {
                        dataSeries.SymbolFill = ShareResources.GetBrush(ViewModel.GetDataSeriesColor(standardCurveDatas[0].AssignedDyeName));
                    }
                }

            }
        }

        /// <summary>
        /// Stores the selected targets, forces a rebuild of the data and refills the graph so only
        /// those targets' series are shown.
        /// </summary>
        public void RefreshUI(List<string> selectedTarget)
        {
            m_standardCurveViewModel.SelectedTargetRowList = selectedTarget;
            ViewModel.IsDataChanged = true;
            m_standardCurveViewModel.PopulateGraph();
        }

        /// <summary>
        /// Sets the report and export modified flags; nothing is published on the aggregator.
        /// </summary>
        private void PublishPlotImageModifiedEvent()
        {
            ViewModel.IsModified_Report = true;
            ViewModel.IsModified_Export = true;
        }

        public void RepopulateGraph(HighlightedResultData highlightedResultData)
        {
            // Clearing Well first keeps SetMouseOverTarget from publishing a new hover event, so a
            // highlight received from another plot is not sent back.
            Well = null;
            CurrentMouseOverTarget = highlightedResultData.IsHighlighted ? highlightedResultData.ResultData.Target : string.Empty;
            m_standardCurveViewModel.CurrentMouseOverPlateIndex = highlightedResultData.ResultData.PlateIndex;

            m_standardCurveViewModel.PopulateGraph();
        }

        /// <summary>
        /// Detaches local, aggregator, term-setting, filter, analysis-result and mouse handlers,
        /// cleans up the context menu, and clears the view model's model reference and every
        /// callback it holds into this view; it needs the view model set.
        /// </summary>
        public void CleanUp()
        {
            UnsubscribeEvents();
            UnsubscribeStdCurveEventAggregatorEvents();
            UnsubscribeEventsStd();
            RemoveHandlers();

            Loaded -= UserControl_Loaded;
            Unloaded -= UserControl_Unloaded;

            if (chartContextMenu != null)
            {
                chartContextMenu.CleanUp();
            }

            if (standardCurveChart != null)
            {
                standardCurveChart.MouseMove -= StandardCurveChart_MouseMove;
                standardCurveChart.MouseLeave -= Chart_MouseLeave;
            }

            if (m_termSettings != null)
            {
                m_termSettings.PropertyChanged -= TermSettings_PropertyChanged;
                m_termSettings = null;
            }

            if (ViewModel != null)
            {
                if (ViewModel.MultiPlateModel != null && ViewModel.MultiPlateModel.AnalysisModel != null && ViewModel.MultiPlateModel.AnalysisModel.FilterModel != null)
                {
                    ViewModel.MultiPlateModel.AnalysisModel.FilterModel.FilterChanged -= FilterModel_OnFilterChange;
                }

                if (ViewModel.StandardCurveAnalysis != null)
                {
                    ViewModel.StandardCurveAnalysis.AnalysisResultChanged -= StandardCurveAnalysis_AnalysisResultChanged;
                    ViewModel.StandardCurveAnalysis = null;
                }

                ViewModel.MultiPlateModel = null;
                ViewModel.DisposeAction = null;
                ViewModel.ResetZoomAction = null;
                ViewModel.GetPlotsReportData = null;
                ViewModel.ShowErrorMessageAction = null;
                ViewModel.UpdateLayoutAction = null;
            }
        }

        /// <summary>
        /// Considering the mouse movement in chart points, this method will get the nearest data point from the mouse pointer,
        /// as well as the series it belongs to
        /// </summary>
        private bool GetDataPoint(Point pixelPoint, MeasureOption msOption, ref int seriesIndex, ref int dataPointIndex, ref double distance)
        {
            // initialize variables
            double min = 0;
            // A dataPointIndex of -1 marks that nothing has been found yet, so the first hit is
            // taken whatever its distance and later hits only when closer.
            dataPointIndex = -1;
            double r;
            for (int i = 0; i < standardCurveChart.Data.Children.Count; i++)
            {
                // Trend lines are skipped, so only measured points can be hovered; each point
                // series is measured in X and Y.
                if (standardCurveChart.Data.Children[i] is TrendLine)
                    continue;

                // find the nearest data point on the series
                int dpi = standardCurveChart.View.DataIndexFromPoint(pixelPoint, i, MeasureOption.XY, out r);
                if (dpi >= 0)
                {
                    // find the nearest point in all series
                    if (dataPointIndex < 0 || r < min)
                    {
                        min = r;
                        seriesIndex = i;
                        dataPointIndex = dpi;
                    }
                }
            }
            if (dataPointIndex >= 0)
            {
                // The pixel distance of the closest point is returned, which
                // StandardCurveChart_MouseMove compares with its 10-pixel limit.
                distance = min;
                return true;
            }
            return false;
        }

        #region Private Methods

        /// <summary>
        /// Handles view and view-model property changes by name: hover publishing, reloading the
        /// series and colors, or switching the chart setting.
        /// </summary>
        private void UpdateChartProperty(string propertyName)
        {
            switch (propertyName)
            {
                case "CurrentMouseOverTarget":
                    SetMouseOverTarget();
                    break;

                case "DataSeriesList":
                    RefreshDataList(false);
                    RefreshUI();
                    break;

                case "CurrentChartSetting":
                    CurrentChartSetting = m_standardCurveViewModel.CurrentChartSetting;
                    break;
            }

            // The modified flags are not set again for their own change notifications, so setting
            // them cannot loop through this handler.
            if (propertyName != "IsModified_Report" && propertyName != "IsModified_Export")
            {
                PublishPlotImageModifiedEvent();
            }
        }

        /// <summary>
        /// Copies the view model's DataSeriesList into the chart; with an empty list it clears the
        /// chart and applies the axis limits stored in the setting instead.
        /// </summary>
        private void RefreshDataList(bool bypassSameDataChecking)
        {
            if (m_standardCurveViewModel.DataSeriesList.Count == 0)
            {
                // With no data the axes keep the limits stored in the setting instead of being
                // left with the old data range.
                standardCurveChart.View.AxisX.Min = CurrentChartSetting.AxisSettings[0].Min;
                standardCurveChart.View.AxisX.Max = CurrentChartSetting.AxisSettings[0].Max;
                standardCurveChart.View.AxisY.Min = CurrentChartSetting.AxisSettings[1].Min;
                standardCurveChart.View.AxisY.Max = CurrentChartSetting.AxisSettings[1].Max;

				if (standardCurveChart.Data.Children != null && standardCurveChart.Data.Children.Count > 0)
				{
					standardCurveChart.Data.Children.Clear();
				}
				
                // Clears the space when the data source is empty
                UpdateLayout();
                return;
            }

            // When the shown series match the new list the chart is left as it is; bypassing the
            // check forces a reload, for example after a legend color change.
            if (!bypassSameDataChecking && SameStandardCurveData())
			{
                return;
            }

            if (standardCurveChart.Data.Children != null && standardCurveChart.Data.Children.Count > 0)
            {
                standardCurveChart.Data.Children.Clear();
            }
			
			// Series still attached to another chart's data are removed from it first, because a
			// series is added below to this chart's Children.
			foreach (var series in m_standardCurveViewModel.DataSeriesList)
            {
                if (series.Parent != null)
                {
                    ((C1.WPF.C1Chart.ChartData)series.Parent).Children.Remove(series);
                }
            }

            foreach (var dataSeries in m_standardCurveViewModel.DataSeriesList)
            {
                // Only plain XYDataSeries with zero-size markers are left out; derived series such
                // as trend lines are added whatever their marker size.
                if (dataSeries.GetType() == typeof(XYDataSeries) && (dataSeries.SymbolSize.Height == 0 && dataSeries.SymbolSize.Width == 0))
                {
                    continue;
                }
                standardCurveChart.Data.Children.Add(dataSeries);
            }

            // With multiple experiments the chart and legend are laid out again after the series
            // change.
            if (m_standardCurveViewModel.IsMultipleExperimentsType)
            {
                standardCurveChart.UpdateLayout();

                if (Legend.Visibility == Visibility.Collapsed)
                {
                    Legend.Visibility = Visibility.Visible;
                    Legend.Visibility = Visibility.Collapsed;
                }
                else
                {
                    Legend.Visibility = Visibility.Collapsed;
                    Legend.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Reports whether the chart already shows the list: equal count, matching trend-line
        /// thickness at each index, and for point series matching value counts, marker size and
        /// every X and Y value in order.
        /// </summary>
        private bool SameStandardCurveData()
        {
            if (standardCurveChart.Data.Children.Count == m_standardCurveViewModel.DataSeriesList.Count)
            {
                bool isSame = true;

                for (int i = 0; i < m_standardCurveViewModel.DataSeriesList.Count; i++)
                {
                    // Two trend lines count as equal when only their thickness matches; their
                    // points are not compared.
                    if (standardCurveChart.Data.Children[i] is TrendLine && m_standardCurveViewModel.DataSeriesList[i] is TrendLine)
                    {
                        if (((TrendLine) standardCurveChart.Data.Children[i]).ConnectionStrokeThickness ==
                            ((TrendLine) m_standardCurveViewModel.DataSeriesList[i]).ConnectionStrokeThickness)
                        {
                            continue;
                        }

                        isSame = false;
                        break;
                    }
                    else if (standardCurveChart.Data.Children[i] is XYDataSeries && m_standardCurveViewModel.DataSeriesList[i] is XYDataSeries)
                    {
                        var seriesInChart = standardCurveChart.Data.Children[i] as XYDataSeries;
                        var series = m_standardCurveViewModel.DataSeriesList[i] as XYDataSeries;
                        // Unequal counts or marker sizes settle the result before any value is
                        // compared, which also keeps the index loops below inside both lists.
                        if (seriesInChart.XValues.Count != series.XValues.Count
                            || seriesInChart.Values.Count != series.Values.Count
                            || seriesInChart.SymbolSize.Width != series.SymbolSize.Width
                            || seriesInChart.SymbolSize.Height != series.SymbolSize.Height)
                        {
                            isSame = false;
                            break;
                        }

                        for (int j = 0; j < seriesInChart.XValues.Count; j++)
                        {
                            if (seriesInChart.XValues[j] != series.XValues[j])
                            {
                                isSame = false;
                                break;
                            }
                        }
                        if (!isSame)
                        {
                            break;
                        }

                        for (int j = 0; j < seriesInChart.Values.Count; j++)
                        {
                            if (seriesInChart.Values[j] != series.Values[j])
                            {
                                isSame = false;
                                break;
                            }
                        }
                        if (!isSame)
                        {
                            break;
                        }
                    }
                }

                if (isSame)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A legend docked top or bottom may take a quarter of the view's height and its full
        /// width, for example at most 100 of 400 pixels; docked left or right, a quarter of the
        /// width and the full height.
        /// </summary>
        private void CheckLegendSize()
        {
            switch (DockPanel.GetDock(Legend))
            {
                case Dock.Top:
                case Dock.Bottom:
                    Legend.MaxHeight = ActualHeight / 4;
                    Legend.MaxWidth = ActualWidth;
                    break;

                case Dock.Left:
                case Dock.Right:
                    Legend.MaxWidth = ActualWidth / 4;
                    Legend.MaxHeight = ActualHeight;
                    break;
            }
        }

        /// <summary>
        /// Applies one X-axis property from the setting's first axis to the chart; names without a
        /// case, such as AxisMarker, only mark the images as modified.
        /// </summary>
        public void ApplyChartAxis0Setting(string propertyName)
        {
            ChartAxisSetting chartAxisSetting = CurrentChartSetting.AxisSettings[0];

            switch (propertyName)
            {
                case "IsAutoLimit":
                    if (chartAxisSetting.IsAutoLimit)
                    {
                        // Auto limits return the axis to its full scale and let the view model set
                        // the limits; manual mode takes Min and Max from the setting.
                        standardCurveChart.View.AxisX.AutoMin = true;
                        standardCurveChart.View.AxisX.AutoMax = true;
                        standardCurveChart.View.AxisX.Scale = 1.0;
                        ViewModel.SetAxisLimits();
                    }
                    else
                    {
                        standardCurveChart.View.AxisX.AutoMin = false;
                        standardCurveChart.View.AxisX.AutoMax = false;
                        standardCurveChart.View.AxisX.Min = chartAxisSetting.Min;
                        standardCurveChart.View.AxisX.Max = chartAxisSetting.Max;
                    }
                    break;

                case "IsLogarithmic":
                    if (chartAxisSetting.IsLogarithmic)
                    {
                        // A log axis cannot start below zero, so a negative minimum is replaced
                        // with a value derived from the smallest positive X value while data
                        // exists.
                        if (standardCurveChart.View.AxisX.Min < 0 && ViewModel.DataSeriesList.Count > 0)
                        {
                            standardCurveChart.View.AxisX.Min = GetMinValueForLogScale();
                        }
                        // A LogBase of 10 turns on a base-10 logarithmic axis; NaN turns it off.
                        standardCurveChart.View.AxisX.LogBase = 10;
                    }
                    else
                    {
                        standardCurveChart.View.AxisX.LogBase = Double.NaN;
                    }
                    break;

                case "IsReversed":
                    if (chartAxisSetting.IsReversed)
                    {
                        standardCurveChart.View.AxisX.Reversed = true;
                    }
                    else
                    {
                        standardCurveChart.View.AxisX.Reversed = false;
                    }
                    break;

                case "Min":
                    // X-axis Min and Max are applied as given, without comparing them with each
                    // other.
                    standardCurveChart.View.AxisX.Min = chartAxisSetting.Min;
                    break;

                case "Max":
                    standardCurveChart.View.AxisX.Max = chartAxisSetting.Max;
                    break;
            }

            PublishPlotImageModifiedEvent();
        }

        /// <summary>
        /// Finds the smallest positive X value over all series, ignoring zero and negative values,
        /// and returns 80 percent of it, for example 50 gives 40; with no positive value NaN is
        /// returned.
        /// </summary>
        private double GetMinValueForLogScale()
        {
            double min = double.NaN;
            foreach (XYDataSeries ds in ViewModel.DataSeriesList)
            {
                if (ds.XValues.Count == 0)
                    continue;
                foreach (double ydata in ds.XValues.ToList())
                {
                    if (ydata <= 0) continue;

                    if (ydata < min || double.IsNaN(min))
                    {
                        min = ydata;
                    }
                }
            }

            return min * 0.8;
        }

        /// <summary>
        /// Applies one Y-axis property from the setting's second axis; IsLogarithmic and AxisMarker
        /// have no case here and only mark the images as modified.
        /// </summary>
        public void ApplyChartAxis1Setting(string propertyName)
        {
            ChartAxisSetting chartAxisSetting = CurrentChartSetting.AxisSettings[1];

            switch (propertyName)
            {
                case "IsAutoLimit":
                    if (chartAxisSetting.IsAutoLimit)
                    {
                        standardCurveChart.View.AxisY.AutoMax = true;
                        standardCurveChart.View.AxisY.AutoMin = true;
                        standardCurveChart.View.AxisY.Scale = 1.0;
                        // Turning auto limits off keeps the limits the axis already has instead of
                        // reading Min and Max from the setting.
                        ViewModel.SetAxisLimits();
                    }
                    else
                    {
                        standardCurveChart.View.AxisY.AutoMax = false;
                        standardCurveChart.View.AxisY.AutoMin = false;
                    }
                    break;

                case "IsReversed":
                    standardCurveChart.View.AxisY.Reversed = chartAxisSetting.IsReversed;
                    break;

                case "Min":
                    // Y limits apply only while Min is below Max, so Min 40 with Max 30 leaves the
                    // axis unchanged until the other bound changes.
                    if (chartAxisSetting.Min < chartAxisSetting.Max)
                    {
                        standardCurveChart.View.AxisY.Min = chartAxisSetting.Min;
                    }
                    break;

                case "Max":
                    if (chartAxisSetting.Min < chartAxisSetting.Max)
                    {
                        standardCurveChart.View.AxisY.Max = chartAxisSetting.Max;
                    }
                    break;

                default:
                    break;
            }

            PublishPlotImageModifiedEvent();
        }

        /// <summary>
        /// Removes the UpdateUI handler, but only while a chart exists.
        /// </summary>
        private void RemoveHandlers()
        {
            if (standardCurveChart != null)
            {
                UpdateUI -= ChartControl_UpdateUI;
            }
        }

        /// <summary>
        /// Cleans up the view model's threshold settings and detaches DataContextChanged, so a
        /// later DataContext change no longer reinitializes the view.
        /// </summary>
        private void UnsubscribeEvents()
        {
            if (m_standardCurveViewModel != null && m_standardCurveViewModel.ThresholdSettings != null)
            {
                m_standardCurveViewModel.ThresholdSettings.CleanUp();
            }

            DataContextChanged -= StandardCurveView_DataContextChanged;
        }

        /// <summary>
        /// Detaches every handler that InitializeStdCurveProperties and the CurrentChartSetting
        /// setter attach; it needs the view model set and is repeatable because removing an absent
        /// handler does nothing.
        /// </summary>
        private void UnsubscribeEventsStd()
        {
            RemoveHandlers();

            if (m_termSettings != null)
            {
                m_termSettings.PropertyChanged -= TermSettings_PropertyChanged;
            }

            if (standardCurveChart != null)
            {
                standardCurveChart.MouseMove -= StandardCurveChart_MouseMove;
                standardCurveChart.MouseLeave -= Chart_MouseLeave;
            }

            // The filter handler is removed from the view model's current model, so it must still
            // be the model that InitializeStdCurveProperties subscribed to.
            MultiPlateRunScreenSetModel multiPlateRunScreenSetModel = m_standardCurveViewModel.MultiPlateModel;
            if (multiPlateRunScreenSetModel != null && multiPlateRunScreenSetModel.AnalysisModel != null && multiPlateRunScreenSetModel.AnalysisModel.FilterModel != null)
            {
                multiPlateRunScreenSetModel.AnalysisModel.FilterModel.FilterChanged -= FilterModel_OnFilterChange;
            }

            if (m_standardCurveViewModel.StandardCurveAnalysis != null)
            {
                m_standardCurveViewModel.StandardCurveAnalysis.AnalysisResultChanged -= StandardCurveAnalysis_AnalysisResultChanged;
            }

            if (m_standardCurveViewModel.CurrentChartSetting != null)
            {
                m_standardCurveViewModel.CurrentChartSetting.PropertyChanged -= ChartSetting_PropertyChanged;

                if (m_standardCurveViewModel.CurrentChartSetting.AxisSettings[0] != null)
                    m_standardCurveViewModel.CurrentChartSetting.AxisSettings[0].PropertyChanged -= ChartSetting_AxisSetting0_PropertyChanged;

                if (m_standardCurveViewModel.CurrentChartSetting.AxisSettings[1] != null)
                    m_standardCurveViewModel.CurrentChartSetting.AxisSettings[1].PropertyChanged -= ChartSetting_AxisSetting1_PropertyChanged;
            }
        }

        /// <summary>
        /// Pushes every general setting and both axes' settings through the same appliers used for
        /// single changes; Max is applied before Min on each axis.
        /// </summary>
        private void UpdateChart()
        {
            ApplyChartSetting("GraphTitle");
            ApplyChartSetting("FontSizes");
            ApplyChartSetting("BackgroundColor");
            ApplyChartSetting("GridLineColor");
            ApplyChartSetting("GridLineType");
            ApplyChartSetting("LegendList");
            ApplyChartSetting("LegendPosition");
            ApplyChartSetting("ShowGridLinesType");
            ApplyChartSetting("ShowLegend");
            ApplyChartSetting("PlotLocationSetting");

            // No axis applier has an AxisMarker case, so this call only marks the images as
            // modified.
            if (CurrentChartSetting.AxisSettings[0].AxisMarker != null)
                ApplyChartAxis0Setting("AxisMarker");
            ApplyChartAxis0Setting("IsAutoLimit");
            ApplyChartAxis0Setting("IsLogarithmic");
            ApplyChartAxis0Setting("IsReversed");
            ApplyChartAxis0Setting("Max");
            ApplyChartAxis0Setting("Min");
            if (CurrentChartSetting.AxisSettings[1].AxisMarker != null)
                ApplyChartAxis1Setting("AxisMarker");
            ApplyChartAxis1Setting("IsAutoLimit");
            ApplyChartAxis1Setting("IsLogarithmic");
            ApplyChartAxis1Setting("IsReversed");
            ApplyChartAxis1Setting("Max");
            ApplyChartAxis1Setting("Min");
        }

        /// <summary>
        /// Resets the chart layout after a data change; when no target rows are selected and the
        /// term is changing, the grid is narrowed by 0.1 and set back to automatic width once the
        /// dispatcher is idle, which makes it lay out twice.
        /// </summary>
        private void AlignChartView(bool isTermChanging)
        {
            if (ViewModel.SelectedTargetRowList == null || ViewModel.SelectedTargetRowList.Count == 0)
            {
                if (isTermChanging)
                {
                    // The 0.1 is only subtracted when the actual width is larger than 0.1, so the
                    // width never goes to zero or below.
                    if (ChartGrid.ActualWidth > 0.1)
                    {
                        ChartGrid.Width = ChartGrid.ActualWidth - 0.1;
                    }
                    standardCurveChart.Margin = new Thickness(0, 0, 5, 0);

                    ChartGrid.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ChartGrid.Width = Double.NaN;
                    }),
                        DispatcherPriority.ContextIdle, null);
                    return;
                }
            }

            // Otherwise the grid returns to automatic width at once and the chart gets its normal
            // margin.
            ChartGrid.Width = Double.NaN;
            standardCurveChart.Margin = new Thickness(0, 2, -2, 0);
        }

        private void RefreshAfterConvertExperiment()
        {
            // Reruns the full setup, for the view model's current multi-plate model, after an
            // experiment has been converted.
            InitializeStandardCurveView();
        }

        #endregion Private Methods

        #region Event Handlers

        private void StandardCurveViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes raised off the chart's thread are passed to it synchronously with Invoke, so
            // the chart is only touched on its own thread and the caller waits for the update.
            if (standardCurveChart != null && !standardCurveChart.Dispatcher.CheckAccess())
            {
                standardCurveChart.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { UpdateChartProperty(e.PropertyName); }));
            }
            else
            {
                UpdateChartProperty(e.PropertyName);
            }
        }

        /// <summary>
        /// Zooms in and/or Zooms out the Scale of the Chart.
        /// </summary>
        private void StandardCurveChart_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // One wheel notch toward the user, delta -120, raises both axis scales by 0.1; deltas
            // other than exactly 120 or -120 are ignored.
            if (e.Delta == -120)
            {
                standardCurveChart.View.AxisX.Scale += 0.1;
                standardCurveChart.View.AxisY.Scale += 0.1;
            }
            else if (e.Delta == 120)
            {
                // A scale shrinks only while it is above 0.1, so 0.15 still becomes 0.05 and then
                // stops falling.
                if (standardCurveChart.View.AxisX.Scale > 0.1)
                {
                    standardCurveChart.View.AxisX.Scale -= 0.1;
                }
                if (standardCurveChart.View.AxisY.Scale > 0.1)
                {
                    standardCurveChart.View.AxisY.Scale -= 0.1;
                }
            }
        }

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

        private void TermSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to any name ending in DissociationTerm refill the graph only when the
            // fluorescence and threshold terms form one of the four listed pairs.
            if (e.PropertyName.EndsWith("DissociationTerm"))
            {
                if (m_termSettings.FluorescenceTerm == AnalysisTerm.R && m_termSettings.ThresholdTerm == AnalysisTerm.dR ||
                    m_termSettings.FluorescenceTerm == AnalysisTerm.Rn && m_termSettings.ThresholdTerm == AnalysisTerm.dRn ||
                    m_termSettings.FluorescenceTerm == AnalysisTerm.dR && m_termSettings.ThresholdTerm == AnalysisTerm.dR ||
                    m_termSettings.FluorescenceTerm == AnalysisTerm.dRn && m_termSettings.ThresholdTerm == AnalysisTerm.dRn)
                {
                    ViewModel.IsDataChanged = true;
                    ViewModel.PopulateGraph();
                }
            }

            // A new threshold term resets the chart-control zoom flag and both axes to automatic
            // limits, rebuilds the data for the new type and realigns the chart.
            if (e.PropertyName == "ThresholdTerm")
            {
                AnalysisChartControl.IsZoomed = false;
                CurrentChartSetting.AxisSettings[0].IsAutoLimit = true;
                CurrentChartSetting.AxisSettings[1].IsAutoLimit = true;
                ViewModel.IsDataChanged = true;
                m_standardCurveViewModel.ThresholdType = m_termSettings.ThresholdTerm;
                AlignChartView(true);
            }
        }

        private void FilterModel_OnFilterChange(object sender, FilterChangedEventArgs e)
        {
            // A filter change forces a data rebuild and refill, then restores the normal chart
            // layout without the narrowing step.
            ViewModel.IsDataChanged = true;
            m_standardCurveViewModel.PopulateGraph();
            AlignChartView(false);
        }

        private void StandardCurveChart_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The double-click is marked handled and opens the graph-properties dialog on the
            // general panel for the current setting.
            e.Handled = true;

            ViewModel.EventAggregator.GetEvent<OpenGraphPropertiesDialogEvent>().Publish(new KeyValuePair<string, GraphProperties>(ViewModel.Key, new GraphProperties()
            {
                PlotType = ViewModel.PlotType,
                ChartSetting = CurrentChartSetting,
                GraphPropertiesPanelOption = GraphPropertiesPanelOption.GeneralOption,
                ShowMEAOptions = ViewModel.ShowMEAOptions
            }));
        }

        /// <summary>
        /// Finds the nearest data point; within 10 pixels it highlights the point's target, refills
        /// the graph and shows a tooltip, otherwise it hides the tooltip and removes any highlight.
        /// </summary>
        private void StandardCurveChart_MouseMove(object sender, MouseEventArgs e)
        {
            int seriesIndex = 0;
            int dataPointIndex = 0;
            double distance = 0;
            if (m_standardCurveViewModel.MultiPlateModel == null || m_standardCurveViewModel.MultiPlateModel.PlateCount == 0)
            {
                return;
            }
            bool bFound = GetDataPoint(standardCurveChart.View.GetPosition(e), MeasureOption.XY, ref seriesIndex, ref dataPointIndex, ref distance);
            if (bFound && distance <= 10 && seriesIndex >= 0 && dataPointIndex >= 0)
            {
                // Any current target is cleared before the new point is read, so for a non-empty
                // dye name the comparison below finds a difference and the target is set and the
                // graph refilled.
                if (!string.IsNullOrEmpty(CurrentMouseOverTarget))
                {
                    CurrentMouseOverTarget = string.Empty;
                }

                // Point series store their StandardCurveData list in Tag, in the same order as the
                // series values, so the point index also selects the well.
                StandardCurveData well = ((List<StandardCurveData>)standardCurveChart.Data.Children[seriesIndex].Tag)[dataPointIndex];
                Well = well;

                if (well != null)
                {
                    string wellDataTargetName = well.AssignedDyeName;
                    if (!wellDataTargetName.Equals(CurrentMouseOverTarget))
                    {
                        if (!string.IsNullOrEmpty(CurrentMouseOverTarget))
                        {
                            CurrentMouseOverTarget = string.Empty;
                        }

                        CurrentMouseOverTarget = wellDataTargetName;
                        m_standardCurveViewModel.CurrentMouseOverPlateIndex = well.PlateIndex;

                        m_standardCurveViewModel.PopulateGraph();
                    }

                    StringBuilder builder = new StringBuilder();
                    IPlateProtocolWell plateWell = m_standardCurveViewModel.MultiPlateModel[well.PlateIndex].PlateSetupScreenModel.PlateProtocol[well.WellIndex];
                    // With several experiments outside Experiment mode the tooltip starts with the
                    // plate's one-based number and name, for example plate index 0 gives "1. "
                    // then the name.
                    if (ViewModel.IsMultipleExperimentsType && ViewModel.AnalysisMode != AnalysisMode.Experiment)
                    {
                        builder.AppendFormat("{0}. {1}", well.PlateIndex + 1, m_multiPlateRunScreenSetModel[well.PlateIndex].Name);
                        builder.AppendLine();
                    }

                    // The well identifier is shown when replicates are not used or the well has no
                    // replicate, marked by ReplicateIndex -1.
                    if (!ViewModel.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.UseReplicates || plateWell.ReplicateIndex == -1)
                    {
                        builder.Append(plateWell.GetWellIndentifier(well.WellIndex, Plate<object>.DefaultPlateWidth));
                    }

                    if (plateWell.ReplicateIndex != -1)
                    {
                        if (ViewModel.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.UseReplicates)
                        {
                            // With replicates in use the replicate text replaces the well
                            // identifier; without them it follows the identifier after a comma.
                            builder.AppendFormat("{0} ", LocalizationManager.GetLocalizedString("Replicate"));
                        }
                        else
                        {
                            builder.AppendFormat(", {0} ", LocalizationManager.GetLocalizedString("Replicate"));
                        }
                        builder.Append(plateWell.ReplicateIndex);
                    }
                    builder.AppendFormat(", {0}, ", well.AssignedDyeName);
                    builder.Append(plateWell.WellName);
                    builder.AppendLine();

                    XYDataSeries series = (XYDataSeries)standardCurveChart.Data.Children[seriesIndex];
                    if (dataPointIndex < series.XValues.Count)
                    {
                        builder.AppendFormat("{0}: ", LocalizationManager.GetLocalizedString("InitialTemplateQty"));
                        // The X value, the initial template quantity, uses scientific format and
                        // the Y value, the threshold cycle, two decimals; each line is added only
                        // when the index is inside that value list.
                        builder.AppendFormat("{0:E}", series.XValues[dataPointIndex]);
                        builder.AppendLine();
                    }

                    if (dataPointIndex < series.Values.Count)
                    {
                        builder.AppendFormat("{0}, {1}: ", LocalizationManager.GetLocalizedString("ThresholdCycle"), LocalizationManager.GetLocalizedString("ThresholdCycleTerm"));
                        builder.AppendFormat("{0:0.00}", standardCurveChart.Data.Children[seriesIndex].Values[dataPointIndex]);
                    }

                    ToolTipText = builder.ToString();
                    // The tooltip opens at the mouse position and stays open until the pointer
                    // moves away from every point or leaves the chart.
                    chartToolTip.Placement = PlacementMode.Mouse;
                    chartToolTip.IsOpen = true;
                }
                else if (!string.IsNullOrEmpty(CurrentMouseOverTarget))
                {
                    CurrentMouseOverTarget = string.Empty;
                    m_standardCurveViewModel.PopulateGraph();
                }
            }
            else
            {
                chartToolTip.IsOpen = false;
                ToolTipText = string.Empty;

                if (!string.IsNullOrEmpty(CurrentMouseOverTarget))
                {
                    CurrentMouseOverTarget = string.Empty;
                    m_standardCurveViewModel.PopulateGraph();
                }
            }
        }

        private void StandardCurveAnalysis_AnalysisResultChanged(object sender, AnalysisResultEventArgs e)
        {
            // IsDataChanged is set on the calling thread, but the refill always runs on the UI
            // thread, queued asynchronously when the result changed on another thread.
            ViewModel.IsDataChanged = true;
            if (Dispatcher.Thread != Thread.CurrentThread)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new AnalysisResultChangedDelegate(m_standardCurveViewModel.PopulateGraph));
            }
            else
            {
                m_standardCurveViewModel.PopulateGraph();
            }
        }

        private void ChartControl_UpdateUI(object sender, EventArgs e)
        {
            ResetDefaultTracesColor();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Fills the graph, then raises UpdateUI before attaching ChartControl_UpdateUI, so
            // this first raise does not recolor the points.
            m_standardCurveViewModel.PopulateGraph();

            RefreshStdCurveUI();
            UpdateUI += ChartControl_UpdateUI;
            Focus();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaching on unload keeps repeated loads from attaching the UpdateUI handler more
            // than once.
            RemoveHandlers();
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void Chart_MouseLeave(object sender, EventArgs e)
        {
            // Leaving the chart closes the tooltip, removes any highlight with a graph refill and
            // clears any cursor override.
            if (chartToolTip.IsOpen)
            {
                chartToolTip.IsOpen = false;
                ToolTipText = string.Empty;
            }
            if (!string.IsNullOrEmpty(CurrentMouseOverTarget))
            {
                CurrentMouseOverTarget = string.Empty;
                m_standardCurveViewModel.PopulateGraph();
            }
            Mouse.OverrideCursor = null;
        }

        private void StandardCurveView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a StandardCurveViewModel starts the setup; other DataContext values are
            // ignored.
            StandardCurveViewModel standardCurveViewModel = DataContext as StandardCurveViewModel;
            if (standardCurveViewModel != null)
            {
                ViewModel = standardCurveViewModel;
                InitializeStandardCurveView();
            }
        }

        #endregion Event Handlers

        private void StandardCurveChart_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The legend's maximum size is a quarter of the view, so it is recalculated whenever
            // the chart is resized.
            CheckLegendSize();
        }
    }
}
