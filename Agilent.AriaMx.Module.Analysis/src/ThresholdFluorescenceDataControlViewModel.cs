/*
 * Drives the threshold fluorescence view for one plate of a run, keeping a per-target list of
 * threshold rows in step with the current fluorescence term, the shared threshold settings object
 * and the plate's threshold analysis result. Rebinding happens in
 * PostUpdateForNewMultiPlateRunScreenSetModel, which reads the term and threshold result from the
 * model, hooks their change events and picks a plate index. The ThresholdControlSettings object
 * arrives later through an aggregator event filtered on Key. Every change from the term, the
 * settings or the result ends in PrepareFluorescenceDataList, which queues a rebuild of the
 * displayed rows on the UI dispatcher. Model handlers must be detached through UnsubscribeEvents
 * before a new model is bound.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.AuditTrailServices;
using Agilent.AriaMx.Infrastructure.Events;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.Module.Analysis.Events;
using Agilent.AriaMx.Util;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using System.Linq;
using System.Collections.ObjectModel;
using System.Reflection;
using System.ComponentModel;




namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// This exported class will be retrieved by the Module Analysis
    /// using MEF for each Plate (the PlateIndex/screen) in A Multiple Experiment Run.
    /// Each one is responsible for the Thesholds Graph.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ThresholdFluorescenceDataControlViewModel : PlotsControlViewModelBase, IMultipleExperiments, IUnsubscribable
    {
        #region Data Members

        /// <summary>
        /// Term whose threshold rows are displayed; the ThresholdTerm setter accepts only R, Rn, dR
        /// or dRn.
        /// </summary>
        private AnalysisTerm m_thresholdTerm;
        /// <summary>
        /// Threshold result taken from the plate analysis; it is only replaced when the analysis
        /// actually holds one.
        /// </summary>
        private ThresholdAnalysisResult m_thresholdResult;
        private ThresholdControlSettings m_thresholdControlSettings;
        private AnalysisTermSettings m_termSettings;
        /// <summary>
        /// Rows shown in the grid, at most one per target for the current term; GetUpdateLockState
        /// replaces the whole collection rather than editing it.
        /// </summary>
        private ObservableCollection<ThresholdFluorescenceControlData> m_selectedThresholdFluorescenceDataList = new ObservableCollection<ThresholdFluorescenceControlData>();
        private bool m_ignoreTargetFilter;
        private bool m_showLock;
        private bool m_isLockVisibile;
        private AnalysisMode m_analysisMode;
        private bool m_showMEAOptions;
        private IAuditTrailService m_auditTrailService;

        #region Tokens
        
        /// <summary>
        /// The subscriptions below keep their subscriber alive, so these tokens are the only way to
        /// remove them; UnsubscribeEventAggregatorEvents nulls each one after use.
        /// </summary>
        private SubscriptionToken m_updateThresholdControlSettingsToken;
        private SubscriptionToken m_unsubscribeEventHandlersToken;
        private SubscriptionToken m_resetAnalysisToken;
        private SubscriptionToken m_toggleSelectedExperimentModeEventToken;

        #endregion

        #endregion

        [ImportingConstructor]
        public ThresholdFluorescenceDataControlViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {

        }


        public IAuditTrailService AuditTrailService
        {
            get
            {
                // Resolved lazily from the service locator on first use and cached for later
                // calls.
                if (m_auditTrailService == null)
                    m_auditTrailService = ServiceLocator.Current.GetInstance<IAuditTrailService>();
                return m_auditTrailService;
            }
        }

        public ObservableCollection<ThresholdFluorescenceControlData> SelectedThresholdFluorescenceDataList
        {
            get { return m_selectedThresholdFluorescenceDataList; }
            set
            {
                // Assigning the same collection still raises PropertyChanged so bindings re-read
                // it.
                if (m_selectedThresholdFluorescenceDataList == value)
                {
                    RaisePropertyChanged(() => SelectedThresholdFluorescenceDataList);
                    return;
                }

                m_selectedThresholdFluorescenceDataList = value;
                RaisePropertyChanged(() => SelectedThresholdFluorescenceDataList);
            }
        }

        public AnalysisTerm ThresholdTerm
        {
            get { return m_thresholdTerm; }
            set
            {
                // Rejects any term other than the four fluorescence terms;
                // PostUpdateForNewMultiPlateRunScreenSetModel sends the model's term through here.
                AssertOps.IsTrue(value.Equals(AnalysisTerm.R) ||
                    value.Equals(AnalysisTerm.Rn) ||
                    value.Equals(AnalysisTerm.dR) ||
                    value.Equals(AnalysisTerm.dRn));
                if (m_thresholdTerm == value)
                    return;
                m_thresholdTerm = value;

                // The rebuild is queued on the dispatcher, so it runs after this setter returns
                // and reads the new term.
                PrepareFluorescenceDataList();
                RaisePropertyChanged(() => ThresholdTerm);
            }
        }

        public ThresholdControlSettings ThresholdControlSetting
        {
            get
            {
                return m_thresholdControlSettings;
            }
            set
            {
                // All work is skipped when the same settings object is assigned again, so
                // resending an identical reference does not refresh the rows here.
                if (m_thresholdControlSettings != value)
                {
                    // Detaching from the old settings first stops a replaced object from still
                    // triggering rebuilds on this view model.
                    if (m_thresholdControlSettings != null)
                        m_thresholdControlSettings.SettingsChanged -= new ThresholdControlSettings.ThresholdControlSettingsEventHandler(ThresholdControlSettings_SettingsChanged);

                    m_thresholdControlSettings = value;

                    if (m_thresholdControlSettings != null)
                    {
                        m_thresholdControlSettings.SettingsChanged += new ThresholdControlSettings.ThresholdControlSettingsEventHandler(ThresholdControlSettings_SettingsChanged);

                        // Refreshes all targets (null target, threshold update requested) on the
                        // new settings before the row list is rebuilt from them.
                        m_thresholdControlSettings.UpdateThresholdFluorescenceData(true, null, true);
                        m_thresholdControlSettings.UpdateThresholdDataVisibility();
                    }

                    PrepareFluorescenceDataList();
                }
            }
        }

        public bool IgnoreTargetFilter
        {
            get { return m_ignoreTargetFilter; }
            private set
            {
                if (m_ignoreTargetFilter == value)
                    return;

                m_ignoreTargetFilter = value;
                RaisePropertyChanged(() => IgnoreTargetFilter);
            }
        }

        public bool ShowLock
        {
            get { return m_showLock; }
            set
            {
                if (m_showLock == value)
                    return;

                m_showLock = value;
                RaisePropertyChanged(() => ShowLock);
            }
        }

        public bool IsLockVisibile
        {
            get { return m_isLockVisibile; }
            set
            {
                if (m_isLockVisibile == value)
                    return;

                m_isLockVisibile = value;
                RaisePropertyChanged(() => IsLockVisibile);
            }
        }

        /// <summary>
        /// Supplied by the host; it receives a localized message and returns whether the thresholds
        /// should be applied to every experiment.
        /// </summary>
        public Func<string, bool> ApplyThresholdToAllExperimentsFunc 
        {
            get;
            set;
        }

        public ICommand ApplyThresholdToAllExperimentsCommand 
        {
            get; private set;
        }

        public AnalysisMode AnalysisMode
        {
            get { return m_analysisMode; }
            set
            {
                if (m_analysisMode == value)
                    return;

                m_analysisMode = value;
                RaisePropertyChanged(() => AnalysisMode);
            }
        }

        public bool ShowMEAOptions
        {
            get { return m_showMEAOptions; }
            set
            {
                if (m_showMEAOptions == value)
                    return;

                m_showMEAOptions = value;
                RaisePropertyChanged(() => ShowMEAOptions);
            }
        }

        /// <summary>
        /// The Y axis range is fixed at 0 to 65565 by the two getters below and does not depend on
        /// the data.
        /// </summary>
        public double YAxisMinValue
        {
            get
            {
                return 0;
            }
        }

        public double YAxisMaxValue
        {
            get
            {
                return 65565;
            }
        }
        #region Abstract


        protected override void InitializeCommands()
        {
            // Executing does nothing when no host function is set or it returns false; otherwise
            // it publishes this plate's index and settings under Key so other plates can copy
            // them.
            ApplyThresholdToAllExperimentsCommand = new RelayCommand((n) =>
            {
                if (ApplyThresholdToAllExperimentsFunc != null)
                {
                    var message = LocalizationManager.GetLocalizedString("AppplyThresholdToAllExperimentMessage");
                    var result = ApplyThresholdToAllExperimentsFunc(message);
                    if (result)
                    {
                        m_eventAggregator.GetEvent<Events.SynchronizeThresholdControlSettingsEvent>().
                            Publish(
                                new KeyValuePair<string, Tuple<int, ThresholdControlSettings>>
                                    (Key,
                                     new Tuple<int, ThresholdControlSettings>
                                         (PlateIndex, ThresholdControlSetting)));
                    }
                }
            }, delegate
            {
                // The command is enabled only in Experiment mode with more than one plate; a
                // single-plate run, for example PlateCount 1, leaves it disabled.
                if (MultiPlateRunScreenSetModel != null &&
                    MultiPlateRunScreenSetModel.PlateCount > 1 &&
                    AnalysisMode == AnalysisMode.Experiment)
                    return true;
                return false;
            });

        }

        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();

            // Every subscription here passes true to keep the subscriber alive and filters on Key,
            // so only events for this experiment arrive and they must be removed explicitly.
            m_updateThresholdControlSettingsToken = m_eventAggregator.GetEvent<UpdateThresholdControlSettingsEvent>().
                Subscribe((data) =>
                {
                    // The plate index is taken from the event before the settings are assigned, so
                    // the settings and the index of the plate they belong to change together.
                    this.PlateIndex = data.Value.Item1;
                    ThresholdControlSetting = data.Value.Item2;
                    // The setter rebuilds only when the reference changes; this extra call makes
                    // sure an unchanged settings object still refreshes the rows while the lock is
                    // not shown.
                    if (!ShowLock)
                        PrepareFluorescenceDataList();
                },
                    ThreadOption.UIThread, true,
                    (data) => data.Key == Key);

            // unsubscribe from events if QS session was canceled
            m_unsubscribeEventHandlersToken = m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>()
                .Subscribe((key) =>
                {
                    // Runs on the publishing thread, so the model handlers are detached before the
                    // publisher continues; the aggregator subscriptions themselves stay in place.
                    UnsubscribeEvents();
                }, ThreadOption.PublisherThread, true, (key) => key == Key);

            m_resetAnalysisToken = m_eventAggregator.GetEvent<ResetAnalysisSettingEvent>().
                Subscribe((key) =>
                              {
                                  ResetSetting();
                              }, ThreadOption.UIThread, true, (key) => key == Key);

            m_toggleSelectedExperimentModeEventToken = m_eventAggregator.GetEvent<ToggleSelectedExperimentModeEvent>().
            Subscribe(
                (data) =>
                {
                    // Multi-experiment options are shown only while the selected-experiment mode
                    // flag is off.
                    ShowMEAOptions = (!data.Value);
                },
                ThreadOption.UIThread,
                true,
                (data) => data.Key == Key);
        }

        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();

            // Each token is nulled after unsubscribing, so a repeated call skips it.
            if (m_eventAggregator != null)
            {
                if (m_updateThresholdControlSettingsToken != null)
                {
                    m_eventAggregator.GetEvent<UpdateThresholdControlSettingsEvent>().Unsubscribe(m_updateThresholdControlSettingsToken);
                    m_updateThresholdControlSettingsToken = null;
                }

                if (m_unsubscribeEventHandlersToken != null)
                {
                    m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Unsubscribe(m_unsubscribeEventHandlersToken);
                    m_unsubscribeEventHandlersToken = null;
                }

                if (m_resetAnalysisToken != null)
                {
                    m_eventAggregator.GetEvent<ResetAnalysisSettingEvent>().Unsubscribe(m_resetAnalysisToken);
                    m_resetAnalysisToken = null;
                }

                if (m_toggleSelectedExperimentModeEventToken != null)
                {
                    m_eventAggregator.GetEvent<ToggleSelectedExperimentModeEvent>().
                        Unsubscribe(m_toggleSelectedExperimentModeEventToken);
                    m_toggleSelectedExperimentModeEventToken = null;
                }
            }
        }

        protected override void PreUpdateForNewMultiPlateRunScreenSetModel()
        {
            base.PreUpdateForNewMultiPlateRunScreenSetModel();
            // Detaches from the outgoing model's threshold result, settings and term settings
            // before the new model replaces them.
            UnsubscribeEvents();
        }

        protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
            // Nothing is rebound when there is no model or it has no plates.
            if (MultiPlateRunScreenSetModel != null && MultiPlateRunScreenSetModel.PlateCount > 0)
            {

                m_termSettings = MultiPlateRunScreenSetModel.AnalysisModel.TermSettings;
                // Going through the property runs the term assertion and queues a row rebuild.
                this.ThresholdTerm = m_termSettings.FluorescenceTerm;

                if (MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null &&
                   MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.ThresholdAnalysisResult))
                {
                    this.m_thresholdResult = (ThresholdAnalysisResult)MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.ThresholdAnalysisResult];

                }

                if (m_thresholdResult != null)
                {
                    // Result changes flow to UpdateThresholdControl through this handler.
                    m_thresholdResult.AnalysisResultChanged += new EventHandler<AnalysisResultEventArgs>(ThresholdResult_AnalysisResultChanged);
                   
                }

                // This sets a value on the ThresholdControlSettings type itself, not on this
                // instance's settings object, so it applies to every instance.
                ThresholdControlSettings.IgnoreFilters = IgnoreTargetFilter;
                m_termSettings.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(TermSettings_PropertyChanged);


                // Options are shown only for a multiple-experiments type with more than one plate.
                ShowMEAOptions = (IsMultipleExperimentsType && m_multiPlateRunScreenSetModel.PlateCount > 1);

                if (IsMultipleExperimentsType && m_multiPlateRunScreenSetModel.PlateCount > 0)
                {
                    // Walks downward from the last plate and stops at the first one that is not
                    // filtered; with 3 plates and plate 2 filtered, PlateIndex becomes 1, and if
                    // every plate is filtered PlateIndex is left unchanged.
                    for (int i = m_multiPlateRunScreenSetModel.PlateCount - 1; i >= 0; i--)
                    {
                        if (m_multiPlateRunScreenSetModel.IsPlateFiltered(i)) continue;
                        PlateIndex = i;
                        break;
                    }
                }
                else
                {
                    // Any other type always shows the first plate.
                    PlateIndex = 0;
                }
            }
        }

        protected override void RefreshAfterConvertExperiment()
        {
            // Runs the same detach-then-rebind sequence used when a new model is supplied, so
            // handlers are not attached twice.
            PreUpdateForNewMultiPlateRunScreenSetModel();
            PostUpdateForNewMultiPlateRunScreenSetModel();
        }

        public void UnsubscribeEvents()
        {
            if (m_thresholdResult != null)
            {
                // A fresh delegate for the same method and target removes the earlier
                // subscription.
                this.m_thresholdResult.AnalysisResultChanged -= new EventHandler<AnalysisResultEventArgs>(ThresholdResult_AnalysisResultChanged);
            }
            if (m_thresholdControlSettings != null)
            {
                m_thresholdControlSettings.SettingsChanged -= new ThresholdControlSettings.ThresholdControlSettingsEventHandler(ThresholdControlSettings_SettingsChanged);
                // The settings are cleaned up and dropped, so later calls and GetUpdateLockState
                // skip them until new settings arrive by event.
                m_thresholdControlSettings.CleanUp();
                m_thresholdControlSettings = null;
            }

            if (m_termSettings != null)
            {
                // The term settings reference is kept; only its handler is removed.
                m_termSettings.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(TermSettings_PropertyChanged);
            }
        }

        private void UpdateThresholdControl(bool updateThreshold,string targetName)
        {
            if (m_thresholdControlSettings != null)
            {
                // Called when the threshold result changes, passing on whether to recalculate and
                // which target is affected.
                m_thresholdControlSettings.UpdateThresholdFluorescenceData(updateThreshold,targetName, true);
                m_thresholdControlSettings.UpdateThresholdDataVisibility();
            }
        }

        private void PrepareFluorescenceDataList()
        {
            // BeginInvoke only queues the rebuild, so several triggers in a row queue several
            // rebuilds; the comparison in GetUpdateLockState keeps unchanged lists from being
            // replaced.
            Application.Current.Dispatcher.BeginInvoke(new Action(GetUpdateLockState));
        }

        public void UpdateLockUnLockThresholdData(string targetName)
        {
            // Only the first row with this target is used; when no row matches or settings are
            // missing, nothing happens.
            var data = SelectedThresholdFluorescenceDataList.Where(p => p.Target == targetName);

            if (data != null && data.Count() > 0 && m_thresholdControlSettings != null)
            {
                var td = data.ElementAt(0);

                // update it
                m_thresholdControlSettings.SetLockSate(this.ThresholdTerm, td.Target, !td.IsLocked);
                var undoRedoManager = m_experimentService.GetUndoRedoManager(Key, "PlateSetup"); 
                // Marks the experiment's PlateSetup undo/redo manager as changed so the edit
                // counts as unsaved.
                undoRedoManager.IsChanged = true;
            }
        }

        public void UpdateTargetSelection(string targetName, AnalysisTerm thresholdTerm, bool isSelected)
        {
            // Selection changes for a term other than the one shown are ignored.
            if (m_thresholdControlSettings != null && ThresholdTerm == thresholdTerm)
            {
                m_thresholdControlSettings.ChangeSelection(this.ThresholdTerm, targetName, isSelected);
                var undoRedoManager = m_experimentService.GetUndoRedoManager(Key, "PlateSetup"); 
                undoRedoManager.IsChanged = true;
            }

        }

        public void UpdateThresholdValueChange(string targetName, double newThresholdValue)
        {
            if (m_thresholdControlSettings != null)
            {
                // Forwards the new value for the current term without flagging the undo/redo
                // manager.
                m_thresholdControlSettings.ChangeThresholdFluorescenceValue(ThresholdTerm, targetName, newThresholdValue);
            }
        }

        public void RecalculateThresholdFluorescenceData(string targetName)
        {
            if (m_thresholdResult == null)
                return;

            // The recalculation uses the model entry at the current PlateIndex and still runs when
            // no displayed row has this target, in which case its value is discarded.
            var newValue = m_thresholdResult.RecalculateThresholdFluorescence(MultiPlateRunScreenSetModel[PlateIndex], ThresholdTerm, targetName);

            var data = SelectedThresholdFluorescenceDataList.Where(p => p.Target == targetName);

            if (data != null && data.Count() > 0 && m_thresholdControlSettings != null)
            {
                var td = data.ElementAt(0);

                // update it
                td.ThresholdValue =newValue;
                m_thresholdControlSettings.UpdateThresholdDataVisibility();
                var undoRedoManager = m_experimentService.GetUndoRedoManager(Key, "PlateSetup"); 
                undoRedoManager.IsChanged = true;
            }
         
        }

        private void ResetSetting()
        {
            // Do this in foreach loop so no possible array index out of bounds exception could occur
            foreach (var data in SelectedThresholdFluorescenceDataList)
            {
                // Each call only changes a property of an existing row and never adds or removes
                // rows, so enumerating the collection here is not disturbed.
                RecalculateThresholdFluorescenceData(data.Target);
            }
        }

        #endregion

        public void AddAuditTrail(string log)
        {
            // Log lines are dropped when no auditor exists for this experiment Key.
            if (!AuditTrailService.ExperimentAuditorExists(Key))
                return;

            AuditTrailService.GetExperimentAuditor(Key).Write(log);
        }

        private void TermSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Reacts only to a FluorescenceTerm change that differs from the term already shown.
            if (e.PropertyName == "FluorescenceTerm" && this.ThresholdTerm != m_termSettings.FluorescenceTerm)
            {
                this.ThresholdTerm = m_termSettings.FluorescenceTerm;
                // The setter above has already queued a rebuild, so this queues a second one.
                PrepareFluorescenceDataList();
            }
        }

        private void ThresholdControlSettings_SettingsChanged(Object sender, ThresholdControlSettingsChangedEventArgs e)
        {
            PrepareFluorescenceDataList();

        }

        private void ThresholdResult_AnalysisResultChanged(object sender, AnalysisResultEventArgs e)
        {
            // Reads the recalculate flag and target from the threshold-specific event arguments.
            var threaArgs = e as ThresholdAnalysisResultEventArgs;
            UpdateThresholdControl(threaArgs.RecalculcateThreshold, threaArgs.Target);
        }

        private void GetUpdateLockState()
        {
            // Without settings there is nothing to display, and the current rows are left as they
            // are.
            if (m_thresholdControlSettings == null)
                return;

            var datalist = m_thresholdControlSettings.GetTermData(this.ThresholdTerm);

            if (datalist == null)
                return;

            List<ThresholdFluorescenceControlData> tdList = new List<ThresholdFluorescenceControlData>();

            foreach (var data in datalist)
            {
                // Null entries are skipped and only the first row for each target is kept, so
                // duplicates from the settings collapse to one row per target.
                if (data == null) continue;

                if (!tdList.Any(n => n.Target == data.Target))
                    tdList.Add(data);
            }


            bool update = false;

            // The list is replaced when the count differs or any new row is not already in the
            // current collection; for example, current rows A, B and new rows A, C have equal
            // counts but C is missing, so the list is replaced.
            if (tdList.Count != m_selectedThresholdFluorescenceDataList.Count)
            {
                update = true;
            }
            else
            {
                // next check if there are any different targets
                foreach (var target in tdList)
                {
                    if (!m_selectedThresholdFluorescenceDataList.Contains(target))
                    {
                        update = true;
                        break;
                    }
                }
            }


            // update the UI :

            if (update)
            {
                // The old collection is emptied before a new one is assigned, because the grid
                // needs a new collection instance to refresh.
                SelectedThresholdFluorescenceDataList.Clear();
                SelectedThresholdFluorescenceDataList =
                    new ObservableCollection<ThresholdFluorescenceControlData>(tdList);//we create new collection so datagrid can be updated
                RaisePropertyChanged(() => SelectedThresholdFluorescenceDataList);

            }
        }
    }
}
