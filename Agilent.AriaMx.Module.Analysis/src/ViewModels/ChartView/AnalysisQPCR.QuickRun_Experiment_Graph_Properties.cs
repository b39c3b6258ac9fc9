/*
 * Backs a qPCR chart's graph properties dialog with bindable properties that mirror one
 * ChartSetting. That setting is looked up again on every access from the analysis mode, the plate
 * index or target name, and CurrentChartSettingKey. Most setters write the new value straight into
 * that setting and raise a change notification. Axis and legend toggles accept input only while
 * their options panel is active. SetSetting loads every value through the setters, with
 * notifications and view callbacks, while InitializeSettings fills the backing fields silently.
 * Apply-to-all, reset-zoom and colour-sync actions publish Prism events keyed by the selected
 * experiment key, and the view supplies delegates for message boxes, legend rebuilding and view
 * refreshes.
 */
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Module.Analysis.Events;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Microsoft.Practices.ServiceLocation;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Media;

namespace Agilent.AriaMx.Module.Analysis.ViewModels.ChartView
{
    /// <summary>
    /// Exported for MEF composition. The backing fields here only cache what the controls show; the
    /// lasting values live in the chart setting returned by CurrentChartSetting.
    /// </summary>
    [Export]
    public class GraphPropertiesDialogViewModel : QPCRViewModelBase, IMultipleExperiments
    {
        /// <summary>
        /// Resolves the event aggregator, experiment service and experiments container once through
        /// the service locator. The traces collection starts empty, so the first
        /// InitializeExperimentColors call loads it from the model.
        /// </summary>
        public GraphPropertiesDialogViewModel()
        {
            this.m_multiExperimentsTracesData = new System.Collections.ObjectModel.ObservableCollection<TracesData>();
            this.m_eventAggregator = ServiceLocator.Current.GetInstance<Microsoft.Practices.Prism.Events.IEventAggregator>();
            this.m_experimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
            this.m_experimentContainer = ServiceLocator.Current.GetInstance<IExperimentsContainer>();
        }
        #region *** Command Properties and Members ***
        /// <summary>
        /// All six commands stay null until InitializeCommands assigns them, and each one wraps a
        /// single action of this class.
        /// </summary>
        public System.Windows.Input.ICommand ApplyAxesSettingsToAllPlotsCommand { get; private set; }
        public System.Windows.Input.ICommand ResetCommand { get; private set; }
        public System.Windows.Input.ICommand RestoreDefaultCommand { get; private set; }
        public System.Windows.Input.ICommand BackgroundColorApplyToAllCommand { get; private set; }
        public System.Windows.Input.ICommand ApplyGridOptionsToAllPlotsCommand { get; private set; }
        public System.Windows.Input.ICommand PlotColorShowByConfirmationMessageCommand { get; private set; }
        #endregion *** Command Properties and Members ***
        #region *** Action Properties and Memebers ***
        /// <summary>
        /// Supplied by the view. PlotColorShowByConfirmationMessage passes it a message, a title,
        /// Yes/No buttons and a warning icon, and treats any result other than Yes as a refusal.
        /// </summary>
        public Func<string, string, MessageBoxCustomButton, MessageBoxCustomIcon, MessageBoxCustomResult> ShowMessageBoxFunc { get; set; }
        /// <summary>
        /// Supplied by the view and must be assigned before PlotColorsBy or
        /// IsApplySameColorsToExperiment change, because both setters invoke it directly.
        /// </summary>
        public Action PopulateLegendList { get; set; }
        #endregion *** Action Properties and Memebers ***
        #region *** Public Properties ***
        /// <summary>
        /// Has no backing field and reads and writes PlotColorsBy of the current chart setting.
        /// Switching the chart key, plate or target therefore also switches the value reported
        /// here.
        /// </summary>
        public PlotColorsBy PlotColorsBy
        {
            get { return CurrentChartSetting.PlotColorsBy; }
            set
            {
                if (this.PlotColorsBy == value)
                {
                    return;
                }
                this.CurrentChartSetting.PlotColorsBy = value;
                // The legend entries depend on the colour grouping, so the legend is rebuilt
                // before the change is announced.
                this.PopulateLegendList();
                this.RaisePropertyChanged(() => this.PlotColorsBy);
            }
        }
        /// <summary>
        /// Per-trace colours for multi-experiment plots. InitializeExperimentColors fills this only
        /// when it is null or empty, and UpdateExperimentsTracesColor publishes a list copy of it.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<TracesData> m_multiExperimentsTracesData;
        public System.Collections.ObjectModel.ObservableCollection<TracesData> MultiExperimentsTracesData
        {
            get { return this.m_multiExperimentsTracesData; }
            set
            {
                if (this.m_multiExperimentsTracesData == value)
                {
                    return;
                }
                this.m_multiExperimentsTracesData = value;
                this.RaisePropertyChanged(() => this.MultiExperimentsTracesData);
            }
        }
        /// <summary>
        /// Used as the target id by CurrentChartSetting only when AnalysisMode is Target.
        /// </summary>
        public string TargetName { get; set; }
        #endregion *** Public Properties ***
        #region *** Interface and Events ***
        /// <summary>
        /// Builds the target id on every read: the plate index as text in Experiment mode,
        /// TargetName in Target mode, and otherwise the untouched initial value. It then asks the
        /// analysis model for the setting under that mode, id and CurrentChartSettingKey. For
        /// example, Experiment mode with PlateIndex 2 and key MeltCurve looks up id "2" with
        /// MeltCurve. Every setter that writes through this property lands in whichever setting
        /// these inputs pick at that moment.
        /// </summary>
        public ChartSetting CurrentChartSetting
        {
            get
            {
                string targetId = string.Empty;
                if (AnalysisMode == AnalysisMode.Experiment)
                {
                    targetId = this.PlateIndex.ToString();
                }
                else if (AnalysisMode == AnalysisMode.Target)
                {
                    targetId = this.TargetName;
                }
                return MultiPlateRunScreenSetModel.AnalysisModel.ChartSettings.GetChartSetting(AnalysisMode, targetId, CurrentChartSettingKey);
            }
        }
        /// <summary>
        /// Selects which chart's setting is edited. Changing it does not refresh the cached dialog
        /// values; only SetSetting or InitializeSettings does that.
        /// </summary>
        private ChartSettingKey m_currentChartSettingKey;
        public ChartSettingKey CurrentChartSettingKey
        {
            get { return this.m_currentChartSettingKey; }
            set
            {
                if (this.m_currentChartSettingKey == value)
                {
                    return;
                }
                this.m_currentChartSettingKey = value;
                this.RaisePropertyChanged(() => this.CurrentChartSettingKey);
            }
        }
        /// <summary>
        /// Assigned by SetEnableDisableStateAndPlotType from the chart key. It drives the
        /// noise-cutoff visibility check, the traces-setting lookup and the payload of several
        /// published events.
        /// </summary>
        public Plots PlotType { get; set; }
        #region Control Properties binding
        /// <summary>
        /// Passed only to the noise-cutoff visibility check.
        /// </summary>
        public ThresholdControlSettings ThresholdControlSettings { get; set; }
        /// <summary>
        /// True only when multi-experiment options are shown and the plot is neither a standard
        /// curve nor an allele determination plot. It raises no change notification of its own.
        /// </summary>
        public bool IsColorOptionsEnabled
        {
            get { return ShowMEAOptions && PlotType != Plots.StandardCurve && PlotType != Plots.AlleleDetermination; }
        }
        /// <summary>
        /// Like the grid, font and legend setters below, a change is written into the current chart
        /// setting immediately rather than on a later apply.
        /// </summary>
        private Color m_chartBackgroundColor;
        public Color ChartBackgroundColor
        {
            get { return this.m_chartBackgroundColor; }
            set
            {
                if (this.m_chartBackgroundColor == value)
                {
                    return;
                }
                this.m_chartBackgroundColor = value;
                // Stored as the colour's text form. SetSetting and InitializeSettings turn it back
                // into a Color through ShareResources.GetColor.
                this.CurrentChartSetting.BackgroundColor = value.ToString();
                this.RaisePropertyChanged(() => this.ChartBackgroundColor);
            }
        }
        /// <summary>
        /// Stored and reloaded the same way as the background colour.
        /// </summary>
        private Color m_gridLineColor;
        /// <summary>
        /// Gets or sets Grid line color
        /// </summary>
        public Color GridLineColor
        {
            get
            {
                return this.m_gridLineColor;
            }
            set
            {
                if (this.m_gridLineColor == value)
                {
                    return;
                }
                this.m_gridLineColor = value;
                this.CurrentChartSetting.GridLineColor = value.ToString();
                this.RaisePropertyChanged(() => this.GridLineColor);
            }
        }
        /// <summary>
        /// Records the selected options panel and from it sets the IsEditAxisOption and
        /// IsEditLegendOption flags, which gate the axis and legend setters.
        /// </summary>
        private GraphPropertiesPanelOption m_optionPanelRadioButton;
        public GraphPropertiesPanelOption IsCheckedOptionPanelRadioButton
        {
            get { return this.m_optionPanelRadioButton; }
            set
            {
                if (this.m_optionPanelRadioButton == value)
                {
                    return;
                }
                this.m_optionPanelRadioButton = value;
                // Both flags are cleared first so that at most one panel is editable. Any other
                // panel option leaves both false.
                this.IsEditAxisOption = false;
                this.IsEditLegendOption = false;
                if (m_optionPanelRadioButton == GraphPropertiesPanelOption.AxisOption)
                {
                    this.IsEditAxisOption = true;
                    // Re-announces the axis toggles when the axis panel opens, so its controls
                    // show the cached values at that point.
                    this.RaisePropertyChanged(() => this.IsLogarithmicXAxis);
                    this.RaisePropertyChanged(() => this.IsReversedXAxis);
                    this.RaisePropertyChanged(() => this.IsLogarithmicYAxis);
                    this.RaisePropertyChanged(() => this.IsReversedYAxis);
                    this.RaisePropertyChanged(() => this.IsYAxisNoiseCutoff);
                }
                else if (m_optionPanelRadioButton == GraphPropertiesPanelOption.LegendOption)
                {
                    this.IsEditLegendOption = true;
                }
                this.RaisePropertyChanged(() => this.IsCheckedOptionPanelRadioButton);
            }
        }
        /// <summary>
        /// Plain flags with no notification. They are read by the gated setters to decide whether
        /// to accept input or reload from the setting.
        /// </summary>
        public bool IsEditAxisOption { get; set; }
        public bool IsEditLegendOption { get; set; }
        private string m_graphTitle;
        /// <summary>
        /// Unlike the other setters, there is no equality check, so every assignment raises a
        /// change. The title is not written to the chart setting here.
        /// </summary>
        public string GraphTitle
        {
            get { return this.m_graphTitle; }
            set
            {
                this.m_graphTitle = value;
                this.RaisePropertyChanged(() => this.GraphTitle);
            }
        }
        private int m_fontSize;
        public int FontSize
        {
            get { return this.m_fontSize; }
            set
            {
                if (this.m_fontSize == value)
                {
                    return;
                }
                this.m_fontSize = value;
                this.CurrentChartSetting.FontSizes = value;
                this.RaisePropertyChanged(() => this.FontSize);
            }
        }
        /// <summary>
        /// The grid-line visibility choice and the grid-line style below are enums, stored directly
        /// in the current chart setting.
        /// </summary>
        private ShowGridLines m_isCheckedShowGridLinesTypeRadioButton;
        public ShowGridLines IsCheckedShowGridLinesTypeRadioButton
        {
            get { return this.m_isCheckedShowGridLinesTypeRadioButton; }
            set
            {
                if (this.m_isCheckedShowGridLinesTypeRadioButton == value)
                {
                    return;
                }
                this.m_isCheckedShowGridLinesTypeRadioButton = value;
                this.CurrentChartSetting.ShowGridLinesType = value;
                this.RaisePropertyChanged(() => this.IsCheckedShowGridLinesTypeRadioButton);
            }
        }
        private GridLineType m_isCheckedGridLineTypeRadioButton;
        public GridLineType IsCheckedGridLineTypeRadioButton
        {
            get { return this.m_isCheckedGridLineTypeRadioButton; }
            set
            {
                if (this.m_isCheckedGridLineTypeRadioButton == value)
                {
                    return;
                }
                this.m_isCheckedGridLineTypeRadioButton = value;
                this.CurrentChartSetting.GridLineType = value;
                this.RaisePropertyChanged(() => this.IsCheckedGridLineTypeRadioButton);
            }
        }
        private bool m_isCheckedLegendRadioButton;
        public bool IsCheckedLegendRadioButton
        {
            get { return this.m_isCheckedLegendRadioButton; }
            set
            {
                if (this.m_isCheckedLegendRadioButton == value)
                {
                    return;
                }
                // Accepted only while the legend panel is active. Otherwise the field is reloaded
                // from the setting, and the notification below pushes the stored value back to the
                // control, undoing the attempted change.
                if (this.IsEditLegendOption)
                {
                    this.m_isCheckedLegendRadioButton = value;
                    this.CurrentChartSetting.ShowLegend = value;
                }
                else
                {
                    this.m_isCheckedLegendRadioButton = this.CurrentChartSetting.ShowLegend;
                }
                this.RaisePropertyChanged(() => this.IsCheckedLegendRadioButton);
            }
        }
        /// <summary>
        /// The legend position is stored as an AnchorStyles value in the current chart setting.
        /// </summary>
        private AnchorStyles m_isCheckedLegendPositionRadioButton;
        public AnchorStyles IsCheckedLegendPositionRadioButton
        {
            get { return this.m_isCheckedLegendPositionRadioButton; }
            set
            {
                if (this.m_isCheckedLegendPositionRadioButton == value)
                {
                    return;
                }
                this.m_isCheckedLegendPositionRadioButton = value;
                this.CurrentChartSetting.LegendPosition = value;
                this.RaisePropertyChanged(() => this.IsCheckedLegendPositionRadioButton);
            }
        }
        /// <summary>
        /// The four axis limits are display text only. These setters never write to the chart
        /// setting; SetSetting, SetYMinMax and InitializeSettings fill them from the numeric
        /// limits.
        /// </summary>
        private string m_xMin;
        public string XMin
        {
            get { return this.m_xMin; }
            set
            {
                if (this.m_xMin == value)
                {
                    return;
                }
                this.m_xMin = value;
                this.RaisePropertyChanged(() => this.XMin);
            }
        }
        private string m_xMax;
        public string XMax
        {
            get { return this.m_xMax; }
            set
            {
                if (this.m_xMax == value)
                {
                    return;
                }
                this.m_xMax = value;
                this.RaisePropertyChanged(() => this.XMax);
            }
        }
        private string m_yMin;
        public string YMin
        {
            get { return this.m_yMin; }
            set
            {
                if (this.m_yMin == value)
                {
                    return;
                }
                this.m_yMin = value;
                this.RaisePropertyChanged(() => this.YMin);
            }
        }
        private string m_yMax;
        public string YMax
        {
            get { return this.m_yMax; }
            set
            {
                if (this.m_yMax == value)
                {
                    return;
                }
                this.m_yMax = value;
                this.RaisePropertyChanged(() => this.YMax);
            }
        }
        private bool m_isLogarithmicXAxis;
        public bool IsLogarithmicXAxis
        {
            get { return this.m_isLogarithmicXAxis; }
            set
            {
                if (this.m_isLogarithmicXAxis == value)
                {
                    return;
                }
                // Same gate as the legend toggle, tied to the axis panel. Throughout this class,
                // AxisSettings[0] is the X axis and AxisSettings[1] is the Y axis.
                if (this.IsEditAxisOption)
                {
                    m_isLogarithmicXAxis = value;
                    this.CurrentChartSetting.AxisSettings[0].IsLogarithmic = value;
                }
                else
                {
                    this.m_isLogarithmicXAxis = this.CurrentChartSetting.AxisSettings[0].IsLogarithmic;
                }
                this.RaisePropertyChanged(() => this.IsLogarithmicXAxis);
            }
        }
        private bool m_isLogarithmicYAxis;
        public bool IsLogarithmicYAxis
        {
            get { return this.m_isLogarithmicYAxis; }
            set
            {
                if (this.m_isLogarithmicYAxis == value)
                {
                    return;
                }
                if (this.IsEditAxisOption)
                {
                    this.m_isLogarithmicYAxis = value;
                    this.CurrentChartSetting.AxisSettings[1].IsLogarithmic = value;
                    // When the noise-cutoff option applies to this plot, switching the Y scaling
                    // also turns the view's auto-scale on. The SetViewAutoScaleOn delegate must be
                    // assigned in that case.
                    if (IsVisibleYAxisNoiseCutoff)
                    {
                        this.SetViewAutoScaleOn();
                    }
                }
                else
                {
                    this.m_isLogarithmicYAxis = this.CurrentChartSetting.AxisSettings[1].IsLogarithmic;
                }
                this.RaisePropertyChanged(() => this.IsLogarithmicYAxis);
            }
        }
        private bool m_isReversedXAxis;
        public bool IsReversedXAxis
        {
            get { return m_isReversedXAxis; }
            set
            {
                if (this.m_isReversedXAxis == value)
                {
                    return;
                }
                if (this.IsEditAxisOption)
                {
                    this.m_isReversedXAxis = value;
                    this.CurrentChartSetting.AxisSettings[0].IsReversed = value;
                }
                else
                {
                    this.m_isReversedXAxis = this.CurrentChartSetting.AxisSettings[0].IsReversed;
                }
                this.RaisePropertyChanged(() => this.IsReversedXAxis);
            }
        }
        private bool m_isReversedYAxis;
        public bool IsReversedYAxis
        {
            get { return this.m_isReversedYAxis; }
            set
            {
                if (this.m_isReversedYAxis == value)
                {
                    return;
                }
                if (this.IsEditAxisOption)
                {
                    this.m_isReversedYAxis = value;
                    this.CurrentChartSetting.AxisSettings[1].IsReversed = value;
                }
                else
                {
                    this.m_isReversedYAxis = this.CurrentChartSetting.AxisSettings[1].IsReversed;
                }
                this.RaisePropertyChanged(() => this.IsReversedYAxis);
            }
        }
        /// <summary>
        /// Enable flags start true and are changed only by SetEnableDisableStateAndPlotType,
        /// according to the chart key.
        /// </summary>
        private bool m_isEnabledXLog = true;
        public bool IsEnabledXLog
        {
            get { return this.m_isEnabledXLog; }
            set
            {
                if (this.m_isEnabledXLog == value)
                {
                    return;
                }
                this.m_isEnabledXLog = value;
                this.RaisePropertyChanged(() => this.IsEnabledXLog);
            }
        }
        private bool m_isEnabledYLog = true;
        public bool IsEnabledYLog
        {
            get { return this.m_isEnabledYLog; }
            set
            {
                if (this.m_isEnabledYLog == value)
                {
                    return;
                }
                this.m_isEnabledYLog = value;
                this.RaisePropertyChanged(() => this.IsEnabledYLog);
            }
        }
        private bool m_isYAxisNoiseCutoff;
        public bool IsYAxisNoiseCutoff
        {
            get { return this.m_isYAxisNoiseCutoff; }
            set
            {
                if (this.m_isYAxisNoiseCutoff == value)
                {
                    return;
                }
                // Gated by the axis panel like the other axis toggles. A refused change reloads
                // the stored Y-axis flag.
                if (this.IsEditAxisOption)
                {
                    m_isYAxisNoiseCutoff = value;
                    this.CurrentChartSetting.AxisSettings[1].IsYAxisNoiseCutoff = value;
                }
                else
                {
                    this.m_isYAxisNoiseCutoff = this.CurrentChartSetting.AxisSettings[1].IsYAxisNoiseCutoff;
                }
                // The Y-limit text is refreshed from the setting whether or not the change was
                // accepted. The view is then asked to reapply its settings if it supplied a
                // callback.
                this.SetYMinMax();
                if (this.SetViewSettings != null)
                {
                    this.SetViewSettings();
                }
                this.RaisePropertyChanged(() => this.IsYAxisNoiseCutoff);
            }
        }
        /// <summary>
        /// Computed on each read by NoiseCutoffHelper from the run model, plot type, threshold
        /// settings and mode. Nothing notifies on its change except the explicit raise in
        /// SetSetting.
        /// </summary>
        public bool IsVisibleYAxisNoiseCutoff
        {
            get { return NoiseCutoffHelper.CheckIsYAxisNoiseCutoffVisible(this.MultiPlateRunScreenSetModel, this.PlotType, this.ThresholdControlSettings, AnalysisMode); }
        }
        /// <summary>
        /// Computed from the current chart setting on each read and refreshed only by SetSetting's
        /// explicit raise.
        /// </summary>
        public bool IsEnabledYAxisNoiseCutoff
        {
            get { return NoiseCutoffHelper.CheckIsYAxisNoiseCutoffEnabled(this.CurrentChartSetting); }
        }
        private bool m_isEnabledYLinear = true;
        public bool IsEnabledYLinear
        {
            get { return this.m_isEnabledYLinear; }
            set
            {
                if (this.m_isEnabledYLinear == value)
                {
                    return;
                }
                this.m_isEnabledYLinear = value;
                this.RaisePropertyChanged(() => this.IsEnabledYLinear);
            }
        }
        /// <summary>
        /// The two axis-choice enable flags are cleared by the relative-quantity chart only.
        /// </summary>
        private bool m_isEnabledBothRadioButton = true;
        public bool IsEnabledBothRadioButton
        {
            get { return this.m_isEnabledBothRadioButton; }
            set
            {
                if (this.m_isEnabledBothRadioButton == value)
                {
                    return;
                }
                this.m_isEnabledBothRadioButton = value;
                this.RaisePropertyChanged(() => this.IsEnabledBothRadioButton);
            }
        }
        private bool m_isEnabledXAxisRadioButton = true;
        public bool IsEnabledXAxisRadioButton
        {
            get { return m_isEnabledXAxisRadioButton; }
            set
            {
                if (this.m_isEnabledXAxisRadioButton == value)
                {
                    return;
                }
                this.m_isEnabledXAxisRadioButton = value;
                this.RaisePropertyChanged(() => this.IsEnabledXAxisRadioButton);
            }
        }
        private bool m_isEnabledGraphTitle = true;
        public bool IsEnabledGraphTitle
        {
            get { return this.m_isEnabledGraphTitle; }
            set
            {
                if (this.m_isEnabledGraphTitle == value)
                {
                    return;
                }
                this.m_isEnabledGraphTitle = value;
                this.RaisePropertyChanged(() => this.IsEnabledGraphTitle);
            }
        }
        /// <summary>
        /// Set true for raw data plots; no branch here sets it back to false.
        /// </summary>
        private bool m_isRawDataPlot;
        public bool IsRawDataPlot
        {
            get { return this.m_isRawDataPlot; }
            set
            {
                if (this.m_isRawDataPlot == value)
                {
                    return;
                }
                this.m_isRawDataPlot = value;
                this.RaisePropertyChanged(() => this.IsRawDataPlot);
            }
        }
        private bool m_isEnabledXLinear = true;
        public bool IsEnabledXLinear
        {
            get { return this.m_isEnabledXLinear; }
            set
            {
                if (this.m_isEnabledXLinear == value)
                {
                    return;
                }
                this.m_isEnabledXLinear = value;
                this.RaisePropertyChanged(() => this.IsEnabledXLinear);
            }
        }
        /// <summary>
        /// Decides how CurrentChartSetting forms its target id, and is passed to the noise-cutoff
        /// visibility check.
        /// </summary>
        public AnalysisMode AnalysisMode { get; set; }
        /// <summary>
        /// Kept equal to IsMultipleExperimentsType. When true, graph titles switch to fixed
        /// localized names, and it feeds IsColorOptionsEnabled.
        /// </summary>
        private bool m_showMEAOptions;
        public bool ShowMEAOptions
        {
            get { return m_showMEAOptions; }
            set
            {
                if (this.m_showMEAOptions == value)
                {
                    return;
                }
                this.m_showMEAOptions = value;
                this.RaisePropertyChanged(() => this.ShowMEAOptions);
            }
        }
        private bool m_isApplySameColorsToExperiment;
        /// <summary>
        /// Toggling this announces the change, writes the flag into the model's traces setting for
        /// PlotType, publishes the trace colours, and then rebuilds the legend.
        /// InitializeExperimentColors writes the field directly so that loading the stored flag
        /// triggers none of this.
        /// </summary>
        public bool IsApplySameColorsToExperiment
        {
            get { return this.m_isApplySameColorsToExperiment; }
            set
            {
                if (this.m_isApplySameColorsToExperiment == value)
                {
                    return;
                }
                this.m_isApplySameColorsToExperiment = value;
                this.RaisePropertyChanged(() => this.IsApplySameColorsToExperiment);
                this.UpdateExperimentsTracesColor();
                this.PopulateLegendList();
            }
        }
        #endregion Control Properties binding
        #region delegate action method
        /// <summary>
        /// View callbacks. SetViewSettings is checked for null before each call; SetViewAutoScaleOn
        /// is called directly.
        /// </summary>
        public Action SetViewSettings { get; set; }
        public Action SetViewAutoScaleOn { get; set; }
        #endregion delegate action method
        #endregion
        #region Overridden functions
        /// <summary>
        /// Override of the base-class hook. It keeps ShowMEAOptions in step with
        /// IsMultipleExperimentsType.
        /// </summary>
        protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
            this.ShowMEAOptions = this.IsMultipleExperimentsType;
        }

        /// <summary>
        /// Every command ignores its parameter except the plot-colour command, which forwards it as
        /// the requested grouping.
        /// </summary>
        protected override void InitializeCommands()
        {
            this.ResetCommand = new RelayCommand(n =>
                this.ResetZoom());
            this.RestoreDefaultCommand = new RelayCommand(n =>
                this.RestoreDefault());
            this.BackgroundColorApplyToAllCommand = new RelayCommand(n =>
                this.BackgroundColorApplyToAll());
            this.ApplyGridOptionsToAllPlotsCommand = new RelayCommand(n =>
                this.ApplyGridOptionsToAllPlots());
            this.ApplyAxesSettingsToAllPlotsCommand = new RelayCommand(n =>
            {
                // Publishing is skipped when no aggregator was resolved. The payload pairs the
                // selected experiment key with the plot type and the current chart setting, so
                // subscribers can copy these axis settings to other plots.
                if (this.m_eventAggregator != null)
                {
                    this.m_eventAggregator.GetEvent<SynchronizePlotSettingsEvent>().Publish(new KeyValuePair<string, Tuple<Plots, ChartSetting>>(this.m_experimentService.SelectedExperimentKey,
                        Tuple.Create<Plots, ChartSetting>(this.PlotType, this.CurrentChartSetting)));
                }
            });
            this.PlotColorShowByConfirmationMessageCommand = new RelayCommand(n =>
                this.PlotColorShowByConfirmationMessage(n));
        }
        #endregion Overridden functions
        #region functions
        /// <summary>
        /// Asks subscribers to reset the zoom for this plot type in the selected experiment. No
        /// dialog state changes here.
        /// </summary>
        public void ResetZoom()
        {
            if (this.m_eventAggregator != null)
            {
                this.m_eventAggregator.GetEvent<ResetZoomChangedEvent>().Publish(new KeyValuePair<string, Plots>(this.m_experimentService.SelectedExperimentKey,
                    this.PlotType));
            }
        }

        /// <summary>
        /// Resets the current setting to its defaults. For raw data plots it then titles the chart
        /// from the first plate's raw-data segment type: Plateau gives the amplification-data
        /// title, Ramp the melt-data title, and any other type keeps the default. Finally it
        /// reloads every dialog value through SetSetting.
        /// </summary>
        public void RestoreDefault()
        {
            this.CurrentChartSetting.DefaultChartSetting();
            // Checks m_multiPlateRunScreenSetModel for null before indexing its first plate,
            // because that field is reassigned from the container and can be null.
            if (this.CurrentChartSetting.ChartKey.Equals(ChartSettingKey.RawDataPlot) && this.m_multiPlateRunScreenSetModel != null)
            {
                if (this.m_multiPlateRunScreenSetModel[0].ThermalProfileSetupScreenModel.RawDataPlotsSetupModel.RawDataSegmentElementType == ModelNew.ThermalProfileSetup.SegmentElement.Plateau)
                {
                    this.CurrentChartSetting.GraphTitle = LocalizationManager.GetLocalizedString("AmplificationData");
                }
                else if (this.m_multiPlateRunScreenSetModel[0].ThermalProfileSetupScreenModel.RawDataPlotsSetupModel.RawDataSegmentElementType == ModelNew.ThermalProfileSetup.SegmentElement.Ramp)
                {
                    this.CurrentChartSetting.GraphTitle = LocalizationManager.GetLocalizedString("MeltData");
                }
            }
            this.SetSetting();
        }

        /// <summary>
        /// Publishes the background colour as text together with the selected experiment key, for
        /// subscribers to apply to other plots.
        /// </summary>
        public void BackgroundColorApplyToAll()
        {
            if (this.m_eventAggregator != null)
            {
                this.m_eventAggregator.GetEvent<ApplyBackgroundColorToAllPlotsEvent>().Publish(new KeyValuePair<string, string>(this.m_experimentService.SelectedExperimentKey,
                    this.ChartBackgroundColor.ToString()));
            }
        }

        /// <summary>
        /// Publishes the current chart setting with the experiment key so subscribers can copy its
        /// grid options.
        /// </summary>
        public void ApplyGridOptionsToAllPlots()
        {
            if (this.m_eventAggregator != null)
            {
                this.m_eventAggregator.GetEvent<ApplyGridOptionsToAllPlotsEvent>().Publish(new KeyValuePair<string, ChartSetting>(this.m_experimentService.SelectedExperimentKey,
                    this.CurrentChartSetting));
            }
        }

        /// <summary>
        /// Receives the grouping the user clicked, as text. For example, with PlotColorsBy at All
        /// and parameter "Dye", the user is asked to confirm removing user plot colours. Yes sets
        /// Dye; No re-raises PlotColorsBy, so the bound control returns to All. A parameter equal
        /// to the current value does nothing, and any text other than "Dye" selects All.
        /// </summary>
        public void PlotColorShowByConfirmationMessage(object parameter)
        {
            string colorByParameter = parameter.ToString();
            if (colorByParameter != this.PlotColorsBy.ToString())
            {
                MessageBoxCustomResult msgResult = this.ShowMessageBoxFunc(LocalizationManager.GetLocalizedString("ConfirmRemoveUserPlotColorsSetting"), LocalizationManager.GetLocalizedString("Title"),
                    MessageBoxCustomButton.YesNo, MessageBoxCustomIcon.Warning);
                if (msgResult == MessageBoxCustomResult.Yes)
                {
                    switch (colorByParameter)
                    {
                        case "All":
                            this.PlotColorsBy = PlotColorsBy.All;
                            break;
                        case "Dye":
                            this.PlotColorsBy = PlotColorsBy.Dye;
                            break;
                        default:
                            this.PlotColorsBy = PlotColorsBy.All;
                            break;
                    }
                }
                else
                {
                    this.RaisePropertyChanged(() => this.PlotColorsBy);
                }
            }
        }

        /// <summary>
        /// Reloads every dialog value from the current chart setting through the public setters, so
        /// bound controls and the view are notified. Order matters here. PlotType and the enable
        /// flags are set first because the noise-cutoff checks and the traces lookup depend on
        /// them. The traces collection is cleared before InitializeExperimentColors because that
        /// method loads only into an empty collection.
        /// </summary>
        public void SetSetting()
        {
            this.SetEnableDisableStateAndPlotType();
            this.GraphTitle = this.CurrentChartSetting.GraphTitle;
            this.FontSize = this.CurrentChartSetting.FontSizes;

            // When the axis panel is inactive, these setters reload the same value from the
            // setting, so the outcome is identical either way.
            this.IsLogarithmicXAxis = this.CurrentChartSetting.AxisSettings[0].IsLogarithmic;
            this.IsLogarithmicYAxis = this.CurrentChartSetting.AxisSettings[1].IsLogarithmic;
            this.RaisePropertyChanged(() => this.IsVisibleYAxisNoiseCutoff);
            this.RaisePropertyChanged(() => this.IsEnabledYAxisNoiseCutoff);
            // A change here also refreshes the Y-limit text and calls SetViewSettings. The
            // explicit SetYMinMax below covers the case where the value did not change.
            this.IsYAxisNoiseCutoff = this.CurrentChartSetting.AxisSettings[1].IsYAxisNoiseCutoff;
            this.IsReversedXAxis = this.CurrentChartSetting.AxisSettings[0].IsReversed;
            this.IsReversedYAxis = this.CurrentChartSetting.AxisSettings[1].IsReversed;

            this.IsCheckedGridLineTypeRadioButton = this.CurrentChartSetting.GridLineType;
            this.IsCheckedShowGridLinesTypeRadioButton = this.CurrentChartSetting.ShowGridLinesType;
            this.IsCheckedLegendRadioButton = this.CurrentChartSetting.ShowLegend;
            this.IsCheckedLegendPositionRadioButton = this.CurrentChartSetting.LegendPosition;

            // "0.###" with the invariant culture keeps at most three decimals, drops trailing
            // zeros and uses a period: 40.0 gives "40" and 1.23456 gives "1.235".
            this.XMin = this.CurrentChartSetting.AxisSettings[0].Min.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
            this.XMax = this.CurrentChartSetting.AxisSettings[0].Max.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
            this.SetYMinMax();
            this.ChartBackgroundColor = ShareResources.GetColor(this.CurrentChartSetting.BackgroundColor);
            this.GridLineColor = ShareResources.GetColor(this.CurrentChartSetting.GridLineColor);
            this.RaisePropertyChanged(() => this.PlotColorsBy);
            // Emptied so that InitializeExperimentColors reloads the colours for the plot type
            // just selected.
            this.MultiExperimentsTracesData.Clear();
            this.InitializeExperimentColors();
            // InitializeExperimentColors loaded the stored flag into the field without side
            // effects. If that flag was true, assigning false here writes false back to the model,
            // publishes the colours and rebuilds the legend. If it was already false, nothing
            // happens.
            this.IsApplySameColorsToExperiment = false;
            if (this.SetViewSettings != null)
            {
                this.SetViewSettings();
            }
        }

        /// <summary>
        /// Refreshes only the Y-limit text. It is called from SetSetting and after every
        /// noise-cutoff change.
        /// </summary>
        public void SetYMinMax()
        {
            this.YMin = this.CurrentChartSetting.AxisSettings[1].Min.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
            this.YMax = this.CurrentChartSetting.AxisSettings[1].Max.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Silent counterpart of SetSetting. It fills backing fields directly, so no notifications
        /// fire and nothing is written back to the setting. It does not clear the traces
        /// collection, force the same-colours flag off or call SetViewSettings. The enable flags
        /// set in its first call still go through their setters.
        /// </summary>
        public void InitializeSettings()
        {
            this.SetEnableDisableStateAndPlotType();
            this.m_chartBackgroundColor = ShareResources.GetColor(this.CurrentChartSetting.BackgroundColor);
            this.m_isLogarithmicXAxis = this.CurrentChartSetting.AxisSettings[0].IsLogarithmic;
            this.m_isLogarithmicYAxis = this.CurrentChartSetting.AxisSettings[1].IsLogarithmic;
            this.m_isYAxisNoiseCutoff = this.CurrentChartSetting.AxisSettings[1].IsYAxisNoiseCutoff;
            this.m_isReversedXAxis = this.CurrentChartSetting.AxisSettings[0].IsReversed;
            this.m_isReversedYAxis = this.CurrentChartSetting.AxisSettings[1].IsReversed;

            this.m_xMin = this.CurrentChartSetting.AxisSettings[0].Min.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
            this.m_xMax = this.CurrentChartSetting.AxisSettings[0].Max.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);

            this.m_yMin = this.CurrentChartSetting.AxisSettings[1].Min.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
            this.m_yMax = this.CurrentChartSetting.AxisSettings[1].Max.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);

            this.m_isCheckedShowGridLinesTypeRadioButton = this.CurrentChartSetting.ShowGridLinesType;
            this.m_isCheckedGridLineTypeRadioButton = this.CurrentChartSetting.GridLineType;
            this.m_gridLineColor = ShareResources.GetColor(this.CurrentChartSetting.GridLineColor);
            this.m_isCheckedLegendRadioButton = this.CurrentChartSetting.ShowLegend;
            this.m_isCheckedLegendPositionRadioButton = this.CurrentChartSetting.LegendPosition;
            this.m_fontSize = this.CurrentChartSetting.FontSizes;
            this.InitializeExperimentColors();
        }
        #endregion functions
        #region *** Private Methods ***
        /// <summary>
        /// Sets PlotType, the graph-title field and the enable flags from the chart key; keys that
        /// are not listed change nothing. Most branches only clear flags. The amplification branch
        /// instead sets the Y log and Y linear flags from the analysis-settings lock, disabling
        /// both while the setting is locked.
        /// </summary>
        private void SetEnableDisableStateAndPlotType()
        {
            switch (this.CurrentChartSetting.ChartKey)
            {
                case ChartSettingKey.AmplificationPlot:
                    this.IsEnabledXLog = false;
                    this.PlotType = Plots.AmpPlots;
                    // With multi-experiment options shown, the title is a fixed localized name;
                    // otherwise it is the stored title. It is written to the field without
                    // notification, and SetSetting then assigns GraphTitle from the stored
                    // setting.
                    this.m_graphTitle = this.ShowMEAOptions ? LocalizationManager.AmplificationPlots : this.CurrentChartSetting.GraphTitle;
                    this.IsEnabledYLog = !CurrentChartSetting.IsAnalysisSettingLocked;
                    this.IsEnabledYLinear = !CurrentChartSetting.IsAnalysisSettingLocked;
                    break;
                case ChartSettingKey.RelativeChart:
                    this.IsEnabledXLog = false;
                    this.IsEnabledYLog = false;
                    this.IsEnabledBothRadioButton = false;
                    this.IsEnabledXAxisRadioButton = false;
                    this.PlotType = Plots.RelativeQuantity;
                    this.m_graphTitle = this.ShowMEAOptions ? LocalizationManager.GetLocalizedString("RelativeQuantity") : this.CurrentChartSetting.GraphTitle;
                    break;
                case ChartSettingKey.StandardCurve:
                    this.IsEnabledYLog = false;
                    this.PlotType = Plots.StandardCurve;
                    this.m_graphTitle = this.ShowMEAOptions ? LocalizationManager.StandardCurve : this.CurrentChartSetting.GraphTitle;
                    break;
                case ChartSettingKey.MeltCurve:
                    this.IsEnabledXLog = false;
                    this.PlotType = Plots.Melt_DerivativeCurve;
                    this.m_graphTitle = this.ShowMEAOptions ? LocalizationManager.GetLocalizedString("MeltCurveRawDerivative") : this.CurrentChartSetting.GraphTitle;
                    break;
                case ChartSettingKey.DifferencePlot:
                    this.IsEnabledXLog = false;
                    this.PlotType = Plots.Melt_DifferencePlots;
                    this.m_graphTitle = this.ShowMEAOptions ? LocalizationManager.MeltCurveDifferentPlots : this.CurrentChartSetting.GraphTitle;
                    break;
                case ChartSettingKey.DualScatterPlot:
                    this.IsEnabledXLog = false;
                    this.PlotType = Plots.AlleleDetermination;
                    this.m_graphTitle = this.ShowMEAOptions ? LocalizationManager.AlleleDetermination : this.CurrentChartSetting.GraphTitle;
                    break;
                // Raw data plots turn off log scaling on both axes and title editing, and keep the
                // stored title, which RestoreDefault derives from the segment type.
                case ChartSettingKey.RawDataPlot:
                    this.IsEnabledXLog = false;
                    this.IsEnabledYLog = false;
                    this.IsEnabledGraphTitle = false;
                    this.IsRawDataPlot = true;
                    this.PlotType = Plots.RDP;
                    this.m_graphTitle = this.CurrentChartSetting.GraphTitle;
                    break;
                case ChartSettingKey.ZygosityChart:
                    this.IsEnabledXLog = false;
                    this.PlotType = Plots.HRM;
                    this.m_graphTitle = this.CurrentChartSetting.GraphTitle;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Loads the stored same-colours flag and trace colours for PlotType, but only while the
        /// collection is null or empty, so an existing collection is kept.
        /// </summary>
        private void InitializeExperimentColors()
        {
            // Re-fetches the run model for the selected experiment key. If the container returns
            // something other than a MultiPlateRunScreenSetModel, the field becomes null and
            // nothing is loaded.
            this.m_multiPlateRunScreenSetModel = this.m_experimentContainer.GetExperiment(this.m_experimentService.SelectedExperimentKey)
                as ModelNew.PlateRun.MultiPlateRunScreenSetModel;
            if (this.m_multiPlateRunScreenSetModel != null)
            {
                if (this.MultiExperimentsTracesData == null || this.MultiExperimentsTracesData.Count == 0)
                {
                    MultiExperimentsTracesSetting tracesData = this.m_multiPlateRunScreenSetModel.AnalysisModel.ChartSettings.GetMultiExperimentsTracesSetting(this.PlotType);
                    this.m_isApplySameColorsToExperiment = tracesData.IsEnabled;
                    this.RaisePropertyChanged(() => this.IsApplySameColorsToExperiment);
                    // Copies the stored entries into a new collection, so adding or removing
                    // entries here does not alter the stored list.
                    this.MultiExperimentsTracesData = new System.Collections.ObjectModel.ObservableCollection<TracesData>(tracesData.TracesData);
                }
            }
        }

        /// <summary>
        /// Writes the flag into the model's traces setting for PlotType, then publishes a new
        /// setting holding the flag and a list copy of the current traces, keyed by the selected
        /// experiment. It needs m_multiPlateRunScreenSetModel and the aggregator to be set.
        /// </summary>
        public void UpdateExperimentsTracesColor()
        {
            this.m_multiPlateRunScreenSetModel.AnalysisModel.ChartSettings.GetMultiExperimentsTracesSetting(PlotType).IsEnabled = this.IsApplySameColorsToExperiment;
            m_eventAggregator.GetEvent<UpdateExperimentsByColorEvent>().Publish(new KeyValuePair<string, Tuple<Plots, MultiExperimentsTracesSetting>>(this.m_experimentService.SelectedExperimentKey,
                Tuple.Create<Plots, MultiExperimentsTracesSetting>(this.PlotType, new MultiExperimentsTracesSetting() { IsEnabled = this.IsApplySameColorsToExperiment, TracesData = this.MultiExperimentsTracesData.ToList() })));
        }
        /// <summary>
        /// Internal read-only access to the resolved services for code in the same assembly.
        /// </summary>
        internal IExperimentService ExperimentService
        {
            get { return this.m_experimentService; }
        }

        internal Microsoft.Practices.Prism.Events.IEventAggregator EventAggregator
        {
            get { return this.m_eventAggregator; }
        }
        #endregion *** Private Methods ***
    }
}
