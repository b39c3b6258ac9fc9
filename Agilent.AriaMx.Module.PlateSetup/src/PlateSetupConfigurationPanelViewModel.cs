/*
 * A plate-setup configuration panel view model that derives which settings sections to show from
 * the plate's protocol type and tracks whether any active well exists. It also decides whether the
 * panel is editable and exposes undo, redo, minimap and import commands. It overrides base-class
 * hooks for model setup, command creation and event subscription. In compliance mode, run-status
 * and read-only events recompute IsExperimentRunning, then IsExperimentReadonly, then IsEnabled,
 * in that order. Every IsEnabled assignment also refreshes the tooltip and calls a weakly held
 * child callback. The unsubscribe overrides release the aggregator tokens and selection-model
 * handlers that the initialisation code registered.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.AuditTrailServices;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.UndoRedo;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.PlateSetup
{
    /// <summary>
    /// NonShared creation policy gives every import its own view model instance, so each experiment
    /// panel keeps its own subscriptions and state.
    /// </summary>
    [System.ComponentModel.Composition.Export]
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    public class PlateSetupConfigurationPanelViewModel : PlateSetupViewModelBase
    {
        private bool m_showStandardQuantitiesSettings;
        private bool m_showAlleleSettings;
        private bool m_isStandardWellTypeSelected;
        private bool m_isValidWellTypeSelected;
        private bool m_isActiveWellExist;
        private bool m_isEnabled;
        private string m_propertiesContentGridToolTip;
        private bool m_isImportPlateSetupEnabled;
        private bool m_isExperimentReadonly;
        private bool m_isExperimentrunning;
        /// <summary>
        /// Held weakly so that this view model does not keep the callback's target alive; once that
        /// target is collected, the callback silently stops being invoked.
        /// </summary>
        private WeakReference m_notifyChildrenOfIsEnabledChange;
        /// <summary>
        /// The aggregator tokens are kept so UnsubscribeEventAggregatorEvents can remove exactly
        /// these subscriptions; the last two are only assigned in compliance mode.
        /// </summary>
        private SubscriptionToken m_updateHasInstrumentDataChangedEventToken;
        private SubscriptionToken m_experimentRunStopEventToken;
        private SubscriptionToken m_experimentReadOnlyStateChangedEventToken;
        private SubscriptionToken m_experimentRunStatusChangedEventToken;

        #region Constructors
        [System.ComponentModel.Composition.ImportingConstructor]
        public PlateSetupConfigurationPanelViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {
            // Import starts enabled; only the UpdateHasInstrumentDataEvent handler can later turn
            // it off.
            m_isImportPlateSetupEnabled = true;
            // Captured once here and read by the instrument-data handler, while other members read
            // ApplicationConfigurations.InComplianceMode directly.
            IsComplianceMode = ApplicationConfigurations.InComplianceMode;
            
        }
        #endregion

        #region ICommand Implementations

        /// <summary>
        /// The setter is private; the instance is created in InitializeCommands.
        /// </summary>
        public ICommand UndoCommand { get; private set; }

        public ICommand RedoCommand { get; private set; }

        public ICommand OpenMinimapCommand { get; set; }

        public ICommand ImportPlateSetupCommand { get; set; }

        #endregion

        #region public properties

        /// <summary>
        /// StandardQuantitiesSettings for PlateSetup
        /// </summary>
        public bool ShowStandardQuantitiesSettings
        {
            get
            {
                return m_showStandardQuantitiesSettings;
            }
            set
            {
                // Returning early on an unchanged value avoids raising PropertyChanged needlessly;
                // the other flag setters follow the same pattern.
                if (m_showStandardQuantitiesSettings == value)
                {
                    return;
                }
                m_showStandardQuantitiesSettings = value;
                RaisePropertyChanged(() => ShowStandardQuantitiesSettings);
            }
        }
        /// <summary>
        /// AlleleSettings for PlateSetup
        /// </summary>
        public bool ShowAlleleSettings
        {
            get
            {
                return m_showAlleleSettings;
            }
            set
            {
                if (m_showAlleleSettings == value)
                {
                    return;
                }
                m_showAlleleSettings = value;
                RaisePropertyChanged(() => ShowAlleleSettings);
            }
        }

        /// <summary>
        /// Gets and sets if at least one well of type Standard is selected.
        /// </summary>
        public bool IsStandardWellTypeSelected
        {
            get
            {
                return m_isStandardWellTypeSelected;
            }

            set
            {
                if (m_isStandardWellTypeSelected == value)
                {
                    return;
                }
                m_isStandardWellTypeSelected = value;
                RaisePropertyChanged(() => IsStandardWellTypeSelected);
            }
        }

        /// <summary>
        /// Gets and sets if at least one well of type none-empty is selected.
        /// </summary>
        public bool IsValidWellTypeSelected
        {
            get
            {
                return m_isValidWellTypeSelected;
            }

            set
            {
                if (m_isValidWellTypeSelected == value)
                {
                    return;
                }
                m_isValidWellTypeSelected = value;
                RaisePropertyChanged(() => IsValidWellTypeSelected);
            }
        }

        /// <summary>
        /// Gets and sets if at least one none-empty well exist
        /// </summary>
        public bool IsActiveWellExist
        {
            get
            {
                return m_isActiveWellExist;
            }

            set
            {
                if (m_isActiveWellExist == value)
                {
                    return;
                }
                m_isActiveWellExist = value;
                RaisePropertyChanged(() => IsActiveWellExist);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="PlateSetupConfigurationPanelViewModel"/> is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsEnabled
        {
            get
            {
                return m_isEnabled;
            }
            set
            {
                // These two calls come before the equality check, so the child callback and the
                // tooltip are refreshed on every assignment, even when the value does not change.
                RaiseNotifyChildrenOfIsEnabledChange(value);
                UpdatePropertiesContentGridToolTip(value);

                if (m_isEnabled == value)
                {
                    return;
                }

                m_isEnabled = value;

                RaisePropertyChanged(() => IsEnabled);
            }
        }

        public string PropertiesContentGridToolTip
        {
            get
            {
                return m_propertiesContentGridToolTip;
            }
            set
            {
                if (m_propertiesContentGridToolTip == value)
                {
                    return;
                }

                m_propertiesContentGridToolTip = value;

                RaisePropertyChanged(() => PropertiesContentGridToolTip);
            }
        }

        public bool IsImportPlateSetupEnabled
        {
            get
            {
                return m_isImportPlateSetupEnabled;
            }
            set
            {
                if (value == m_isImportPlateSetupEnabled)
                {
                    return;
                }

                m_isImportPlateSetupEnabled = value;

                RaisePropertyChanged(() => IsImportPlateSetupEnabled);
            }
        }
        /// <summary>
        /// This flag is set when the experiment is completed
        /// </summary>
        public bool IsExperimentCompleted { get; set; }

        /// <summary>
        /// Plain auto-property without change notification, set from the configuration in the
        /// constructor.
        /// </summary>
        public bool IsComplianceMode { get; set; }

        public bool IsExperimentReadonly
        {
            get 
            {
                return m_isExperimentReadonly;
            }
            set
            {
                if (m_isExperimentReadonly != value)
                {
                    m_isExperimentReadonly = value;
                    RaisePropertyChanged(() => IsExperimentReadonly);
                }
            }
        }

        /// <summary>
        /// Only the compliance-mode run-status handler assigns this, so outside compliance mode it
        /// stays false.
        /// </summary>
        public bool IsExperimentRunning
        {
            get
            {
                return m_isExperimentrunning;
            }
            set
            {
                if (m_isExperimentrunning != value)
                {
                    m_isExperimentrunning = value;
                    RaisePropertyChanged(() => IsExperimentRunning);
                }
            }
        }

        /// <summary>
        /// Propery to get and set the Action.
        /// </summary>
        public Action<bool> NotifyChildrenOfIsEnabledChange
        {
            get
            {
                if (m_notifyChildrenOfIsEnabledChange == null)
                {
                    return null;
                }

                // Target is null once the referenced delegate has been collected or when null was
                // stored, and the as-cast then also yields null.
                return m_notifyChildrenOfIsEnabledChange.Target as Action<bool>;
            }
            set
            {
                var action = value;
                // Assigning null still creates a WeakReference, but its Target is null, so the
                // getter returns null and RaiseNotifyChildrenOfIsEnabledChange returns early.
                this.m_notifyChildrenOfIsEnabledChange = new WeakReference(action);
            }
        }

        #endregion

        #region protected methods and properties

        protected override void InitializeNewPlateSetupModel()
        {
            // The allele-discrimination-quantification case is checked against
            // OriginalProtocolType, not CurrentProtocolType. For example, a plate whose current
            // type is Quantification but whose original type is that combined type shows both the
            // allele settings and, if no STANDARD filter applies, the standard-quantities
            // settings.
            ShowAlleleSettings = m_plateRunScreenSetModel.CurrentProtocolType ==
                    ProtocolType.AlleleDiscrimination || m_plateRunScreenSetModel.CurrentProtocolType == ProtocolType.AlleleDiscriminationAB ||
                    m_plateRunScreenSetModel.OriginalProtocolType == ProtocolType.AlleleDiscriminationQuantification;

            // The standard-quantities section is hidden whenever the protocol's well-type filters
            // already contain STANDARD, even for a quantification protocol.
            ShowStandardQuantitiesSettings = (m_plateRunScreenSetModel.CurrentProtocolType == ProtocolType.Quantification
                || m_plateRunScreenSetModel.CurrentProtocolType == ProtocolType.QRTPCR
                || m_plateRunScreenSetModel.CurrentProtocolType == ProtocolType.Presence_Absence
                || m_plateRunScreenSetModel.OriginalProtocolType == ProtocolType.AlleleDiscriminationQuantification
                || m_plateRunScreenSetModel.CurrentProtocolType == ProtocolType.ResultsReview)
                && !PlateProtocolModel.WellTypeFilters.Contains(QpcrWellType.STANDARD);

            // Both selection and boundary changes go to the same handler, so either one recomputes
            // IsActiveWellExist.
            ShallowPlateSelectionModel.SelectionChanged += ShallowPlateSelectionModel_SelectionChanged;
            ShallowPlateSelectionModel.BoundariesChanged += ShallowPlateSelectionModel_SelectionChanged;

            // Sets the initial active-well flag, since the handlers only react to later changes.
            GetActiveWellState();

            if (ApplicationConfigurations.InComplianceMode)
            {
                UpdateExperimentReadonlyState();
            }

            // Must run after UpdateExperimentReadonlyState because it reads IsExperimentReadonly.
            UpdateExperimentIsEnabledState();
        }

        protected override void InitializeCommands()
        {
            // Publishes this panel's Key with a null value. The command can execute only when the
            // multi-plate model exists and holds at least one plate.
            OpenMinimapCommand = new RelayCommand(n =>
            {
                if (m_eventAggregator != null)
                {
                    m_eventAggregator.GetEvent<OpenMinimapEvent>().Publish(new System.Collections.Generic.KeyValuePair<string, string>(Key, null));
                }
            },
                n => m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.PlateCount > 0);

            // Publishes this panel's Key paired with an empty string. The command can execute only
            // when import is enabled, at least one plate exists, and the first plate is not a
            // ResultsReview protocol. In addition, either the experiment type is multiple or the
            // first plate's state is Stopped, Completed, NotStarted or Idle. For example, a single
            // experiment whose first plate is Started or Paused cannot import.
            ImportPlateSetupCommand = new RelayCommand(n =>
            {
                if (m_eventAggregator != null)
                {
                    m_eventAggregator.GetEvent<ImportPlateSetupEvent>().Publish(Tuple.Create(Key, String.Empty));
                }
            },
             n => IsImportPlateSetupEnabled && m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.PlateCount != 0 &&
                  m_multiPlateRunScreenSetModel[0].CurrentProtocolType != ProtocolType.ResultsReview &&
                  (IsMultipleExperimentsType || m_multiPlateRunScreenSetModel[0].CurrentPlateRunState == PlateRunState.Stopped
                                                 || m_multiPlateRunScreenSetModel[0].CurrentPlateRunState ==
                                                 PlateRunState.Completed
                                                 || m_multiPlateRunScreenSetModel[0].CurrentPlateRunState ==
                                                 PlateRunState.NotStarted
                                                 || m_multiPlateRunScreenSetModel[0].CurrentPlateRunState ==
                                                 PlateRunState.Idle));

            // The published bool is true for undo and false for redo. In compliance mode with an
            // audit service present, an audit entry is also written.
            UndoCommand = new RelayCommand(n =>
            {
                m_eventAggregator.GetEvent<UndoRedoEvent>().Publish(new System.Collections.Generic.KeyValuePair<string, bool>(m_experimentService.SelectedExperimentKey, true));
                if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null)
                {
                    AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.Undo, LocalizationManager.GetLocalizedString("Undo")));
                }
            }, n =>
            {
                // Asks the undo manager of the selected experiment for the "PlateSetup" scope
                // whether undo is possible, and also requires the panel to be enabled, so a
                // disabled panel never undoes.
                var undoRedoManager = m_experimentService.GetUndoRedoManager(m_experimentService.SelectedExperimentKey,
                    "PlateSetup");

                return undoRedoManager.CanExecuteUndo && m_isEnabled;
            });

            RedoCommand = new RelayCommand(n =>
            {
                m_eventAggregator.GetEvent<UndoRedoEvent>().Publish(new System.Collections.Generic.KeyValuePair<string, bool>(m_experimentService.SelectedExperimentKey, false));
                if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null)
                {
                    AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.Undo, LocalizationManager.GetLocalizedString("Redo")));
                }
            }, n =>
            {
                // Same check as undo, but asks the manager whether redo is possible.
                var undoRedoManager = m_experimentService.GetUndoRedoManager(m_experimentService.SelectedExperimentKey,
                    "PlateSetup");

                return undoRedoManager.CanExecuteRedo && m_isEnabled;
            });
        }

        protected override void InitializeAggregateEvents()
        {
            // The base subscriptions are created first; the overrides below add to them.
            base.InitializeAggregateEvents();

            // Import is disabled only when the experiment has completed or stopped and compliance
            // mode is on; every other case re-enables it. Passing true keeps a strong reference to
            // the handler, which is why the token must be unsubscribed. The filter limits the
            // handler to events for this panel's Key.
            m_updateHasInstrumentDataChangedEventToken =
                m_eventAggregator.GetEvent<UpdateHasInstrumentDataEvent>()
                    .Subscribe(n =>
                    {
                        if (IsExperimentCompleted)
                        {
                            if (IsComplianceMode == true)
                                IsImportPlateSetupEnabled = false;
                            else
                                IsImportPlateSetupEnabled = true;
                        }
                        else
                            IsImportPlateSetupEnabled = true;

                    }, ThreadOption.UIThread, true, n => n.Key == Key);

            m_experimentRunStopEventToken = m_eventAggregator.GetEvent<ExperimentRunStopEvent>()
                .Subscribe(n =>
                {
                    // Stopped counts as completed here, so a stopped run also disables import in
                    // compliance mode.
                    IsExperimentCompleted = n.Value == PlateRunState.Completed || n.Value == PlateRunState.Stopped;
                }, ThreadOption.UIThread, true, n => n.Key == Key);

            // The read-only and run-status subscriptions exist only in compliance mode; the
            // unsubscribe code checks the same flag.
            if (ApplicationConfigurations.InComplianceMode)
            {
                m_experimentReadOnlyStateChangedEventToken = m_eventAggregator.GetEvent<ExperimentReadOnlyStateChangedEvent>()
                    .Subscribe(n =>
                    {
                        UpdateExperimentReadonlyState();
                        UpdateExperimentIsEnabledState();
                    }, ThreadOption.UIThread, true, n => n.Key == Key);

                m_experimentRunStatusChangedEventToken = m_eventAggregator.GetEvent<ExperimentRunStatusChangedEvent>()
                    .Subscribe(n =>
                    {
                        // Idle, Paused and Started count as running; every other state, such as
                        // Completed or Stopped, counts as not running.
                        switch (n.Value)
                        {
                            case PlateRunState.Idle:
                            case PlateRunState.Paused:
                            case PlateRunState.Started:
                                IsExperimentRunning = true;
                                break;
                            default:
                                IsExperimentRunning = false;
                                break;
                        }
                        // The order matters: the running flag feeds the read-only state, which in
                        // turn feeds IsEnabled.
                        UpdateExperimentReadonlyState();
                        UpdateExperimentIsEnabledState();
                    }, ThreadOption.UIThread, true, n => n.Key == Key);
            }
        }

        /// <summary>
        /// In internal mode on a ResultsReview protocol, the panel is editable when the experiment
        /// is not read-only, a plate exists and the first plate has instrument data. Otherwise a
        /// ResultsReview protocol is never editable, and any other protocol is editable when the
        /// experiment is not read-only and at least one plate exists.
        /// </summary>
        private void UpdateExperimentIsEnabledState()
        {
            //temporary change for allow the edit in All ResultReview page
            if (ApplicationConfigurations.IsInternalMode &&
                m_plateRunScreenSetModel != null &&
                m_plateRunScreenSetModel.CurrentProtocolType == ProtocolType.ResultsReview)
            {
                IsEnabled = !IsExperimentReadonly && MultiPlateRunScreenSetModel != null &&
                            MultiPlateRunScreenSetModel.PlateCount > 0 &&
                            MultiPlateRunScreenSetModel[0].PlateRunInstrumentData.HaveData;
            }
            else
            {
                IsEnabled = !IsExperimentReadonly && m_plateRunScreenSetModel.CurrentProtocolType != ProtocolType.ResultsReview
                    && MultiPlateRunScreenSetModel != null && MultiPlateRunScreenSetModel.PlateCount > 0;
            }
        }

        private void UpdateExperimentReadonlyState()
        {
            // A running experiment is read-only even if its compliance record is not. Without a
            // compliance record, only the running state counts.
            var complianceExperimentInfo = ((IExtendedExperimentContainer)m_experimentContainer).GetComplianceExperiment(Key) as ComplianceExperimentInfo;
            if (complianceExperimentInfo != null)
            {
                IsExperimentReadonly = complianceExperimentInfo.IsExperimentReadonly || IsExperimentRunning;
            }
            else
            {
                IsExperimentReadonly = IsExperimentRunning;
            }
        }

        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();
            // Each token is cleared after unsubscribing, so a second call skips work already done.
            if (m_eventAggregator != null)
            {
                if (m_updateHasInstrumentDataChangedEventToken != null)
                {
                    m_eventAggregator.GetEvent<UpdateHasInstrumentDataEvent>().Unsubscribe(m_updateHasInstrumentDataChangedEventToken);
                    m_updateHasInstrumentDataChangedEventToken = null;
                }
                if (m_experimentRunStopEventToken != null)
                {
                    m_eventAggregator.GetEvent<ExperimentRunStopEvent>().Unsubscribe(m_experimentRunStopEventToken);
                    m_experimentRunStopEventToken = null;
                }
                // Mirrors the compliance-mode condition used when subscribing; a token is null if
                // that subscription was never made.
                if (ApplicationConfigurations.InComplianceMode)
                {
                    if (m_experimentReadOnlyStateChangedEventToken != null)
                    {
                        m_eventAggregator.GetEvent<ExperimentReadOnlyStateChangedEvent>()
                            .Unsubscribe(m_experimentReadOnlyStateChangedEventToken);
                        m_experimentReadOnlyStateChangedEventToken = null;
                    }
                    if (m_experimentRunStatusChangedEventToken != null)
                    {
                        m_eventAggregator.GetEvent<ExperimentRunStatusChangedEvent>()
                            .Unsubscribe(m_experimentRunStatusChangedEventToken);
                        m_experimentRunStatusChangedEventToken = null;
                    }
                }
            }            
        }

        #endregion
     
        #region private methods

        /// <summary>
        /// Gets the state of the active well.
        /// </summary>
        private void GetActiveWellState()
        {
            // A negative index from GetActiveWell means no active well. When the selection model
            // is null, the flag keeps its previous value.
            if (ShallowPlateSelectionModel != null)
            {
                var activeWell = ShallowPlateSelectionModel.GetActiveWell(true);
                IsActiveWellExist = activeWell >= 0;
            }
        }

        /// <summary>
        /// Detaches the two selection-model handlers added in InitializeNewPlateSetupModel, after
        /// the base class has run its own cleanup.
        /// </summary>
        public override void UnsubscribeEvents()
        {
            base.UnsubscribeEvents();

            if(ShallowPlateSelectionModel != null)
            {
                ShallowPlateSelectionModel.SelectionChanged -= ShallowPlateSelectionModel_SelectionChanged;
                ShallowPlateSelectionModel.BoundariesChanged -= ShallowPlateSelectionModel_SelectionChanged;
            }
        }

        /// <summary>
        /// An enabled panel has no tooltip. A disabled panel shows the read-only message if
        /// running, else the no-plate message if no plates exist, else the read-only message if the
        /// compliance record is read-only. For example, a disabled ResultsReview plate that is
        /// neither running nor read-only gets no tooltip.
        /// </summary>
        private void UpdatePropertiesContentGridToolTip(bool isEnabled)
        {
            if (isEnabled)
            {
                PropertiesContentGridToolTip = null;
            }
            else
            {
                // The tooltip is reset first so that a disabled state matching no branch below
                // ends with no tooltip.
                PropertiesContentGridToolTip = null;
                // Reads the backing field directly; it is only set by the compliance-mode
                // run-status handler.
                if (m_isExperimentrunning)
                {
                    PropertiesContentGridToolTip = LocalizationManager.GetLocalizedString("ExperimentPlateIsReadOnly");
                }
                else if (MultiPlateRunScreenSetModel == null || MultiPlateRunScreenSetModel.PlateCount <= 0)
                {
                    PropertiesContentGridToolTip = LocalizationManager.GetLocalizedString("NoPlateAvailable");
                }
                else
                {
                    var complianceExperimentInfo = ((IExtendedExperimentContainer)m_experimentContainer).GetComplianceExperiment(Key) as ComplianceExperimentInfo;
                    if (complianceExperimentInfo != null && complianceExperimentInfo.IsExperimentReadonly)
                    {
                        PropertiesContentGridToolTip = LocalizationManager.GetLocalizedString("ExperimentPlateIsReadOnly");
                    }
                }
            }
        }

        /// <summary>
        /// Returns quietly when no callback was set or its target has been collected; otherwise it
        /// calls the callback with the new enabled value.
        /// </summary>
        private void RaiseNotifyChildrenOfIsEnabledChange(bool isEnabled)
        {
            if (m_notifyChildrenOfIsEnabledChange == null || m_notifyChildrenOfIsEnabledChange.Target == null)
            {
                return;
            }

            var action = m_notifyChildrenOfIsEnabledChange.Target as Action<bool>;

            if (action != null)
            {
                action(isEnabled);
            }
        }

        /// <summary>
        /// Handles the SelectionChanged event of the ShallowPlateSelectionModel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ShallowPlateSelectionModel_SelectionChanged(object sender, EventArgs e)
        {
            // Any exception from the refresh is discarded, leaving IsActiveWellExist at its
            // previous value.
            try
            {
                GetActiveWellState();
            }
            catch
            {
            }
        }

        #endregion

    }
}
