/*
 * Backs the analysis settings panel: it holds the well and target filter button states, the
 * treat-replicates-collectively and show-Cq toggles, the target-colour popup, a mini thermal
 * profile, and the loading, checking and clearing of HRM calibration (HCP) data for the current
 * plate. It overrides base-class hooks. PostUpdateForNewMultiPlateRunScreenSetModel rebinds to a
 * new plate set: it detaches old model handlers, picks the plate, rebuilds the mini profile,
 * copies settings from the model and attaches handlers again. Event-aggregator subscriptions are
 * filtered by this experiment's Key and push status into properties or trigger the HCP prompt.
 * BrowseHCPFileCommand reads calibration data from the database or an extracted file, validates
 * it, stores it on the analysis model and broadcasts the change. The m_ignoreAuditTrail flag is
 * shared state that stops model-driven updates from writing audit entries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Timers;
using System.Windows.Input;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.AuditTrailServices;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.Module.Communication;
using Agilent.AriaMx.Module.ThermalProfile;
using Agilent.AriaMx.Storage;
using Agilent.AriaMx.Util;
using Microsoft.Practices.Prism.Events;
using  Microsoft.Practices.ServiceLocation ;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    ///     The view model of the analysis setting panel.
    /// </summary>
    [PartCreationPolicy (CreationPolicy.NonShared)]
    [Export]
    public class AnalysisFilterPanelViewModel : QPCRViewModelBase
    {
        #region Member Data

        /// <summary>
        /// Selects which page this panel serves. PlotView maps to the graphical display page and
        /// any other value to the set-analysis-criteria page. The popup, Cq button and HCP prompt
        /// logic all branch on it.
        /// </summary>
        private AnalysisFilterPanelType m_analysisFilterPanelType = AnalysisFilterPanelType.PlotView;
        /// <summary>
        /// Name shown when no calibration is applied. IsApplyHRMCalibration treats any HCPFileName
        /// that differs from it (ignoring case) as "calibration applied", and clearing writes it
        /// back.
        /// </summary>
        private readonly string m_nonHRMCalibrationText = string.Empty;
        private TargetStatus m_wellFilterStatus;
        private bool m_isTreatCollectively;
        private TargetStatus m_targetFilterStatus;
        private ThermalProfileControlViewModel m_miniThermalProfileViewModel;
        private MiniThermalProfileDataMarker m_selectedThermalProfileDataMarker;
        private FilterPanelInfo m_filterPanelInfo;
        private bool m_targetFilterPanelStayOpen;
        private bool m_isShowSelectData;
        private bool m_isCustomizeTargetColor;
        private string m_displayTargetTitleLabel;
        private bool m_isEnabledTreatCollectively;
        private bool m_isEnabledFilter = true;
        private bool m_showDataSelectionWarning;
        private bool m_showHRMCalibrationOffset;
        private bool m_isImportedHCPFile;
        private string m_HCPFileName;
        private string m_HRMCalibrationTooltip;
        private string m_HCPErrorText;
        /// <summary>
        /// Set to true while values flow from the model into IsTreatCollectively, so the setter
        /// records no audit entry for a change the user did not make. Every block that sets it
        /// resets it to false afterwards.
        /// </summary>
        private bool m_ignoreAuditTrail;
        /// <summary>
        /// One-shot auto-close timer for the target popup. Only DisposeTimer releases it, and a new
        /// one replaces the old only after that call.
        /// </summary>
        private Timer m_timer;
        /// <summary>
        /// Guard that limits the HCP import question to one prompt. It is set just before the
        /// dialog opens, cleared in PostUpdateForNewMultiPlateRunScreenSetModel, and can be set
        /// from outside through UpdateIsPromptHCPDialogEvent.
        /// </summary>
        private bool m_isPromptHCPDialog;
        /// <summary>
        /// True after a rebind until the next run-status change. It gates the HCP prompt branch for
        /// the set-analysis-criteria panel.
        /// </summary>
        private bool m_isFirstTimeLoad;
        private bool m_isAnalysisSettingsLocked;
        /// <summary>
        /// Subscribed only in compliance mode and unsubscribed under the same condition.
        /// </summary>
        private SubscriptionToken m_userLockedEventToken;
        private ComplianceExperimentInfo m_selectedExperimentInfo;
        private bool m_showHCPErrorIcon;

        private IStorage m_experimentStorageManager;
        private IAuditTrailService m_auditTrailService;
        private SubscriptionToken m_updateWellFilterButtonImageToken;
        private SubscriptionToken m_updateTargetFilterButtonImageToken;
        private SubscriptionToken m_plateIndexChangedEventToken;
        private SubscriptionToken m_updateImportedPlateSetupToken;
        private SubscriptionToken m_setTargetPopupStayOpenEventToken;
        private SubscriptionToken m_selectedExperimentModeChangedToken;
        private SubscriptionToken m_HRMCalibrationDataChangedToken;
        private SubscriptionToken m_experimentRunStatusChangedToken;
        private SubscriptionToken m_getIsAnalysisSelectedToken;
        private IUserConfigStorage m_userConfigStorage;
        private SubscriptionToken m_unsubscribeEventHandlerToken;
        private SubscriptionToken m_updateIsPromptHCPDialogEventToken;
        private SubscriptionToken m_appWindowDeactivateToken;
        private SubscriptionToken m_updateAnalysisSettingToken;
        private IAccessControlService m_accessControlService;
        /// <summary>
        /// A deferred HCP prompt, kept while the user session is locked. The UserLockedEvent
        /// handler runs it once on unlock and then clears it. Only one action is held, so a later
        /// assignment replaces an earlier one that has not run.
        /// </summary>
        private Action m_executeActionOnUnlockUserOperation;
        private bool m_isDisplayCqValues;
        private MostRecentUsedHCPFile m_HCPFileData = new MostRecentUsedHCPFile ();

        #endregion
        #region Constructor

        /// <summary>
        ///     Initializes the view model of the analysis setting panel.
        /// </summary>
        [ImportingConstructor]
        public AnalysisFilterPanelViewModel (IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container, IStorage experimentStorageManager , 
                                             IUserConfigStorage userConfigManager) :
            base (eventAggregator, service, container)
        {
            // The access control service is resolved only in compliance mode. Outside it the field
            // stays null, and every path that reads IsLockEnabled sits behind an InComplianceMode
            // check.
            if (ApplicationConfigurations.InComplianceMode)
            {
                m_accessControlService = ServiceLocator.Current.GetInstance<IAccessControlService> ();
            }

            m_experimentStorageManager = experimentStorageManager;
            m_userConfigStorage = userConfigManager;
            // The select-data option starts checked.
            IsShowSelectData = true;
            // The initial title uses the same format that IsCustomizeTargetColor restores when
            // colour editing is turned off.
            DisplayTargetTitleLabel = string.Format (LocalizationManager.GetLocalizedString ("DisplayTargets"), ": ");
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// The setter notifies only IsDisplayCqBtnVisibility, which is derived from this value. It
        /// raises no change notification for the property itself.
        /// </summary>
        public AnalysisFilterPanelType AnalysisFilterPanelType
        {
            get => m_analysisFilterPanelType;
            set
            {
                if (m_analysisFilterPanelType == value)
                {
                    return;
                }

                m_analysisFilterPanelType = value;
                RaisePropertyChanged (() => IsDisplayCqBtnVisibility);
            }
        }

        /// <summary>
        /// The audit trail service is resolved lazily from the service locator on first access and
        /// cached afterwards.
        /// </summary>
        public IAuditTrailService AuditTrailService
        {
            get
            {
                if (m_auditTrailService == null)
                {
                    m_auditTrailService = ServiceLocator.Current.GetInstance<IAuditTrailService> ();
                }
                return m_auditTrailService;
            }
        }

        /// <summary>
        /// Runs a fresh storage query on every get. It returns null when there is no storage
        /// manager or when the result is not an ObservableCollection, because of the `as` cast.
        /// </summary>
        public ObservableCollection<ComplianceExperimentInfo> ExperimentInfoCollection
        {
            get
            {
                if (m_experimentStorageManager != null)
                {
                    return m_experimentStorageManager.GetHcpTypeExperimentsFromDatabase () as ObservableCollection<ComplianceExperimentInfo>;
                }
                return null;
            }
        }

        /// <summary>
        /// Runs the same HCP-type experiment query as ExperimentInfoCollection, so each read also
        /// goes back to storage.
        /// </summary>
        public ObservableCollection<ComplianceExperimentInfo> ComplianceExperimentInfoCollection
        {
            get
            {
                if (m_experimentStorageManager != null)
                {
                    return m_experimentStorageManager.GetHcpTypeExperimentsFromDatabase () as ObservableCollection<ComplianceExperimentInfo>;
                }
                return null;
            }
        }

        /// <summary>
        /// Supplied by the view. The browse command calls it when its own parameter is null or
        /// empty. An empty return cancels the load, and in compliance mode a value containing ';'
        /// is split into an experiment id and a data id.
        /// </summary>
        public Func<string> OpenHCPFileFunction { get; set; }

        /// <summary>
        /// Supplied by the view and used for every error, question and confirmation in this class.
        /// It has to be assigned before any HCP load, prompt or clear runs.
        /// </summary>
        public Func<string , string , MessageBoxCustomButton , MessageBoxCustomIcon , MessageBoxCustomResult> ShowMessageBox { get; set; }

        public ICommand BrowseHCPFileCommand { get; private set; }

        public ICommand ClearCalibrationDataCommand { get; private set; }

        /// <summary>
        /// Filled in only by SetHRMCalibrationTooltip, from the current calibration state.
        /// </summary>
        public string HRMCalibrationTooltip
        {
            get => m_HRMCalibrationTooltip;
            set
            {
                if (m_HRMCalibrationTooltip == value)
                {
                    return;
                }

                m_HRMCalibrationTooltip = value;
                RaisePropertyChanged (() => HRMCalibrationTooltip);
            }
        }

        /// <summary>
        /// Selection used by the compliance-mode load path. Unlike the other setters it raises a
        /// notification even when the value is unchanged.
        /// </summary>
        public ComplianceExperimentInfo SelectedExperimentComplianceInfo
        {
            get => m_selectedExperimentInfo;
            set
            {
                m_selectedExperimentInfo = value;
                RaisePropertyChanged (() => SelectedExperimentComplianceInfo);
            }
        }

        /// <summary>
        /// True only when the HRM feature is enabled and HCPFileName differs, ignoring case, from
        /// the no-calibration text. For example, with the feature off it is false whatever file
        /// name is shown. It also serves as the CanExecute of ClearCalibrationDataCommand.
        /// </summary>
        public bool IsApplyHRMCalibration
        {
            get => ApplicationConfigurations.EnableHRMFeature && (string.Compare (HCPFileName , m_nonHRMCalibrationText , true) != 0);
        }

        /// <summary>
        /// The tooltip is rebuilt before notifying, because the tooltip depends on
        /// IsApplyHRMCalibration, which is derived from this name. Assigning the same name returns
        /// early and skips the rebuild, so callers that need a refresh call
        /// SetHRMCalibrationTooltip themselves.
        /// </summary>
        public string HCPFileName
        {
            get => m_HCPFileName;
            set
            {
                if (m_HCPFileName == value)
                {
                    return;
                }

                m_HCPFileName = value;
                SetHRMCalibrationTooltip ();

                RaisePropertyChanged (() => HCPFileName);
                RaisePropertyChanged (() => IsApplyHRMCalibration);
            }
        }

        /// <summary>
        /// Computed by UpdateHRMCalibrationOffsetOptionStatus. While it is false the browse command
        /// does nothing and the HCP prompt never opens.
        /// </summary>
        public bool ShowHRMCalibrationOffsetOption
        {
            get => m_showHRMCalibrationOffset;
            set
            {
                if (m_showHRMCalibrationOffset == value)
                {
                    return;
                }

                m_showHRMCalibrationOffset = value;
                RaisePropertyChanged (() => ShowHRMCalibrationOffsetOption);
            }
        }

        /// <summary>
        /// DataSelectionToolTip is derived from this flag, so it is notified here as well.
        /// </summary>
        public bool ShowDataSelectionWarning
        {
            get => m_showDataSelectionWarning;
            set
            {
                if (m_showDataSelectionWarning == value)
                {
                    return;
                }

                m_showDataSelectionWarning = value;
                RaisePropertyChanged (() => ShowDataSelectionWarning);
                RaisePropertyChanged (() => DataSelectionToolTip);
            }
        }

        /// <summary>
        /// Shows the toggle-button hint while the data-selection warning is visible, and the
        /// data-collection marker text otherwise.
        /// </summary>
        public string DataSelectionToolTip
        {
            get
            {
                return ShowDataSelectionWarning ? LocalizationManager.GetLocalizedString ("UseToggleButtonMessage") : LocalizationManager.DataCollectionMarker;
            }
        }

        /// <summary>
        /// Set only by UpdateWellFilterButtonImageEvent for this Key.
        /// </summary>
        public TargetStatus WellFilterStatus
        {
            get => m_wellFilterStatus;
            set
            {
                if (m_wellFilterStatus == value)
                {
                    return;
                }

                m_wellFilterStatus = value;
                RaisePropertyChanged (() => WellFilterStatus);
            }
        }

        /// <summary>
        ///     Gets or sets the status of the target filter.
        /// </summary>
        public TargetStatus TargetFilterStatus
        {
            get => m_targetFilterStatus;
            set
            {
                if (m_targetFilterStatus == value)
                {
                    return;
                }

                m_targetFilterStatus = value;
                RaisePropertyChanged (() => TargetFilterStatus);
            }
        }

        /// <summary>
        ///     Gets or sets the TargetFilterPanelStayOpen.
        /// </summary>
        public bool TargetFilterPanelStayOpen
        {
            // Closing the popup disposes the auto-close timer, so a pending timeout cannot fire
            // after a manual close.
            get => m_targetFilterPanelStayOpen;
            set
            {
                if (m_targetFilterPanelStayOpen == value)
                {
                    return;
                }

                m_targetFilterPanelStayOpen = value;
                if (!value)
                {
                    DisposeTimer ();
                }

                RaisePropertyChanged (() => TargetFilterPanelStayOpen);
            }
        }

        /// <summary>
        ///     Gets or sets the MiniThermalProfileViewModel.
        /// </summary>
        public ThermalProfileControlViewModel MiniThermalProfileViewModel
        {
            get => m_miniThermalProfileViewModel;
            set
            {
                if (m_miniThermalProfileViewModel == value)
                {
                    return;
                }

                m_miniThermalProfileViewModel = value;
                RaisePropertyChanged (() => MiniThermalProfileViewModel);
            }
        }

        /// <summary>
        ///     Gets the FilterPanelInfo.
        /// </summary>
        public FilterPanelInfo PlateRunFilterPanelInfo
        {
            get => m_filterPanelInfo;
            private set
            {
                if (m_filterPanelInfo == value)
                {
                    return;
                }

                m_filterPanelInfo = value;
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether replicates are treated collectively.
        /// </summary>
        public bool IsTreatCollectively
        {
            // After notifying, the setter writes an audit entry in compliance mode unless
            // m_ignoreAuditTrail suppresses it, then copies the value to UseReplicates on every
            // plate. If that write raises ReplicateUsageChanged, the handler reads back the same
            // value and the equality check at the top ends the round trip.
            get => m_isTreatCollectively;
            set
            {
                if (m_isTreatCollectively == value)
                {
                    return;
                }

                m_isTreatCollectively = value;
                RaisePropertyChanged (() => IsTreatCollectively);
                if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null && !m_ignoreAuditTrail)
                {
                    AddAuditTrail (AuditTrailStringBuilder.Compose (AuditComponent.Analysis ,
                                                                    AuditProperty.TreatAllReplicatesAsOneTarget ,
                                                                    m_isTreatCollectively , TwoStateMode.CheckUncheck));
                }

                // Every plate gets the same setting, not just the current one, so the plates of a
                // multi-plate set stay consistent.
                if (MultiPlateRunScreenSetModel != null && MultiPlateRunScreenSetModel.PlateCount > 0)
                {
                    for (int i = 0; i < MultiPlateRunScreenSetModel.PlateCount; i++)
                    {
                        MultiPlateRunScreenSetModel [i].AnalysisScreenModel.AnalysisCriteria.UseReplicates = m_isTreatCollectively;
                    }
                }
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether the Show Select Data option is selected.
        /// </summary>
        public bool IsShowSelectData
        {
            get => m_isShowSelectData;
            set
            {
                if (m_isShowSelectData == value)
                {
                    return;
                }

                m_isShowSelectData = value;
                RaisePropertyChanged (() => IsShowSelectData);
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether the Customize Target Color option is selected.
        /// </summary>
        public bool IsCustomizeTargetColor
        {
            // Switches the title between the colour-edit text and the display-targets label. It
            // then publishes CustomizeTargetColorEvent with this Key and the page that matches the
            // panel type, so only the matching page reacts.
            get => m_isCustomizeTargetColor;
            set
            {
                if (m_isCustomizeTargetColor == value)
                {
                    return;
                }

                m_isCustomizeTargetColor = value;
                DisplayTargetTitleLabel = value ? LocalizationManager.GetLocalizedString ("EditColor") : string.Format (LocalizationManager.GetLocalizedString ("DisplayTargets") , ": ");
                RaisePropertyChanged (() => IsCustomizeTargetColor);
                if (m_eventAggregator != null)
                {
                    // PlotView maps to GraphicalDisplayPage and every other panel type maps to
                    // SetAnalysisCriteriaPage.
                    var pages = AnalysisFilterPanelType == AnalysisFilterPanelType.PlotView ? Pages.GraphicalDisplayPage : Pages.SetAnalysisCriteriaPage;
                    m_eventAggregator.GetEvent<CustomizeTargetColorEvent> ().Publish (new KeyValuePair<string , KeyValuePair<Pages , bool>> (Key ,
                                                                                                                                          new KeyValuePair<Pages , bool> (pages ,
                                                                                                                                                                          IsCustomizeTargetColor)));
                }
            }
        }

        public bool IsPromptHCPDialog
        {
            get => m_isPromptHCPDialog;
            set
            {
                if (m_isPromptHCPDialog == value)
                {
                    return;
                }

                m_isPromptHCPDialog = value;
                RaisePropertyChanged (() => IsPromptHCPDialog);
            }
        }

        /// <summary>
        ///     Gets or sets the display target title string
        /// </summary>
        public string DisplayTargetTitleLabel
        {
            get => m_displayTargetTitleLabel;
            set
            {
                if (m_displayTargetTitleLabel == value)
                {
                    return;
                }

                m_displayTargetTitleLabel = value;
                RaisePropertyChanged (() => DisplayTargetTitleLabel);
            }
        }

        /// <summary>
        /// Imported by MEF when composition supplies it.
        /// PostUpdateForNewMultiPlateRunScreenSetModel falls back to the service locator when it is
        /// null.
        /// </summary>
        [Import]
        public ThermalProfileFactory ThermalProfileFactory { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether the Treat Replicates Collectively is enabled.
        /// </summary>
        public bool IsEnabledTreatCollectively
        {
            // Disabling the toggle also forces IsTreatCollectively to false, which pushes false to
            // every plate. Enabling it leaves the current choice unchanged.
            get => m_isEnabledTreatCollectively;
            set
            {
                if (m_isEnabledTreatCollectively == value)
                {
                    return;
                }

                m_isEnabledTreatCollectively = value;
                if (!value)
                {
                    IsTreatCollectively = value;
                }

                RaisePropertyChanged (() => IsEnabledTreatCollectively);
            }
        }

        /// <summary>
        /// Driven as the inverse of IsAnalysisSettingsLocked.
        /// </summary>
        public bool IsEnabledFilter
        {
            get => m_isEnabledFilter;
            set
            {
                if (m_isEnabledFilter == value)
                {
                    return;
                }

                m_isEnabledFilter = value;
                RaisePropertyChanged (() => IsEnabledFilter);
            }
        }

        /// <summary>
        /// False whenever the HRM feature is off. Otherwise the button is enabled unless plate 0
        /// exists and is currently Started. For example, no plates gives true, and plate 0 in
        /// Started gives false. The value is computed, so callers raise its change notification
        /// explicitly after run-state changes.
        /// </summary>
        public bool IsEnableHRMCalibrationButton
        {
            get
            {
                if (!ApplicationConfigurations.EnableHRMFeature)
                {
                    return false;
                }

                // The null and count checks come first so that indexing plate 0 is only reached
                // when a plate exists.
                return MultiPlateRunScreenSetModel == null || MultiPlateRunScreenSetModel.PlateCount == 0
                                                           || MultiPlateRunScreenSetModel [0] == null
                                                           || MultiPlateRunScreenSetModel [0].CurrentPlateRunState != PlateRunState.Started;
            }
        }

        /// <summary>
        /// Recomputed wherever calibration data changes; it is true when the current data holds at
        /// least one temperature offset.
        /// </summary>
        public bool IsImportedHCPFile
        {
            get => m_isImportedHCPFile;
            set
            {
                if (m_isImportedHCPFile == value)
                {
                    return;
                }

                m_isImportedHCPFile = value;
                RaisePropertyChanged (() => IsImportedHCPFile);
            }
        }

        public string HCPErrorText
        {
            get => m_HCPErrorText;
            set
            {
                if (m_HCPErrorText == value)
                {
                    return;
                }

                m_HCPErrorText = value;
                RaisePropertyChanged (() => HCPErrorText);
            }
        }

        /// <summary>
        /// Raises a notification on every assignment, including unchanged values.
        /// </summary>
        public bool ShowHCPErrorIcon
        {
            get => m_showHCPErrorIcon;
            set
            {
                m_showHCPErrorIcon = value;
                RaisePropertyChanged (() => ShowHCPErrorIcon);
            }
        }

        /// <summary>
        /// Locking disables the filters and re-runs the replicate scan. That scan disables the
        /// treat-collectively toggle and so turns it off. Unlocking re-enables the toggle only if
        /// some plate has replicate wells.
        /// </summary>
        public bool IsAnalysisSettingsLocked
        {
            get => m_isAnalysisSettingsLocked;
            set
            {
                if (m_isAnalysisSettingsLocked == value)
                {
                    return;
                }

                m_isAnalysisSettingsLocked = value;
                IsEnabledFilter = !m_isAnalysisSettingsLocked;
                UpdateTreatCollectivelyToggleButtonStatus ();
                RaisePropertyChanged (() => IsAnalysisSettingsLocked);
            }
        }

        /// <summary>
        /// Copies ShowCq to every plate and then publishes ShowCqChangedEvent keyed by this
        /// experiment. An unchanged value returns early and publishes nothing.
        /// </summary>
        public bool IsDisplayCqValues
        {
            get => m_isDisplayCqValues;
            set
            {
                if (m_isDisplayCqValues == value)
                {
                    return;
                }

                m_isDisplayCqValues = value;
                RaisePropertyChanged (() => IsDisplayCqValues);
                if (MultiPlateRunScreenSetModel != null && MultiPlateRunScreenSetModel.PlateCount > 0)
                {
                    for (int i = 0; i < MultiPlateRunScreenSetModel.PlateCount; i++)
                    {
                        MultiPlateRunScreenSetModel [i].AnalysisScreenModel.AnalysisCriteria.ShowCq = m_isDisplayCqValues;
                    }
                }

                if (m_eventAggregator != null)
                {
                    m_eventAggregator.GetEvent<ShowCqChangedEvent> ().Publish (new KeyValuePair<string , bool> (Key , m_isDisplayCqValues));
                }
            }
        }

        /// <summary>
        /// The Cq button is hidden on the plot-view panel and shown on any other panel type.
        /// </summary>
        public bool IsDisplayCqBtnVisibility
        {
            get
            {
                if (AnalysisFilterPanelType == AnalysisFilterPanelType.PlotView)
                {
                    return false;
                }
                return true;
            }
        }

        #endregion
        #region Event Handlers

        /// <summary>
        /// The change came from the model, so auditing is suppressed. The value is read from plate
        /// 0 rather than the current plate, which matches how the setter writes the same value to
        /// all plates.
        /// </summary>
        private void AnalysisCriteria_ReplicateUsageChanged (object sender , EventArgs e)
        {
            m_ignoreAuditTrail = true;
            IsTreatCollectively = MultiPlateRunScreenSetModel [0].AnalysisScreenModel.AnalysisCriteria.UseReplicates;
            m_ignoreAuditTrail = false;
        }

        /// <summary>
        ///     Called when the plate protocol changed.
        /// </summary>
        /// <param name="sender"> The sender object. </param>
        /// <param name="e"> The event arguments. </param>
        private void PlateProtocol_ElementChanged (object sender , ElementChangedEventArgs e)
        {
            // Reacts only to replicate-index changes on wells. It rescans only when the change
            // could flip the toggle: a well losing its replicate (-1) while the toggle is enabled,
            // or gaining one while it is disabled. For example, if the last replicate well is set
            // to -1, the rescan disables the toggle and clears IsTreatCollectively without an
            // audit entry.
            m_ignoreAuditTrail = true;
            if (e is ItemChangedEventArgs<IPlateProtocolWell>)
            {
                var itemChangedEventArgs = e as ItemChangedEventArgs<IPlateProtocolWell>;
                if (itemChangedEventArgs.CauseEventArgs is ReplicateIndexChangedEventArgs)
                {
                    var replicateIndexChangedEventArgs = itemChangedEventArgs.CauseEventArgs as ReplicateIndexChangedEventArgs;
                    if ((replicateIndexChangedEventArgs.NewReplicateIndex == -1 && IsEnabledTreatCollectively) || (replicateIndexChangedEventArgs.NewReplicateIndex != -1 && !IsEnabledTreatCollectively))
                    {
                        UpdateTreatCollectivelyToggleButtonStatus ();
                    }
                }
            }
            m_ignoreAuditTrail = false;
        }

        /// <summary>
        /// Changing the melt segment can change whether the HCP offset option applies, so its
        /// visibility is re-evaluated.
        /// </summary>
        private void AnalysisCriteria_MeltSegmentChanged (object sender , EventArgs e)
        {
            UpdateHRMCalibrationOffsetOptionStatus ();
        }

        /// <summary>
        /// Runs once, two seconds after a stay-open request. It closes the target popup, turns off
        /// colour editing (which publishes CustomizeTargetColorEvent) and releases the timer.
        /// </summary>
        private void OnTimedEvent (Object source , ElapsedEventArgs e)
        {
            TargetFilterPanelStayOpen = false;
            IsCustomizeTargetColor = false;
            DisposeTimer ();
        }

        /// <inheritdoc />
        protected override void PostUpdateForNewMultiPlateRunScreenSetModel ()
        {
            // Make sure we unsubscribe to all  eevents 
            // Some times after closing the application  when we  points to previous active
            // experiment this event happens incorrectly on the model which already cleanup and
            // ends up in exception
            UnsubscribeEvents ();
            // With no model there is nothing to bind; the unsubscribe call above has already
            // detached the handlers from the previous one.
            if (PlateRunScreenSetModel == null)
            {
                return;
            }

            // A VerifiQC protocol locks the analysis settings. The setter disables the filters and
            // the replicate toggle.
            IsAnalysisSettingsLocked = PlateRunScreenSetModel.CurrentProtocolType == ProtocolType.VerifiQC;

            // For multiple experiments the plates are walked from the last index down, and the
            // first one that is not filtered becomes current. For example, with three plates where
            // plate 2 is filtered, plate 1 is chosen. If every plate is filtered, the current
            // plate is kept.
            if (IsMultipleExperimentsType)
            {
                // Not all plates are filtered.
                for (int index = m_multiPlateRunScreenSetModel.PlateCount - 1;
                    index >= 0;
                    index--)
                {
                    if (!m_multiPlateRunScreenSetModel.IsPlateFiltered (index))
                    {
                        PlateRunScreenSetModel = m_multiPlateRunScreenSetModel [index];
                        break;
                    }
                }
            }

            // Everything from here to the reset below copies model values into properties, so
            // auditing stays suppressed until then.
            m_ignoreAuditTrail = true;
            // A raw-data plot setup must exist before a default data marker can be chosen for it.
            if (PlateRunScreenSetModel.ThermalProfileSetupScreenModel.RawDataPlotsSetupModel != null)
            {
                InitializeSelectedRawDataMarker ();
            }

            if (ThermalProfileFactory == null)
            {
                ThermalProfileFactory = ServiceLocator.Current.GetInstance<ThermalProfileFactory> ();
            }

            if (MiniThermalProfileViewModel != null && MiniThermalProfileViewModel.ThermalProfileSetupScreenModel != PlateRunScreenSetModel.ThermalProfileSetupScreenModel)
            {
                MiniThermalProfileViewModel.CleanUp ();
            }

            // A fresh mini profile is bound to the current plate's setup and shown read-only here.
            // The plate-index handler instead creates it editable.
            MiniThermalProfileViewModel = ThermalProfileFactory.GetThermalProfile (ThermalProfileType.EditableMini);
            MiniThermalProfileViewModel.ThermalProfileSetupScreenModel = PlateRunScreenSetModel.ThermalProfileSetupScreenModel;
            MiniThermalProfileViewModel.IsMiniMode = true;
            MiniThermalProfileViewModel.IsReadOnly = true;
            // The value is copied from the model first, then the replicate scan may force it off
            // when no wells have replicates.
            IsTreatCollectively = PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.UseReplicates;
            UpdateTreatCollectivelyToggleButtonStatus ();
            // If Analysis setting is locked, make Treat replicates collectively off
            // To Hide if any well wise data is there, as there will be application crash (HMM).
            if (m_isAnalysisSettingsLocked)
            {
                // A locked settings state always ends with treat-collectively off, even if the
                // model had it on.
                IsTreatCollectively = false;
            }

            // These three handlers are detached by UnsubscribeEvents and by the plate-index
            // handler. Attaching and detaching have to stay paired, or handlers would run more
            // than once.
            PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.ReplicateUsageChanged += AnalysisCriteria_ReplicateUsageChanged;
            PlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.ElementChanged += PlateProtocol_ElementChanged;
            PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.MeltSegmentChanged += AnalysisCriteria_MeltSegmentChanged;
            // The setter pushes ShowCq to every plate and publishes the change only when the value
            // differs from the stored one.
            IsDisplayCqValues = PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.ShowCq;
            UpdateHRMCalibrationOffsetOptionStatus ();
            // The name comes from the calibration data's ExperimentName when data is present,
            // otherwise the no-calibration text is used. Setting it also rebuilds the tooltip.
            HCPFileName = (PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData == null) ? m_nonHRMCalibrationText : PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData.ExperimentName;

            // The warning is only switched on here, for more than one plate.
            // SelectedExperimentModeChangedEvent is what can switch it off.
            if ((IsMultipleExperimentsType && (m_multiPlateRunScreenSetModel.PlateCount > 1)))
            {
                ShowDataSelectionWarning = true;
            }

            // Imported means calibration data exists and holds at least one temperature offset.
            IsImportedHCPFile = PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData != null && (PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData.TemperatureOffsetList.Count () > 0);
            CheckForHCPWarnings ();
            m_ignoreAuditTrail = false;
            // Resets the prompt guard and marks a first load, so the next analysis-selected event
            // may ask about importing an HCP file again.
            IsPromptHCPDialog = false;
            m_isFirstTimeLoad = true;
        }
        /// <inheritdoc />
        protected override void InitializeAggregateEvents ()
        {
            // Base subscriptions are set up first.
            base.InitializeAggregateEvents ();

            if (ApplicationConfigurations.InComplianceMode)
            {
                // Subscribed only in compliance mode. A false payload means the user session is
                // unlocked, and then the deferred HCP prompt runs once and is cleared.
                m_userLockedEventToken = m_eventAggregator.GetEvent<UserLockedEvent> ().Subscribe (n =>
                                                                                                  {
                                                                                                      if (!n && m_executeActionOnUnlockUserOperation != null)
                                                                                                      {
                                                                                                          m_executeActionOnUnlockUserOperation ();
                                                                                                          m_executeActionOnUnlockUserOperation = null;
                                                                                                      }
                                                                                                  } , ThreadOption.UIThread);
            }

            // PublisherThread makes Prism invoke this synchronously on the publishing thread, so
            // the model handlers are detached before the publisher continues. The filter restricts
            // it to payloads equal to this Key.
            m_unsubscribeEventHandlerToken = m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent> ().Subscribe (n => { UnsubscribeEvents (); } , ThreadOption.PublisherThread ,
                                                                                                                      true , n => n == Key);

            // The payload pairs a Key with an HCP name. This view model publishes the event itself
            // after a load or a clear, so it also receives its own change. It then refreshes the
            // name, the warning icon, the imported flag and the tooltip. The tooltip is rebuilt
            // explicitly because an unchanged name skips the HCPFileName setter.
            m_HRMCalibrationDataChangedToken = m_eventAggregator.GetEvent<HRMCalibrationDataChangedEvent> ().Subscribe (n =>
                                                                                                                        {
                                                                                                                            if (HCPFileName != n.Value)
                                                                                                                            {
                                                                                                                                HCPFileName = n.Value;
                                                                                                                            }
                                                                                                                            CheckForHCPWarnings ();
                                                                                                                            IsImportedHCPFile = PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData != null && (PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData.TemperatureOffsetList.Count () > 0);
                                                                                                                            SetHRMCalibrationTooltip ();
                                                                                                                        } , ThreadOption.UIThread , true , n => n.Key == Key);


            // The data-selection warning is shown whenever the selected mode value is false.
            m_selectedExperimentModeChangedToken = m_eventAggregator.GetEvent<SelectedExperimentModeChangedEvent> ().Subscribe (n =>
                                                                                                                              {
                                                                                                                                  ShowDataSelectionWarning = !n.Value;
                                                                                                                              } , ThreadOption.UIThread , true ,
                                                                                                                              n => n.Key == Key);


            // The well filter button image follows the status sent for this experiment.
            m_updateWellFilterButtonImageToken = m_eventAggregator.GetEvent<UpdateWellFilterButtonImageEvent> ().Subscribe (n => WellFilterStatus = n.Value , ThreadOption.UIThread , true ,
                                                                                                                           n => n.Key == Key);

            // The target filter button image follows the status sent for this experiment.
            m_updateTargetFilterButtonImageToken = m_eventAggregator.GetEvent<UpdateTargetFilterButtonImageEvent> ().Subscribe (n => TargetFilterStatus = n.Value , ThreadOption.UIThread , true ,
                                                                                                                               n => n.Key == Key);

            // The payload value is a plate index into the multi-plate set. The handler rebuilds
            // the mini profile as editable for that plate and moves the three model handlers from
            // the old current plate to the new one. It does nothing when the set has no plates.
            m_plateIndexChangedEventToken = m_eventAggregator.GetEvent<PlateIndexChangedEvent> ().Subscribe (n =>
                                                                                                             {
                                                                                                                 if (m_multiPlateRunScreenSetModel.PlateCount > 0)
                                                                                                                 {
                                                                                                                     if (MiniThermalProfileViewModel.ThermalProfileSetupScreenModel != m_multiPlateRunScreenSetModel [n.Value].ThermalProfileSetupScreenModel)
                                                                                                                     {
                                                                                                                         MiniThermalProfileViewModel.CleanUp ();
                                                                                                                     }

                                                                                                                     MiniThermalProfileViewModel = ThermalProfileFactory.GetThermalProfile (ThermalProfileType.EditableMini);
                                                                                                                     MiniThermalProfileViewModel.PlateRunScreenSetModel = m_multiPlateRunScreenSetModel [n.Value];
                                                                                                                     MiniThermalProfileViewModel.ThermalProfileSetupScreenModel = m_multiPlateRunScreenSetModel [n.Value].ThermalProfileSetupScreenModel;
                                                                                                                     MiniThermalProfileViewModel.IsMiniMode = true;
                                                                                                                     MiniThermalProfileViewModel.IsReadOnly = false;

                                                                                                                     // Handlers are detached before
                                                                                                                     // PlateRunScreenSetModel is reassigned, because
                                                                                                                     // detaching goes through that property; doing it
                                                                                                                     // afterwards would leave the old plate's handlers
                                                                                                                     // attached.
                                                                                                                     PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.ReplicateUsageChanged -= AnalysisCriteria_ReplicateUsageChanged;
                                                                                                                     PlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.ElementChanged -= PlateProtocol_ElementChanged;
                                                                                                                     PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.MeltSegmentChanged -= AnalysisCriteria_MeltSegmentChanged;

                                                                                                                     PlateRunScreenSetModel = m_multiPlateRunScreenSetModel [n.Value];
                                                                                                                     PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.ReplicateUsageChanged += AnalysisCriteria_ReplicateUsageChanged;
                                                                                                                     PlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.ElementChanged += PlateProtocol_ElementChanged;
                                                                                                                     PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.MeltSegmentChanged += AnalysisCriteria_MeltSegmentChanged;
                                                                                                                 }
                                                                                                             } , ThreadOption.UIThread , true , n => n.Key == Key);

            // An imported plate setup triggers a full rebind, the same path used for a new plate
            // set. The payload here is the Key itself.
            m_updateImportedPlateSetupToken = m_eventAggregator.GetEvent<UpdateImportedPlateSetupEvent> ().Subscribe (n => PostUpdateForNewMultiPlateRunScreenSetModel () , ThreadOption.UIThread , true , n => n == Key);
            // On any run-status change, first-load ends. The HCP name, imported flag and warnings
            // are reset when the plate holds no calibration offsets, and the calibration button
            // state is re-raised. After that the HCP prompt path is considered only for a
            // Completed run.
            m_experimentRunStatusChangedToken = m_eventAggregator.GetEvent<ExperimentRunStatusChangedEvent> ().Subscribe (n =>
                                                                                                                          {
                                                                                                                              if (m_plateRunScreenSetModel != null && m_plateRunScreenSetModel.AnalysisScreenModel != null)
                                                                                                                              {
                                                                                                                                  m_isFirstTimeLoad = false;

                                                                                                                                  // Remove the Cal Status and File name,if the analysis filter panel is already loaded with with HCP data
                                                                                                                                  //This only happens if the first time analysis is not started after Melt Data collection.
                                                                                                                                  if (m_plateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData == null ||
                                                                                                                                      m_plateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData.TemperatureOffsetList.Count() == 0)
                                                                                                                                  {
                                                                                                                                      HCPFileName = m_nonHRMCalibrationText;
                                                                                                                                      IsImportedHCPFile = false;
                                                                                                                                      CheckForHCPWarnings();
                                                                                                                                  }

                                                                                                                                  RaisePropertyChanged(() => IsEnableHRMCalibrationButton);
                                                                                                                                  // The prompt is considered only for a completed run
                                                                                                                                  // on the plot view, when the original protocol is
                                                                                                                                  // HRM or HRM with PlateQuant and the thermal profile
                                                                                                                                  // actually has an HRM segment.
                                                                                                                                  if (n.Value.Equals(PlateRunState.Completed) && AnalysisFilterPanelType == AnalysisFilterPanelType.PlotView)
                                                                                                                                  {
                                                                                                                                      if (m_plateRunScreenSetModel.OriginalProtocolType == ProtocolType.HighResolutionMeltAndPlateQuant ||
                                                                                                                                          m_plateRunScreenSetModel.OriginalProtocolType == ProtocolType.HRM)
                                                                                                                                      {
                                                                                                                                          if (m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.HasHRMSegmentInThermalProfile())
                                                                                                                                          {
                                                                                                                                              // In compliance mode, while the lock is enabled, the
                                                                                                                                              // prompt is stored and runs from the UserLockedEvent
                                                                                                                                              // handler on unlock instead of opening now.
                                                                                                                                              if (ApplicationConfigurations.InComplianceMode && m_accessControlService != null)
                                                                                                                                              {
                                                                                                                                                  if (m_accessControlService.IsLockEnabled)
                                                                                                                                                  {
                                                                                                                                                      m_executeActionOnUnlockUserOperation = () =>
                                                                                                                                                      {
                                                                                                                                                          PromptHCPFileSelectionIfRequired(false);
                                                                                                                                                      };
                                                                                                                                                  }
                                                                                                                                                  else
                                                                                                                                                  {
                                                                                                                                                      PromptHCPFileSelectionIfRequired(false);
                                                                                                                                                  }
                                                                                                                                              }
                                                                                                                                              else
                                                                                                                                              {
                                                                                                                                                  PromptHCPFileSelectionIfRequired(false);
                                                                                                                                              }
                                                                                                                                          }
                                                                                                                                      }
                                                                                                                                  }
                                                                                                                              }
                                                                                                                          } , ThreadOption.UIThread , true , n => n.Key == Key);

            // The payload value becomes the isLoaded argument of the prompt. The plot-view panel
            // may prompt whenever no prompt has been shown yet. The set-analysis-criteria panel
            // may prompt only during the first load after a rebind. Both paths defer while a
            // compliance lock is enabled.
            m_getIsAnalysisSelectedToken = m_eventAggregator.GetEvent<GetIsAnalysisSelectedEvent> ().Subscribe (n =>
                                                                                                                {
                                                                                                                    // IsEnableHRMCalibrationButton is computed from the
                                                                                                                    // run state, so its notification is raised before
                                                                                                                    // the value is tested.
                                                                                                                    RaisePropertyChanged (() => IsEnableHRMCalibrationButton);
                                                                                                                    if (IsEnableHRMCalibrationButton)
                                                                                                                    {
                                                                                                                        if (!IsPromptHCPDialog && AnalysisFilterPanelType == AnalysisFilterPanelType.PlotView)
                                                                                                                        {
                                                                                                                            if (ApplicationConfigurations.InComplianceMode)
                                                                                                                            {
                                                                                                                                if (m_accessControlService.IsLockEnabled)
                                                                                                                                {
                                                                                                                                    m_executeActionOnUnlockUserOperation = () =>
                                                                                                                                    {
                                                                                                                                        PromptHCPFileSelectionIfRequired(n.Value);
                                                                                                                                    };
                                                                                                                                }
                                                                                                                                else
                                                                                                                                {
                                                                                                                                    PromptHCPFileSelectionIfRequired(n.Value);
                                                                                                                                }
                                                                                                                            }
                                                                                                                            else
                                                                                                                            {
                                                                                                                                PromptHCPFileSelectionIfRequired(n.Value);
                                                                                                                            }
                                                                                                                        }
                                                                                                                        else if (!IsPromptHCPDialog && m_isFirstTimeLoad && AnalysisFilterPanelType == AnalysisFilterPanelType.SetAnalysisCriteria)
                                                                                                                        {
                                                                                                                            if (ApplicationConfigurations.InComplianceMode)
                                                                                                                            {
                                                                                                                                if (m_accessControlService.IsLockEnabled)
                                                                                                                                {
                                                                                                                                    m_executeActionOnUnlockUserOperation = () =>
                                                                                                                                    {
                                                                                                                                        PromptHCPFileSelectionIfRequired(n.Value);
                                                                                                                                    };
                                                                                                                                }
                                                                                                                                else
                                                                                                                                {
                                                                                                                                    PromptHCPFileSelectionIfRequired(n.Value);
                                                                                                                                }
                                                                                                                            }
                                                                                                                            else
                                                                                                                            {
                                                                                                                                PromptHCPFileSelectionIfRequired(n.Value);
                                                                                                                            }
                                                                                                                        }
                                                                                                                    }
                                                                                                                } , ThreadOption.UIThread , true , n => n.Key == Key);

            // Lets another component mark the HCP question as already asked, or reset it, for this
            // experiment.
            m_updateIsPromptHCPDialogEventToken = m_eventAggregator.GetEvent<UpdateIsPromptHCPDialogEvent> ().Subscribe (n =>
                                                                                                                         {
                                                                                                                             IsPromptHCPDialog = n.Value;
                                                                                                                         } , ThreadOption.UIThread , true , n => n.Key == Key);

            // This subscription has no Key filter, so every panel instance closes its target popup
            // and leaves colour editing when the application window is deactivated.
            m_appWindowDeactivateToken = m_eventAggregator.GetEvent<AppWindowDeactivateEvent> ().Subscribe (n =>
                                                                                                    {
                                                                                                        TargetFilterPanelStayOpen = false;
                                                                                                        IsCustomizeTargetColor = false;
                                                                                                    } , ThreadOption.UIThread , true);

            // The payload carries a page and a stay-open flag. A panel reacts only when the page
            // matches its own type. True opens the popup and restarts the auto-close timer, and
            // false only cancels the timer, leaving the popup as it is. For example, a plot-view
            // panel ignores a request for SetAnalysisCriteriaPage.
            m_setTargetPopupStayOpenEventToken = m_eventAggregator.GetEvent<SetTargetPopupStayOpen> ().Subscribe (
                                                                                                                n =>
                                                                                                                {
                                                                                                                    if (AnalysisFilterPanelType == AnalysisFilterPanelType.PlotView)
                                                                                                                    {
                                                                                                                        if (n.Value.Key == Pages.GraphicalDisplayPage)
                                                                                                                        {
                                                                                                                            if (n.Value.Value)
                                                                                                                            {
                                                                                                                                TargetFilterPanelStayOpen = true;
                                                                                                                                // Any earlier timer is disposed first, so only one
                                                                                                                                // auto-close is ever pending and a repeated request
                                                                                                                                // restarts the two-second window.
                                                                                                                                DisposeTimer ();
                                                                                                                                // 2000 ms, with AutoReset false, so Elapsed fires
                                                                                                                                // once and OnTimedEvent closes the popup.
                                                                                                                                m_timer = new Timer (2000);
                                                                                                                                m_timer.Elapsed += OnTimedEvent;
                                                                                                                                m_timer.Enabled = true;
                                                                                                                                m_timer.AutoReset = false;
                                                                                                                                m_timer.Start ();
                                                                                                                            }
                                                                                                                            else
                                                                                                                            {
                                                                                                                                DisposeTimer ();
                                                                                                                            }
                                                                                                                        }
                                                                                                                    }

                                                                                                                    // Same timer handling as for the plot view, but for
                                                                                                                    // the set-analysis-criteria page.
                                                                                                                    if (AnalysisFilterPanelType == AnalysisFilterPanelType.SetAnalysisCriteria)
                                                                                                                    {
                                                                                                                        if (n.Value.Key == Pages.SetAnalysisCriteriaPage)
                                                                                                                        {
                                                                                                                            if (n.Value.Value)
                                                                                                                            {
                                                                                                                                TargetFilterPanelStayOpen = true;
                                                                                                                                DisposeTimer ();
                                                                                                                                m_timer = new Timer (2000);
                                                                                                                                m_timer.Elapsed += OnTimedEvent;
                                                                                                                                m_timer.Enabled = true;
                                                                                                                                m_timer.AutoReset = false;
                                                                                                                                m_timer.Start ();
                                                                                                                            }
                                                                                                                            else
                                                                                                                            {
                                                                                                                                DisposeTimer ();
                                                                                                                            }
                                                                                                                        }
                                                                                                                    }
                                                                                                                } , ThreadOption.UIThread , true , n => n.Key == Key);

            // The lock setter also updates the filter enablement and the replicate toggle.
            m_updateAnalysisSettingToken = m_eventAggregator.GetEvent<UpdateAnalysisSettingStatusEvent> ().Subscribe (n => IsAnalysisSettingsLocked = n.Value , ThreadOption.UIThread , true ,
                                                                                                                    n => n.Key == Key);
        }

        /// <inheritdoc />
        protected override void UnsubscribeEventAggregatorEvents ()
        {
            // Each token is released and then set to null, so a second call to this method does
            // nothing more.
            base.UnsubscribeEventAggregatorEvents ();

            if (m_eventAggregator != null)
            {
                if (m_unsubscribeEventHandlerToken != null)
                {
                    m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent> ().Unsubscribe (m_unsubscribeEventHandlerToken);
                    m_unsubscribeEventHandlerToken = null;
                }

                if (m_HRMCalibrationDataChangedToken != null)
                {
                    m_eventAggregator.GetEvent<HRMCalibrationDataChangedEvent> ().Unsubscribe (m_HRMCalibrationDataChangedToken);
                    m_HRMCalibrationDataChangedToken = null;
                }

                if (m_selectedExperimentModeChangedToken != null)
                {
                    m_eventAggregator.GetEvent<SelectedExperimentModeChangedEvent> ().Unsubscribe (m_selectedExperimentModeChangedToken);
                    m_selectedExperimentModeChangedToken = null;
                }

                if (m_updateWellFilterButtonImageToken != null)
                {
                    m_eventAggregator.GetEvent<UpdateWellFilterButtonImageEvent> ().Unsubscribe (m_updateWellFilterButtonImageToken);
                    m_updateWellFilterButtonImageToken = null;
                }

                if (m_updateTargetFilterButtonImageToken != null)
                {
                    m_eventAggregator.GetEvent<UpdateTargetFilterButtonImageEvent> ().Unsubscribe (m_updateTargetFilterButtonImageToken);
                    m_updateTargetFilterButtonImageToken = null;
                }

                if (m_plateIndexChangedEventToken != null)
                {
                    m_eventAggregator.GetEvent<PlateIndexChangedEvent> ().Unsubscribe (m_plateIndexChangedEventToken);
                    m_plateIndexChangedEventToken = null;
                }

                if (m_updateImportedPlateSetupToken != null)
                {
                    m_eventAggregator.GetEvent<UpdateImportedPlateSetupEvent> ().Unsubscribe (m_updateImportedPlateSetupToken);
                    m_updateImportedPlateSetupToken = null;
                }

                if (m_experimentRunStatusChangedToken != null)
                {
                    m_eventAggregator.GetEvent<ExperimentRunStatusChangedEvent> ().Unsubscribe (m_experimentRunStatusChangedToken);
                    m_experimentRunStatusChangedToken = null;
                }

                if (m_getIsAnalysisSelectedToken != null)
                {
                    m_eventAggregator.GetEvent<GetIsAnalysisSelectedEvent> ().Unsubscribe (m_getIsAnalysisSelectedToken);
                    m_getIsAnalysisSelectedToken = null;
                }

                if (m_setTargetPopupStayOpenEventToken != null)
                {
                    m_eventAggregator.GetEvent<SetTargetPopupStayOpen> ().Unsubscribe (m_setTargetPopupStayOpenEventToken);
                    m_setTargetPopupStayOpenEventToken = null;
                }

                if (m_updateIsPromptHCPDialogEventToken != null)
                {
                    m_eventAggregator.GetEvent<UpdateIsPromptHCPDialogEvent> ().Unsubscribe (m_updateIsPromptHCPDialogEventToken);
                    m_updateIsPromptHCPDialogEventToken = null;
                }

                if (m_appWindowDeactivateToken != null)
                {
                    m_eventAggregator.GetEvent<AppWindowDeactivateEvent> ().Unsubscribe (m_appWindowDeactivateToken);
                    m_appWindowDeactivateToken = null;
                }

                // The user-locked token exists only in compliance mode, which matches the
                // condition under which it was subscribed.
                if (ApplicationConfigurations.InComplianceMode && m_userLockedEventToken != null)
                {
                    m_eventAggregator.GetEvent<UserLockedEvent> ().Unsubscribe (m_userLockedEventToken);
                    m_userLockedEventToken = null;
                }

                if (m_updateAnalysisSettingToken != null)
                {
                    m_eventAggregator.GetEvent<UpdateAnalysisSettingStatusEvent> ().Unsubscribe (m_updateAnalysisSettingToken);
                    m_updateAnalysisSettingToken = null;
                }
            }
        }

        /// <inheritdoc />
        protected override void InitializeCommands ()
        {
            base.InitializeCommands ();
            // Clearing runs only after CheckForManualCallAssignment passes: either no HRM manual
            // calls exist, or the user agreed to remove them. It can execute only while a
            // calibration is applied.
            ClearCalibrationDataCommand = new RelayCommand (n =>
                                                            {
                                                                if (CheckForManualCallAssignment())
                                                                {
                                                                    ClearHRMCalibrationData();
                                                                }                                                                
                                                            } , n => IsApplyHRMCalibration);

            // Does nothing unless the HCP offset option is shown. A non-empty parameter is used as
            // the file path (or the compliance id); otherwise the view's open function is asked,
            // and an empty result cancels.
            BrowseHCPFileCommand = new RelayCommand (n =>
                                                         {
                                                             if (ShowHRMCalibrationOffsetOption)
                                                             {

                                                                 string filename = ((n == null) || string.IsNullOrEmpty (n.ToString ())) ? OpenHCPFileFunction () : n.ToString ();
                                                                 if (String.IsNullOrEmpty (filename))
                                                                 {
                                                                     return;
                                                                 }

                                                                 HRMCalibrationPlateData hrmCalibrationData = null;
                                                                 // In compliance mode the calibration data is read
                                                                 // from the database for the selected experiment and
                                                                 // data id with the current user's details. Any
                                                                 // exception is logged, reported with a generic
                                                                 // open-file error, and ends the command.
                                                                 if (ApplicationConfigurations.InComplianceMode)
                                                                 {
                                                                     try
                                                                     {
                                                                         // A value such as "E1;D7" gives ExperimentId "E1"
                                                                         // and ExperimentDataId "D7". The filename variable
                                                                         // then becomes "E1", which is used both for the name
                                                                         // lookup and for the most-recently-used record.
                                                                         if (filename.Contains (";"))
                                                                         {
                                                                             char [] delimiter = { ';' };
                                                                             string [] data = filename.Split (delimiter);
                                                                             SelectedExperimentComplianceInfo = new ComplianceExperimentInfo ();
                                                                             SelectedExperimentComplianceInfo.ExperimentId = data [ 0 ];
                                                                             SelectedExperimentComplianceInfo.ExperimentDataId = data [ 1 ];
                                                                             filename = SelectedExperimentComplianceInfo.ExperimentId;
                                                                         }
                                                                         else
                                                                         {
                                                                             // Without a separator, the existing selection is
                                                                             // reused and only its experiment id is replaced.
                                                                             SelectedExperimentComplianceInfo.ExperimentId = filename;
                                                                         }

                                                                         if (SelectedExperimentComplianceInfo != null)
                                                                         {
                                                                             hrmCalibrationData = m_experimentStorageManager.GetHRMCalibrationDataFromSelectedExperiment (SelectedExperimentComplianceInfo.ExperimentId ,
                                                                                                                                                                          SelectedExperimentComplianceInfo.ExperimentDataId ,
                                                                                                                                                                          ((IExtendedExperimentService) m_experimentService).CurrentUserDetails)
                                                                                                 as HRMCalibrationPlateData;
                                                                         }

                                                                         // The display name is taken from the first HCP-type
                                                                         // experiment whose id matches the filename.
                                                                         ObservableCollection<ComplianceExperimentInfo> col = m_experimentStorageManager.GetHcpTypeExperimentsFromDatabase () as ObservableCollection<ComplianceExperimentInfo>;
                                                                         if (hrmCalibrationData != null)
                                                                         {
                                                                             hrmCalibrationData.FileName = col.FirstOrDefault (x => x.ExperimentId.Equals (filename)).ExperimentName;
                                                                         }
                                                                     }
                                                                     catch (Exception ex)
                                                                     {
                                                                         Logger.Log (ex.ToString ());
                                                                         ShowMessageBox (string.Format (LocalizationManager.GetLocalizedString ("OpenFileErrorMessage") , "") , LocalizationManager.Title , MessageBoxCustomButton.OK , MessageBoxCustomIcon.Error);
                                                                         return;
                                                                     }

                                                                 }
                                                                 else
                                                                 {
                                                                     // In file mode the experiment file has to exist.
                                                                     // GetHRMOffsetFilePath then checks its protocol type
                                                                     // and finds the extracted offset file, showing its
                                                                     // own message on failure.
                                                                     if (!File.Exists (filename))
                                                                     {
                                                                         string fileMissingErrorMsg = string.Format (LocalizationManager.GetLocalizedString ("FileCannotBeFoundMessage") , filename);
                                                                         ShowMessageBox (fileMissingErrorMsg , LocalizationManager.Title , MessageBoxCustomButton.OK , MessageBoxCustomIcon.Error);
                                                                         return;
                                                                     }

                                                                     string hrmOffsetFilePath = string.Empty;
                                                                     if (!GetHRMOffsetFilePath (filename , out hrmOffsetFilePath))
                                                                     {
                                                                         return;
                                                                     }

                                                                     try
                                                                     {
                                                                         // The offset XML is deserialized into calibration
                                                                         // data, and FileName is set to the experiment file
                                                                         // name without its extension. For example, a path
                                                                         // ending in Cal01.dat gives Cal01.
                                                                         IStorage storageManager = ServiceLocator.Current.GetInstance<IStorage> ();
                                                                         hrmCalibrationData = storageManager.DeserializeFile (hrmOffsetFilePath , typeof (HRMCalibrationPlateData)) as HRMCalibrationPlateData;
                                                                         hrmCalibrationData.FileName = Path.GetFileNameWithoutExtension (filename);
                                                                     }
                                                                     catch (Exception ex)
                                                                     {
                                                                         Logger.Log (ex.ToString ());
                                                                         ShowMessageBox (string.Format (LocalizationManager.GetLocalizedString ("OpenFileErrorMessage") , filename) , LocalizationManager.Title , MessageBoxCustomButton.OK , MessageBoxCustomIcon.Error);
                                                                         return;
                                                                     }

                                                                     // The extraction folder is removed only after a
                                                                     // successful read; the error paths above return
                                                                     // before reaching it.
                                                                     StorageManager.RemoveTempFolder (filename);
                                                                 }

                                                                 // IsHRMCalibrationDataCompatible reports its own
                                                                 // reason, so an incompatible file simply ends the
                                                                 // command here.
                                                                 if (hrmCalibrationData == null || !IsHRMCalibrationDataCompatible (hrmCalibrationData))
                                                                 {
                                                                     return;
                                                                 }

                                                                 // The data is attached to the current plate and
                                                                 // stamped with the present HRM feature setting.
                                                                 PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData = hrmCalibrationData;
                                                                 PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData.EnableHRMFeature = ApplicationConfigurations.EnableHRMFeature;
                                                                 // The audit entry is the localized load text
                                                                 // followed by the calibration file name. The
                                                                 // database name is recorded on the data when the
                                                                 // service reports one.
                                                                 if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null)
                                                                 {
                                                                     var strBuilder = new StringBuilder ();
                                                                     strBuilder.AppendFormat ("{0} {1}",
                                                                                              LocalizationManager.HCP_LoadCalibrationDataLog ,
                                                                                              hrmCalibrationData.FileName);
                                                                     AddAuditTrail (strBuilder.ToString ());

                                                                     if (((IExtendedExperimentService) m_experimentService).DatabaseInfo != null)
                                                                     {
                                                                         PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData.DatabaseName = ((IExtendedExperimentService) m_experimentService).DatabaseInfo.DatabaseName;
                                                                     }
                                                                 }

                                                                 // The displayed name is the calibration data's
                                                                 // ExperimentName. Then the calibration is applied to
                                                                 // the melt results and the change is broadcast (this
                                                                 // instance also handles it). The raw filename or id
                                                                 // is stored as most recently used, and the analysis
                                                                 // settings are marked changed for undo/redo.
                                                                 HCPFileName = PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData.ExperimentName;
                                                                 UpdateHRMCalibrationStatusInMeltCurveAnalysisResult (ApplicationConfigurations.EnableHRMFeature);
                                                                 m_eventAggregator.GetEvent<HRMCalibrationDataChangedEvent> ().Publish (new KeyValuePair<string , string> (Key , HCPFileName));
                                                                 SaveMostRecentUsedHCPFile (filename);

                                                                 if (m_experimentService != null)
                                                                 {
                                                                     m_experimentService.GetUndoRedoManager (Key, "AnalysisSettings").IsChanged = true;
                                                                 }
                                                             }

                                                         } , n => true);
        }

        /// <summary>
        /// Asks the user whether to import an HCP file, but only when melt-curve results exist and
        /// contain data, and when no calibration is loaded yet. isLoaded selects the rule set. With
        /// isLoaded true: plot view, option shown and plate 0 not Started. With isLoaded false: HRM
        /// feature on, plot view, option shown and the experiment Completed or Idle.
        /// </summary>
        private void PromptHCPFileSelectionIfRequired (bool isLoaded)
        {
            // True when there is no calibration data or the data reports itself empty, meaning
            // nothing has been loaded yet.
            bool hasHCPDataRun = PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData == null ||
                                 (PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData != null && PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData.IsEmptyHRMCalibrationData ());

            if (m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults != null && m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey (AnalysisResultType.MeltCurveAnalysisResult))
            {
                MeltCurveAnalysisResult hrmResults = (MeltCurveAnalysisResult) m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults [ AnalysisResultType.MeltCurveAnalysisResult ];
                if (hrmResults != null && hrmResults.HasData)
                {
                    if (isLoaded)
                    {
                        if (AnalysisFilterPanelType == AnalysisFilterPanelType.PlotView && ShowHRMCalibrationOffsetOption)
                        {
                            if (hasHCPDataRun && ! m_multiPlateRunScreenSetModel [0].CurrentPlateRunState.Equals (PlateRunState.Started) && !IsPromptHCPDialog)
                            {
                                // The guard is set before the dialog opens, so an event that
                                // arrives while the question is open cannot prompt a second time.
                                IsPromptHCPDialog = true;
                                MessageBoxCustomResult result = ShowMessageBox (LocalizationManager.ImportHCPFileMessage , LocalizationManager.Title , MessageBoxCustomButton.YesNo , MessageBoxCustomIcon.Question);

                                if (result == MessageBoxCustomResult.Yes)
                                {
                                    // A null parameter makes the browse command ask the view for a
                                    // file.
                                    BrowseHCPFileCommand.Execute (null);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (ApplicationConfigurations.EnableHRMFeature && AnalysisFilterPanelType == AnalysisFilterPanelType.PlotView && ShowHRMCalibrationOffsetOption)
                        {
                            if (IsExperimentCompleted ())
                            {
                                if (hasHCPDataRun && !IsPromptHCPDialog)
                                {
                                    IsPromptHCPDialog = true;
                                    MessageBoxCustomResult result = ShowMessageBox (LocalizationManager.ImportHCPFileMessage , LocalizationManager.Title , MessageBoxCustomButton.YesNo , MessageBoxCustomIcon.Question);

                                    if (result == MessageBoxCustomResult.Yes)
                                    {
                                        BrowseHCPFileCommand.Execute (null);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads this experiment's run state, stored as a string keyed by Key, and parses it into
        /// the enum. Completed and Idle both count as completed, and a missing key gives false.
        /// </summary>
        private bool IsExperimentCompleted()
        {
            PlateRunState plateRunState = PlateRunState.Idle;
            if (m_experimentService.ExperimentPlateRunState.ContainsKey(Key))
            {
                Enum.TryParse(m_experimentService.ExperimentPlateRunState[Key], out plateRunState);
                if (plateRunState == PlateRunState.Completed || plateRunState == PlateRunState.Idle)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Validates a chosen experiment file as an HCP source. The extraction folder is requested
        /// first. The file must exist and extraction must succeed, the protocol in ProtocolInfo.xml
        /// must be HRMCalibrationPlate, and HCPOffset.xml must exist in that folder. Each failure
        /// shows a message and returns false with an empty out path.
        /// </summary>
        private bool GetHRMOffsetFilePath (string experimentFilePath , out string HRMOffsetFilePath)
        {
            HRMOffsetFilePath = string.Empty;
            string extractDir = m_experimentStorageManager.GetExtractedTemplateFileFolder (experimentFilePath);
            if (experimentFilePath == null || !File.Exists (experimentFilePath) || string.IsNullOrEmpty (extractDir))
            {
                string fileMissingErrorMsg = string.Format (LocalizationManager.GetLocalizedString ("OpenFileErrorMessage") , experimentFilePath);
                ShowMessageBox (fileMissingErrorMsg , LocalizationManager.Title , MessageBoxCustomButton.OK , MessageBoxCustomIcon.Error);
                return false;
            }

            ProtocolType protocolType = m_experimentStorageManager.LoadProtocol (Path.Combine (extractDir , "ProtocolInfo.xml"));
            if (protocolType != ProtocolType.HRMCalibrationPlate)
            {
                string invalidPrrotocolTypeMessage = string.Format (LocalizationManager.GetLocalizedString ("HCP_InvalidExperimentType") , protocolType.ToString ());
                ShowMessageBox (invalidPrrotocolTypeMessage , LocalizationManager.Title , MessageBoxCustomButton.OK , MessageBoxCustomIcon.Error);
                return false;
            }

            HRMOffsetFilePath = Path.Combine (extractDir , "HCPOffset.xml");
            if (File.Exists (HRMOffsetFilePath))
            {
                return true;
            }

            HRMOffsetFilePath = string.Empty;
            string offsetFileMissingMessage = string.Format (LocalizationManager.GetLocalizedString ("HCP_HRMCalibrationOffsetFileMissing") , protocolType.ToString ());
            ShowMessageBox (offsetFileMissingMessage , LocalizationManager.Title , MessageBoxCustomButton.OK , MessageBoxCustomIcon.Error);
            return false;
        }

        /// <summary>
        /// The flag is pushed into the melt-curve result only when the plate analysis holds one;
        /// otherwise nothing changes.
        /// </summary>
        private void UpdateHRMCalibrationStatusInMeltCurveAnalysisResult (bool isApplyHRMCalibration)
        {
            if (m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null && m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey (AnalysisResultType.MeltCurveAnalysisResult))
            {
                MeltCurveAnalysisResult meltCurveAnalysisResult = m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults [ AnalysisResultType.MeltCurveAnalysisResult ] as MeltCurveAnalysisResult;
                meltCurveAnalysisResult.ApplyHRMCalibrationData (isApplyHRMCalibration);
            }
        }

        /// <summary>
        /// The steps run in this order: HRM manual calls are cleared, the old file name is captured
        /// for the audit entry, the no-calibration name is restored (which refreshes the tooltip),
        /// and the data object is reset in place rather than removed. After that the results are
        /// un-applied, the audit entry is written, the change is broadcast, the imported flag is
        /// recomputed and the settings are marked changed for undo/redo.
        /// </summary>
        private void ClearHRMCalibrationData()
        {
            PlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.ClearHRMManualCallAssignment();
            // The name has to be captured before ResetCalibrationData runs, so the audit entry can
            // name the file that was cleared.
            string filename = PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData.FileName;
            HCPFileName = m_nonHRMCalibrationText;
            PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData.ResetCalibrationData ();
            UpdateHRMCalibrationStatusInMeltCurveAnalysisResult (false);

            if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null)
            {
                AddAuditTrail (string.Format (LocalizationManager.GetLocalizedString ("HCP_ClearCalibrationData") , filename));
            }

            m_eventAggregator.GetEvent<HRMCalibrationDataChangedEvent>().Publish(new KeyValuePair<string, string>(Key, HCPFileName));

            // The data object is still attached, so this is false only if the reset left
            // TemperatureOffsetList empty.
            IsImportedHCPFile = PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData != null && (PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData.TemperatureOffsetList.Count() > 0);

            if (m_experimentService != null)
            {
                m_experimentService.GetUndoRedoManager(Key, "AnalysisSettings").IsChanged = true;
            }
        }

        /// <summary>
        /// Three cases. With a calibration applied, the tooltip lists the file, then the database
        /// (compliance mode only), then the run date, one per line. Without a calibration but with
        /// the button enabled, it shows the apply hint. Otherwise it shows the HRM-disabled text.
        /// </summary>
        private void SetHRMCalibrationTooltip ()
        {
            if (IsApplyHRMCalibration)
            {
                StringBuilder strBuilder = new StringBuilder ();
                strBuilder.AppendFormat ("{0} {1}\n" , LocalizationManager.GetLocalizedString ("HCP_File") , PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData.FileName);
                if (ApplicationConfigurations.InComplianceMode)
                {
                    strBuilder.AppendFormat ("{0} {1}\n" , LocalizationManager.GetLocalizedString ("HCP_Database") , PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData.DatabaseName);
                }

                strBuilder.AppendFormat ("{0} {1}" , LocalizationManager.GetLocalizedString ("HCP_RunDate") , PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData.DateTime);

                HRMCalibrationTooltip = strBuilder.ToString ();
            }
            else if (IsEnableHRMCalibrationButton)
            {
                HRMCalibrationTooltip = LocalizationManager.ApplyHRMCalibrationOffset;
            }
            else
            {
                HRMCalibrationTooltip = LocalizationManager.HrmDisabledTooltip;
            }
        }

        /// <summary>
        /// Checks run in order, and the first failure shows its message and returns false. They
        /// require a passed calibration, a selected melt segment within the segment count, an HRM
        /// melt segment, matching resolution, matching soak time, and a matching instrument serial
        /// number. For example, a passing file whose resolution differs from the selected segment's
        /// is rejected with both values shown.
        /// </summary>
        private bool IsHRMCalibrationDataCompatible (HRMCalibrationPlateData calibrationData)
        {
            if (!calibrationData.IsCalibrationPass)
            {
                ShowMessageBox (LocalizationManager.GetLocalizedString ("CalibrationStatusIsFailed") , LocalizationManager.Title , MessageBoxCustomButton.OK , MessageBoxCustomIcon.Error);
                return false;
            }

            // A value of -1 means no melt data marker is selected.
            int selectedSegmentNumber = PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.MeltSegmentNumber;
            if (((selectedSegmentNumber == -1) || (PlateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol.SegmentCount < selectedSegmentNumber)))
            {
                string noDataMarkerIsSelectedMessage = LocalizationManager.GetLocalizedString ("NoHRMDataMarkerSelected");
                ShowMessageBox (noDataMarkerIsSelectedMessage , LocalizationManager.Title , MessageBoxCustomButton.OK , MessageBoxCustomIcon.Error);
                return false;
            }

            IThermalProfileProtocolSegment hrmSegment = PlateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol [ selectedSegmentNumber ];
            if (!hrmSegment.IsHRMMeltSegment)
            {
                string notHrmsegmentSelectedMessage = LocalizationManager.GetLocalizedString ("SelectedDataMarkerIsNotHRMSegment");
                ShowMessageBox (notHrmsegmentSelectedMessage , LocalizationManager.Title , MessageBoxCustomButton.OK , MessageBoxCustomIcon.Error);
                return false;
            }

            if (calibrationData.Resolution != hrmSegment.Resolution)
            {
                // The two values are passed with line breaks between them so the message shows the
                // file value and the segment value on separate lines.
                string resolutionNotMatchMessage = string.Format (LocalizationManager.GetLocalizedString ("ResolutionNotMatch") , "\n" , calibrationData.Resolution , "\n" , hrmSegment.Resolution);
                ShowMessageBox (resolutionNotMatchMessage , LocalizationManager.Title , MessageBoxCustomButton.OK , MessageBoxCustomIcon.Error);
                return false;
            }

            if (calibrationData.SoakTime != hrmSegment.SoakTime)
            {
                string soakTimeNotMatchMessage = string.Format (LocalizationManager.GetLocalizedString ("SoakTimeNotMatch") , "\n" , calibrationData.SoakTime , "\n" , hrmSegment.SoakTime);
                ShowMessageBox (soakTimeNotMatchMessage , LocalizationManager.Title , MessageBoxCustomButton.OK , MessageBoxCustomIcon.Error);
                return false;
            }

            // The serial check is skipped when the current experiment records no instrument serial
            // number.
            if (!string.IsNullOrEmpty ((PlateRunScreenSetModel as SinglePlateRunScreenSetModel).ExperimentInfo.Instrument.SerialNo) &&
                calibrationData.InstrumentSerialNumber != (PlateRunScreenSetModel as SinglePlateRunScreenSetModel).ExperimentInfo.Instrument.SerialNo)
            {
                string notMatchDeviceMessage = string.Format (LocalizationManager.GetLocalizedString ("HCPInstrumentNotMatch") , (PlateRunScreenSetModel as SinglePlateRunScreenSetModel).ExperimentInfo.Instrument.Name);
                ShowMessageBox (notMatchDeviceMessage , LocalizationManager.Title , MessageBoxCustomButton.OK , MessageBoxCustomIcon.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Records the loaded HCP as recently used. Outside compliance mode a name, path and
        /// timestamp entry is handed to storage. In compliance mode the timestamp of the matching
        /// database entry is updated in the queried collection. A refresh is published only when
        /// one of these branches recorded something.
        /// </summary>
        private void SaveMostRecentUsedHCPFile (string filename)
        {
            if (PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData != null)
            {
                // The imported flag is refreshed here as well, since this runs right after new
                // data is attached.
                IsImportedHCPFile = PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData.TemperatureOffsetList.Count () > 0;
            }
            HCPFileInfo hcpFileInfo = new HCPFileInfo () { Name = HCPFileName , Path = filename , LastOpenedDateTime = DateTime.Now };
            bool updateInController = false;

            if (ApplicationConfigurations.InComplianceMode == false)
            {
                m_experimentStorageManager.GetMRUHCPFileList (hcpFileInfo);
                updateInController = true;
            }
            else
            {
                ObservableCollection<ComplianceExperimentInfo> col = m_experimentStorageManager.GetHcpTypeExperimentsFromDatabase () as ObservableCollection<ComplianceExperimentInfo>;
                if (col != null)
                {
                    // In compliance mode the path holds the experiment id, so it is compared with
                    // ExperimentId.
                    if (col.Any (x => x.ExperimentId == hcpFileInfo.Path))
                    {
                        col.First (x => x.ExperimentId == hcpFileInfo.Path).Date = DateTime.Now;
                        updateInController = true;
                    }
                }
            }
            if (updateInController)
            {
                m_eventAggregator.GetEvent<GetMostRecentUsedHCPFileListEvent> ().Publish (Key);
            }
        }

        /// <summary>
        /// Detaches the three model handlers from the current plate, with null guards for partly
        /// built models. It also cancels the popup timer and cleans up and drops the mini profile.
        /// It runs at the start of every rebind and when UnsubscribeEventHandlersEvent arrives for
        /// this Key.
        /// </summary>
        private void UnsubscribeEvents ()
        {
            if (PlateRunScreenSetModel != null)
            {
                if (PlateRunScreenSetModel.AnalysisScreenModel != null && PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria != null)
                {
                    PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.ReplicateUsageChanged -= AnalysisCriteria_ReplicateUsageChanged;
                    PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.MeltSegmentChanged -= AnalysisCriteria_MeltSegmentChanged;
                }

                if (PlateRunScreenSetModel.PlateSetupScreenModel != null && PlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol != null)
                    PlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.ElementChanged -= PlateProtocol_ElementChanged;
            }

            DisposeTimer ();

            if (MiniThermalProfileViewModel != null)
            {
                MiniThermalProfileViewModel.CleanUp ();
                MiniThermalProfileViewModel = null;
            }
        }

        /// <summary>
        /// Keeps the existing raw-data selection when it names a segment and element (neither -1)
        /// that the protocol still has as a data marker. Otherwise it selects the protocol's first
        /// plate-run data marker and updates the raw-data plot model to it. If the protocol has no
        /// marker, nothing changes.
        /// </summary>
        private void InitializeSelectedRawDataMarker ()
        {
            int rawDataSegmentNumber = PlateRunScreenSetModel.ThermalProfileSetupScreenModel.RawDataPlotsSetupModel.RawDataSegmentNumber;
            int rawDataSegmentElementIndex = PlateRunScreenSetModel.ThermalProfileSetupScreenModel.RawDataPlotsSetupModel.RawDataSegmentElementNumber;
            SegmentElement rawDataSegmentElementType = PlateRunScreenSetModel.ThermalProfileSetupScreenModel.RawDataPlotsSetupModel.RawDataSegmentElementType;
            if ((rawDataSegmentNumber != -1) && (rawDataSegmentElementIndex != -1) &&
                PlateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol.HasDataMarker (rawDataSegmentNumber , rawDataSegmentElementIndex ,
                                                                                                            rawDataSegmentElementType))
            {
                return;
            }

            MiniThermalProfileDataMarker firstDataMarker = MiniThermalProfileDataMarkerUtil.GetFirstDataMarker (PlateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol ,
                                                                                                                DataMarkerSelectionType.AnyPlateRun);
            if (firstDataMarker != null)
            {
                m_selectedThermalProfileDataMarker = firstDataMarker;
                double xMin = 0;
                double xMax = 0;
                MiniThermalProfileDataMarkerUtil.GetXRange (m_selectedThermalProfileDataMarker , PlateRunScreenSetModel.ThermalProfileSetupScreenModel , ref xMin , ref xMax);
                PlateRunScreenSetModel.ThermalProfileSetupScreenModel.RawDataPlotsSetupModel.UpdateRawDataPlotsModel (firstDataMarker.SegmentNumber , firstDataMarker.SegmentElementIndex ,
                                                                                                                      firstDataMarker.SegmentElementType);
            }
        }

        /// <summary>
        /// The HCP offset option is shown only for an HRM or HRM-with-PlateQuant original protocol,
        /// with an HRM melt segment selected, and outside multiple-experiment mode.
        /// </summary>
        private void UpdateHRMCalibrationOffsetOptionStatus ()
        {
            ShowHRMCalibrationOffsetOption = IsCurrentProtocolTypeAllowHRMCalibration () && IsCurrentSelectedMeltDataMarkerIsHRMSegment () && !IsMultipleExperimentsType;
        }

        private bool IsCurrentProtocolTypeAllowHRMCalibration ()
        {
            return PlateRunScreenSetModel.OriginalProtocolType == ProtocolType.HRM || PlateRunScreenSetModel.OriginalProtocolType == ProtocolType.HighResolutionMeltAndPlateQuant;
        }

        /// <summary>
        /// Returns false when no segment is selected (-1) or when the index is not below
        /// SegmentCount, so the segment indexer is reached only with an index in range.
        /// </summary>
        private bool IsCurrentSelectedMeltDataMarkerIsHRMSegment ()
        {
            if (PlateRunScreenSetModel.AnalysisScreenModel != null && PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria != null &&
                PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.MeltSegmentNumber != -1)
            {
                int selectedSegmentNumber = PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.MeltSegmentNumber;
                return ((PlateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol.SegmentCount > selectedSegmentNumber) &&
                        (PlateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol [ selectedSegmentNumber ].IsHRMMeltSegment));
            }

            return false;
        }

        /// <summary>
        /// Scans every plate's wells and stops at the first well whose ReplicateIndex is not -1.
        /// With no replicates, treat-collectively is forced off and the toggle disabled. With
        /// replicates it is enabled only while settings are unlocked. For example, replicates plus
        /// a lock disable the toggle, and its setter then turns the option off.
        /// </summary>
        private void UpdateTreatCollectivelyToggleButtonStatus ()
        {
            bool hasReplicates = false;

            for (int i = 0; i < m_multiPlateRunScreenSetModel.PlateCount; i++)
            {
                IPlateProtocolModel plateProtocolModel = m_multiPlateRunScreenSetModel [i].PlateSetupScreenModel.PlateProtocol;
                for (int j = 0; j < plateProtocolModel.WellCount; j++)
                {
                    if (plateProtocolModel [ j ].ReplicateIndex != -1)
                    {
                        hasReplicates = true;
                        break;
                    }
                }

                if (hasReplicates)
                {
                    break;
                }
            }

            if (!hasReplicates)
            {
                IsTreatCollectively = false;
            }

            if (hasReplicates && !m_isAnalysisSettingsLocked)
            {
                IsEnabledTreatCollectively = true;
            }
            else
            {
                IsEnabledTreatCollectively = false;
            }
        }

        /// <summary>
        /// Does nothing without a model or with the HRM feature off. The icon shows only when
        /// offsets are applied and the data carries warnings. The error text is rebuilt only while
        /// the icon is shown, so an older text is kept hidden otherwise.
        /// </summary>
        private void CheckForHCPWarnings ()
        {
            if (PlateRunScreenSetModel == null || PlateRunScreenSetModel.AnalysisScreenModel == null || !ApplicationConfigurations.EnableHRMFeature)
            {
                return;
            }

            bool isOffsetApplied = PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData != null && PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData.TemperatureOffsetList.Count() > 0;
            ShowHCPErrorIcon = isOffsetApplied && PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData.WarningList.Count > 0;

            if (ShowHCPErrorIcon)
            {
                // A CalibrationStatus of zero is passed as a boolean together with the warning
                // list for formatting.
                HCPErrorText = InstrumentErrorHelper.GetFormatedHCPWarnings(PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData.CalibrationStatus == 0, PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData.WarningList);
            }
        }

        /// <summary>
        /// Writes the entry only when an auditor is registered for this experiment's Key; otherwise
        /// the entry is dropped without notice.
        /// </summary>
        public void AddAuditTrail (string log)
        {
            if (!AuditTrailService.ExperimentAuditorExists (Key))
            {
                return;
            }

            AuditTrailService.GetExperimentAuditor(Key).Write (log);
        }

        /// <summary>
        /// Stops the timer, detaches the handler, disposes it and clears the field. Once the field
        /// is null, further calls do nothing.
        /// </summary>
        public void DisposeTimer ()
        {
            if (m_timer != null)
            {
                m_timer.Stop ();
                m_timer.Elapsed -= OnTimedEvent;
                m_timer.Dispose ();
                m_timer = null;
            }
        }

        /// <summary>
        /// Searches wells of type UNKNOWN for any optical path that has both an assigned dye and an
        /// HRM manual call, stopping at the first hit. With none found it returns true without
        /// asking. With one found it asks the user and returns true only for Yes; if no message box
        /// is supplied it returns true.
        /// </summary>
        private bool CheckForManualCallAssignment()
        {
            bool isAnyManualCallIsAvilable = false;
            IPlateProtocolModel plateProtocol = PlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol;

            for (int wellIndex = 0; wellIndex < plateProtocol.WellCount; wellIndex++)
            {
                if (plateProtocol[wellIndex] != null && plateProtocol[wellIndex].WellType == QpcrWellType.UNKNOWN)
                {
                    for (int opticalPathIndex = 0; opticalPathIndex < plateProtocol.OpticalPathCount; ++opticalPathIndex)
                    {
                        if (!string.IsNullOrEmpty(plateProtocol[wellIndex][opticalPathIndex].AssignedDyeName) && !string.IsNullOrEmpty(plateProtocol[wellIndex][opticalPathIndex].HRMManualCall))
                        {
                            isAnyManualCallIsAvilable = true;
                            break;
                        }
                    }

                    if (isAnyManualCallIsAvilable)
                    {
                        break;
                    }
                }            
            }
            if (isAnyManualCallIsAvilable && ShowMessageBox!=null)
            {
                var  result = ShowMessageBox(LocalizationManager.GetLocalizedString("MessageForClearingHRMManualCall"), LocalizationManager.GetLocalizedString("Title"), MessageBoxCustomButton.YesNo, MessageBoxCustomIcon.Question);
                if (result == MessageBoxCustomResult.Yes)
                {                  
                    return true;                    
                }
                else
                {
                    return false;
                }

            }
            return true;
        }
        #endregion
    }
}
