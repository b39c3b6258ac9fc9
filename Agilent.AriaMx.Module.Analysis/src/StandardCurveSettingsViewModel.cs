/*
 * Backs the standard-curve settings panel of the analysis screen. It edits the confidence level,
 * whether confidence intervals are shown and the selected threshold fluorescence term, and writes
 * each change to every plate's analysis criteria or to the shared term settings. Event-aggregator
 * messages are filtered by Key and tell other views to redraw. When a new multi-plate model
 * arrives, PreUpdateForNewMultiPlateRunScreenSetModel detaches handlers from the old model.
 * PostUpdateForNewMultiPlateRunScreenSetModel then picks a plate, rebuilds the term list and loads
 * the settings with audit logging suppressed. Compliance-mode audit entries record user edits.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.AuditTrailServices;
using Agilent.AriaMx.Infrastructure.Events;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Module.Analysis.Events;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Module.Analysis.Models;
using System;

// ReSharper disable ParameterHidesMember

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// NonShared creation gives each import its own instance, so the event filters on Key and the
    /// m_ignoreAuditTrail flag are per panel.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class StandardCurveSettingsViewModel : MultiExperimentsPlotsControlViewModel, IUnsubscribable
    {
        #region Constructors and Destructor

        /// <summary>
        /// Inclusive bounds for ConfidenceLevel. The setter drops values outside 90 to 99.5, and
        /// MinConfidenceLevel and MaxConfidenceLevel expose them for binding.
        /// </summary>
        public const double MIN_CONFIDENCE_LEVEL = 90;
        public const double MAX_CONFIDENCE_LEVEL = 99.5;
        [ImportingConstructor]
        public StandardCurveSettingsViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Supplied from outside. EnableConfidenceLevel calls it with a localized warning, and a
        /// Cancel or No result aborts the change. When it is null, no prompt is shown and Use
        /// Replicates is left unchanged.
        /// </summary>
        public Func<string, MessageBoxCustomResult> ShowMessageBoxFunction { get; set; }
        /// <summary>
        /// Created in PostUpdateForNewMultiPlateRunScreenSetModel from the analysis model's screen
        /// settings. It must be set before IsMoreSetting changes, because that setter writes
        /// through to it.
        /// </summary>
        public StandardCurveAnalysisSettingData StandardCurveSettingData { get; set; }

        /// <summary>
        /// Last term known to be selected. Both property-changed handlers compare against it and
        /// return early on a match, which stops them from re-triggering each other.
        /// </summary>
        private AnalysisTerm m_selectedFluorescenceTerm;
        /// <summary>
        /// Rebuilt by InitializeFluorescenceTerm, with one entry per threshold term and only the
        /// current ThresholdTerm checked.
        /// </summary>
        private ObservableCollection<AnalysisTermData> m_thresholdTermDataCollection;
        public ObservableCollection<AnalysisTermData> ThresholdTermDataCollection
        {
            get { return m_thresholdTermDataCollection; }
            set
            {
                if (m_thresholdTermDataCollection == value)
                    return;
                m_thresholdTermDataCollection = value;
                RaisePropertyChanged(() => ThresholdTermDataCollection);
            }
        }

        /// <summary>
        /// The parameter's string form decides the expanded state: "Visibility" gives true and
        /// anything else gives false.
        /// </summary>
        public ICommand MoreLessCommand { get; private set; }

        private bool m_isMoreSetting = false;
        public bool IsMoreSetting
        {
            get { return m_isMoreSetting; }
            set
            {
                if (m_isMoreSetting == value)
                    return;
                m_isMoreSetting = value;
                RaisePropertyChanged(() => IsMoreSetting);
                // The value is mirrored into StandardCurveSettingData so the expanded or collapsed
                // state persists with the screen settings. A null StandardCurveSettingData at this
                // point would throw.
                StandardCurveSettingData.IsMoreSetting = m_isMoreSetting;
            }
        }

        public double MinConfidenceLevel
        {
            get { return MIN_CONFIDENCE_LEVEL; }
        }

        public double MaxConfidenceLevel
        {
            get { return MAX_CONFIDENCE_LEVEL; }
        }
        private double m_confidenceLevel;
        /// <summary>
        /// Applies the level to every plate's criteria and then publishes the update event.
        /// Out-of-range values such as 89 or 100 are ignored silently with no property change,
        /// while 99.5 is accepted.
        /// </summary>
        public double ConfidenceLevel
        {
            get { return m_confidenceLevel; }
            set
            {
                // Exact double comparison, so re-assigning the same value neither logs nor
                // publishes.
                if (m_confidenceLevel == value)
                    return;

                if (value < MIN_CONFIDENCE_LEVEL || value > MAX_CONFIDENCE_LEVEL)
                    return;

                // Add audit trail message. Ignore if it's watching mode.               
                if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null && !m_ignoreAuditTrail)
                    AddAuditTrail(AuditTrailStringBuilder.Compose(
                        AuditComponent.Analysis,
                        AuditPropertyType.ConfidenceLevel,
                        m_confidenceLevel.ToString(),
                        value.ToString()));

                // The audit entry is composed before this assignment so that m_confidenceLevel
                // still holds the old value. For example, 95 to 99 logs "95" then "99".
                m_confidenceLevel = value;
                RaisePropertyChanged(() => ConfidenceLevel);

                // All plates receive the same level, not just the one at PlateIndex.
                if (MultiPlateRunScreenSetModel != null && MultiPlateRunScreenSetModel.PlateCount > 0)
                {
                    for (int index = 0; index < MultiPlateRunScreenSetModel.PlateCount; index++)
                    {
                        MultiPlateRunScreenSetModel[index].AnalysisScreenModel.AnalysisCriteria.StandardCurveConfidenceLevel = value;
                    }
                }
                // Setting when use replicates to Standard Curve reviewing changed
                m_eventAggregator.GetEvent<UpdateStandardCurveCondidenceLevelEvent>().Publish(Key);
            }
        }


        private bool m_enableConfidenceLevel;
        /// <summary>
        /// Turning intervals on conflicts with replicate use on the current plate. With a prompt
        /// function present, the user must confirm, and Use Replicates is then cleared on all
        /// plates before the flag is stored.
        /// </summary>
        public bool EnableConfidenceLevel
        {
            get { return m_enableConfidenceLevel; }
            set
            {
                if (m_enableConfidenceLevel == value)
                    return;

                // Show a warning message if the user changes my mind to enable the confidence level.
                if (value && PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.UseReplicates && ShowMessageBoxFunction != null)
                {
                    // The localized format string receives Environment.NewLine as its first
                    // argument.
                    var message = String.Format(LocalizationManager.GetLocalizedString("ConfidenceIntervalNotAvailableMessage"), Environment.NewLine);
                    var confidence = ShowMessageBoxFunction(message);
                    // Declining returns before the field changes, so the bound checkbox stays
                    // unchecked and nothing is logged or published.
                    if (confidence == MessageBoxCustomResult.Cancel || confidence == MessageBoxCustomResult.No)
                        return;

                    // Change Use Replicates Checkbox
                    if (MultiPlateRunScreenSetModel != null && MultiPlateRunScreenSetModel.PlateCount > 0)
                    {
                        for (int index = 0; index < MultiPlateRunScreenSetModel.PlateCount; index++)
                        {
                            MultiPlateRunScreenSetModel[index].AnalysisScreenModel.AnalysisCriteria.UseReplicates = false;
                        }
                    }
                }

                // Unlike ConfidenceLevel, the audit entry is written after assignment, because it
                // records the new checked or unchecked state rather than an old and new pair.
                m_enableConfidenceLevel = value;
                RaisePropertyChanged(() => EnableConfidenceLevel);

                // Add audit trail message. Ignore if it's watching mode.  
                if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null && !m_ignoreAuditTrail)
                    AddAuditTrail(AuditTrailStringBuilder.Compose(
                        AuditComponent.Analysis,
                        AuditProperty.ShowConfidenceInterval,
                        m_enableConfidenceLevel,
                        TwoStateMode.CheckUncheck));

                // The flag is pushed to every plate's criteria. The confidence-level update event
                // is published only when enabling, but the plot event is published in both
                // directions so intervals can be added or removed.
                if (MultiPlateRunScreenSetModel != null && MultiPlateRunScreenSetModel.PlateCount > 0)
                {
                    for (int index = 0; index < MultiPlateRunScreenSetModel.PlateCount; index++)
                    {
                        MultiPlateRunScreenSetModel[index].AnalysisScreenModel.AnalysisCriteria.IsStandardCurveConfidenceLevelEnabled = value;
                    }
                }

                // Setting when use replicates to Standard Curve reviewing changed
                if (value)
                    m_eventAggregator.GetEvent<UpdateStandardCurveCondidenceLevelEvent>().Publish(Key);

                // Add Standard Curve Confidence Intervals into plot.
                m_eventAggregator.GetEvent<AddStandardCurveConfidenceIntervalsEvent>().Publish(Key);
            }
        }

        private bool m_isEnabled;
        /// <summary>
        /// Turned off for Qualitative Melt protocols in PostUpdateForNewMultiPlateRunScreenSetModel
        /// and driven by UpdateAnalysisSettingStatusEvent, where a true value disables the panel.
        /// </summary>
        public bool IsEnabled
        {
            get { return m_isEnabled; }
            set
            {
                if (m_isEnabled == value)
                    return;
                m_isEnabled = value;
                RaisePropertyChanged(() => IsEnabled);
            }
        }

        private bool m_isExperimentConfigurationEnabled = true;
        /// <summary>
        /// True only while AnalysisMode is Experiment, as set by AnalysisModeChanged.
        /// </summary>
        public bool IsExperimentConfigurationEnabled
        {
            get { return m_isExperimentConfigurationEnabled; }
            set
            {
                if (m_isExperimentConfigurationEnabled == value)
                    return;
                m_isExperimentConfigurationEnabled = value;
                RaisePropertyChanged(() => IsExperimentConfigurationEnabled);
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Runs on each mode change. It clears any standard-curve plot error and optionally
        /// announces the new mode with this panel's Key.
        /// </summary>
        protected override void AnalysisModeChanged(bool publishAnalysisModeChangedEvent)
        {
            IsExperimentConfigurationEnabled = AnalysisMode == AnalysisMode.Experiment;

            // Clear plot error message.
            m_eventAggregator.GetEvent<PlotErrorMessageDataChangedEvent>().Publish(new KeyValuePair<string, PlotsErrorMessageData>(Key, new PlotsErrorMessageData()
            {
                PlotType = Plots.StandardCurve,
                HasError = false
            })); 
            
            // ActivePlotsChanged passes false because the mode came from another view, so it is
            // not broadcast again.
            if (publishAnalysisModeChangedEvent)
                // Publish the event AnalysisModeChangedEvent.
                m_eventAggregator.GetEvent<AnalysisModeChangedEvent>().Publish(new KeyValuePair<string, System.Tuple<Plots, AnalysisMode>>(Key, System.Tuple.Create(Plots.StandardCurve, AnalysisMode)));
        }

        /// <summary>
        /// Handlers on the outgoing models are removed before they are replaced, so the old models
        /// stop calling into this instance.
        /// </summary>
        protected override void PreUpdateForNewMultiPlateRunScreenSetModel()
        {
            base.PreUpdateForNewMultiPlateRunScreenSetModel();
            UnsubscribeEvents();
        }

        /// <summary>
        /// Order matters here. The plate index is chosen first, because PlateRunScreenSetModel is
        /// used below. The term list is built next, and StandardCurveSettingData is created before
        /// IsMoreSetting is assigned.
        /// </summary>
        protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
            // For example, two plates in a multiple-experiments run show the options, but one
            // plate does not.
            ShowMEAOptions = IsMultipleExperimentsType && m_multiPlateRunScreenSetModel.PlateCount > 1;
            if (IsMultipleExperimentsType && m_multiPlateRunScreenSetModel.PlateCount > 0)
            {
                // The search runs from the end, so the last plate that is not filtered becomes
                // current. With 3 plates and plate 2 filtered, PlateIndex is 1. If every plate is
                // filtered, PlateIndex is left unchanged.
                for (int i = m_multiPlateRunScreenSetModel.PlateCount - 1; i >= 0; i--)
                {
                    if (m_multiPlateRunScreenSetModel.IsPlateFiltered(i))
                        continue;
                    PlateIndex = i;
                    break;
                }
            }
            else
                PlateIndex = 0;

            InitializeFluorescenceTerm();

            // Watches external changes to the threshold term so the checkboxes stay in sync.
            // PreUpdateForNewMultiPlateRunScreenSetModel removes this subscription.
            if (MultiPlateRunScreenSetModel.AnalysisModel.TermSettings != null)
                MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.PropertyChanged += TermSettings_PropertyChanged;

            // Get settings for current PlateRunScreenSetModel.
            StandardCurveSettingData = new StandardCurveAnalysisSettingData(m_multiPlateRunScreenSetModel.AnalysisModel.ScreenSettings);
            IsMoreSetting = StandardCurveSettingData.IsMoreSetting;

            // Without a current plate, the criteria-based settings and IsEnabled keep their
            // previous values.
            if (PlateRunScreenSetModel != null)
            {
                // Subscribe a replicate usage changed event.
                PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.ReplicateUsageChanged += AnalysisCriteria_ReplicateUsageChanged;

                // Reset initial setting 
                m_ignoreAuditTrail = true;
                // The values are loaded through the property setters so every plate and listener
                // is brought in line, while m_ignoreAuditTrail keeps these loads out of the audit
                // trail. ConfidenceLevel is assigned before EnableConfidenceLevel so the published
                // update carries the loaded level.
                ConfidenceLevel = PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.StandardCurveConfidenceLevel;
                EnableConfidenceLevel = PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.IsStandardCurveConfidenceLevelEnabled;

                // Cannot change setting for protocol type of QCML.
                IsEnabled = !(PlateRunScreenSetModel.CurrentProtocolType == ProtocolType.QualitativeMelt);
                // The flag is reset so that later user edits are audited again.
                m_ignoreAuditTrail = false;
            }
        }

        /// <summary>
        /// After an experiment conversion, the panel is reinitialized the same way as for a new
        /// model.
        /// </summary>
        protected override void RefreshAfterConvertExperiment()
        {
            PostUpdateForNewMultiPlateRunScreenSetModel();
        }

        /// <summary>
        /// Creates a fresh collection, raises the change so bindings pick it up, and re-reads the
        /// selected term from TermSettings. Called on model change and when instrument data
        /// finishes loading.
        /// </summary>
        private void InitializeFluorescenceTerm()
        {
            if (ThresholdTermDataCollection != null)
            {
                // The old instance is emptied before the reference is replaced, so anything still
                // bound to it shows no stale terms.
                ThresholdTermDataCollection.Clear();
            }
            ThresholdTermDataCollection = new ObservableCollection<AnalysisTermData>();
            // Items are added through the backing field, and a single notification is raised after
            // the loop.
            foreach (AnalysisTerm analysisTerm in AnalysisTermSettings.ThresholdTermsCollection)
            {
                var analysisTermData = new AnalysisTermData
                {
                    AnalysisTerm = analysisTerm,
                    Description = AnalysisTermSettings.TermsDescription[analysisTerm],
                    IsChecked = analysisTerm == MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.ThresholdTerm
                };
                // If no term matches ThresholdTerm, m_selectedFluorescenceTerm keeps its earlier
                // value.
                if (analysisTermData.IsChecked)
                {
                    m_selectedFluorescenceTerm = analysisTerm;
                }
                // Each item's IsChecked change becomes a threshold-term selection.
                // UnsubscribeEvents detaches these handlers.
                analysisTermData.PropertyChanged += AnalysisTermData_PropertyChanged;
                m_thresholdTermDataCollection.Add(analysisTermData);
            }
            RaisePropertyChanged(() => ThresholdTermDataCollection);
        }

        protected override void InitializeCommands()
        {
            MoreLessCommand = new RelayCommand((n) =>
            {
                IsMoreSetting = n.ToString() == "Visibility";
            });
        }

        /// <summary>
        /// Subscriptions keep a strong reference and filter on this panel's Key, so only messages
        /// for this view reach it. The tokens are stored for UnsubscribeEventAggregatorEvents.
        /// </summary>
        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();
            if (m_eventAggregator == null)
                return; 
            
            // A reset restores the defaults: collapsed, intervals off and level 99.
            m_resetAnalysisToken = m_eventAggregator.GetEvent<ResetAnalysisSettingEvent>().Subscribe(n =>
            {
                ResetSetting();
            }, ThreadOption.UIThread, true, n => n == Key);
            m_updateAnalysisSettingToken = m_eventAggregator.GetEvent<UpdateAnalysisSettingStatusEvent>().Subscribe(n =>
            {
                IsEnabled = !n.Value;
            }, ThreadOption.UIThread, true, n => n.Key == Key);
            m_toggleSelectedExperimentModeEventToken = m_eventAggregator.GetEvent<ToggleSelectedExperimentModeEvent>().Subscribe(n =>
            {
                ShowMEAOptions = !n.Value;
            }, ThreadOption.UIThread, true, n => n.Key == Key);
            // Runs on the publisher's thread so that handlers are detached synchronously, before
            // the publisher continues.
            m_unsubscribeEventHandlersEventToken = m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Subscribe(n =>
            {
                UnsubscribeEvents();
            }, ThreadOption.PublisherThread, true, n => n == Key);
            m_importInstrumentDataCompletedEventToken = m_eventAggregator.GetEvent<LoadInstrumentDataCompletedEvent>()
                .Subscribe(n =>
                {
                    InitializeFluorescenceTerm();
                }, ThreadOption.UIThread, true, n => n.Key == Key);
            // In the tuple, Item1 is the plate index, Item2 the plot type and Item3 the analysis
            // mode. The handler acts only for multiple-experiments runs, only for the standard
            // curve, and only when the index is below PlateCount.
            m_activePlotsChangedToken = m_eventAggregator.GetEvent<ActivePlotsChangedEvent>().Subscribe(n =>
            {
                if (MultiPlateRunScreenSetModel.PlateCount > n.Value.Item1)
                {
                    UpdateNewPlateRunScreenSetModelSettings(n.Value.Item1);
                    // The backing field is written directly and the change raised by hand, then
                    // AnalysisModeChanged(false) refreshes dependent state without
                    // re-broadcasting.
                    m_analysisMode = n.Value.Item3;
                    RaisePropertyChanged(() => AnalysisMode);
                    AnalysisModeChanged(false);
                }
            }, ThreadOption.UIThread, true, n => n.Key == Key && IsMultipleExperimentsType && n.Value.Item2 == Plots.StandardCurve);
        }
        private void UpdateNewPlateRunScreenSetModelSettings(int plateIndex)
        {
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Each token is unsubscribed from its own event type and nulled, so a repeated call is
        /// harmless.
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();
            if (m_eventAggregator == null)
                return; 
            
            if (m_resetAnalysisToken != null)
            {
                m_eventAggregator.GetEvent<ResetAnalysisSettingEvent>().Unsubscribe(m_resetAnalysisToken);
                m_resetAnalysisToken = null;
            }
            if (m_updateAnalysisSettingToken != null)
            {
                m_eventAggregator.GetEvent<UpdateAnalysisSettingStatusEvent>().Unsubscribe(m_updateAnalysisSettingToken);
                m_updateAnalysisSettingToken = null;
            }
            if (m_toggleSelectedExperimentModeEventToken != null)
            {
                m_eventAggregator.GetEvent<ToggleSelectedExperimentModeEvent>().Unsubscribe(m_toggleSelectedExperimentModeEventToken);
                m_toggleSelectedExperimentModeEventToken = null;
            }
            if (m_unsubscribeEventHandlersEventToken != null)
            {
                m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Unsubscribe(m_unsubscribeEventHandlersEventToken);
                m_unsubscribeEventHandlersEventToken = null;
            }
            if (m_importInstrumentDataCompletedEventToken != null)
            {
                m_eventAggregator.GetEvent<LoadInstrumentDataCompletedEvent>().Unsubscribe(m_importInstrumentDataCompletedEventToken);
                m_importInstrumentDataCompletedEventToken = null;
            }
            if (m_activePlotsChangedToken != null)
            {
                m_eventAggregator.GetEvent<ActivePlotsChangedEvent>().Unsubscribe(m_activePlotsChangedToken);
                m_activePlotsChangedToken = null;
            }
        }

        /// <summary>
        /// These assignments go through the setters, so each change reaches all plates, publishes
        /// its events and, in compliance mode, is audited. An unchanged value is skipped by the
        /// equality check.
        /// </summary>
        private void ResetSetting()
        {
            IsMoreSetting = false;
            EnableConfidenceLevel = false;
            ConfidenceLevel = 99;
        }

        /// <summary>
        /// Turns a checkbox tick into a new threshold term. Only the transition to checked is acted
        /// on, and unchecking other items is left to TermSettings_PropertyChanged.
        /// </summary>
        private void AnalysisTermData_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsChecked")
            {
                // The item is looked up by the sender's term, and the first match is used.
                var list = ThresholdTermDataCollection.Where(n => n.AnalysisTerm == (sender as AnalysisTermData).AnalysisTerm);
                if (list.Count() > 0)
                {
                    var data = list.ElementAt(0);
                    if (data.IsChecked)
                    {
                        // Ticking the term that is already selected does nothing, which also ends
                        // the echo when TermSettings_PropertyChanged checks the item.
                        if (data.AnalysisTerm == m_selectedFluorescenceTerm)
                            return;

                        // Check Allele Manual Genotype Call.
                        if (!CheckForAlleleManualGenotypeCall(data))
                            return;

                        // Add Audit Trail 
                        if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null)
                        {
                            var selectedTermName = m_selectedFluorescenceTerm.ToString();
                            var termName = data.AnalysisTerm.ToString();
                            // An audit entry is written only when both term names are also
                            // AuditProperty member names. The parse ignores case.
                            if (Enum.IsDefined(typeof(AuditProperty), selectedTermName) && Enum.IsDefined(typeof(AuditProperty), termName))
                            {
                                AuditProperty oldTerm = (AuditProperty)Enum.Parse(typeof(AuditProperty), selectedTermName, true);
                                AuditProperty newTerm = (AuditProperty)Enum.Parse(typeof(AuditProperty), termName, true);
                                AddAuditTrail(AuditTrailStringBuilder.Compose(
                                           AuditComponent.Analysis,
                                           AuditPropertyType.FluorescenceTerm,
                                           oldTerm, newTerm));
                            }
                        }
                        // m_selectedFluorescenceTerm is updated before ThresholdTerm is written.
                        // If that write raises TermSettings_PropertyChanged, the handler finds the
                        // two equal and returns.
                        m_selectedFluorescenceTerm = data.AnalysisTerm;
                        MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.ThresholdTerm = data.AnalysisTerm;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors a ThresholdTerm change made elsewhere into the checkboxes by checking the
        /// matching item and unchecking every other one.
        /// </summary>
        private void TermSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // EndsWith matches any property name ending in "ThresholdTerm", not only an exact
            // match.
            if (e.PropertyName.EndsWith("ThresholdTerm"))
            {
                if (m_selectedFluorescenceTerm == MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.ThresholdTerm)
                    return;
                m_selectedFluorescenceTerm = MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.ThresholdTerm;
                var list = ThresholdTermDataCollection.Where(d => d.AnalysisTerm == MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.ThresholdTerm);
                if (list.Count() > 0)
                {
                    var data = list.ElementAt(0);
                    // Checking this item re-enters AnalysisTermData_PropertyChanged, which returns
                    // because m_selectedFluorescenceTerm was already updated. Unchecking the
                    // others is ignored by that handler.
                    data.IsChecked = true;
                    foreach (var item in ThresholdTermDataCollection)
                    {
                        if (item != data)
                        {
                            item.IsChecked = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When replicate use is switched on while intervals are shown, intervals are switched off.
        /// Audit logging is suppressed because the change is a side effect rather than a user edit.
        /// </summary>
        private void AnalysisCriteria_ReplicateUsageChanged(object sender, EventArgs e)
        {
            // Remove Confidence Levels from the plot
            if (PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.UseReplicates && EnableConfidenceLevel)
            {
                m_ignoreAuditTrail = true;
                EnableConfidenceLevel = false;
                m_ignoreAuditTrail = false;
            }
        }

        /// <summary>
        /// While true, the ConfidenceLevel and EnableConfidenceLevel setters skip audit entries. It
        /// is set only around model loads and the replicate-triggered disable.
        /// </summary>
        private bool m_ignoreAuditTrail;
        private SubscriptionToken m_resetAnalysisToken;
        private SubscriptionToken m_updateAnalysisSettingToken;
        private SubscriptionToken m_toggleSelectedExperimentModeEventToken;
        private SubscriptionToken m_unsubscribeEventHandlersEventToken;
        private SubscriptionToken m_importInstrumentDataCompletedEventToken;
        private SubscriptionToken m_activePlotsChangedToken;

        /// <summary>
        /// Detaches only the model-level handlers: term settings, replicate usage and the term
        /// items. Aggregator tokens are released in UnsubscribeEventAggregatorEvents. Each step
        /// checks for null, so the method can be called before a model exists or more than once.
        /// </summary>
        public void UnsubscribeEvents()
        {
            if (MultiPlateRunScreenSetModel != null
                && MultiPlateRunScreenSetModel.AnalysisModel != null
                && MultiPlateRunScreenSetModel.AnalysisModel.TermSettings != null)
            {
                MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.PropertyChanged -= TermSettings_PropertyChanged;
            }

            if (PlateRunScreenSetModel != null
                && PlateRunScreenSetModel.AnalysisScreenModel != null
                && PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria != null)
            {
                PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.ReplicateUsageChanged -= AnalysisCriteria_ReplicateUsageChanged;
            }

            if (m_thresholdTermDataCollection != null && m_thresholdTermDataCollection.Count > 0)
            {
                foreach (var item in m_thresholdTermDataCollection)
                {
                    item.PropertyChanged -= AnalysisTermData_PropertyChanged;
                }
            }
        }

        #endregion
    }
}
