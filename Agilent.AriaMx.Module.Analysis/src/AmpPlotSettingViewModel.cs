using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.AuditTrailServices;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Module.Analysis.Services;
using Agilent.AriaMx.Module.Analysis.Views;
using Agilent.AriaMx.Module.PlateSetup;
using Agilent.AriaMx.Util;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq.Expressions;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using System.Windows.Data;


namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// The NonShared creation policy makes MEF build a separate instance for each import, so every
    /// panel has its own subscriptions, focused plate and cached helper.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class AmpPlotSettingViewModel : MultiExperimentsPlotsControlViewModel, IUnsubscribable
    {
        #region Constructors

        /// <summary>
        /// No state is set here. The aggregator, experiment service and container go straight to
        /// the base class, and commands and subscriptions come from the overridden
        /// InitializeCommands and InitializeAggregateEvents.
        /// </summary>
        [ImportingConstructor]
        public AmpPlotSettingViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {            

        }

        #endregion Constructors

        #region Commands
        /// <summary>
        /// Created in InitializeCommands. It opens the baseline dialog through
        /// OpenBaselineCorrectionSettingsDialog and then recomputes the Adjust marker.
        /// </summary>
        public ICommand OpenBaselineCorrectionSettingsDialogCommand { get; private set; }

        /// <summary>
        /// Created in InitializeCommands. It opens the crosstalk dialog and, if the dialog changed
        /// the crosstalk data, marks the analysis settings as changed for undo/redo.
        /// </summary>
        public ICommand OpenCrossTalkSettingsDialogCommand { get; private set; }

        /// <summary>
        /// The string form of the command parameter decides the state. Exactly "Visibility" sets
        /// IsMoreSetting to true, and any other value sets it to false.
        /// </summary>
        public ICommand MoreLessCommand { get; private set; }

        #endregion

        #region Properties

        /// <summary>
        /// Holds the last Y-axis scale applied to the chart. IsUseLogScale compares against it so
        /// the chart setting and the scale-changed event go out only when the scale really flips.
        /// SetYAxisScale uses it to ignore requests for the scale already in use.
        /// </summary>
        private bool m_IsLogarithmic;

        private IAnalysisTermSettingManager m_analysisTermSettingManager = ServiceLocator.Current.GetInstance<IAnalysisTermSettingManager>();

        /// <summary>
        /// Assigned by the view to show the baseline-correction dialog. Its bool result is not
        /// used; once it returns, OpenBaselineCorrectionDialog recomputes the Adjust text.
        /// </summary>
        public Func<bool> OpenBaselineCorrectionSettingsDialog { get; set; }

        /// <summary>
        /// Assigned by the view to show the crosstalk dialog. The caller works out whether anything
        /// changed from the crosstalk data's IsChanged flag, not from this result.
        /// </summary>
        public Func<bool> OpenCrossTalkSettingsDialog { get; set; }

        /// <summary>
        /// Starts true. The setter only stores the value and notifies; it writes nothing to the
        /// analysis criteria.
        /// </summary>
        private bool m_isBaselineCorrectionAutoSelected = true;
        public bool IsBaselineCorrectionAutoSelected
        {
            get { return m_isBaselineCorrectionAutoSelected; }
            set
            {
                if (m_isBaselineCorrectionAutoSelected == value)
                    return;

                m_isBaselineCorrectionAutoSelected = value;
                base.RaisePropertyChanged(() => this.IsBaselineCorrectionAutoSelected);
            }
        }

        private bool m_isThresholdFluorescenceBackgroundSelected;
        /// <summary>
        /// The two threshold options work as a radio pair. Setting this flag also sets the
        /// amplification flag to the opposite value, and the choice is stored in the focused
        /// plate's criteria so it is reloaded with that plate.
        /// </summary>
        public bool IsThresholdFluorescenceBackgroundSelected
        {
            get { return m_isThresholdFluorescenceBackgroundSelected; }
            set
            {
                if (m_isThresholdFluorescenceBackgroundSelected == value)
                    return;

                m_isThresholdFluorescenceBackgroundSelected = value;
                IsThresholdFluorescenceAmplificationSelected = !m_isThresholdFluorescenceBackgroundSelected;

                // The criteria are written only when their value differs, so a reload from the
                // same criteria does not write the value back.
                if (base.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.IsThresholdFluorescenceBackgroundSelected != value)
                    base.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.IsThresholdFluorescenceBackgroundSelected = m_isThresholdFluorescenceBackgroundSelected;

                base.RaisePropertyChanged(() => this.IsThresholdFluorescenceBackgroundSelected);
            }
        }

        /// <summary>
        /// Gives the upper bound for the threshold cycle inputs: the number of cycles requested in
        /// the thermal-profile element indexed by AmpSegmentNumber. It returns 0 when there are no
        /// criteria, when the segment number is negative, or when the profile has fewer elements
        /// than that number. For example, AmpSegmentNumber 1 with 40 cycles requested in element 1
        /// gives 40.
        /// </summary>
        public int MaxCycleValue
        {
            get
            {
                if (base.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria == null ||
                    base.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AmpSegmentNumber < 0 ||
                    base.PlateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol.ElementCount < base.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AmpSegmentNumber)
                    return 0;

                return base.PlateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol[base.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AmpSegmentNumber].NumberOfCyclesRequested;
            }
        }

        /// <summary>
        /// Min(Max, 1) gives 1 whenever the segment has at least one cycle and 0 when MaxCycleValue
        /// is 0. The lower bound therefore never exceeds the upper bound: a maximum of 40 gives 1,
        /// and a maximum of 0 gives 0.
        /// </summary>
        public int MinCycleValue
        {
            get { return System.Math.Min(MaxCycleValue, 1); }
        }

        /// <summary>
        /// This setter only stores and notifies. The background setter and the callers that assign
        /// both flags keep it as the inverse of IsThresholdFluorescenceBackgroundSelected.
        /// </summary>
        private bool m_isThresholdFluorescenceAmplificationSelected;
        public bool IsThresholdFluorescenceAmplificationSelected
        {
            get { return m_isThresholdFluorescenceAmplificationSelected; }
            set
            {
                if (m_isThresholdFluorescenceAmplificationSelected == value)
                    return;

                m_isThresholdFluorescenceAmplificationSelected = value;

                base.RaisePropertyChanged(() => this.IsThresholdFluorescenceAmplificationSelected);
            }
        }

        private bool m_isMoreSetting = false;
        /// <summary>
        /// The expanded or collapsed state of the extra settings is kept in the focused plate's
        /// MoreLessSetting. It is written only when it differs from the stored value.
        /// </summary>
        public bool IsMoreSetting
        {
            get { return m_isMoreSetting; }
            set
            {
                if (m_isMoreSetting == value)
                    return;

                m_isMoreSetting = value;

                base.RaisePropertyChanged(() => this.IsMoreSetting);

                if (base.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.MoreLessSetting != value)
                    base.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.MoreLessSetting = m_isMoreSetting;
            }
        }

        /// <summary>
        /// Set to true while PostUpdateForNewMultiPlateRunScreenSetModel loads settings from a
        /// model, so that loaded values are not recorded as user edits. The setters for cycles,
        /// sigma and smoothing check it. IsUseLogScale and the term handler do not check it.
        /// </summary>
        private bool m_ignoreAuditTrail = false;

        /// <summary>
        /// Nullable so that loaders can clear both cycles first. While either cycle is null, the
        /// start/end ordering check is skipped and UpdateThresholdAnalysisSettings returns without
        /// writing anything to the plates.
        /// </summary>
        private decimal? m_thresholdFluorescenceStartCycle;
        public decimal? ThresholdFluorescenceStartCycle
        {
            get { return m_thresholdFluorescenceStartCycle; }
            set
            {
                if (m_thresholdFluorescenceStartCycle == value)
                    return;

                // The entry is composed before the field changes, so it records the previous value
                // next to the new one.
                if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null && m_ignoreAuditTrail == false)
                {
                    AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.AnalysisSettings, AuditPropertyType.BackgroundBasedThresholdStartCycle, m_thresholdFluorescenceStartCycle.ToString(), value.ToString()));
                }

                m_thresholdFluorescenceStartCycle = value;

                // Min and Max are raised again with the value so that bound input ranges refresh
                // together with it.
                base.RaisePropertyChanged(() => this.MinCycleValue);
                base.RaisePropertyChanged(() => this.MaxCycleValue);
                base.RaisePropertyChanged(() => this.ThresholdFluorescenceStartCycle);

                // Keeps start no greater than end by moving end up to the new start; for example,
                // end 9 and a new start of 12 set end to 12. The field is written directly, which
                // skips the end setter's audit entry and its own ordering check. The end cycle
                // then goes to the plates without a recompute, because the start-cycle call below
                // triggers the recompute.
                if (ThresholdFluorescenceEndCycle != null && ThresholdFluorescenceStartCycle != null && ThresholdFluorescenceEndCycle < ThresholdFluorescenceStartCycle)
                {
                    m_thresholdFluorescenceEndCycle = m_thresholdFluorescenceStartCycle;
                    base.RaisePropertyChanged(() => this.ThresholdFluorescenceEndCycle);
                    UpdateThresholdAnalysisSettings(ThresholdFluorescenceSettingsType.EndCycle, false);
                }

                // Writes the start cycle to every plate. If any plate changed, the first plate's
                // criteria recompute the thresholds.
                UpdateThresholdAnalysisSettings(ThresholdFluorescenceSettingsType.StartCycle, true);
            }
        }

        private decimal? m_thresholdFluorescenceEndCycle;
        public decimal? ThresholdFluorescenceEndCycle
        {
            get { return m_thresholdFluorescenceEndCycle; }
            set
            {
                if (m_thresholdFluorescenceEndCycle == value)
                    return;

                if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null && m_ignoreAuditTrail == false)
                {
                    // The audit entry is made the same way as for the start cycle, with the old
                    // end value followed by the new one.
                    AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.AnalysisSettings, AuditPropertyType.BackgroundBasedThresholdEndCycle, m_thresholdFluorescenceEndCycle.ToString(), value.ToString()));
                }
                m_thresholdFluorescenceEndCycle = value;

                base.RaisePropertyChanged(() => this.MinCycleValue);
                base.RaisePropertyChanged(() => this.MaxCycleValue);
                base.RaisePropertyChanged(() => this.ThresholdFluorescenceEndCycle);

                // Works like the start setter in the other direction: lowering end below start
                // pulls start down. For example, start 5 and a new end of 3 set start to 3, which
                // is written to the plates without a recompute before the end-cycle call below.
                if (ThresholdFluorescenceEndCycle != null && ThresholdFluorescenceStartCycle != null && ThresholdFluorescenceEndCycle < ThresholdFluorescenceStartCycle)
                {
                    m_thresholdFluorescenceStartCycle = m_thresholdFluorescenceEndCycle;
                    base.RaisePropertyChanged(() => this.ThresholdFluorescenceStartCycle);
                    UpdateThresholdAnalysisSettings(ThresholdFluorescenceSettingsType.StartCycle, false);
                }

                UpdateThresholdAnalysisSettings(ThresholdFluorescenceSettingsType.EndCycle, true);
            }
        }

        private double m_sigmaMultiplier;
        public double SigmaMultiplier
        {
            get { return m_sigmaMultiplier; }
            set
            {
                if (m_sigmaMultiplier == value)
                    return;

                // The sigma multiplier is audited like the cycles, unless a model load has set
                // m_ignoreAuditTrail.
                if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null && m_ignoreAuditTrail == false)
                {
                    AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.AnalysisSettings, AuditPropertyType.SigmaMultiplier, m_sigmaMultiplier.ToString(), value.ToString()));
                }
                m_sigmaMultiplier = value;

                base.RaisePropertyChanged(() => this.SigmaMultiplier);

                // Written to every plate whose value differs. While either threshold cycle is
                // null, nothing is written, because UpdateThresholdAnalysisSettings returns at
                // once in that case.
                UpdateThresholdAnalysisSettings(ThresholdFluorescenceSettingsType.SigmaMultiplier, true);
            }
        }

        private int m_baselineCorrectionStartCycle;
        /// <summary>
        /// Held only in this view model; nothing here writes it to criteria. When start rises above
        /// end, the end setter pushes end up to match: start 6 against end 4 sets end to 6. The end
        /// setter then sees equal values and stops, so the two setters do not call each other
        /// again.
        /// </summary>
        public int BaselineCorrectionStartCycle
        {
            get { return m_baselineCorrectionStartCycle; }
            set
            {
                if (value == m_baselineCorrectionStartCycle)
                    return;

                m_baselineCorrectionStartCycle = value;

                base.RaisePropertyChanged(() => this.BaselineCorrectionStartCycle);

                if (this.BaselineCorrectionEndCycle < this.BaselineCorrectionStartCycle)
                    this.BaselineCorrectionEndCycle = this.BaselineCorrectionStartCycle;
            }
        }

        private int m_baselineCorrectionEndCycle;
        /// <summary>
        /// When end drops below start, the start setter pulls start down to match: end 2 against
        /// start 5 sets start to 2. The equal values end the exchange.
        /// </summary>
        public int BaselineCorrectionEndCycle
        {
            get { return m_baselineCorrectionEndCycle; }
            set
            {
                if (value == m_baselineCorrectionEndCycle)
                    return;

                m_baselineCorrectionEndCycle = value;

                base.RaisePropertyChanged(() => this.BaselineCorrectionEndCycle);

                if (this.BaselineCorrectionEndCycle < this.BaselineCorrectionStartCycle)
                    this.BaselineCorrectionStartCycle = this.BaselineCorrectionEndCycle;
            }
        }

        private bool m_isUseSmoothing;
        public bool IsUseSmoothing
        {
            get { return m_isUseSmoothing; }
            set
            {
                if (m_isUseSmoothing == value)
                    return;

                m_isUseSmoothing = value;
                // UseSmoothingOff is kept as the inverse flag for the second option in the pair.
                UseSmoothingOff = !m_isUseSmoothing;

                // Only the new on or off state goes into the audit entry. The previous state is
                // implied by the change.
                if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null && m_ignoreAuditTrail == false)
                {
                    AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.AnalysisSettings, AuditProperty.SmoothingOperation, m_isUseSmoothing, TwoStateMode.OnOff));
                }

                // Smoothing applies to every plate, not only the focused one, and the value is
                // written only where a plate's stored value differs.
                for (int plateIndex = 0; plateIndex < m_multiPlateRunScreenSetModel.PlateCount; plateIndex++)
                {
                    if (m_multiPlateRunScreenSetModel[plateIndex].AnalysisScreenModel.AnalysisCriteria.UseSmoothing != value)
                    {
                        m_multiPlateRunScreenSetModel[plateIndex].AnalysisScreenModel.AnalysisCriteria.UseSmoothing = value;
                    }
                }
                base.RaisePropertyChanged(() => this.IsUseSmoothing);
            }
        }

        private bool m_useSmoothingOff;
        public bool UseSmoothingOff
        {
            get { return m_useSmoothingOff; }
            set
            {
                if (m_useSmoothingOff == value)
                    return;

                m_useSmoothingOff = value;

                base.RaisePropertyChanged(() => this.UseSmoothingOff);
            }
        }

        private bool m_isUseLogScale;
        /// <summary>
        /// Besides notifying, this setter audits the chosen scale, updates the chart and publishes
        /// the change when the scale flips. It also marks the analysis settings as changed for
        /// undo/redo.
        /// </summary>
        public bool IsUseLogScale
        {
            get { return m_isUseLogScale; }
            set
            {
                if (m_isUseLogScale == value)
                    return;

                m_isUseLogScale = value;

                base.RaisePropertyChanged(() => this.IsUseLogScale);

                // This audit check does not consult m_ignoreAuditTrail. Each branch records the
                // chosen scale, log or linear, as switched on.
                if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null)
                {
                    if (m_isUseLogScale)
                    {
                        AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.AnalysisSettings, AuditPropertyType.YAxisScale, AuditProperty.Log, true, TwoStateMode.OnOff));
                    }
                    else
                    {
                        AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.AnalysisSettings, AuditPropertyType.YAxisScale, AuditProperty.Linear, true, TwoStateMode.OnOff));
                    }
                }

                // Runs only when the new flag differs from m_IsLogarithmic. SetYAxisScale updates
                // m_IsLogarithmic before it assigns this property, so a scale that arrives by
                // event skips this block and is not published again.
                if (m_isUseLogScale != m_IsLogarithmic)
                {
                    m_IsLogarithmic = m_isUseLogScale;
                    if ((m_multiPlateRunScreenSetModel != null) &&
                        (m_multiPlateRunScreenSetModel.AnalysisModel != null) &&
                        (IsMultipleExperimentsType))
                    {
                        // For multi-experiment views, the log flag is stored on the axis setting
                        // at index 1 of the amplification chart in the shared analysis model.
                        m_multiPlateRunScreenSetModel.AnalysisModel.ChartSettings[ChartSettingKey.AmplificationPlot].AxisSettings[1].IsLogarithmic = m_isUseLogScale;
                    }

                    if (m_eventAggregator != null)
                    {
                        // The payload carries Key, the focused PlateIndex and the scale type, so
                        // listeners can tell which experiment and plate changed.
                        m_eventAggregator.GetEvent<GraphTypeYAxisScaleChangedEvent>().Publish(new KeyValuePair<string, Tuple<int, YAxisScaleType>>(Key, Tuple.Create(PlateIndex, m_IsLogarithmic ? YAxisScaleType.Log : YAxisScaleType.Linear)));
                    }
                }

                // The undo/redo manager for this experiment's analysis settings is flagged on
                // every change of the flag, including changes made through SetYAxisScale.
                if (m_experimentService != null)
                    m_experimentService.GetUndoRedoManager(Key, "AnalysisSettings").IsChanged = true;
            }
        }

        private bool m_isUseLinearScale = true;
        /// <summary>
        /// Starts true to match the initial linear scale. The setter only stores and notifies;
        /// SetYAxisScale keeps it opposite to IsUseLogScale.
        /// </summary>
        public bool IsUseLinearScale
        {
            get { return m_isUseLinearScale; }
            set
            {
                if (m_isUseLinearScale == value)
                    return;

                m_isUseLinearScale = value;

                base.RaisePropertyChanged(() => this.IsUseLinearScale);
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Holds the term that is currently checked. It lets the handlers ignore check events and
        /// model changes that repeat the current term, and it supplies the old value for the audit
        /// entry.
        /// </summary>
        private AnalysisTerm m_selectedFluorescenceTerm;

        private ObservableCollection<AnalysisTermData> m_fluorescenceTermDataCollection;
        /// <summary>
        /// Holds one checkable item per fluorescence term and is rebuilt by
        /// InitializeFluorescenceTerm. Each item's PropertyChanged is hooked, so checking an item
        /// changes the model's term.
        /// </summary>
        public ObservableCollection<AnalysisTermData> FluorescenceTermDataCollection
        {
            get { return m_fluorescenceTermDataCollection; }
            set
            {
                if (m_fluorescenceTermDataCollection == value)
                    return;

                m_fluorescenceTermDataCollection = value;

                base.RaisePropertyChanged(() => this.FluorescenceTermDataCollection);
            }
        }

        private string m_adjustButtonText;
        /// <summary>
        /// Set by VerifyBaselineCorrectionEdited to the localized "Adjust" text, or to the
        /// "AdjustAsterick" text when any well's baseline cycles differ from the adaptive ones.
        /// </summary>
        public string AdjustButtonText
        {
            get { return m_adjustButtonText; }
            set
            {
                if (m_adjustButtonText == value)
                    return;

                m_adjustButtonText = value;

                base.RaisePropertyChanged(() => this.AdjustButtonText);
            }
        }

        private string m_crosstalkAdjustButtonText;
        /// <summary>
        /// Set by VerifyCrosstalkCorrectionEdited, and reset to plain "Adjust" whenever crosstalk
        /// becomes disabled.
        /// </summary>
        public string CrosstalkAdjustButtonText
        {
            get { return m_crosstalkAdjustButtonText; }
            set
            {
                if (m_crosstalkAdjustButtonText == value)
                    return;

                m_crosstalkAdjustButtonText = value;

                base.RaisePropertyChanged(() => this.CrosstalkAdjustButtonText);
            }
        }

        private bool m_isEnabled;
        /// <summary>
        /// False for thermal-only protocols, and false while UpdateAnalysisSettingStatusEvent
        /// reports true for this Key.
        /// </summary>
        public bool IsEnabled
        {
            get { return m_isEnabled; }
            set
            {
                if (m_isEnabled == value)
                    return;

                m_isEnabled = value;

                base.RaisePropertyChanged(() => this.IsEnabled);
            }
        }

        private bool m_isExperimentConfigurationEnabled;
        /// <summary>
        /// True only in experiment analysis mode. IsCrosstalkEnabled is derived from it in
        /// AnalysisModeChanged, CheckCrosstalkStatus and the run-stop handler.
        /// </summary>
        public bool IsExperimentConfigurationEnabled
        {
            get { return m_isExperimentConfigurationEnabled; }
            set
            {
                if (m_isExperimentConfigurationEnabled == value)
                    return;

                m_isExperimentConfigurationEnabled = value;

                base.RaisePropertyChanged(() => this.IsExperimentConfigurationEnabled);
            }
        }

        private bool m_isCrosstalkEnabled;
        public bool IsCrosstalkEnabled
        {
            get { return m_isCrosstalkEnabled; }
            set
            {
                if (m_isCrosstalkEnabled == value)
                    return;

                m_isCrosstalkEnabled = value;

                // Disabling crosstalk drops any edited marker from the button. Enabling it leaves
                // the text as it is until VerifyCrosstalkCorrectionEdited sets it.
                if (!value)
                {
                    CrosstalkAdjustButtonText = LocalizationManager.GetLocalizedString("Adjust");
                }

                base.RaisePropertyChanged(() => this.IsCrosstalkEnabled);
            }
        }

        #endregion Properties

        #region Event Handle

        #region Event Handle Methods

        /// <summary>
        /// Once the view's dialog delegate returns, the Adjust marker is recomputed for the focused
        /// plate so that it reflects any edits made in the dialog.
        /// </summary>
        private void OpenBaselineCorrectionDialog()
        {
            OpenBaselineCorrectionSettingsDialog();

            VerifyBaselineCorrectionEdited(PlateIndex);
        }

        private void OpenCrossTalkDialog()
        {
            // IsChanged is cleared first, so after the dialog a true value means the dialog itself
            // changed the crosstalk data.
            m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria.CrosstalkCorrectionData.IsChanged = false;
            OpenCrossTalkSettingsDialog();

            // Recomputes the asterisk by comparing the stored percentages with the defaults in the
            // dye configuration.
            VerifyCrosstalkCorrectionEdited(PlateIndex);

            // Publish the IsChanged = true so that updated changes are applied...
            if (m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria.CrosstalkCorrectionData.IsChanged)
            {
                m_experimentService.GetUndoRedoManager(Key, "AnalysisSettings").IsChanged = true;
            }
        }

        /// <summary>
        /// The active-plots handler calls this with false because it takes the mode from the event
        /// and must not publish it again. Crosstalk is enabled only in experiment mode when the
        /// focused plate has crosstalk entries. Any error state of the amplification plot is
        /// cleared for this Key.
        /// </summary>
        protected override void AnalysisModeChanged(bool publishAnalysisModeChangedEvent)
        {
            IsExperimentConfigurationEnabled = (AnalysisMode == AnalysisMode.Experiment);
            IsCrosstalkEnabled = m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria.CrosstalkCorrectionData.CrosstalkCorrectionInfoDictionary.Count > 0 && IsExperimentConfigurationEnabled;
            m_eventAggregator.GetEvent<PlotErrorMessageDataChangedEvent>().Publish(new KeyValuePair<string, PlotsErrorMessageData>(Key, new PlotsErrorMessageData { PlotType = Plots.AmpPlots, HasError = false }));
            if (publishAnalysisModeChangedEvent)
            {
                m_eventAggregator.GetEvent<Events.AnalysisModeChangedEvent>().Publish(new KeyValuePair<string, Tuple<Plots, AnalysisMode>>(Key, Tuple.Create(Plots.AmpPlots, AnalysisMode)));
            }
        }

        #endregion Event Handle Methods

        #endregion Event Handle

        #region Initializer

        /// <summary>
        /// Commands are created here instead of in the constructor, so they exist before the view
        /// binds to them.
        /// </summary>
        protected override void InitializeCommands()
        {
            MoreLessCommand = new RelayCommand(n => IsMoreSetting = (n.ToString() == "Visibility"));
            OpenBaselineCorrectionSettingsDialogCommand = new RelayCommand(n => OpenBaselineCorrectionDialog());
            OpenCrossTalkSettingsDialogCommand = new RelayCommand(n => OpenCrossTalkDialog());
        }

        /// <summary>
        /// Each token is kept so UnsubscribeEventAggregatorEvents can remove its subscription. The
        /// token is set to null after removal, so a second call does nothing for it.
        /// </summary>
        private SubscriptionToken m_updateAmpPlotsSettingYAxisScaleToken;
        private SubscriptionToken m_resetAnalysisSettingToken;
        private SubscriptionToken m_updateConvertedExperiment;
        private SubscriptionToken m_updateAnalysisSettingToken;
        private SubscriptionToken m_activePlotsChangedToken;
        private SubscriptionToken m_toggleSelectedExperimentModeEventToken;
        private SubscriptionToken m_unsubscribeEventHandlersToken;
        private SubscriptionToken m_importInstrumentDataCompletedEventToken;
        private SubscriptionToken m_experimentStopRunEventToken;
        private SubscriptionToken m_applyAnalysisCompleteToken;

        /// <summary>
        /// Every subscription passes keepSubscriberReferenceAlive as true and a filter on Key. Only
        /// events for this view's experiment reach it, and the aggregator keeps the view model
        /// alive until the tokens are removed. Most handlers run on the UI thread.
        /// </summary>
        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();

            // A scale requested by another component for this Key goes through SetYAxisScale,
            // which avoids echoing the event back.
            m_updateAmpPlotsSettingYAxisScaleToken = m_eventAggregator.GetEvent<UpdateAmpPlotsSettingYAxisScaleEvent>().Subscribe(n => SetYAxisScale(n.Value), ThreadOption.UIThread, true, n => n.Key == Key);
            // A reset request for this Key restores the defaults in ResetSetting.
            m_resetAnalysisSettingToken = m_eventAggregator.GetEvent<ResetAnalysisSettingEvent>().Subscribe(n => ResetSetting(), ThreadOption.UIThread, true, n => n == Key);
            // The panel is disabled while the status event for this Key carries true.
            m_updateAnalysisSettingToken = m_eventAggregator.GetEvent<Infrastructure.UpdateAnalysisSettingStatusEvent>().Subscribe(n => this.IsEnabled = !n.Value, ThreadOption.UIThread, true, n => n.Key == Key);
            // Item1 is the plate index and Item3 the analysis mode, and an index at or beyond the
            // plate count is ignored. The mode field is set directly and announced, and
            // AnalysisModeChanged then runs without publishing the mode again. Only
            // multi-experiment views accept this event.
            m_activePlotsChangedToken = m_eventAggregator.GetEvent<ActivePlotsChangedEvent>().Subscribe(n =>
            {
                if (m_multiPlateRunScreenSetModel.PlateCount > n.Value.Item1)
                {
                    UpdateNewPlateRunScreenSetModelSettings(n.Value.Item1);
                    m_analysisMode = n.Value.Item3;
                    RaisePropertyChanged(() => AnalysisMode);
                    AnalysisModeChanged(false);
                }
            }, ThreadOption.UIThread, true, n => n.Key == Key && IsMultipleExperimentsType);
            // The multi-experiment options are hidden while the toggle reports true for this Key.
            m_toggleSelectedExperimentModeEventToken = m_eventAggregator.GetEvent<Infrastructure.Events.ToggleSelectedExperimentModeEvent>().Subscribe(n => ShowMEAOptions = !n.Value, ThreadOption.UIThread, true, n => n.Key == Key);
            // Runs on the publisher thread, so the model handlers are removed synchronously before
            // the publisher goes on.
            m_unsubscribeEventHandlersToken = m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Subscribe(n => UnsubscribeEvents(), ThreadOption.PublisherThread, true, n => n == Key);
            // After instrument data loads, the term list is rebuilt from the model's current
            // fluorescence term.
            m_importInstrumentDataCompletedEventToken = m_eventAggregator.GetEvent<LoadInstrumentDataCompletedEvent>().Subscribe(n => InitializeFluorescenceTerm(), ThreadOption.UIThread, true, n => n.Key == Key);
            // After an aborted or completed run, crosstalk follows experiment mode if the focused
            // plate has crosstalk entries. Any other run state disables it.
            m_experimentStopRunEventToken = m_eventAggregator.GetEvent<ExperimentRunStopEvent>().Subscribe(n =>
            {
                if (n.Value == PlateRunState.Aborted || n.Value == PlateRunState.Completed)
                {
                    if (base.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.CrosstalkCorrectionData.CrosstalkCorrectionInfoDictionary.Count > 0)
                        IsCrosstalkEnabled = IsExperimentConfigurationEnabled;
                    else
                        IsCrosstalkEnabled = false;
                }
                else
                {
                    IsCrosstalkEnabled = false;
                }
            }, ThreadOption.UIThread, true, n => n.Key == Key);

            // Once applying finishes, the displayed values are read back from the criteria on the
            // publisher thread.
            m_applyAnalysisCompleteToken = m_eventAggregator.GetEvent<ApplyAnalysisSettingCompleteEvent>().Subscribe(OnApplyAnalysisSettingComplete, ThreadOption.PublisherThread, true, n => n == Key);
        }

        /// <summary>
        /// The base subscriptions are removed first. If there is no aggregator, none of this
        /// class's tokens can be removed, so the method returns.
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();
            if (m_eventAggregator == null)
                return;

            if (m_updateAmpPlotsSettingYAxisScaleToken != null)
            {
                m_eventAggregator.GetEvent<UpdateAmpPlotsSettingYAxisScaleEvent>().Unsubscribe(m_updateAmpPlotsSettingYAxisScaleToken);
                m_updateAmpPlotsSettingYAxisScaleToken = null;
            }

            if (m_resetAnalysisSettingToken != null)
            {
                m_eventAggregator.GetEvent<ResetAnalysisSettingEvent>().Unsubscribe(m_resetAnalysisSettingToken);
                m_resetAnalysisSettingToken = null;
            }

            if (m_updateAnalysisSettingToken != null)
            {
                m_eventAggregator.GetEvent<Infrastructure.UpdateAnalysisSettingStatusEvent>().Unsubscribe(m_updateAnalysisSettingToken);
                m_updateAnalysisSettingToken = null;
            }

            if (m_updateConvertedExperiment != null)
            {
                m_eventAggregator.GetEvent<UpdateConvertedExperimentEvent>().Unsubscribe(m_updateConvertedExperiment);
                m_updateConvertedExperiment = null;
            }

            if (m_activePlotsChangedToken != null)
            {
                m_eventAggregator.GetEvent<ActivePlotsChangedEvent>().Unsubscribe(m_activePlotsChangedToken);
                m_activePlotsChangedToken = null;
            }

            if (m_toggleSelectedExperimentModeEventToken != null)
            {
                m_eventAggregator.GetEvent<Infrastructure.Events.ToggleSelectedExperimentModeEvent>().Unsubscribe(m_toggleSelectedExperimentModeEventToken);
                m_toggleSelectedExperimentModeEventToken = null;
            }

            if (m_unsubscribeEventHandlersToken != null)
            {
                m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Unsubscribe(m_unsubscribeEventHandlersToken);
                m_unsubscribeEventHandlersToken = null;
            }

            if (m_importInstrumentDataCompletedEventToken != null)
            {
                m_eventAggregator.GetEvent<LoadInstrumentDataCompletedEvent>().Unsubscribe(m_importInstrumentDataCompletedEventToken);
                m_importInstrumentDataCompletedEventToken = null;
            }

            if (m_experimentStopRunEventToken != null)
            {
                m_eventAggregator.GetEvent<ExperimentRunStopEvent>().Unsubscribe(m_experimentStopRunEventToken);
                m_experimentStopRunEventToken = null;
            }

            if (m_applyAnalysisCompleteToken != null)
            {
                m_eventAggregator.GetEvent<ApplyAnalysisSettingCompleteEvent>().Unsubscribe(m_applyAnalysisCompleteToken);
                m_applyAnalysisCompleteToken = null;
            }
        }

        /// <summary>
        /// Called for a new multi-plate model and after an experiment conversion. Old model
        /// handlers are removed first so that no handler is hooked twice on repeated calls.
        /// </summary>
        protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
            UnsubscribeEvents();
            // The multi-experiment options appear only when a multi-experiment view holds more
            // than one plate.
            ShowMEAOptions = IsMultipleExperimentsType && m_multiPlateRunScreenSetModel.PlateCount > 1;
            if (IsMultipleExperimentsType && m_multiPlateRunScreenSetModel.PlateCount > 0)
            {
                // Scans from the last plate down and focuses the highest-index plate that is not
                // filtered: with 3 plates and plate 2 filtered, PlateIndex becomes 1. If every
                // plate is filtered, the index keeps its previous value.
                for (int plateIndex = m_multiPlateRunScreenSetModel.PlateCount - 1; plateIndex >= 0; plateIndex--)
                {
                    if (m_multiPlateRunScreenSetModel.IsPlateFiltered(plateIndex) == false)
                    {
                        this.PlateIndex = plateIndex;
                        break;
                    }
                }
            }
            else
            {
                this.PlateIndex = 0;
            }
            
            // The term list is rebuilt before TermSettings is hooked, so it starts from the
            // model's current term.
            InitializeFluorescenceTerm();

            if (this.MultiPlateRunScreenSetModel != null && this.MultiPlateRunScreenSetModel.AnalysisModel != null && this.MultiPlateRunScreenSetModel.AnalysisModel.FilterModel != null)
                this.MultiPlateRunScreenSetModel.AnalysisModel.FilterModel.FilterChanged += new EventHandler<FilterChangedEventArgs>(FilterModel_FilterChanged);

            if (this.MultiPlateRunScreenSetModel.AnalysisModel.TermSettings != null)
                this.MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.PropertyChanged += new PropertyChangedEventHandler(TermSettings_PropertyChanged);

            if (this.MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null && this.MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(Agilent.AriaMx.Model.Analysis.AnalysisResultType.ThresholdAnalysisResult))
                this.MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[Agilent.AriaMx.Model.Analysis.AnalysisResultType.ThresholdAnalysisResult].AnalysisResultChanged += new EventHandler<AnalysisResultEventArgs>(AnalysisResult_Changed);

            // Without a focused plate model, the hooks above stay in place but no settings are
            // loaded.
            if (base.PlateRunScreenSetModel == null)
                return;

            if (base.PlateRunScreenSetModel.PlateSetupScreenModel != null && base.PlateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection != null)
                base.PlateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection.SelectionChanged += new EventHandler(ShallowPlateSelection_SelectionChanged);

            // From here to the end, auditing is suppressed so that values loaded from the criteria
            // are not recorded as user edits.
            m_ignoreAuditTrail = true;
            IsUseSmoothing = base.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.UseSmoothing;
            UseSmoothingOff = !this.IsUseSmoothing;
            IsMoreSetting = base.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.MoreLessSetting;
            IsThresholdFluorescenceBackgroundSelected = base.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.IsThresholdFluorescenceBackgroundSelected;
            IsThresholdFluorescenceAmplificationSelected = !IsThresholdFluorescenceBackgroundSelected;

            // Clearing both cycles first makes the later assignments run even when a loaded value
            // equals the old one. While either cycle is null, ordering and plate writes are
            // skipped, so a loaded start of 12 is not moved by a stale end of 9 before the real
            // end arrives.
            ThresholdFluorescenceStartCycle = null;
            ThresholdFluorescenceEndCycle = null;
            ThresholdFluorescenceStartCycle = base.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.BackgroundThresholdStartCycle;
            ThresholdFluorescenceEndCycle = base.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.BackgroundThresholdEndCycle;

            // Raised again because the new plate's thermal profile can give a different cycle
            // range.
            RaiseThresholdFluorescenceValueChanges();

            // Sigma is set after both cycles are non-null, so UpdateThresholdAnalysisSettings can
            // compare it with each plate's value.
            SigmaMultiplier = base.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SigmaMultiplier;
            VerifyBaselineCorrectionEdited(this.PlateIndex);
            // Thermal-only protocols have no amplification analysis to configure, so the panel
            // starts disabled for them.
            IsEnabled = !(base.PlateRunScreenSetModel.CurrentProtocolType == ProtocolType.Thermal);
            IsExperimentConfigurationEnabled = true;

            // Checks the plate's filter sets against plate setup and then decides whether the
            // crosstalk button is enabled.
            CheckFilterSetInPlateSetup();
            VerifyCrosstalkCorrectionEdited(this.PlateIndex);

            m_ignoreAuditTrail = false;
        }

        /// <summary>
        /// Switches focus to another plate. The selection handler moves from the old plate to the
        /// new one, and the settings are reloaded from the new plate's criteria. Unlike the full
        /// reload, this method does not set m_ignoreAuditTrail.
        /// </summary>
        private void UpdateNewPlateRunScreenSetModelSettings(int plateIndex)
        {
            if (base.PlateRunScreenSetModel != null && base.PlateRunScreenSetModel.PlateSetupScreenModel != null && base.PlateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection != null)
                base.PlateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection.SelectionChanged -= new EventHandler(ShallowPlateSelection_SelectionChanged);

            // This limits the settings happening only for the experiment on focus, thus other experiments/plates wont get updated...
            if (m_multiPlateRunScreenSetModel == null || m_multiPlateRunScreenSetModel.PlateCount == 0 || m_multiPlateRunScreenSetModel.PlateCount <= plateIndex)
                return;
            PlateIndex = plateIndex;
            base.PlateRunScreenSetModel = m_multiPlateRunScreenSetModel[plateIndex];

            if (base.PlateRunScreenSetModel.PlateSetupScreenModel != null && base.PlateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection != null)
                base.PlateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection.SelectionChanged += new EventHandler(ShallowPlateSelection_SelectionChanged);

            IsUseSmoothing = base.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.UseSmoothing;
            UseSmoothingOff = !this.IsUseSmoothing;
            // The expanded state stays as the user left it and is copied to the newly focused
            // plate, instead of being read from that plate.
            base.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.MoreLessSetting = IsMoreSetting;
            IsThresholdFluorescenceBackgroundSelected = base.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.IsThresholdFluorescenceBackgroundSelected;
            IsThresholdFluorescenceAmplificationSelected = !IsThresholdFluorescenceBackgroundSelected;

            // As in the full reload, the cycles are cleared before loading so the previous plate's
            // values cannot push the new ones through the ordering check.
            ThresholdFluorescenceStartCycle = null;
            ThresholdFluorescenceEndCycle = null;
            ThresholdFluorescenceStartCycle = base.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.BackgroundThresholdStartCycle;
            ThresholdFluorescenceEndCycle = base.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.BackgroundThresholdEndCycle;

            RaiseThresholdFluorescenceValueChanges();

            SigmaMultiplier = base.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SigmaMultiplier;

            VerifyBaselineCorrectionEdited(this.PlateIndex);
            VerifyCrosstalkCorrectionEdited(this.PlateIndex);
        }

        /// <summary>
        /// A converted experiment goes through the same full unhook, rehook and reload as a newly
        /// set model.
        /// </summary>
        protected override void RefreshAfterConvertExperiment()
        {
            PostUpdateForNewMultiPlateRunScreenSetModel();
        }

        /// <summary>
        /// Old items are unhooked before clearing, so discarded items cannot call back. A new
        /// collection then gets one item per term in FluorescenceTermsCollection, checked when the
        /// term equals the model's current term. Each item is hooked only after IsChecked is set,
        /// so building the list does not run AnalysisTermData_PropertyChanged.
        /// </summary>
        private void InitializeFluorescenceTerm()
        {
            if (FluorescenceTermDataCollection != null)
            {
                foreach (AnalysisTermData termData in FluorescenceTermDataCollection)
                {
                    termData.PropertyChanged -= new PropertyChangedEventHandler(AnalysisTermData_PropertyChanged);
                }

                FluorescenceTermDataCollection.Clear();
            }

            // Assigned through the property to notify the view. The items are then added through
            // the field, which refers to the same collection.
            this.FluorescenceTermDataCollection = new ObservableCollection<AnalysisTermData>();
            foreach (AnalysisTerm term in AnalysisTermSettings.FluorescenceTermsCollection)
            {
                AnalysisTermData termData = new AnalysisTermData();
                termData.AnalysisTerm = term;
                termData.Description = AnalysisTermSettings.TermsDescription[term];
                termData.IsChecked = (term == base.MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.FluorescenceTerm);
                if (termData.IsChecked)
                    m_selectedFluorescenceTerm = term;

                termData.PropertyChanged += new PropertyChangedEventHandler(AnalysisTermData_PropertyChanged);

                m_fluorescenceTermDataCollection.Add(termData);
            }

            // Raised again after filling, since the setter already notified while the new
            // collection was still empty.
            base.RaisePropertyChanged(() => this.FluorescenceTermDataCollection);
        }

        /// <summary>
        /// Cached for one plate. It is rebuilt when the focused plate index changes, refreshed
        /// otherwise, and cleaned up and cleared by UnsubscribeEvents.
        /// </summary>
        private AnalysisCriteriaScreenHelper m_analysisCriteriaScreenHelper = null;
        /// <summary>
        /// Marks the baseline Adjust button with an asterisk when any visible well's start or end
        /// cycle differs from its adaptive value. The result is stored as
        /// IsBaselineCorrectionDataChanged on the criteria of base.PlateRunScreenSetModel.
        /// </summary>
        public void VerifyBaselineCorrectionEdited(int plateIndex)
        {
            bool IsEdited = false;
            // Using this helper, because this limits the data for a particular plate specifically
            if (m_analysisCriteriaScreenHelper == null || m_analysisCriteriaScreenHelper.PlateIndex != plateIndex)
            {
                m_analysisCriteriaScreenHelper = new Services.AnalysisCriteriaScreenHelper(this.MultiPlateRunScreenSetModel, plateIndex);
            }
            else
            {
                m_analysisCriteriaScreenHelper.RefreshBaselineCorrectionData();
            }

            var observableItems = m_analysisCriteriaScreenHelper.BaselineCorrectionDataPresenter;

            // GetDefaultView returns the one default view of this collection, so the filter set
            // here also applies to anything else bound to that default view.
            var collectionViewBaselineCorrection = CollectionViewSource.GetDefaultView(observableItems);

            // dynamically filtering
            collectionViewBaselineCorrection.Filter = n => m_analysisCriteriaScreenHelper.FilterData(n);

            // Only items that pass the filter are visited, and the loop stops at the first
            // difference. For example, one well with adaptive cycles 3–15 edited to 3–12 is enough
            // to set the asterisk.
            foreach (var baselineCorrectionSettingPresenter in collectionViewBaselineCorrection)
            {
                if (((BaselineCorrectionDataPresenter)baselineCorrectionSettingPresenter).AdaptiveEndCycle != ((BaselineCorrectionDataPresenter)baselineCorrectionSettingPresenter).EndCycle ||
                    ((BaselineCorrectionDataPresenter)baselineCorrectionSettingPresenter).AdaptiveStartCycle != ((BaselineCorrectionDataPresenter)baselineCorrectionSettingPresenter).StartCycle)
                {
                    IsEdited = true;
                    break;
                }
            }

            AdjustButtonText = IsEdited ? LocalizationManager.GetLocalizedString("AdjustAsterick") : LocalizationManager.GetLocalizedString("Adjust");
            base.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.IsBaselineCorrectionDataChanged = IsEdited;
        }

        /// <summary>
        /// Compares each stored crosstalk percentage with the default from the dye configuration.
        /// Outer dictionary keys are matched to DisplayFilterName and inner keys to the
        /// CrosstalkCorrectionInfo FiltersetName.
        /// </summary>
        private void VerifyCrosstalkCorrectionEdited(int plateIndex)
        {
            bool IsEdited = false;

            // Verify each dye channel for edit state
            List<FilterSetInfo> filterSetInfoList = DyeConfiguration.AriaMxDyeConfiguration.Filtersets.ToList<FilterSetInfo>();

            var crossTalkSettingData = m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria.CrosstalkCorrectionData;
            foreach (FilterSetInfo filterSetInfo in filterSetInfoList)
            {
                foreach (KeyValuePair<string, Dictionary<string, double>> crosstalk in crossTalkSettingData.CrosstalkCorrectionInfoDictionary)
                {
                    if (crosstalk.Key != filterSetInfo.DisplayFilterName)
                        continue;

                    // IsEdited is overwritten at each matching pair, but each loop breaks as soon
                    // as it becomes true. One differing pair, such as 2.0 stored against a default
                    // of 1.5, marks the button, and pairs without a matching default leave the
                    // flag as it was.
                    foreach (KeyValuePair<string, double> corrections in crosstalk.Value)
                    {
                        foreach (CrosstalkCorrectionInfo crosstalkCorrectionInfo in filterSetInfo.CrosstalkCorrectionInfoList)
                        {
                            if (crosstalkCorrectionInfo.FiltersetName == corrections.Key)
                            {
                                IsEdited = corrections.Value != crosstalkCorrectionInfo.Percentage;
                                break;
                            }
                        }

                        if (IsEdited)
                            break;
                    }

                    if (IsEdited)
                        break;
                }

                if (IsEdited)
                    break;
            }

            CrosstalkAdjustButtonText = IsEdited ? LocalizationManager.GetLocalizedString("AdjustAsterick") : LocalizationManager.GetLocalizedString("Adjust");
        }

        /// <summary>
        /// Handles the scale event. m_IsLogarithmic is updated before the flags, so the
        /// IsUseLogScale setter sees no scale change and neither writes the chart setting nor
        /// publishes again. It still audits in compliance mode and flags undo/redo. A request for
        /// the scale already in use returns at once.
        /// </summary>
        private void SetYAxisScale(YAxisScaleType scaleType)
        {
            if (scaleType == YAxisScaleType.Linear)
            {
                if (m_IsLogarithmic == false)
                    return;

                m_IsLogarithmic = false;
                IsUseLinearScale = true;
                IsUseLogScale = false;
            }
            else
            {
                if (m_IsLogarithmic == true)
                    return;

                m_IsLogarithmic = true;
                IsUseLogScale = true;
                IsUseLinearScale = false;
            }
        }

        /// <summary>
        /// Copies the one threshold setting chosen by the type argument from this view into every
        /// plate's criteria, writing only where the value differs. If any plate changed and
        /// updateThresholdSettings is true, the first plate's criteria recompute. Passing false
        /// lets a caller write a value and leave the recompute to a following call. The method does
        /// nothing while either cycle is null.
        /// </summary>
        public void UpdateThresholdAnalysisSettings(ThresholdFluorescenceSettingsType thresholdFluoresenceSettings, bool updateThresholdSettings)
        {
            bool IsAnalysisCriteriaUpdated = false;

            if (ThresholdFluorescenceStartCycle == null || ThresholdFluorescenceEndCycle == null)
                return;

            for (int index = 0; index < base.MultiPlateRunScreenSetModel.PlateCount; index++)
            {
                IAnalysisCriteria analysisCriteria = base.MultiPlateRunScreenSetModel[index].AnalysisScreenModel.AnalysisCriteria;
                if (thresholdFluoresenceSettings == ThresholdFluorescenceSettingsType.SigmaMultiplier && analysisCriteria.SigmaMultiplier != SigmaMultiplier)
                {
                    IsAnalysisCriteriaUpdated = true;
                    analysisCriteria.SigmaMultiplier = SigmaMultiplier;
                    // Only one setting type is handled per call, so continue just skips checks
                    // that could not match.
                    continue;
                }

                // The UI value is cast to int so that a fractional value equal in whole cycles,
                // such as 5.4 against a stored 5, is not counted as a change.
                if (thresholdFluoresenceSettings == ThresholdFluorescenceSettingsType.StartCycle && analysisCriteria.BackgroundThresholdStartCycle != (int)ThresholdFluorescenceStartCycle)
                {
                    IsAnalysisCriteriaUpdated = true;
                    analysisCriteria.BackgroundThresholdStartCycle = (int)ThresholdFluorescenceStartCycle;
                    continue;
                }

                // The end cycle is compared and stored as an int in the same way as the start
                // cycle.
                if (thresholdFluoresenceSettings == ThresholdFluorescenceSettingsType.EndCycle && analysisCriteria.BackgroundThresholdEndCycle != (int)ThresholdFluorescenceEndCycle)
                {
                    IsAnalysisCriteriaUpdated = true;
                    analysisCriteria.BackgroundThresholdEndCycle = (int)ThresholdFluorescenceEndCycle;
                }
            }

            if (IsAnalysisCriteriaUpdated)
            {
                if (updateThresholdSettings)
                {
                    // Only plate 0's criteria are asked to recompute, after every plate already
                    // holds the new value.
                    if (base.MultiPlateRunScreenSetModel != null && 
                        base.MultiPlateRunScreenSetModel.PlateCount > 0 &&
                        base.MultiPlateRunScreenSetModel[0].AnalysisScreenModel != null && 
                        base.MultiPlateRunScreenSetModel[0].AnalysisScreenModel.AnalysisCriteria != null)
                        base.MultiPlateRunScreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.UpdateThresholdAnalysisSettings();
                }
            }
        }

        /// <summary>
        /// Restores defaults when a reset is requested: smoothing on, the linear flag set, settings
        /// collapsed, adaptive baseline cycles, background threshold, sigma 10, cycles 5 to 9 and
        /// the Rn term. m_ignoreAuditTrail is not set here, so in compliance mode the audited
        /// setters record the reset values.
        /// </summary>
        private void ResetSetting()
        {
            IsUseSmoothing = true;
            IsUseLinearScale = true;
            IsMoreSetting = false;
            // Each baseline presenter goes back to its adaptive start and end cycles. The edited
            // flag is then cleared, the helper's UpdateData runs, and the Adjust text is
            // recomputed without the asterisk.
            if (this.m_analysisCriteriaScreenHelper != null && this.m_analysisCriteriaScreenHelper.AnalysisCriteria != null && this.m_analysisCriteriaScreenHelper.BaselineCorrectionDataPresenter != null)
            {
                foreach (var item in this.m_analysisCriteriaScreenHelper.BaselineCorrectionDataPresenter)
                {
                    item.StartCycle = item.AdaptiveStartCycle;
                    item.EndCycle = item.AdaptiveEndCycle;
                }
                this.m_analysisCriteriaScreenHelper.AnalysisCriteria.IsBaselineCorrectionDataChanged = false;
                this.m_analysisCriteriaScreenHelper.UpdateData();
                VerifyBaselineCorrectionEdited(PlateIndex);
            }
            IsThresholdFluorescenceBackgroundSelected = true;
            IsThresholdFluorescenceAmplificationSelected = !IsThresholdFluorescenceBackgroundSelected;
            SigmaMultiplier = 10.0;

            // Both cycles are cleared first, so the ordering check cannot move the new start of 5
            // against an old end value.
            ThresholdFluorescenceStartCycle = null;
            ThresholdFluorescenceEndCycle = null;
            ThresholdFluorescenceStartCycle = 5;
            ThresholdFluorescenceEndCycle = 9;

            RaiseThresholdFluorescenceValueChanges();

            // Setting the model's term fires TermSettings_PropertyChanged, which checks the Rn
            // item in the list and unchecks the rest.
            base.MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.FluorescenceTerm = AnalysisTerm.Rn;
        }

        /// <summary>
        /// Removes every model handler that the setup methods add, clears the term list and cleans
        /// up the cached helper. PostUpdateForNewMultiPlateRunScreenSetModel calls it before
        /// hooking again, and UnsubscribeEventHandlersEvent also triggers it. Removing a delegate
        /// that is not hooked has no effect in .NET, so repeated calls do not fail on that account.
        /// </summary>
        public void UnsubscribeEvents()
        {
            if (base.MultiPlateRunScreenSetModel != null && base.MultiPlateRunScreenSetModel.AnalysisModel != null && base.MultiPlateRunScreenSetModel.AnalysisModel.TermSettings != null)
                this.MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.PropertyChanged -= new PropertyChangedEventHandler(TermSettings_PropertyChanged);

            if (base.MultiPlateRunScreenSetModel != null && base.MultiPlateRunScreenSetModel.AnalysisModel != null && base.MultiPlateRunScreenSetModel.AnalysisModel.FilterModel != null)
                this.MultiPlateRunScreenSetModel.AnalysisModel.FilterModel.FilterChanged -= new EventHandler<FilterChangedEventArgs>(FilterModel_FilterChanged);
            
            if (base.PlateRunScreenSetModel != null && base.PlateRunScreenSetModel.PlateSetupScreenModel != null && base.PlateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection != null)
                base.PlateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection.SelectionChanged -= new EventHandler(ShallowPlateSelection_SelectionChanged);

            if (this.MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null && this.MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(Agilent.AriaMx.Model.Analysis.AnalysisResultType.ThresholdAnalysisResult))
                this.MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[Agilent.AriaMx.Model.Analysis.AnalysisResultType.ThresholdAnalysisResult].AnalysisResultChanged -= new EventHandler<AnalysisResultEventArgs>(AnalysisResult_Changed);
            
            if (FluorescenceTermDataCollection != null)
            {
                foreach (AnalysisTermData termData in FluorescenceTermDataCollection)
                {
                    termData.PropertyChanged -= new PropertyChangedEventHandler(AnalysisTermData_PropertyChanged);
                }

                FluorescenceTermDataCollection.Clear();
            }

            // The helper is cleared after cleanup, so the next VerifyBaselineCorrectionEdited
            // builds a new one.
            if (m_analysisCriteriaScreenHelper != null)
            {
                m_analysisCriteriaScreenHelper.CleanUp();
                m_analysisCriteriaScreenHelper = null;
            }
        }

        /// <summary>
        /// Raises the cycle range and both cycle values together, for cases where the fields or the
        /// thermal profile changed without going through the setters.
        /// </summary>
        private void RaiseThresholdFluorescenceValueChanges()
        {
            base.RaisePropertyChanged(() => this.MaxCycleValue);
            base.RaisePropertyChanged(() => this.MinCycleValue);
            base.RaisePropertyChanged(() => this.ThresholdFluorescenceStartCycle);
            base.RaisePropertyChanged(() => this.ThresholdFluorescenceEndCycle);
        }

        /// <summary>
        /// The plate's criteria check their filter sets against the plate protocol, and the
        /// crosstalk button state is then worked out again.
        /// </summary>
        private void CheckFilterSetInPlateSetup()
        {
            base.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.CheckFilterSetInPlateSetup(base.PlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol, true);
            CheckCrosstalkStatus();
        }

        /// <summary>
        /// Crosstalk is disabled when the focused plate has no crosstalk entries. It is also
        /// disabled when the plate has instrument data and the service's map marks this experiment
        /// as connected to an instrument. Otherwise it follows experiment mode.
        /// </summary>
        private void CheckCrosstalkStatus()
        {
            if (m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria.CrosstalkCorrectionData.CrosstalkCorrectionInfoDictionary.Count == 0)
            {
                IsCrosstalkEnabled = false;
            }
            else if (base.PlateRunScreenSetModel.PlateRunInstrumentData.HaveData)
            {
                if (m_experimentService.IsExperimentConnectedToInstument.ContainsKey(Key) && m_experimentService.IsExperimentConnectedToInstument[Key])
                {
                    IsCrosstalkEnabled = false;
                }
                else
                {
                    IsCrosstalkEnabled = IsExperimentConfigurationEnabled;
                }
            }
            else
            {
                IsCrosstalkEnabled = IsExperimentConfigurationEnabled;
            }
        }
        #region Handle Event
        /// <summary>
        /// Recomputes the baseline marker only when the helper's baseline data covers as many wells
        /// as the plate protocol. For example, data for 96 wells against a 384-well protocol is
        /// skipped.
        /// </summary>
        void ShallowPlateSelection_SelectionChanged(object sender, EventArgs e)
        {
            if(m_analysisCriteriaScreenHelper.AnalysisCriteria == null || m_analysisCriteriaScreenHelper.AnalysisCriteria.BaselineCorrectionData == null || 
                m_analysisCriteriaScreenHelper.AnalysisCriteria.BaselineCorrectionData.WellCount != base.PlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.WellCount)
            {
                return;
            }

            VerifyBaselineCorrectionEdited(this.PlateIndex);
        }
        /// <summary>
        /// After a new threshold result, the cycle range, the baseline marker and the crosstalk
        /// state are all refreshed.
        /// </summary>
        void AnalysisResult_Changed(object sender, AnalysisResultEventArgs e)
        {
            RaiseThresholdFluorescenceValueChanges();
            VerifyBaselineCorrectionEdited(this.PlateIndex);
            CheckCrosstalkStatus();
        }

        /// <summary>
        /// Reacts to property names ending in "FluorescenceTerm". The matching item is checked
        /// first and the others are then unchecked. Because m_selectedFluorescenceTerm already
        /// holds the new term, the item handler returns at once and the model is not set again.
        /// </summary>
        void TermSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.EndsWith("FluorescenceTerm"))
            {
                if (m_selectedFluorescenceTerm == base.MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.FluorescenceTerm)
                    return;

                m_selectedFluorescenceTerm = base.MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.FluorescenceTerm;
                var data = this.FluorescenceTermDataCollection.Where(d => d.AnalysisTerm == base.MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.FluorescenceTerm);
                if (data.Count() > 0)
                {
                    AnalysisTermData termData = data.ElementAt(0);
                    termData.IsChecked = true;
                    foreach (var item in this.FluorescenceTermDataCollection)
                    {
                        if (item == termData)
                            continue;
                        item.IsChecked = false;
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// Only an item that becomes checked triggers any action, and unchecking is ignored.
        /// </summary>
        void AnalysisTermData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsChecked")
            {
                // The item is looked up by its term instead of through sender, and the first item
                // with that term is used.
                var data = this.FluorescenceTermDataCollection.Where(d => d.AnalysisTerm == (sender as AnalysisTermData).AnalysisTerm);
                if (data.Count() > 0)
                {
                    AnalysisTermData termData = data.ElementAt(0);
                    if (termData.IsChecked)
                    {
                        if (termData.AnalysisTerm == m_selectedFluorescenceTerm)
                            return;

                        // If CheckForAlleleManualGenotypeCall returns false, processing stops
                        // before the audit entry and before the model update, so the model keeps
                        // its term.
                        if(!CheckForAlleleManualGenotypeCall(termData))
                            return;

                        if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null)
                        {
                            var propertyString = (m_selectedFluorescenceTerm).ToString();
                            var auditKeyString = (termData.AnalysisTerm).ToString();

                            // An audit entry is written only when both term names are also
                            // AuditProperty members, and they are parsed case-insensitively.
                            if (Enum.IsDefined(typeof(AuditProperty), propertyString) && Enum.IsDefined(typeof(AuditProperty), auditKeyString))
                            {
                                AuditProperty oldValue = (AuditProperty)Enum.Parse(typeof(AuditProperty), propertyString, true);
                                AuditProperty newValue = (AuditProperty)Enum.Parse(typeof(AuditProperty), auditKeyString, true);

                                AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.AnalysisSettings, AuditPropertyType.FluorescenceTerm, oldValue, newValue));
                            }
                        }
                        
                        // The field is set before the model, so TermSettings_PropertyChanged finds
                        // the term already current and returns without changing the list.
                        m_selectedFluorescenceTerm = termData.AnalysisTerm;
                        base.MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.FluorescenceTerm = termData.AnalysisTerm;
                    }
                }
            }
        }

        /// <summary>
        /// A filter change alters which wells pass the collection-view filter, so the baseline
        /// marker is computed again.
        /// </summary>
        void FilterModel_FilterChanged(object sender, FilterChangedEventArgs e)
        {
            VerifyBaselineCorrectionEdited(this.PlateIndex);
        }

        /// <summary>
        /// Writes the backing fields directly, bypassing the setters, so values read back from the
        /// criteria after applying are neither audited nor written to the plates again. Change
        /// notifications are raised afterwards. A start cycle of 5.4 that the criteria stored as 5
        /// now shows as 5.
        /// </summary>
        private void OnApplyAnalysisSettingComplete(string key)
        {
            m_thresholdFluorescenceStartCycle = base.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.BackgroundThresholdStartCycle;
            m_thresholdFluorescenceEndCycle = base.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.BackgroundThresholdEndCycle;
            m_sigmaMultiplier = base.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SigmaMultiplier;
            m_isUseSmoothing = base.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.UseSmoothing;
            m_useSmoothingOff = !m_isUseSmoothing;

            RaiseThresholdFluorescenceValueChanges();
            base.RaisePropertyChanged(() => this.SigmaMultiplier);
            base.RaisePropertyChanged(() => this.IsUseSmoothing);
            base.RaisePropertyChanged(() => this.UseSmoothingOff);
        }

        #endregion

        #endregion
    }
}
