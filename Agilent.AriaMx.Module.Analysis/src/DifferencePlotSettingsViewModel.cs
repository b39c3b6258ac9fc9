/*
 * Backs the settings panel of the melt difference plot. The user picks a fluorescence term (R or
 * Rn) and a control target, which is a well type, then a replicate or well ID, then a dye target;
 * each list is filtered by the plate's well selection and by the analysis filter model. Choices
 * cascade in that order: a well type rebuilds the ID list and an ID rebuilds the target list. Each
 * choice is written to the active plate's AnalysisCriteria and announced through
 * MeltCurveSettingsChangedEvent, keyed by Key and PlateIndex. Initialize hooks the model events
 * that trigger a rebuild, and UnsubscribeEvents detaches them before the next model arrives; audit
 * entries are suppressed while Initialize runs.
 */
namespace Agilent.AriaMx.Module.Analysis
{
    #region Using Directives
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows.Data;
    using System.Windows.Input;

    using Agilent.AriaMx.Configuration;

    using InfrastructureEvents = Agilent.AriaMx.Infrastructure.Events;

    using Agilent.AriaMx.Infrastructure;
    using Agilent.AriaMx.Infrastructure.AuditTrailServices;
    using Agilent.AriaMx.Infrastructure.ReportServices;
    using Agilent.AriaMx.Localization;
    using Agilent.AriaMx.Math;
    using Agilent.AriaMx.Model.Analysis;
    using Agilent.AriaMx.Model.Analysis.Results;
    using Agilent.AriaMx.Model.Analysis.Results.Model;
    using Agilent.AriaMx.ModelNew;
    using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
    using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
    using Agilent.AriaMx.ModelNew.Generic.Plate;
    using Agilent.AriaMx.ModelNew.PlateRun;
    using Agilent.AriaMx.ModelNew.PlateSetup;
    using Agilent.AriaMx.Module.Analysis.Events;

    using Microsoft.Practices.Prism.Events;

    #endregion

    /// <summary>
    /// MEF creates a separate instance for every import, so each plot panel identified by Key keeps
    /// its own selections, tokens and model handlers.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DifferencePlotSettingsViewModel : MultiExperimentsPlotsControlViewModel
    {
        #region private fields

        /// <summary>
        /// Mirror of the term the user chose. Handlers write this field directly when the change
        /// comes from the term settings, so the setter's write-back and publish are skipped.
        /// </summary>
        AnalysisTerm m_selectedFluorescenceTerm;
        /// <summary>
        /// Shared term settings of the analysis model. Its DissociationTerm is kept in step with
        /// SelectedFluorescenceTerm in both directions.
        /// </summary>
        AnalysisTermSettings m_termSettings;
        FilterModel m_filterModel;

        /// <summary>
        /// Display prefix for replicate entries: the localized word plus one trailing space,
        /// computed once when the type is first used. ResetData and InitializeReplicateWellId add
        /// it; FilterReplicateWellData, InitializeTargets and GetValidReplicateWellID strip it
        /// again.
        /// </summary>
        private static string REPLICATE_CONSTANT = string.Format("{0} ", LocalizationManager.GetLocalizedString("Replicate"));
        /// <summary>
        /// Display prefix for single-well entries, built the same way. An entry for well A1 reads
        /// as this prefix followed by A1.
        /// </summary>
        private static string WELLID_CONSTANT = string.Format("{0} ", LocalizationManager.GetLocalizedString("Well"));

        private ObservableCollection<AnalysisTermData> m_fluorescenceTermDataCollection;
        /// <summary>
        /// Backing view for ControlTargetWellIDs. InitializeReplicateWellId replaces it on every
        /// rebuild.
        /// </summary>
        private ICollectionView m_cotrolTargetWellID;
        private ICollectionView m_controlTargetTargets;
        private ICollectionView m_controlTargetWellType;

        private string m_selectedControlTargetWellType;
        private string m_selectedControlTargetWellID;
        private string m_selectedControlTargetTarget;

        /// <summary>
        /// True only while AnalysisMode is Experiment; AnalysisModeChanged sets it.
        /// </summary>
        private bool m_isExperimentConfigurationEnabled = false;
        private bool m_isRunStateHRMMelt;

        /// <summary>
        /// Set for the length of Initialize so that the selections it restores are not written to
        /// the audit trail.
        /// </summary>
        private bool m_ignoreAuditTrail = false;

        private string m_controlTargetReplicateWellIDTitle;

        /// <summary>
        /// Created lazily by UpdateControlTargetElemet. Its completion handler rebuilds the
        /// control-target lists; UnsubscribeEvents detaches that handler and drops the worker.
        /// </summary>
        private BackgroundWorker m_updateControlTargetWorker = null;
        /// <summary>
        /// Non-null once Initialize has found a difference-plot result. The run-status handler uses
        /// it to choose between a full Initialize and a run-state refresh.
        /// </summary>
        private DifferencePlotsResult m_differencePlotsAnalysisResult = null;

        private bool m_isMoreSettingDiff = false;

        #endregion

        #region events tokens

        /// <summary>
        /// Prism subscription tokens, kept so UnsubscribeEventAggregatorEvents can remove each
        /// subscription and null it.
        /// </summary>
        private SubscriptionToken m_unsubscribeEventHandlersToken = null;
        private SubscriptionToken m_toggleSelectedExperimentModeEventToken = null;
        private SubscriptionToken m_activePlotsChangedToken = null;
        private SubscriptionToken m_importInstrumentDataCompletedEventToken = null;
        private SubscriptionToken m_experimentRunStatusChangedToken = null;
        private SubscriptionToken m_HRMCalibrationDataChangedToken = null;
        private SubscriptionToken m_getMRUHCPFileListToken = null;

        #endregion

        [ImportingConstructor]
        public DifferencePlotSettingsViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {
            // The panel starts enabled. Nothing else in this class changes Enabled or IsLocked.
            Enabled = true;
        }

        #region public members

        public bool IsExperimentConfigurationEnabled
        {
            get { return m_isExperimentConfigurationEnabled; }

            set
            {
                if (m_isExperimentConfigurationEnabled == value)
                {
                    return;
                }

                m_isExperimentConfigurationEnabled = value;
                RaisePropertyChanged(() => IsExperimentConfigurationEnabled);
            }
        }

        public MeltCurveAnalysisSettingData MeltCurveSettingData { get; set; }

        public ICommand IsLessModeCommand { get; private set; }

        public ICommand ResetCommand { get; private set; }

        /// <summary>
        /// Whether the extended difference settings are shown. The value is mirrored into
        /// MeltCurveSettingData, so that object must be set before this property changes value.
        /// </summary>
        public bool IsMoreSettingDiff
        {
            get
            {
                return m_isMoreSettingDiff;
            }
            set
            {
                if (m_isMoreSettingDiff == value)
                    return;
                m_isMoreSettingDiff = value;
                MeltCurveSettingData.IsMoreSettingDiff = m_isMoreSettingDiff;
                RaisePropertyChanged(() => IsMoreSettingDiff);
            }
        }

        public ObservableCollection<AnalysisTermData> FluorescenceTermDataCollection
        {
            get
            {
                return m_fluorescenceTermDataCollection;
            }

            set
            {
                if (m_fluorescenceTermDataCollection == value)
                {
                    return;
                }

                m_fluorescenceTermDataCollection = value;
                RaisePropertyChanged(() => FluorescenceTermDataCollection);
            }
        }

        public AnalysisTerm SelectedFluorescenceTerm
        {
            get
            {
                return m_selectedFluorescenceTerm;
            }

            set
            {
                // Only a real change syncs and publishes. Re-entrant calls that pass the same term
                // stop here.
                if (m_selectedFluorescenceTerm != value)
                {
                    m_selectedFluorescenceTerm = value;

                    //Sync the dissociationTerm
                    if (m_termSettings != null && m_termSettings.DissociationTerm != value)
                    {
                        // Writing DissociationTerm raises TermSettings_PropertyChanged. That
                        // handler then finds both terms equal and returns, so the two sides do not
                        // loop.
                        m_termSettings.DissociationTerm = value; //No conversion is needed now as both AnalysisTerm and FluorescenceTerm are same enum
                    }

                    RaisePropertyChanged(() => SelectedFluorescenceTerm);
                    // Listeners receive the term change together with the current PlateIndex.
                    PublishMeletCurveSettingEvent(MeltCurveSettingsProperty.FluorescenceTerm);
                }
            }
        }

        public ICollectionView ControlTargetWellTypes
        {
            get
            {
                return m_controlTargetWellType;
            }

            set
            {
                if (m_controlTargetWellType == value)
                {
                    return;
                }

                m_controlTargetWellType = value;
                RaisePropertyChanged(() => ControlTargetWellTypes);
            }
        }

        public ICollectionView ControlTargetWellIDs
        {
            get
            {
                return m_cotrolTargetWellID;
            }

            set
            {
                if (m_cotrolTargetWellID == value)
                {
                    return;
                }

                m_cotrolTargetWellID = value;
                RaisePropertyChanged(() => ControlTargetWellIDs);
            }
        }

        public ICollectionView ControlTargetTargets
        {
            get
            {
                return m_controlTargetTargets;
            }

            set
            {
                if (m_controlTargetTargets == value)
                {
                    return;
                }

                m_controlTargetTargets = value;
                RaisePropertyChanged(() => ControlTargetTargets);
            }
        }

        public string SelectedControlTargetWellType
        {
            get
            {
                return m_selectedControlTargetWellType;
            }

            set
            {
                if (m_selectedControlTargetWellType == value)
                {
                    return;
                }

                // An audit entry needs compliance mode, an audit service and both old and new
                // values non-null, and Initialize must not be running. The first assignment from
                // null is therefore never audited.
                if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null && SelectedControlTargetWellType != null && value != null && m_ignoreAuditTrail == false)
                {
                    AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.DifferenceCurvePlot, AuditPropertyType.ControltargetWellType, m_selectedControlTargetWellType.ToString(), value.ToString()));
                }

                m_selectedControlTargetWellType = value;
                RaisePropertyChanged(() => SelectedControlTargetWellType);

                //Update the wellId list
                InitializeReplicateWellId(m_selectedControlTargetWellType, SelectedControlTargetWellID);

                // The well type is stored only when PlateIndex points at an existing plate.
                if (m_multiPlateRunScreenSetModel.PlateCount > PlateIndex)
                {
                    m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria.WellType = value;
                }
            }
        }

        public string SelectedControlTargetWellID
        {
            get
            {
                return m_selectedControlTargetWellID;
            }

            set
            {
                if (m_selectedControlTargetWellID == value)
                {
                    return;
                }

                if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null && SelectedControlTargetWellID != null && value != null && m_ignoreAuditTrail == false)
                {
                    AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.DifferenceCurvePlot, AuditPropertyType.ControltargetWellId, m_selectedControlTargetWellID.ToString(), value.ToString()));
                }

                m_selectedControlTargetWellID = value;
                RaisePropertyChanged(() => SelectedControlTargetWellID);
                // A new replicate or well ID changes which dyes exist, so the target list is
                // rebuilt, keeping the current target if it is still listed.
                InitializeTargets(SelectedControlTargetTarget);

                if (m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.PlateCount > 0 && m_multiPlateRunScreenSetModel.PlateCount > PlateIndex)
                {
                    // The criteria store the raw ID without its display prefix.
                    m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria.ReplicateWellID = GetValidReplicateWellID(m_selectedControlTargetWellID);
                }

                // The same Targets property is published for ID and target changes, since either
                // changes the control target curve.
                PublishMeletCurveSettingEvent(MeltCurveSettingsProperty.Targets);
            }
        }

        public string SelectedControlTargetTarget
        {
            get
            {
                return m_selectedControlTargetTarget;
            }

            set
            {
                if (m_selectedControlTargetTarget == value)
                {
                    return;
                }

                if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null && SelectedControlTargetTarget != null && value != null && m_ignoreAuditTrail == false)
                {
                    AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.DifferenceCurvePlot, AuditPropertyType.Controltarget, m_selectedControlTargetTarget.ToString(), value.ToString()));
                }

                m_selectedControlTargetTarget = value;
                RaisePropertyChanged(() => SelectedControlTargetTarget);

                if (m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.PlateCount > 0 && m_multiPlateRunScreenSetModel.PlateCount > PlateIndex)
                {
                    m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria.Target = value;
                }

                PublishMeletCurveSettingEvent(MeltCurveSettingsProperty.Targets);
            }
        }

        public string ControlTargetReplicateWellIDTitle
        {
            get
            {
                return m_controlTargetReplicateWellIDTitle;
            }

            set
            {
                if (m_controlTargetReplicateWellIDTitle == value)
                {
                    return;
                }

                m_controlTargetReplicateWellIDTitle = value;
                RaisePropertyChanged(() => ControlTargetReplicateWellIDTitle);
            }
        }

        public bool IsRunStateHRMMelt
        {
            get
            {
                return m_isRunStateHRMMelt;
            }

            set
            {
                if (m_isRunStateHRMMelt == value)
                {
                    return;
                }

                m_isRunStateHRMMelt = value;
                RaisePropertyChanged(() => IsRunStateHRMMelt);
                // IsEnableDifferentPlot depends on this flag, so bindings to it are refreshed too.
                RaisePropertyChanged(() => IsEnableDifferentPlot);
            }
        }

        /// <summary>
        /// True when the original protocol is HRM or HRMCall and plate 0's thermal profile has an
        /// HRM segment. At least one plate must exist.
        /// </summary>
        public bool IsHRMMelt
        {
            get
            {
                ProtocolType protocolType = m_plateRunScreenSetModel.OriginalProtocolType;
                return ((protocolType == ProtocolType.HRM || protocolType == ProtocolType.HRMCall) && m_multiPlateRunScreenSetModel[0].ThermalProfileSetupScreenModel.HasHRMSegmentInThermalProfile());
            }
        }

        /// <summary>
        /// The plot is disabled for MEA experiments, for non-HRM runs, when the HRM feature is off,
        /// or when plate 0 or its calibration data is missing. Otherwise it is enabled only when
        /// IsRunStateHRMMelt is false and the calibration holds at least one temperature offset.
        /// </summary>
        public bool IsEnableDifferentPlot
        {
            get
            {
                //MEA does not support Difference Plots
                if (m_experimentService.IsSelectedExperimentSupportMEA ||
                    !IsHRMMelt || 
                    !ApplicationConfigurations.EnableHRMFeature || 
                    m_multiPlateRunScreenSetModel[0] == null || 
                    m_multiPlateRunScreenSetModel[0].AnalysisScreenModel.HRMCalibrationData == null)
                {
                    return false;
                }

                return (!IsRunStateHRMMelt && m_multiPlateRunScreenSetModel[0].AnalysisScreenModel.HRMCalibrationData.TemperatureOffsetList.Count() > 0);
            }
        }

        public bool Enabled { get; set; }

        public bool IsLocked { get; set; }


        #endregion

        #region override methods

        protected override void InitializeCommands()
        {
            // The command parameter is compared as text in LessMode.
            IsLessModeCommand = new RelayCommand(n => LessMode(n.ToString()));
            // Reset carries no value of its own; it only publishes ResetMinPeak so the plot side
            // can restore its minimum peak setting.
            ResetCommand = new RelayCommand(n => PublishMeletCurveSettingEvent(MeltCurveSettingsProperty.ResetMinPeak));
        }

        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();

            // The payload is (plate index, plot type). Only events for this Key and plot type, in
            // multi-experiment mode, switch the active plate, and only to an index below
            // PlateCount. The stored criteria of that plate are then reloaded and the lists
            // rebuilt.
            m_activePlotsChangedToken = m_eventAggregator.GetEvent<ActivePlotsChangedEvent>().Subscribe
            (
                n =>
                {
                    if (n.Value.Item2 == PlotType)
                    {
                        if (m_multiPlateRunScreenSetModel.PlateCount > n.Value.Item1)
                        {
                            PlateIndex = n.Value.Item1;
                            ResetData();
                            InitializeControlTarget();
                        }
                    }
                },
                ThreadOption.UIThread,
                true,
                n => n.Key == this.Key && IsMultipleExperimentsType
            );

            // Fires the private UnsubscribeEvents, which detaches model handlers. The aggregator
            // tokens themselves are released in UnsubscribeEventAggregatorEvents.
            m_unsubscribeEventHandlersToken = m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Subscribe
            (n => UnsubscribeEvents(), ThreadOption.PublisherThread, true, n => n == this.Key);

            // MEA options are shown when the experiment mode value is false and hidden when it is
            // true.
            m_toggleSelectedExperimentModeEventToken = m_eventAggregator.GetEvent<InfrastructureEvents.ToggleSelectedExperimentModeEvent>().Subscribe
            (
                n => ShowMEAOptions = !n.Value,
                ThreadOption.UIThread,
                true,
                n => n.Key == this.Key
            );

            // The filter passes only completed loads (Value true); the term list is then rebuilt
            // from the current DissociationTerm.
            m_importInstrumentDataCompletedEventToken = m_eventAggregator.GetEvent<LoadInstrumentDataCompletedEvent>().Subscribe
            (
                n =>
                {
                    InitializeFluorescenceTerm();
                },
                ThreadOption.UIThread,
                true,
                n => n.Key == this.Key && n.Value
            );

            // Handled only for HRM melt runs that already have a melt curve result. The first such
            // event runs the full Initialize; later events only refresh the run-state flag.
            m_experimentRunStatusChangedToken = m_eventAggregator.GetEvent<ExperimentRunStatusChangedEvent>().Subscribe
            (
                n =>
                {
                    if (base.MultiPlateRunScreenSetModel == null || base.MultiPlateRunScreenSetModel.AnalysisModel == null ||
                        base.MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis == null || !base.MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.MeltCurveAnalysisResult))
                    {
                        return;
                    }
                    if (m_differencePlotsAnalysisResult == null)
                    {
                        Initialize();
                    }
                    else
                    {
                        SetIsRunStateMeltSegment();
                    }
                },
                ThreadOption.UIThread,
                true,
                n => n.Key == this.Key && IsHRMMelt
            );

            m_HRMCalibrationDataChangedToken = m_eventAggregator.GetEvent<HRMCalibrationDataChangedEvent>().Subscribe(n =>
            {
                // Only a null or empty payload refreshes the run state.
                if (string.IsNullOrEmpty(n.Value))
                    SetIsRunStateMeltSegment();
            }, ThreadOption.UIThread, true, n => n.Key == this.Key);

            m_getMRUHCPFileListToken = m_eventAggregator.GetEvent<GetMostRecentUsedHCPFileListEvent>().Subscribe(n =>
            {
                SetIsRunStateMeltSegment();

            }, ThreadOption.UIThread, true, n => n == this.Key);
        }

        /// <summary>
        /// Unsubscribe EventAggregator Handlers for current ViewModel
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            // Every subscription above keeps its subscriber alive (keepSubscriberReferenceAlive is
            // true), so each token must be removed here or this instance stays referenced by the
            // aggregator.
            base.UnsubscribeEventAggregatorEvents();
            if (m_eventAggregator != null)
            {
                if (m_activePlotsChangedToken != null)
                {
                    m_eventAggregator.GetEvent<ActivePlotsChangedEvent>().Unsubscribe(m_activePlotsChangedToken);
                    m_activePlotsChangedToken = null;
                }

                if (m_unsubscribeEventHandlersToken != null)
                {
                    m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Unsubscribe(m_unsubscribeEventHandlersToken);
                    m_unsubscribeEventHandlersToken = null;
                }

                if (m_toggleSelectedExperimentModeEventToken != null)
                {
                    m_eventAggregator.GetEvent<InfrastructureEvents.ToggleSelectedExperimentModeEvent>().Unsubscribe(m_toggleSelectedExperimentModeEventToken);
                    m_toggleSelectedExperimentModeEventToken = null;
                }

                if (this.m_importInstrumentDataCompletedEventToken != null)
                {
                    m_eventAggregator.GetEvent<LoadInstrumentDataCompletedEvent>().Unsubscribe(this.m_importInstrumentDataCompletedEventToken);
                    this.m_importInstrumentDataCompletedEventToken = null;
                }

                if (this.m_experimentRunStatusChangedToken != null)
                {
                    m_eventAggregator.GetEvent<ExperimentRunStatusChangedEvent>().Unsubscribe(this.m_experimentRunStatusChangedToken);
                    this.m_experimentRunStatusChangedToken = null;
                }

                if (this.m_HRMCalibrationDataChangedToken != null)
                {
                    m_eventAggregator.GetEvent<HRMCalibrationDataChangedEvent>().Unsubscribe(this.m_HRMCalibrationDataChangedToken);
                    this.m_HRMCalibrationDataChangedToken = null;
                }

                if(this.m_getMRUHCPFileListToken != null)
                {
                    m_eventAggregator.GetEvent<GetMostRecentUsedHCPFileListEvent>().Unsubscribe(this.m_getMRUHCPFileListToken);
                    this.m_getMRUHCPFileListToken = null;
                }
            }
        }

        protected override void AnalysisModeChanged(bool publishAnalysisModeChangedEvent)
        {
            // Mode changes of this panel always concern the melt difference plot.
            Plots plot = Plots.Melt_DifferencePlots;
            IsExperimentConfigurationEnabled = AnalysisMode == AnalysisMode.Experiment;

            //publish error message to the chart
            m_eventAggregator.GetEvent<PlotErrorMessageDataChangedEvent>().Publish(new KeyValuePair<string, PlotsErrorMessageData>(this.Key, new PlotsErrorMessageData { PlotType = plot, HasError = false }));


            // Callers pass false when the change must not be echoed back to other listeners.
            if (publishAnalysisModeChangedEvent)
            {
                m_eventAggregator.GetEvent<AnalysisModeChangedEvent>().Publish(new KeyValuePair<string, Tuple<Plots, AnalysisMode>>(this.Key, Tuple.Create(plot, this.AnalysisMode)));
            }
        }

        protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
            // Detaches handlers from the previous model first, so reinitializing never doubles
            // them.
            this.UnsubscribeEvents();

            // MEA options make sense only when several plates are loaded in multi-experiment mode.
            ShowMEAOptions = (IsMultipleExperimentsType && m_multiPlateRunScreenSetModel.PlateCount > 1);

            if (this.IsMultipleExperimentsType && m_multiPlateRunScreenSetModel.PlateCount > 0)
            {
                // Scans from the last plate down and takes the first plate that is not filtered
                // out; with plates 0..2 and plate 2 filtered, PlateIndex becomes 1. If every plate
                // is filtered, PlateIndex keeps its previous value.
                for (int plateIndex = m_multiPlateRunScreenSetModel.PlateCount - 1; plateIndex >= 0; plateIndex--)
                {
                    if (m_multiPlateRunScreenSetModel.IsPlateFiltered(plateIndex))
                        continue;
                    PlateIndex = plateIndex;
                    break;
                }
            }
            else
            {
                PlateIndex = 0;
            }

            AnalysisScreenModel analysisModel = base.MultiPlateRunScreenSetModel.AnalysisModel;
            // Without melt curve results there is nothing to configure; the run-status handler
            // calls Initialize once results appear.
            if (analysisModel.PlateAnalysis == null || !analysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.MeltCurveAnalysisResult))
            {
                return;
            }

            this.Initialize();
        }

        private void Initialize()
        {
            m_ignoreAuditTrail = true;

            // Loads the active plate's stored well type, ID and target into the backing fields
            // without cascading, so InitializeControlTarget can try to keep them.
            ResetData();

            AnalysisScreenModel analysisModel = base.MultiPlateRunScreenSetModel.AnalysisModel;

            m_termSettings = base.MultiPlateRunScreenSetModel.AnalysisModel.TermSettings;

            m_filterModel = base.MultiPlateRunScreenSetModel.AnalysisModel.FilterModel;
            // Filter changes alter which well types, IDs and dyes are visible, so they rebuild the
            // control-target lists.
            m_filterModel.FilterChanged += new EventHandler<FilterChangedEventArgs>(this.FilterModel_OnFilterChange);

            if (analysisModel.PlateAnalysis != null && analysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.DifferencePlotsResult))
            {
                m_differencePlotsAnalysisResult = (DifferencePlotsResult)analysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.DifferencePlotsResult];
            }

            // UnsubscribeEvents nulls MeltCurveSettingData, so a fresh instance is built after
            // each model change; UpdateAnalysisSettingsData then builds the control-target lists.
            if (this.MultiPlateRunScreenSetModel != null && this.MultiPlateRunScreenSetModel.AnalysisModel != null && this.MultiPlateRunScreenSetModel.AnalysisModel.ScreenSettings != null && this.MeltCurveSettingData == null)
            {
                this.UpdateAnalysisSettingsData(new MeltCurveAnalysisSettingData(this.MultiPlateRunScreenSetModel.AnalysisModel.ScreenSettings));
            }

            // Edits to any plate's protocol or well selection trigger a background-worker rebuild
            // of the lists.
            foreach(SinglePlateRunScreenSetModel runPlate in this.MultiPlateRunScreenSetModel)
            {
                runPlate.PlateSetupScreenModel.PlateProtocol.ElementCollectionChanged += this.PlateProtocol_ElementCollectionChanged;
                runPlate.PlateSetupScreenModel.ShallowPlateSelection.SelectionChanged += this.ShallowPlateSelection_SelectionChanged;
            }

            this.IsMoreSettingDiff = MeltCurveSettingData.IsMoreSettingDiff;
            // The term list reads m_termSettings, so it is built only after that field is set.
            this.InitializeFluorescenceTerm();

            if (m_termSettings != null)
            {
                m_termSettings.PropertyChanged += TermSettings_PropertyChanged;
            }

            if (this.PlateRunScreenSetModel != null && this.PlateRunScreenSetModel.AnalysisScreenModel != null && this.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria != null)
            {
                // Switching replicate use changes whether IDs are listed by replicate or by well.
                this.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.ReplicateUsageChanged += this.AnalysisCriteria_ReplicateUsageChanged;
            }

            m_ignoreAuditTrail = false;

            // The run-state check reads plate 0 of this model.
            if (this.m_multiPlateRunScreenSetModel == null)
            {
                return;
            }

            this.SetIsRunStateMeltSegment();
        }

        protected override void RefreshAfterConvertExperiment()
        {
            // A converted experiment is handled exactly like a newly assigned plate set model.
            PostUpdateForNewMultiPlateRunScreenSetModel();
        }

        public void SetIsRunStateMeltSegment()
        {
            // With no plates, the flags stay as they are.
            if (this.m_multiPlateRunScreenSetModel.PlateCount == 0)
                return;
            if (m_multiPlateRunScreenSetModel[0].ThermalProfileSetupScreenModel.HasHRMSegmentInThermalProfile())
            {
                // IsRunStateHRMMelt is set only when plate 0 has an HRM segment, and is true while
                // that plate is NotRunning. Without such a segment the previous value stays.
                this.IsRunStateHRMMelt = m_multiPlateRunScreenSetModel[0].CurrentPlateRunState == PlateRunState.NotRunning;
            }
            // Raised unconditionally, because calibration data or the MEA state may have changed
            // even when the run-state flag did not.
            this.RaisePropertyChanged(() => IsEnableDifferentPlot);
        }

        #endregion

        #region methods

        private void ResetData()
        {
            // Fields are written directly, which bypasses the setters' audit, cascade and
            // write-back; only change notifications are raised afterwards.
            m_selectedControlTargetWellType = m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria.WellType;
            m_selectedControlTargetTarget = m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria.Target;
            string replicateWellId = m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria.ReplicateWellID;

            if (!string.IsNullOrEmpty(replicateWellId))
            {
                //If replicateWellId has digit as first character, ReplicateConstant is added to ControlTargetWellId which may be assigned in binding and vice versa.
                if (Regex.Match(replicateWellId, @"^\d+").Success)
                {
                    this.m_selectedControlTargetWellID = REPLICATE_CONSTANT + replicateWellId;
                }
                else
                {
                    this.m_selectedControlTargetWellID = WELLID_CONSTANT + replicateWellId;
                }
            }

            RaisePropertyChanged(() => SelectedControlTargetWellType);
            RaisePropertyChanged(() => SelectedControlTargetWellID);
            RaisePropertyChanged(() => SelectedControlTargetTarget);
        }

        private void UnsubscribeEvents()
        {
            // Handlers are removed before the items are cleared, so discarded term items cannot
            // call back into this instance.
            if (FluorescenceTermDataCollection != null)
            {
                foreach (AnalysisTermData fluorescenceTermData in FluorescenceTermDataCollection)
                {
                    fluorescenceTermData.PropertyChanged -= new PropertyChangedEventHandler(AnalysisTermData_PropertyChanged);
                }

                FluorescenceTermDataCollection.Clear();
            }

            if (ControlTargetTargets != null)
            {
                // Sort descriptions are cleared on the existing views, which CollectionViewSource
                // may hand out again for the same list.
                ControlTargetTargets.SortDescriptions.Clear();
            }
            if (ControlTargetWellIDs != null)
            {
                ControlTargetWellIDs.SortDescriptions.Clear();
            }
            if (ControlTargetWellTypes != null)
            {
                ControlTargetWellTypes.SortDescriptions.Clear();
            }
            if (m_filterModel != null)
            {
                m_filterModel.FilterChanged -= new EventHandler<FilterChangedEventArgs>(this.FilterModel_OnFilterChange);
            }
            if (m_termSettings != null)
            {
                m_termSettings.PropertyChanged -= TermSettings_PropertyChanged;
            }
            if (this.PlateRunScreenSetModel != null && this.PlateRunScreenSetModel.AnalysisScreenModel != null && this.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria != null)
            {
                this.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.ReplicateUsageChanged -= this.AnalysisCriteria_ReplicateUsageChanged;
            }

            if (this.MeltCurveSettingData != null)
            {
                // Dropping the settings data makes the next Initialize build a new one from the
                // current screen settings.
                this.MeltCurveSettingData = null;
            }

            if (this.MultiPlateRunScreenSetModel != null)
            {
                foreach (SinglePlateRunScreenSetModel runPlate in this.MultiPlateRunScreenSetModel)
                {
                    runPlate.PlateSetupScreenModel.PlateProtocol.ElementCollectionChanged -= this.PlateProtocol_ElementCollectionChanged;
                    runPlate.PlateSetupScreenModel.ShallowPlateSelection.SelectionChanged -= this.ShallowPlateSelection_SelectionChanged;
                }
            }

            // Only the completion handler is detached; a run already in progress finishes without
            // rebuilding the lists.
            if (m_updateControlTargetWorker != null)
            {
                m_updateControlTargetWorker.RunWorkerCompleted -= UpdateControlTargetWorker_RunWorkerCompleted;
                m_updateControlTargetWorker = null;
            }
        }

        private void InitializeFluorescenceTerm()
        {
            if (this.FluorescenceTermDataCollection != null)
            {
                foreach (AnalysisTermData fluorescenceTermData in FluorescenceTermDataCollection)
                {
                    fluorescenceTermData.PropertyChanged -= new PropertyChangedEventHandler(this.AnalysisTermData_PropertyChanged);
                }
                this.FluorescenceTermDataCollection.Clear();
            }

            // A new collection instance is assigned, so bindings pick up the new list through the
            // setter's notification.
            this.FluorescenceTermDataCollection = new ObservableCollection<AnalysisTermData>();

            //Analysis Term Data
            {
                // Only R and Rn are offered; MinusR and MinusRn are shown as their plain
                // counterparts.
                AnalysisTermData analysisTermData = CreateAnalysisTermDataInstance(AnalysisTerm.R);
                m_fluorescenceTermDataCollection.Add(analysisTermData);

                analysisTermData = CreateAnalysisTermDataInstance(AnalysisTerm.Rn);
                m_fluorescenceTermDataCollection.Add(analysisTermData);
                RaisePropertyChanged(() => FluorescenceTermDataCollection);
            }
                        
        }

        private AnalysisTermData CreateAnalysisTermDataInstance(AnalysisTerm analysisTerm)
        {
            AnalysisTermData analysisTermData = new AnalysisTermData();
            analysisTermData.AnalysisTerm = analysisTerm;
            // The description comes from the shared TermsDescription table, which must hold an
            // entry for every term created here.
            analysisTermData.Description = AnalysisTermSettings.TermsDescription[analysisTermData.AnalysisTerm];
            // The item is checked when it equals DissociationTerm, or when DissociationTerm is
            // MinusR and the item is R, or MinusRn and the item is Rn. For example,
            // DissociationTerm MinusRn checks Rn and leaves R unchecked.
            analysisTermData.IsChecked = m_termSettings.DissociationTerm == analysisTermData.AnalysisTerm || //No converion for AnalysisTerm and FluorescenceTerm as they are same.
                (m_termSettings.DissociationTerm == AnalysisTerm.MinusR && analysisTermData.AnalysisTerm == AnalysisTerm.R) ||
                (m_termSettings.DissociationTerm == AnalysisTerm.MinusRn && analysisTermData.AnalysisTerm == AnalysisTerm.Rn);

            // The handler is attached after IsChecked is set, so building the item does not
            // trigger a term change.
            analysisTermData.PropertyChanged += AnalysisTermData_PropertyChanged;

            if (analysisTermData.IsChecked)
            {
                // The field is set directly so that building the list does not write back
                // DissociationTerm or publish a change.
                m_selectedFluorescenceTerm = analysisTermData.AnalysisTerm;
            }

            return analysisTermData;
        }

        private void UpdateAnalysisSettingsData(MeltCurveAnalysisSettingData data)
        {
            this.MeltCurveSettingData = data;
            // IsMoreSettingDiff writes into MeltCurveSettingData, so the data is assigned first.
            this.IsMoreSettingDiff = MeltCurveSettingData.IsMoreSettingDiff;

            this.InitializeControlTarget();
        }

        public void InitializeControlTarget()
        {
            // Without settings data or plates there is nothing to build, and the current lists are
            // left as they are.
            if (MeltCurveSettingData == null || this.MultiPlateRunScreenSetModel == null || this.MultiPlateRunScreenSetModel.PlateCount <= 0)
            {
                return;
            }

            // The current choices are kept so they can be restored if they are still valid in the
            // rebuilt lists.
            string lastSelectedWellType = this.SelectedControlTargetWellType;
            string lastSelectedWellID = this.SelectedControlTargetWellID;
            string lastSelectedTarget = this.SelectedControlTargetTarget;

            //set the active plate
            base.PlateRunScreenSetModel = m_multiPlateRunScreenSetModel[PlateIndex];

            HashSet<IWellType> wellTypes = this.PlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.GetUniqueWellTypes();

            // Abbreviations are made distinct because different well type objects can share one
            // abbreviation.
            List<string> wellTypesAbbrList = (from p in wellTypes
                                              select p.Abbreviation).Distinct().ToList();

            this.ControlTargetWellTypes = CollectionViewSource.GetDefaultView(wellTypesAbbrList);
            this.ControlTargetWellTypes.Filter = new Predicate<object>(FilterWellData);

            // When the previous type is no longer listed, or was empty, the first visible type is
            // chosen; otherwise the previous one is kept. Selecting a new type cascades to IDs and
            // targets through the setter.
            if (!this.ControlTargetWellTypes.IsEmpty)
            {
                if (!this.ControlTargetWellTypes.Contains(lastSelectedWellType))
                {
                    this.ControlTargetWellTypes.MoveCurrentToFirst();
                    this.SelectedControlTargetWellType = this.ControlTargetWellTypes.CurrentItem.ToString();
                }
                else if (string.IsNullOrEmpty(lastSelectedWellType))
                {
                    this.ControlTargetWellTypes.MoveCurrentToFirst();
                    this.SelectedControlTargetWellType = this.ControlTargetWellTypes.CurrentItem.ToString();
                }
                else
                {
                    this.SelectedControlTargetWellType = lastSelectedWellType;
                }
            }

            // The stored WellType may have just been updated by the setter above. The ID and
            // target lists are then rebuilt with the earlier choices as preferred values.
            this.InitializeReplicateWellId(this.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.WellType, lastSelectedWellID);
            this.InitializeTargets(lastSelectedTarget);
        }

        private bool FilterWellData(object item)
        {
            // A well type stays visible only if at least one well of that abbreviation is selected
            // in ShallowPlateSelection and, when the filter model has an entry for PlateIndex, the
            // type is not in that plate's WellTypeFilter list.
            if (this.MultiPlateRunScreenSetModel.PlateCount == 0)
                return false;
            FilterModel filterModel = this.MultiPlateRunScreenSetModel.AnalysisModel.FilterModel;
            string wellTypeName = item.ToString();

            var plateProtocol = this.PlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol;
            bool isChecked = false;
            for (var index = 0; index < plateProtocol.WellCount; index++)
            {
                if (plateProtocol[index].WellType != null && plateProtocol[index].WellType.Abbreviation.Equals(wellTypeName) && this.PlateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection[index])
                {
                    isChecked = true;
                    break;
                }
            }
            if (!isChecked)
                return false;

            if (filterModel.WellTypeFilter.Count > PlateIndex)
            {
                isChecked = !filterModel.WellTypeFilter[PlateIndex].Contains(wellTypeName);
            }

            return isChecked;
        }

        private void InitializeReplicateWellId(string wellTypeName, string lastSelectedWellID)
        {
            List<string> replicateWellId = new List<string>();
            PlateProtocolModel plateprotocol = (PlateProtocolModel)this.PlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol;
            // With replicates in use the list holds replicate numbers first, then wells not in any
            // replicate. Without replicates it holds every analysable well of the type.
            if (this.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.UseReplicates)
            {
                IntegerVector replicateIndexVector = plateprotocol.GetReplicateSetForAnalysis(wellTypeName);
                foreach (int replicateIndex in replicateIndexVector)
                {
                    replicateWellId.Add(REPLICATE_CONSTANT + replicateIndex);
                }

                IntegerVector wellIndexVector = plateprotocol.GetNonReplicateWellIDsForAnalysis(wellTypeName);
                foreach (int wellIndex in wellIndexVector)
                {
                    string wellID = plateprotocol.GetWellIdentifier(wellIndex);
                    replicateWellId.Add(WELLID_CONSTANT + wellID);
                }

                // The title matches the content: with no replicates it is WellId, with no single
                // wells it is Replicate, and with both it is ReplicateWellId.
                if (replicateIndexVector.Data.Count == 0)
                {
                    this.ControlTargetReplicateWellIDTitle = LocalizationManager.GetLocalizedString("WellId");
                }
                else if (wellIndexVector.Data.Count == 0)
                {
                    this.ControlTargetReplicateWellIDTitle = LocalizationManager.GetLocalizedString("Replicate");
                }
                else
                {
                    this.ControlTargetReplicateWellIDTitle = LocalizationManager.GetLocalizedString("ReplicateWellId");
                }
            }
            else
            {
                IntegerVector wellIndexVector = plateprotocol.GetWellIndexesForAnalysis(wellTypeName);
                foreach (int wellIndex in wellIndexVector)
                {
                    string wellID = plateprotocol.GetWellIdentifier(wellIndex);
                    replicateWellId.Add(WELLID_CONSTANT + wellID);
                }
                this.ControlTargetReplicateWellIDTitle = LocalizationManager.GetLocalizedString("WellId");
            }

            // Collection views must be created on the UI thread. From a worker thread the new view
            // is posted to the dispatcher, so the selection step below works on whichever view is
            // current at this point.
            if (System.Windows.Application.Current.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    this.ControlTargetWellIDs = CollectionViewSource.GetDefaultView(replicateWellId);
                    this.ControlTargetWellIDs.Filter = new Predicate<object>(FilterReplicateWellData);
                }));
            }
            else
            {
                this.ControlTargetWellIDs = CollectionViewSource.GetDefaultView(replicateWellId);
                this.ControlTargetWellIDs.Filter = new Predicate<object>(FilterReplicateWellData);
            }

            // The same keep-or-first rule as for well types applies. Assigning
            // SelectedControlTargetWellID cascades to the target list.
            if (this.ControlTargetWellIDs != null && !this.ControlTargetWellIDs.IsEmpty)
            {
                if (!this.ControlTargetWellIDs.Contains(lastSelectedWellID))
                {
                    this.ControlTargetWellIDs.MoveCurrentToFirst();
                    this.SelectedControlTargetWellID = this.ControlTargetWellIDs.CurrentItem.ToString();
                }
                else if (string.IsNullOrEmpty(lastSelectedWellID))
                {
                    this.ControlTargetWellIDs.MoveCurrentToFirst();
                    this.SelectedControlTargetWellID = this.ControlTargetWellIDs.CurrentItem.ToString();
                }
                else
                {
                    this.SelectedControlTargetWellID = lastSelectedWellID;
                }
            }
        }

        private bool FilterReplicateWellData(object item)
        {
            bool isChecked = false;

            try
            {
                // Both prefixes are stripped. A number such as "3" is treated as a replicate,
                // anything else such as "A1" as a well identifier.
                string replicateorwellId = item.ToString();
                replicateorwellId = replicateorwellId.Replace(REPLICATE_CONSTANT, string.Empty);
                replicateorwellId = replicateorwellId.Replace(WELLID_CONSTANT, string.Empty);

                int replicateId;
                // A replicate is visible if any selected well with that replicate index has a dye
                // that is not excluded in DyeFilter for PlateIndex.
                if (int.TryParse(replicateorwellId, out replicateId))
                {
                    var plateProtocol = this.PlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol;
                    for (var index = 0; index < plateProtocol.WellCount; index++)
                    {
                        if (plateProtocol[index].WellType != null && plateProtocol[index].ReplicateIndex == replicateId && this.PlateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection[index])
                        {
                            for (var opticalpathindex = 0; opticalpathindex < plateProtocol[index].OpticalPathList.ElementCount; opticalpathindex++)
                            {
                                IPlateProtocolOpticalPath plateProtocolOpticalPath = (plateProtocol[index])[opticalpathindex];
                                if (!string.IsNullOrEmpty(plateProtocolOpticalPath.AssignedDyeName) && this.MultiPlateRunScreenSetModel.AnalysisModel.FilterModel.DyeFilter.Count > 0 && this.MultiPlateRunScreenSetModel.AnalysisModel.FilterModel.DyeFilter.Count > PlateIndex && !this.MultiPlateRunScreenSetModel.AnalysisModel.FilterModel.DyeFilter[PlateIndex].Contains(plateProtocolOpticalPath.AssignedDyeName))
                                {
                                    isChecked = true;
                                    break;
                                }
                            }
                            if (isChecked)
                                break;
                        }
                    }
                }
                else
                {
                    // GetWellNumber returns -1 for an unknown identifier, which keeps the entry
                    // hidden.
                    int wellIndex = ((PlateProtocolModel)this.PlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol).GetWellNumber(replicateorwellId);
                    if (wellIndex != -1 && this.PlateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection[wellIndex])
                    {
                        var plateProtocol = this.PlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol;

                        for (var opticalpathindex = 0; opticalpathindex < plateProtocol[wellIndex].OpticalPathList.ElementCount; opticalpathindex++)
                        {
                            IPlateProtocolOpticalPath plateProtocolOpticalPath = (plateProtocol[wellIndex])[opticalpathindex];
                            if (!string.IsNullOrEmpty(plateProtocolOpticalPath.AssignedDyeName) && this.MultiPlateRunScreenSetModel.AnalysisModel.FilterModel.DyeFilter.Count > PlateIndex && !this.MultiPlateRunScreenSetModel.AnalysisModel.FilterModel.DyeFilter[PlateIndex].Contains(plateProtocolOpticalPath.AssignedDyeName))
                            {
                                isChecked = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return isChecked;
        }

        private void InitializeTargets(string lastSelectedTarget)
        {
            List<string> targetsList = new List<string>();

            // Targets can be listed only once both a well type and an ID are chosen; otherwise the
            // view is built over an empty list.
            if (!string.IsNullOrEmpty(this.SelectedControlTargetWellType) && !string.IsNullOrEmpty(this.SelectedControlTargetWellID))
            {
                string uniqueWellId = string.Empty;
                string wellTypeName = this.SelectedControlTargetWellType;

                // The replicate prefix is tested first; an ID with neither prefix yields an empty
                // ID for the dye lookup.
                if (this.SelectedControlTargetWellID.Contains(REPLICATE_CONSTANT))
                {
                    uniqueWellId = this.SelectedControlTargetWellID.Replace(REPLICATE_CONSTANT, string.Empty);
                }
                else if (this.SelectedControlTargetWellID.Contains(WELLID_CONSTANT))
                {
                    uniqueWellId = this.SelectedControlTargetWellID.Replace(WELLID_CONSTANT, string.Empty);
                }

                targetsList = this.PlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.GetUniqueAssignedDyeNamesForReplicateWellID(uniqueWellId, wellTypeName);
            }

            this.ControlTargetTargets = CollectionViewSource.GetDefaultView(targetsList);
            this.ControlTargetTargets.Filter = new Predicate<object>(FilterDyeData);

            // Keeps the previous target when it is still listed and non-empty, otherwise selects
            // the first visible dye.
            if (!this.ControlTargetTargets.IsEmpty)
            {
                if (!this.ControlTargetTargets.Contains(lastSelectedTarget))
                {
                    this.ControlTargetTargets.MoveCurrentToFirst();
                    this.SelectedControlTargetTarget = this.ControlTargetTargets.CurrentItem.ToString();
                }
                else if (string.IsNullOrEmpty(lastSelectedTarget))
                {
                    this.ControlTargetTargets.MoveCurrentToFirst();
                    this.SelectedControlTargetTarget = this.ControlTargetTargets.CurrentItem.ToString();
                }
                else
                {
                    this.SelectedControlTargetTarget = lastSelectedTarget;
                }
            }
        }

        private bool FilterDyeData(object dyeName)
        {
            // DyeFilter holds the excluded dye names per plate. With no entry for PlateIndex every
            // dye is hidden; otherwise a dye is shown unless it appears in that plate's list.
            if (this.MultiPlateRunScreenSetModel.AnalysisModel.FilterModel.DyeFilter.Count == 0 || this.MultiPlateRunScreenSetModel.AnalysisModel.FilterModel.DyeFilter.Count <= PlateIndex)
            {
                return false;
            }

            return !this.MultiPlateRunScreenSetModel.AnalysisModel.FilterModel.DyeFilter[PlateIndex].Contains(dyeName);
        }

        private void UpdateControlTargetElemet()
        {
            if (m_updateControlTargetWorker == null)
            {
                m_updateControlTargetWorker = new BackgroundWorker();
                m_updateControlTargetWorker.RunWorkerCompleted += UpdateControlTargetWorker_RunWorkerCompleted;
            }

            // While a run is pending, further requests are ignored, so a burst of plate edits
            // leads to a single rebuild on completion.
            if (!m_updateControlTargetWorker.IsBusy)
            {
                m_updateControlTargetWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Removes the display prefix by cutting up to and including the first space: for a
        /// replicate entry ending in " 3" this returns "3". Without a space IndexOf gives -1, the
        /// start becomes 0 and the whole string is kept. The round trip with ResetData holds only
        /// while the prefix word itself contains no space.
        /// </summary>
        private string GetValidReplicateWellID(string wellID)
        {
            if (wellID != null)
            {
                int firstSpace = wellID.IndexOf(" ") + 1;
                wellID = wellID.Substring(firstSpace, wellID.Length - firstSpace);
            }

            return wellID;
        }

        public void PublishMeletCurveSettingEvent(MeltCurveSettingsProperty property)
        {
            // Listeners receive this panel's Key together with the plate index and the property
            // that changed.
            if (this.m_eventAggregator != null)
            {
                this.m_eventAggregator.GetEvent<MeltCurveSettingsChangedEvent>().Publish(new KeyValuePair<string, Tuple<int, MeltCurveSettingsProperty>>(this.Key, Tuple.Create(this.PlateIndex, property)));
            }
        }

        public void LessMode(string n)
        {
            // The two command parameter values toggle the extended settings; any other value is
            // ignored.
            if (n == "VisibilityDiff")
            {
                IsMoreSettingDiff = true;
            }
            else if (n == "CollapsedDiff")
            {
                IsMoreSettingDiff = false;
            }
        }
        #endregion

        #region events handler

        private void UpdateControlTargetWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Rebuilds the lists after the worker finishes, picking up protocol, selection or
            // replicate changes.
            InitializeControlTarget();
        }

        private void TermSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // EndsWith also matches qualified property names that end with DissociationTerm.
            if (e.PropertyName.EndsWith("DissociationTerm"))
            {
                if (SelectedFluorescenceTerm == m_termSettings.DissociationTerm)
                {
                    return;
                }

                // MinusR and MinusRn stay in DissociationTerm but are shown as R and Rn. The field
                // is written rather than the property, so DissociationTerm is not overwritten and
                // nothing is published.
                if (m_termSettings.DissociationTerm == AnalysisTerm.MinusR)
                {
                    //DissociationTerm should not be forced to LowSignalSubtracted, as for RPCR 'dRFU vs Temp' should be supported
                    m_selectedFluorescenceTerm = AnalysisTerm.R;
                }
                else if (m_termSettings.DissociationTerm == AnalysisTerm.MinusRn)
                {
                    //DissociationTerm should not be forced to NormalizedFunction, as for RPCR 'dDRFU vs Temp' should be supported
                    m_selectedFluorescenceTerm = AnalysisTerm.Rn;
                }
                else
                {
                    m_selectedFluorescenceTerm = m_termSettings.DissociationTerm; //// all other analysisterms leads to Fluorescence terms, No need of conversion that was previously done
                }

                // Checks the matching item and unchecks the rest. The resulting IsChecked events
                // return early, because the checked item already equals m_selectedFluorescenceTerm
                // and unchecks are ignored.
                IEnumerable<AnalysisTermData> analysisResults = FluorescenceTermDataCollection.Where(d => d.AnalysisTerm == m_selectedFluorescenceTerm);
                if (analysisResults.Count() > 0)
                {
                    AnalysisTermData analysisTermData = analysisResults.ElementAt(0);
                    analysisTermData.IsChecked = true;

                    foreach (AnalysisTermData analysisTermDataItem in FluorescenceTermDataCollection)
                    {
                        if (analysisTermDataItem != analysisTermData)
                        {
                            analysisTermDataItem.IsChecked = false;
                        }
                    }
                }
            }
        }

        private void AnalysisTermData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only check changes matter, and of those only the item becoming checked; unchecking
            // never changes the term.
            if (e.PropertyName != "IsChecked")
            {
                return;
            }

            IEnumerable<AnalysisTermData> analysisResults = FluorescenceTermDataCollection.Where(d => d.AnalysisTerm == (sender as AnalysisTermData).AnalysisTerm);
            if (analysisResults.Count() > 0)
            {
                AnalysisTermData analysisTermData = analysisResults.ElementAt(0);

                if (analysisTermData.IsChecked)
                {
                    // Re-checking the current term, or the echo from TermSettings_PropertyChanged,
                    // stops here.
                    if (analysisTermData.AnalysisTerm == m_selectedFluorescenceTerm)
                    {
                        return;
                    }

                    // When this check refuses the change, the previous term stays selected.
                    if (!CheckForAlleleManualGenotypeCall(analysisTermData))
                    {
                        return;
                    }

                    if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null)
                    {
                        string prevVal = SelectedFluorescenceTerm.ToString();
                        string currVal = analysisTermData.AnalysisTerm.ToString();

                        // An audit entry is written only when both term names are also members of
                        // AuditProperty.
                        if (Enum.IsDefined(typeof(AuditProperty), prevVal) && Enum.IsDefined(typeof(AuditProperty), currVal))
                        {
                            AuditProperty oldAuditVal = (AuditProperty)Enum.Parse(typeof(AuditProperty), prevVal, true);
                            AuditProperty currAuditVal = (AuditProperty)Enum.Parse(typeof(AuditProperty), currVal, true);
                            AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.DifferenceCurvePlot, AuditPropertyType.FluorescenceTerm, oldAuditVal, currAuditVal));
                        }

                        SelectedFluorescenceTerm = analysisTermData.AnalysisTerm;

                    }

                    // The property setter syncs DissociationTerm and publishes the
                    // FluorescenceTerm change.
                    SelectedFluorescenceTerm = analysisTermData.AnalysisTerm;
                }
            }
        }

        private void FilterModel_OnFilterChange(object sender, FilterChangedEventArgs e)
        {
            // Visibility of well types, IDs and dyes depends on the filter, so the lists are
            // rebuilt right away on the raising thread.
            InitializeControlTarget();
        }

        private void PlateProtocol_ElementCollectionChanged(object sender, ItemEventArgs<IPlateProtocolWell> e)
        {
            ItemChangedEventArgs<IPlateProtocolWell> evnt = e as ItemChangedEventArgs<IPlateProtocolWell>;
            if (evnt != null)
            {
                // Only well type and replicate index changes, and dye assignments on an optical
                // path, affect the lists; other well edits are ignored.
                if (evnt.CauseEventArgs is WellTypeChangedEventArgs || evnt.CauseEventArgs is ReplicateIndexChangedEventArgs)
                {
                    UpdateControlTargetElemet();
                }
                else if (evnt.CauseEventArgs.GetType().Equals(typeof(ItemChangedEventArgs<IPlateProtocolOpticalPath>)))
                {
                    AssignedDyeNameChangedEventArgs assignedDyeNameChangedEventArgs = ((ItemChangedEventArgs<IPlateProtocolOpticalPath>)evnt.CauseEventArgs).CauseEventArgs as AssignedDyeNameChangedEventArgs;
                    if (assignedDyeNameChangedEventArgs != null)
                    {
                        UpdateControlTargetElemet();
                    }
                }
            }
        }

        private void ShallowPlateSelection_SelectionChanged(object sender, EventArgs e)
        {
            // A changed well selection alters which types, IDs and dyes pass the filters.
            UpdateControlTargetElemet();
        }

        private void AnalysisCriteria_ReplicateUsageChanged(object sender, EventArgs e)
        {
            // Replicate use switches the ID list between replicates and wells, so the lists are
            // rebuilt.
            UpdateControlTargetElemet();
        }
        #endregion
    }
}
