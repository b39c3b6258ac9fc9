/*
 * Assigns replicate set numbers to the selected wells of a plate protocol and reports replicate
 * sets whose wells disagree. User input arrives through bound properties. A typed replicate number
 * is written to every selected well that has a type. A wells-per-set value, together with a
 * direction, numbers the selection in runs. Auto-increment publishes the next number for the mouse
 * cursor. Protocol events and event aggregator events, filtered to this instance's Key, drive
 * revalidation, control enablement and the display of the active well's replicate number. Bulk
 * writes raise ValueIsAdjusting and run inside an undo/redo action, while
 * m_isShowingActiveWellInfo and m_ignoreAuditTrail tell the setters when a change comes from code
 * rather than from the user.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Windows.Controls;
using System.Windows.Input;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.AuditTrailServices;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Math;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Microsoft.Practices.Prism.Events;
using IElementCollection = Agilent.AriaMx.ModelNew.Generic.GeneralNew.IElementCollection;
using IElementGrid = Agilent.AriaMx.ModelNew.Generic.GeneralNew.IElementGrid;
using Agilent.AriaMx.Module.PlateSetup.Events;

namespace Agilent.AriaMx.Module.PlateSetup
{
    /// <summary>
    /// MEF exports this view model with NonShared creation, so every import gets its own instance;
    /// the per-instance subscription tokens and the Key filters depend on that.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ReplicatesSettingPanelViewModel : PlateSetupViewModelBase
    {
        #region Fields

        /// <summary>
        /// Upper limit for replicate numbers, used by UpdateReplicateNumberChanged and by
        /// horizontal auto-assignment. The initializer sets 399, and only the parameterless
        /// constructor replaces it from configuration.
        /// </summary>
        private readonly int r_maxReplicateNumber = 399;

        private bool m_isParentPanelEnabled = true;

        /// <summary>
        /// While true, the IsManualAssignSelected and ReplicateNumber setters write no audit entry;
        /// it is raised only while InitializeNewPlateSetupModel resets the panel.
        /// </summary>
        private bool m_ignoreAuditTrail;

        /// <summary>
        /// Holds the latest UndoRedoTriggeredEvent value; while true, ValidateReplicateSets returns
        /// without checking.
        /// </summary>
        private bool m_isPerformingUndoRedo;

        /// <summary>
        /// Tokens from the subscriptions in InitializeAggregateEvents; each is released and set to
        /// null in UnsubscribeEventAggregatorEvents.
        /// </summary>
        private SubscriptionToken m_plateSetupGridContextMenuItemSelectedToken;
        private SubscriptionToken m_selectedWellTypeChangedToken;
        private SubscriptionToken m_convertedExperimentToken;
        private SubscriptionToken m_normalizerDyeChangedToken;
        private SubscriptionToken m_updateUIOnUndoRedoEventToken;
        private SubscriptionToken m_undoRedoTriggeredEventToken;

        #endregion

        #region Attributes

        private bool m_isManualAssisgnSelected;
        private bool m_isAutoAssignSelected;
        private bool m_isAutoIncrementChecked;
        private Orientation m_orientation;
        private decimal? m_wellPerReplicateSet;
        private decimal? m_replicateNumber;
        private bool m_isConfigurationEnabled;
        private string m_configurationToolTip;
        private bool m_isReplicateSetsInvalid;
        private string m_invalidReplicateErrorMessage;
        private string m_replicateWellTypeError;
        private string m_replicateOpticalPathError;
        private string m_replicateNormalizerError;
        /// <summary>
        /// True only during UpdateActiveWellSelection, so copying the active well's replicate into
        /// ReplicateNumber neither audits nor re-applies the number to the selection.
        /// </summary>
        private bool m_isShowingActiveWellInfo;
        private bool m_isAutoIncrementToggleButtonFocused;

        #endregion

        #region Properties

        public int MaxReplicateNumber
        {
            get { return r_maxReplicateNumber; }
        }

        /// <summary>
        /// Assigned from outside; the ClearReplicate context menu handler calls it without a null
        /// check, so it must be set before that item can be chosen.
        /// </summary>
        public Action ClearReplicateAction
        {
            get;
            set;
        }

        public bool IsManualAssignSelected
        {
            get { return m_isManualAssisgnSelected; }
            set
            {
                // Ignores the change unless this panel's experiment is the selected one, so a
                // binding update from an inactive panel neither changes nor audits the value.
                if (Key != m_experimentService.SelectedExperimentKey)
                {
                    return;
                }

                if (value == m_isManualAssisgnSelected)
                {
                    return;
                }

                // The audit entry is composed from the old value before the field is overwritten.
                if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null && !m_ignoreAuditTrail)
                {
                    AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.ReplicateSetWells, AuditProperty.IsManualAssignSelected, m_isManualAssisgnSelected, TwoStateMode.StringValue));
                }

                m_isManualAssisgnSelected = value;
                RaisePropertyChanged(() => IsManualAssignSelected);
            }
        }

        public bool IsAutoAssignSelected
        {
            get { return m_isAutoAssignSelected; }
            set
            {
                if (Key != m_experimentService.SelectedExperimentKey)
                {
                    return;
                }

                if (value == m_isAutoAssignSelected)
                {
                    return;
                }

                m_isAutoAssignSelected = value;
                RaisePropertyChanged(() => IsAutoAssignSelected);
                // Any change of assignment mode turns auto-increment off; if it was on, that
                // setter then runs ChangeReplicateClick.
                IsAutoIncrementChecked = false;
            }
        }

        public bool IsAutoIncrementToggleButtonFocused
        {
            get { return m_isAutoIncrementToggleButtonFocused; }
            set
            {
                if (value == m_isAutoIncrementToggleButtonFocused)
                {
                    return;
                }
                m_isAutoIncrementToggleButtonFocused = value;
                RaisePropertyChanged(() => IsAutoIncrementToggleButtonFocused);
            }
        }

        public bool IsAutoIncrementChecked
        {
            get { return m_isAutoIncrementChecked; }
            set
            {
                if (value == m_isAutoIncrementChecked)
                {
                    return;
                }

                m_isAutoIncrementChecked = value;
                RaisePropertyChanged(() => IsAutoIncrementChecked);
                // Each toggle publishes a ChangeMouseCursorEvent carrying the new state and the
                // protocol's next replicate number.
                ChangeReplicateClick();
            }
        }

        public bool IsReplicateSetsInValid
        {
            get { return m_isReplicateSetsInvalid; }
            set
            {
                // The message is rebuilt on every set, even when the flag does not change, so it
                // follows edits that leave the plate still invalid.
                InvalidReplicateErrorMessage = value ? GetInvalidReplicateErrorMessage() : string.Empty;
                if (value == m_isReplicateSetsInvalid)
                {
                    return;
                }

                m_isReplicateSetsInvalid = value;
                RaisePropertyChanged(() => IsReplicateSetsInValid);
            }
        }

        public bool IsConfigurationEnabled
        {
            get { return m_isConfigurationEnabled; }
            set
            {
                // There is no equality check, so every set raises PropertyChanged and refreshes
                // ConfigurationToolTip, which also depends on IsParentPanelEnabled and the active
                // well.
                m_isConfigurationEnabled = value;
                RaisePropertyChanged(() => IsConfigurationEnabled);
                UpdateConfigurationToolTip();
            }
        }

        public string ConfigurationToolTip
        {
            get { return m_configurationToolTip; }
            set
            {
                if (m_configurationToolTip == value)
                {
                    return;
                }
                m_configurationToolTip = value;
                RaisePropertyChanged(() => ConfigurationToolTip);
            }
        }

        public Orientation Orientation
        {
            get { return m_orientation; }
            set
            {
                if (m_orientation == value)
                    return;

                m_orientation = value;
                RaisePropertyChanged(() => Orientation);

                // In compliance mode the direction is logged as a two-state value: true for
                // horizontal, false for vertical.
                if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null)
                {
                    if (m_orientation == Orientation.Horizontal)
                        AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.ReplicateSetWells, AuditProperty.DirectionOfAssignment, true, TwoStateMode.HorizontalVertical));
                    else
                        AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.ReplicateSetWells, AuditProperty.DirectionOfAssignment, false, TwoStateMode.HorizontalVertical));
                }

                // Re-runs the assignment with the current wells-per-set, so the selection is
                // renumbered in the new direction. A null WellPerReplicateSet prints as an empty
                // string and also takes this branch; AssignReplicatesOnPlate then has no number to
                // parse and assigns nothing.
                if (string.IsNullOrEmpty(WellPerReplicateSet.ToString()) || WellPerReplicateSet != 0)
                {
                    AssignReplicatesOnPlate(WellPerReplicateSet);
                    return;
                }
                WellPerReplicateSet = 0;
            }
        }

        public decimal? WellPerReplicateSet
        {
            get { return m_wellPerReplicateSet; }
            set
            {
                if (m_wellPerReplicateSet == value)
                    return;

                // Zero is stored as null, so an empty box and 0 are the same state. For example,
                // EnableAllControls(false) writes 0 and the field becomes null.
                if (value == 0)
                    value = null;

                // Only changes to a non-null value are audited; the entry holds the old and new
                // values as text.
                if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null && value != null)
                {
                    AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.ReplicateSetWells, AuditPropertyType.WellPerReplicateSet, m_wellPerReplicateSet.ToString(), value.ToString()));
                }

                m_wellPerReplicateSet = value;

                RaisePropertyChanged(() => WellPerReplicateSet);
                // Every accepted change at once renumbers the selected wells inside its own
                // undo/redo action.
                AssignReplicatesOnPlate(m_wellPerReplicateSet);
            }
        }

        public decimal? ReplicateNumber
        {
            get { return m_replicateNumber; }

            set
            {
                if (m_replicateNumber == value)
                    return;

                // As with WellPerReplicateSet, 0 becomes null; UpdateActiveWellSelection relies on
                // this to show an empty box for wells without a set.
                if (value == 0)
                    value = null;

                if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null && value != null && !m_isShowingActiveWellInfo && !m_ignoreAuditTrail)
                {
                    AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.ReplicateSetWells, AuditPropertyType.AssignReplicate, m_replicateNumber.ToString(), value.ToString()));
                }

                m_replicateNumber = value;

                // The number is written to the selection before PropertyChanged is raised. The
                // call returns early for null, and also when the value came from the active well
                // display.
                UpdateReplicateNumberChanged();
                RaisePropertyChanged(() => ReplicateNumber);
            }
        }

        public string InvalidReplicateErrorMessage
        {
            get { return m_invalidReplicateErrorMessage; }
            set
            {
                if (value == m_invalidReplicateErrorMessage)
                {
                    return;
                }
                m_invalidReplicateErrorMessage = value;
                RaisePropertyChanged(() => InvalidReplicateErrorMessage);
            }
        }

        // This property to used to mark the parent panel is enabled or not, since IsConfigurationEnabled 
        // is used to disabled configuration only not the whole panel.
        public bool IsParentPanelEnabled
        {
            get { return m_isParentPanelEnabled; }
            set
            {
                // Like IsConfigurationEnabled, this always notifies and refreshes the tooltip,
                // because the tooltip is shown only while the parent panel is enabled.
                m_isParentPanelEnabled = value;
                RaisePropertyChanged(() => IsParentPanelEnabled);
                UpdateConfigurationToolTip();
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Gets ClearReplicateCommand.
        /// </summary>
        public ICommand ClearReplicateCommand { get; private set; }

        #endregion

        #region Constructors and Destructor

        public ReplicatesSettingPanelViewModel()
        {
            // Reads the optional MaxReplicateNumber setting and uses "399" when it is absent. If
            // the text cannot be parsed, TryParse sets the limit to 0. A readonly field may be
            // written here because this is a constructor.
            int.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("MaxReplicateNumber") ?? "399", out r_maxReplicateNumber);

            //Set Default View
            m_orientation = Orientation.Horizontal;
            // The fields are set directly, bypassing the setters, so no audit entry and no plate
            // assignment happens at construction.
            m_wellPerReplicateSet = 1;
        }

        /// <summary>
        /// The importing constructor chains only to the base, not to the parameterless constructor.
        /// Instances built this way keep the initializer limit of 399, a null wells-per-set and the
        /// default Orientation value.
        /// </summary>
        [ImportingConstructor]
        public ReplicatesSettingPanelViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {
        }

        #endregion

        /// <summary>
        /// Unsubscribes the events.
        /// </summary>
        public override void UnsubscribeEvents()
        {
            // Base cleanup runs first, then the two handlers attached in
            // InitializeNewPlateSetupModel are detached; each step is guarded because the models
            // may never have been set.
            base.UnsubscribeEvents();

            if (PlateProtocolModel != null)
            {
                // Catch manual assigned change event, so when plate run opens, it can react.
                PlateProtocolModel.ElementChanged -= PlateProtocolModel_ElementChanged;
            }

            if (PlateSetupScreenModel != null && PlateSetupScreenModel.PlateProtocol != null)
            {
                PlateSetupScreenModel.PlateProtocol.PropertyChanged -= PlateProtocolPropertyChanged;
            }
        }

        #region Protected Methods

        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();

            // The handler stores the flag and validates at once, so validation is skipped while
            // undo/redo runs and happens once when the flag returns to false. Subscriptions here
            // keep a strong reference, which is why every token must be released explicitly.
            m_undoRedoTriggeredEventToken = m_eventAggregator.GetEvent<UndoRedoTriggeredEvent>().Subscribe(n => { m_isPerformingUndoRedo = n.Value; ValidateReplicateSets(); }, ThreadOption.PublisherThread, true, n => n.Key == Key);

            m_updateUIOnUndoRedoEventToken = m_eventAggregator.GetEvent<UpdateUIOnUndoRedoEvent>().Subscribe(n =>
                                                                                                           {
                                                                                                               // When undo/redo restores the wells-per-set field,
                                                                                                               // the box is cleared; the setter then calls
                                                                                                               // AssignReplicatesOnPlate with null, which renumbers
                                                                                                               // nothing.
                                                                                                               if (n.Value == "WellPerReplicateSet")
                                                                                                                   WellPerReplicateSet = null;
                                                                                                           }, ThreadOption.PublisherThread, true, n => n.Key == Key);

            m_selectedWellTypeChangedToken = m_eventAggregator.GetEvent<SelectedWellTypeChangedEvent>()
                                                              .Subscribe(n =>
                                                              {
                                                                  // Configuration is enabled only for well types other
                                                                  // than BLANK and NULL; the setter also refreshes the
                                                                  // tooltip.
                                                                  IsConfigurationEnabled = (n.Value != QpcrWellType.BLANK) && (n.Value != QpcrWellType.NULL);
                                                              },
                                                                         ThreadOption.PublisherThread,
                                                                         true,
                                                                         n => n.Key == Key
                                                                 );

            // Runs on the UI thread. The auto-increment item flips the setting, which publishes
            // the cursor event, and focuses the toggle button when switched on. The clear item
            // delegates to ClearReplicateAction.
            m_plateSetupGridContextMenuItemSelectedToken = m_eventAggregator.GetEvent<PlateSetupContextMenuItemSelectedEvent>().Subscribe(n =>
                                                                                                                                               {
                                                                                                                                                   if (PlateSetupWellContextMenuItems.AutoIncrement == n.Value)
                                                                                                                                                   {
                                                                                                                                                       IsAutoIncrementChecked = !IsAutoIncrementChecked;
                                                                                                                                                       if (IsAutoIncrementChecked)
                                                                                                                                                       {
                                                                                                                                                           IsAutoIncrementToggleButtonFocused = true;

                                                                                                                                                       }
                                                                                                                                                   }
                                                                                                                                                   else if (PlateSetupWellContextMenuItems.ClearReplicate == n.Value)
                                                                                                                                                   {
                                                                                                                                                       ClearReplicateAction();
                                                                                                                                                   }
                                                                                                                                               }, ThreadOption.UIThread, true, n => n.Key == Key);

            // After an experiment conversion, the panel returns to manual mode with no number and
            // no error, then shows the active well again.
            m_convertedExperimentToken = m_eventAggregator.GetEvent<UpdateConvertedExperimentEvent>().Subscribe(n =>
            {
                IsManualAssignSelected = true;
                ReplicateNumber = null;
                IsReplicateSetsInValid = false;
                UpdateActiveWellSelection();
            }, ThreadOption.UIThread, true, n => n.Key == Key);

            // Normalizer dyes are part of replicate validation (see GetReplicateErrorInfo), so a
            // dye change re-checks the sets.
            m_normalizerDyeChangedToken =  m_eventAggregator.GetEvent<NormalizerDyeChangedEvent>().Subscribe(n =>
            {
                ValidateReplicateSets();
            }, ThreadOption.UIThread, true, n => n.Key == Key);
        }

        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();

            // Without an aggregator, the tokens cannot be released through it, so the method stops
            // here.
            if (m_eventAggregator == null)
            {
                return;
            }

            if (m_updateUIOnUndoRedoEventToken != null)
            {
                m_eventAggregator.GetEvent<UpdateUIOnUndoRedoEvent>().Unsubscribe(m_updateUIOnUndoRedoEventToken);
                m_updateUIOnUndoRedoEventToken = null;
            }

            if (m_selectedWellTypeChangedToken != null)
            {
                m_eventAggregator.GetEvent<SelectedWellTypeChangedEvent>().Unsubscribe(m_selectedWellTypeChangedToken);
                m_selectedWellTypeChangedToken = null;
            }

            if (m_plateSetupGridContextMenuItemSelectedToken != null)
            {
                m_eventAggregator.GetEvent<PlateSetupContextMenuItemSelectedEvent>().Unsubscribe(m_plateSetupGridContextMenuItemSelectedToken);
                m_plateSetupGridContextMenuItemSelectedToken = null;
            }

            if (m_convertedExperimentToken != null)
            {
                m_eventAggregator.GetEvent<UpdateConvertedExperimentEvent>().Unsubscribe(m_convertedExperimentToken);
                m_convertedExperimentToken = null;
            }

            if (m_normalizerDyeChangedToken != null)
            {
                m_eventAggregator.GetEvent<NormalizerDyeChangedEvent>().Unsubscribe(m_normalizerDyeChangedToken);
                m_normalizerDyeChangedToken = null;
            }
            
            if (m_undoRedoTriggeredEventToken != null)
            {
                m_eventAggregator.GetEvent<UndoRedoTriggeredEvent>().Unsubscribe(m_undoRedoTriggeredEventToken);
                m_undoRedoTriggeredEventToken = null;
            }
        }
        

        protected override void InitializeCommands()
        {
            // Execution does nothing; the view performs the clearing. The command only supplies
            // CanExecute, which is true when a selected well already belongs to a set.
            ClearReplicateCommand = new RelayCommand(p =>
            {
                //Nothing to do here, call back in PlateSetup view.
            }, n =>
            {
                return IsSelectedWellsContainsReplicate();
            });
        }

        private bool IsSelectedWellsContainsReplicate()
        {
            // Returns false when there is no plate or any model is missing, which keeps the
            // command disabled.
            if (m_multiPlateRunScreenSetModel == null || m_multiPlateRunScreenSetModel.PlateCount == 0 || PlateSetupScreenModel == null || PlateSetupScreenModel.ShallowPlateSelection == null || PlateSetupScreenModel.PlateProtocol == null)
            {
                return false;
            }

            IntegerVector selectedWells = PlateSetupScreenModel.ShallowPlateSelection.GetSelectedWells();

            for (int i = 0; i < selectedWells.Length; i++)
            {
                // -1 marks a well without a replicate set; the first selected well with any other
                // index is enough.
                if (PlateSetupScreenModel.PlateProtocol[selectedWells[i]].ReplicateIndex != -1)
                {
                    return true;
                }
            }

            return false;
        }

        protected override void InitializeNewPlateSetupModel()
        {
            // Suppresses audit entries for the resets below, which are not user edits.
            m_ignoreAuditTrail = true;

            // Removing before adding keeps a single subscription when the same models are
            // initialized again; removing a handler that is not attached has no effect.
            PlateProtocolModel.ElementChanged -= PlateProtocolModel_ElementChanged;
            PlateSetupScreenModel.PlateProtocol.PropertyChanged -= PlateProtocolPropertyChanged;

            PlateProtocolModel.ElementChanged += PlateProtocolModel_ElementChanged;
            PlateSetupScreenModel.PlateProtocol.PropertyChanged += PlateProtocolPropertyChanged;

            IsManualAssignSelected = true;
            ReplicateNumber = null;

            // Order matters: validation runs before UpdateActiveWellSelection, so if the active
            // well has no type, EnableAllControls(false) clears the invalid flag last and the
            // error does not show.
            ValidateReplicateSets();
            UpdateActiveWellSelection();

            m_ignoreAuditTrail = false;
        }

        protected override void PlateIndexChanged()
        {
            ValidateReplicateSets();
        }

        #endregion

        #region Private Methods

        private void PlateProtocolPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only ActiveWellIndex changes matter here: the panel revalidates, recomputes
            // enablement and shows the new active well's replicate number.
            if (e.PropertyName == "ActiveWellIndex")
            {
                ValidateReplicateSets();
                UpdateEnableControlsStatus();
                UpdateActiveWellSelection();
            }
        }

        /// <summary>
        /// Plates the protocol model_ element changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ElementChangedEventArgs" /> instance containing the event data.</param>
        private void PlateProtocolModel_ElementChanged(object sender, ElementChangedEventArgs e)
        {
            // ChangeReplicate and the auto-assign methods raise ValueIsAdjusting during bulk
            // edits, so per-well events raised during them are ignored here, as are HRM
            // manual-call events.
            if (PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting)
            {
                return;
            }

            if (e.IsHRMManulCallChangedEventArgs())
            {
                return;
            }

            ValidateReplicateSets();

            // For a single-well change, the displayed number is refreshed only when the active
            // well's own replicate index changed; other well changes only update enablement.
            if (e is ItemChangedEventArgs<IPlateProtocolWell>)
            {
                var args = e as ItemChangedEventArgs<IPlateProtocolWell>;

                UpdateEnableControlsStatus();

                if (args.Index == PlateSetupScreenModel.PlateProtocol.ActiveWellIndex && args.CauseEventArgs is ReplicateIndexChangedEventArgs)
                {
                    UpdateActiveWellSelection();
                }
            }
            else if (e != null)
            {
                // Any other non-null event refreshes both enablement and the active well display.
                UpdateEnableControlsStatus();

                UpdateActiveWellSelection();
            }

            return;
        }

        private void ValidateReplicateSets()
        {
            // Ignore replicate validation when performing undo or redo.
            if (m_isPerformingUndoRedo)
            {
                return;
            }
            // The sets are invalid when the protocol reports at least one invalid replicate; the
            // setter then rebuilds the error message.
            IsReplicateSetsInValid = PlateSetupScreenModel.PlateProtocol.GetInvalidReplicates().Length > 0;
        }

        private void AssignReplicatesOnPlate(decimal? replicateWellsPerSet)
        {
            try
            {
                // Null passes this check; the parse below then fails on the empty string, so only
                // an empty undo action results.
                if (!replicateWellsPerSet.HasValue && replicateWellsPerSet == 0) return;

                // The whole assignment is one undo/redo action, and EndAction in finally closes it
                // even if the assignment throws.
                m_experimentService.GetUndoRedoManager(Key, "PlateSetup").StartAction();

                if (Orientation == Orientation.Horizontal)
                {
                    int wellsPerSet;
                    // A whole decimal prints without a fraction and parses. A value such as 2.5
                    // fails to parse, so nothing is assigned.
                    if (int.TryParse(replicateWellsPerSet.ToString(), out wellsPerSet))
                        AutoAssignReplicateNumbersHorizontally(wellsPerSet);
                }
                else
                {
                    int wellsPerSet;
                    if (int.TryParse(replicateWellsPerSet.ToString(), out wellsPerSet))
                        AutoAssignReplicateNumbersVertically(wellsPerSet);
                }
            }
            finally
            {
                m_experimentService.GetUndoRedoManager(Key, "PlateSetup").EndAction();
            }
        }

        private void UpdateActiveWellSelection()
        {
            // While this flag is set, the ReplicateNumber setter skips auditing and
            // UpdateReplicateNumberChanged returns before writing. Showing the active well
            // therefore never renumbers wells.
            m_isShowingActiveWellInfo = true;

            IPlateProtocolWell well = PlateSetupScreenModel.PlateProtocol.GetActiveWell();

            if (well != null && well.WellType != null)
            {
                EnableAllControls(true);

                // Indexes of 0 or -1 mean no set; writing 0 makes the setter store null, which
                // shows an empty box.
                if (well.ReplicateIndex > 0)
                {
                    ReplicateNumber = well.ReplicateIndex;
                }
                else
                {
                    ReplicateNumber = 0;
                }
            }
            else
            {
                // With no active well or no well type, the controls are disabled and the number
                // and wells-per-set boxes are cleared.
                EnableAllControls(false);
            }

            m_isShowingActiveWellInfo = false;
        }

        private void ChangeReplicateClick()
        {
            try
            {
                // The cursor event carries the auto-increment state and the protocol's next
                // replicate number as the first number to place.
                var replicateSettingInfo = new ReplicatesSettingInfo
                                           {
                                               IsAutoIncrementActivated = IsAutoIncrementChecked,
                                               CurrentReplicateNumber = PlateSetupScreenModel.PlateProtocol.GetNextReplicateNumber()
                                           };

                // An undo action is opened here only when auto-increment is on.
                if (IsAutoIncrementChecked)
                    m_experimentService.GetUndoRedoManager(Key, "PlateSetup").StartAction();

                PublishChangeMouseCursorEvent(replicateSettingInfo);
            }
            finally
            {
                m_experimentService.GetUndoRedoManager(Key, "PlateSetup").EndAction();
            }
        }

        private void PublishChangeMouseCursorEvent(ReplicatesSettingInfo info)
        {
            // Publishing is skipped when there is no aggregator. The payload pairs this panel's
            // Key with the info, so subscribers can tell which experiment it belongs to.
            if (m_eventAggregator != null)
            {
                m_eventAggregator.GetEvent<ChangeMouseCursorEvent>().Publish(new KeyValuePair<string, ReplicatesSettingInfo>(Key, info));
            }
        }

        private void EnableAllControls(bool enable)
        {
            // Disabling also clears the error flag and both number boxes, since 0 becomes null in
            // both setters. Clearing WellPerReplicateSet calls AssignReplicatesOnPlate(null),
            // which assigns nothing.
            IsConfigurationEnabled = enable;

            if (!IsConfigurationEnabled)
            {
                // enable is false on this path, so this clears the invalid flag and, through its
                // setter, the error message.
                IsReplicateSetsInValid = enable;
                ReplicateNumber = 0;
                WellPerReplicateSet = 0;
            }
        }
        
        private void UpdateEnableControlsStatus()
        {
            IPlateProtocolWell well = PlateSetupScreenModel.PlateProtocol.GetActiveWell();

            // With no active well, enablement is left as it is. Controls are enabled only when the
            // active well has a type and at least one well is selected.
            if (well != null)
            {
                if (well.WellType == null || !PlateSetupScreenModel.ShallowPlateSelection.IsAnyWellSelected())
                {
                    EnableAllControls(false);
                }
                else
                {
                    EnableAllControls(true);
                }
            }
        }

        /// <summary>
        /// To change the replicate number.
        /// </summary>
        private void UpdateReplicateNumberChanged()
        {
            int val;
            // Null and 0 are not applied. Example: typing 5 sets the selected typed wells to 5 and
            // moves the cursor number to 6; at the limit of 399, the cursor stays at 399.
            if (ReplicateNumber.HasValue && ReplicateNumber != 0)
            {
                // The decimal is parsed from its text before the active-well check.
                val = int.Parse(ReplicateNumber.ToString());
                if (m_isShowingActiveWellInfo)
                {
                    return;
                }

                // Negative numbers are ignored.
                if (val > 0)
                {
                    try
                    {
                        // Writing to the selected wells is one undo/redo action.
                        m_experimentService.GetUndoRedoManager(Key, "PlateSetup").StartAction();
                        ChangeReplicate(val);
                    }
                    finally
                    {
                        m_experimentService.GetUndoRedoManager(Key, "PlateSetup").EndAction();
                    }
                    // The next cursor number is one higher, capped at r_maxReplicateNumber: 12
                    // gives 13, and 399 stays 399.
                    if (val >= r_maxReplicateNumber)
                    {
                        SetCursorReplicateNumber(val);
                    }
                    else
                    {
                        SetCursorReplicateNumber(++val);
                    }
                }
            }
        }

        /// <summary>
        /// Publishes the number the cursor will place next, together with the auto-increment state.
        /// </summary>
        public void SetCursorReplicateNumber(int replicateNumber)
        {
            try
            {
                var rsi = new ReplicatesSettingInfo
                {
                    IsAutoIncrementActivated = IsAutoIncrementChecked, 
                    CurrentReplicateNumber = replicateNumber
                };

                if (IsAutoIncrementChecked)
                {
                    //Do a begin action here, for auto increment will change the selection
                    //That will effect the active well's replicate number
                    m_experimentService.GetUndoRedoManager(Key, "PlateSetup").StartAction();
                }

                PublishChangeMouseCursorEvent(rsi);
            }
            finally
            {
                if (IsAutoIncrementChecked)
                {
                    m_experimentService.GetUndoRedoManager(Key, "PlateSetup").EndAction();
                }
            }
        }

        /// <summary>
        /// ValueIsAdjusting makes this panel's ElementChanged handler ignore the per-well events
        /// while each selected well is updated; it is reset in finally even if SetWells throws.
        /// Wells without a type keep their index.
        /// </summary>
        public void ChangeReplicate(int replicatNumber)
        {
            try
            {
                IntegerVector selectedWells = PlateSetupScreenModel.ShallowPlateSelection.GetSelectedWells();

                PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting = true;

                PlateSetupScreenModel.PlateProtocol.SetWells(selectedWells, well =>
                                                                            {
                                                                                if (well.WellType != null)
                                                                                {
                                                                                    well.ReplicateIndex = replicatNumber;
                                                                                }
                                                                            });
            }
            finally
            {
                PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting = false;
            }
        }

        //replicates wells assignment Horizontally
        public virtual void AutoAssignReplicateNumbersHorizontally(int wellsPerReplicate)
        {
            // A wells-per-set value of zero or less assigns nothing.
            if (wellsPerReplicate > 0)
            {
                try
                {
                    PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting = true;
                    // The starting number is the lowest existing positive replicate in the
                    // selection, or else the protocol's next free number.
                    int replicateNumber = GetReplicateNumber();

                    int wellCnt = 0;

                    // Row-major scan (A1, A2 … then B1). Only selected wells with a type and a
                    // non-empty name are numbered and counted. Example: 2 per set, starting at 3,
                    // five eligible wells → 3, 3, 4, 4, 5.
                    for (int row = 0; row < PlateSetupScreenModel.PlateProtocol.RowCount; row++)
                    {
                        // scan each column
                        for (int col = 0; col < PlateSetupScreenModel.PlateProtocol.ColumnCount; col++)
                        {
                            if (PlateSetupScreenModel.ShallowPlateSelection.IsSelected(row, col)
                                // Two null value should be filtered out, since it's for configuration purpose it shold be skipped only.
                                && PlateSetupScreenModel.PlateProtocol[row, col] != null
                                && PlateSetupScreenModel.PlateProtocol[row, col].WellType != null
                                && !string.IsNullOrEmpty(PlateSetupScreenModel.PlateProtocol[row, col].WellName))
                            {
                                // Clamped to the limit: once replicateNumber reaches
                                // r_maxReplicateNumber it stops rising, so every remaining
                                // eligible well joins the last set.
                                PlateSetupScreenModel.PlateProtocol[row, col].ReplicateIndex = replicateNumber <= r_maxReplicateNumber ? replicateNumber : r_maxReplicateNumber;
                                wellCnt++;

                                if (wellCnt == wellsPerReplicate)
                                {
                                    if (replicateNumber < r_maxReplicateNumber)
                                    {
                                        replicateNumber++;
                                    }

                                    // The counter restarts for the next set.
                                    wellCnt = 0;
                                }
                            }
                        }
                    }
                }
                finally
                {
                    PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting = false;
                }
            }
        }

        // Replicates wells assignment Vertically
        public virtual void AutoAssignReplicateNumbersVertically(int wellsPerReplicate)
        {
            if (wellsPerReplicate > 0)
            {
                try
                {
                    PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting = true;

                    int replicateNumber = GetReplicateNumber();

                    int wellCnt = 0;

                    // Column-major scan (A1, B1 … down the first column, then the next column),
                    // with the same eligibility and grouping as the horizontal method. Example: 3
                    // per set from 1 over eligible wells A1, B1, C1, D1 → 1, 1, 1, 2.
                    for (int col = 0; col < PlateSetupScreenModel.PlateProtocol.ColumnCount; col++)
                    {
                        // scan each column
                        for (int row = 0; row < PlateSetupScreenModel.PlateProtocol.RowCount; row++)
                        {
                            if (PlateSetupScreenModel.ShallowPlateSelection.IsSelected(row, col)
                                // Two null value should be filtered out, since it's for configuration purpose it shold be skipped only.
                                && PlateSetupScreenModel.PlateProtocol[row, col] != null
                                && PlateSetupScreenModel.PlateProtocol[row, col].WellType != null
                                && !string.IsNullOrEmpty(PlateSetupScreenModel.PlateProtocol[row, col].WellName))
                            {
                                PlateSetupScreenModel.PlateProtocol[row, col].ReplicateIndex = replicateNumber;
                                wellCnt++;

                                if (wellCnt == wellsPerReplicate)
                                {
                                    replicateNumber++;
                                    wellCnt = 0;
                                }
                            }
                        }
                    }
                }
                finally
                {
                    PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting = false;
                }
            }
        }

        /// <summary>
        /// Returns the smallest positive replicate index among the selected wells that have a type,
        /// or the protocol's next number if none has one. Trace for indexes 0, 5, 3: current
        /// becomes 0, then 5 (since current was 0), then 3 (since 5 &gt; 3), so the result is 3.
        /// </summary>
        protected int GetReplicateNumber()
        {
            int replicateNumber;
            IntegerVector selectedWells = PlateSetupScreenModel.ShallowPlateSelection.GetSelectedWells();
            int currentReplicateNumber = 0;
            foreach (int i in selectedWells.Data)
            {
                int tempReplicateNumber = 0;
                if (PlateSetupScreenModel.PlateProtocol[i].ReplicateIndex > 0
                    && PlateSetupScreenModel.PlateProtocol[i].WellType != null)
                {
                    tempReplicateNumber = PlateSetupScreenModel.PlateProtocol[i].ReplicateIndex;
                }
                // A zero never replaces a non-zero current value, while a current of 0 takes
                // whatever the next well offers.
                if ((currentReplicateNumber > tempReplicateNumber
                     && tempReplicateNumber != 0)
                    || currentReplicateNumber == 0)
                {
                    currentReplicateNumber = tempReplicateNumber;
                }
            }

            if (currentReplicateNumber == 0)
            {
                // No selected well belongs to a set, so numbering continues after the existing
                // sets.
                replicateNumber = PlateSetupScreenModel.PlateProtocol.GetNextReplicateNumber();
            }
            else
            {
                replicateNumber = currentReplicateNumber;
            }
            return replicateNumber;
        }

        /// <summary>
        /// Gets all replicate invalid info.
        /// </summary>
        /// <returns>returns a list of all invalid information.</returns>
        public string GetInvalidReplicateErrorMessage()
        {
            // Builds one line per error for each invalid set, as "Set 2 <error>". Sets missing
            // from the replicate info are skipped.
            var invalidReplicates = PlateSetupScreenModel.PlateProtocol.GetInvalidReplicates();
            var sets = new List<int>();
            for (int i = 0; i < invalidReplicates.Length; i++)
            {
                sets.Add(invalidReplicates.Data[i]);
            }
            // Sorting lists the messages in ascending set order, whatever order
            // GetInvalidReplicates returns.
            sets.Sort();
            ReplicateInfo info = PlateSetupScreenModel.PlateProtocol.GetReplicateInfo();
            var builder = new StringBuilder();
            for (int i = 0; i < sets.Count; i++)
            {
                if (info.ContainsKey(sets[i]))
                {
                    foreach (string tooltip in GetReplicateErrorInfo(info[sets[i]]))
                    {
                        builder.AppendLine(string.Format("{0} {1} {2}", LocalizationManager.GetLocalizedString("Set"), sets[i], tooltip));
                    }
                }
            }
            // AppendLine leaves a trailing newline, which is cut off; a builder no longer than one
            // newline gives an empty string.
            int len = Environment.NewLine.Length;
            return builder.Length > len ? builder.Remove(builder.Length - len, len).ToString() : string.Empty;
        }

        /// <summary>
        /// Gets the replicate errors with a list of wells.
        /// </summary>
        /// <param name="wells">The wells.</param>
        /// <returns>a list of error message</returns>
        private List<string> GetReplicateErrorInfo(IntegerVector wells)
        {
            // Compares one set's wells pairwise in order (0 with 1, 1 with 2 …) for differing
            // names, optical paths and normalizer dye indexes, then checks standard quantities per
            // dye. A set with fewer than two wells skips the pairwise loops.
            var tooltipStrings = new List<string>();
            IPlateProtocolModel plateProtocol = PlateSetupScreenModel.PlateProtocol;

            for (int i = 0; i <= wells.Length - 2; i++)
            {
                // Wells with a null name are not compared. The first differing pair adds the well
                // type message and ends this scan.
                if (plateProtocol[wells[i]].WellName != null && plateProtocol[wells[i]].WellName.CompareTo(plateProtocol[wells[i + 1]].WellName) != 0)
                {
                    // Each localized message is looked up once and cached in its field for later
                    // calls.
                    if (m_replicateWellTypeError == null)
                    {
                        m_replicateWellTypeError =
                            LocalizationManager.GetLocalizedString("ReplicateWellTypeError");
                    }
                    if (tooltipStrings.Contains(m_replicateWellTypeError))
                    {
                        break;
                    }
                    tooltipStrings.Add(m_replicateWellTypeError);
                    break;
                }
            }

            for (int i = 0; i <= wells.Length - 2; i++)
            {
                // The optical path lists are compared with their own Equals.
                if (!plateProtocol[wells[i]].OpticalPathList.Equals(plateProtocol[wells[i + 1]].OpticalPathList))
                {
                    if (m_replicateOpticalPathError == null)
                    {
                        m_replicateOpticalPathError =
                            LocalizationManager.GetLocalizedString("ReplicateOpticalPathError");
                    }
                    if (tooltipStrings.Contains(m_replicateOpticalPathError))
                    {
                        break;
                    }
                    tooltipStrings.Add(m_replicateOpticalPathError);
                    break;
                }
            }
            for (int i = 0; i <= wells.Length - 2; i++)
            {
                // The normalizer dye indexes are compared position by position with the next
                // well's indexes.
                int[] sourceArray = plateProtocol[wells[i]].NormalizerDyesIndexes.ToArray();
                int[] destinationArray = plateProtocol[wells[i + 1]].NormalizerDyesIndexes.ToArray();
                for (int j = 0; j < sourceArray.Length; j++)
                {
                    if (sourceArray[j] != destinationArray[j])
                    {
                        if (m_replicateNormalizerError == null)
                        {
                            m_replicateNormalizerError =
                                LocalizationManager.GetLocalizedString("ReplicateNormalizerError");
                        }
                        // break leaves only the inner loop, so later pairs are still compared; the
                        // Contains check keeps the message from being added twice.
                        if (tooltipStrings.Contains(m_replicateNormalizerError))
                        {
                            break;
                        }
                        tooltipStrings.Add(m_replicateNormalizerError);
                        break;
                    }
                }
            }

            // Collects, for STANDARD wells only, the initial quantity of every assigned dye, keyed
            // by dye name. Example: two standards with dye quantities 10 and 100 give two distinct
            // values and one error naming that dye.
            var standardValidationInfo = new Dictionary<string, List<double>>();

            for (int i = 0; i < wells.Length; i++)
            {
                if (plateProtocol[wells[i]].WellType != null &&
                    plateProtocol[wells[i]].WellType.Equals(QpcrWellType.STANDARD))
                {
                    for (int j = 0; j < plateProtocol[wells[i]].OpticalPathList.ElementCount; j++)
                    {
                        if (!string.IsNullOrEmpty(plateProtocol[wells[i]].OpticalPathList[j].AssignedDyeName))
                        {
                            if (!standardValidationInfo.ContainsKey(
                                    plateProtocol[wells[i]].OpticalPathList[j].AssignedDyeName))
                            {
                                standardValidationInfo.Add(
                                    plateProtocol[wells[i]].OpticalPathList[j].AssignedDyeName,
                                    new List<double>());
                            }
                            standardValidationInfo[plateProtocol[wells[i]].OpticalPathList[j].AssignedDyeName].Add(
                                plateProtocol[wells[i]].OpticalPathList[j].InitialQuantity);
                        }
                    }
                }
            }


            foreach (var info in standardValidationInfo)
            {
                // Equal quantities collapse under Distinct, so more than one remaining value means
                // the standards in the set disagree.
                if (info.Value.Distinct().Count() > 1)
                {
                    tooltipStrings.Add(
                        string.Format(LocalizationManager.GetLocalizedString("ReplicateStandardQuantitiesError"), info.Key));
                }
            }
            return tooltipStrings;
        }

        private void UpdateConfigurationToolTip()
        {
            // The tooltip appears only when configuration is disabled while the parent panel is
            // enabled and the active well is missing, untyped, BLANK or NULL; in every other case
            // it is null.
            if (IsConfigurationEnabled)
            {
                ConfigurationToolTip = null;
            }
            else
            {
                ConfigurationToolTip = null;
                if (IsParentPanelEnabled)
                {
                    IPlateProtocolWell activewell = null;
                    if (PlateSetupScreenModel != null && PlateSetupScreenModel.PlateProtocol != null)
                        activewell = PlateSetupScreenModel.PlateProtocol.GetActiveWell();
                    if ((activewell == null) || (activewell.WellType == null) || (activewell.WellType == QpcrWellType.BLANK) || (activewell.WellType == QpcrWellType.NULL))
                    {
                        ConfigurationToolTip = LocalizationManager.GetLocalizedString("ActiveWellIsBlank");
                    }
                }
            }
        }

        #endregion
    }
}
